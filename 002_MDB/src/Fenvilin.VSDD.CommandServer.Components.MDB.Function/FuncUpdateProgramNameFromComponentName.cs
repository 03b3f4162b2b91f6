using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Updating the Tool setup program name from the component name from the specified component.
    /// </summary>
    public class FuncUpdateProgramNameFromComponentName : BaseFunction
    {
        public FuncUpdateProgramNameFromComponentName(FuncData funcData)
            : base(funcData)
        {

        }

        /// <summary>
        /// Updating the Tool setup program name from the component name from the specified component.
        /// </summary>
        /// <param name="ctx">CommandContext</param>
        /// <param name="componentID">Component ID</param>
        public void UpdateProgramNameFromComponentName(CommandContext ctx, string componentID)
        {
            // The ID is handed to the tool setup table as given, without the GetRealId conversion
            // used in the other functions.
            this.FuncData.DBManager.GetServerHandlingToolSetup().UpdateProgramNameFromComponentName(componentID);
        }
    }
}
