/*
 * Duplicates a bend schedule under a new name. CopyBendSchedule validates its arguments and
 * converts the public id to the real id. When the SDD server exists and holds data for the
 * schedule, it has the SDD controller copy it by name. It then loads the source schedule's columns
 * and copies every ScheduleData row under a freshly created schedule id. Finally it inserts the
 * new schedule row from the loaded values. Data rows are written before the schedule row they
 * belong to. Run-state fields are reset on the copy, while planning fields such as machine, lot
 * and delivery data are carried over.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
        using System;
        using System.Reflection;
        using System.Collections;
        using System.Collections.Generic;
        using System.Globalization;
        using Fenvilin.VSDD.Commons;
        using Fenvilin.VSDD.CommandServer.MDB.Accessor;
        using Fenvilin.VSDD.Components;
        using Fenvilin.VSDD.CommandServer.Engine;
        using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
        
        
        public class FuncCopyBendSchedule : BaseFunction {
                private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

                /// <summary>
                /// An empty culture name gives the invariant culture. As a result, parsing with its
                /// UniversalSortableDateTimePattern ("yyyy'-'MM'-'dd HH':'mm':'ss'Z'") does not
                /// depend on the server's regional settings.
                /// </summary>
                private static DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;
                
                public FuncCopyBendSchedule(FuncData funcData) : base(funcData) {
                }
                
                /// <summary>
                /// Returns the new real schedule id generated by ScheduleUtil, not a public id; an
                /// empty id or name throws ArgumentException before anything is written.
                /// </summary>
                public string CopyBendSchedule(CommandContext ctx, string schedulePublicId, string scheduleName) {
                        if (string.IsNullOrEmpty(schedulePublicId)) {
                                throw new System.ArgumentException("ScheduleId is empty.");
                        }
                        if (string.IsNullOrEmpty(scheduleName)) {
                                throw new System.ArgumentException("ScheduleName is empty.");
                        }
                        IDbSchedules dbScheds = FuncData.DBManager.GetServerHandlingSchedules();
                        // The database lookups below use this real id, while LoadSchedulesFromId
                        // further down is given the public id.
                        string scheduleId = Schedule.GetRealId(schedulePublicId);
                        
                        ComBendSchedule comBend = new ComBendSchedule(FuncData);
                        
                        // The SDD copy happens only when the server exists, the schedule has SDD
                        // data and its name is non-empty; it runs before any local row is written.
                        if (ComSddScheduleController.IsExistSddServer) {
                                if (comBend.IsExistSddScheduleData(scheduleId)) {
                                        string orgSchedName = comBend.GetScheduleName(scheduleId);
                                        if (!string.IsNullOrEmpty(orgSchedName)) {
                                                ComSddScheduleController sddSchedCont = new ComSddScheduleController(FuncData);
                                                sddSchedCont.Copy(orgSchedName, scheduleName);
                                        }
                                }
                        }
                        
                        // Load data about the sourse schedule.
                        FuncLoadSchedulesFromId loadSchedules = new FuncLoadSchedulesFromId(FuncData);
                        // The indexer lookups below expect the FolderID, WorkCenterNo,
                        // WorkCenterName, MachineName, SelsavikType, Category, Comment,
                        // TopDeliveryDate and LastWriteTime keys to be present.
                        IDictionary<string, string> orgScheduleValues = loadSchedules.LoadSchedulesFromId(schedulePublicId);

                        string newScheduleRealUuId = ScheduleUtil.CreateScheduleId();
                        // Two separate reads of DateTime.Now are taken: the DateTime goes to every
                        // copied data row, and the string, rendered in the current culture's
                        // default format, goes to the schedule row.
                        DateTime creationTimeDt = System.DateTime.Now;
                        string creationTime = System.DateTime.Now.ToString();
                        
                        // Copy scheduleData table.
                        this.CopyBendScheduleData(scheduleId, newScheduleRealUuId, creationTimeDt);
                        
                        // Insert new Schesule.
                        Hashtable iparams = new Hashtable();
                        iparams.Add("@ScheduleID", newScheduleRealUuId);
                        iparams.Add("@FolderID", orgScheduleValues["FolderID"]);
                        iparams.Add("@ScheduleName", scheduleName);
                        iparams.Add("@WorkCenterNo", orgScheduleValues["WorkCenterNo"]);
                        iparams.Add("@WorkCenterName", orgScheduleValues["WorkCenterName"]);
                        iparams.Add("@MachineName", orgScheduleValues["MachineName"]);
                        iparams.Add("@SelsavikType", orgScheduleValues["SelsavikType"]);
                        iparams.Add("@Category", orgScheduleValues["Category"]);
                        iparams.Add("@Comment", orgScheduleValues["Comment"]);

                        // TopDeliveryDate is optional, and when it is empty the parameter is left
                        // out of the insert entirely rather than passed as null.
                        string topDeliveryDateStr = orgScheduleValues["TopDeliveryDate"];
                        if (!string.IsNullOrEmpty(topDeliveryDateStr)) {
                                // The stored text must match the universal sortable pattern
                                // exactly; it is parsed and written back with DateTime.ToString(),
                                // so the inserted string follows the current culture.
                                DateTime topDeliveryDate = DateTime.ParseExact(topDeliveryDateStr, dtfi.UniversalSortableDateTimePattern, dtfi);
                                iparams.Add("@TopDeliveryDate", topDeliveryDate.ToString());
                        }

                        // The schedule row gets the fixed string "99", while each copied data row
                        // gets the integer 99.
                        iparams.Add("@OperatingConditions", "99");
                        iparams.Add("@CreationTime", creationTime);

                        // LastWriteTime is required: a null value or text in any other format
                        // makes ParseExact throw. The copy keeps the source's last write time
                        // rather than the creation time.
                        DateTime lastWirteTime = DateTime.ParseExact(orgScheduleValues["LastWriteTime"], dtfi.UniversalSortableDateTimePattern, dtfi);
                        iparams.Add("@LastWriteTime", lastWirteTime.ToString());

                        dbScheds.Insert(iparams);
                        return newScheduleRealUuId;
                }

                /// <summary>
                /// Reads every ScheduleData row of the source schedule and inserts a copy of each
                /// under the new schedule id; a source with no rows inserts nothing and still
                /// returns true.
                /// </summary>
                private bool CopyBendScheduleData(string orgScheduleRealId, string newScheduleRealId, DateTime creationTime) {
                        IList<IDictionary<string, string>> newIdMapping = new List<IDictionary<string, string>>();
                        IDbScheduleData dbSchedsData = FuncData.DBManager.GetServerHandlingScheduleData();
                        using (VSDDDataReader reader = dbSchedsData.SelectByScheduleId(orgScheduleRealId)) {
                                while (reader.Read()) {
                                        // Each copied row gets its own newly generated data id, so
                                        // copies never share ids with the source rows.
                                        string newScheduleDataId = ScheduleUtil.CreateScheduleBendId();

                                        Dictionary<string, Object> iparams = new Dictionary<string, Object>();
                                        iparams.Add("@ScheduleDataID", newScheduleDataId);
                                        iparams.Add("@ScheduleID", newScheduleRealId);
                                        iparams.Add("@ComponentID", reader.GetString("ComponentID"));
                                        iparams.Add("@ProgramID", reader.GetString("ProgramID"));
                                        iparams.Add("@ScheduleOrder", reader.GetInt16("ScheduleOrder"));
                                        iparams.Add("@MachineName", reader.GetString("MachineName"));
                                        iparams.Add("@LayoutName", reader.GetString("LayoutName"));
                                        iparams.Add("@ProductionNumber", reader.GetString("ProductionNumber"));
                                        iparams.Add("@LotGroupNumber", reader.GetString("LotGroupNumber"));
                                        iparams.Add("@LotNumber", reader.GetString("LotNumber"));
                                        iparams.Add("@ProductionQuantity", reader.GetInt16("ProductionQuantity"));
                                        iparams.Add("@DeliveryDate", reader.GetValue("DeliveryDate"));
                                        iparams.Add("@ScheduledTime", reader.GetInt16("ScheduledTime"));
                                        // An empty start time is stored as DBNull, and any other
                                        // value is copied unchanged; the end time below follows
                                        // the same rule.
                                        if (string.IsNullOrEmpty(reader.GetString("ScheduledStartTime"))) {
                                                iparams.Add("@ScheduledStartTime", System.DBNull.Value);
                                        } else {
                                                iparams.Add("@ScheduledStartTime", reader.GetValue("ScheduledStartTime"));
                                        }
                                        if (string.IsNullOrEmpty(reader.GetString("ScheduledEndTime"))) {
                                                iparams.Add("@ScheduledEndTime", System.DBNull.Value);
                                        } else {
                                                iparams.Add("@ScheduledEndTime", reader.GetValue("ScheduledEndTime"));
                                        }
                                        // The copy starts fresh: OperatingConditions is 99, start
                                        // and end times are null, and both quantity counters are
                                        // zero.
                                        iparams.Add("@OperatingConditions", 99);
                                        iparams.Add("@StartTime", System.DBNull.Value);
                                        iparams.Add("@EndTime", System.DBNull.Value);
                                        iparams.Add("@NonDefectiveQuantity", 0);
                                        iparams.Add("@DefectiveQuantity", 0);
                                        // Every row copied in one call shares the same creation
                                        // DateTime, while LastWriteTime is taken from each source
                                        // row.
                                        iparams.Add("@CreationTime", creationTime);
                                        iparams.Add("@LastWriteTime", reader.GetValue("LastWriteTime"));
                                        iparams.Add("@DataName",reader.GetString("DataName"));
                                        iparams.Add("@SddScheduleOrder", reader.GetInt32("SddScheduleOrder"));
                                        dbSchedsData.InsertToAllColumns(iparams);
                                }
                        }

                        return true;
                }
        }
}
