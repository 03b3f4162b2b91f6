/*
 * Downloads one file attached to a program from the vault into a fresh temp file and reports the
 * outcome through the result code. The code is 1 when no tool setup exists for the program, 2 when
 * the returned path is empty, and 0 otherwise.
 */
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 部品プログラム添付ファイルのダウンロードを行います。(main)
    */
    public class FuncGetDownloadProgramDocumentPath2 : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // デバッグレベル
        bool isDebug = false;

        public FuncGetDownloadProgramDocumentPath2(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// 部品プログラム添付ファイルのダウンロードを行います。 
        /// ver.2.2.3.3
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        public string GetDownloadProgramDocumentPath2(CommandContext commandContext, String programId, String fileName, String fileTypeNo, out int result) {

            try {
                // The temp file is created before the tool-setup check, so it exists even when the
                // method returns early with null.
                var tempFileName = Path.GetTempFileName();
                logger.DebugFormat("Path.GetTempFileName 216 START value = {0}", tempFileName);


                //===============================================================
                // [ver.2.1.2] ID体系変更対応
                string realProgramId = Program.GetRealId(programId);
                //===============================================================

                FuncIsExistToolSetupByProgramId i = new FuncIsExistToolSetupByProgramId(FuncData);
                // The check uses the normalised program ID. When no tool setup exists, the method
                // sets result to 1 and returns null instead of a path.
                if (!i.isExistToolSetupByProgramId(realProgramId)) {
                    result = 1;
                    return null;
                }

                //===============================
                // 情報Vaultから部品プログラムの
                // ファイルを取得し、
                // ローカルパスを戻り値へ
                //===============================
                this.FuncData.VaultOperator.GetProgramFile(realProgramId, fileName, fileTypeNo, tempFileName);

                if (string.IsNullOrEmpty(tempFileName)) {
                    result = 2;
                }
                else {
                    result = 0;
                }

                // The returned path is the temp file that GetProgramFile wrote into, and the
                // caller owns it.
                return tempFileName;
            }
            finally {

                logger.Debug("After GetDownloadProgramDocumentPath();");

            }
        }
    }
}
