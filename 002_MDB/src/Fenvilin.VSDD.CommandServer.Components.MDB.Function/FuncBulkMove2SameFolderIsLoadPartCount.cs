/*
 * Counts the parts a bulk move to same-named folders would handle. It binds an SddDbManager to
 * FuncData and loads the same part-to-folder map that the execute function walks. It returns the
 * number of keys, which is the figure that function records as its total.
 */
using System;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncBulkMove2SameFolderIsLoadPartCount : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncBulkMove2SameFolderIsLoadPartCount(FuncData funcData)
            : base(funcData)
        {
        }

        public int BulkMove2SameFolderIsLoadPartCount(CommandContext ctx, string sddServerName, string sddLoginUser, string sddPassword)
        {
            this.FuncData.SddDbManager = loadSddDbManager(sddServerName, sddLoginUser, sddPassword);
            ComBulkMove2SameFolder comBulkMove2SameFolder = new ComBulkMove2SameFolder(FuncData);
            // The keys are part IDs, so each part counts once, whatever folder it maps to.
            int iCount = comBulkMove2SameFolder.LoadMovePartAndFolder().Keys.Count;
            log.InfoFormat("Part number to move:{0}", iCount);
            return iCount;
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

    }
}
