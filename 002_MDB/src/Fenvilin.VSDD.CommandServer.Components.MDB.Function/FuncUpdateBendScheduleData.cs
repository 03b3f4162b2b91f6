/*
 * Updates the production quantity and delivery date of one bending schedule data record, given as
 * string pairs in a dictionary. The data ID is resolved to its real ID, its parent schedule ID is
 * read, and the record's existence is checked. When an SDD server exists and the record belongs to
 * an SDD schedule, the change goes to ComSddScheduleController and the local tables are not
 * written. Otherwise the schedule data row is updated, and then the parent schedule's top delivery
 * date and last write time are refreshed with the same timestamp.
 */
using log4net;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this classはスケジュールデータの数量、納品日更新機能を定義します。
    /// </summary>
    public class FuncUpdateBendScheduleData : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// construct method
        /// </summary>
        /// <param name="funcData">Function Data.</param>
        public FuncUpdateBendScheduleData(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData)
            : base(funcData)
        {
        }


        /// <summary>
        /// 指定されたスケジュールに属するスケジュールデータの数量や納品日を更新します。
        /// </summary> 
        /// <param name="ctx">Command Context.</param>        
        /// <param name="dicInfo">
        /// [Key] [Value]
        /// ScheduleDataId         ｽｹｼﾞｭｰﾙﾃﾞｰﾀID(*)
        /// ProductionQuantity     生産数( )
        /// DeliveryDate           納品日 ( )
        /// </param>
        /// <returns>
        /// [Value]
        /// 0         成功
        /// 1         対象データなし
        /// </returns>
        public int UpdateBendScheduleData(CommandContext ctx, IDictionary<string, string> dicInfo)
        {
            if (dicInfo == null)
            {
                throw new System.ArgumentNullException("dicInfo");
            }

            IDbScheduleData dbScheduleData = FuncData.DBManager.GetServerHandlingScheduleData();
            IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();

            string lastWriteTime = System.DateTime.Now.ToString();

            // 引数取得
            string scheduleDataPublicId = string.Empty;
            // Only a missing key throws; a key that is present with an empty value passes through
            // to GetRealIdBending unchanged.
            if (!dicInfo.TryGetValue("ScheduleDataId", out scheduleDataPublicId))
            {
                throw new System.ArgumentException("ScheduleDataId is empty.");
            }
            string realScheduleDataId = Fenvilin.VSDD.Components.ScheduleData.GetRealIdBending(scheduleDataPublicId);

            // 引数取得テーブル参照
            // 関連するスケジュール情報取得
            string scheduleId = string.Empty;
            // This runs before the existence check below, so scheduleId stays string.Empty when
            // the Select returns no row.
            this.getParentId(dbScheduleData, realScheduleDataId, ref scheduleId);

            string productionQuantity = string.Empty;
            // TryGetValue sets the variable to null when the key is absent, and the null checks
            // further down read that as "leave this column out".
            dicInfo.TryGetValue("ProductionQuantity", out productionQuantity);

            string deliveryDate = string.Empty;
            dicInfo.TryGetValue("DeliveryDate", out deliveryDate);
            
            // 更新対象あるか?
            if (!dbScheduleData.IsExistScheduleData(realScheduleDataId))
            {
                // Returning 1 tells the caller the target record does not exist; nothing has been
                // written at this point.
                return 1;
            }

            // スケジュール編集, 数量と納期の更新とスケジュール納期の更新
            System.Collections.Hashtable htParam;
            if (ComSddScheduleController.IsExistSddServer)
            {
                // BVSDD_SDD_SCHEDULE テーブルがあった場合 
                ComBendSchedule comBendSchedule = new ComBendSchedule(this.FuncData);
                Dictionary<string, object> dicSddScheduleInfo = new Dictionary<string, object>();
                if (comBendSchedule.IsSddScheduleData(realScheduleDataId, dicSddScheduleInfo))
                {
                    // Both entries are read only after IsSddScheduleData returns true; a missing
                    // key throws KeyNotFoundException, and a value of another type makes the cast
                    // throw InvalidCastException.
                    string scheduleName = (string)dicSddScheduleInfo["ScheduleName"];
                    int sddScheduleOrder = (int)dicSddScheduleInfo["SddScheduleOrder"];

                    // An absent quantity becomes null instead of a number; a present value that is
                    // not an integer, for example "12a", makes int.Parse throw FormatException.
                    int? iProductionQuantity = productionQuantity == null ? (int?)null : int.Parse(productionQuantity);

                    ComSddScheduleController comSddScheduleController = new ComSddScheduleController(this.FuncData);
                    comSddScheduleController.Update(scheduleName, sddScheduleOrder, deliveryDate, iProductionQuantity);
                    return 0;
                }
            }

            // スケジュールデータ納期、数量の更新
            htParam = new System.Collections.Hashtable();
            // Only the values whose keys were supplied are added, so with neither key the update
            // gets just the timestamp and the ID.
            if (productionQuantity != null) htParam.Add("@ProductionQuantity", productionQuantity);
            if (deliveryDate != null) htParam.Add("@DeliveryDate", deliveryDate);
            htParam.Add("@LastWriteTime", lastWriteTime);
            htParam.Add("@ScheduleDataID", realScheduleDataId);
            dbScheduleData.UpdateQuantityAndDeliveryDate(htParam);

            // スケジュール納期の更新
            System.Collections.Hashtable htParam2 = new System.Collections.Hashtable();
            htParam2.Add("@ScheduleId", scheduleId);
            htParam2.Add("@LastWriteTime", lastWriteTime);
            // Both calls share one parameter table, so the top delivery date update and the last
            // write time update use the same schedule ID and timestamp.
            dbSchedules.UpdateTopDeliveryDate(htParam2);
            dbSchedules.UpdateLastWriteTime(htParam2);

            return 0;
        }

        // 該当するスケジュールデータIDを含むスケジュールの
        // 親のスケジュールIDを取得する。
        private void getParentId(IDbScheduleData dbScheduleData, string scheduleIDataId, ref string parentId)
        {            
            // Only the first row is read; when the reader yields none, parentId keeps the value it
            // had on entry.
            using (VSDDDataReader reader = dbScheduleData.Select(scheduleIDataId))
            {
                if (reader.Read())
                {
                    parentId = reader.GetString("ScheduleID");
                    return;
                }
            }
        }
    }
}
