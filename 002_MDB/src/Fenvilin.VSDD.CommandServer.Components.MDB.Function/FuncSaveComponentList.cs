/*
 * Saves pairs of component item lists. Each key is a SEM item list, and each optional value is its
 * SDD item list. Each pair gives one or two FuncSaveComponent calls and links the saved SEM and
 * SDD IDs together. The path is pulled out of, and removed from, each item list before saving.
 * Same-name-in-other-folder conflicts are collected across all pairs and thrown together at the
 * end. Otherwise the method returns a dictionary of saved paths and their IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveComponentList : BaseFunction
    {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveComponentList(Function.DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// This overload waits for SEM reading and uses format version 0. Both overloads lock this
        /// instance. The nested call re-enters the same lock on the same thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<string, string> SaveComponentList(
            CommandContext commandContext,
            Dictionary<IList<IDictionary<string, object>>, IList<IDictionary<string, object>>> itemsPairList,
            bool isUpdate,
            string computerName,
            string userName,
            string applicationName,
            string version)
        {
            return SaveComponentList(commandContext, itemsPairList, isUpdate, computerName, userName, applicationName, version, true, 0);
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<string, string> SaveComponentList ( 
              CommandContext commandContext
            , Dictionary<IList<IDictionary<string, object>>, IList<IDictionary<string, object>>> itemsPairList
            , bool isUpdate
            , string computerName
            , string userName
            , string applicationName
            , string version
            , bool waitToReadSEM
            , int formatVersion)
        {
            Dictionary<string, string> retIdPaths = new Dictionary<string, string>();

            Function.FuncSaveComponent funcSaveComponent = new Function.FuncSaveComponent(this.FuncData);
            Function.FuncUpdateRelatedComponent funcRelatedComponent = new Function.FuncUpdateRelatedComponent(FuncData);
            ComCheckExisting funcCheck = new ComCheckExisting(FuncData);
            string id;
            string path;
            bool exists;
            //重複パス(新規パス、重複元パス)
            IDictionary<string, IList<PathDuplicateTarget>> extraPathDuplicateTargets = null;
            foreach (KeyValuePair<IList<IDictionary<string, object>>, IList<IDictionary<string, object>>> kv in itemsPairList)
            {

                IList<IDictionary<string, object>> semItems = kv.Key;
                string semPath = GetPathFromItems(semItems);
                logger.InfoFormat("SEM Path: {0}", semPath);
                IList<IDictionary<string, object>> sddItems = null;
                string sddPath = null;
                bool isEntitySdd = false;
                if (kv.Value != null)
                {
                    sddItems = kv.Value;
                    sddPath = GetPathFromItems(sddItems);
                    logger.DebugFormat("SDD Path: {0}", sddPath);
                    isEntitySdd = true;
                }

                exists = false;
                // Existing components are looked up only when isUpdate is true. Otherwise every
                // save is treated as new.
                if (isUpdate && funcCheck.CheckExisting(commandContext, "ComponentVerify", null, semPath, out id, out path))
                    exists = true;


                IList<IDictionary<string, object>> savedSemItems = null;
                string semId;

                try
                {
                    // Only logs Document items whose temp file is already missing. It does not
                    // stop the save.
                    foreach(var dict in semItems)
                    {
                        if(dict["ItemType"].ToString().Equals("Document") && !System.IO.File.Exists(dict["WcfTempFilePath"].ToString()))
                        {
                            logger.DebugFormat("セーブ開始時。この時点ですでにファイルがない。FILE NOT FOUND:{0}", dict["WcfTempFilePath"].ToString());
                        }
                    }


                    savedSemItems = funcSaveComponent.SaveComponent(commandContext, semPath, semItems, exists, computerName, userName, applicationName, isEntitySdd, version, formatVersion, waitToReadSEM);
                }
                catch (ExistsSameNameInOtherFolderException ex)
                {
                    // 重複パス対象を蓄積して次の対象へ進む
                    if (extraPathDuplicateTargets == null)
                    {
                        extraPathDuplicateTargets = new Dictionary<string, IList<PathDuplicateTarget>>();
                    }

                    // Dictionary.Add throws if two conflicts report the same path key.
                    foreach (KeyValuePair<string, IList<PathDuplicateTarget>> pathDuplicateTargetKey in ex.PathList)
                    {
                        extraPathDuplicateTargets.Add(pathDuplicateTargetKey);
                    }
                    // The SDD half of a conflicting pair is skipped, and later pairs still run.
                    continue;
                }
                semId = GetIdFromItems(savedSemItems);
                if (!string.IsNullOrEmpty(semId))
                {
                    // A pair adds a SEM entry only when the save produced a Component item with an
                    // ID.
                    retIdPaths.Add(semPath, semId);
                }

                if (isEntitySdd)
                {
                    exists = false;
                    if (isUpdate && funcCheck.CheckExisting(commandContext, "ComponentVerify", null, sddPath, out id, out path))
                        exists = true;

                    // The SDD side is always saved with format version 0, whatever formatVersion
                    // was passed.
                    IList<IDictionary<string, object>> savedSddItems = funcSaveComponent.SaveComponent(commandContext, sddPath, sddItems, exists, computerName, userName, applicationName, isEntitySdd, version, 0, waitToReadSEM);
                    string sddId = GetIdFromItems(savedSddItems);
                    if (!string.IsNullOrEmpty(sddId))
                    {
                        retIdPaths.Add(sddPath, sddId);
                    }
                    // The SEM and SDD IDs are linked only when both saves returned an ID.
                    if (!string.IsNullOrEmpty(semId) && !string.IsNullOrEmpty(sddId))
                    {
                        funcRelatedComponent.UpdateRelatedComponentByID(semId, sddId);
                    }
                }
            }

            // 重複パス対象ファイルがある場合は例外をスローして処理中断
            if (extraPathDuplicateTargets != null && extraPathDuplicateTargets.Count > 0)
            {
                // 戻り値返却するためのException
                throw new ExistsSameNameInOtherFolderException(extraPathDuplicateTargets);
            }

            return retIdPaths;
        }

        /// <summary>
        /// Scans backwards so Remove does not shift items that have not been visited yet. Every
        /// "Path" item is removed from the caller's list. If several exist, the one with the lowest
        /// index supplies the path. A list with none throws ArgumentException.
        /// </summary>
        private string GetPathFromItems(IList<IDictionary<string, object>> items)
        {
            string path = null;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                IDictionary<string, object> item = items[i];
                string itemType = item["ItemType"] as string;
                if ("Path".Equals(itemType))
                {
                    path = item["Path"] as string;
                    items.Remove(item);
                }
            }
            if (path == null)
            {
                throw new ArgumentException("Path is not registered.");
            }
            return path;
        }

        /// <summary>
        /// Returns the ID of the last "Component" item that has one. It returns null if no such
        /// item has an ID.
        /// </summary>
        private string GetIdFromItems(IList<IDictionary<string, object>> items)
        {
            string id = null;
            foreach (IDictionary<string, object> item in items)
            {
                if (string.Compare("Component", item["ItemType"] as string) == 0
                        && item.ContainsKey("ID"))
                {
                    id = item["ID"] as string;
                }
            }
            return id;
        }
    }
}
