/*
 * Renumbers a schedule's data rows so that their ScheduleOrder and SddScheduleOrder each form an
 * unbroken sequence starting at 1. It reads every row for the converted schedule ID once and fills
 * two tables that map order to row ID. It then sorts each table's keys and walks them with a
 * counter. Only rows whose stored order differs from the counter are written back, through the
 * same schedule data handler.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System;
using System.Collections;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// ベンダー板金方案順序更新
    /// </summary>
    internal class ComUpdateBendScheduleDataOrder : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal ComUpdateBendScheduleDataOrder(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 方案順序を更新
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        internal void UpdateBendScheduleDataOrder(String scheduleId)
        {
            // Taken once, so every row updated in this call shares one LastWriteTime; the string
            // form follows the current culture.
            String updTime = DateTime.Now.ToString();
            // 方案オーダー更新テーブル
            Hashtable orderTableForSchedule = new Hashtable();
            Hashtable orderTableForSdd = new Hashtable();

            string realId = Fenvilin.VSDD.Components.Schedule.GetRealId(scheduleId);
            var dbSchData = FuncData.DBManager.GetServerHandlingScheduleData();
            
            // 方案オーダー取得、チェック
            using (Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader drBaseData = dbSchData.SelectByScheduleId(realId))
            {
                while (drBaseData.Read())
                {
                    string schDataId = drBaseData.GetString("ScheduleDataID");
                    int schOrder = drBaseData.GetInt32("ScheduleOrder");
                    // The table is keyed by order, so two rows with the same ScheduleOrder make
                    // Hashtable.Add throw, and the call stops before anything is written.
                    orderTableForSchedule.Add(schOrder, schDataId);
                    int sddOrder = drBaseData.GetInt32("SddScheduleOrder");
                    // Rows with an SddScheduleOrder of zero or below stay out of the SDD
                    // renumbering. They keep their value and take up no position.
                    if (0 < sddOrder)
                    {
                        orderTableForSdd.Add(sddOrder, schDataId);
                    }
                }
            }

            // 先頭から順番に「1」で始まる方案データの方案Noにならない場合は更新。
            int schOrderInc = 1;
            ArrayList keys = new ArrayList(orderTableForSchedule.Keys);
            // Hashtable keys come out unordered, so this sort is what makes the counter follow the
            // existing relative order. Example: orders 2, 5, 9 become 1, 2, 3, and orders 1, 2, 4
            // update only the row holding 4, which becomes 3.
            keys.Sort();
            foreach (int key in keys)
            {
                string schId = (string)orderTableForSchedule[key];
                // 方案オーダーが順番通りか
                if (schOrderInc != key)
                {
                    // 方案順序の更新
                    Hashtable sendParams = new Hashtable();
                    sendParams.Add("@ScheduleOrder", schOrderInc.ToString());
                    sendParams.Add("@LastWriteTime", updTime);
                    sendParams.Add("@ScheduleDataID", schId);
                    dbSchData.UpdateScheduleOrder(sendParams);
                }
                schOrderInc++;
            }

            // 先頭から順番に「1」で始まるSdd方案順序にならない場合は更新。
            int sddOrderInc = 1;
            ArrayList keysSdd = new ArrayList(orderTableForSdd.Keys);
            keysSdd.Sort();
            // The same renumbering is done for the SDD order, independently of the first pass, so
            // a row's two positions can differ.
            foreach (int key in keysSdd)
            {
                string schId = (string)orderTableForSdd[key];
                // 方案オーダーが順番通りか
                if (sddOrderInc != key)
                {
                    // 方案順序の更新
                    Hashtable sendParams = new Hashtable();
                    sendParams.Add("@SddScheduleOrder", sddOrderInc.ToString());
                    sendParams.Add("@LastWriteTime", updTime);
                    sendParams.Add("@ScheduleDataID", schId);
                    dbSchData.UpdateSddScheduleOrder(sendParams);
                }
                sddOrderInc++;
            }
        }
    }
}
