/*
 * Tests whether the SDD side is usable. If no SDD server is known, it returns false immediately.
 * Otherwise it creates a new SddDbManager and stores it on the shared FuncData, replacing any
 * previous instance. A SqlException during that creation is logged and returned as false. Any
 * other exception reaches the caller.
 */
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Dac;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;

using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
  /// <summary>
  /// SDD接続ツールクラス
  /// </summary>
  public class FuncWcfConnectSdd : BaseFunction
  {
    /// <summary>
    /// ロガーです。
    /// </summary>
    private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// コンストラクタです。
    /// </summary>
    /// <param name="funcData">機能処理のデータストア</param>
    public FuncWcfConnectSdd(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// SDD接続テスト
    /// </summary>
    /// <param name="commandContext">コマンドコンテキスト</param>
    /// <returns>接続可否</returns>
    public bool WcfConnectSdd(CommandContext commandContext)
    {
      try
      {
        if (ComSddScheduleController.IsExistSddServer == false)
        {
          return false;
        }

        this.FuncData.SddDbManager = new SddDbManager();
      }
      catch (System.Data.SqlClient.SqlException sqlexp)
      {
        logger.Error("Failed to connect to SDD-DB.");
        logger.Error(sqlexp.ToString());
        return false;
      }

      return true;
    }
  }
}
