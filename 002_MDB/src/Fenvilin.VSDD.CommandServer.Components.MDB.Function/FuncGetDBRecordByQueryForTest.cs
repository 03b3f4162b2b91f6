/*
 * Runs caller-supplied SQL with parameters through the query-for-test handler. Each row comes back
 * as one string of its column values, in column order, joined by commas.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    public class FuncGetDBRecordByQueryForTest : BaseFunction {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetDBRecordByQueryForTest(FuncData funcData)
            : base(funcData) {
            ;
        }

        public List<string> GetDBRecordByQueryForTest(CommandContext commandContext, string sql, Dictionary<string, object> parameters) {

            IDbQueryForTest dbHandling = this.FuncData.DBManager.GetServerHandlingQueryForTest();
            using (VSDDDataReader reader = dbHandling.Select(sql, parameters)) {
                List<string> result = new List<string>();
                while (reader.Read()) {
                    StringBuilder s = new StringBuilder();
                    // Every column is joined by a comma with none before the first. Example: a row
                    // with values 1 and "abc" becomes "1,abc".
                    for (int i = 0; i < reader.FieldCount; i++) {
                        if (i > 0)
                            s.Append(",");
                        s.Append(reader.GetValue(i).ToString());
                    }
                    result.Add(s.ToString());
                }
                // The list is returned from inside the using block, so the reader is disposed only
                // after every row has been read.
                return result;
            }

        }

    }
}
