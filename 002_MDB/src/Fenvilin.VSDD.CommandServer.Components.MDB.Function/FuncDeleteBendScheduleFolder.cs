/*
 * Deletes a bend schedule folder together with everything under it. It converts the folder id to
 * the real id and deletes the folder's ScheduleData rows first, then its schedules, then the
 * folder row. The number of rows each step removed is written to the debug log. The method is
 * synchronized on the instance, and START and END are logged even when a step throws.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
        using System.Reflection;
        using Fenvilin.VSDD.CommandServer.MDB.Accessor;
        using Fenvilin.VSDD.Components;
        using Fenvilin.VSDD.CommandServer.Engine;
        using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
        using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
        
        public class FuncDeleteBendScheduleFolder : BaseFunction {
                private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                
                private bool isDebug = false;
                
                public FuncDeleteBendScheduleFolder(FuncData funcData) : base(funcData) {
                }
                
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                public void DeleteBendScheduleFolder(CommandContext commandContext, string folderId) {
                        logger.Info("START");
                        try {
                                IDbFolder folder = FuncData.DBManager.GetServerHandlingFolder();
                                IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();
                                IDbScheduleData dbScheduleData = FuncData.DBManager.GetServerHandlingScheduleData();
                                
                                // Every delete below uses the real folder id, not the id the
                                // caller passed in.
                                string realFolderId = Folder.GetRealId(folderId);
                                
                                // Delete child records
                                int retVal1 = dbScheduleData.DeleteInFolder(realFolderId);
                                logger.Debug("Number of records of the deleted scheduleData table :" + retVal1.ToString());
                                
                                // Schedules are removed only after their data rows, and the folder
                                // only after its schedules, so each step deletes from the deepest
                                // level up.
                                int retVal2 = dbSchedules.DeleteInFolder(realFolderId);
                                logger.Debug("Number of records of the deleted schedules table :" + retVal2.ToString());
                                
                                // Delete Folder
                                int retVal3 = folder.DeleteBendScheduleFolder(realFolderId);
                                // Counts are only logged: zero rows at any step is not treated as
                                // an error and does not stop the following steps.
                                logger.Debug("Number of records of the deleted folder table:" + retVal3.ToString());


                        }
                        finally {
                                logger.Info("END");
                        }
                }
        }
}
