/*
 * Builds the list of components a lock would cover, starting from one real component ID and the
 * level set on the instance. The component tree from the lock accessor comes first. Then,
 * depending on the level, referenced components are added: for Source, those under each first
 * parent; for Child, those under the component itself; for Self, a second tree query; for
 * Destination, none. Referenced entries from Source and Child are given a duplication check list
 * of IDs already collected, receive lock details from ComComponentLock, and are appended. The full
 * list is then written to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Database;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataHandler;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
    /// <summary>
    /// ロック対象取得クラス
    /// </summary>
    internal class ComGetLockTargetList : BaseFunction {
        #region プロパティ
        /// <summary>componentLevel：元(Source) or 先(Destination) </summary>
        private ComponentLevel _componentLevel;
        /// <summary>元(Source) or 先(Destination)</summary>
        public ComponentLevel componentLevel {
            get { return _componentLevel; }
            set { _componentLevel = value; }
        }

        public string KeyCompId {
            get;
            set;
        }

        public string KeyCompName {
            get;
            set;
        }

        public string KeyCompType {
            get;
            set;
        }

        #endregion


        /// <summary>
        /// ComGetLockTargetList(ファンクションデータ)コンストラクタです。
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        internal ComGetLockTargetList(FuncData funcData) : base(funcData) {
        }

        /// <summary>
        /// ロック対象取得
        /// </summary>
        /// <param name="realComponentId">ロック対象取得を行う対象部品</param>
        /// <returns></returns>
        internal List<Dictionary<string, object>> GetLockTargetList(String realComponentId) {
            // componentLevel must be set before this call, because it controls both the tree query
            // and the switch below.
            IDbComponentLock dbComponentLock = DBManager.GetServerHandlingComponentLock();
            //ロック対象取得対象のパラメータで
            List<Dictionary<string, object>> svgList = dbComponentLock.selectComponetTree(realComponentId, componentLevel);
            // These tree IDs seed each duplication check list below.
            List<String> compId = DicToStringList(svgList);
            IDbComponentReference dbComponentReference = DBManager.GetServerHandlingComponentReference();

            //参照部品読み込み
            FuncLoadComponentReference comReferenc = new FuncLoadComponentReference(FuncData);

            List<Dictionary<string, object>> subSvgList;

            switch (componentLevel) {
                //元取得時
                case ComponentLevel.Source:
                    //先部品取得
                    List<string> fristParentId = dbComponentReference.selectFirstParentComponent(realComponentId);
                    subSvgList = new List<Dictionary<string, object>>();

                    // Each first parent of the component is loaded with its references. Its
                    // results are appended to subSvgList.
                    foreach (string parenId in fristParentId) {
                        vSDDComponentReferenceInfo info = comReferenc.LoadComponentReference(null, parenId, null, false);
                        info.KeyCompId = "ComponentID";
                        info.KeyCompName = "Name";
                        info.KeyCompType = "Type";
                        info.DuplicationCheckList = new List<String>();
                        info.DuplicationCheckList.AddRange(compId);
                        // The check list is rebuilt for each parent from the tree IDs plus the IDs
                        // gathered so far, so components found under earlier parents are also in
                        // it.
                        List<String> compIdAdd = DicToStringList(subSvgList);
                        info.DuplicationCheckList.AddRange(compIdAdd);

                        //重複部品を除いた部品リスト取り出し
                        List<Dictionary<string, object>> referenceCompList = info.GetDicList();

                        //"2.1"、"2.2"、"2.3"、"2.4"、"2.5"、"2.7"取得部品を入れる
                        subSvgList.AddRange(referenceCompList);
                    }
                    break;
                // Destination adds no referenced components, so only the tree result is returned.
                case ComponentLevel.Destination:
                    subSvgList = new List<Dictionary<string, object>>();
                    break;
                case ComponentLevel.Self:
                    // Self passes the tree IDs to the accessor's reference query instead of
                    // loading references.
                    subSvgList = dbComponentLock.selectReferenceComponetTree(realComponentId, componentLevel, compId);
                    break;
                case ComponentLevel.Child:
                    //子取得
                    subSvgList = new List<Dictionary<string, object>>();
                    // Child loads the references of the component itself, with only the tree IDs
                    // in its check list.
                    vSDDComponentReferenceInfo refInfo = comReferenc.LoadComponentReference(null, realComponentId, null, false);
                    refInfo.KeyCompId = "ComponentID";
                    refInfo.KeyCompName = "Name";
                    refInfo.KeyCompType = "Type";
                    refInfo.DuplicationCheckList = new List<String>();
                    refInfo.DuplicationCheckList.AddRange(compId);

                    //重複部品を除いた部品リスト取り出し
                    List<Dictionary<string, object>> compList = refInfo.GetDicList();
                    //"2.1"、"2.2"、"2.3"、"2.4"、"2.5"、"2.7"取得部品を入れる
                    subSvgList.AddRange(compList);
                    break;
                default:
                    // Any other enum value is logged and raises a plain Exception.
                    logger.Error(" :It acquired the unexpected component level.");
                    throw new Exception();
            }

            // Lock details are looked up only when something was added.
            // GetComponentsListAddLockInfo adds lock keys to these entries and requires that they
            // do not carry them yet.
            if (0 != subSvgList.Count) {
                ComComponentLock comlock = new ComComponentLock(FuncData);

                subSvgList = comlock.GetComponentsListAddLockInfo(subSvgList);
                svgList.AddRange(subSvgList);
            }

            // Writes every entry's name and ID to the debug log. The list is not changed.
            IdLidtTest(svgList);
            return svgList;
        }

        /// <summary>
        /// 部品リストからcomponentIDのみ取り出す
        /// </summary>
        /// <param name="compDic">部品情報(部品ID、名称、タイプ)</param>
        /// <returns></returns>
        private List<String> DicToStringList(List<Dictionary<string, object>> compDic) {
            List<String> result = new List<string>();
            for (int i = 0; i < compDic.Count; i++) {
                object value;
                // TryGetValue leaves value null when ComponentID is missing, and ToString on it
                // then throws NullReferenceException.
                compDic[i].TryGetValue("ComponentID", out value);
                result.Add(value.ToString());
            }
            return result;
        }

        /// <summary>
        /// Test
        /// </summary>
        /// <param name="idResult"></param>
        private void IdLidtTest(List<Dictionary<string, object>> idResult) {
            // Loops over the entries by index and logs each Name and ComponentID at debug level.
            int i = 0;
            logger.Debug("★★★T★★★E★★★S★★★T★★★START");
            logger.Debug("ロック状態検索対象Componentリスト");
            while (true) {
                if (idResult.Count <= i) {
                    break;
                }
                object idobj;
                idResult[i].TryGetValue("ComponentID", out idobj);

                object nameobj;
                idResult[i].TryGetValue("Name", out nameobj);

                logger.DebugFormat("Test LoadLockStatus(品目名：{0} 品目ID：{1});", nameobj, idobj);
                i++;
            }
        }

        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
