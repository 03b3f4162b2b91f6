/*
 * Reports the file version string of the process's entry assembly. The overload that takes a
 * CommandContext ignores that argument and delegates to the parameterless overload.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components.SchemaInfo;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Dac;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
  /// <summary>
  /// バージョン取得機能です
  /// </summary>
  public class FuncGetServiceVersion : BaseFunction
  {
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="funcData">ファンクションデータ</param>
    public FuncGetServiceVersion(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// サービスのバージョンを取得する
    /// </summary>
    /// <param name="dmy">コマンドコンテキスト（未使用）</param>
    /// <returns>サービスのバージョン情報</returns>
    public string GetServiceVersion(CommandContext dmy)
    {
      return GetServiceVersion();
    }

    /// <summary>
    /// サービスのバージョンを取得する
    /// </summary>
    /// <returns>サービスのバージョン情報</returns>
    public string GetServiceVersion()
    {
      // Assembly.GetEntryAssembly can return null when the process was not started from a managed
      // executable, and FileVersion is null when the file has no version resource.
      return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).FileVersion;
    }
  }
}
