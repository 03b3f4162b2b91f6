/*
 * Inserts and deletes rows in three process-information tables (ProcessInstance, PartProcessing,
 * ToolSetup) and reads identifiers and parent records back from them, all through table handlers
 * obtained from FuncData.DBManager. doInsert first has chkInsertKeys confirm that the values carry
 * the key columns the table needs, then dispatches on the lower-cased table name. doDelete
 * dispatches the same way with a search condition. The tables form a chain, Components over
 * ProcessInstance over PartProcessing over ToolSetup, and existParentRecord checks for the row one
 * level up. The Get* lookups log database errors and return whatever they had read, while the
 * exis* checks let errors propagate.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Shell.PISearchConditions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class ComUpdateInsertProcessInfo : BaseFunction
    {
		public ComUpdateInsertProcessInfo(FuncData funcData)
			: base(funcData)
		{
		}

        /// <summary>ログ</summary>
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the row count that the table handler's Insert reports. Key validation runs
        /// before the switch. A table name that chkInsertKeys rejects throws its "TableName for
        /// INSERT is Invalid" message. Components passes the key check when ComponentID is present,
        /// but it still reaches the default case here and throws "tablename ... is invalid".
        /// </summary>
        public int doInsert(Engine.CommandContext ctx, string TableName, Dictionary<string, object> values)
        {
            int resNum = 0; //登録データ件数

            if (!chkInsertKeys(TableName, values))
            {
                throw new ArgumentException("INSERT values must All keys.");
            }

            // Names match case-insensitively through ToLower, so "ToolSetup" and "TOOLSETUP"
            // select the same handler.
            switch (TableName.ToLower())
            {
                case "processinstance":
                    resNum = this.FuncData.DBManager.GetServerHandlingProcessInstance().Insert(values);
                    break;
                case "partprocessing":
                    resNum = this.FuncData.DBManager.GetServerHandlingPartProcessing().Insert(values);
                    break;
                case "toolsetup":
                    resNum = this.FuncData.DBManager.GetServerHandlingToolSetup().Insert(values);
                    break;
                default:
                    string errmsg = string.Format("tablename {0} is invalid.", TableName);
                    log.Info(errmsg);
                    throw new ArgumentException(errmsg);
            }

            return resNum;
        }

        /// <summary>
        /// Deletes the rows matching Cond from one of the three tables and returns the handler's
        /// count. Unlike doInsert, it only checks that the name is non-empty and does no key
        /// validation, so the condition alone decides which rows are removed.
        /// </summary>
        public int doDelete(Engine.CommandContext ctx, string TableName, PISearchCondition Cond)
        {
            int resNum = 0; //削除データ件数

            if (string.IsNullOrEmpty(TableName))
            {
                throw new System.ArgumentException("doDelete: TableName is Empty.");
            }

            switch (TableName.ToLower())
            {
                case "processinstance":
                    resNum = this.FuncData.DBManager.GetServerHandlingProcessInstance().Delete(Cond);
                    break;
                case "partprocessing":
                    resNum = this.FuncData.DBManager.GetServerHandlingPartProcessing().Delete(Cond);
                    break;
                case "toolsetup":
                    resNum = this.FuncData.DBManager.GetServerHandlingToolSetup().Delete(Cond);
                    break;
                default:
                    throw new System.ArgumentException(string.Format("tablename {0} is invalid.", TableName));
            }
            return resNum;
        }

        /// <summary>
        /// Returns true when the keys name every column the table requires, compared
        /// case-insensitively. Components needs ComponentID, ProcessInstance adds ProcessID,
        /// PartProcessing adds SequenceID, and ToolSetup adds NodeName. For example, keys
        /// {ComponentId, PROCESSID} pass for processinstance but fail for partprocessing. Only the
        /// presence of a key is checked, not its value, and any other table name throws.
        /// </summary>
        private bool chkInsertKeys(string tbl, Dictionary<string, object> values)
        {
            bool chkKeysFlg = false;
            bool hasComponentId = false;
            bool hasProcessId = false;
            bool hasSequenceId = false;
            bool hasNodeName = false;
            bool hasProgramId = false;

            foreach (string key in values.Keys)
            {
                if (key.ToLower().Equals("componentid"))
                {
                    hasComponentId = true;
                }
                if (key.ToLower().Equals("processid"))
                {
                    hasProcessId = true;
                }
                if (key.ToLower().Equals("sequenceid"))
                {
                    hasSequenceId = true;
                }
                if (key.ToLower().Equals("nodename"))
                {
                    hasNodeName = true;
                }
                if (key.ToLower().Equals("programid"))
                {
                    hasProgramId = true;
                }
            }
            switch (tbl.ToLower())
            {
                case "components":
                    if (hasComponentId)
                    {
                        chkKeysFlg = true;
                    }
                    break;
                case "processinstance":
                    if (hasComponentId && hasProcessId)
                    {
                        chkKeysFlg = true;
                    }
                    break;
                case "partprocessing":
                    if (hasComponentId && hasProcessId && hasSequenceId)
                    {
                        chkKeysFlg = true;
                    }
                    break;
                case "toolsetup":
                    if (hasComponentId && hasProcessId && hasSequenceId && hasNodeName)
                    {
                        chkKeysFlg = true;
                    }
                    // For ToolSetup, a ProgramID key alone is enough whatever the other keys are.
                    // For example, {programid} passes, while {componentid, processid, sequenceid}
                    // without nodename fails.
                    if (hasProgramId) //programid has priority as key
                    {
                        chkKeysFlg = true;
                    }
                    break;
                default:
                    throw new ArgumentException("TableName for INSERT is Invalid:" + tbl);
            }
            if (chkKeysFlg) 
            {
                return true;
            } 
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Looks up the ProcessID of the process instance with this component and instance name. An
        /// empty componentID or a null instanceName returns null without a query, while an empty
        /// instanceName is still queried. When several rows come back, the last one read wins. Any
        /// exception, including a first column that is not a string, is logged and yields whatever
        /// was read before it, or null if nothing was.
        /// </summary>
        internal string GetPIProcessID(Engine.CommandContext ctx, string componentID, string instanceName) 
        {
            string ProcessID = null;
            if (string.IsNullOrEmpty(componentID) || instanceName == null)
            {
                return null;
            }

            // The component ID goes into the query as given, whereas the exis* checks below first
            // convert it with Component.GetRealId.
            Hashtable prm = new Hashtable {
                { "@ComponentID", componentID },
                { "@InstanceName", instanceName },
            };

            try
            {
                using (VSDDDataReader rdr = this.FuncData.DBManager.GetServerHandlingProcessInstance().GetPIProcessID(prm))
                {
                    while (rdr.Read())
                    {
                        ProcessID = (string)rdr.GetValue(0);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }

            return ProcessID;
        }

        /// <summary>
        /// Follows the same pattern as GetPIProcessID for a PartProcessing row, keyed by component,
        /// process, assembly setup, process name and machine name. assySetupName is not validated
        /// and may go into the parameters as null. The two IDs must be non-empty, and processName
        /// and machineName must be non-null.
        /// </summary>
        internal string GetPISequenceID(Engine.CommandContext ctx, string componentID, string processID, string assySetupName, string processName, string machineName)
        {
            string SequenceID = null;
            if (string.IsNullOrEmpty(componentID)
                || string.IsNullOrEmpty(processID)
                || processName == null
                || machineName == null)
            {
                return null;
            }

            Hashtable prm = new Hashtable {
                { "@ComponentID", componentID },
                { "@ProcessID", processID },
                { "@AssySetupName", assySetupName },
                { "@ProcessName", processName },
                { "@MachineName", machineName },
            };

            try
            {
                using (VSDDDataReader rdr = this.FuncData.DBManager.GetServerHandlingPartProcessing().GetPISequenceID(prm))
                {
                    while (rdr.Read())
                    {
                        SequenceID = (string)rdr.GetValue(0);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }

            return SequenceID;
        }

        /// <summary>
        /// Case-insensitive test that the name is one of the three tables this class writes.
        /// string.Compare against a literal is non-zero for null, so a null name gives false.
        /// </summary>
        private bool isValidTableForProcessInformation (string tableName)
        {
            if (  ( string.Compare(tableName, "ProcessInstance", true)==0 )
                ||(( string.Compare(tableName, "PartProcessing", true) == 0 ))
                || (string.Compare(tableName, "ToolSetup", true) == 0))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Only ToolSetup values are type-checked, and every other table passes. A checked column
        /// may be missing or null. If it has a value, CreationTime and UpdateTime must be a boxed
        /// DateTime, and ProcessTimeInSeconds and SetupNumber a boxed long, so an int 5 for
        /// SetupNumber fails while 5L passes. Keys are found with ContainsKey, so matching follows
        /// the dictionary's comparer rather than the lower-casing that chkInsertKeys uses. The
        /// first failing column sets the message and ends the check.
        /// </summary>
        private bool isValidTypeForDoUpdateInsert(string tableName, Dictionary<string, object> Values, out string typeInvalidMessage)
        {
            typeInvalidMessage = "";

            if (string.Compare(tableName, "ToolSetup", true) == 0)
            {
                if ((Values.ContainsKey("CreationTime"))
                       && (!(Values["CreationTime"] is DateTime))
                       && (Values["CreationTime"] != null))
                {
                    typeInvalidMessage = "Datetime type is required to ToolSetup.CreationTime.";
                    return false;
                }
                if ((Values.ContainsKey("UpdateTime"))
                    && (!(Values["UpdateTime"] is DateTime))
                    && (Values["UpdateTime"] != null))
                {
                    typeInvalidMessage = "Datetime type is required to ToolSetup.UpdateTime.";
                    return false;
                }
                if ((Values.ContainsKey("ProcessTimeInSeconds"))
                    && (!(Values["ProcessTimeInSeconds"] is long))
                    && (Values["ProcessTimeInSeconds"] != null))
                {
                    typeInvalidMessage = "long type is required to ToolSetup.ProcessTimeInSeconds.";
                    return false;
                }
                if ((Values.ContainsKey("SetupNumber"))
                    && (!(Values["SetupNumber"] is long))
                    && (Values["SetupNumber"] != null))
                {
                    typeInvalidMessage = "long type is required to ToolSetup.SetupNumber.";
                    return false;
                }
            }
            else
            {
                return true;
            }
            return true;

        }

        /// <summary>
        /// Checks that the row one level up the table chain exists for these values.
        /// ProcessInstance needs its component, PartProcessing needs its process instance, and
        /// ToolSetup needs its part processing. Any other table name returns false.
        /// </summary>
        internal bool existParentRecord(string tableName, Dictionary<string, object> values)
        {
            bool ret = false;

            // テーブル毎に保持チェック
            if (string.Compare(tableName, "ProcessInstance", true) == 0)
            {
                // コンポーネントのレコードチェック
                ret = this.exisComponentsRecord(values);

            }
            else if (string.Compare(tableName, "PartProcessing", true) == 0)
            {
                // PROCESSINSTANCEのレコードチェック
                ret = this.exisProcessInstanceRecord(values);
            }
            else if (string.Compare(tableName, "ToolSetup", true) == 0)
            {
                // PARTPROCESSINGのレコードチェック
                ret = this.exisPartProcessingRecord(values);
            }
            else
            {
                ret = false;
            }


            return ret;

        }

        /// <summary>
        /// Indexes values by the exact key ComponentID. If the dictionary's comparer does not find
        /// it, the indexer throws, and a null value fails at ToString.
        /// </summary>
        private bool exisComponentsRecord(Dictionary<string, object> values)
        {
            return exisComponentsRecord(values["ComponentID"].ToString());
        }

        /// <summary>
        /// True when LoadComponent returns at least one row for the real ID of compid. A missing
        /// component handler throws a bare Exception.
        /// </summary>
        internal bool exisComponentsRecord(string compid)
        {
            bool ret = false;

            DBHandling.IDbComponent dbcomponent = this.FuncData.DBManager.GetServerHandlingComponent();
            if (dbcomponent == null) { throw new System.Exception(); }
            // 条件
            Hashtable prms = new Hashtable {
                    {"@componentId", Fenvilin.VSDD.Components.Component.GetRealId(compid)}
                };

            using (VSDDDataReader reader = dbcomponent.LoadComponent(prms))
            {
                // The loop drains the reader and only records that a row appeared; the row
                // contents are ignored.
                while (reader.Read())
                {
                    ret = true;
                }
            }
            return ret;

        }

        private bool exisProcessInstanceRecord(Dictionary<string, object> values)
        {
            return exisProcessInstanceRecord(values["ComponentID"].ToString(), values["ProcessID"].ToString());
        }

        /// <summary>
        /// Same existence test against ProcessInstance, matching the real component ID and the
        /// process ID through the handler's Select.
        /// </summary>
        internal bool exisProcessInstanceRecord(string compid, string procid)
        {
            bool ret = false;

            DBHandling.IDbProcessInstance dbLib = this.FuncData.DBManager.GetServerHandlingProcessInstance();
            if (dbLib == null) { throw new System.Exception(); }
            // 条件
            Hashtable prms = new Hashtable {
                    {"@ComponentID", Fenvilin.VSDD.Components.Component.GetRealId(compid)},
                    {"@ProcessID", procid}
                };


            using (VSDDDataReader reader = dbLib.Select(prms))
            {
                while (reader.Read())
                {
                    ret = true;
                }
            }
            return ret;

        }

        private bool exisPartProcessingRecord(Dictionary<string, object> values)
        {
            return exisPartProcessingRecord(values["ComponentID"].ToString(), values["ProcessID"].ToString(), values["SequenceID"].ToString());
        }

        /// <summary>
        /// Same existence test against PartProcessing, adding the sequence ID to the real component
        /// ID and the process ID.
        /// </summary>
        internal bool exisPartProcessingRecord(string compid, string procid, string seqid)
        {
            bool ret = false;

            DBHandling.IDbPartProcessing dbLib = this.FuncData.DBManager.GetServerHandlingPartProcessing();
            if (dbLib == null) { throw new System.Exception(); }
            // 条件
            Hashtable prms = new Hashtable {
                    {"@ComponentID", Fenvilin.VSDD.Components.Component.GetRealId(compid)},
                    {"@ProcessID", procid},
                    {"@SequenceID", seqid}

                };


            using (VSDDDataReader reader = dbLib.Select(prms))
            {
                while (reader.Read())
                {
                    ret = true;
                }
            }
            return ret;

        }

        /// <summary>
        /// Collects the SequenceID column of every PartProcessing row for the component and
        /// process. Empty arguments return null. No rows returns an empty list, and a failing query
        /// returns the list filled up to the failure, because the exception is only logged. For
        /// example, two matching rows give a list of two IDs in reader order.
        /// </summary>
        internal List<string> GetPISequenceIDs(Engine.CommandContext ctx, string componentID, string processID)
        {
            List<string> SequenceID = new List<string>();
            if (string.IsNullOrEmpty(componentID) || string.IsNullOrEmpty(processID))
            {
                return null;
            }

            Hashtable prm = new Hashtable {
                { "@ComponentID", componentID },
                { "@ProcessID", processID },
            };

            try
            {
                using (VSDDDataReader rdr = this.FuncData.DBManager.GetServerHandlingPartProcessing().GetPISequenceIDs(prm))
                {
                    while (rdr.Read())
                    {
                        var seqid = rdr.GetString("SequenceID");
                        SequenceID.Add(seqid);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }

            return SequenceID;
        }
    }
}
