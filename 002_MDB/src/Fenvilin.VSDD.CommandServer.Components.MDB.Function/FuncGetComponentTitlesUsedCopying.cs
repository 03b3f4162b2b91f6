/*
 * Collects component titles through SelectDataTitlesUseCopying for use when copying an element to
 * a destination path. The path overload resolves the element's related part in a chain: path, then
 * component ID, then related part ID, then related part path. It takes the element names of both
 * paths and passes them to the name-list overload. That overload reads the same-type and
 * other-type duplicate-name settings. It then lets the component handler query titles with the
 * names, the destination path and both flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Infra;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    ///<summary>コピー時に使用する自分以外のコンポーネントのタイトル取得機能クラス</summary>
    public class FuncGetComponentTitlesUsedCopying : BaseFunction
    {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetComponentTitlesUsedCopying(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 指定パスのコンポーネントのタイトルおよび関連ファイルのタイトル、階層内のコンポーネントのタイトルを取得する
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="elementPath">検索対象パス</param>
        /// <param name="destinationPath">実際の保存先パス</param>
        /// <returns>タイトルリスト</returns>
        public List<string> GetComponentTitlesUsedCopying(CommandContext commandContext, string elementPath, string destinationPath)
        {
            // 関連ファイルのパスを取得する。
            string relatedElementPath = GetRelatedElementPath(elementPath);

            // The name list always has two entries: the element's own name first, then its related
            // part's name.
            string dataName = vSDDPath.GetElementName(elementPath);
            string relatedDataName = vSDDPath.GetElementName(relatedElementPath);

            var dataNames = new List<string>();
            dataNames.Add(dataName);
            dataNames.Add(relatedDataName);

            return GetComponentTitlesUsedCopying(commandContext, dataNames, destinationPath);
        }

        /// <summary>
        /// 指定したファイル名のコンポーネントタイトル一覧を取得する
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="dataNames"> 検索条件のファイル名リスト</param>
        /// <param name="destinationPath"> 単一ファイルのパスのみで良い </param>
        /// <returns></returns>
        public List<string> GetComponentTitlesUsedCopying(CommandContext commandContext, List<string> dataNames, string destinationPath)
        {
            IDbComponent dbHandleComponent = this.DBManager.GetServerHandlingComponent();
            // Both settings are read again on every call, each through a new loader instance.
            bool isDuplicatedNameAllow = IsDuplicatedNameAllow();
            bool isDuplicatedNameAllowOtherTypes = IsDuplicatedNameAllowOtherTypes();
            return dbHandleComponent.SelectDataTitlesUseCopying(dataNames, destinationPath, isDuplicatedNameAllow, isDuplicatedNameAllowOtherTypes);
        }

        ///<summary>リネーム許可するかをチェックする</summary>
        ///<returns>チェック結果 true:同名許可、false::同名不許可</returns>
        private bool IsDuplicatedNameAllow()
        {
            // Starts as true and becomes false only when the loader returns a nonzero value.
            // Example: a loader result of 1 gives false, 0 gives true, and an exception also gives
            // true.
            bool retult = true;
            try
            {
                FuncLoadUniqueSettingBetweenSameTypes load = new FuncLoadUniqueSettingBetweenSameTypes(this.FuncData);
                if (load.LoadUniqueSettingBetweenSameTypes(null) != 0)
                {
                    retult = false;
                }
            }
            catch (Exception)
            {
                //ここに来た場合は、トリガが設定されていないということで、「Diでは同名禁止しない」という意味で、trueを返す。
                ;
            }
            return retult;
        }

        ///<summary>コンポーネントとSDD等の他のデータとのリネーム許可するかをチェックする</summary>
        ///<returns>チェック結果 true:同名許可、false::同名不許可</returns> 
        private bool IsDuplicatedNameAllowOtherTypes()
        {
            // Same rule as the same-type check. A nonzero result from the other-types loader gives
            // false, while zero or any exception keeps true.
            bool retult = true;
            try
            {
                //コンポーネントとSDD等の他のデータとのUniqueチェックの設定を取得する
                FuncLoadUniqueSettingBetweenOtherTypes load = new FuncLoadUniqueSettingBetweenOtherTypes(this.FuncData);
                if (load.LoadUniqueSettingBetweenOtherTypes(null) != 0)
                {
                    retult = false;
                }
            }
            catch (Exception)
            {
                //ここに来た場合は、トリガが設定されていないということで、「Diでは同名禁止しない」という意味で、trueを返す。
                ;
            }
            return retult;
        }


        /// <summary>
        /// 関連ファイルのパスを取得する
        /// </summary>
        /// <param name="elementPath"></param>
        /// <returns></returns>
        private string GetRelatedElementPath(string elementPath)
        {
            IDbComponent dbComponent = this.DBManager.GetServerHandlingComponent();
            IDbRelatedPart dbRelatedParts = this.DBManager.GetServerHandlingRelatedPart();

            // First step of the chain: the component ID of the element path, which then keys the
            // related-part lookup.
            string componentId = dbComponent.FindComponentId(elementPath);

            Hashtable parameters = new Hashtable();
            parameters.Clear();
            parameters.Add("@ComponentId", componentId);
            
            string relatedId = dbRelatedParts.SelectRelatedPartID(parameters);

            // The returned path is the related part's path. Its element name becomes the second
            // search name.
            return dbComponent.FindComponentPath(relatedId);
        }
    }
}
