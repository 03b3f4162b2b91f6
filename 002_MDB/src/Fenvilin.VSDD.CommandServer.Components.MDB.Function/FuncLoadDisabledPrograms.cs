/*
 * Lists the disabled programs known to the tool-setup handler as dictionaries, one per row. Each
 * dictionary has the same ten string keys, copied from the matching columns.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncLoadDisabledPrograms : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        public FuncLoadDisabledPrograms(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// The command context is ignored; this overload only forwards the call.
        /// </summary>
        public List<IDictionary<string, string>> LoadDisabledPrograms(CommandContext commandContext)
        {
            return LoadDisabledPrograms();
        }

        public List<IDictionary<string, string>> LoadDisabledPrograms()
        {
            var resultList = new List<IDictionary<string, string>>();

            // The reader is disposed when the loop ends or a column read throws, and an exception
            // propagates with no partial list returned.
            using (var reader = DBManager.GetServerHandlingToolSetup().GetDisabledPrograms())
            {
                while (reader.Read())
                {
                    var hash = new Dictionary<string, string>();
                    // Key names equal the column names, and IDs are passed through as stored,
                    // without public-ID conversion.
                    hash["ComponentID"] = reader.GetString("ComponentID");
                    hash["Name"] = reader.GetString("Name");
                    hash["Type"] = reader.GetString("Type");
                    hash["RelatedID"] = reader.GetString("RelatedID");
                    hash["InstanceName"] = reader.GetString("InstanceName");
                    hash["CurrentInstanceFlg"] = reader.GetString("CurrentInstanceFlg");
                    hash["ProcessName"] = reader.GetString("ProcessName");
                    hash["MachineName"] = reader.GetString("MachineName");
                    hash["ProgramName"] = reader.GetString("ProgramName");
                    hash["ProgramID"] = reader.GetString("ProgramID");
                    resultList.Add(hash);
                }
            }

            // The list is empty when no rows come back, and never null.
            return resultList;
        }
    }
}
