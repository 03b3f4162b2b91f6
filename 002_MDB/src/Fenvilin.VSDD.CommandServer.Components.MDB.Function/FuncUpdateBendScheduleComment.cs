/*
 * Sets the comment of one schedule record. The public schedule ID is checked and converted to its
 * real ID, then passed with the new comment and a current timestamp to the schedules table
 * handler's UpdateComment.
 */
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this classはスケジュールコメント更新機能を定義します。
    /// </summary>
    public class FuncUpdateBendScheduleComment : BaseFunction
    {
        private static readonly ILog log
            = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncUpdateBendScheduleComment(FuncData funcData)
            : base(funcData)
        {
        }

        public void UpdateBendScheduleComment(CommandContext ctx, string schedulePublicId, string comment)
        {            
            // A null or empty ID is rejected with ArgumentException before any database handler is
            // fetched; the comment itself is not checked and is passed on as it is, null included.
            if (string.IsNullOrEmpty(schedulePublicId))
            {
                throw new System.ArgumentException("ScheduleId is empty.");
            }

            string realScheduleId = Fenvilin.VSDD.Components.Schedule.GetRealId(schedulePublicId);                      

            IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();
            // The timestamp is the local time turned into text with the current culture's default
            // format, not a DateTime value.
            string lastWriteTime = System.DateTime.Now.ToString();            
            System.Collections.Hashtable htParam;

            htParam = new System.Collections.Hashtable();                       
            htParam.Add("@Comment", comment);
            htParam.Add("@LastWriteTime", lastWriteTime);
            htParam.Add("@ScheduleID", realScheduleId);
            dbSchedules.UpdateComment(htParam);            
        }
    }
}
