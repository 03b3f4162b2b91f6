/*
 * Resolves a folder or component key to both a handle and a path, then returns the full path of
 * every document owned by that handle. A key with no handle is looked up first as a folder and, if
 * that fails, as a component; an empty path means the root folder. A key with a handle but no path
 * gets its path from the folder or the component lookup, depending on the handle's last character.
 * The resolved handle and path are written back into the caller's key.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Sdd.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using System;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	internal class FuncLoadDocuments : BaseFunction
	{

		/// <summary>
        /// logger.
        /// </summary>
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
        /// コンストラクタ
        /// </summary>
		private FuncLoadDocuments(FuncData funcData)
			: base(funcData)
		{
            // JavaDoc does not exist.
		}
		
		/// <summary>
        /// Returns the document paths held by the specified folder or component.
        /// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private IList<string> LoadDocuments(CommandContext commandContext, IEntityKey elementKey)
		{
			logger.Debug("Before LoadDocuments();");

            IList<string> documentPathList = new List<string>();
			try
			{

                IDbFolder dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
				IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();
                IDbDocument dbDocument = this.FuncData.DBManager.GetServerHandlingDocument();
                if (dbFolder == null || dbComponent == null || dbDocument == null)
				{
					throw new System.Exception();
				}

                // The root folder id always maps to an empty path, whatever path the key carried.
                if (IdUtil.IsRootFolderId(elementKey.Handle))
                {
                    elementKey.Path = string.Empty;
                }
                else if (string.IsNullOrEmpty(elementKey.Handle))
                {
                    string path = elementKey.Path;

                    string ownerId;
                    bool isNotFolder;
                    // With no handle and an empty path, the owner becomes the root folder id
                    // without any query.
                    if (string.IsNullOrEmpty(path))
                    {
                        // check path null or empty.
                        ownerId = IdUtil.RootFolderId;
                        isNotFolder = false;
                    }
                    else
                    {
                        // search folder id by path.
                        ownerId = dbFolder.FindFolderId(path);
                        isNotFolder = string.IsNullOrEmpty(ownerId);
                    }

                    // A path that matches no folder is retried as a component; if neither is
                    // found, NotFoundIdFromPathException is thrown.
                    if (isNotFolder)
                    {
                        // if id is nothing, search component.
                        elementKey.Handle = dbComponent.FindComponentId(path);
                        if (string.IsNullOrEmpty(elementKey.Handle))
                        {
                            throw new NotFoundIdFromPathException(elementKey.ToString(), "component is not found.");
                        }
                    }
                    else
                    {
                        elementKey.Handle = ownerId;
                        if (elementKey.Handle == null)
                        {
                            throw new NotFoundIdFromPathException(elementKey.ToString(), "folder is not found.");
                        }
                    }
                }
                else
                {
                    // This branch is reached only with a non-empty handle, so reading its last
                    // character is in range. A handle ending in c, such as 12c, is looked up as a
                    // component; any other handle is looked up as a folder.
                    if (elementKey.Path == null)
                    {
                        string id = elementKey.Handle;
                        if (id[id.Length - 1] == 'c')
                        {
                            elementKey.Path = dbComponent.FindComponentPath(id);
                        }
                        else
                        {
                            elementKey.Path = dbFolder.FindFolderPath(id);
                        }
                    }
                }
                
                // Documents are queried by owner id, and the same query is used whether the owner
                // is a folder or a component.
                Hashtable queryParams = new Hashtable { { "@ownerId", elementKey.Handle } };

				using (VSDDDataReader dataReader = dbDocument.LoadDocumentsByComponentID(queryParams))
				{
					while (dataReader.Read())
					{
                        string name = dataReader.GetString("Name");
                        string type = dataReader.GetString("Type");
                        string fileName;
                        // Each entry is the document name and type joined with
                        // FileTypeSeparatorChar, combined under the owner path resolved above.
                        fileName = name + vSDDPath.FileTypeSeparatorChar + type;
                        string filepath = vSDDPath.Combine(elementKey.Path, fileName);
                        documentPathList.Add(filepath);
					}
				}
				return documentPathList;
			}
			finally
			{
				// Logged on every exit, including exceptions raised by the lookups.
				logger.Debug("After LoadDocuments();");
			}
		}
		
	}
}
