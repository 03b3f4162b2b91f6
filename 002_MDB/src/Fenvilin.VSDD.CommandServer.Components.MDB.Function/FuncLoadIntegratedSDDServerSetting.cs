namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System.Reflection;

    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Shell;

    using log4net;

    /// <summary>Class FuncLoadIntegratedSDDServerSetting.</summary>
    public class FuncLoadIntegratedSDDServerSetting : BaseFunction
    {
        /// <summary>Logger object of current class.</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Initializes a new instance of the <see cref="FuncLoadIntegratedSDDServerSetting" /> class.</summary>
        /// <param name="funcData">The function data.</param>
        public FuncLoadIntegratedSDDServerSetting(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>Loads the integrated SDD server setting.</summary>
        /// <param name="commandContext">The context object used to send messages to the client.</param>
        /// <returns>vSDDIntegratedSDDServerSetting.</returns>
        public vSDDIntegratedSDDServerSetting LoadIntegratedSDDServerSetting(CommandContext commandContext)
        {
            // A new vSDDSystem is created on every call and nothing is cached here. commandContext
            // is not used.
            return new vSDDSystem().LoadIntegratedSDDServerSetting();
        }
    }
}
