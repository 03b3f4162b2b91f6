/*
 * Runs the automatic folder cleanup. It reads the configured number of days, gets the folder ids
 * that GetDeleteList returns for that count, and deletes each one recursively through
 * FuncDeleteFolder. The run does not start while a restore is flagged. Before every folder it
 * commits, drops the database connection and waits for any backup to end, then reopens the
 * connection before returning. The backup and restore flags are read from the shared
 * BackupRestoreRunningState.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Sdd.Element;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

using log4net;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteFolderAutomatically : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteFolderAutomatically(FuncData funcData) : base(funcData) { }

        public bool DeleteFolderAutomatically(CommandContext commandContext)
        {
            // restore실행중일때는 끝내기 나가기
            if (!CheckRestoreRunning())
            {
                return false;
            }

            log.Info("DeleteFolderAutomaticallry Start");
            ComGetAutoDeleteFolderList action = new ComGetAutoDeleteFolderList(this.FuncData);
            FuncDeleteFolder funcDeleteFolder = new FuncDeleteFolder(this.FuncData);
            FuncLoadAutoDeleteSetting funcLoadAutoDeleteSetting = new FuncLoadAutoDeleteSetting(this.FuncData);
            ComDeleteFolderInternal deleteFolder = new ComDeleteFolderInternal(FuncData);
            // Text that is not a whole number makes int.Parse throw here. This happens before the
            // try block, so that failure reaches the caller instead of becoming false.
            int deleteDay = int.Parse(funcLoadAutoDeleteSetting.LoadAutoDeleteSetting(commandContext).settingDeleteDays.ToString());
            List<string> folderInfo = action.GetDeleteList(deleteDay);

            bool recursive = true;
            try
            {
                log.Info("Delete number of data : " + folderInfo.Count);
                foreach (string id in folderInfo)
                {
                    // Commits the previous folder's deletion and closes the connection, so no
                    // connection stays open across a wait that can last hours.
                    DBManager.Commit();
                    DBManager.DisConnection();

                    //삭제시 백업/복구중에는 삭제중단
                    if(!CheckBackupRestoreRunning(10, 1000 * 60 * 30))
                    {
                        // Reached when a restore is flagged, or when a backup is still running
                        // after 10 checks spaced 1000 * 60 * 30 = 1,800,000 ms (30 minutes) apart,
                        // about five hours in all. Folders not yet reached are left for a later
                        // run.
                        DBManager.Connection();
                        return false;
                    }

                    DBManager.Connection();

                    EntityKey key = new EntityKey(id, null);
                    funcDeleteFolder.DeleteFolder(commandContext, key, recursive);
                }

                log.Info("DeleteFolderAutomaticallry END");
                return true;
            }
            catch
            {
                // Reopens the connection because the failure may have come while it was closed.
                // Any exception ends the run with false.
                DBManager.Connection();

                return false;
            }
        }

        /// <summary>
        /// Returns true at the first check that finds neither a backup nor a restore flagged.
        /// Returns false as soon as a restore is seen, or after count checks that each found a
        /// backup and slept interval milliseconds.
        /// </summary>
        private bool CheckBackupRestoreRunning(int count, int interval)
        {
            for (int i = 0; i < count; i++)
            {
                if (BackupRestoreRunningState.backupRunningState)
                {
                    log.Info("Server is Backuping");

                    Thread.Sleep(interval);
                }
                else
                {
                    //백업이 끝났으면 리스토어중인것 확인
                    if (!CheckRestoreRunning())
                    {
                        log.Info("Server is Restoring");
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True means no restore is flagged, so the caller may go on.
        /// </summary>
        private bool CheckRestoreRunning()
        {
            if (BackupRestoreRunningState.restoreRunnningState)
            {
                return false;
            }

            return true;
        }
    }
}
