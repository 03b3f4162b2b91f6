/*
 * Reports whether any bulk move to same-named folders has work to do. It stores an SddDbManager on
 * FuncData and loads the target part names. It then loads each part's linked normal folders and
 * queries, part by part and folder-ID batch by batch, for a matching row. The first row found
 * answers true; an empty part list, an empty link map or no rows at all answer false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Execution;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Designs;
using Fenvilin.VSDD.RemotingAccessor;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncBulkMove2SameFolderIsExist : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncBulkMove2SameFolderIsExist(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Ignores the command context and delegates to the overload that checks the arguments.
        /// </summary>
        public bool BulkMove2SameFolderIsExist(CommandContext ctx, string sddServerName, string sddLoginUser, string sddPassword)
        {
            return BulkMove2SameFolderIsExist(sddServerName, sddLoginUser, sddPassword);
        }

        internal bool BulkMove2SameFolderIsExist(string sddServerName, string sddLoginUser, string sddPassword)
        {
            if (string.IsNullOrEmpty(sddServerName))
                throw new ArgumentException("sddServerName");

            if (string.IsNullOrEmpty(sddLoginUser))
                throw new ArgumentException("sddLoginUser");

            if (string.IsNullOrEmpty(sddPassword))
                throw new ArgumentException("sddPassword");

            this.FuncData.SddDbManager = loadSddDbManaget(sddServerName, sddLoginUser, sddPassword);
            ComBulkMove2SameFolder comBulkMove2SameFolder = new ComBulkMove2SameFolder(FuncData);
            IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
            // With no target parts there is nothing to check, so the folder lookup is skipped.
            List<string> targetPartNames = comBulkMove2SameFolder.LoadVsddTargetPartName(dbComponent);
            if (targetPartNames.Count == 0)
            {
                return false;
            }
            // Maps each part key to the list of IDs of its linked normal folders.
            Dictionary<string, List<string>> dicPartLinkfolder = comBulkMove2SameFolder.LoadPartLinkNormalFolder(targetPartNames);
            if (dicPartLinkfolder.Count == 0)
            {
                return false;
            }

            foreach (KeyValuePair<string, List<string>> pair in dicPartLinkfolder)
            {
                // Each string produced from the folder ID list is passed as one folder-ID argument
                // to the existence query.
                foreach (string folderIds in DBHandlingUtil.makeIDListStrSeparate(pair.Value))
                {
                    using (VSDDDataReader vSDDDataReader = dbComponent.IsExistBulkMovePart(pair.Key, folderIds))
                    {
                        // Returning from inside the using block still disposes the reader. One row
                        // is enough, so the rest are never read.
                        while (vSDDDataReader.Read())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private SddDbManager loadSddDbManaget(string sddServerName, string sddLoginUser, string sddPassword)
        {
            SddDbManager sddDbManager = new SddDbManager(sddServerName, sddLoginUser, sddPassword);

            if (sddDbManager == null)
            {
                throw new ArgumentException("Failed to load 'SddDbManager'.Login info is wrong ");
            }
            return sddDbManager;
        }
    }
}
