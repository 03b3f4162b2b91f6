/*
 * Asks the server-side folder handler from DBManager to create a bend schedule folder for one work
 * center (machine), passing the folder number and name unchanged. It returns the folder ID the
 * handler gives back and adds no checks of its own. The class keeps no state beyond the FuncData
 * handed to its base.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// スケジュールを保存するクラスです。
    /// </summary>
    public class FuncSaveSchedule : BaseFunction
    {
        #region Constructors

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能処理のデータストア</param>
        public FuncSaveSchedule(FuncData funcData) : base(funcData) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// ワークセンター(機械)の曲げスケジュールフォルダを取得します。無い場合は作成します。
        /// </summary>
        /// <param name="workCenterNo">機械フォルダ番号</param>
        /// <param name="workCenterName">機械フォルダ名</param>
        /// <returns>フォルダID</returns>
        public string createWorkCenterFolder(string workCenterNo, string workCenterName)
        {
            return DBManager.GetServerHandlingFolder().CreateBendScheduleFolder(workCenterNo, workCenterName);
        }

        #endregion
    }
}
