/*
 * Moves a schedule into a work-center folder identified by number and name. It validates the three
 * strings and converts the schedule id with Schedule.GetRealId. It then gets the target folder's
 * id from FuncSaveSchedule.createWorkCenterFolder. If that folder already holds a same-name
 * schedule, the move is refused. Otherwise the schedule's folder id is updated together with the
 * work-center number and name.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System;
    using System.Reflection;

    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;

    using log4net;

    /// <summary>
    ///     ベンディングスケジュールを移動するファンクションクラスです。
    /// </summary>
    public class FuncMoveBendingSchedule : BaseFunction
    {
        /// <summary>スケジュール日時の日時情報</summary>
        private static System.Globalization.DateTimeFormatInfo dtfi = new System.Globalization.CultureInfo(string.Empty, true).DateTimeFormat;

        /// <summary>
        ///     クラス名取得用のオブジェクトです。
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     <see cref="FuncMoveBendingSchedule" />クラスの初期化を実行します。
        /// </summary>
        /// <param name="funcData">The function data.</param>
        public FuncMoveBendingSchedule(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        ///     スケジュールを指定した機械フォルダに移動します。
        /// </summary>
        /// <param name="ctx">内部コマンドコンテキスト</param>
        /// <param name="scheduleId">スケジュールID</param>
        /// <param name="workCenterNoTo">機械フォルダ番号</param>
        /// <param name="workCenterNameTo">機械フォルダ名</param>
        /// <returns>
        ///     移動成功:   true
        ///     移動先に同名のスケジュールが存在する場合: false
        /// </returns>
        public bool MoveBendingSchedule(CommandContext ctx, string scheduleId, string workCenterNoTo, string workCenterNameTo)
        {
            // Null and empty values are both rejected with ArgumentException before any database
            // access.
            if (string.IsNullOrEmpty(scheduleId))
            {
                throw new ArgumentException("scheduleId is empty.");
            }

            if (string.IsNullOrEmpty(workCenterNoTo))
            {
                throw new ArgumentException("workCenterNoTo is empty.");
            }

            if (string.IsNullOrEmpty(workCenterNameTo))
            {
                throw new ArgumentException("workCenterNameTo is empty.");
            }

            // Every later database call uses this converted id, not the one passed in.
            string scheduleIdReal = Schedule.GetRealId(scheduleId);

            IDbSchedules dbManagerSchedule = this.FuncData.DBManager.GetServerHandlingSchedules();
            FuncSaveSchedule funcSchedule = new FuncSaveSchedule(FuncData);
            // The folder id is obtained before the name check, so this step runs even when the
            // method then returns false.
            string folderId = funcSchedule.createWorkCenterFolder(workCenterNoTo, workCenterNameTo);
            // A same-name schedule in the target folder yields false and nothing is updated.
            // Callers should read false as a name conflict, not as an exception case.
            if (dbManagerSchedule.IsExistSameScheduleName(folderId, scheduleIdReal))
            {
                return false;
            }

            // The work-center number and name are stored together with the new folder id in a
            // single update call.
            dbManagerSchedule.UpdateFolderId(scheduleIdReal, folderId, workCenterNoTo, workCenterNameTo);
            return true;
        }
    }
}
