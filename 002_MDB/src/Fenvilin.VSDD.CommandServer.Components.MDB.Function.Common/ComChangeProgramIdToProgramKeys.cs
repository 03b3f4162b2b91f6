/*
 * Resolves a program ID to the ProgramKeys that place it in the tool setup, by reading the first
 * matching row from the tool-setup query.
 */
using System;
using System.Text;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    public class ComChangeProgramIdToProgramKeys : BaseFunction
    {
        /// <summary>
        /// The Log Object
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ComChangeProgramIdToProgramKeys(FuncData funcData)
            : base(funcData)
        { }
        public ProgramKeys ChangeProgramIdToProgramKeys(string programId)
        {
            log.Debug("START");

            // The query uses the ID returned by Program.GetRealId, not the argument itself.
            string strProgramId = Program.GetRealId(programId);
 
            using (VSDDDataReader reader = this.FuncData.DBManager.GetServerHandlingToolSetup().SelectProgramKeysByProgramId(strProgramId))
            {
                // Only the first row is used because the method returns from inside the loop. So
                // the END log line is written only when no row matches and null is returned.
                while (reader.Read())
                {
                    string ComponentID = reader.GetString("ComponentID");
                    string InstanceName = reader.GetString("InstanceName");
                    string ProcessName = reader.GetString("ProcessName");
                    string MachineName = reader.GetString("MachineName");
                    string AssySetupName = reader.GetString("AssySetupName");
                    string ProgramName = reader.GetString("ProgramName");
                    string LayoutName = reader.GetString("LayoutName");
                    string NodeName = reader.GetString("NodeName");
                    string Line = reader.GetString("Line");

                    // AssySetupName is read fourth but passed last, and the first constructor
                    // argument is always an empty string; keep this order in step with the
                    // ProgramKeys constructor.
                    return new ProgramKeys(string.Empty, ComponentID, InstanceName, ProcessName, MachineName, ProgramName, LayoutName, NodeName, Line, AssySetupName);
                }
            }
            log.Debug("END");
            return null;
        }
    }
}
