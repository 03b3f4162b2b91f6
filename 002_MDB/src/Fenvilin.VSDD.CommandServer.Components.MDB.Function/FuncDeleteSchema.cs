/*
 * Deletes a schema by name from both the attribute store and the schema store, using one shared
 * parameter table.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using log4net;
    using System.Collections;
    using System.Reflection;

    public class FuncDeleteSchema : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteSchema(FuncData funcData) : base(funcData)
        {
        }

        public void DeleteSchema(CommandContext commandContext, string schemaName)
        {
            Hashtable htParam = new Hashtable {
                { 
                    "@schemaName",
                    schemaName
                }
            };
            // Attribute data for the schema is deleted before the schema entry itself; both calls
            // take the same @schemaName parameter.
            base.DBManager.GetServerHandlingAttribute().DeleteSchema(htParam);
            base.DBManager.GetServerHandlingSchemas().DeleteSchema(htParam);
        }
    }
}
