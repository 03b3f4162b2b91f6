/*
 * Runs a bulk move that puts each part into a folder, keeping progress in static fields so that
 * every instance in the process sees one shared status, set of counters and cancel flag. The
 * public entry checks the server credentials and, unless the shared status is Init, returns the
 * current snapshot without starting anything. Otherwise it stores an SddDbManager on FuncData and
 * calls bulkMove. bulkMove loads the part-to-folder map, creates any missing folder, moves each
 * part, and counts the moves and failures. Its finally block resets the shared state to Init, so
 * the returned list is the only record of the finished run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components.Populations;
using Fenvilin.VSDD.Components.Execution;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Designs;
using Fenvilin.VSDD.RemotingAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncBulkMove2SameFolderExecute : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared across all instances. Outside code reads these through the getters, and only this
        /// class's methods write the backing fields.
        /// </summary>
        private static int totalCount = 0;
        public static int TotalCount
        {
            get { return totalCount; }
            private set { }
        }
        private static int movedCount = 0;
        public static int MovedCount
        {
            get { return movedCount; }
            private set { }
        }
        private static int errorCount = 0;
        public static int ErrorCount
        {
            get { return errorCount; }
            private set { }
        }
        /// <summary>
        /// Set from outside the run and checked once before each part, so a cancel takes effect at
        /// the next part and not in the middle of a move.
        /// </summary>
        private static bool cancelMove = false;
        public static bool CancelMove
        {
            private get { return cancelMove; }
            set { cancelMove = value; }
        }
        private static BulkMov2SameFoldereStatus processStatus = BulkMov2SameFoldereStatus.Init;
        public static BulkMov2SameFoldereStatus ProcessStatus
        {
            get { return processStatus; }
            private set { }
        }

        /// <summary>
        /// Resets the shared state only when no run is in progress, so creating a new instance
        /// during a run keeps that run's counters intact.
        /// </summary>
        public FuncBulkMove2SameFolderExecute(FuncData funcData)
            : base(funcData)
        {
            if (processStatus != BulkMov2SameFoldereStatus.Running)
                initMembers();
        }

        public List<object> BulkMove2SameFolderExecute(CommandContext ctx, string sddServerName, string sddLoginUser, string sddPassword)
        {
            return BulkMove2SameFolderExecute(sddServerName, sddLoginUser, sddPassword);
        }

        public List<object> BulkMove2SameFolderExecute(string sddServerName, string sddLoginUser, string sddPassword)
        {
            log.Info("START");

            if (string.IsNullOrEmpty(sddServerName))
                throw new ArgumentException("sddServerName");

            if (string.IsNullOrEmpty(sddLoginUser))
                throw new ArgumentException("sddLoginUser");

            if (string.IsNullOrEmpty(sddPassword))
                throw new ArgumentException("sddPassword");
            
            // Covers a run that is already Running, or a status set by another instance: the
            // caller gets status, total, moved and error counts, and no second run starts.
            if (ProcessStatus != BulkMov2SameFoldereStatus.Init)
                return collecttRetuanValue();

            // Stored on FuncData before bulkMove so that ComBulkMove2SameFolder, which is built
            // from the same FuncData, has it.
            this.FuncData.SddDbManager = loadSddDbManager(sddServerName, sddLoginUser, sddPassword);

            List<object> list = bulkMove(sddServerName, sddLoginUser, sddPassword);

            // The list order is fixed by collecttRetuanValue: status, total, moved, error.
            log.InfoFormat("END Status:{0} Total:{1} Moved:{2} Error:{3}", list[0], list[1], list[2], list[3]);

            return list;
        }

        private void initMembers()
        {
            processStatus = BulkMov2SameFoldereStatus.Init;
            totalCount = 0;
            movedCount = 0;
            errorCount = 0;
            cancelMove = false;
        }

        /// <summary>
        /// Snapshot of the shared state, with the status cast to int so the list holds only boxed
        /// numbers.
        /// </summary>
        private List<object> collecttRetuanValue()
        {
            return new List<object> { (int)ProcessStatus, TotalCount, MovedCount, ErrorCount };
        }

        private List<object> bulkMove(string sddServerName, string sddLoginUser, string sddPassword)
        {
            List<object> list = null;
            ComBulkMove2SameFolder comBulkMove2SameFolder = new ComBulkMove2SameFolder(FuncData);
            processStatus = BulkMov2SameFoldereStatus.Running;
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                IDbFolder dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
                FuncCreateFolder funcCreateFolder = new FuncCreateFolder(FuncData);
                FuncMoveTo funcMoveTo = new FuncMoveTo(FuncData);
                // Keys are part IDs and values are folder names, so each part is moved at most
                // once per run.
                Dictionary<string, string> movePartAndFolder = comBulkMove2SameFolder.LoadMovePartAndFolder();
                totalCount = movePartAndFolder.Count;

                foreach (KeyValuePair<string, string> keyValue in movePartAndFolder)
                {
                    try
                    {
                        // The status log written here still shows Running, because Canceled is set
                        // after it. The finally block then logs again and resets.
                        if (CancelMove)
                        {
                            log.Info("BulkMove is canceled.");
                            outputStatusLog();
                            processStatus = BulkMov2SameFoldereStatus.Canceled;
                            return collecttRetuanValue();
                        }

                        string partsId = keyValue.Key;
                        string folderName = keyValue.Value;

                        // Creates the folder only when no folder with that name exists outside the
                        // recycle bin. An existing folder is reused.
                        if (!dbFolder.IsExistSameNameExceptRecycle(new List<string> { folderName }))
                        {
                            EntityKey entityKey = new EntityKey(null, string.Empty);
                            funcCreateFolder.CreateFolder(null, entityKey, folderName, string.Empty);
                            log.InfoFormat("BulkMove FolderCrete:[{0}]:", folderName);
                        }

                        // An empty path comes back when no normal folder with that name is found.
                        // It is passed to MoveTo unchanged.
                        string strFolderPath = loadFolderPath(dbFolder, folderName);

                        EntityKey key = new EntityKey(partsId, string.Empty);
                        EntityKey targetKey = new EntityKey(null, strFolderPath);
                        funcMoveTo.MoveTo(null, key, targetKey, true);
                        movedCount++;
                        log.InfoFormat("BulkMove Moved folder:{0} Part:{1} MovedCount:{2}", folderName, partsId, movedCount);
                    }
                    catch (Exception ex)
                    {
                        log.Info(ex.ToString());
                        errorCount++;
                    }
                }

                processStatus = BulkMov2SameFoldereStatus.Finished;
                list = collecttRetuanValue();
            }
            catch (Exception ex)
            {
                processStatus = BulkMov2SameFoldereStatus.Failed;
                list = collecttRetuanValue();
                throw ex;
            }
            finally
            {
                stopWatch.Stop();
                outputStatusLog();
                log.InfoFormat("ElapsedMilliseconds:{0}", stopWatch.ElapsedMilliseconds);
                // Runs on finish, cancel and failure alike. Afterwards ProcessStatus reads Init
                // and all counts read 0, so a caller polling after the run sees the reset state,
                // not the result.
                initMembers();
            }

            return list;
        }

        private void outputStatusLog()
        {
            log.InfoFormat("Status:{0} Total:{1} Moved:{2} Error:{3}", ProcessStatus, TotalCount, MovedCount, ErrorCount);
        }

        private SddDbManager loadSddDbManager(string sddServerName, string sddLoginUser, string sddPassword)
        {
            SddDbManager sddDbManager = new SddDbManager(sddServerName, sddLoginUser, sddPassword);

            if (sddDbManager == null)
            {
                throw new ArgumentException("Failed to load 'SddDbManager'.Login info is wrong ");
            }
            return sddDbManager;
        }

        /// <summary>
        /// Takes the FolderID of the first row only. If there is no row or the ID is empty, it
        /// returns an empty string; otherwise it resolves the ID to a folder path through
        /// FindFolderPath.
        /// </summary>
        private string loadFolderPath(IDbFolder dbFolder, string folderName)
        {
            string strFolderID = string.Empty;
            using (VSDDDataReader vsddReader = dbFolder.SelectNormalFolder(folderName))
            {
                while (vsddReader.Read())
                {
                    strFolderID = vsddReader.GetString("FolderID");
                    break;
                }
            }

            if (string.IsNullOrEmpty(strFolderID))
                return string.Empty;

            return dbFolder.FindFolderPath(strFolderID);
        }
    }
}
