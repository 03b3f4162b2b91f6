/*
 * Writes one row to the ProcessInstance, PartProcessing, ToolSetup or Components table as an
 * upsert. doUpdateInsert validates the table name and values. For client requests it also requires
 * the parent row to exist and, when RequireLock is set, checks that the component may be updated.
 * It then tries an update and, only when that affects zero rows, checks the insert keys and
 * inserts. The existence checks and the ProcessID and SequenceID lookups run against the same
 * stores and give back values usable as keys for these writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.PISearchConditions;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
  /// <summary>
  /// ComDoUpdateInsert
  /// </summary>
  internal class ComDoUpdateInsert : BaseFunction {
    //Logger定義
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// ToolSetup inserts that lack a Line key get this value, added to the caller's dictionary at
    /// 1032.
    /// </summary>
    private const string PROGRAM_KEY_LINE_DEFAULT_VALUE = "0";

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="funcData">FuncData</param>
    internal ComDoUpdateInsert(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// UpdateまたはInsert
    /// </summary>
    /// <created>2005/08/18</created>
    /// <param name="TableName">対象テーブル</param>
    /// <param name="Cond">対象キー</param>
    /// <param name="Values">更新値</param>
    /// <param name="Inserted">Insertを行った場合 true</param>
    /// <param name="computerName">コンピュータ名</param>
    /// <param name="userName">ユーザー名</param>
    /// <param name="applicationName">アプリケーション名</param>
    /// <param name="clientRequest">クライアントからの要求であれば true</param>
    /// <returns>処理結果行数</returns>
    public int doUpdateInsert(string TableName, PISearchCondition Cond, Dictionary<string, object> Values,
                              out bool Inserted, string computerName = null, string userName = null, string applicationName = null,
                              bool clientRequest = false) {
      // Inserted stays false if validation throws or the update matches rows.
      Inserted = false;
      int result = 0;
      if (string.IsNullOrEmpty(TableName)) {
        throw new ArgumentException("doUpdateInsert: TableName is Empty.");
      }
      if (!PIOperatorUtil.isValidTableForProcessInformation(TableName)) {
        throw new ArgumentException("doUpdateInsert: Is not a valid table name");
      }
      string errMsg;
      if (!PIOperatorUtil.isValidTypeForDoUpdateInsert(TableName, Values, out errMsg)) {
        throw new ArgumentException(errMsg);
      }

      // For client requests, existParentRecord returns false for any table other than
      // ProcessInstance, PartProcessing and ToolSetup, so a client write to Components always
      // throws here.
      if (clientRequest && !existParentRecord(TableName, Values)) {
        throw new ArgumentException("doUpdateInsert: Parent data does not exist");
      }

      if (clientRequest && this.RequireLock) {
        // Values must contain "ComponentID" here, or the indexer throws. The ID is converted with
        // GetRealId before the lock check.
        string compId = Component.GetRealId(Values["ComponentID"].ToString());
        FuncLoadLockStatus flls = new FuncLoadLockStatus(this.FuncData);
        //対象がツールセットアップより上部の場合、ロック状態の確認を行う。
        flls.componentLevel = ComponentLevel.WeldingPlan;
        // The lock check is done at WeldingPlan level, and a false result aborts the write before
        // any SQL runs.
        if (!flls.GetEnableUpdate(null, compId, computerName, userName, applicationName)) {
          throw new ComponentLockException();
        }
      }

      // A zero count from the update is the only trigger for an insert. For example, an update
      // matching no row returns 0, so doInsert runs and Inserted is set true.
      result = doUpdate(TableName, Cond, Values);
      if (result == 0) {
        Inserted = true;
        result = doInsert(TableName, Values);
      }
      return result;
    }

    /// <summary>
    /// レコードのアップデートを行う
    /// </summary>
    /// <created>2005/07/25</created>
    /// <modified>2008/09/08 溶接取込み連携</modified>
    internal int doUpdate(string TableName, PISearchCondition cond, Dictionary<string, object> values) {
      StringBuilder sbSql = new StringBuilder();
      // The table name is normalized to its canonical casing, and an unknown name throws
      // ArgumentException.
      string tbl = tableForSql(TableName);

      int result = 0;
      try {
        // The store fills sbSql through ref and returns the affected-row count, which is passed
        // straight back.
        result = FuncData.DBManager.GetServerHandlingPIOperator().editUpdateSQL(ref sbSql, tbl, cond, values);
      }
      catch (System.Data.OleDb.OleDbException exdb) {
        // Both OleDb and other failures are logged with a prefix that tells them apart, then
        // rethrown to the caller.
        log.Error("SQL_ERROR" + exdb.Message);
        throw exdb;
      }
      catch (Exception ex) {
        log.Error("NON-SQL-ERROR:" + ex.Message);
        throw ex;
      }
      return result;
    }


    private int doInsert(string TableName, Dictionary<string, object> values) {
      string tbl = tableForSql(TableName);
      // The key check runs before SQL is built. It may also add a default Line to values for
      // ToolSetup.
      if (!chkInsertKeys(tbl, values)) {
        throw new ArgumentException("INSERT values must All keys.");
      }
      int result = 0;
      StringBuilder sbSql = new StringBuilder();
      try {
        result = FuncData.DBManager.GetServerHandlingPIOperator().editInsertSQL(ref sbSql, tbl, values);
      }
      catch (System.Data.OleDb.OleDbException exdb) {
        log.Error("SQL_ERROR" + exdb.Message);
        throw exdb;
      }
      catch (Exception ex) {
        log.Error("NON-SQL-ERROR:" + ex.Message);
        throw ex;
      }
      return result;
    }

    #region 親レコードがあるかどうかのチェック

    /// <summary>
    /// 親レコードがDBに存在するかどうか
    /// </summary>
    /// <modified>2009/04/22 親コンポーネントの有無でexisComponentsRecord()メソッドを使用するよう変更</modified>
    internal bool existParentRecord(string tableName, Dictionary<string, object> values) {
      bool result = false;
      // Table names are compared ignoring case. Each table's parent is checked one level up:
      // ProcessInstance under Components, PartProcessing under ProcessInstance, and ToolSetup
      // under PartProcessing.
      if (string.Compare(tableName, "ProcessInstance", true) == 0) {
        result = exisComponentsRecord(values);
      }
      else if (string.Compare(tableName, "PartProcessing", true) == 0) {
        result = exisProcessInstanceRecord(values);
      }
      else if (string.Compare(tableName, "ToolSetup", true) == 0) {
        result = exisPartProcessingRecord(values);
      }
      else {
        result = false;
      }
      return result;
    }

    /// <summary> 親コンポーネントの有無判定メソッド </summary>
    private bool exisComponentsRecord(Dictionary<string, object> values) {
      return this.exisComponentsRecord(values["ComponentID"].ToString());
    }
    /// <summary>
    /// 親コンポーネントの有無を判定する
    /// </summary>
    /// <param name="compid">親コンポーネントIDの値</param>
    /// <returns>親コンポーネントがあればtrue</returns>
    internal bool exisComponentsRecord(string compid) {
      bool result = false;
      IDbComponent serv = this.FuncData.DBManager.GetServerHandlingComponent();
      if (serv == null) {
        throw new Exception();
      }
      Hashtable ht = new Hashtable();
      // The real component ID is used for the lookup. Any returned row counts as existence.
      ht.Add("@componentId", Fenvilin.VSDD.Components.Component.GetRealId(compid));
      using (VSDDDataReader dr = serv.LoadComponent(ht)) {
        while (dr.Read()) {
          result = true;
        }
      }
      return result;
    }

    /// <summary> 親プロセスインスタンスの有無判定メソッド </summary>
    private bool exisProcessInstanceRecord(Dictionary<string, object> values) {
      // Values must hold "ComponentID" and "ProcessID", or the indexer throws.
      return this.exisProcessInstanceRecord(values["ComponentID"].ToString(),
          values["ProcessID"].ToString());
    }
    /// <summary>
    /// 親プロセスインスタンスが存在するかどうかを判定する
    /// </summary>
    /// <param name="compid">親プロセスインスタンスのコンポーネントIDの値</param>
    /// <param name="procid">親プロセスインスタンスのプロセスIDの値</param>
    /// <returns>親プロセスインスタンスがあればtrue</returns>
    internal bool exisProcessInstanceRecord(string compid, string procid) {
      bool result = false;
      IDbProcessInstance serv = this.FuncData.DBManager.GetServerHandlingProcessInstance();
      if (serv == null) {
        throw new Exception();
      }
      Hashtable ht = new Hashtable();
      ht.Add("@ComponentID", Fenvilin.VSDD.Components.Component.GetRealId(compid));
      ht.Add("@ProcessID", procid);
      // The parent is matched on both ComponentID and ProcessID, so the same process under another
      // component does not count.
      using (VSDDDataReader dr = serv.Select(ht)) {
        while (dr.Read()) {
          result = true;
        }
      }
      return result;
    }

    /// <summary> 親パートプロセッシングの有無判定メソッド </summary>
    private bool exisPartProcessingRecord(Dictionary<string, object> values) {
      // All three keys must be present in values, and each is converted with ToString, so a null
      // value throws.
      return exisPartProcessingRecord(values["ComponentID"].ToString(), values["ProcessID"].ToString(), values["SequenceID"].ToString());
    }
    /// <summary>
    /// 親パートプロセッシングが有るかどうかを判定する
    /// </summary>
    /// <param name="compid">親パートプロセッシングのコンポーネントIDの値</param>
    /// <param name="procid">親パートプロセッシングのプロセスIDの値</param>
    /// <param name="seqid">親パートプロセッシングのシーケンスIDの値</param>
    /// <returns>親パートプロセッシングがあればtrue</returns>
    internal bool exisPartProcessingRecord(string compid, string procid, string seqid) {
      bool result = false;
      IDbPartProcessing serv = this.FuncData.DBManager.GetServerHandlingPartProcessing();
      if (serv == null) {
        throw new Exception();
      }
      Hashtable ht = new Hashtable();
      ht.Add("@ComponentID", Fenvilin.VSDD.Components.Component.GetRealId(compid));
      ht.Add("@ProcessID", procid);
      ht.Add("@SequenceID", seqid);
      using (VSDDDataReader dr = serv.Select(ht)) {
        while (dr.Read()) {
          result = true;
        }
      }
      return result;
    }
    #endregion

    private string tableForSql(string tablename) {
      string result = null;
      // Names are matched in lower case and mapped to the exact casing that chkInsertKeys switches
      // on. For example, "toolsetup" becomes "ToolSetup".
      switch (tablename.ToLower()) {
        case "processinstance":
          result = "ProcessInstance";
          break;
        case "partprocessing":
          result = "PartProcessing";
          break;
        case "toolsetup":
          result = "ToolSetup";
          break;
        case "components":
          result = "Components";
          break;
        default:
          string str = string.Format("tablename {0} is invalid.", tablename);
          log.Info(str);
          throw new ArgumentException(str);
      }
      return result;
    }

    private bool chkInsertKeys(string tbl, Dictionary<string, object> values) {
      bool compOK = false;
      bool pnOK = false;
      bool piOK = false;
      bool seqOK = false;
      bool nodeOK = false;
      bool lineOK = false;
      bool programOK = false;
      // Key names are matched ignoring case, so "componentID" counts as ComponentID. Keys other
      // than these six are ignored.
      foreach (string str in values.Keys) {
        if (str.ToLower().Equals("componentid")) {
          compOK = true;
        }
        else if (str.ToLower().Equals("processid")) {
          pnOK = true;
        }
        else if (str.ToLower().Equals("sequenceid")) {
          seqOK = true;
        }
        else if (str.ToLower().Equals("nodename")) {
          nodeOK = true;
        }
        else if (str.ToLower().Equals("line")) {
          lineOK = true;
        }
        else if (str.ToLower().Equals("programid")) {
          programOK = true;
        }
      }
      // The required keys grow with depth: Components needs ComponentID, ProcessInstance adds
      // ProcessID, and PartProcessing adds SequenceID.
      switch (tbl) {
        case "Components":
          piOK = compOK;
          break;
        case "ProcessInstance":
          piOK = compOK && pnOK;
          break;
        case "PartProcessing":
          piOK = compOK && pnOK && seqOK;
          break;
        case "ToolSetup":
          // ToolSetup passes with ComponentID, ProcessID, SequenceID and NodeName, and only then
          // is Line defaulted to "0" if absent. A ProgramID key alone also passes, but then no
          // Line is added.
          if (compOK && pnOK && seqOK && nodeOK) {
            if (!lineOK) {
              values.Add("Line", PROGRAM_KEY_LINE_DEFAULT_VALUE);     //ライン番号が値無し
            }
            piOK = true;
          }
          if (programOK) {
            piOK = true;
          }
          break;
        default:
          throw new ArgumentException("TableName for INSERT is Invalid:" + tbl);
      }
      if (piOK) {
        return true;
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// プロセスインスタンスのプロセスIDを取得する
    /// </summary>
    /// <param name="componentID">コンポーネントID</param>
    /// <param name="instanceName">インスタンス名</param>
    /// <returns>プロセスID</returns>
    internal string GetPIProcessID(string componentID, string instanceName) {
      string result = null;

      // A null or empty component ID, or a null instance name, returns null without querying. An
      // empty instance name is still queried.
      if (string.IsNullOrEmpty(componentID) || instanceName == null) {
        return null;
      }
      Hashtable ht = new Hashtable();
      ht.Add("@ComponentID", componentID);
      ht.Add("@InstanceName", instanceName);
      try {
        using (VSDDDataReader dr = FuncData.DBManager.GetServerHandlingProcessInstance().GetPIProcessID(ht)) {
          while (dr.Read()) {
            // If several rows match, the last one read wins. The value must be a string, or the
            // cast throws and is caught below.
            result = (string)dr.GetValue(0);
          }
        }
      }
      catch (Exception ex) {
        // Query and cast failures are logged and swallowed, so the caller sees null just as if no
        // row matched.
        log.Error(ex.ToString());
      }
      return result;
    }

    /// <summary>
    /// パートプロセッシングのシーケンスIDを取得する
    /// </summary>
    /// <param name="componentID">コンポーネントID</param>
    /// <param name="processID">プロセスID</param>
    /// <param name="processName">プロセス名</param>
    /// <param name="machineName">ライン名</param>
    /// <param name="assySetupName">アッセンブリセットアップ名</param>
    /// <returns>シーケンスID</returns>
    internal string GetPISequenceID(string componentID, string processID, string processName, string machineName, string assySetupName) {
      string result = null;

      // The component and process IDs must be non-empty, while the three names only need to be
      // non-null.
      if (string.IsNullOrEmpty(componentID) || string.IsNullOrEmpty(processID) || processName == null || machineName == null || assySetupName == null) {
        return null;
      }
      Hashtable ht = new Hashtable();
      ht.Add("@ComponentID", componentID);
      ht.Add("@ProcessID", processID);
      ht.Add("@ProcessName", processName);
      ht.Add("@MachineName", machineName);
      ht.Add("@AssySetupName", assySetupName);
      try {
        using (VSDDDataReader dr = FuncData.DBManager.GetServerHandlingPartProcessing().GetPISequenceID(ht)) {
          while (dr.Read()) {
            // As with the process ID lookup, the last matching row wins, and an exception leaves
            // the result null.
            result = (string)dr.GetValue(0);
          }
        }
      }
      catch (Exception ex) {
        log.Error(ex.ToString());
      }
      return result;
    }
  }
}
