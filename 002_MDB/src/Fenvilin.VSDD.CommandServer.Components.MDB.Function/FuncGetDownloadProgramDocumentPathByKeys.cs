/*
 * Downloads a program attachment into a temp file when the program is identified by IProgramKeys
 * rather than by an ID. ComChangeProgramKeysToProgramId resolves the keys to a program ID. A
 * non-zero return sets result to 1 and yields an empty string; otherwise
 * VaultOperator.GetProgramFile writes the file and result is 0.
 */
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief EntityKeys指定で部品プログラム添付ファイルのダウンロードを行います。
    * ver.2.2.3.3
    */
    public class FuncGetDownloadProgramDocumentPathByKeys : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        // デバッグレベル
        bool isDebug = false;

        public FuncGetDownloadProgramDocumentPathByKeys(FuncData funcData) : base(funcData) { }

        /// <summary>
        ///  EntityKey指定で部品プログラム添付ファイルのダウンロードを行います。
        /// </summary>
        /// <param name="dummy">コマンドコンテキスト</param>
        /// <param name="result">
        /// [0]---成功
        /// [1]---失敗
        /// </param>
        /// <returns></returns>
        public string GetDownloadProgramDocumentPathByKeys(CommandContext dummy, IProgramKeys keys, String fileName, String fileTypeNo, out int result) {
            // The context argument is dropped, and the overload forwards the remaining arguments
            // unchanged.
            return GetDownloadProgramDocumentPathByKeys(keys, fileName, fileTypeNo, out result);
        }


        public string GetDownloadProgramDocumentPathByKeys(IProgramKeys keys, String fileName, String fileTypeNo, out int result) {

            try {
                // The temp file is created before the keys are resolved, so it exists even on the
                // failure path.
                var tempFileName = Path.GetTempFileName();
                logger.DebugFormat("Path.GetTempFileName 217 START value = {0}", tempFileName);

                //=================================================
                //1-1.部品プログラムA番、または部品プログラムIDを取得
                //=================================================
                //1-1-1.Program情報に変換するFunction実行
                ComChangeProgramKeysToProgramId comChangeProgramKeysToProgramId = new ComChangeProgramKeysToProgramId(FuncData);

                //1-1.Program情報の添付ドキュメント情報取得
                ComSelectProgramDocumentByProgramId comSelectProgramDocumentByProgramId = new ComSelectProgramDocumentByProgramId(FuncData);

                //1-2.変数初期化
                string programId = null;

                //1-2.部品プログラムA番、または部品プログラムIDから部品プログラム情報を取得
                if (comChangeProgramKeysToProgramId.changeProgramKeysToProgramId(keys, string.Empty, out programId) != 0) {
                    //===============================
                    // result = 1(処理失敗)、
                    // 空文字を戻り値へ
                    //===============================
                    result = 1;
                    // Failure here returns an empty string, unlike
                    // FuncGetDownloadProgramDocumentPath2, which returns null when no tool setup
                    // exists.
                    return string.Empty;
                }

                //===============================
                // 情報Vaultから部品プログラムの
                // ファイルを取得し、
                // ローカルパスを戻り値へ
                //===============================
                FuncData.VaultOperator.GetProgramFile(programId, fileName, fileTypeNo, tempFileName);
                // result is set to 0 only after GetProgramFile returns. An exception from the
                // vault propagates to the caller instead.
                result = 0;
                return tempFileName;
            }
            finally {

                logger.Debug("After GetDownloadProgramDocumentPath();");

            }
        }

    }
}
