/*
 * Downloads one stored document to a local file path. If the key has no path, the path is looked
 * up from the key's handle through the server document handler and written back onto the key. The
 * path is then split into parent folder, file name and file-type number, and these go with the
 * target path to the vault operator held in FuncData. Debug entries mark the start and end of the
 * call.
 */
using System;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Repositories;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// vSDD Command Server DB処理(説明：Document Download(ダウンロード ドキュメント))クラス<br/>
    /// </summary>
    /// <remarks>
    /// <table border="1">
    ///   <tr>
    ///     <th>No</th>
    ///     <th>Method Name</th>
    ///     <th>Description</th>
    ///     <th>Name</th>
    ///     <th>Date</th>
    ///     <th>Comment</th>
    ///   </tr>
    ///   <tr>
    ///     <td>1</td>
    ///     <td>DownloadDocument</td>
    ///     <td>指定ドキュメントをダウンロードする</td>
    ///     <td>X.X.X</td>
    ///     <td>20XX/XX/XX</td>
    ///     <td>新規作成</td>
    ///   </tr>
    /// </table>
    /// </remarks>
    class ComDownloadDocument : BaseFunction
    {
        private bool isDebug;
        /// <summary>
        /// One logger for the whole class, named after it and shared by every instance.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>DBアクセスのメソッド等を保有クラス</summary>
        /// <param name="funcData">Functionクラスを呼び出す為の変数が大量に格納されている保有クラス</param>
        internal ComDownloadDocument(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// 指定されたドキュメントをダウンロードして指定されたファイルパスに保存する
        /// </summary>
        internal void DownloadDocument(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext,
            IEntityKey documentKey, string downloadFilePath)
        {
            // There is no catch, so a failed lookup or transfer goes straight to the caller; the
            // finally block only makes sure the closing debug entry is written.
            try
            {
                logger.Debug("Before DownloadDocument();");

                // 詳細パスが未設定の場合は、ハンドルから詳細パスを取得する
                if (documentKey.Path == null)
                {
                    // The handle is used only when the caller gave no path, so a key that already
                    // has a path skips this database lookup.
                    IDbDocument dbDocument = DBManager.GetServerHandlingDocument();
                    // The resolved path is stored on the caller's own key object, so the caller
                    // sees it afterwards and a repeat call with the same key does not look it up
                    // again.
                    documentKey.Path = dbDocument.FindDocumentPath(documentKey.Handle);
                    // A null and an empty result both count as a missing document, and the handle
                    // is put in the message so the failed lookup can be traced.
                    if (string.IsNullOrEmpty(documentKey.Path))
                    {
                        // ドキュメントがなかった場合は例外する
                        throw new ApplicationException("document not found (ID: " + documentKey.Handle + ")");
                    }
                }

                // ダウンロードするドキュメントのファイル名とファイルタイプを取得する
                string filename = vSDDPath.GetDocumentFileName(documentKey.Path);
                // File name, file-type number and parent folder all come from the same path, so a
                // path resolved above is used for all three.
                string fileType = vSDDPath.GetDocumentFileTypeNo(documentKey.Path);

                // ドキュメント取得処理を実行する
                FuncData.VaultOperator.GetFile(vSDDPath.GetParentPath(documentKey.Path), filename, fileType, downloadFilePath);
            }
            finally
            {
                logger.Debug("After DownloadDocument();");
            }
        }
    }
}
