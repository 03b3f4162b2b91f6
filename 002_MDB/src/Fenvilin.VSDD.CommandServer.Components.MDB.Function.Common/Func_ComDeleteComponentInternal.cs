/*
 * Deletes a component and the data tied to it from the database, then cleans up vault storage and
 * parent timestamps. The public overload optionally checks the lock first, runs the core delete,
 * and then removes bend schedule data for the key. The core delete resolves the key's handle and
 * path, gathers the component IDs under the top ID and their document IDs, and removes attributes,
 * tube info, sheet part references, documents, components, program data, locks, component paths,
 * update-time rows and references. Vault folders are deleted or moved aside and the parent's last
 * write time is updated only when component rows were actually removed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using log4net;
using System.Reflection;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	internal class ComDeleteComponentInternal : BaseFunction
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// When set false through WithParentReference, rows whose reference ID points at a deleted
		/// component are left in place.
		/// </summary>
		private bool withParentReference = true;
		internal ComDeleteComponentInternal(FuncData funcData)
		  : base(funcData)
		{
		}
		internal bool DeleteComponentInternal( string folderId
		  , IEntityKey componentKey
		  , bool notify
		  , bool updateLastTime
		  , string computerName
		  , string userName
		  , string applicationName)
		{
			// Only componentKey and updateLastTime are forwarded, so byDefault keeps its default
			// and the lock check runs.
			return DeleteComponentInternal(componentKey, updateLastTime);
		}
		internal bool DeleteComponentInternal(IEntityKey componentKey, bool updateLastTime, bool byDefault = true, bool keepGUID = false)
		{
			if (byDefault)
			{
				// LockCheck may fill in componentKey.Handle from the path before the delete uses
				// it.
				LockCheck(componentKey);
			}
			// Passing null items makes the core delete remove vault folders outright rather than
			// evacuate them.
			bool deleted = DeleteComponentInternal(componentKey, updateLastTime, null,keepGUID);
			FuncDeleteBendScheduleData BendFunc = new FuncDeleteBendScheduleData(FuncData);
			// Bend schedule data is removed even when the core delete reports false.
			BendFunc.DeleteBendScheduleDataByComponent(null, componentKey);
			return deleted;
		}
		internal bool DeleteComponentInternal(IEntityKey componentKey,
											bool updateLastTime,
											IList<IDictionary<string, object>> items,
											bool keepGUID)
		{
			var serverHandlingComponent = this.FuncData.DBManager.GetServerHandlingComponent();
			var serverHandlingAttribute = this.FuncData.DBManager.GetServerHandlingAttribute();
			var dbTubeInfo = this.FuncData.DBManager.GetServerHandlingTubeInfo();
			var dbDocument = this.FuncData.DBManager.GetServerHandlingDocument();
			var dbComponentPaths = this.FuncData.DBManager.GetServerHandlingComponentPaths();
			var dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
			var dbSheetPartRef = this.FuncData.DBManager.GetServerHandlingSheetPartReference();
			// The caller's key is updated in place: a missing handle is looked up from the path,
			// and a missing path from the handle.
			if (string.IsNullOrEmpty(componentKey.Handle))
			{
				componentKey.Handle = serverHandlingComponent.FindComponentId(componentKey.Path);
				if (string.IsNullOrEmpty(componentKey.Handle))
				{
					return false;
				}
			}
			else if (componentKey.Path == null)
			{
				componentKey.Path = serverHandlingComponent.FindComponentPath(componentKey.Handle);
			}
			// When either side cannot be resolved, nothing is deleted and false is returned.
			if ((string.IsNullOrEmpty(componentKey.Handle) || string.IsNullOrEmpty(componentKey.Path)))
			{
				return false;
			}
			Hashtable ht = new Hashtable();
			ComSelectComponentIdsByTopId com = new ComSelectComponentIdsByTopId(FuncData);
			//  先にドキュメントを消す
			List<string> allComponentIds = com.SelectComponentIdsByTopId(componentKey.Handle, keepGUID);
			string strComponentIdQueryIn = DBHandlingUtil.createQueryIn(allComponentIds);
			// Attribute owners are the component IDs plus their document IDs, so one attribute
			// delete covers both.
			List<string> allAttriOwnerIds = new List<string>(allComponentIds);

			// The same Hashtable feeds several store calls, and each placeholder key is added once
			// because Hashtable.Add throws on a duplicate key.
			ht.Add(@"[@strIdList]", strComponentIdQueryIn);
			using (VSDDDataReader reader = dbDocument.SelectDocumentIDList(ht))
			{//属性を消すため、
				while (reader.Read())
				{
					allAttriOwnerIds.Add(reader.GetString(@"DocumentID"));
				}
			}

			string strAttrOwnerIdQueryIn = DBHandlingUtil.createQueryIn(allAttriOwnerIds);


			ht.Add(@"[@compIdQuueryIn]", strComponentIdQueryIn);
			ht.Add(@"[@AttriOwnerQuueryIn]", strAttrOwnerIdQueryIn);
			ht.Add(@"@componentId", componentKey.Handle);

			// Document IDs are read above before dbDocument deletes the rows, because they could
			// no longer be selected afterwards.
			serverHandlingAttribute.DeleteComponentInternal(ht);

			//  チューブの情報を削除する
			dbTubeInfo.Delete(allComponentIds);
			dbSheetPartRef.Delete(allComponentIds);

			dbDocument.DeleteComponentInternal(ht);

			// result is the component row count from this delete; it gates the vault and timestamp
			// work and decides the return value.
			int result = serverHandlingComponent.DeleteComponentInternal(ht);

			//  ツールセットのプログラム関係のデータを削除する
			ComDeleteProgramData comDelete = new ComDeleteProgramData(FuncData);
			List<string> deleteToolJobProgramIDs;
			// deleteToolJobProgramIDs is filled here and used later to clean vault folders per
			// program.
			comDelete.deleteProgramDataByComponentId(allComponentIds, items, out deleteToolJobProgramIDs);

			ComDeleteComponentLockByComponentId deleteComponentLockByComponentId = new ComDeleteComponentLockByComponentId(FuncData);
			deleteComponentLockByComponentId.deleteComponentLockByComponentId(allComponentIds, items);

			dbComponentPaths.DeleteComponentInternal(ht);

			FuncData.DBManager.GetServerHandlingSemModelUpdateTime().Delete(allComponentIds);
			if (result > 0)
			{
				if (componentKey.Path == null)
				{
					componentKey.Path = serverHandlingComponent.FindComponentPath(componentKey.Handle);
				}
				VaultOperator vaultOperator = this.FuncData.VaultOperator;
				// With no items the vault folders are deleted; with items they are evacuated
				// instead.
				if (items == null)
				{
					vaultOperator.DeleteElementFolder(componentKey.Path);
					vaultOperator.DeleteVaultFolderByProgramIds(deleteToolJobProgramIDs);
				}
				else
				{
					vaultOperator.EvacuateElementFolder(componentKey.Path);
					vaultOperator.EvacuateVaultFolderByProgramIds(deleteToolJobProgramIDs);
				}

				bool parentIsComponent = false;
				// Example: for path A/B/C with no folder at A/B, FindFolderId returns empty and
				// the parent is treated as a component. An empty parent path means the root
				// folder.
				string parentPath = vSDDPath.GetParentPath(componentKey.Path);
				string parentFolderId;
				if (String.IsNullOrEmpty(parentPath))
				{
					parentFolderId = IdUtil.RootFolderId;
					parentIsComponent = false;
				}
				else
				{
					parentFolderId = dbFolder.FindFolderId(parentPath);
					parentIsComponent = String.IsNullOrEmpty(parentFolderId);
				}

				if (updateLastTime)
				{
					if (parentIsComponent)
					{
						ComUpdateParentComponentLastWriteTime com2 = new ComUpdateParentComponentLastWriteTime(FuncData);
						com2.UpdateParentComponentLastWriteTime(null, null, parentPath);
					}
					else
					{
						ComUpdateParentFolderLastWriteTime comUpdateParentFolderLastWriteTime = new ComUpdateParentFolderLastWriteTime(FuncData);
						comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(parentFolderId, parentPath);
					}
				}
			}
			//コピーなしので削除された部品に対しのTRDC、削除。GUIDを一緒の部品
			var componentReference = FuncData.DBManager.GetServerHandlingComponentReference();
			// Reference rows are removed for every gathered ID whether or not any component row
			// was deleted.
			foreach (string s in allComponentIds)
			{
				componentReference.Delete(s);
				if (this.withParentReference)
				{
					componentReference.DeleteByReferenceID(s);
				}
			}
			FuncData.DBManager.GetServerHandlingTubeInfo().Delete(allComponentIds);

			return result > 0;
		}
		/// <summary>
		/// Runs the lock query only when RequireLock is set; otherwise enableUpdateLock stays true
		/// and nothing is thrown. A handle that cannot be found from the path throws
		/// ObjectNotFoundException. Any failure in the lock query is wrapped in
		/// ComponentLockException.
		/// </summary>
		private void LockCheck(IEntityKey componentKey)
		{
			bool enableUpdateLock = true;
			if (this.RequireLock)
			{
				if (string.IsNullOrEmpty(componentKey.Handle))
				{
					var dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
					componentKey.Handle = dbComponent.FindComponentId(EntityKey.Empty, componentKey.Path, false);
					if (string.IsNullOrEmpty(componentKey.Handle))
					{
						throw new ObjectNotFoundException(componentKey.Path, "ComponentID Not Found.");
					}
				}
				try
				{
					var comLockStatus = new FuncLoadLockStatus(FuncData);
					// Lock status is checked at application level for the client, user and
					// application held in FuncData.
					comLockStatus.componentLevel = ComponentLevel.Application;
					enableUpdateLock = comLockStatus.GetEnableUpdate(null, componentKey.Handle, this.FuncData.ClientName, this.FuncData.UserName, this.FuncData.ApplicationName);
				}
				catch (Exception ex)
				{
					throw new ComponentLockException("LockCheck Failed.", ex);
				}
			}
			if (!enableUpdateLock)
			{
				throw new ComponentLockException("COMPONENT_LOCK_ANOTHERLOCK");
			}
		}

		/// <summary>
		/// Write-only switch for the reference-ID cleanup in the core delete.
		/// </summary>
		public bool WithParentReference { set { withParentReference = value; } }
	}
}
