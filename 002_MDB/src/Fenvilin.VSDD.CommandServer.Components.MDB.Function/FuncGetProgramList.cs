/*
 * Returns a program list as CSV lines, either for one component or for a PI search condition tree.
 * Both overloads stream rows from the process-instance handler into a CsvToolSetupFoundEntity.
 * They then render it with toCSVfs, passing the inherited LargeData field by reference.
 */
using System.Collections.Generic;
using System.Data;
using System.Reflection;

using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell.PISearchConditions;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class FuncGetProgramList : BaseFunction
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetProgramList(FuncData funcData)
            : base(funcData)
        {
            ;
        }

        public List<string> GetProgramList(CommandContext ctx, string componentID)
        {
            CsvToolSetupFoundEntity toolSetupFound = new CsvToolSetupFoundEntity();

            IDbProcessInstance instance = this.DBManager.GetServerHandlingProcessInstance();

            // The handler is queried with the real ID rather than the ID passed in.
            string realComponentID = Component.GetRealId(componentID);

            using (VSDDDataReader reader = instance.GetProgramList(realComponentID))
            {
                while (reader.Read())
                {
                    // Each row is handed directly to SetToolSetupWithTubeInfo, which reads its own
                    // columns from the reader.
                    toolSetupFound.SetToolSetupWithTubeInfo(reader);
                }
            }

            // LargeData is passed by ref, so toCSVfs can assign the inherited field as part of
            // building the result.
            return toolSetupFound.toCSVfs(ref LargeData);
        }

        public List<string> GetProgramList(CommandContext ctx, Fenvilin.VSDD.Shell.PISearchConditions.PISearchConditionRoot rootCond)
        {
            CsvToolSetupFoundEntity toolSetupFound = new CsvToolSetupFoundEntity();

            IDbProcessInstance instance = this.DBManager.GetServerHandlingProcessInstance();

            using (VSDDDataReader reader = instance.GetProgramList(rootCond))
            {
                while (reader.Read())
                {
                    string programID = reader.GetString("ProgramID");
                    // For condition-based searches, the full path and additional ID are empty for
                    // every row. Only ProgramID comes from the row, and the default sort type is
                    // used.
                    string additionalID = string.Empty;
                    string fullPath = string.Empty;

                    toolSetupFound.SetToolSetupEntity(fullPath, programID, additionalID, reader, CsvToolSetupFoundEntity.SortType.Default);
                }
            }

            return toolSetupFound.toCSVfs(ref LargeData);
        }
    }
}
