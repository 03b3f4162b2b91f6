/*
 * Deletes welding-program data tied to components. deleteProgramDataByComponentId is the composite
 * entry point. It drops the components listed as special-mode items, then deletes program
 * documents, followed by tool setups, part processings and process instances, and finally
 * update-time rows whose program no longer exists. Each helper rejects a null list with
 * ArgumentException and returns 0 or an empty result for an empty list before reaching the
 * database. Each helper also writes before and after debug entries; the after entry is written in
 * a finally block, so it appears even when the helper throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Microsoft.Win32;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Shell;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
  /// <summary>
  /// ComDeleteProgramData
  /// </summary>
  /// <created>2008/09/12</created>
  internal class ComDeleteProgramData : BaseFunction {
    static readonly private ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    //デバッグモードフラグ
    private bool isDebug = false;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="funcData">FuncData</param>
    public ComDeleteProgramData(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// 部品削除に伴うプログラムデータの削除
    /// </summary>
    /// <created>2008/09/12</created>
    /// <param name="componentIdAll">与えられた全コンポーネントID</param>
    /// <param name="items">物理削除モードまたはGaslessMode削除モード</param>
    /// <param name="programIds">溶接プログラムのDocumentIDのみのリスト</param>
    internal void deleteProgramDataByComponentId(
        List<string> componentIdAll, IList<IDictionary<string, object>> items, out List<string> programIds) {
      logger.DebugFormat("Before deleteProgramDataByComponentId();");
      programIds = new List<string>();
      List<string> componentIds = null;
      // Components named in items are excluded here. Only the remaining IDs flow into every delete
      // below.
      componentIds = getComponentIDsToDelete(componentIdAll, items);
      // The returned program IDs are handed back through the out parameter so the caller can clean
      // the vault for the same programs.
      programIds = deleteProgramDocumentByComponentId(componentIds);
      // Both flags are passed as false, and children are deleted before parents: tool setup, then
      // part processing, then process instance.
      deleteToolSetupByComponentIds(componentIds, false, false);
      deletePartProcessingByComponentIds(componentIds, false, false);
      deleteProcessInstanceByComponentIds(componentIds, false, false);
      // プログラム検証時間情報不一致レコード削除処理追加
      this.FuncData.DBManager.GetServerHandlingSemModelUpdateTime().DeleteNotExistsProgram();
      logger.DebugFormat("After deleteProgramDataByComponentId();");
    }

    /// <summary>
    /// 与えられた全コンポーネントIDから通常削除対象のコンポーネントIDを求める
    /// 物理削除モードまたはGaslessMode削除モードものは除外する
    /// </summary>
    /// <created>2008/09/12</created>
    /// <param name="componentIds">与えられた全コンポーネントID</param>
    /// <param name="items">物理削除モードまたはGaslessMode削除モード</param>
    /// <returns>通常削除対象の部品IDリスト</returns>
    internal List<string> getComponentIDsToDelete(
        List<string> componentIds, IList<IDictionary<string, object>> items) {
      List<string> compIdList = new List<string>();
      // With no items, the caller's own list instance is returned, not a copy.
      if (items == null) {
        return componentIds;
      }
      foreach (string id in componentIds) {
        bool isExists = true;
        // Each item is cast to Dictionary<string, object>, so an item of another IDictionary type
        // throws InvalidCastException. Each ID is checked against every item, stopping at the
        // first match.
        foreach (Dictionary<string, object> dateItem in items) {
          object items2;
          if (dateItem.TryGetValue("ItemType", out items2)) {
            string itemType = items2 as string;
            // An item excludes an ID only when its ItemType is exactly "Component"
            // (case-sensitive) and its "ID" string equals the ID. Items missing either key, or
            // holding non-string values, are ignored.
            if ((itemType != null) && (String.Compare(itemType, "Component") == 0)) {
              if (dateItem.TryGetValue("ID", out items2)) {
                string id2 = items2 as string;
                if ((id2 != null) && (String.Compare(id, id2) == 0)) {
                  isExists = false;
                  break;
                }
              }
            }
          }
        }
        if (isExists) {
          compIdList.Add(id);
        }
      }
      return compIdList;
    }

    /// <summary>
    /// 部品削除に伴うプログラム本体の削除
    /// </summary>
    /// <created>2008/9/16</created>
    /// <param name="targetIds">対象部品ID</param>
    /// <returns>削除されたプログラムIDのドキュメントIDのみのリスト</returns>
    internal List<string> deleteProgramDocumentByComponentId(List<string> targetIds) {
      List<string> targetCompIds = new List<string>();
      foreach (string strComponentIdAll in targetIds) {
        // Only IDs of exactly 33 characters whose last character is "c" are used. For example, a
        // 32-character ID plus "c" qualifies, while a 32-character ID does not.
        if (strComponentIdAll.Length == 33) {
          string category = strComponentIdAll.Substring(32);
          if (String.Compare(category, "c") == 0) {
            targetCompIds.Add(strComponentIdAll);
          }
        }
      }

      // When no ID qualifies, the selection returns an empty list and the document delete then
      // returns 0.
      List<string> programIds = this.selectProgramIdsByComponentIds(targetCompIds);
      deleteDocumentByProgramIds(programIds);
      return programIds;
    }

    /// <summary>
    /// 指定されたコンポーネントに関連するプログラムIDを取得します
    /// </summary>
    /// <created>2008/09/08</created>
    /// <param name="componentIds">コンポーネントIDリスト</param>
    /// <returns>プログラムID List</returns>
    /// <exception cref="ArgumentException">componentIdsが null</exception>
    internal List<string> selectProgramIdsByComponentIds(List<string> componentIds) {
      logger.DebugFormat("Before selectProgramIdsByComponentId();");
      if (componentIds == null) {
        throw new ArgumentException();
      }
      if (componentIds.Count == 0) {
        return new List<string>();
      }
      try {
        IDbToolSetup serv = this.FuncData.DBManager.GetServerHandlingToolSetup();
        if (serv == null) {
          // A missing tool setup store is reported as a bare Exception, with no message.
          throw new Exception();
        }
        List<string> programIds = new List<string>();
        Dictionary<string, string> programInfo = new Dictionary<string, string>();
        foreach (string idList in DBHandlingUtil.makeIDListStrSeparate(componentIds)) {
          // Empty chunks from makeIDListStrSeparate are skipped rather than queried.
          if (!string.IsNullOrEmpty(idList)) {
            using (VSDDDataReader dr = serv.SelectProgramIdsByComponentIds(idList)) {
              string strPrevProgramId = "";
              while (dr.Read()) {
                strPrevProgramId = dr.GetValue("ProgramID").ToString();
                // The Contains check removes duplicate program IDs across rows and chunks while
                // keeping first-seen order. For example, rows P1, P2, P1 yield [P1, P2].
                if (!programIds.Contains(strPrevProgramId)) {
                  programIds.Add(strPrevProgramId);
                }
              }
            }
          }
        }
        return programIds;
      }
      finally {
        logger.Debug("After selectProgramIdsByComponentId();");
      }
    }
    /// <summary>
    /// 指定されたプログラムID配下のドキュメントを削除する。
    /// 対象がゼロ件の時は0を返します。
    /// </summary>
    /// <created>2008/9/16</created>
    /// <param name="programIds">プログラムIDリスト</param>
    /// <returns>削除したドキュメント数</returns>
    /// <exception cref="ArgumentException">programIds が null</exception>
    internal int deleteDocumentByProgramIds(List<string> programIds) {
      logger.DebugFormat("Before deleteDocumentByProgramIds();");
      if (programIds == null) {
        throw new ArgumentException();
      }
      if (programIds.Count == 0) {
        return 0;
      }
      try {
        IDbDocument serv = this.FuncData.DBManager.GetServerHandlingDocument();
        List<string> idListAll = DBHandlingUtil.makeIDListStrSeparate(programIds);

        int result = 0;
        foreach (string idList in idListAll) {
          if (!string.IsNullOrEmpty(idList)) {
            // Documents are deleted by owner ID, one chunk at a time, and the per-chunk counts are
            // summed. For example, chunks deleting 3 and 2 documents return 5.
            result += serv.DeleteByOwnerId(idList);
          }
        }
        return result;
      }
      finally {
        logger.Debug("After deleteDocumentByProgramIDs();");
      }
    }

    /// <summary>
    /// プロセスインスタンスを削除します
    /// </summary>
    /// <created>2008/09/12</created>
    /// <modified>2009/08/28 溶接Gang対応</modified>
    /// <modified>2011/12/01 部材後工程対応</modified>
    /// <param name="componentIds">コンポーネントIDリスト</param>
    /// <returns>削除された件数</returns>
    /// <exception cref="ArgumentException">不正引数</exception>
    internal int deleteProcessInstanceByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem) {
      logger.DebugFormat("Before deleteProcessInstanceByComponentIds();");
      if (componentIds == null) {
        throw new ArgumentException();
      }
      if (componentIds.Count == 0) {
        return 0;
      }
      try {
        // Both flags are passed through unchanged to the store.
        return this.FuncData.DBManager.GetServerHandlingProcessInstance().DeleteByComponentIds(componentIds, withoutRobot, notLoadWeldProgramFromSem);
      }
      finally {
        logger.Debug("After deleteProcessInstanceByComponentIds();");
      }
    }

    /// <summary>
    /// パートプロセッシングを削除します
    /// </summary>
    /// <created>2008/09/12</created>
    /// <modified>2009/08/28 溶接Gang対応</modified>
    /// <modified>2011/12/01 部材後工程対応</modified>
    /// <param name="componentIds">コンポーネントIDリスト</param>
    /// <returns>削除された件数</returns>
    /// <exception cref="ArgumentException">不正引数</exception>
    internal int deletePartProcessingByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem) {
      logger.DebugFormat("Before deletePartProcessingByComponentIds();");
      if (componentIds == null) {
        throw new ArgumentException();
      }
      if (componentIds.Count == 0) {
        return 0;
      }
      try {
        return this.FuncData.DBManager.GetServerHandlingPartProcessing().DeleteByComponentIds(componentIds, withoutRobot, notLoadWeldProgramFromSem);
      }
      finally {
        logger.Debug("After deletePartProcessingByComponentIds();");
      }
    }

    /// <summary>
    /// プログラム無し溶接工程に関連する情報を全て削除します
    /// </summary>
    /// <created> 2009/09/08 </created>
    /// <param name="componentIds">コンポーネントIDリスト</param>
    internal void DeletePartProcessingByComponentIdsWithoutProgram(List<string> componentIds, bool notLoadWeldProgramFromSem) {
      logger.DebugFormat("Before DeletePartProcessingByComponentIdsWithoutProgram();");
      // The flag is checked first, so with notLoadWeldProgramFromSem false, even a null list
      // returns quietly instead of throwing.
      if (notLoadWeldProgramFromSem == false) {
        return;
      }
      if (componentIds == null) {
        throw new ArgumentException();
      }
      if (componentIds.Count == 0) {
        return;
      }
      try {
        IDbPartProcessing serv = this.FuncData.DBManager.GetServerHandlingPartProcessing();
        IDbProcessInstance servHPI = this.FuncData.DBManager.GetServerHandlingProcessInstance();
        // Each ID is deleted from part processing and then from process instance, one ID per call
        // pair, not in chunks.
        foreach (string strDeletingID in componentIds) {
          serv.DeleteWithoutWeldingProgram(strDeletingID);
          servHPI.DeleteWithoutWeldingProgram(strDeletingID);
        }
        return;
      }
      finally {
        logger.Debug("After DeletePartProcessingByComponentIdsWithoutProgram();");
      }
    }


    /// <summary>
    /// ツールセットアップを削除します
    /// </summary>
    /// <created>2008/09/12</created>
    /// <modified>2009/08/28 溶接Gang対応</modified>
    /// <modified>2011/12/01 部材後工程対応</modified>
    /// <param name="componentIds">コンポーネントIDリスト</param>
    /// <returns>削除された件数</returns>
    /// <exception cref="ArgumentException">不正引数</exception>
    internal int deleteToolSetupByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem) {
      logger.DebugFormat("Before deleteToolSetupByComponentIds();");
      if (componentIds == null) {
        throw new ArgumentException();
      }
      if (componentIds.Count == 0) {
        return 0;
      }
      try {
        // The returned count is whatever the tool setup store reports.
        return this.FuncData.DBManager.GetServerHandlingToolSetup().DeleteByComponentIds(componentIds, withoutRobot, notLoadWeldProgramFromSem);
      }
      finally {
        logger.Debug("After deleteToolSetupByComponentIds();");
      }
    }

  } //Classおわり
} //Namespaceおわり
