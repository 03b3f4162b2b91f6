/*
 * Merges estimation criteria for a component with those of the other components on its single
 * line. The base component's criteria are fetched through ComEstimateCsv using its real ID. Each
 * ID in the line list is then fetched the same way, and its bending and blank entries are appended
 * to the base result. Missing lists, or a missing base object, are created as needed. Only the
 * BendingInfos and BlankInfos of each child are taken over.
 */
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 単体ラインのコンポーネントに関する見積情報を取得する機能クラス
    /// </summary>
    public class FuncGetEstimationCriteriaInfosForSingleLine : BaseFunction
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 機能クラス コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncGetEstimationCriteriaInfosForSingleLine(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 単体ラインのコンポーネントのそれぞれの見積情報を取得し、
        /// ベンディング情報とブランク情報をマージする
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="componentId"></param>
        /// <param name="idsInSingleLine"></param>
        /// <returns></returns>
        public vSDDEstimationCriteriaInfos GetEstimationCriteriaInfosForSingleLine(CommandContext ctx, string componentId, List<string> idsInSingleLine)
        {
            vSDDEstimationCriteriaInfos estimationCriteriaInfos = new vSDDEstimationCriteriaInfos();

            ComEstimateCsv comEstimateCsv = new ComEstimateCsv(this.FuncData);
            string realComponentId = Component.GetRealId(componentId);
            estimationCriteriaInfos = comEstimateCsv.GetEstimationCriteriaInfos(realComponentId);

            // With a null or empty line list, the base result is returned unchanged, and it may be
            // null.
            if (idsInSingleLine != null && idsInSingleLine.Count > 0)
            {
                // IDs are not deduplicated. An ID listed twice, or equal to componentId, adds its
                // entries again.
                foreach (string id in idsInSingleLine)
                {
                    vSDDEstimationCriteriaInfos childEstimateCriteria = new vSDDEstimationCriteriaInfos();
                    string realId = Component.GetRealId(id);
                    childEstimateCriteria = comEstimateCsv.GetEstimationCriteriaInfos(realId);
                    if (childEstimateCriteria != null)
                    {
                        // If the base lookup returned null but a child has data, a fresh object is
                        // created so the child's entries are still kept.
                        if (estimationCriteriaInfos == null)
                        {
                            estimationCriteriaInfos = new vSDDEstimationCriteriaInfos();
                        }
                        if (childEstimateCriteria.BendingInfos != null)
                        {
                            // The cast below requires the existing list to be a List; another
                            // IList implementation would throw InvalidCastException. Example: base
                            // with 2 bending entries and children with 1 and 3 gives 6, in order
                            // base, first child, second child.
                            if (estimationCriteriaInfos.BendingInfos == null)
                            {
                                estimationCriteriaInfos.BendingInfos = new List<IDictionary<string, string>>();
                            }
                            ((List<IDictionary<string, string>>)estimationCriteriaInfos.BendingInfos).AddRange(childEstimateCriteria.BendingInfos);
                        }
                        // Blank entries are merged by the same rule as bending entries, each list
                        // handled independently.
                        if (childEstimateCriteria.BlankInfos != null)
                        {
                            if (estimationCriteriaInfos.BlankInfos == null)
                            {
                                estimationCriteriaInfos.BlankInfos = new List<IDictionary<string, string>>();
                            }
                            ((List<IDictionary<string, string>>)estimationCriteriaInfos.BlankInfos).AddRange(childEstimateCriteria.BlankInfos);
                        }
                    }
                }
            }

            return estimationCriteriaInfos;
        }
    }
}
