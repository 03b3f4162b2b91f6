using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using log4net;
using Fenvilin.VSDD.CommandServer.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// This function clears assembly size.
    /// </summary>
    public class FuncClearAssemblySize : BaseFunction
    {
        #region Constructors & Destructors

        /// <summary>
        /// This constructor initializes the object that contains MDB Function Common Settings.
        /// </summary>
        /// <param name="funcData">function IO data</param>
        public FuncClearAssemblySize(FuncData funcData)
            : base(funcData)
        {
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// This method clears assembly size.
        /// </summary>
        /// <param name="componentId">Component ID</param>
        /// <param name="commandContext">Client info</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ClearAssemblySize(CommandContext commandContext, string componentId)
        {
            // Synchronized locks this instance for the whole call, so calls made through separate
            // FuncClearAssemblySize objects do not wait for each other.
            logger.Debug("Before clearAssemblySize;");

            // The database layer is given the real ID, not the ID as passed in.
            string realComponentId = Fenvilin.VSDD.Components.Component.GetRealId(componentId);
            IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent(); ;
            // Stops before any database write when no handling component is available.
            if (dbComponent == null)
            {
                throw new Exception();
            }

            dbComponent.ClearAssemblySize(realComponentId);
        }

        #endregion

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
