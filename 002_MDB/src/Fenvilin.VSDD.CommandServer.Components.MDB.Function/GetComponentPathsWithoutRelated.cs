/*
 * Lists the paths of components in a folder, optionally including its subfolders. Components
 * referenced by other listed components are left out unless withReference is set. The folder path
 * map, built without trash folders, supplies both the folder IDs to query and a cache of parent
 * paths. Each row becomes a ComponentAndReference collected in ComponentAndReferenceList, and
 * reading TargetPathList applies the reference filter and removes duplicate paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 他の部品から参照されていない部品のパス一覧を返す
    /// </summary>
    public class FuncGetComponentPathsWithoutRelated : BaseFunction
    {
        /// <summary>
        /// Constractor.
        /// </summary>
        /// <param name="funcData"></param>
        public FuncGetComponentPathsWithoutRelated(FuncData funcData)
            : base(funcData)
        { }

        /// <summary>
        /// 部品パス一覧取得(参照部品を含まない)
        /// </summary>
        /// <param name="dmy"></param>
        /// <param name="folderPath">フォルダパス</param>
        /// <param name="includeSubFolder">サブフォルダを含むか</param>
        /// <returns></returns>
        public List<string> GetComponentPathsWithoutRelated(CommandContext dmy, string folderPath, bool includeSubFolder)
        {
            // The short overload always excludes referenced components.
            return GetComponentPathsWithoutRelated(dmy, folderPath, includeSubFolder, false);
        }

        /// <summary>
        /// 部品パス一覧取得
        /// </summary>
        /// <param name="dmy"></param>
        /// <param name="folderPath">フォルダパス</param>
        /// <param name="includeSubFolder">サブフォルダを含むか</param>
        /// <param name="withReference">参照されている部品も含むか</param>
        /// <returns></returns>
        public List<string> GetComponentPathsWithoutRelated(CommandContext dmy, string folderPath, bool includeSubFolder, bool withReference)
        {
            ComponentAndReferenceList components = new ComponentAndReferenceList();
            // WithReference must be set before TargetPathList is read, because it decides the
            // filter for every item.
            components.WithReference = withReference;

            IDbFolder vdbfolder = DBManager.GetServerHandlingFolder();
            string strFolderId = vdbfolder.FindFolderId(folderPath);
            IOrderedDictionary pathmap = null;
            EntityKey folderKey = new EntityKey(strFolderId, folderPath);
            ComBuildFolderPathMapExceptTrash bf = new ComBuildFolderPathMapExceptTrash(FuncData);
            // Map keys are folder IDs and values are folder paths; rows whose parent is missing
            // from the map are looked up and added below.
            pathmap = bf.BuildFolderPathMapExceptTrash(true, folderKey, includeSubFolder);

            List<string> folderIdList = new List<string>();
            foreach (DictionaryEntry entry in pathmap)
            {
                folderIdList.Add((string)entry.Key);
            }

            // Each string from makeIDListStrSeparate drives one SelectComponentsWithoutRelated
            // query.
            foreach (string index in DBHandlingUtil.makeIDListStrSeparate(folderIdList))
            {
                using (VSDDDataReader reader = vdbfolder.SelectComponentsWithoutRelated(index))
                {
                    while (reader.Read())
                    {
                        string strComponentId = reader.GetString("ComponentID");
                        string strComponentName = reader.GetString("Name");
                        string strComponentType = reader.GetString("Type");
                        string strFolderPath = null;
                        string strParentId = reader.GetString("ParentID");
                        if (pathmap.Contains(strParentId))
                        {
                            strFolderPath = pathmap[strParentId] as string;
                        }
                        else
                        {
                            // Here a parent is always resolved as a folder, and each result is
                            // cached.
                            strFolderPath = vdbfolder.FindFolderPath(strParentId);
                            pathmap.Add(strParentId, strFolderPath);
                        }

                        // Paths are folder-relative: folder \A, Name P and Type SM give \A\P.SM,
                        // with no server prefix.
                        string strPath = strFolderPath + @"\" + strComponentName + "." + strComponentType;
                        // A component appears once per row, so one with several references is
                        // added several times; TargetPathList removes the repeated paths.
                        components.Add(new ComponentAndReference()
                        {
                            ID = strComponentId,
                            Path = strPath,
                            ReferenceID = reader.GetString("ReferenceComponentID")
                        });
                    }
                }
            }

            // Returns null, not an empty list, when no row was read.
            return components.TargetPathList;
        }

        /// <summary>
        /// 部品と参照先の一覧
        /// </summary>
        private class ComponentAndReferenceList
        {
            /// <summary>
            /// Stays null until the first Add, and TargetPathList reports that as null.
            /// </summary>
            private List<ComponentAndReference> list;

            /// <summary>
            /// 出力対象のパス一覧
            /// </summary>
            public List<string> TargetPathList
            {
                get
                {
                    if (list == null)
                    {
                        return null;
                    }

                    List<string> paths = new List<string>();
                    foreach (ComponentAndReference item in list)
                    {
                        // With WithReference set, each new path is kept; a repeated path falls to
                        // the else branch, where the Contains check rejects it again.
                        if (WithReference && !paths.Contains(item.Path))
                        {
                            paths.Add(item.Path);
                        }
                        else
                        {
                            // 他の部品から参照されていなければ対象
                            bool notReferenced = true;
                            // Compares this ID with every item's ReferenceID, ignoring case, so
                            // the scan grows with the square of the row count. Example: rows A
                            // referencing B and B referencing nothing give only A's path, because
                            // A references B.
                            foreach (ComponentAndReference other in list)
                            {
                                if (string.Compare(item.ID, other.ReferenceID, true) == 0)
                                {
                                    notReferenced = false;
                                    break;
                                }
                            }
                            if (notReferenced && !paths.Contains(item.Path))
                            {
                                paths.Add(item.Path);
                            }
                        }
                    }
                    return paths;
                }
            }

            public void Add(ComponentAndReference val)
            {
                if (list == null)
                {
                    list = new List<ComponentAndReference>();
                }
                list.Add(val);
            }

            public bool WithReference { get; set; }
        }

        /// <summary>
        /// 部品と参照先
        /// </summary>
        private class ComponentAndReference
        {
            public string ID { get; set; }

            public string Path { get; set; }

            public string ReferenceID { get; set; }
        }
    }
}
