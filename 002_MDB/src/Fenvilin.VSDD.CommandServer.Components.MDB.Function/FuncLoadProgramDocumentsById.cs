/*
 * Loads the history-sorting documents for a program chosen by ID. The ID is converted to its real
 * form and checked through `FuncIsExistToolSetupByProgramId`, and the documents are read only when
 * that check passes. The integer result tells the caller which case it got.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System.Runtime.CompilerServices;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;

    /// <summary>
    /// 履歴振り分け情報取得（ID指定）処理クラス
    /// </summary>
    public class FuncLoadProgramDocumentsById : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 履歴振り分け情報取得（ID指定）処理
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        public FuncLoadProgramDocumentsById(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// 履歴振り分け情報取得（ID指定）
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="programId">プログラムキー</param>
        /// <param name="docDic">履歴情報辞書</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int LoadProgramDocumentsById(CommandContext commandContext, string programId, out System.Collections.Generic.IList<System.Collections.Generic.IDictionary<string, string>> docDic)
        {
            try
            {
                log.DebugFormat("Before LoadProgramDocumentsById();");

                // Both helpers share this instance's `FuncData`, so they work against the same
                // database manager.
                ComSelectProgramDocumentByProgramId ComSelectProgramDocumentByProgramId = new ComSelectProgramDocumentByProgramId(this.FuncData);
                FuncIsExistToolSetupByProgramId isExistToolSetupByProgramIdFunc = new FuncIsExistToolSetupByProgramId(this.FuncData);

                //プログラムのリアルIDを取得する
                var realProgramId = Program.GetRealId(programId);

                // 履歴振分け情報を検索
                docDic = new System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, string>>();

                //FuncIsExistToolSetupByProgramId と同じ挙動にするように変更しました(Bug #3590の対応)
                if (!isExistToolSetupByProgramIdFunc.isExistToolSetupByProgramId(realProgramId))
                {
                    // Code 1 means no tool setup exists for the program. `docDic` was already set
                    // to an empty list, so the caller gets an empty collection rather than null.
                    return 1;
                }
                // The list from the query replaces the empty placeholder.
                docDic = ComSelectProgramDocumentByProgramId.selectProgramDocumentByProgramId(realProgramId);

                // Zero means the documents were loaded, which may still be an empty list.
                return 0;
            }
            finally
            {
                log.Debug("After LoadProgramDocumentsById();");
            }
        }
    }
}
