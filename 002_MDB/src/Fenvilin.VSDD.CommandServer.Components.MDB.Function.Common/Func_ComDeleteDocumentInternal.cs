/*
 * Deletes one document row and its attributes, then removes its file from the vault and updates
 * the parent's last write time. The key's handle is found from its path, or its path from its
 * handle. The parent path is classified as the root, a folder or a component, and only a folder or
 * component parent gets its timestamp updated. Vault and timestamp work runs only when exactly one
 * document row was deleted.
 */
using System;
using System.Collections;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComDeleteDocumentInternal : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		internal ComDeleteDocumentInternal(FuncData funcData)
		  : base(funcData)
		{
		}

		internal bool DeleteDocumentInternal(IEntityKey documentKey)
		{
			IDbDocument myDbDocument = this.FuncData.DBManager.GetServerHandlingDocument();
			IDbAttribute myDbAttribute = this.FuncData.DBManager.GetServerHandlingAttribute();
			IDbFolder myDbFolderEntity = this.FuncData.DBManager.GetServerHandlingFolder();
			IDbComponent myDbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
			if (myDbDocument == null
				|| myDbAttribute == null
				|| myDbFolderEntity == null
				|| myDbComponent == null)
			{
				// Every one of the four store handlers is required; a missing one throws before
				// anything is changed.
				throw new Exception();
			}

			if (string.IsNullOrEmpty(documentKey.Handle))
			{
				// The found ID is not checked here; an unknown path leaves the handle as returned
				// and normally deletes nothing.
				documentKey.Handle = myDbDocument.FindDocumentId(documentKey.Path);
			}
			else if (documentKey.Path == null)
			{
				documentKey.Path = myDbDocument.FindDocumentPath(documentKey.Handle);
				if (documentKey.Path == null)
				{
					logger.Error("documentKey.Path is NotFound");
					throw new Exception("documentKey.Path is NotFound");
				}
			}

			Hashtable ht = new Hashtable();
			ht.Add("@documentId", documentKey.Handle);

			// Attributes are removed before the document row, using the same document ID
			// parameter.
			myDbAttribute.DeleteDocumentInternal(ht);
			int result = myDbDocument.DeleteDocumentInternal(ht);

			// Any count other than one, including zero for an unknown ID, skips the vault and
			// parent updates and returns false.
			if (result == 1)
			{
				string parentPath = vSDDPath.GetParentPath(documentKey.Path);
				string docName = vSDDPath.GetDocumentFileName(documentKey.Path);
				string fileType = vSDDPath.GetDocumentFileTypeNo(documentKey.Path);
				VaultOperator vaultOperator = this.FuncData.VaultOperator;

				string parentFolderId = null;
				string parentOwnerId = null;
				bool parentIsComponent = false;
				bool parentIsFolder = false;
				// An empty parent path sets neither flag, so a document at the root gets its file
				// deleted but no timestamp update.
				if (string.IsNullOrEmpty(parentPath))
				{
					parentFolderId = IdUtil.RootFolderId;
				}
				else
				{
					parentFolderId = myDbFolderEntity.FindFolderId(parentPath);
					if (!string.IsNullOrEmpty(parentFolderId))
					{
						parentIsFolder = true;
					}
					else
					{
						// A parent that is not a folder is looked up as a component; if neither
						// matches, no timestamp is updated.
						parentOwnerId = myDbComponent.FindComponentId(parentPath);
						if (!string.IsNullOrEmpty(parentOwnerId))
						{
							parentIsComponent = true;
						}
					}
				}

				vaultOperator.DeleteFile(parentPath, docName, fileType);
				if (parentIsComponent)
				{
					ComUpdateParentComponentLastWriteTime comUpdateParentComponentTime = new ComUpdateParentComponentLastWriteTime(FuncData);
					comUpdateParentComponentTime.UpdateParentComponentLastWriteTime(null, parentOwnerId, parentPath);
				}
				if (parentIsFolder)
				{
					ComUpdateParentFolderLastWriteTime comUpdateParentFolderTime = new ComUpdateParentFolderLastWriteTime(FuncData);
					comUpdateParentFolderTime.UpdateParentFolderLastWriteTime(parentFolderId, parentPath);
				}
			}


			return result == 1;
		}
	}
}
