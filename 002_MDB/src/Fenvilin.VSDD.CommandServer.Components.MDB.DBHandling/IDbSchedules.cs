/*
 * Declares operations on the Schedules table as an extension of IDbHandling. Most writes take an
 * untyped Hashtable of keys and return int. The three ForDeleteData status updates and the
 * operation-result update take a string-to-object Dictionary instead, as does SearchSchedulesAll.
 * Process status has separate update methods for start, result, finished and end, with variants
 * whose names add or exclude the start date and end time, so callers pick the method that matches
 * the columns they need. Lookups return a VSDDDataReader, except for one serial-number string and
 * two bool checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： Schedulesテーブルの操作
    /// </summary>
    public interface IDbSchedules : IDbHandling
    {
        VSDDDataReader SelectScheduleNameSerial(string sch);
        int Insert(Hashtable keys);
        VSDDDataReader SelectScheduleDataId(string scheduleDataId);
        VSDDDataReader SelectSchedulesInFolder(string folderId);
        VSDDDataReader SelectScheduleByScheduleId(string folderId);

        /// <summary>
        /// 工程開始時のプロセス状態更新
        /// </summary>
        int UpdateProcessStatusStart(Hashtable keys);
        /// <summary>
        /// The three Start variants below differ only in name; all take the same Hashtable.
        /// </summary>
        int UpdateProcessStatusStartExceptStartDate(Hashtable keys);
        int UpdateProcessStatusStartExceptStartDateAndEndTime(Hashtable keys);
        int UpdateProcessStatusStartAndStartDateAndEndTime(Hashtable keys);

        int UpdateProcessStatusResult(Hashtable keys);
        /// <summary>
        /// 工程終了時のプロセス状態更新
        /// </summary>
        int UpdateProcessStatusFinished(Hashtable keys);

        int UpdateProcessStatusFinishedAndEndTime(Hashtable keys);

        int UpdateProcessStatusEndByScheduleId(Hashtable keys);
        /// <summary>
        /// Takes a schedule data ID, not a schedule ID.
        /// </summary>
        bool IsNotStart(string scheduleDataId);

        /// <summary>
        /// Conditions arrive as a string-to-string dictionary, while SearchSchedulesAll below takes
        /// object values.
        /// </summary>
        VSDDDataReader SearchSchedulesSelsavik3i(IDictionary<string, string> conditions);
        VSDDDataReader SelectAllData();
        int DeleteInFolder(string folderId);
        int DeleteInSchedule(string scheduleId);
        VSDDDataReader SelectByScheduleId(string scheduleId);
        /// <summary>
        /// These three ForDeleteData updates take a Dictionary of objects instead of a Hashtable.
        /// </summary>
        int UpdateProcessStatusNotStartForDeleteData(Dictionary<string, object> keys);
        int UpdateProcessStatusStartedForDeleteData(Dictionary<string, object> keys);
        int UpdateProcessStatusFinishedForDeleteData(Dictionary<string, object> keys);
        int UpdateTopDeliveryDate(Hashtable keys);

        /// <summary>
        /// Schedulesテーブルから情報を取得します。
        /// </summary>
        /// <param name="keys">キー情報(フォルダID、スケジュール名、スケジュールID)</param>
        /// <returns>スケジュール情報</returns>
        VSDDDataReader SelectScheduleFromId(Hashtable keys);

        /// <summary>
        /// 指定したスケジュールの名称を変更します。
        /// </summary>
        int UpdateName(Hashtable keys);

        /// <summary>
        /// 指定したスケジュールの備考を変更します。
        /// </summary>
        int UpdateComment(Hashtable keys);

        /// <summary>
        /// 指定したスケジュールを削除します。
        /// </summary>
        int Delete(Hashtable keys);

        /// <summary>
        /// Schedulesテーブルから同一フォルダにある選択中のスケジュール名を取得します。
        /// </summary>
        /// <param name="keys">キー情報(フォルダID、スケジュール名、スケジュールID)</param>
        /// <returns>スケジュール情報</returns>
        VSDDDataReader SelectScheduleDataFromFolderIDAndName(Hashtable keys);


        VSDDDataReader SelectSddSchedule(string scheduleId);

        /// <summary>
        /// Returns a plain string for a date that is also passed as a string, not as a DateTime.
        /// </summary>
        String SelectScheduleNameMaxSerialNo(String date);


        /// <summary>
        /// Takes IDs in one string, unlike the single-ID SelectSddSchedule above.
        /// </summary>
        VSDDDataReader SelectSddScheduleIn(string scheduleIdIn);
        int UpdateOperationCondiotionIntialize(Hashtable keys);

        VSDDDataReader SelectByName(string scheduleName);

        /// <summary>
        /// This result update is keyed by a string-to-object Dictionary.
        /// </summary>
        int UpdataOperationResult(Dictionary<string, object> parameters);

        /// <summary>
        /// Schedulesテーブルデータを検索する
        /// </summary>
        /// <param name="conditions">検索条件（Google AdWordsのような「フィールド名=条件値」の形式で条件間はスペース区切りの文字列）</param>
        VSDDDataReader SearchSchedulesAll(Dictionary<string, object> conditions);

        /// <summary>
        /// 指定したフォルダに指定したスケジュール名称が存在するかチェックします。
        /// </summary>
        /// <param name="folderId">フォルダID</param>
        /// <param name="scheduleId">スケジュールID</param>
        /// <returns>TRUE:存在する</returns>
        bool IsExistSameScheduleName(string folderId, string scheduleId);
        /// <summary>
        /// 移動用フォルダIDの更新
        /// </summary>
        int UpdateFolderId(string scheduleId, string folderIdTo, string workCenterNoTo, string workCenterNameTo);

        /// <summary>
        /// 最終更新日時の更新
        /// </summary>
        int UpdateLastWriteTime(Hashtable keys);

    }
}
