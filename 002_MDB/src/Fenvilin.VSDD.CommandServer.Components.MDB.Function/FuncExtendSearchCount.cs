/*
 * Counts extended-search results without returning them. It passes the search condition tree to
 * the full extended-search function, built over the same FuncData this instance holds.
 */
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.SearchCondition;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 拡張検索（検索結果件数のみ）の機能を提供します。
    */
    public class FuncExtendSearchCount : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        //==================================================================================
        // [EXTERNAL]
        //==================================================================================

        /**
        *  拡張検索（検索結果件数のみ）機能インスタンスを生成します。
        * @param funcData 機能情報を格納するDataStoreです。
        */
        public FuncExtendSearchCount(FuncData funcData) : base(funcData) { }

        /**
        * @brief 拡張検索（検索結果件数のみ）を行います。
        */
        public int ExtendSearchCount(CommandContext ctx, WcfSearchConditionRoot rootCond) {
            // A fresh FuncExtendSearch is built on every call, so no search state carries over
            // between calls. Its ExtendSearchCount result is returned unchanged.
            FuncExtendSearch obj = new FuncExtendSearch(FuncData);
            return obj.ExtendSearchCount(ctx, rootCond);
        }
    }
}
