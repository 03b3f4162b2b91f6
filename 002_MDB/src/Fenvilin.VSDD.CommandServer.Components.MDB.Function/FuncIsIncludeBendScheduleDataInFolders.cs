/*
 * Checks whether any element in a folder tree, with trash left out, holds bend schedule data. The
 * folder path is resolved to an ID, and ComBuildFolderPathMapExceptTrash maps every element under
 * it. The map's keys are split into ID-list strings by DBHandlingUtil.makeIDListStrSeparate, and
 * each string is queried in turn until one returns a row. An empty path, or a path with no folder
 * ID, gives false.
 */
using System;
using log4net;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Runtime.CompilerServices;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.Settings;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary> The function class which checks whether bend schedule data is included in a folder tree. </summary>
    public class FuncIsIncludeBendScheduleDataInFolders : BaseFunction
    {

        public FuncIsIncludeBendScheduleDataInFolders(FuncData funcData)
            : base(funcData)
        {
        }

        public bool IsIncludeBendScheduleDataInFolders(CommandContext ctx, string targetFolderElementPath)
        {
            var componentHandling = this.DBManager.GetServerHandling("Component") as IDbComponent;
            var folderHandling = this.DBManager.GetServerHandling("Folder") as IDbFolder;

            bool containable = false;
            if (String.IsNullOrEmpty(targetFolderElementPath))
            {
                return containable;
            }

            string folderId = folderHandling.FindFolderId(targetFolderElementPath);
            if (String.IsNullOrEmpty(folderId))
            {
               return false;
            }


            IEntityKey parentKey = new EntityKey(folderId, targetFolderElementPath);

            //search folder
            ComBuildFolderPathMapExceptTrash comBuildFolderPathMapExceptTrash = new ComBuildFolderPathMapExceptTrash(this.FuncData);
            // Only the keys of this map, the element IDs, are used below; its values are ignored
            // here.
            IOrderedDictionary elementsPathMap = comBuildFolderPathMapExceptTrash.BuildFolderPathMapExceptTrash(true, parentKey, true);

            List<string> targetIDList = new List<string>();
            foreach (System.Collections.DictionaryEntry enty in elementsPathMap)
            {
                targetIDList.Add((string)enty.Key);
            }

            // Each string produced here goes to the database as its own query.
            foreach(string idList in DBHandlingUtil.makeIDListStrSeparate(targetIDList))

            {
                // After a batch has matched, the remaining batches are skipped and not queried.
                if(containable == true)
                {
                    break;
                }

                using (var dr = componentHandling.IsIncludeBendScheduleDataInFolders(idList))
                {
                    // One row is enough to set the result, so the reader is left after the first
                    // Read and the using block disposes of it.
                    while (dr.Read())
                    {
                        containable = true;
                        break;
                    }
                }
            }


            return containable;
        }


    }

}
