/*
 * Renames a component identified by key. When the key's path is missing, it is filled in from the
 * handle first. Everything is then passed to FuncRenameComponent, whose returned string comes back
 * unchanged.
 */
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using System.Runtime.CompilerServices;
using System;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDuplicateComponentsRenameComponentById : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDuplicateComponentsRenameComponentById(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// Synchronized locks on this instance, so renames through one object run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string DuplicateComponentsRenameComponentById(CommandContext commandContext, IEntityKey componentKey, string newName, string computerName, string userName, string applicationName,bool withUpdSEM = false)
        {
            if (componentKey == null)
            {
                throw new ArgumentNullException("componentKey");
            }

            IDbComponent component = DBManager.GetServerHandling("Component") as IDbComponent;
            // The handle is used as given, with no GetRealId step. The path found is written into
            // the caller's key object, which the caller sees afterwards.
            if (componentKey.Path == null)
            {
                string path = component.FindComponentPath(componentKey.Handle);
                componentKey.Path = path;
            }

            FuncRenameComponent action = new FuncRenameComponent(this.FuncData);
            return action.RenameComponent(commandContext, componentKey, newName, computerName, userName, applicationName, withUpdSEM);
        }
    }
}
