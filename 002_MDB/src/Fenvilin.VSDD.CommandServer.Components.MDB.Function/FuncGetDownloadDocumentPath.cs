/*
 * Downloads an attached document from the vault into a new temporary file and returns that file's
 * local path. One overload takes an entity key, fills in its path from the document ID when
 * missing, and reports the file type number read from the path. The other finds the document path
 * from a component ID and a file type number. Both split the document path into a parent path and
 * a file name, then call VaultOperator.GetFile with the temp file as the target.
 */
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System;
using System.IO;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 指定した添付ファイルのローカルファイルパスを取得します。
    * ver.2.2.3.3
    */
    public class FuncGetDownloadDocumentPath : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        bool isDebug = false;

        public FuncGetDownloadDocumentPath(FuncData funcData) : base(funcData) { }

        /**
        * @brief 指定した添付ファイルのローカルファイルパスを取得します。
        * ver.2.2.3.3
        */
        public string GetDownloadDocumentPath(CommandContext commandContext, IEntityKey documentKey) {
            string strFileTypeNo;
            // Delegates to the key overload and drops the file type number it reports.
            return GetDownloadDocumentPath(commandContext, documentKey, out strFileTypeNo);
        }

        /**
        * @brief 指定した添付ファイルのローカルファイルパスを取得します。
        * ver.2.2.3.3
        */
        public string GetDownloadDocumentPath(CommandContext commandContext, IEntityKey documentKey, out string dlFileTypeNo) {

            if (documentKey == null) {
                // Only the key itself is checked. A key with a null path is completed below, but
                // its handle is not checked.
                throw new ArgumentNullException("documentKey");
            }

            try {
                // Path.GetTempFileName creates an empty file on disk and returns its name. That
                // file becomes the download target, and the caller owns it.
                string tempFileName = Path.GetTempFileName();

                logger.DebugFormat("Before GetDownloadDocumentPath tempFileName = [{0}]", tempFileName);
                logger.DebugFormat("Path.GetTempFileName 213 START value = {0}", tempFileName);

                //===============================
                //0-1.ヘルパーインスタンスを取得
                //===============================
                IDbDocument objDH = FuncData.DBManager.GetServerHandlingDocument();
                if (objDH == null) {
                    throw new Exception();
                }
                //===============================
                //0-2.DocumentPath確認・取得
                //===============================
                if (documentKey.Path == null) {
                    // The path is looked up only when it is null, and the result is written back
                    // into the caller's key object. An empty result raises ApplicationException
                    // naming the document ID.
                    documentKey.Path = objDH.FindDocumentPath(documentKey.Handle);
                    if (string.IsNullOrEmpty(documentKey.Path)) {
                        throw new ApplicationException("document not found (ID: " + documentKey.Handle + ")");
                    }
                }

                //===============================
                //0-3.ドキュメントのファイル名・種別を取得
                //===============================
                string fileName = vSDDPath.GetDocumentFileName(documentKey.Path);
                // Both the file name and the type number come from the document path through
                // vSDDPath.
                string fileTypeNo = vSDDPath.GetDocumentFileTypeNo(documentKey.Path);
                //===============================
                //0-4.ファイルのダウンロード実行
                //===============================
                FuncData.VaultOperator.GetFile(vSDDPath.GetParentPath(documentKey.Path), fileName, fileTypeNo, tempFileName);

                //===============================
                //0-5.ローカルのファイルパスを戻り値へ
                //===============================
                dlFileTypeNo = fileTypeNo;
                // The out value is set just before returning. If any earlier step throws, the
                // exception reaches the caller instead.
                return tempFileName;
            }
            finally {

                // The closing debug line is logged whether the download succeeds or throws.
                logger.Debug("After GetDownloadDocumentPath();");

            }

        }

        /**
        * @brief 指定した添付ファイルのローカルファイルパスを取得します。
        * ver.2.2.3.3
        */
        public string GetDownloadDocumentPath(CommandContext commandContext, string componentId, string fileTypeNo) {

            try {
                // A new empty temp file is created for each call, as in the key overload.
                var tempFileName = Path.GetTempFileName();

                logger.DebugFormat("Before GetDownloadDocumentPath tempFileName = [{0}]", tempFileName);
                logger.DebugFormat("Path.GetTempFileName 214 START value = {0}", tempFileName);

                //===============================
                //0-1.ヘルパーインスタンスを取得
                //===============================
                IDbDocument objDH = FuncData.DBManager.GetServerHandlingDocument();
                // The document handler is required to turn the component ID and type number into a
                // document path.
                if (objDH == null) {
                    throw new Exception();
                }
                //===============================
                //0-2.DocumentPath確認・取得
                //===============================
                var documentPath = objDH.FindDocumentPath(componentId, fileTypeNo);
                // No not-found check follows in this overload. The path goes straight into the
                // name and parent-path helpers.
                logger.DebugFormat("documentPath = [{0}]", documentPath);

                //===============================
                //0-3.ドキュメントのファイル名を取得
                //===============================
                var fileName = vSDDPath.GetDocumentFileName(documentPath);
                //===============================
                //0-4.ファイルのダウンロード実行
                //===============================
                FuncData.VaultOperator.GetFile(vSDDPath.GetParentPath(documentPath), fileName, fileTypeNo, tempFileName);
                // The caller's fileTypeNo is passed to the vault as given, not derived from the
                // path.
                logger.DebugFormat("downloadFilePath = [{0}]", tempFileName);
                //===============================
                //0-5.ローカルのファイルパスを戻り値へ
                //===============================
                return tempFileName;
            }
            finally {

                // Logged from finally, so it appears on both success and failure.
                logger.Debug("After GetDownloadDocumentPath();");

            }
        }

    }
}
