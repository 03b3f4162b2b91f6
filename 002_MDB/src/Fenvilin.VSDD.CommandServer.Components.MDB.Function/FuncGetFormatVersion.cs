using System;
using log4net;
using System.Reflection;
using System.Runtime.CompilerServices;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function：Get data format version.
    /// </summary>
    public class FuncGetFormatVersion : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetFormatVersion(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Get the data format version of the specified component.
        /// </summary>
        /// <param name="ctx">CommandContext</param>
        /// <param name="componentId">Component ID</param>
        /// <returns>Data format version</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int GetFormatVersion(CommandContext ctx, string componentId)
        {
            return (int)FuncData.DBManager.GetServerHandlingComponent().GetFormatVersion(Component.GetRealId(componentId));
        }

        /// <summary>
        /// Get the data format version of the specified key. 
        /// </summary>
        /// <param name="key">Component key</param>
        /// <returns>Data format version</returns>
        public ComponentFormatVersion GetFormatVersion(IEntityKey key)
        {
            // Key must not be null; either its handle or its path has to identify the component.
            string componentId = key.Handle;

            //If there is no Handle, convert it from the Path to the Handle. 
            if (String.IsNullOrEmpty(componentId))
            {
                //Check the specified Path that the target object does exist and acquire the Handle.
                ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
                String componentPath;
                // No command context is available here, so null is passed for it.
                comCheckExisting.CheckExisting(null, "Component", null, key.Path, out componentId, out componentPath);
            }

            // Goes through the synchronized overload, which also uncompresses the ID; the int
            // result is cast to the enum.
            return (ComponentFormatVersion)this.GetFormatVersion(null, componentId);
        }

    }
}
