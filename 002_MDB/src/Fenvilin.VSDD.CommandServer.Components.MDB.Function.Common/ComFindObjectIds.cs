/*
 * Resolves an entity key, given by handle, path or both, into a map of database ids for the object
 * and the containers above it, keyed by "Folder", "Component" and "Document". FindObjectIds checks
 * the key and gets the folder, component and document handlers from the DBManager. It uses
 * ComGetParentFolderPath to find the nearest folder above a path. When the key has no handle the
 * id is looked up from the path. When it has a handle but no path, the path is first looked up
 * from the handle and written back onto the key. A missing folder, component or document raises
 * NotFoundIdFromPathException.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Reflection;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// [VSDDサーバーMDB]Id検索
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2007/03/01</para>
	/// </remarks>
	///
	internal class ComFindObjectIds : BaseFunction
	{
		/// <summary>
		/// ロガー
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComFindObjectIds(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// オブジェクトのIdを検索します。

		/// </summary>
		/// <param name="key">検索しようとするオブジェクトのEntityKey</param>
		/// <param name="objectType">検索しようとするオブジェクトの型</param>
		/// <returns>指定したオブジェクトKey</returns>
		///
		internal IDictionary<string, string> FindObjectIds(IEntityKey key, string objectType)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			// A key whose handle is the root folder id is accepted even when its path is null; any
			// other key needs at least a handle or a path.
			if (!IdUtil.IsRootFolderId(key.Handle))
			{
				if ((key.Handle == null) && (key.Path == null))
				{
					throw new ArgumentException(key.ToString());
				}
			}

			IDbFolder dbf = this.DBManager.GetServerHandlingFolder();
			IDbComponent dbc = this.DBManager.GetServerHandlingComponent();
			IDbDocument dbd = this.DBManager.GetServerHandlingDocument();

			Function.Common.ComGetParentFolderPath comGetParentFolderPath = new Function.Common.ComGetParentFolderPath(this.FuncData);

			// The result keys are literal type names; a Document lookup adds "Folder", then
			// "Component" when the parent is a component, then "Document", each at most once.
			IDictionary<string, string> idKeys = new Dictionary<string, string>();
			string id = key.Handle;

			// Folder: a given handle goes into the result with no database check, and only a
			// missing handle leads to a path lookup.
			if ("Folder".Equals(objectType))
			{
				if (id == null)
				{
					id = dbf.FindFolderId(key.Path);
					if (id == null)
					{
						throw new NotFoundIdFromPathException(key.Path, "folder is not found.");
					}
				}
				idKeys.Add(objectType, id);
			}
			else if ("Component".Equals(objectType))
			{
				// The path is written back onto the caller's key object, so the caller sees the
				// change; when handle and path are both empty, key.Path stays as it was.
				if (key.Path == null || key.Path.Length == 0)
				{
					if (!String.IsNullOrEmpty(key.Handle))
						key.Path = dbc.FindComponentPath(key.Handle);
				}

				// The owning folder is found by walking up from the component path, and its id is
				// required even when the component id is already known.
				string folderPath = comGetParentFolderPath.GetParentFolderPath(key.Path);
				string folderId = dbf.FindFolderId(folderPath);
				if (folderId == null)
				{
					throw new NotFoundIdFromPathException(folderPath, "folder is not found.");
				}
				idKeys.Add("Folder", folderId);

				// folderKey limits the component path lookup to the folder just found.
				IEntityKey folderKey = new EntityKey(folderId, folderPath);
				if (String.IsNullOrEmpty(id))
				{
					id = dbc.FindComponentId(folderKey, key.Path);
					if (String.IsNullOrEmpty(id))
					{
						throw new NotFoundIdFromPathException(key.Path, "component is not found.");
					}
				}
				idKeys.Add(objectType, id);
			}
			else if ("Document".Equals(objectType))
			{

				if (key.Path == null || key.Path.Length == 0)
				{
					if (!String.IsNullOrEmpty(key.Handle))
						key.Path = dbd.FindDocumentPath(key.Handle);
				}

				// docParentPath is the nearest real folder above the document, while parentPath is
				// its immediate parent, which may be a folder or a component.
				string docParentPath = comGetParentFolderPath.GetParentFolderPath(key.Path);
				string parentPath = vSDDPath.GetParentPath(key.Path);
				string folderId;
				bool isFolderFlag;
				// An empty parent means the document sits in the root folder; otherwise a parent
				// path that yields no folder id is handled as a component, and isFolderFlag true
				// marks that case.
				if (String.IsNullOrEmpty(parentPath))
				{
					folderId = IdUtil.RootFolderId;
					isFolderFlag = false;
				}
				else
				{
					folderId = dbf.FindFolderId(parentPath);
					isFolderFlag = String.IsNullOrEmpty(folderId);
				}
				string ownerId = null;
				if (isFolderFlag)
				{
					// When the parent is a component, the owner folder is the nearest folder above
					// the document.
					ownerId = dbf.FindFolderId(docParentPath);
				}
				else
				{
					ownerId = folderId;
				}

				if (ownerId == null)
				{
					throw new NotFoundIdFromPathException(docParentPath, "folder is not found.");
				}
				idKeys.Add("Folder", ownerId);

				string compId = null;
				string pId = null;
				// pId is the container the document is looked up under: the component id when the
				// parent is a component, otherwise the folder id.
				if (isFolderFlag)
				{
					IEntityKey compKey = new EntityKey(ownerId, docParentPath);
					compId = dbc.FindComponentId(compKey, parentPath);
					if (String.IsNullOrEmpty(compId))
					{
						throw new NotFoundIdFromPathException(parentPath, "component is not found.");
					}
					idKeys.Add("Component", compId);
					pId = compId;
				}
				else
				{
					pId = ownerId;
				}

				// Example: a document whose parent path is a component yields Folder = owner
				// folder id, Component = compId, and Document = the id found by file name and type
				// number within compId.
				if (String.IsNullOrEmpty(id))
				{
					string fileName = vSDDPath.GetDocumentFileName(key.Path);
					string fileTypeNo = vSDDPath.GetDocumentFileTypeNo(key.Path);
					id = dbd.FindDocumentId(pId, fileName, fileTypeNo);
					if (String.IsNullOrEmpty(id))
					{
						throw new NotFoundIdFromPathException(key.Path, "document is not found.");
					}
				}
				idKeys.Add(objectType, id);
			}
			else
			{
				// Any objectType other than the three exact, case-sensitive names ends here, after
				// the handlers have already been fetched.
				throw new ApplicationException("FindObjectIds: invalid object type");
			}

			return idKeys;
		}
	}
}
