/*
 * Declares operations on schedule data rows as an extension of IDbHandling. Rows are addressed by
 * a schedule data ID, schedule ID, folder ID or component ID string. Several checks come in pairs
 * that differ only in which of these IDs they take. Status updates take an untyped Hashtable,
 * whereas the all-columns insert and the result update take a string-to-object Dictionary. Every
 * check returns bool, every write returns int, and every query returns a VSDDDataReader.
 */
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： スケジュールデータの操作
    /// </summary>
    public interface IDbScheduleData : IDbHandling
    {
        /// <summary>
        /// The four status updates after Insert take the same Hashtable parameter shape.
        /// </summary>
        int Insert(Hashtable keys);
        int UpdateProcessStatusStart(Hashtable keys);
        int UpdateProcessStatusResult(Hashtable keys);
        int UpdateProcessStatusEnd(Hashtable keys);
        int UpdateProcessStatusEndWithEndTime(Hashtable keys);

        /// <summary>
        /// スケジュールデータの処理が終了されていればTrueを返す
        /// </summary>
        bool IsFinishedScheduleDataOperation(string scheduleDataId);
        bool IsChangeTargetScheduleConditionToFinish(string scheduleId);
        VSDDDataReader SelectInSchedule(string scheduleId);
        /// <summary>
        /// 検索する
        /// </summary>
        /// <param name="conditions">検索条件（Google AdWordsのような「フィールド名=条件値」の形式で条件間はスペース区切りの文字列）</param>
        VSDDDataReader Search(IDictionary<string, string> conditions, int selsavikType);
        int DeleteInFolder(string folderId);
        int DeleteInSchedule(string scheduleId);
        int Delete(string scheduleDataId);
        VSDDDataReader Select(string scheduleDataId);
        bool IsUpdateTargetEndTime(string scheduleDataId);
        bool IsExistScheduleDataInSchedule(string scheduleId);
        bool IsExistScheduleData(string scheduleId);
        /// <summary>
        /// Pairs with IsNotStarScheduleDataOperationByScheduleId, which checks by schedule ID
        /// instead.
        /// </summary>
        bool IsNotStarScheduleDataOperation(string scheduleDataId);
        VSDDDataReader SearchPartAssigned(string componentIdIn);
        int DeleteByComponentIds(string componentIdIn);
        bool IsNotStarScheduleDataOperationByScheduleId(string scheduleId);
        bool IsFinishedScheduleDataOperationByScheduleId(string scheduleId);
        VSDDDataReader SelectFinishedTime(string scheduleId);
        VSDDDataReader SelectByScheduleId(string scheduleId);
        int UpdateScheduleOrder(Hashtable keys);
        int UpdateQuantityAndDeliveryDate(Hashtable keys);
        int InsertToAllColumns(Dictionary<string, object> keys);
        VSDDDataReader SelectSchedule(string scheduleDataId);
        /// <summary>
        /// This second Search overload takes a schedule name and an order string instead of a
        /// condition dictionary and a type.
        /// </summary>
        VSDDDataReader Search(string scheduleName, string sddOrder);
        int UpdateSddScheduleOrder(Hashtable keys);
        VSDDDataReader SelectExistVsddData(string scheduleIdIn);
        /// <summary>
        /// Two overloads: one takes no arguments and the other takes a conditions string.
        /// </summary>
        VSDDDataReader LoadSddData();
        VSDDDataReader LoadSddData(string conditions);
        int UpdataSddResult(Dictionary<string, object> parameters);
        VSDDDataReader SelectScheduleResult(string scheduleIdIn);
        VSDDDataReader SelectScheduleDataOnlySddPart();
        int DeleteIn(string scheduleDataIdIn);
        int UpdateUnlinkSdd();
        /// <summary>
        /// Takes the order numbers before and after the change for one schedule data ID.
        /// </summary>
        int UpdateOrderNo(string scheduleDataId, int orderNoBef, int orderNoAft);
    }
}
