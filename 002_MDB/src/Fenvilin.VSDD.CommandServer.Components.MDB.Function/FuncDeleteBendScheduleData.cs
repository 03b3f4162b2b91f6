/*
 * Deletes bend schedule data rows and then updates the schedule they belonged to.
 * DeleteBendScheduleData resolves the real data id and reads the owning schedule's id, name and
 * SDD order. It removes the SDD-side entry when that applies and deletes the row. If a row was
 * actually removed, it either deletes the schedule that is now empty or refreshes its operating
 * conditions, then renumbers the data order and sets the last write time.
 * DeleteBendScheduleDataByComponent collects every data row assigned to a component and sends each
 * one through DeleteBendScheduleData.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
        using System;
        using System.Reflection;
        using System.Collections;
        using System.Collections.Generic;
        using Fenvilin.VSDD.CommandServer.MDB.Accessor;
        using Fenvilin.VSDD.Components;
        using Fenvilin.VSDD.Components.Persistences;
        using Fenvilin.VSDD.CommandServer.Engine;
        using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
        
        public class FuncDeleteBendScheduleData : BaseFunction {
                private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                
                private bool isDebug = false;
                public FuncDeleteBendScheduleData(FuncData funcData): base(funcData) {
                }
                
                /// <summary>
                /// Synchronized locks on this instance. Because the lock is re-entrant, the
                /// by-component method can call this repeatedly on the same object.
                /// </summary>
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                public void DeleteBendScheduleData(CommandContext commandContext, string scheduleDataId) {
                        logger.Info("START");
                        try {
                                IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();
                                IDbScheduleData dbShedData = FuncData.DBManager.GetServerHandlingScheduleData();
                                                
                                string scheduleDataRealId = ScheduleData.GetRealIdBending(scheduleDataId);
                                
                                // The last write time is taken once at the start and rendered in
                                // the current culture's default format.
                                string scheduleLastWrite = System.DateTime.Now.ToString();
                                
                                // getSchedule returns an empty dictionary when the data id has no
                                // row, which makes the ScheduleID check below throw
                                // ArgumentException.
                                Dictionary<string, object> schedule = getSchedule(dbShedData, scheduleDataRealId);
                                
                                object idSched;
                                string sched = string.Empty;
                                if (schedule.TryGetValue("ScheduleID", out idSched)) {
                                        sched = (string)idSched;
                                }
                                if (string.IsNullOrEmpty(sched)) {
                                        throw new System.ArgumentException("ScheduleID can not be acquired");
                                }
                                
                                if (ComSddScheduleController.IsExistSddServer) {
                                        string sddSchedName = (string)schedule["ScheduleName"];
                                        // getSchedule stores this value with GetInt32, so unboxing
                                        // it as int succeeds; the SDD deletion below happens only
                                        // when the order is greater than zero.
                                        int sddSchedOrder = (int)schedule["SddScheduleOrder"];
                                        if (sddSchedOrder > 0) {
                                                ComSddScheduleController sddCont = new ComSddScheduleController(FuncData);
                                                sddCont.DeleteData(sddSchedName, sddSchedOrder);
                                        }
                                }
                                
                                // Delete returns the number of rows removed; 0 skips every
                                // follow-up step without raising an error.
                                int retValue = dbShedData.Delete(scheduleDataRealId);
                                if (0 < retValue) {
                                        // When the last data row is gone, the schedule row is
                                        // deleted as well. Otherwise its operating conditions are
                                        // recalculated if VSDD data remains, or reinitialized if
                                        // none does.
                                        if (!dbShedData.IsExistScheduleDataInSchedule(sched)) {
                                                dbSchedules.DeleteInSchedule(sched);
                                        } else {
                                                // Update operation  
                                                ComBendSchedule comBend = new ComBendSchedule(FuncData);
                                                
                                                bool isExistVsddData = comBend.IsExistVsddScheduleData(sched);
                                                
                                                ComUpdateBendScheduleOperatingConditions comOperatingCond = new ComUpdateBendScheduleOperatingConditions(FuncData);
                                                
                                                if (isExistVsddData) {
                                                        comOperatingCond.UpdateBendScheduleOperatingConditions(sched);
                                                }
                                                else {
                                                        comOperatingCond.UpdateInitialize(sched);
                                                }
                                                
                                        }
                                        
                                        // Update data order
                                        ComUpdateBendScheduleDataOrder comUpdataDataOrder = new ComUpdateBendScheduleDataOrder(FuncData);
                                        // Renumbering and the last-write update run in both
                                        // branches, including after the schedule row has just been
                                        // deleted.
                                        comUpdataDataOrder.UpdateBendScheduleDataOrder(sched);
                                        
                                        // Update last write time
                                        Hashtable lastUpdate = new Hashtable();
                                        lastUpdate.Add("@ScheduleId", sched);
                                        lastUpdate.Add("@LastWriteTime", scheduleLastWrite);
                                        dbSchedules.UpdateLastWriteTime(lastUpdate);
                                }
                        }
                        finally {
                                // START and END are logged even when an exception escapes the try
                                // block.
                                logger.Info("END");
                        }
                }
                
                /// <summary>
                /// Reads only the first row for the data id and collects ScheduleID, ScheduleName,
                /// DataName and SddScheduleOrder; if there is no row, the dictionary stays empty.
                /// </summary>
                private Dictionary<string, object> getSchedule(IDbScheduleData dbScheduleData, string scheduleDataId) {
                        Dictionary<string, object> retValues = new Dictionary<string, object>();
                        using (VSDDDataReader reader = dbScheduleData.SelectSchedule(scheduleDataId)) {
                                while (reader.Read()) {
                                        retValues["ScheduleID"] = reader.GetString("ScheduleID");
                                        retValues["ScheduleName"] = reader.GetString("ScheduleName");
                                        retValues["DataName"] = reader.GetString("DataName");
                                        retValues["SddScheduleOrder"] = reader.GetInt32("SddScheduleOrder");
                                        break;
                                }
                        }                      
                        return retValues;
                }

                /// <summary>
                /// Deletes all data rows assigned to a component, identified by handle or, when the
                /// handle is empty, by path.
                /// </summary>
                public void DeleteBendScheduleDataByComponent(CommandContext commandContext, IEntityKey componentKey) {
                        string componentId = string.Empty;
                        // With an empty handle, CheckExisting resolves the component id from
                        // componentKey.Path through its out parameter.
                        if (string.IsNullOrEmpty(componentKey.Handle)) {
                                // If the handle is empty, get that from the path.
                                ComCheckExisting comExisting = new ComCheckExisting(FuncData);
                                string title = string.Empty;
                                string componentPath = string.Empty;
                                comExisting.CheckExisting(null, "Component", componentKey.Handle, componentKey.Path, out componentId, out componentPath);
                        } else {
                                componentId = componentKey.Handle;
                        }
                        
                        // A component that cannot be resolved is skipped silently.
                        if (string.IsNullOrEmpty(componentId)) {
                                return;
                        }
                        
                        List<string> ids = new List<string>();
                        IList<string> deleteScheduleDataIds = new List<string>();
                        ids.Add(componentId);
                        // With a single id, only the first string of the result is used for the
                        // search.
                        IList<string> strIds = DBHandlingUtil.makeIDListStrSeparate(ids);
                        
                        // The ids are collected and the reader is closed before any deletion runs,
                        // so no delete happens while this reader is still open.
                        using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingScheduleData().SearchPartAssigned(strIds[0])) {
                                while (reader.Read()) {
                                        string scheduleDataId = reader.GetString("ScheduleDataID");
                                        deleteScheduleDataIds.Add(scheduleDataId);
                                }
                        }
                        
                        // Each deletion updates its own schedule separately, so a schedule emptied
                        // along the way is deleted by the inner call.
                        foreach (string id in deleteScheduleDataIds) {
                                this.DeleteBendScheduleData(commandContext, id);
                        }

                }
        }
}
