/*
 * Loads the history-sorting documents for a program given by its keys instead of an ID.
 * `ComChangeProgramKeysToProgramId` resolves the keys to an ID, and
 * `ComSelectProgramDocumentByProgramId` then reads the documents. A failed resolution is returned
 * before any query runs.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using System;
    using System.Runtime.CompilerServices;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Components.Persistences;

    /// <summary>
    /// 履歴振り分け情報取得（キー指定）処理クラス
    /// </summary>
    public class FuncLoadProgramDocumentsByKeys : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 履歴振り分け情報取得（キー指定）処理
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        public FuncLoadProgramDocumentsByKeys(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// 履歴振り分け情報取得（キー指定）
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="keys">プログラムキー</param>
        /// <param name="docDic">履歴情報辞書</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int LoadProgramDocumentsByKeys(CommandContext commandContext, IProgramKeys keys, out System.Collections.Generic.IList<System.Collections.Generic.IDictionary<string, string>> docDic)
        {
            // The entry log is outside the `try` and the exit log in `finally`, so the exit line
            // appears on every return and on exceptions raised inside.
            log.DebugFormat("Before LoadProgramDocumentsByKeys();");
            try
            {
                ComChangeProgramKeysToProgramId ComChangeProgramKeysToProgramId = new ComChangeProgramKeysToProgramId(this.FuncData);
                ComSelectProgramDocumentByProgramId ComSelectProgramDocumentByProgramId = new ComSelectProgramDocumentByProgramId(this.FuncData);

                // 履歴振分け情報を検索
                docDic = new System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, string>>();

                string programId = null;

                // プログラムキーからプログラムIDを取得する
                int result = ComChangeProgramKeysToProgramId.changeProgramKeysToProgramId(keys, String.Empty, out programId);
                // A nonzero code from the key conversion is handed back unchanged, and `docDic`
                // stays the empty list assigned above.
                if (result != 0)
                {
                    return result;
                }

                // Only reached with a resolved `programId`. The query result replaces the
                // placeholder list.
                docDic = ComSelectProgramDocumentByProgramId.selectProgramDocumentByProgramId(programId);

                return 0;
            }
            finally
            {
                log.Debug("After LoadProgramDocumentsByKeys();");
            }
        }
    }
}
