/*
 * Empties the component lock table in one call. The command context is not used; the only work is
 * DeleteAll on the component lock handler.
 */
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Sdd.Element.Attribute;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

using log4net;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Globalization;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDuplicateComponentsDeleteLockTable : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DateTimeFormatInfo dtfi = new DateTimeFormatInfo();

        public FuncDuplicateComponentsDeleteLockTable(FuncData funcData) : base(funcData) { }

        public void DuplicateComponentsDeleteLockTable(CommandContext ctx)
        {
            // DeleteAll takes no filter, so the removal is not limited to locks of the calling
            // session or of any one component.
            this.DBManager.GetServerHandlingComponentLock().DeleteAll();

            return;
        }
    }
}
