/*
 * Fetches the file stored for one document of one program and passes its bytes back through an out
 * buffer, with a status code. DownloadProgramDocumentById converts both ids and requires a tool
 * setup for the program. It loads the document record to get its Name and Type, and has the vault
 * operator write the matching program file into a fresh temp file. It then reads that file and
 * lets it be deleted when the stream closes. Codes: 0 success, 1 no tool setup, 2 document missing
 * or lacking a name or type.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 指定したProgramに紐づくドキュメントをダウンロードするファンクションクラス
    /// 
    /// </summary>
    /// <remarks>       
    /// Class Name    : FuncDownloadProgramDocumentById
    /// Version       : 1.0.0
    /// 
    /// </remarks>
    public class FuncDownloadProgramDocumentById : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">FuncData</param>
        public FuncDownloadProgramDocumentById(DataStore.FuncData funcData)
          : base(funcData)
        {
        }

        /// <summary>
        /// プログラムドキュメントのダウンロード
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="programId">詳細を表示するプログラムのプログラムID</param>
        /// <param name="documentId">プログラムPを表示するドキュメントのドキュメントID</param>
        /// <param name="retbuf">バッファ</param>
        /// <returns>0:正常終了 1:ツールセットアップ情報がない 2:ドキュメントがない</returns>
        public int DownloadProgramDocumentById(CommandContext commandContext, string programId, string documentId, out byte[] retbuf)
        {
            // Assigned first so the out parameter is an empty array, not null, on the early
            // returns with codes 1 and 2.
            retbuf = new byte[0];

            try
            {
                // 内部パス取得用の作業領域を用意
                string exportPath = Path.GetTempFileName();
                log.DebugFormat("Path.GetTempFileName 212 START value = {0}", exportPath);
                log.DebugFormat("Before DownloadProgramDocumentById programId = [{0}], documentId = [{1}]", programId, documentId);
                // プログラムID/ドキュメントID取得
                string realProgramId = Program.GetRealId(programId);
                string realDocumentId = Document.GetRealId(documentId);

                // ファイル取得に必要な情報
                string fileName = "";
                string fileType = "";
                object fileNameObj = "";
                object fileTypeObj = "";

                // プログラム作成時に、ツールのプリセットセットアップが行われているかチェック
                FuncIsExistToolSetupByProgramId func = new FuncIsExistToolSetupByProgramId(FuncData);
                // This is checked before the document is loaded, so a program without tool setup
                // yields 1 even when the document exists.
                if (!func.isExistToolSetupByProgramId(realProgramId))
                {
                    return 1;
                }

                // ドキュメントのレコードをロード
                IEntityKey documentKey = new EntityKey(realDocumentId, "");
                FuncLoadDocument loadFunc = new FuncLoadDocument(FuncData);
                IDictionary<string, object> documentRecord = loadFunc.LoadDocument(commandContext, documentKey);
                if (documentRecord == null)
                {
                    // 0件の場合は、エラー修了
                    return 2;
                }
                // ファイル取得に必要な情報を取得
                if (!(documentRecord.TryGetValue("Name", out fileNameObj)
                    && documentRecord.TryGetValue("Type", out fileTypeObj)))
                {
                    return 2;
                }
                // A value that is not a string throws InvalidCastException here instead of
                // producing a status code.
                fileName = (string)fileNameObj;
                fileType = (string)fileTypeObj;
                if (string.Compare(fileName, "") == 0 || string.Compare(fileType, "") == 0)
                {
                    return 2;
                }

                // ドキュメントのファイルを取得
                FuncData.VaultOperator.GetProgramFile(realProgramId, fileName, fileType, exportPath);

                //byte 配列に代入
                using (FileStream fs = new FileStream(exportPath, FileMode.Open,
                                            FileAccess.Read, FileShare.Delete, 8, FileOptions.DeleteOnClose))
                {
                    retbuf = new byte[fs.Length];
                    fs.Read(retbuf, 0, (int)fs.Length);
                }

                return 0;
            }
            finally
            {
                log.Debug("After DownloadProgramDocumentById();");
            }
        }
    }
}
