using System;
using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// function class to get the estimation parameter.
    /// </summary>
    public class FuncGetEstimationCriteriaCsvString : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetEstimationCriteriaCsvString(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// get the estimation parameter.
        /// Returns the estimation parameters with a CSV format.
        /// The estimation parameters contain below three kinds of information.
        /// - component parameter(from client data)
        /// - layout program setting parameter
        /// - bending program setting parameter
        /// </summary>
        /// <param name="ctx">CommandContext.</param>
        /// <param name="key">Component Key.</param>
        /// <param name="bendProgramId">bend program id that you estimate.</param>
        /// <param name="blankProgramId">blank program id that you estimate.</param>
        /// <returns>the estimation parameter(CSV format).</returns>
        public string GetEstimationCriteriaCsvString(CommandContext ctx, IEntityKey key, string bendProgramId, string blankProgramId)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // The true flag is the only difference from the criteria-infos function, which builds
            // ComEstimateCsv without it.
            ComEstimateCsv comEstimateCsv = new ComEstimateCsv(this.FuncData, true);//create with program assembly

            ComCheckExisting comCheckExisting = new ComCheckExisting(this.FuncData);//create
            string componentId = null;
            string componentPath = null;
            // Throws or resolves the component from the handle or the path, and also yields the ID
            // used when the key has no handle.
            comCheckExisting.CheckExisting(ctx, "Component", key.Handle, key.Path, out componentId, out componentPath);

            string id = key.Handle;
            if (string.IsNullOrEmpty(id))
            {
                id = componentId;
            }

            //uncompress FormatVersion2 ID
            id = Component.GetRealId(id);
            // Program IDs go through the same conversion as the component ID, so compressed and
            // uncompressed forms both reach GetCSVString uncompressed.
            bendProgramId = Fenvilin.VSDD.Components.Program.GetRealId(bendProgramId);
            blankProgramId = Fenvilin.VSDD.Components.Program.GetRealId(blankProgramId);

            return comEstimateCsv.GetCSVString(id, bendProgramId, blankProgramId);
        }
    }
}
