/*
 * Sets the processing-disabled flag for a list of components. Public IDs are converted to real IDs
 * and passed through DBHandlingUtil.makeIDListStrSeparate. Each resulting string is then written
 * to the component table, the tool setup table or both, depending on the range value. The overload
 * that takes a CommandContext ignores it and forwards to the other overload.
 */
using log4net;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this class は使用工程不可フラグを更新する機能を定義します。
    /// </summary>
    public class FuncUpdateDisableProcessingByComponentId : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        const int EnableRangeComponent = 0;
        const int EnableRangeToolSetup = 1;
        const int EnableRangeAll = 2;

        /// <summary>
        /// construct method
        /// </summary>
        /// <param name="funcData">Function Data.</param>
        public FuncUpdateDisableProcessingByComponentId(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 指定キー項目区分起動数更新が行われた場合の使用工程不可を更新機能です
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="componentIds">組立IDﾃﾞｰﾀIDﾘｽﾄ(*)</param>
        /// <param name="disabled">使用工程不可(*)</param>
        /// <param name="disabledRange"></param>
        /// [Value]
        /// 0       組立だけ
        /// 1       工具、段取、加工条件のみ
        /// 2       すべて
        public void UpdateDisableProcessingByComponentId(CommandContext commandContext,
           List<string> componentIds, int disabled, int disabledRange)
        {
            UpdateDisableProcessingByComponentId(componentIds, disabled, disabledRange);
        }

        /// <summary>
        /// 指定キー項目区分起動数更新が行われた場合の使用工程不可を更新機能です
        /// </summary>
        /// <param name="componentIds">組立IDﾃﾞｰﾀIDﾘｽﾄ(*)</param>
        /// <param name="disabled">使用工程不可(*)</param>
        /// <param name="disabledRange"></param>
        /// [Value]
        /// 0       組立だけ
        /// 1       工具、段取、加工条件のみ
        /// 2       すべて
        public void UpdateDisableProcessingByComponentId(List<string> componentIds, int disabled, int disabledRange)
        {
            // A null list throws before any database handler is fetched.
            if (componentIds == null)
            {
                throw new System.ArgumentNullException("componentIds");
            }

            IDbComponent dbComponent= this.DBManager.GetServerHandlingComponent();
            IDbToolSetup dbToolSetup = this.DBManager.GetServerHandlingToolSetup();

            IDbRelatedPart dbRelatedPart = this.DBManager.GetServerHandlingRelatedPart();

            List<string> realIDListOrg = new List <string>();
            foreach (string publicId in componentIds)
            {
                // Each public ID is converted on its own, and duplicates are not removed here.
                realIDListOrg.Add(Fenvilin.VSDD.Components.Component.GetRealId(publicId));
            }

            // IDリストを分割
            List<string> realIDList = DBHandlingUtil.makeIDListStrSeparate(realIDListOrg);

            // The flag is stored as its decimal string with no range check, so any integer passes;
            // for example, 1 becomes "1".
            string disabledStr = disabled.ToString();
            // Each string from the split list is passed unchanged as the realId of both updates.
            foreach (string realId in realIDList)
            {
                // The two tests compare against the single-table values, so any value other than 0
                // or 1 updates both tables. Example: 2 or 7 updates both, 0 updates only the
                // component, and 1 updates only the tool setup.
                if (disabledRange != EnableRangeToolSetup)
                {
                    dbComponent.UpdateProcessingDisabled(realId, disabledStr);
                }
                if (disabledRange != EnableRangeComponent)
                {
                    dbToolSetup.UpdateProcessingDisabled(realId, disabledStr);
                }
            }
        }
    }
}
