/*
 * Builds an ordered map from component ID to full path for the components under a target component
 * or folder. The target's ID comes from the key's handle or is looked up by its path, and the
 * component-paths handler then returns rows. Each row is one node on the way from a group's top
 * down to a leaf component. Names and types are appended to a buffer row by row after the group's
 * top path. Each leaf row, with hop 0, closes its group and stores the path under the leaf ID, in
 * reader order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// DBAdapterComponent に指定した部品または指定した部品を含む IdUtil のパス一覧を問い合わせ、
    /// ルートからのパスを決定して IDictionary(string,string) にして返す。
    /// (キー＝部品ID, 値＝パス)
    /// </summary>
    internal class ComBuildComponentPathMap : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        internal ComBuildComponentPathMap(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// componentKey takes priority over folderKey. For a folder target, folderPathMap (folder
        /// ID to path), when given, supplies each group's top folder path so no per-group folder
        /// lookup is needed, and groups whose top folder it lacks are left out.
        /// </summary>
        internal IOrderedDictionary BuildComponentPathMap(
          IEntityKey componentKey,
          bool includesOwnComponent,
          bool isComponentRecursive,
          IEntityKey folderKey,
          bool includesOwnFolder,
          bool isFolderRecursive,
          IOrderedDictionary folderPathMap)
        {
            logger.Debug("Before BuildComponentPathMap()");
            IDbFolder dbf = FuncData.DBManager.GetServerHandlingFolder();
            IDbComponent dbc = FuncData.DBManager.GetServerHandlingComponent();
            IDbComponentPaths dbp = FuncData.DBManager.GetServerHandlingComponentPaths();
            if (dbf == null || dbc == null || dbp == null)
            {
                throw new Exception();
            }

            bool isTargetComponent = false;
            IEntityKey targetKey;
            string rootId;
            // A component key is used unless EntityKey.isNullOrEmpty rejects it. Its handle must
            // be non-empty or its path must resolve, otherwise NotFoundIdFromPathException is
            // thrown.
            if (!EntityKey.isNullOrEmpty(componentKey))
            {
                targetKey = componentKey;
                rootId = targetKey.Handle;
                if (string.IsNullOrEmpty(rootId))
                {
                    rootId = dbc.FindComponentId(EntityKey.Empty, targetKey.Path);
                    if (string.IsNullOrEmpty(rootId))
                    {
                        throw new NotFoundIdFromPathException(targetKey.ToString(), "component is not found.");
                    }
                }
                isTargetComponent = true;
            }
            else if (folderKey.Handle != null || folderKey.Path != null)
            {
                // The folder branch tests only for null, so an empty-string handle is kept as the
                // root ID without a path lookup.
                targetKey = folderKey;
                rootId = targetKey.Handle;
                if (rootId == null)
                {
                    rootId = dbf.FindFolderId(targetKey.Path);
                    if (rootId == null)
                    {
                        throw new NotFoundIdFromPathException(targetKey.ToString(), "folder is not found.");
                    }
                }
            }
            else
            {
                throw new ApplicationException("key not specified");
            }

            // The target key is rebuilt with the resolved ID and the original path.
            targetKey = new EntityKey(rootId, targetKey.Path);

            StringBuilder pathBuff = new StringBuilder(1024);

            bool includesTopFolder = IdUtil.IsRootFolderId(rootId) | includesOwnFolder;
            // A hop of 1 asks the query to leave out the target component itself. Example: a
            // component key with includesOwnComponent false gives 1, and a folder key always gives
            // 0.
            int targetComponentHop = (isTargetComponent && !includesOwnComponent) ? 1 : 0;
            Hashtable parameter = new Hashtable() { { "@rootId", rootId }, { "@targetComponentHop", targetComponentHop.ToString() }, { "@isComponentRecursive", isComponentRecursive.ToString() } };
            // The folder recursion flag is bound only for folder targets; the handler also
            // receives isTargetComponent to choose its query.
            if (!isTargetComponent)
            {
                parameter.Add("@isFolderRecursive", isFolderRecursive.ToString());
            }

            string groupTopPath = null;
            OrderedDictionary rowDictionary = new OrderedDictionary();
            using (VSDDDataReader reader = dbp.BuildComponentPathMap(isTargetComponent, parameter))
            {
                pathBuff = new StringBuilder(1024);
                while (reader.Read())
                {
                    short depth = reader.GetInt16("componentDepth");
                    short hop = reader.GetInt16("componentHop");
                    string compName = reader.GetString("componentNodeName");
                    string compType = reader.GetString("componentNodeType");

                    // groupTopPath is null at the start of every group, so the first row of each
                    // group decides the prefix. For a component target the prefix is
                    // folderKey.Path. Otherwise it is the top folder's path from the database, an
                    // empty string for the root folder, or the entry in folderPathMap.
                    if (groupTopPath == null)
                    {
                        if (isTargetComponent)
                        {
                            groupTopPath = folderKey.Path;
                        }
                        else
                        {
                            string topFolderId = reader.GetString("topComponentFolderId");
                            if (folderPathMap == null)
                            {
                                groupTopPath = dbf.FindFolderPath(topFolderId);
                            }
                            else if (IdUtil.IsRootFolderId(topFolderId))
                            {
                                groupTopPath = String.Empty;
                            }
                            else if (folderPathMap.Contains(topFolderId))
                            {
                                groupTopPath = folderPathMap[topFolderId] as string;
                            }
                            else
                            {
                                // A top folder that is neither the root nor in the map skips the
                                // row. groupTopPath stays null and the buffer stays empty, so the
                                // next row is checked the same way.
                                continue;
                            }
                        }
                        pathBuff.Append(groupTopPath);
                    }

                    // The separator is added only once something is in the buffer, so under the
                    // root folder, where the prefix is empty, the path starts with the first name.
                    // Example: prefix F and rows A then B give F, separator, A, type separator,
                    // A's type, separator, B, type separator, B's type.
                    if (0 < pathBuff.Length)
                    {
                        pathBuff.Append(vSDDPath.PathSeparatorChar);
                    }
                    pathBuff.Append(compName)
                    .Append(vSDDPath.TypeSeparatorChar)
                    .Append(compType);

                    // Hop 0 marks the leaf row: the accumulated path is stored under its leaf ID,
                    // and the buffer and prefix are reset for the next group.
                    // OrderedDictionary.Add throws ArgumentException if the same leaf ID appears
                    // twice.
                    if (hop == 0)
                    {
                        string leafId = reader.GetString("componentLeafId");
                        string path = pathBuff.ToString();

                        rowDictionary.Add(leafId, path);

                        // バッファの初期化
                        pathBuff = new StringBuilder(1024);
                        groupTopPath = null;
                    }

                }
            }
            logger.Debug("After BuildComponentPathMap()");
            return rowDictionary;
        }
    }
}
