/*
 * Sets LastWriteTime on one or more components and returns a folder id. With a component id, only
 * that component is updated. Without one, it resolves the parent folder of componentPath, taking
 * the folder id from the path when none is given. It then walks componentPath upward one level at
 * a time, collecting each path that exists as a component, until it reaches that folder path.
 * Every update must change exactly one row, or the method throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComUpdateParentComponentLastWriteTime : BaseFunction
    {
        /// <summary>
        /// ログ出力用
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// ログ出力
        /// </summary>
        private bool isDebug = false;

        internal ComUpdateParentComponentLastWriteTime(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// The key's Handle is used as the component id and its Path as the component path.
        /// </summary>
        internal string UpdateParentComponentLastWriteTime(string folderId, IEntityKey key)
        {
            return UpdateParentComponentLastWriteTime(folderId,
                                                      key.Handle,
                                                      key.Path);
        }

        internal string UpdateParentComponentLastWriteTime(string folderId,
                                                         string componentId,
                                                         string componentPath)
        {
            // パラメータ取得
            IDbFolder folderDb = FuncData.DBManager.GetServerHandlingFolder();
            IDbComponent componentDb = FuncData.DBManager.GetServerHandlingComponent();
            if (folderDb == null || componentDb == null)
            {
                throw new Exception();
            }

            IList<string> ids = new List<string>();
            // A null id selects the path-walking branch; any non-null id, even empty, is updated
            // directly.
            if (componentId == null)
            {
                ComGetParentFolderPath path = new ComGetParentFolderPath(FuncData);
                string parentFolderPath = path.GetParentFolderPath(componentPath);

                if (folderId == null)
                {
                    // The folder is looked up only when no folder id was given; a given id is used
                    // as is.
                    folderId = folderDb.FindFolderId(parentFolderPath);
                    if (folderId == null)
                    {
                        throw new NotFoundIdFromPathException(parentFolderPath, "folder is not found.");
                    }
                }

                // All component lookups in the loop are scoped to this folder key.
                IEntityKey parentPath = new EntityKey(folderId, parentFolderPath);

                // path="c/a" --> [folderPath="", name="a"]
                //
                // clt "c/a/b/CompTxt.txt" の場合
                // "c/a/b" を component には登録しないのでスキップする
                string object_path = componentPath;
                // As a do-while, componentPath itself is always looked up once. The loop ends when
                // the path equals parentFolderPath under a case-insensitive comparison, so the
                // folder path itself is never looked up.
                do
                {
                    string idCandidate = componentDb.FindComponentId(parentPath,
                                                              object_path);
                    // Intermediate paths that are not registered components return no id and are
                    // skipped.
                    if (!string.IsNullOrEmpty(idCandidate))
                    {
                        ids.Add(idCandidate);
                    }
                    object_path = vSDDPath.GetParentPath(object_path);
                }
                while (string.Compare(parentFolderPath, object_path, true) != 0);
            }
            else
            {
                ids.Add(componentId);
            }



            // 対象Idごと
            foreach (string loopId in ids)
            {
                Hashtable parameters = new Hashtable();
                parameters.Add("@componentId", loopId);
                // Zero or several affected rows throw. Updates made earlier in this loop are not
                // undone here.
                if (componentDb.UpdateComponentLastWriteTime(parameters) != 1)
                {
                    throw new ApplicationException(componentPath + " : component update failed (LastWriteTime).");
                }
            }

            // When a component id was given, this is the caller's folderId unchanged, which may be
            // null.
            return folderId;

        }
    }
}
