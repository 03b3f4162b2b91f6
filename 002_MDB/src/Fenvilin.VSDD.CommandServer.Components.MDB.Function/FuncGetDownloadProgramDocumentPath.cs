/*
 * Fetches one document of a program into a local temporary file and returns that file's path. A
 * temporary file is created first. The program and document IDs are then normalized, and the
 * program must have a linked tool setup. The document's attribute set is loaded, and it must
 * contain non-empty Name and Type. The vault operator then writes the program file for that name
 * and type into the temporary file. The outcome goes out through result: 0 with the path on
 * success, 1 when no tool setup is linked, and 2 when the document or its Name/Type is missing. On
 * codes 1 and 2 the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.IO;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Dac;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
  /// <summary>
  /// プログラムドキュメントをダウンロードパスするクラスです。
  /// </summary>
  public class FuncGetDownloadProgramDocumentPath : BaseFunction
  {
    /// <summary>
    /// ロガーです。
    /// </summary>
    private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private bool isDebug = false;

    /// <summary>
    /// コンストラクタです。
    /// </summary>
    /// <param name="funcData">機能処理のデータストア</param>
    public FuncGetDownloadProgramDocumentPath(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// プログラムドキュメントをダウンロードパスします
    /// </summary>
    /// <param name="commandContext">コマンドコンテキスト。</param>
    /// <param name="programId">プログラムID。</param>
    /// <param name="documentId">ドキュメントID</param>
    /// <param name="result">処理結果</param>
    /// <returns>処理結果。</returns>
    public string GetDownloadProgramDocumentPath(CommandContext commandContext,
      string programId, string documentId, out int result)
    {
      // The finally block only logs. Exceptions from the lookups, the cast or the vault call are
      // not caught here and reach the caller, and in that case result is not assigned.
      try
      {
        //テンポラリファイル
        string tmpTakeFilePath = Path.GetTempFileName();

        //Debug出力
        logger.DebugFormat("Before DownloadProgramDocumentById programId = [{0}], documentId = [{1}]", programId, documentId);
        logger.DebugFormat("Path.GetTempFileName 215 START value = {0}", tmpTakeFilePath);

        //プログラムID
        string tmpProgramID = Program.GetRealId(programId);

        //ドキュメントID
        string tmpDocumentID = Document.GetRealId(documentId);

        //ファイル名、タイプ取得用変数
        string tmpFileName = "";
        string tmpFileType = "";

        //一時取得用変数
        object tmpNameObject = "";
        object tmpTypeObject = "";

        //治工具の存在確認
        FuncIsExistToolSetupByProgramId funcIsExistToolSetupByProgramId =
          new FuncIsExistToolSetupByProgramId(this.FuncData);
        // Result code 1 is returned when the program has no tool setup. The document itself is not
        // examined in this case.
        if (!funcIsExistToolSetupByProgramId.isExistToolSetupByProgramId(tmpProgramID))
        {
          //紐付く治工具が見つからないからエラーだよ
          result = 1;
          return null;
        }

        //ドキュメントキー
        IEntityKey tmpDocumentKey = new EntityKey(tmpDocumentID, "");

        //ドキュメントファイルアトリビュート取得
        FuncLoadDocument tmpFuncLoadDocument = new FuncLoadDocument(this.FuncData);
        // The key combines the normalized document ID with an empty path. A null return means the
        // document was not found.
        IDictionary<string, object> tmpDocumentAtribute = tmpFuncLoadDocument.LoadDocument(commandContext, tmpDocumentKey);

        //指定したドキュメントの情報が無ければエラー
        if (tmpDocumentAtribute == null)
        {
          // Result code 2 covers every document-side failure: the document is not found, an
          // attribute key is absent, or an attribute value is empty.
          result = 2;
          return null;
        }

        //取得できる情報が無ければエラー
        if (!tmpDocumentAtribute.TryGetValue("Name", out tmpNameObject) ||
          !tmpDocumentAtribute.TryGetValue("Type", out tmpTypeObject))
        {
          // Both keys must be present. If either "Name" or "Type" is absent, the method fails
          // before any cast is attempted.
          result = 2;
          return null;
        }

        //取得できる情報が無ければエラー
        tmpFileName = (string)tmpNameObject;
        // These are direct casts, so a non-string attribute value throws InvalidCastException out
        // of the method instead of producing code 2.
        tmpFileType = (string)tmpTypeObject;

        if (string.IsNullOrEmpty(tmpFileName) || string.IsNullOrEmpty(tmpFileType))
        {
          result = 2;
          return null;
        }

        // The file is chosen by program ID together with file name and type, and its content is
        // written into the temporary file created at the start.
        FuncData.VaultOperator.GetProgramFile(tmpProgramID, tmpFileName, tmpFileType, tmpTakeFilePath);

        result = 0;

        // The returned path points at the temporary file, which this method does not delete after
        // a successful download.
        return tmpTakeFilePath;
      }
      finally
      {
        logger.Debug("After GetDownloadProgramDocumentPath();");
      }
    }
  }
}
