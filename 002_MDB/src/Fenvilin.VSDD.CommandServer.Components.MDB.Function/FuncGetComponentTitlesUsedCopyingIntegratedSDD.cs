/*
 * Collects component titles for copying an integrated SDD, keyed by its parts name rather than by
 * element paths. It reads the same-type and other-type duplicate-name settings through their
 * loaders. Both settings, together with the parts name, go to
 * SelectDataTitlesUseCopyingIntegratedSDD on the server-handling component.
 */
using System;
using System.Collections.Generic;

using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Remoting;
using Fenvilin.VSDD.CommandServer.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    ///<summary>コピー時に使用する自分以外のコンポーネントのタイトル取得機能クラス</summary>
    public class FuncGetComponentTitlesUsedCopyingIntegratedSDD : BaseFunction
    {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetComponentTitlesUsedCopyingIntegratedSDD(FuncData funcData)
            : base(funcData)
        {
        }

        public List<string> GetComponentTitlesUsedCopyingIntegratedSDD(CommandContext commandContext, string sddPartsName)
        {
            IDbComponent dbHandleComponent = this.DBManager.GetServerHandlingComponent();
            // Both flags are loaded anew on each call, each through a freshly created loader on
            // this FuncData.
            bool isDuplicatedNameAllow = IsDuplicatedNameAllow();
            bool isDuplicatedNameAllowOtherTypes = IsDuplicatedNameAllowOtherTypes();
            return dbHandleComponent.SelectDataTitlesUseCopyingIntegratedSDD(sddPartsName, isDuplicatedNameAllow, isDuplicatedNameAllowOtherTypes);
        }

        ///<summary>リネーム許可するかをチェックする</summary>
        ///<returns>チェック結果 true:同名許可、false::同名不許可</returns>
        private bool IsDuplicatedNameAllow()
        {
            // True unless the same-type loader returns nonzero. If the loader throws, the
            // exception is swallowed and true is kept, as the comment below describes.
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
            // True unless the other-types loader returns nonzero. A thrown exception leaves it
            // true.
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
    }
}
