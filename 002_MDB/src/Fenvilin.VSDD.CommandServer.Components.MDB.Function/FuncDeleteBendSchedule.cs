/*
 * Deletes a bend schedule, identified either by public id or by name. The id overload converts the
 * public id to the real id and, when the SDD server exists, has the SDD controller delete the
 * schedule by name. It then deletes the schedule row and every ScheduleData row belonging to it.
 * The name overload first resolves the name to a ScheduleID and passes it to the id overload, and
 * it returns without doing anything when no schedule has that name.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
        using System;
        using System.Reflection;
        using System.Collections;
        using Fenvilin.VSDD.CommandServer.MDB.Accessor;
        using Fenvilin.VSDD.Components;
        using Fenvilin.VSDD.CommandServer.Engine;
        using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
        
        public class FuncDeleteBendSchedule : BaseFunction {
                
#region * Constructors & Destructors
                private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


                public FuncDeleteBendSchedule(FuncData funcData) : base(funcData) {
                }
#endregion

                /// <summary>
                /// An empty id throws ArgumentException before any deletion takes place.
                /// </summary>
                public void DeleteBendSchedule(CommandContext ctx, string schedulePublicId) {
                        if (string.IsNullOrEmpty(schedulePublicId)) {
                                throw new System.ArgumentException("ScheduleId is empty.");
                        }
                        
                        // Delete Schedule
                        string scheduleId = Schedule.GetRealId(schedulePublicId);
                                              
                        // The SDD-side deletion is skipped when the schedule name comes back
                        // empty, and it runs before any local row is deleted.
                        if (ComSddScheduleController.IsExistSddServer) {
                                ComBendSchedule comBend = new ComBendSchedule(FuncData);
                                string schedName = comBend.GetScheduleName(scheduleId);
                                if (!string.IsNullOrEmpty(schedName)) {
                                        ComSddScheduleController sddSchedCont = new ComSddScheduleController(FuncData);
                                        sddSchedCont.Delete(schedName);
                                }
                        }
                        
                        IDbSchedules dbschedule = FuncData.DBManager.GetServerHandlingSchedules();
                        Hashtable iparams = new Hashtable();
                        iparams.Add("@ScheduleID", scheduleId);
                        // The schedule row is removed first, and its data rows are removed next by
                        // real schedule id.
                        dbschedule.Delete(iparams);

                        // Delete ScheduleData.
                        FuncData.DBManager.GetServerHandlingScheduleData().DeleteInSchedule(scheduleId);
                }

                /// <summary>
                /// isName chooses how schedule is read: true treats it as a schedule name, and
                /// false passes it on as a public id.
                /// </summary>
                public void DeleteBendSchedule(CommandContext ctx, string schedule, bool isName) {
                        if (isName) {
                                IDbSchedules dbsched = FuncData.DBManager.GetServerHandlingSchedules();
                                string scheduleId = string.Empty;
                                // Only the first matching row is used, so when several schedules
                                // share a name just one of them is deleted.
                                using (VSDDDataReader reader = dbsched.SelectByName(schedule)) {
                                        while (reader.Read()) {
                                                scheduleId = reader.GetString("ScheduleID");
                                                break;
                                        }
                                }
                                // An unknown name returns quietly instead of throwing, unlike an
                                // empty id in the other overload.
                                if (string.IsNullOrEmpty(scheduleId)) {
                                        return;
                                }
                                // Delete form schedule id data
                                this.DeleteBendSchedule(ctx, scheduleId);
                        } else {
                                // Delete form schedule id
                                this.DeleteBendSchedule(ctx, schedule);
                        }
                }
        }
}
