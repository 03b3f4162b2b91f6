using System.Collections.Generic;
using System.Reflection;
using log4net;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Util;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Attributes;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components.ProcessInformation;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// PI検索処理
    /// </summary>
    public partial class FuncPISearch : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool isDebug = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">共通データクラス</param>
        public FuncPISearch(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// PI検索を行います。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/></returns>
        public List<string> PISearch(CommandContext ctx, PISearchConditionRoot rootCond)
        {
            // The private PISearch returns an object: a List<string> when the last argument is
            // false, and an int when it is true. The casts here and below depend on that pairing.
            return (List<string>) this.PISearch(rootCond, false, BlankSearchAngleType.CHECKCLASS_NONE, false);
        }

        /// <summary>
        /// PI検索を行います。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件</param>
        /// <param name="blFlg">ブランク検索か否か（true:ブランク検索, false:ブランク検索外）</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/></returns>
        public List<string> PISearch(CommandContext ctx, PISearchConditionRoot rootCond, bool blFlg)
        {
            // Angle type is fixed to CHECKCLASS_NONE. Only blFlg comes from the caller.
            return (List<string>)this.PISearch(rootCond, blFlg, BlankSearchAngleType.CHECKCLASS_NONE, false);
        }

        /// <summary>
        /// PI検索を行います。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件</param>
        /// <param name="blFlg">ブランク検索か否か（true:ブランク検索, false:ブランク検索外）</param>
        /// <param name="angleType">状態検索検索角度区分(通常/裏技1/裏技2/裏技3)</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/> または 件数</returns>
        public List<string> PISearch(CommandContext ctx, PISearchConditionRoot rootCond, bool blFlg, int angleType)
        {
            // angleType is cast to BlankSearchAngleType without a range check.
            return (List<string>)this.PISearch(rootCond, blFlg, (BlankSearchAngleType)angleType, false);
        }

        /// <summary>
        /// PI検索を行います。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件</param>
        /// <param name="blFlg">ブランク検索か否か（true:ブランク検索, false:ブランク検索外）</param>
        /// <param name="angleType">状態検索検索角度区分(通常/裏技1/裏技2/裏技3)</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/> または 件数</returns>
        public int PISearchCount(CommandContext ctx, PISearchConditionRoot rootCond, bool blFlg, BlankSearchAngleType angleType)
        {
            // Passing true makes the core search return a count. Casting that result to a list
            // would throw InvalidCastException.
            return (int)this.PISearch(rootCond, blFlg, angleType, true);
        }

    }
}
