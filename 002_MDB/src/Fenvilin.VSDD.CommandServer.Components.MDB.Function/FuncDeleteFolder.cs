/*
 * Deletes a folder together with the trash folders that own parts related to it. DeleteFolder
 * first gathers those trash-folder keys. It reads the folder's trash-folder component, expands it
 * to its related parts, sub-parts included, and maps each part to its owner folder. It then
 * deletes the target folder through ComDeleteFolderInternal and, only if that succeeds, deletes
 * each gathered folder the same way. The two shorter overloads fill in deletesOwn as true and
 * empty caller names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Transactions;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Sdd.AccreditAuthentication;
using Fenvilin.VSDD.CommandServer.Engine.Logging;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Runtime.CompilerServices;
using log4net;

using System.Text;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteFolder : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteFolder(FuncData funcData) : base(funcData) { }

        #region フォルダを削除する

        /// <summary>
        /// フォルダを削除する
        /// </summary>
        /// <returns>成功するとtrue、失敗するとfalse</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public Boolean DeleteFolder(CommandContext commandContext, IEntityKey folderKey)
        {
            // Defaults deletesOwn to true; the next overload adds empty computer, user and
            // application names.
            return DeleteFolder(commandContext, folderKey, true);
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public Boolean DeleteFolder(CommandContext commandContext, IEntityKey folderKey, Boolean deletesOwn)
        {
            return DeleteFolder(commandContext, folderKey, deletesOwn, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// フォルダを削除する
        /// </summary>
        /// <returns>成功するとtrue、失敗するとfalse</returns>
        public Boolean DeleteFolder(CommandContext commandContext, IEntityKey folderKey, Boolean deletesOwn, string computerName, string userName, string applicationName)
        {
            try
            {
                log.Debug("Before DeleteFolder();");

                ComDeleteFolderInternal comDelFolder = new ComDeleteFolderInternal(FuncData);
                Boolean success = false;

                // Trash-folder keys are gathered from the folder's stored data before that folder
                // is deleted.
                List<IEntityKey> keyList = getPartTrashFolder(folderKey);

                success = comDelFolder.DeleteFolderInternal(commandContext, folderKey, deletesOwn, computerName, userName, applicationName);
                // If deleting the target folder fails, the trash folders are left untouched and
                // false is returned.
                if (!success)
                {
                    return success;
                }

                // Each trash folder is deleted with the same deletesOwn and caller details;
                // success holds only the last of these results.
                foreach (IEntityKey miscKey in keyList)
                {
                    // The list can hold one null entry, from parts that have no owner folder; it
                    // is skipped here.
                    if (miscKey != null)
                    {
                        success = comDelFolder.DeleteFolderInternal(commandContext, miscKey, deletesOwn, computerName, userName, applicationName);
                    }
                }
                return success;
            }
            finally
            {
                log.Debug("After DeleteFolder();");
            }
        }

        /// <summary>
        /// 指定フォルダの配下にあるPART_TRASHFOLDERを返す
        /// </summary>
        /// <param name="folderKey"></param>
        /// <returns></returns>
        private List<IEntityKey> getPartTrashFolder(IEntityKey folderKey)
        {
            List<IEntityKey> entityKeyList = new List<IEntityKey>();
            foreach (string partId in getRelatedPartId(folderKey))
            {
                if (string.IsNullOrEmpty(partId))
                {
                    continue;
                }
                IEntityKey entityKey = getPartTrashFolder(partId);
                // Duplicate owner folders are filtered with the key type's Equals. A null key
                // passes this check only once, because Contains(null) finds an earlier null.
                if (!entityKeyList.Contains(entityKey))
                {
                    entityKeyList.Add(entityKey);
                }
            }
            return entityKeyList;
        }

        /// <summary>
        /// 指定フォルダのパーツが知るパーツIDからサブ含めた関連パーツのパーツIDを取得する
        /// </summary>
        /// <param name="folderKey"></param>
        /// <returns></returns>
        private List<string> getRelatedPartId(IEntityKey folderKey)
        {
            List<string> componentIdList = new List<string>();

            string targetFolderID = string.Empty;
            // With no handle, the folder ID is looked up by path; an unknown path returns an empty
            // list.
            if (string.IsNullOrEmpty(folderKey.Handle))
            {
                targetFolderID = DBManager.GetServerHandlingFolder().FindFolderId(folderKey.Path);

                if (string.IsNullOrEmpty(targetFolderID))
                {
                    return componentIdList;
                }
            }
            else
            {
                targetFolderID = folderKey.Handle;
            }

            IDbAttribute iDbAttribute = DBManager.GetServerHandlingAttribute();

            Hashtable ht = new Hashtable();
            ht["@FolderID"] = targetFolderID;
            string partComponentID = string.Empty;

            // Only the first ComponentID returned for the folder is used; the break stops after
            // one row.
            using (VSDDDataReader vDataReader = iDbAttribute.LoadTrashFolderComponentID(ht))
            {
                while (vDataReader.Read())
                {
                    partComponentID = vDataReader.GetString("ComponentID");
                    break;
                }
            }

            // With no component found, the list stays empty and no related-part lookup is made.
            if (!string.IsNullOrEmpty(partComponentID))
            {
                FuncRelatedPart relatedDLL = new FuncRelatedPart(FuncData);
                componentIdList = relatedDLL.GetRelatedIDwithSub(partComponentID);
            }
            return componentIdList;
        }

        /// <summary>
        /// 指定パーツ配下のPART_TRASHFOLDERを返す
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        private IEntityKey getPartTrashFolder(string componentId)
        {
            // Stays null when no OwnerID row exists for the component, which is how callers get
            // null entries.
            EntityKey entKey = null;

            IDbAttribute iDbAttribute = DBManager.GetServerHandlingAttribute();

            Hashtable ht = new Hashtable();
            ht["@ComponentID"] = componentId;
            string ownerId = string.Empty;
            string ownerPath = string.Empty;

            using (VSDDDataReader vDataReader = iDbAttribute.LoadComponentDeletePath(ht))
            {
                while (vDataReader.Read())
                {
                    ownerId = vDataReader.GetString("OwnerID");
                    // Only the first row's OwnerID is read.
                    break;
                }
            }

            if (!string.IsNullOrEmpty(ownerId))
            {
                ownerPath = DBManager.GetServerHandlingFolder().FindFolderPath(ownerId);
                // The returned key carries both the owner folder's ID and the path looked up for
                // it.
                entKey = new EntityKey(ownerId, ownerPath);
            }
            return entKey;
        }


        #endregion

    }
}
