/*
 * Performs an update-or-insert of one table row for a service caller. Each overload passes the
 * table name, search condition and column values to ComDoUpdateInsert. It then packs the resulting
 * row count into a one-entry dictionary keyed by whether an insert took place. When an insert did
 * happen, the second overload also reads the new row's program ID back from the tool-setup table,
 * using the component, process, sequence and node-name values taken from the inserted values.
 */
using System;
using System.Data;

using System.Reflection;

using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.MachineProxy;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.NCData;
using System.Collections;

using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// doUpdateInsert
	/// </summary>
	public class FuncDoUpdateInsertWCF : BaseFunction
	{
		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="funcData">FuncData</param>
		public FuncDoUpdateInsertWCF( FuncData funcData )
			: base(funcData)
		{
		}

		public Dictionary<bool, int> doUpdateInsertWCF( CommandContext ctx, String TableName, PISearchCondition Cond,
			Dictionary<String, object> Values, string computerName, string userName, string applicationName )
		{
			// Always holds exactly one entry: the key is true when doUpdateInsert inserted a row
			// and false when it updated, and the value is its row count.
			var result = new Dictionary<bool, int>();

			var insertFlg = false;

			var obj = new ComDoUpdateInsert( FuncData );
			int count = obj.doUpdateInsert( TableName, Cond, Values, out insertFlg, computerName, userName, applicationName, true );

			result.Add( insertFlg, count );
			return result;
		}

		public Dictionary<bool, int> doUpdateInsertWCF( CommandContext ctx, String TableName, PISearchCondition Cond,
			Dictionary<String, object> Values, string computerName, string userName, string applicationName, out string programId )
		{
			var result = new Dictionary<bool, int>();

			var insertFlg = false;

			var obj = new ComDoUpdateInsert( FuncData );
			int count = obj.doUpdateInsert( TableName, Cond, Values, out insertFlg, computerName, userName, applicationName, true );

			result.Add( insertFlg, count );

			// Only an insert triggers the program ID lookup; after an update the out parameter is
			// set to an empty string below.
			if ( insertFlg )
			{
				//Change to programid
				var componentId = (string)Values["ComponentID"];
				var processId = (string)Values["ProcessID"];
				var sequenceId = (string)Values["SequenceID"];
				var nodeName = (string)Values["NodeName"];

				IDbToolSetup dbHandling = DBManager.GetServerHandlingToolSetup();
				// The four values that were just written serve as the ToolSetup lookup key for
				// reading back the stored program ID.
				Hashtable condition = new Hashtable()
				{
					{ "@ComponentID", componentId },
					{ "@ProcessID", processId },
					{ "@SequenceID", sequenceId },
					{ "@NodeName", nodeName }
				};
				var reader = dbHandling.Select( condition );
				reader.Read();
				// Takes ProgramID from the row the reader is positioned on and returns it as text.
				programId = reader.GetValue( "ProgramID" ).ToString();

				return result;
			}
			programId = String.Empty;
			return result;
		}
	}
}
