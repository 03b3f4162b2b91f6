/*
 * Uploads a program document identified by program keys instead of an ID. The keys are resolved to
 * a program ID first. A non-zero lookup code is returned unchanged and nothing is stored.
 * Otherwise all arguments are passed on unchanged to FuncUploadProgramDocumentById, which performs
 * the tool-setup, lock and duplicate checks, the insert, the vault copy and the timestamp updates.
 * The caller therefore receives either a lookup code or that method's result, and exceptions from
 * either step propagate.
 */
using System;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Dac;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
  /// <summary>
  /// プログラムドキュメントをアップロードするクラスです。
  /// </summary>
  public class FuncUploadProgramDocumentByKeys : BaseFunction
  {
    /// <summary>
    /// ロガーです。
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// コンストラクタです。
    /// </summary>
    /// <param name="funcData">機能処理のデータストア</param>
    public FuncUploadProgramDocumentByKeys(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// This overload uses the same defaults as the ID-based overload: it refreshes last-write times
    /// and uses the current time for creation and last write.
    /// </summary>
    public int UploadProgramDocumentByKeys(CommandContext commandContext, ProgramKeys keys,
      string fileName, string fileType, string comment, string documentFilePath,
      string computerName, string userName, string applicationName)
    {
      return UploadProgramDocumentByKeys(commandContext, keys, fileName, fileType, comment, documentFilePath,
              computerName, userName, applicationName, true, false, DateTime.Now, DateTime.Now);
    }

    /// <summary>
    /// プログラムドキュメントをアップロードします
    /// </summary>
    /// <param name="commandContext">コマンドコンテキスト。</param>
    /// <param name="keys">プログラムキー情報。</param>
    /// <param name="fileName">ファイル名。</param>
    /// <param name="fileType">ファイルタイプ。</param>
    /// <param name="comment">コメント。</param>
    /// <param name="documentFilePath">アップロードするファイル。</param>
    /// <param name="computerName">コンピューター名。</param>
    /// <param name="userName">ユーザー名。</param>
    /// <param name="applicationName">アプリケーション名。</param>
    /// <param name="IsUpdateLastWriteTime">最終更新日時を書き換える場合、True</param>
    /// <param name="IsUpdateLastWriteTimeProgramOnly">自親（治工具）の最終更新日時を書き換える場合、True</param>
    /// <param name="creationTime">作成日時</param>
    /// <param name="lastWriteTime">最終更新日時</param>
    /// <returns>処理結果。</returns>
    public int UploadProgramDocumentByKeys(CommandContext commandContext, ProgramKeys keys,
      string fileName, string fileType, string comment, string documentFilePath,
      string computerName, string userName, string applicationName, bool IsUpdateLastWriteTime, bool IsUpdateLastWriteTimeProgramOnly,
      DateTime creationTime, DateTime lastWriteTime)
    {
      log.Debug("Before UploadProgramDocumentByKeys();");
      try
      {
        //プログラムを検索
        ComChangeProgramKeysToProgramId comChangeProgramKeysToProgramId = new ComChangeProgramKeysToProgramId(this.FuncData);
        string programId = "";
        // programId is assigned through the out parameter. It is used only when the lookup returns
        // 0.
        int findProgramResult = comChangeProgramKeysToProgramId.changeProgramKeysToProgramId(keys, string.Empty, out programId);
        if (findProgramResult != 0)
        {
          // The lookup's non-zero code is returned as is, before any lock check or database
          // change.
          return findProgramResult;
        }

        FuncUploadProgramDocumentById funcUploadProgramDocumentById = new FuncUploadProgramDocumentById(this.FuncData);

        // A new instance is created over the same FuncData, so the database manager and vault
        // operator are shared with this call.
        return funcUploadProgramDocumentById.UploadProgramDocumentById(
          commandContext, programId,
          fileName, fileType, comment, documentFilePath,
          computerName, userName, applicationName, IsUpdateLastWriteTime, IsUpdateLastWriteTimeProgramOnly, creationTime, lastWriteTime);
      }
      finally
      {
        log.Debug("After UploadProgramDocumentByKeys();");
      }
    }
  }
}
