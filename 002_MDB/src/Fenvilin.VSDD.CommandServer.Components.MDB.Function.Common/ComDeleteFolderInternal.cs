/*
 * Deletes a folder's contents, and optionally the folder itself, from the database, then cleans up
 * the records that depended on them. DeleteFolderInternal first resolves the folder key and
 * rejects the root folder and any folder of type "SP". It then checks locks in the folder tree and
 * gathers the component and document IDs to delete. Rows are removed child-first: attributes,
 * sheet part references, documents, program documents, process data, components, folders and
 * paths. Orphaned lock and update-time rows are cleared next. Only if folder rows were actually
 * deleted does it update the vault and the parent folder's LastWrite time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;

using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
  /// <summary>
  /// ComDeleteFolderInternal
  /// </summary>
  /// <created>2005/08/22</created>
  /// <modified>
  ///   2008/09/19 程プロセスチーム対応工通取込
  ///   2008/12/05 消去系処理改修
  ///   2009/09/08 溶接工通DeleteMode対応
  ///   2011/01/21 部品貼付け/取外し機能追加対応
  ///   2010/05/17 TW_SEM_B00007
  /// </modified>
  internal class ComDeleteFolderInternal : BaseFunction
  {
    //Logger定義
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <created>2005/08/22</created>
    /// <param name="funcData">FuncData</param>
    internal ComDeleteFolderInternal(FuncData funcData) : base(funcData) { }

    /// <summary>
    /// フォルダ削除メソッド
    /// </summary>
    /// <created>2005/08/22</created>
    /// <modified>2008/12/05 消去系処理改修</modified>
    internal bool DeleteFolderInternal(CommandContext ctx, IEntityKey folderKey, bool deletesOwn,
                                       string computerName, string userName, string applicationName)
    {
      // One reader variable is reused by each using block below, so only one reader is open at a
      // time.
      VSDDDataReader dr;
      // One parameter table is shared by every query, which is why each step calls Clear before
      // adding its own keys.
      Hashtable htTemp = new Hashtable();
      IDbFolder servHFolder = DBManager.GetServerHandlingFolder();
      IDbCommon servHCommon = DBManager.GetServerHandlingCommon();
      IDbComponent servHComp = DBManager.GetServerHandlingComponent();
      IDbDocument servHDoc = DBManager.GetServerHandlingDocument();
      IDbAttribute servHAttr = DBManager.GetServerHandlingAttribute();
      IDbProcessInstance servHPI = DBManager.GetServerHandlingProcessInstance();
      IDbPartProcessing servHPart = DBManager.GetServerHandlingPartProcessing();
      IDbToolSetup servHTool = DBManager.GetServerHandlingToolSetup();
      IDbSheetPartReference servHSheetPartReference = DBManager.GetServerHandlingSheetPartReference();

      // The key may arrive with only a path or only a handle. The missing half is filled in here
      // so the rest of the method can rely on both.
      if (string.IsNullOrEmpty(folderKey.Handle))
      {
        // A path that resolves to no handle means the folder does not exist, and false is returned
        // before anything is checked or deleted.
        folderKey.Handle = servHFolder.FindFolderId(folderKey.Path);
        if (string.IsNullOrEmpty(folderKey.Handle))
        {
          //フォルダ不存在の場合フォルダ削除せず終了する
          return false;
        }
      }
      else if (folderKey.Path == null)
      {
        // The path is needed later for the vault deletion and the parent LastWrite update, so it
        // is looked up from the handle when absent.
        folderKey.Path = servHFolder.FindFolderPath(folderKey.Handle);
      }

      // The root and special-folder guards apply only when the folder itself is to be deleted.
      // Clearing the root's contents with deletesOwn false is allowed.
      if (deletesOwn)
      {
        // フォルダ自身を削除し場合はROOTを削除できないようにする
        if (IdUtil.RootFolderId.Equals(folderKey.Handle) == true)
        {
          throw new System.ApplicationException(folderKey.ToString() + " : can not delete ROOT folder.");
        }
        else
        {
          htTemp.Clear();
          htTemp.Add("@folderId", folderKey.Handle);
          htTemp.Add("@folderType", "SP");//特別フォルダを削除不可にする
          // Any row returned for this handle with type "SP" makes the folder undeletable, and the
          // exception is thrown before any delete runs.
          using (dr = servHFolder.SelectFolderID(htTemp))
          {
            if (dr.Read())
            {
              throw new System.ApplicationException(folderKey.ToString() + " : can not delete SPECIAL folder.");
            }
          }
        }
      }

      // The tree lock check runs only when RequireLock is set. Only LockedByAnother aborts; other
      // statuses let deletion proceed.
      if (this.RequireLock &&
          servHCommon.LoadLockStatusInFolderTree(folderKey, computerName, userName, applicationName)
          == ComponentLockStatus.LockedByAnother)
      {
        throw new ComponentLockException("COMPONENT_LOCK_ANOTHERLOCK");
      }

      // 削除対象コンポーネントのリストを取得
      List<String> ComponentIdList = new List<string>();
      htTemp.Clear();
      htTemp.Add("@folderId", folderKey.Handle);
      // Each row's LeafID under the folder becomes a starting component ID.
      using (dr = servHFolder.SelectFolderIDList(htTemp))
      {
        while (dr.Read())
        {
          ComponentIdList.Add(dr.GetString("LeafID"));
        }
      }

      if (ComponentIdList.Count > 0)
      {
        // Each string returned by makeIDListStrSeparate is passed as the [@strIdList] parameter.
        // Further component IDs found from those lists are appended to the same list, so later
        // steps cover them too.
        foreach (String strIdList in DBHandlingUtil.makeIDListStrSeparate(ComponentIdList))
        {
          htTemp.Clear();
          htTemp.Add("[@strIdList]", strIdList);
          using (dr = servHComp.SelectComponentIDList(htTemp))
          {
            while (dr.Read())
            {
              ComponentIdList.Add(dr.GetString("LeafID"));
            }
          }
        }
      }

      // 削除対象ドキュメントのリストを取得
      List<String> documentIdList = new List<string>();
      // Document IDs are collected from the full component list before any row is deleted, so
      // these lookups still see every document.
      if (ComponentIdList.Count > 0)
      {
        foreach (String strIdList in DBHandlingUtil.makeIDListStrSeparate(ComponentIdList))
        {
          htTemp.Clear();
          htTemp.Add("[@strIdList]", strIdList);
          using (dr = servHDoc.SelectDocumentIDList(htTemp))
          {
            while (dr.Read())
            {
              documentIdList.Add(dr.GetString("DocumentID"));
            }
          }
        }
      }

      // 削除対象ドキュメントに属する属性を削除
      if (documentIdList.Count > 0)
      {
        // Document attributes are deleted before the documents themselves, which are removed at
        // 182.
        foreach (String strIdList in DBHandlingUtil.makeIDListStrSeparate(documentIdList))
        {
          htTemp.Clear();
          htTemp.Add("[@strIdList]", strIdList);
          servHAttr.DeleteForAttributeFolder(htTemp);
        }
      }

      // 削除対象コンポーネントに属する属性と部品貼付を削除
      if (ComponentIdList.Count > 0)
      {
        // For each ID chunk, component attributes and sheet part references are removed while the
        // component rows still exist; components are deleted at 201.
        foreach (String strIdList in DBHandlingUtil.makeIDListStrSeparate(ComponentIdList))
        {
          htTemp.Clear();
          htTemp.Add("[@strIdList]", strIdList);
          servHAttr.DeleteForAttributeFolder(htTemp);
          servHSheetPartReference.Delete(htTemp);
        }
      }

      // 削除対象ドキュメントに属するドキュメントを削除
      if (documentIdList.Count > 0)
      {
        foreach (String strIdList in DBHandlingUtil.makeIDListStrSeparate(documentIdList))
        {
          htTemp.Clear();
          htTemp.Add("[@strIdList]", strIdList);
          servHDoc.DeleteForDocumentFolder(htTemp);
        }
      }

      // プログラム関連データの削除
      ComDeleteProgramData acs = new ComDeleteProgramData(FuncData);
      // プログラム添付ドキュメント削除
      List<string> programIds = acs.deleteProgramDocumentByComponentId(ComponentIdList);

      // 削除対象プロセスインスタンスを削除
      htTemp.Clear();
      // Program IDs were captured just above from the component list, before components go, so the
      // vault can still be cleaned at 268. The process instance, part processing and tool setup
      // rows for the folder are then deleted, in that order.
      htTemp.Add("@folderId", folderKey.Handle);
      servHPI.DeleteForProcessInstanceFolder(htTemp);
      servHPart.DeleteForPartProcessingFolder(htTemp);
      servHTool.DeleteForToolSetupFolder(htTemp);

      // 削除対象コンポーネントを削除
      htTemp.Clear();
      htTemp.Add("@folderId", folderKey.Handle);
      servHComp.DeleteForComponentsFolder(htTemp);

      // フォルダを削除
      int minHop = deletesOwn ? 0 : 1;
      htTemp.Clear();
      htTemp.Add("@folderId", folderKey.Handle);
      // minHop is 0 when deletesOwn is true and 1 otherwise. The same value is passed to the
      // folder-path cleanup at 230, so both folder deletions use the same depth.
      htTemp.Add("@minHop", minHop.ToString());
      // The number of deleted folder rows decides whether the vault and LastWrite updates run, and
      // with deletesOwn it also decides the return value.
      int rows = servHFolder.DeleteForFoldersFolder(htTemp);

      // 削除対象コンポーネントのパスを削除
      htTemp.Clear();
      htTemp.Add("@folderId", folderKey.Handle);
      servHComp.DeleteForComponentPathsFolder(htTemp);

      // 削除対象コンポーネントに属するプロセスインスタンスのPNAが対象フォルダか
      // 下位のフォルダのときはコンポーネントを削除しプロセスインスタンス以下をすべて削除する
      htTemp.Clear();
      htTemp.Add("@folderId", folderKey.Handle);
      // This second pass uses the "Top" variants on the same tables, again in the order process
      // instance, part processing, tool setup, then components.
      servHPI.DeleteForProcessInstanceFolderTop(htTemp);
      servHPart.DeleteForPartProcessingFolderTop(htTemp);
      servHTool.DeleteForToolSetupFolderTop(htTemp);

      htTemp.Clear();
      htTemp.Add("@folderId", folderKey.Handle);
      servHComp.DeleteForComponentsFolderTop(htTemp);

      // 削除したフォルダを持つフォルダパスを削除
      htTemp.Clear();
      htTemp.Add("@folderId", folderKey.Handle);
      htTemp.Add("@minHop", minHop.ToString());
      servHFolder.DeleteForFolderPathsFolder(htTemp);

      // コンポーネントロックの削除
      DBManager.GetServerHandlingComponentLock().DeleteNotExistsComponent();

      // コンポーネント関連テーブル削除検証時間情報不一致レコード削除処理追加
      IDbSemModelUpdateTime servHSemModelUpdateTime = DBManager.GetServerHandlingSemModelUpdateTime();
      // These clear update-time rows whose component or program no longer exists, which is why
      // they run after all component and program deletions.
      servHSemModelUpdateTime.DeleteNotExistsComponent();
      // プログラム検証時間情報不一致レコード削除処理追加
      servHSemModelUpdateTime.DeleteNotExistsProgram();

      // 部品間参照関係の削除
      if (ComponentIdList.Count > 0)
      {
        IDbComponentReference servHCompRef = this.FuncData.DBManager.GetServerHandlingComponentReference();
        foreach (String strIdList in DBHandlingUtil.makeIDListStrSeparate(ComponentIdList))
        {
          htTemp.Clear();
          htTemp.Add("[@strIdList]", strIdList);
          // Component references are deleted per ID chunk. The tube info call below takes the
          // whole list at once.
          servHCompRef.Delete(htTemp);
        }
      }

      // チューブ情報の削除
      if (ComponentIdList.Count > 0)
      {
        IDbTubeInfo servHTubeInfo = this.FuncData.DBManager.GetServerHandlingTubeInfo();
        servHTubeInfo.Delete(ComponentIdList);
      }

      // 実体のあるフォルダが削除できたとき    
      if (rows > 0)
      {
        //新バルト関連処理
        VaultOperator vaultOperator = this.FuncData.VaultOperator;
        // folderKey.Path is set by this point, either supplied by the caller or looked up at 74.
        vaultOperator.DeleteElementFolder(folderKey.Path);
        log.Debug("vaultOperator.DeleteElementFolder");
        vaultOperator.DeleteVaultFolderByProgramIds(programIds);

        // 親フォルダのLastWriteを更新
        ComUpdateParentFolderLastWriteTime comUpdateParentFolderLastWriteTime = new ComUpdateParentFolderLastWriteTime(this.FuncData);
        // フォルダ自体を削除したときと削除したフォルダの上位フォルダを削除したときではひとつ上のフォルダの扱いが異なる
        // 前者：そのフォルダの足が変わる＝そのフォルダの内容物のLastWriteが変わる＝そのフォルダのLastWriteの更新が発生
        // 後者：ひとつ上のフォルダの内容物が変わる＝そのフォルダのLastWriteが変わる
        if (deletesOwn)
        {
          // そのフォルダを消した
          // 削除したフォルダのパスから上のフォルダを参照
          string parentPath = vSDDPath.GetParentPath(folderKey.Path);
          // When the folder itself was deleted, its parent's LastWrite is refreshed by path alone,
          // because the deleted folder's handle no longer exists.
          comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(null, parentPath);
        }
        else
        {
          // そのフォルダの上を消した
          comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(folderKey.Handle, folderKey.Path);
        }
      }
      // False is returned only when deletesOwn is set and no folder row was deleted. Clearing
      // contents returns true even when zero rows were removed.
      if (rows <= 0)
      {
        if (deletesOwn)
        {
          return false;
        }
      }

      // True is also the result when the folder existed but held nothing to delete.
      return true;
    }
  }
}
