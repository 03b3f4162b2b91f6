/*
 * Renames a batch of folders, given as folder ID mapped to new name, but only when
 * FuncIsExistDuplicateFolder reports no duplicate for the batch. If a duplicate is reported, it
 * returns 0 and renames nothing. Otherwise it renames each folder through FuncRenameFolder, logs
 * the ID, new name and resulting path, and returns 1.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;

using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Rename duplicate folders.
    /// </summary>
    public class FuncRenameDuplicateFolders : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public FuncRenameDuplicateFolders(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Rename duplicate folders
        /// </summary>
        /// <param name="ctx">Command context</param>
        /// <param name="renameFolders">The rename list (folder ID, new name)</param>
        /// <exception cref="ArgumentNullException">If renameFolders is null</exception>
        public int RenameDuplicateFolders(
                CommandContext ctx
                , Dictionary<string, string> renameFolders
                )
        {
            if (renameFolders == null)
            {
                throw new ArgumentNullException("renameFolders");
            }

            FuncIsExistDuplicateFolder fIsExistDuplicateFolder = new FuncIsExistDuplicateFolder(this.FuncData);

            //Search Duplicate folder.
            if (fIsExistDuplicateFolder.IsExistDuplicateFolder(renameFolders))
            {
                // The duplicate check covers the whole dictionary before any rename, so a batch is
                // either skipped here or attempted in full below.
                return 0;
            }

            FuncRenameFolder fRenameFolder = new FuncRenameFolder(this.FuncData);

            //There is no duplicate folder.
            foreach (KeyValuePair<string, string> renameTarget in renameFolders)
            {
                // The key carries only the folder ID; its path is left null.
                IEntityKey childKey = new EntityKey(renameTarget.Key, (string)null);
                string newFolderPath = fRenameFolder.RenameFolder(null, childKey, renameTarget.Value);

                log.InfoFormat("FolderID:{0} NewName:{1} NewPath:{2}", renameTarget.Key, renameTarget.Value, newFolderPath);

            }
            // A return of 1 means every entry was passed to RenameFolder without an exception.
            return 1;
        }
    }
}
