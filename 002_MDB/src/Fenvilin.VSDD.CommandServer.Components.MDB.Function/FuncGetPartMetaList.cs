/*
 * Returns a program list for a process-information search condition by delegating to
 * FuncGetProgramList with the same FuncData and context. The class has no access modifier, so it
 * is internal, and only code in this assembly can create it.
 */
using Fenvilin.VSDD.Shell.PISearchConditions;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
     * @brief 検索条件からプログラムリストを取得する機能を提供します。
     *
     * 必要なタグ属性のみ取得
     * metastackから呼び出す機能なため、JAR及びexeは作成しない
     * COTS ver2.1.x
     *
     */
    // IFuncGetPartMetaList 外部呼出しはないので、IFによる公開は無し
    class FuncGetPartMetaList : BaseFunction {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //==================================================================================
        // [EXTERNAL]
        //==================================================================================

        /**
        *  検索条件からプログラムリストを取得する機能インスタンスを生成します。
        *    [処理概要]
        *      なし
        * @param funcData 機能情報を格納するDataStore
        */
        public FuncGetPartMetaList(FuncData funcData) : base(funcData) { }


        /**
        * @brief 検索条件からプログラムリストを取得する。
        */
        public List<string> GetPartMetaList(CommandContext ctx, PISearchConditionRoot rootCond) {
            // A new FuncGetProgramList is built per call, and its list is returned unchanged. Any
            // filtering down to tag attributes therefore happens inside GetProgramList, not here.
            FuncGetProgramList obj = new FuncGetProgramList(FuncData);
            return obj.GetProgramList(ctx, rootCond);
        }

    }

}
