/*
 * Sets the status of one program record in the tool setup table. The component id is first found
 * from an element path. Matching records are then counted by component, instance, assembly setup,
 * process, machine and program name. Exactly one match has its status updated. No match inserts a
 * new program record whose node name comes from a "JOBnn" program name. Any other count, including
 * -1 after a read failure, returns false.
 */
using System;
using System.Collections.Generic;
using System.Text;

using log4net;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// FuncSetProgramStatus
    /// </summary>
    class FuncSetProgramStatus : BaseFunction
    {
        private static readonly ILog log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">FuncData</param>
        public FuncSetProgramStatus(FuncData funcData)
            : base(funcData)
        {
        }


        /// <summary>
        /// プログラムステータス設定
        /// </summary>
        /// <param name="ctx">CommandContext</param>
        /// <param name="fullPath">フルパス</param>
        /// <param name="instanceName">インスタンス名</param>
        /// <param name="assySetupName">アッシー型板情報</param>
        /// <param name="processName">プロセス名</param>
        /// <param name="machineName">機器名</param>
        /// <param name="programName">プログラム名</param>
        /// <param name="setType">ステータス情報</param>
        /// <param name="elementPath">パス情報</param>
        /// <returns>処理結果情報</returns>
        public bool SetProgramStatus(CommandContext ctx, string fullPath, string instanceName, string assySetupName, string processName, string machineName, string programName, int setType, string elementPath)
        {
            // Forwards to the elementPath overload with the same identifying values and status.
            return SetProgramStatus(ctx, elementPath, instanceName, assySetupName, processName, machineName, programName, setType);
        }

        /// <summary>
        /// プログラムステータス設定
        /// </summary>
        /// <param name="ctx">CommandContext</param>
        /// <param name="elementPath">パス情報</param>
        /// <param name="instanceName">インスタンス名</param>
        /// <param name="assySetupName">アッシー型板情報</param>
        /// <param name="processName">プロセス名</param>
        /// <param name="machineName">機器名</param>
        /// <param name="programName">プログラム名</param>
        /// <param name="setType">ステータス情報</param>
        /// <returns>処理結果情報</returns>
        public bool SetProgramStatus(CommandContext ctx, string elementPath, string instanceName, string assySetupName, string processName, string machineName, string programName, int setType)
        {
            int recordCount = 0;
            string toolSetupComponentID = String.Empty;
            string toolSetupProcessID = String.Empty;
            string toolSetupSequenceID = String.Empty;
            string toolSetupNodeName = String.Empty;

            string componentId = this.getComponentId(elementPath);

            // An unknown element path returns false before any tool setup query runs.
            if (null == componentId)
            {
                return false;
            }

            // Fills the count and the key columns of the matched record. With exactly one match
            // those keys identify the row to update.
            targetRecord(componentId, instanceName, assySetupName, processName, machineName, programName,
                               out recordCount, out toolSetupComponentID, out toolSetupProcessID,
                               out toolSetupSequenceID, out toolSetupNodeName);

            // Only a single match is updated. Two or more matches, or -1 from a read error, fall
            // through to false.
            if (1 == recordCount)
            {
                if (updateRecord(componentId, setType,
                                                toolSetupComponentID, toolSetupProcessID, toolSetupSequenceID, toolSetupNodeName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (0 == recordCount)
            {
                // The insert succeeds only when InsertProgram reports exactly one affected row. An
                // ArgumentException from node-name parsing is not caught here and reaches the
                // caller.
                if (InsertToolSetup(componentId, instanceName, assySetupName, processName, machineName, programName, setType) == 1)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// The component handler is fetched by the name "Component" and cast with as. The result of
        /// FindComponentId, which may be null, goes back unchanged.
        /// </summary>
        private string getComponentId(string elementPath)
        {
            IDbComponent dbCom = DBManager.GetServerHandling("Component") as IDbComponent;

            return dbCom.FindComponentId(elementPath);
        }

        /// <summary>
        /// Counts the matching rows and keeps the key columns of the last row read. An exception
        /// while reading rows sets the count to -1. An exception from GetTargetProgramRecord itself
        /// is raised outside the try and propagates.
        /// </summary>
        private void targetRecord(string componentId, string instanceName, string assySetupName, string processName, string machineName, string programName, out int recordCount, out string toolSetupComponentID, out string toolSetupProcessID, out string toolSetupSequenceID, out string toolSetupNodeName)
        {
            IDbToolSetup dbToolSetup = this.DBManager.GetServerHandlingToolSetup();

            recordCount = 0;
            toolSetupComponentID = String.Empty;
            toolSetupProcessID = String.Empty;
            toolSetupSequenceID = String.Empty;
            toolSetupNodeName = String.Empty;

            using (VSDDDataReader reader = dbToolSetup.GetTargetProgramRecord(
                                                                    componentId,
                                                                    instanceName,
                                                                    assySetupName,
                                                                    processName,
                                                                    machineName,
                                                                    programName)
                   )
            {
                try
                {
                    while (reader.Read())
                    {
                        toolSetupComponentID = reader.GetString("ComponentID");
                        toolSetupProcessID = reader.GetString("ProcessID");
                        toolSetupSequenceID = reader.GetString("SequenceID");
                        toolSetupNodeName = reader.GetString("NodeName");

                        recordCount++;
                    }
                }
                catch (Exception)
                {

                    recordCount = -1;//ERROR
                }
            }
        }

        private bool updateRecord(string componentId, int setType, string toolSetupComponentID, string toolSetupProcessID, string toolSetupSequenceID, string toolSetupNodeName)
        {
            IDbToolSetup dbToolSetup = this.DBManager.GetServerHandlingToolSetup();

            try
            {

                // Only the New, Modify and Deleted status values are written. Any other setType
                // returns false without touching the database.
                if (setType.Equals((int)ProgramStatus.New) || setType.Equals((int)ProgramStatus.Modify) || setType.Equals((int)ProgramStatus.Deleted))
                {
                    // Success means exactly one row was changed. Any exception from the update is
                    // turned into false.
                    if (dbToolSetup.SetTargetProgramRecord(toolSetupComponentID,
                                                toolSetupProcessID,
                                                toolSetupSequenceID,
                                                toolSetupNodeName,
                                                setType) == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private int InsertToolSetup(string componentId,
            string instanceName,
            string assySetupName,
            string processName,
            string machineName,
            string programName,
            int programStatus)
        {
            // A null assembly setup name is stored as an empty string.
            if (assySetupName == null)
            {
                assySetupName = String.Empty;
            }

            string useIntent = String.Empty;
            string designator = String.Empty;
            string except_numbers = "0";
            string nodeName = GetNodeNameFromProgramName(programName);

            Dictionary<String, String> Attribs = new Dictionary<String, String>();
            Attribs.Add("NodeName", nodeName);
            // The new record carries the node name derived from the program name and the status as
            // a decimal string.
            Attribs.Add("ProgramStatus", String.Format("{0}", programStatus));

            FuncdoUpdateToolSetupAdditionals func = new FuncdoUpdateToolSetupAdditionals(this.FuncData);
            return func.InsertProgram(componentId, instanceName, assySetupName, processName, machineName, programName, useIntent, designator, except_numbers, Attribs);
        }

        /// <summary>
        /// Strips a leading "JOB" (only within the first three characters, case-sensitive) and
        /// returns the rest as a two-digit number. "JOB5" gives "05" and "JOB123" gives "123".
        /// "PRG01" throws ArgumentException. A name shorter than three characters makes Replace
        /// throw ArgumentOutOfRangeException instead.
        /// </summary>
        private string GetNodeNameFromProgramName(string programName)
        {
            var sb = new StringBuilder(programName);
            int jobNo;
            if (!int.TryParse(sb.Replace("JOB", "", 0, 3).ToString(), out jobNo))
            {
                throw new ArgumentException("ProgramName is not 'JOBNN'. ");
            }
            return string.Format("{0:D2}", jobNo);
        }
    }
}
