/*
 * Uploads a local file as the content of an existing document by delegating to ComUploadDocument.
 * The Synchronized attribute makes concurrent calls on the same instance run one at a time. The
 * command context is accepted but not used. The debug lines before and after the upload are always
 * written, because the second sits in finally and also runs when the upload throws.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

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
  /// ドキュメントをアップロードするクラスです。
  /// </summary>
  public class FuncUploadDocument : BaseFunction
  {
    /// <summary>
    /// ロガーです。
    /// </summary>
    private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// コンストラクタです。
    /// </summary>
    /// <param name="funcData">機能処理のデータストア</param>
    public FuncUploadDocument(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// ドキュメントをアップロードします
    /// </summary>
    /// <param name="commandContext">コマンドコンテキスト。</param>
    /// <param name="documentKey">アップロードするドキュメント。</param>
    /// <param name="documentFilePath">アップロードするファイル。</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void UploadDocument(CommandContext commandContext, IEntityKey documentKey, string documentFilePath)
    {
      try
      {
        logger.Debug("Before UploadDocument();");

        var comUploadDocument = new ComUploadDocument(this.FuncData);
        comUploadDocument.UploadDocument(documentKey, documentFilePath);
      }
      finally
      {
        logger.Debug("After UploadDocument();");
      }
    }
  }
}
