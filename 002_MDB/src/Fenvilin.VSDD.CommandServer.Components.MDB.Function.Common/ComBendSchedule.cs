/*
 * Copies operation results from the SDD side into VSDD's bending ScheduleData and Schedules
 * tables, and offers lookups that treat a positive SddScheduleOrder as the mark of SDD-managed
 * schedule data. CopyOperationResultsSddToVsdd runs the sync in a fixed order. It writes each
 * merged row's results into ScheduleData and gathers the affected schedule IDs. It then deletes
 * the schedule data that SelectScheduleDataOnlySddPart returns and unlinks SDD. Last, it rolls the
 * remaining ScheduleData results up into one Schedules row per schedule. The roll-up has to come
 * last because it reads ScheduleData after the deletions and the unlink.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
    /// <summary>
    /// 曲げスケジュールの共通クラス
    /// </summary>
    internal class ComBendSchedule : BaseFunction {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>12.3.デバックスイッチフラグ</summary>
        private bool isDebug;
        /// <summary>運転条件：仕掛中</summary>
        public const String OperationConditionReserved = "9";
        /// <summary>運転条件：終了</summary>
        public const String OperationConditionFinished = "0";
        /// <summary>運転条件：未仕掛</summary>
        public const String OperationConditionNonReserved = "99";

        /// <summary>日付時間Format(国際的フォーマット)</summary>
        private static DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

        /// <summary>
        /// ComBendSchedule(ファンクションデータ)コンストラクタです。
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        public ComBendSchedule(FuncData funcData)
            : base(funcData) {
        }

        /// <summary>
        /// sddスケジュールデータの取得
        /// </summary>
        /// <param name="scheduleDataId"></param>
        /// <returns></returns>
        internal Dictionary<String, Object> getSddScheduleData(String scheduleDataId) {
            //NCから取得した ScheduleDataの、ScheduleIDをキーに、
            //SddScheduleData Table から 情報を取得
            Dictionary<String, Object> sddScheduleData = new Dictionary<string, object>();
            // Only the first row is read and the break stops the loop after it. If the query
            // returns no row, the dictionary comes back empty, not null.
            using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingScheduleData().SelectSchedule(scheduleDataId)) {
                while (reader.Read()) {
                    sddScheduleData["ScheduleID"] = reader.GetString("ScheduleID");
                    sddScheduleData["ScheduleName"] = reader.GetString("ScheduleName");
                    sddScheduleData["DataName"] = reader.GetString("DataName");
                    // SddScheduleOrder is stored as a boxed Int32 and the other fields as strings.
                    // Callers that cast it back with (int) rely on this.
                    sddScheduleData["SddScheduleOrder"] = reader.GetInt32("SddScheduleOrder");
                    break;
                }
            }
            return sddScheduleData;
        }

        /// <summary>
        /// NCから取得した ScheduleDataの
        /// ScheduleIDをキーにSddScheduleDataのデータ有無、SddScheduleOrderの値で
        /// リモートアクセスしてv-SPDDか、v-SPDDから起動のいずれかを判定。
        /// </summary>
        /// <param name="scheduleDataId"></param>
        /// <param name="sddScheduleData"></param>
        /// <returns></returns>
        internal Boolean IsSddScheduleData(String scheduleDataId, Dictionary<String, Object> sddScheduleData) {
            // The dictionary is supplied by the caller and filled in place with the same four
            // fields as getSddScheduleData, so the caller also receives the row data. Keys already
            // present are overwritten.
            Object value;

            using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingScheduleData().SelectSchedule(scheduleDataId)) {
                while (reader.Read()) {
                    sddScheduleData["ScheduleID"] = reader.GetString("ScheduleID");
                    sddScheduleData["ScheduleName"] = reader.GetString("ScheduleName");
                    sddScheduleData["DataName"] = reader.GetString("DataName");
                    sddScheduleData["SddScheduleOrder"] = reader.GetInt32("SddScheduleOrder");
                    break;
                }
            }

            // When no row is read, any SddScheduleOrder the caller had already put in the
            // dictionary decides the result. Example: an order of 3 gives true, while 0, a
            // negative value or no key at all gives false.
            if (sddScheduleData.TryGetValue("SddScheduleOrder", out value)) {
                if (0 < (int)value) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// IsExistSddScheduleDataメソッド(SDDスケジュール存在チェック)
        /// SDDスケジュール機能にスケジュールデータが存在するかを確認します。
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        /// <returns>
        /// SDDスケジュール存在有無（true:ある、false:ない）
        /// </returns>
        internal Boolean IsExistSddScheduleData(string scheduleId) {
            // The search runs with null as its first argument and the schedule ID as its second,
            // and returns string-valued rows.
            FuncSearchScheduleData searchScheduleData = new FuncSearchScheduleData(FuncData);
            IList<IDictionary<String, String>> resultList = searchScheduleData.SearchScheduleData(null, scheduleId);

            foreach (IDictionary<String, String> result in resultList) {
                Int32 sddScheduleOrder = 0;
                // Each row must contain the SddScheduleOrder key. Values that are not integers are
                // skipped instead of throwing. Example: rows "0", "x", "2" return true at the
                // third row.
                if (Int32.TryParse(result["SddScheduleOrder"], out sddScheduleOrder)) {
                    if (0 < sddScheduleOrder) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// IsExistVsddScheduleDataメソッド(VSDDスケジュール存在チェック)
        /// ScheduleDataにReferenceFromVSDDFlagで検索し、データが存在するかを確認します。
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        /// <returns>
        /// VSDDスケジュール存在有無（true:ある、false:ない）
        /// </returns>
        internal Boolean IsExistVsddScheduleData(string scheduleId) {
            // The helper that splits ID lists into IN-clause strings is used here for a single ID,
            // and only its first string is passed to the query.
            List<String> listReqId = DBHandlingUtil.makeIDListStrSeparate(new List<String> { scheduleId });

            using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingScheduleData().SelectExistVsddData(listReqId[0])) {
                // Any one row is enough to return true. Returning inside the using block still
                // disposes the reader.
                while (reader.Read()) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// スケジュール名取得
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public String GetScheduleName(String scheduleId) {
            IDbSchedules dbSchedule = FuncData.DBManager.GetServerHandlingSchedules();
            String scheduleName = String.Empty;

            Dictionary<String, List<int>> keyValuePairs = new Dictionary<string, List<int>>();

            // If several rows come back, the last row's name wins. With no rows, String.Empty is
            // returned.
            using (VSDDDataReader reader = dbSchedule.SelectSddSchedule(scheduleId)) {
                while (reader.Read()) {
                    scheduleName = reader.GetString("ScheduleName");
                }
            }

            return scheduleName;
        }

        /// <summary>
        /// sddのスケジュールデータを検索し、sddに設定されているデータからscheduleIdを抜き出しVSddの運転結果を更新する
        /// </summary>
        public void CopyOperationResultsSddToVsdd() {
            log.Info("SATRT");

            // When the static IsExistSddServer flag is false, the method logs and returns before
            // any read or write.
            if (!ComSddScheduleController.IsExistSddServer) {
                log.InfoFormat("ComSddScheduleController.IsExistSddServer is {0}", ComSddScheduleController.IsExistSddServer);
                return;
            }

            //SDD企画情報が登録されたスケジュールデータを摘出
            FuncSearchScheduleData funcSearchScheduleData = new FuncSearchScheduleData(FuncData);
            IList<IDictionary<String, String>> scheduleDataList = funcSearchScheduleData.SearchScheduleDataRegistedSddPart();

            // A null or empty search result ends the run here, so the delete, unlink and roll-up
            // steps below are skipped as well.
            if (scheduleDataList == null || scheduleDataList.Count == 0) {
                log.Info("Data to be merged does not exist.");
                return;
            }

            //スケジュール単位。一つの単位のみ接続可能なスケジュールは、平面以外は1スケジュール
            Dictionary<String, Sdd.Common.ScheduleSrch> keyValuePairScheduleSrch = new Dictionary<string, Sdd.Common.ScheduleSrch>();
            // Collects each distinct real schedule ID seen in the scan. The final roll-up uses
            // these IDs.
            List<String> listReqId = new List<string>();
            //更新処理、SDDと一致する運転結果が見つかれば更新
            IDbScheduleData dbScheduleData = DBManager.GetServerHandlingScheduleData();
            IDbSchedules dbSchedules = DBManager.GetServerHandlingSchedules();

            //スケジュールデータのスキャニング
            foreach (IDictionary<string, string> kvps in scheduleDataList) {
                //SDDの企画情報の運転結果のScheduleを基にScheduleDataの情報を編集
                if (kvps.ContainsKey("SddMergedFlg") && String.Compare(kvps["SddMergedFlg"], "1") == 0) {
                    // Only rows whose SddMergedFlg is exactly "1" have their results written back.
                    // Every row, merged or not, still adds its schedule ID for the roll-up.
                    Dictionary<String, Object> keyValuePairs = new Dictionary<String, Object>();
                    keyValuePairs.Add("@OperatingConditions", kvps["OperatingConditions"]);

                    // An empty start or end time is written as DBNull, which clears the column
                    // instead of setting it to the current time.
                    if (String.IsNullOrEmpty(kvps["StartTime"])) {
                        keyValuePairs.Add("@StartTime", DBNull.Value);
                    } else {
                        keyValuePairs.Add("@StartTime", changeDateTimeFormatUniversalToLocalDateTime(kvps["StartTime"]));
                    }

                    if (String.IsNullOrEmpty(kvps["EndTime"])) {
                        keyValuePairs.Add("@EndTime", DBNull.Value);
                    } else {
                        keyValuePairs.Add("@EndTime", changeDateTimeFormatUniversalToLocalDateTime(kvps["EndTime"]));
                    }

                    keyValuePairs.Add("@NonDefectiveQuantity", kvps["NonDefectiveQuantity"]);
                    keyValuePairs.Add("@DefectiveQuantity", kvps["DefectiveQuantity"]);
                    keyValuePairs.Add("@ProductionQuantity", kvps["ProductionQuantity"]);
                    // DeliveryDate has no empty check. The converter turns an empty value into
                    // DateTime.Now.
                    keyValuePairs.Add("@DeliveryDate", changeDateTimeFormatUniversalToLocalDateTime(kvps["DeliveryDate"]));
                    // The ScheduleDataID from the search is passed through GetRealIdBending before
                    // it is used as the update key.
                    keyValuePairs.Add("@ScheduleDataID", ScheduleData.GetRealIdBending(kvps["ScheduleDataID"]));
                    dbScheduleData.UpdataSddResult(keyValuePairs);
                }
                //一連番unitIdの単位になるように認識する(ユーザー要望)
                String scheduleId = Schedule.GetRealId(kvps["ScheduleID"]);
                // Contains keeps the list distinct, using a linear search for each scanned row.
                if (!listReqId.Contains(scheduleId)) {
                    listReqId.Add(scheduleId);
                }
            }
            //完了したSDDスケジュールデータのみを削除
            this.deleteScheduleDataOnlySddPart();
            //VSDDで切られたスケジュールをSDDスケジュールの念のため解除します。
            dbScheduleData.UpdateUnlinkSdd();
            //最後にSchedule更新処理、sddスケジュール企画に入っているものを対象に
            if (0 < listReqId.Count) {
                // Splits the schedule IDs into IN-clause strings, and one result query runs per
                // string.
                List<String> listReqIdSeparated = DBHandlingUtil.makeIDListStrSeparate(listReqId);
                Dictionary<String, Dictionary<String, Object>> keyValuePairResult = new Dictionary<String, Dictionary<String, Object>>();

                foreach (String reqId in listReqIdSeparated) {
                    using (VSDDDataReader reader = dbScheduleData.SelectScheduleResult(reqId)) {
                        while (reader.Read()) {
                            Dictionary<String, Object> keyValuePairs = new Dictionary<String, Object>();

                            // When every ScheduleData row of a schedule has the same condition,
                            // that value is copied. Mixed values are stored as 9, the same value
                            // as OperationConditionReserved. Example: min 0 and max 0 give 0; min
                            // 0 and max 99 give 9.
                            Int32 opMin = reader.GetInt32("OperatingConditionsMin");
                            Int32 opMax = reader.GetInt32("OperatingConditionsMax");

                            if (opMin == opMax) {
                                keyValuePairs.Add("@OperatingConditions", opMin);
                            } else {
                                keyValuePairs.Add("@OperatingConditions", 9);
                            }

                            // The raw reader values are passed on, so DBNull dates from the query
                            // reach the Schedules update unchanged.
                            keyValuePairs.Add("@TopDeliveryDate", reader.GetValue("DeliveryDate"));
                            keyValuePairs.Add("@StartTime", reader.GetValue("StartTime"));
                            keyValuePairs.Add("@EndTime", reader.GetValue("EndTime"));
                            //Scheduleの運転結果テーブルに書き込む
                            keyValuePairs.Add("@ScheduleID", reader.GetString("ScheduleID"));
                            // Runs one Schedules update for each row the result query returns.
                            dbSchedules.UpdataOperationResult(keyValuePairs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DateTime変換メソッド(ユニバーサル日時文字列→日時変換)
        /// 
        /// </summary>
        /// <param name="value">日付文字列</param>
        /// <returns>DateTime型</returns>
        private static DateTime changeDateTimeFormatUniversalToLocalDateTime(String value) {
            if (!String.IsNullOrEmpty(value)) {
                // Parses with the invariant culture's universal sortable pattern, which ends in a
                // literal Z. A string in any other layout makes ParseExact throw FormatException.
                return DateTime.ParseExact(value, dtfi.UniversalSortableDateTimePattern, dtfi);
            } else {
                // Null or empty input gives the current local time rather than an error.
                return DateTime.Now;
            }
        }

        /// <summary>
        /// ScheduleDataの曲げプログラム登録されたスケジュールデータを削除する
        /// 
        /// 途中で削除を行う可能性のある企画データは削除しない
        /// </summary>
        private void deleteScheduleDataOnlySddPart() {
            IDbScheduleData dbScheduleData = DBManager.GetServerHandlingScheduleData();
            IDbSchedules dbSchedule = DBManager.GetServerHandlingSchedules();

            //削除対象ScheduleIDリスト
            List<string> listScheduleId = new List<string>();
            //削除対象listReqId
            List<string> listReqId = new List<string>();

            // Collects every matching ScheduleDataID for deletion, plus each distinct parent
            // ScheduleID for the cleanup pass afterwards.
            using (VSDDDataReader reader = dbScheduleData.SelectScheduleDataOnlySddPart()) {
                while (reader.Read()) {
                    string scheduleDataID = reader.GetString("ScheduleDataID");
                    listReqId.Add(scheduleDataID);
                    string scheduleID = reader.GetString("ScheduleID");
                    if (!listScheduleId.Contains(scheduleID)) {
                        listScheduleId.Add(scheduleID);
                    }
                }
            }
            // With nothing to delete, the method returns early and no schedule is removed or
            // reordered.
            if (listReqId.Count == 0) {
                return;
            }
            //IN句で指定できるSQLの上限数を超えないようにIN句を分割する。
            int deletedReqId = 0;

            // The IDs are deleted in IN-clause chunks, and the row counts returned by DeleteIn are
            // summed into deletedReqId.
            foreach (string accessReqId in DBHandlingUtil.makeIDListStrSeparate(listReqId)) {
                deletedReqId = deletedReqId + dbScheduleData.DeleteIn(accessReqId);
            }

            ComUpdateBendScheduleDataOrder scheduleDataOrder = new ComUpdateBendScheduleDataOrder(FuncData);

            //スケジュールにデータが残っていなければスケジュールを削除、残っていれば順番を詰める
            foreach (string scheduleId in listScheduleId) {
                // This check runs after the deletes. A schedule left with no data is deleted, and
                // a schedule that still has data has its remaining rows renumbered.
                if (!dbScheduleData.IsExistScheduleDataInSchedule(scheduleId)) {
                    dbSchedule.DeleteInSchedule(scheduleId);
                } else {
                    //残りのデータを詰める
                    scheduleDataOrder.UpdateBendScheduleDataOrder(scheduleId);
                }
            }
        }
    }
}
