/*
 * Registers a new document under a program and stores its file. First the program ID is normalized
 * and a linked tool setup is required, otherwise 1 is returned. When RequireLock is set, a lock
 * held by someone else throws. A document with the same name and type under the program also
 * throws. Then a document row with a new ID is inserted and the file is added to the vault.
 * Depending on two flags, parent last-write times are refreshed. Finally DeleteInsertExistSYPK
 * runs and CSV output is started asynchronously, and 0 is returned.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections;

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
  public class FuncUploadProgramDocumentById : BaseFunction
  {
    /// <summary>
    /// ロガーです。
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// コンストラクタです。
    /// </summary>
    /// <param name="funcData">機能処理のデータストア</param>
    public FuncUploadProgramDocumentById(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// This overload refreshes the component and tool-setup times and uses the current time for
    /// both timestamps. DateTime.Now is read twice, so the two values can differ slightly.
    /// </summary>
    public int UploadProgramDocumentById(CommandContext commandContext, string programId,
      string fileName, string fileType, string comment, string documentFilePath,
      string computerName, string userName, string applicationName)
    {
      return UploadProgramDocumentById(commandContext, programId, fileName, fileType, comment, documentFilePath,
        computerName, userName, applicationName, true, false, DateTime.Now, DateTime.Now);
    }

    /// <summary>
    /// プログラムドキュメントをアップロードします
    /// </summary>
    /// <param name="commandContext">コマンドコンテキスト。</param>
    /// <param name="programId">プログラムID。</param>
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
    public int UploadProgramDocumentById(CommandContext commandContext, string programId,
      string fileName, string fileType, string comment, string documentFilePath,
      string computerName, string userName, string applicationName, bool IsUpdateLastWriteTime, bool IsUpdateLastWriteTimeProgramOnly,
      DateTime creationTime, DateTime lastWriteTime)
    {
      log.Debug("Before UploadProgramDocumentById();");
      try
      {
        //プログラムID。
        programId = Program.GetRealId(programId);

        //治工具の存在確認
        FuncIsExistToolSetupByProgramId funcIsExistToolSetupByProgramId = new FuncIsExistToolSetupByProgramId(this.FuncData);
        if (!funcIsExistToolSetupByProgramId.isExistToolSetupByProgramId(programId))
        {
          //紐付く治工具が見つからないからエラーだよ
          return 1;
        }

        // Lock result code 2 means another user holds the lock. Every other code lets the upload
        // proceed.
        if (true == RequireLock)
        {
          var funcLoadLockStatus = new FuncLoadLockStatusProgram(this.FuncData);
          int resultCode = funcLoadLockStatus.LoadLockStatusProgram(commandContext, programId, computerName, userName, applicationName);
          //ロックの状態を判定する。
          if (2 == resultCode)
          {
            //別のユーザがロックしている場合は、例外
            throw new ComponentLockException();
          }
        }

        IDbDocument dbDocument = this.DBManager.GetServerHandlingDocument();

        //指定したプログラムにド追加しようとしているドキュメントが既に存在したらエラー。
        if (dbDocument.FindDocumentId(programId, fileName, fileType) != null)
        {
          System.Text.StringBuilder sb = new System.Text.StringBuilder();
          sb.Append("ProgramID=" + programId + ", FileName=" + fileName + ", FileType=" + fileType);
          log.Info(sb.ToString() + ": document already exists.");
          throw new ApplicationException(sb.ToString() + ": document already exists.");
        }

        #region プログラムドキュメントを登録する。
        Hashtable ht = new Hashtable();

        string creID = ComponentsUtil.CreateDocumentId();

        ht.Clear();
        ht.Add("@documentId", creID);
        ht.Add("@ownerId", programId);
        ht.Add("@name", fileName);
        ht.Add("@type", fileType);
        // A null comment is stored as an empty string.
        if (comment == null)
        {
          comment = string.Empty;
        }
        ht.Add("@comment", comment);

        // Both times are stored as text produced by DateTime.ToString, so the format follows the
        // current culture.
        ht.Add("@creationTime", creationTime.ToString());
        ht.Add("@lastWriteTime", lastWriteTime.ToString());

        dbDocument.Insert(ht);
        #endregion

        // The database row is inserted before the file is added to the vault.
        FuncData.VaultOperator.AddProgramFile(programId, fileName, fileType, documentFilePath);

        #region 添付ファイルの最終更新日の更新
        // When both flags are true, the tool-setup time is updated twice: once here and once in
        // the next block.
        if (true == IsUpdateLastWriteTime)
        {
          //コンポーネントコンポーネント側添付ファイル最終更新日時更新
          UpdateParentComponentLastWriteTime(programId);

          //ツールセットの最終更新日時を更新
          UpdateParentToolSetupLastWriteTime(programId);
        }

        if (true == IsUpdateLastWriteTimeProgramOnly)
        {
          //ツールセットの最終更新日時を更新
          UpdateParentToolSetupLastWriteTime(programId);
        }
        #endregion

        //切り替え日の前後で実行プログラムを修正するバグのための切り替え日以前の最終更新日を差し替え最終更新日から算出する対策
        ComUpdateAttribute selectedComUpdateAttribute = new ComUpdateAttribute(this.FuncData); 
        selectedComUpdateAttribute.DeleteInsertExistSYPK(programId);

        //CSVの出力処理
        ComEstimateCsv csvPut = new ComEstimateCsv(this.FuncData, true);
        // The CSV output starts asynchronously, and the method returns 0 without waiting for it.
        csvPut.OutputEstimateCsvAsynchronous(programId, fileName, fileType, applicationName, null);

        return 0;
      }
      finally
      {
        log.Debug("After UploadProgramDocumentById();");
      }
    }

    /// <summary>
    /// Exactly one component row must be updated. Zero or several updated rows both throw
    /// ApplicationException.
    /// </summary>
    private void UpdateParentComponentLastWriteTime(string programId)
    {
      //プログラムIDを入力とした、コンポーネントテーブル側の添付ファイル最終更新日時を更新する

      if (string.IsNullOrEmpty(programId)) throw new ArgumentException();

      programId = Program.GetRealId(programId);

      Hashtable ht = new Hashtable();

      ht.Clear();
      ht.Add("@ProgramID", programId);

      if (1 != this.FuncData.DBManager.GetServerHandlingComponent().UpdateParentComponentLastWriteTime(ht))
      {
        throw new ApplicationException("ProgramID:" + programId + " : component update failed (LastWriteTime).");
      }
    }

    private void UpdateParentToolSetupLastWriteTime(string programId)
    {
      if (string.IsNullOrEmpty(programId)) throw new ArgumentException();

      programId = Program.GetRealId(programId);

      IDbToolSetup dbToolSetup = this.FuncData.DBManager.GetServerHandlingToolSetup();
      // The method returns silently without updating when the tool setup does not allow its
      // program last-write time to be updated.
      if (false == dbToolSetup.CanUpdateProgramLastWriteTime(programId)) return;

      Hashtable ht = new Hashtable();

      ht.Clear();
      ht.Add("@ProgramID", programId);

      // As with the component update, any row count other than one is treated as failure and
      // throws.
      if (dbToolSetup.UpdateParentToolSetupLastWriteTime(ht) != 1)
      {
        throw new ApplicationException("ProgramID:" + programId + " : toolset update failed (LastWriteTime).");
      }
    }
  }
}
