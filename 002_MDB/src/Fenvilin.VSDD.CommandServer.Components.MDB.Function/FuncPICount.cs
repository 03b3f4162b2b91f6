/*
 * Counts PIs by reusing the general PI search. The integer overloads cast their arguments to
 * Category and BlankSearchAngleType. The typed overload can narrow rootCond with a
 * processing-category condition, then FuncPISearch.PISearchCount runs the search and returns only
 * the number of hits. The category condition is added to the caller's rootCond, so a reused
 * condition object keeps it.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell.Attributes;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 指定フォルダ配下のPI数検索処理(実体はPI検索函)
    /// </summary>
    public class FuncPICount : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool isDebug = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">共通データクラス</param>
        public FuncPICount(FuncData funcData)
            : base(funcData)
        {

        }

        /// <summary>
        /// PI数検索(PI検索指定)
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件格納コレクション</param>
        /// <param name="category">PI検索対象区別(UseFlg/CIDFlg/PIDReservation)</param>
        /// <returns>取得したPI数</returns>
        /// <remarks>LineOperatable属性は必須であり、LineIDCondはサポートされていない。</remarks>
        public int PICount(CommandContext ctx, PISearchConditionRoot rootCond, int category)
        {
            // Without an angle argument the count uses CHECKCLASS_NONE; ctx is not forwarded.
            return this.PICount(rootCond, (Category)category, BlankSearchAngleType.CHECKCLASS_NONE);
        }

        /// <summary>
        /// PI数検索(PI検索指定)
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件格納コレクション</param>
        /// <param name="category">PI検索対象区別(UseFlg/CIDFlg/PIDReservation)</param>
        /// <param name="angleType">状態検索検索角度区分(通常/裏技1/裏技2/裏技3)</param>
        /// <returns>取得したPI数</returns>
        /// <remarks>LineOperatable属性は必須であり、LineIDCondはサポートされていない。</remarks>
        public int PICount(CommandContext ctx, PISearchConditionRoot rootCond, int category, int angleType)
        {
            // Both integers are cast directly to their enum types before the typed overload runs.
            return this.PICount(rootCond, (Category)category, (BlankSearchAngleType) angleType);
        }

        /// <summary>
        /// PI数検索(PI検索指定)
        /// </summary>
        /// <param name="rootCond">PI検索条件格納コレクション</param>
        /// <param name="category">PI検索対象区別(UseFlg/CIDFlg/PIDReservation)</param>
		/// <param name="angleType">状態検索検索角度区分(通常/裏技1/裏技2/裏技3)</param>
        /// <returns>取得したPI数</returns>
        /// <remarks>LineOperatable属性は必須であり、LineIDCondはサポートされていない。</remarks>
        public int PICount(PISearchConditionRoot rootCond, Category category, BlankSearchAngleType angleType)
        {
            // 加工区分の指定があれば、その区分のPIに絞る
            switch (category)
            {
                // Blanking, Bending and Welding each append one PICategoryCondition carrying that
                // name; any other category value leaves the conditions unchanged.
                case Category.Blanking: { rootCond.Conditions.Add(new PICategoryCondition() { Value = "Blanking" }); break; }
                case Category.Bending: { rootCond.Conditions.Add(new PICategoryCondition() { Value = "Bending" }); break; }
                case Category.Welding: { rootCond.Conditions.Add(new PICategoryCondition() { Value = "Welding" }); break; }
            }

            // PI検索を行い件数のみを返却する
            FuncPISearch searchPI = new FuncPISearch(FuncData);
            // Passes a null context and turns the blank-search flag off; the returned int is the
            // hit count from the general PI search.
            return searchPI.PISearchCount(null, rootCond, false, angleType);
        }

    }
}
