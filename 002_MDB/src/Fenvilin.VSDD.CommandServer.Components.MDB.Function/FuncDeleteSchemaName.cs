/*
 * Removes one schema-name and attribute-name pairing from two server tables. A single condition
 * table holding both names is built once and given first to the attribute handler's delete, then
 * to the schemas handler's delete. DeleteSchemaName is synchronized on the instance, so concurrent
 * calls on one object run one at a time.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections;

using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.MachineProxy;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncDeleteSchemaName : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		//----------------------------------------------------------------------------------
		//Constructor
		//----------------------------------------------------------------------------------
		public FuncDeleteSchemaName( FuncData funcData )
			: base(funcData)
		{
		}

		//----------------------------------------------------------------------------------
		//Public Methods
		//----------------------------------------------------------------------------------
		[ MethodImpl(MethodImplOptions.Synchronized) ]
        public void DeleteSchemaName(CommandContext commandContext, string schemaName, string attributeName)
		{
            // Both deletes receive this same table, so they match on exactly the same schema name
            // and attribute name.
            Hashtable htCond = new Hashtable();
            htCond.Add("@schemaName", schemaName);
            htCond.Add("@attributeName", attributeName);

            IDbAttribute attriMgr = DBManager.GetServerHandlingAttribute();
            var count = attriMgr.DeleteSchemaName( htCond );

            // Runs only after the attribute delete has returned; if that call throws, the schemas
            // delete is skipped.
            var count1 = DBManager.GetServerHandlingSchemas().DeleteSchemaName( htCond );
		}
	}
}
