/*
 * Recomputes a schedule's operating condition, start time and end time from its data rows, and
 * writes them to the schedule only when they differ from what is stored. The main method reads the
 * schedule's current state and derives one combined state for its data rows (99, 0 or 9). That
 * value picks one of three check-and-update pairs, and each check returns false only when the
 * stored state and times already match. The delivery date refresh runs afterwards in every case. A
 * separate entry point resets the condition and sets the delivery date to the largest SQL date.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    ///   ベンダー板金 方案稼働状態更新
    ///   </summary>
    internal class ComUpdateBendScheduleOperatingConditions : BaseFunction
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal ComUpdateBendScheduleOperatingConditions(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 指定スケジュールIDに紐づく、
        /// 方案データの情報から方案Noの「稼働状態」を更新する。
        ///
        /// [引数]
        /// 1.スケジュールID
        /// </summary>
        internal void UpdateBendScheduleOperatingConditions(String scheuldeId)
        {

            var updTime = DateTime.Now;
            // Both forms come from the same instant. The status updates pass the DateTime, and the
            // delivery date update passes its culture-formatted string.
            var time_M = updTime.ToString();

            IDbSchedules dbSch = FuncData.DBManager.GetServerHandlingSchedules();
            IDbScheduleData dbSchData = FuncData.DBManager.GetServerHandlingScheduleData();

            // Every query and update below uses this converted ID.
            string schId = Fenvilin.VSDD.Components.Schedule.GetRealId(scheuldeId);

            // 未着手条件
            int schTblCondition = 99;
            string schTblStartTimeStr = string.Empty;
            string schTblEndTimeStr = string.Empty;
            // If the schedule has no row, the defaults survive: condition 99 and empty times. The
            // not-started check treats that state as needing no update.
            getScheduleCondition(dbSch, schId, ref schTblCondition, ref schTblStartTimeStr, ref schTblEndTimeStr);

            // 稼働
            int schDatumTblCondition = 99;
            // The returned value picks the branch below. Any value other than 99, 0 or 9 skips all
            // three status updates and goes straight to the delivery date refresh.
            schDatumTblCondition = getScheduleDataCondition(dbSchData, schId);

            // 方案稼働状態に下記更新が必要
            if (schDatumTblCondition == 99)
            {
                string endTmToObjStr = String.Empty;
                object objEndTmToObj = null;
                // The boolean result is not used. When no end time is found, the string stays null
                // and the object stays DBNull, so the update below clears EndTime.
                getNotStartedEndTime(schId, ref endTmToObjStr, ref objEndTmToObj);

                //更新が必要か判断する
                if (isNeedUpdateToNotStart(schTblCondition, schTblStartTimeStr, schTblEndTimeStr, endTmToObjStr))
                {

                    Dictionary<string, object> hTable = new Dictionary<string, object>();
                    // For the not-started state StartTime is cleared, while EndTime takes the end
                    // time read from the data rows, if there is one.
                    hTable.Add("@StartTime", DBNull.Value);
                    hTable.Add("@EndTime", objEndTmToObj);
                    hTable.Add("@LastWriteTime", updTime);
                    hTable.Add("@ScheduleID", schId);

                    dbSch.UpdateProcessStatusNotStartForDeleteData(hTable);//更新 
                }


            }
            else if (schDatumTblCondition == 0)
            {
                // 終了している場合方案の開始日時、終了日時を更新する。
                object dataStartTimeMinToObj = null;
                object dataEndTimeMaxToObj = null;

                // 開始日付・終了日付は方案データから、取得
                //方案稼働状態更新が必要か確認
                if (isNeedUpdateFinished(schTblCondition, schTblStartTimeStr, schTblEndTimeStr, dbSchData, schId, ref dataStartTimeMinToObj, ref dataEndTimeMaxToObj))
                {
                    Dictionary<string, object> hTable = new Dictionary<string, object>();
                    hTable.Add("@StartTime", dataStartTimeMinToObj);
                    hTable.Add("@EndTime", dataEndTimeMaxToObj);
                    hTable.Add("@LastWriteTime", updTime);
                    hTable.Add("@ScheduleId", schId);
                    dbSch.UpdateProcessStatusFinishedForDeleteData(hTable);//更新
                }
            }
            else if (schDatumTblCondition == 9)
            {
                // 加工中の場合方案の開始日時、終了日時を更新する。
                object dataStartTimeMinToObj = null;
                object dataEndTimeMaxToObj = null;

                // 開始日付・終了日付は方案データから、取得
                //方案稼働状態更新が必要か確認
                if (isNeedUpdateStarted(schTblCondition, schTblStartTimeStr, schTblEndTimeStr, dbSchData, schId, ref dataStartTimeMinToObj, ref dataEndTimeMaxToObj))
                {
                    Dictionary<string, object> hTable = new Dictionary<string, object>();
                    hTable.Add("@StartTime", dataStartTimeMinToObj);
                    hTable.Add("@EndTime", dataEndTimeMaxToObj);
                    hTable.Add("@LastWriteTime", updTime);
                    hTable.Add("@ScheduleId", schId);
                    dbSch.UpdateProcessStatusStartedForDeleteData(hTable);//更新
                }
            }

            // 納入日更新
            Hashtable sendParamMainTbl = new Hashtable();
            sendParamMainTbl.Add("@ScheduleId", schId);
            sendParamMainTbl.Add("@LastWriteTime", time_M);

            // This runs after every branch, including when no status update was made.
            dbSch.UpdateTopDeliveryDate(sendParamMainTbl); // 方案稼働 DB側更新処理

        }

        /// <summary>
        /// 方案Noの稼働状態の更新が必要か判断する
        /// 更新が必要の場合、trueを戻す
        /// </summary>
        /// <param name="condition">方案Noの状態</param>
        /// <param name="startTime">方案Noの開始時間</param>
        /// <param name="endTime">方案Noの終了時間</param>
        /// <param name="dataEndTime">方案データの終了時間</param>
        /// <returns></returns>
        private bool isNeedUpdateToNotStart(int condition, string startTime, string endTime, string dataEndTime)
        {
            // Example: a schedule at 99 with no start time, and with an end time that is empty or
            // equal to the data end time, needs no update. A stored start time, any other
            // condition or a different end time returns true. A null dataEndTime against a
            // non-empty endTime compares unequal, so that also returns true.
            if (condition == 99
            && string.IsNullOrEmpty(startTime)
            && (string.IsNullOrEmpty(endTime) || string.Compare(endTime, dataEndTime) == 0)
            )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 方案Noの稼働状態の更新が必要か判断する
        /// 更新が必要の場合、trueを戻す
        /// </summary>
        /// <param name="condition">方案Noの状態</param>
        /// <param name="startTime">方案Noの開始時間</param>
        /// <param name="endTime">方案Noの終了時間</param>
        /// <param name="dbSchData">IDbScheduleData</param>
        /// <param name="scheduleId">スケジュールID</param>
        /// <param name="objDataStartTimeMin">方案データのMinimum開始時間（Object型）</param>
        /// <param name="objDataEndTimeMax">方案データのMax終了時間（Object型）</param>
        /// <returns></returns>
        private bool isNeedUpdateFinished(int condition, string startTime, string endTime, IDbScheduleData dbSchData, string scheduleId, ref object objDataStartTimeMin, ref object objDataEndTimeMax)
        {
            string dataStartTime = string.Empty;
            string dataEndTime = string.Empty;

            objDataStartTimeMin = DBNull.Value;
            objDataEndTimeMax = DBNull.Value;

            // Only the first row of the result is used. A missing ETime breaks before the end is
            // set, and otherwise the loop breaks after one pass.
            using (VSDDDataReader drSchDatum = dbSchData.SelectFinishedTime(scheduleId))
            {
                while (drSchDatum.Read())
                {
                    object objDataStartTime = drSchDatum.GetValue("STime");
                    if (!(objDataStartTime is System.DBNull))
                    {
                        // The start is kept even when the end is missing, so a row with only a
                        // start time still updates StartTime.
                        dataStartTime = ((System.DateTime)objDataStartTime).ToString();
                        objDataStartTimeMin = objDataStartTime;
                    }
                    object objDataEndTime = drSchDatum.GetValue("ETime");
                    if (objDataEndTime is System.DBNull)
                    {
                        break;
                    }
                    else
                    {
                        dataEndTime = ((System.DateTime)objDataEndTime).ToString();
                        objDataEndTimeMax = objDataEndTime;
                    }
                    break;
                }
            }

            // Times are compared as culture-formatted strings, ignoring case. A missing value on
            // either side is the empty string, so two missing values count as equal.
            if (condition == 0
            && string.Compare(dataStartTime, startTime, true) == 0
            && string.Compare(dataEndTime, endTime, true) == 0
            )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 方案Noの稼働状態の更新が必要か判断する
        /// 更新が必要の場合、trueを戻す
        /// </summary>
        /// <param name="condition">方案Noの状態</param>
        /// <param name="startTime">方案Noの開始時間</param>
        /// <param name="endTime">方案Noの終了時間</param>
        /// <param name="dbSchData">IDbScheduleData</param>
        /// <param name="scheduleId">スケジュールID</param>
        /// <param name="objDataStartTimeMin">方案データのMinimum開始時間（Object型）</param>
        /// <param name="objDataEndTimeMax">方案データのMax終了時間（Object型）</param>
        /// <returns></returns>
        private bool isNeedUpdateStarted(int condition, string startTime, string endTime, IDbScheduleData dbSchData, string scheduleId, ref object objDataStartTimeMin, ref object objDataEndTimeMax)
        {
            string dataStartTime = string.Empty;
            string dataEndTime = string.Empty;

            objDataStartTimeMin = DBNull.Value;
            objDataEndTimeMax = DBNull.Value;

            // This reads the same query as the finished check and keeps only its first row.
            using (VSDDDataReader drSchDatum = dbSchData.SelectFinishedTime(scheduleId))
            {
                while (drSchDatum.Read())
                {
                    object objDataStartTime = drSchDatum.GetValue("STime");
                    if (!(objDataStartTime is System.DBNull))
                    {
                        dataStartTime = ((System.DateTime)objDataStartTime).ToString();
                        objDataStartTimeMin = objDataStartTime;
                    }
                    object objDataEndTime = drSchDatum.GetValue("ETime");
                    if (objDataEndTime is System.DBNull)
                    {
                        break;
                    }
                    else
                    {
                        dataEndTime = ((System.DateTime)objDataEndTime).ToString();
                        objDataEndTimeMax = objDataEndTime;
                    }
                    break;
                }
            }

            // Example: a schedule still stored at 0 whose data rows now give 9 returns true, even
            // when its times already match.
            if (condition == 9
            && string.Compare(dataStartTime, startTime, true) == 0
            && string.Compare(dataEndTime, endTime, true) == 0
            )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 方案Noの稼働状態、開始日付、終了日付取得
        /// </summary>
        /// <param name="dbSch">IDbSchedules</param>
        /// <param name="scheduleId">スケジュールID</param>
        /// <param name="condition">稼働状態</param>
        /// <param name="startTime">開始日付</param>
        /// <param name="endTime">終了日付</param>
        private void getScheduleCondition(IDbSchedules dbSch, string scheduleId, ref int condition, ref string startTime, ref string endTime)
        {
            using (VSDDDataReader drSch = dbSch.SelectByScheduleId(scheduleId))
            {
                while (drSch.Read())
                {
                    // Each row overwrites the out values, so with several rows the last one read
                    // wins. With no rows, the caller's values are left as they were.
                    condition = drSch.GetInt32("OperatingConditions");

                    object objStartTime = drSch.GetValue("StartTime");
                    startTime = string.Empty;
                    if (!(objStartTime is System.DBNull))
                    {
                        startTime = ((System.DateTime)objStartTime).ToString();
                    }

                    object objEndTime = drSch.GetValue("EndTime");
                    endTime = string.Empty;
                    if (!(objEndTime is System.DBNull))
                    {
                        endTime = ((System.DateTime)objEndTime).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 方案データの稼働状態取得
        /// </summary>
        /// <param name="dbSchData">IDbScheduleData</param>
        /// <param name="scheuldeId">スケジュールID</param>
        /// <param name="condition">稼働状態</param>
        private void getScheduleDataCondition(IDbScheduleData dbSchData, string scheuldeId, ref int condition)
        {
            //前提条件
            condition = 99;

            // 未着手
            if (dbSchData.IsNotStarScheduleDataOperationByScheduleId(scheuldeId))
            {
                // The not-started query is checked first, so a schedule that matches both queries
                // reports 99.
                condition = 99;
                return;
            }

            // 終了 
            if (dbSchData.IsFinishedScheduleDataOperationByScheduleId(scheuldeId))
            {
                condition = 0;
                return;
            }

            //加工中
            condition = 9;
        }

        /// <summary>
        /// 方案データの稼働状態を取得する。
        /// </summary>
        /// <param name="dbSchData">IDbScheduleData</param>
        /// <param name="scheuldeId">スケジュールID</param>
        /// <returns>稼働状態</returns>
        private int getScheduleDataCondition(IDbScheduleData dbSchData, string scheuldeId)
        {
            var scheduleIds = new List<string>()
            {
                scheuldeId,
            };
            // The ID is wrapped in a list for this helper, and only the first element of the list
            // it returns goes to the query.
            scheduleIds = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.makeIDListStrSeparate(scheduleIds);

            using (VSDDDataReader dr = dbSchData.SelectScheduleResult(
                scheduleIds[0])
                )
            {
                while (dr.Read())
                {
                    int datumConditionMin = dr.GetInt32("OperatingConditionsMin");
                    int datumConditionMax = dr.GetInt32("OperatingConditionsMax");
                    // Only the first row decides the result. Example: min 0 and max 0 give 0,
                    // while min 0 and max 99 give 9.
                    if (datumConditionMin == datumConditionMax)
                    {
                        return datumConditionMin;
                    }
                    else
                    {
                        // Min/Maxが異なる→加工中
                        return 9;
                    }
                }
            }

            // 取得しなかった -> 未着手
            return 99;
        }

        /// <summary>
        ///  方案Noの終了時間を取得する
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        /// <param name="endTime">string型の終了時間</param>
        /// <param name="objEndTime">object型の終了時間</param>
        /// <returns>終了時間が見つかったかどうか</returns>
        private bool getNotStartedEndTime(string scheduleId, ref string endTime, ref object objEndTime)
        {
            // These start as null and DBNull, so callers get those values when the result has no
            // row or its first ETime is missing.
            endTime = null;
            objEndTime = DBNull.Value;

            using (VSDDDataReader drSchDatum = DBManager.GetServerHandlingScheduleData().SelectFinishedTime(scheduleId))
            {
                while (drSchDatum.Read())
                {
                    object objDataEndTime = drSchDatum.GetValue("ETime");
                    if (!(objDataEndTime is System.DBNull))
                    {
                        endTime = ((System.DateTime)objDataEndTime).ToString();
                        objEndTime = objDataEndTime;
                        // The method returns on the first non-null end time, and a null one ends
                        // the search at once, so only the first row is ever examined.
                        return true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 方案Noの稼働状態を初期化する
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        internal void UpdateInitialize(string scheduleId)
        {
            // The delivery date becomes the largest value SqlDateTime can hold, formatted as a
            // string in the current culture.
            Hashtable sendParams = new Hashtable();

            // 納入日
            sendParams.Add("@TopDeliveryDate", System.Data.SqlTypes.SqlDateTime.MaxValue.Value.ToString());
            // 最終更新日
            sendParams.Add("@LastWriteTime", DateTime.Now.ToString());
            // The ID is used as given here, without the GetRealId conversion that the status
            // update applies.
            sendParams.Add("@ScheduleId", scheduleId);

            IDbSchedules dbSch = this.FuncData.DBManager.GetServerHandlingSchedules();

            // スケジュールの稼働状態更新
            dbSch.UpdateOperationCondiotionIntialize(sendParams);
        }
    }
}
