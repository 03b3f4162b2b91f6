/*
 * Resolves a component key to its stored ID and returns the estimation-condition info that
 * ComEstimateCsv builds for that ID. The key's handle is used when it is present; otherwise the ID
 * found by the existence check on the key's path is used. In both cases the ID goes through
 * Component.GetRealId before the lookup.
 */
using System;
using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Get the information of estimated condition.
    /// </summary>
    public class FuncGetEstimationCriteriaInfos : BaseFunction
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetEstimationCriteriaInfos(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Get the information of estimated condition
        /// </summary>
        /// <param name="ctx">CommandContext</param>
        /// <param name="key">Component key</param>
        /// <returns>the information of estimated condition</returns>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public vSDDEstimationCriteriaInfos GetEstimationCriteriaInfos(CommandContext ctx, IEntityKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            ComEstimateCsv comEstimateCsv = new ComEstimateCsv(this.FuncData);//create

            ComCheckExisting comCheckExisting = new ComCheckExisting(this.FuncData);//create
            string componentId = null;
            string componentPath = null;
            // CheckExisting gets both the handle and the path and fills componentId; that value
            // only matters when the key has no handle.
            comCheckExisting.CheckExisting(ctx, "Component", key.Handle, key.Path, out componentId, out componentPath);

            string id = key.Handle;
            // Example: a key with an empty handle and a path takes componentId from the check
            // above, while a key with a non-empty handle keeps its own handle.
            if (string.IsNullOrEmpty(id))
            {
                id = componentId;
            }

            //uncompress FormatVersion2 ID
            id = Component.GetRealId(id);
            // By this point GetRealId has turned a compressed FormatVersion2 ID into its
            // uncompressed form, and that is the form passed to the lookup.
            return comEstimateCsv.GetEstimationCriteriaInfos(id);
        }

    }

}
