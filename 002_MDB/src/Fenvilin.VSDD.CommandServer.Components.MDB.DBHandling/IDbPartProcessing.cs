using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Collections;
using Fenvilin.VSDD.Shell.PISearchConditions;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： PartProcessサーチ
    /// </summary>
    public interface IDbPartProcessing : IDbHandling
    {
        /// <summary>
        /// パート情報、工程情報取得メソッド
        /// </summary>
        VSDDDataReader fillComponentWithMachineNamesCsv(Hashtable selKey);

        /// <summary>
        ///  ComponentIDs でパートリストを削除する
        /// </summary>
        int DeleteByComponentIds(List<string> componentIds
            , bool withoutRobot
            , bool notLoadWeldProgramFromSem);

        /// <summary>
        ///  PartProcessデータをdbKey で削除する
        /// </summary>
        /// <param name="dbKey">PartID</param>
        int DeleteForPartProcessingFolder(Hashtable dbKey);

        /// <summary>
        ///  PartProcessデータをdbKey で削除する
        /// </summary>
        /// <param name="dbKey">PartID</param>
        int DeleteForPartProcessingFolderTop(Hashtable dbKey);

        /// <summary>
        /// Filters by the keys in the Hashtable and returns a reader, not loaded rows.
        /// </summary>
        VSDDDataReader Select(Hashtable selKey);

        /// <summary>
        /// Takes values as objects keyed by string, while UpdateByTableKeys takes string values.
        /// </summary>
        int Insert(Dictionary<string, object> values);

        /// <summary>
        /// Deletes by a PISearchCondition rather than a Hashtable, unlike the other delete members
        /// here.
        /// </summary>
        int Delete(PISearchCondition cond);

        /// <summary>
        /// パート工程シーケンス（更新用）取得メソッド：

        /// </summary>
        /// <param name="selKey">ComponentID のみで検索</param>
        VSDDDataReader GetPISequenceID(Hashtable selKey);

        /// <summary>
        /// パート工程シーケンス（更新用）取得メソッド：　ComponentIDとProcessIDでSequenceIDをを取得する。

        /// </summary>
        /// <param name="selKey">ComponentIDとProcessIDのみで検索</param>
        VSDDDataReader GetPISequenceIdByComponentIdAndProcessId(System.Collections.Hashtable selKey);

        /// <summary>
        /// selKey による setik_PartProcess 内のデータを削除する
        /// </summary>
        /// <param name="selKey">処理対象データのクエリを含むハッシュテーブル</param>
        int DeleteByCmpntPrcsSqnc(Hashtable selKey);

        /// <summary>
        /// The three IDs that identify a row are passed separately rather than in a Hashtable, and
        /// the new values are strings only.
        /// </summary>
        int UpdateByTableKeys(string componentID, string processID, string sequenceID,
            Dictionary<string, string> values);

        /// <summary>
        /// パート工程シーケンス（更新用）取得メソッド for V4
        /// </summary>

        /// <param name="selKey">ComponentIDで探す</param>
        VSDDDataReader GetPISequenceIDs(Hashtable selKey);

        /// <summary>
        /// 所属インスタンス名（Part用）取得メソッド
        /// </summary>
        /// <param name="componentId">component_idのみで検索</param>
        VSDDDataReader GetInstanceNameOfPart(string componentId);

        /// <summary>
        /// 工程の数取得メソッド
        /// </summary>
        /// <param name="componentId">source_component_componentPart_idのみで検索</param>
        VSDDDataReader getProcessNameCount(string componentId);

        /// <summary>
        /// 所属プロセスインスタンス名（Part用）取得メソッド for V4
        /// </summary>
        VSDDDataReader GetInstanceNameListOfPart(string stringIdList);
        
        /// <summary>
        /// 溶接プログラムがない場合の工程データの削除
        /// </summary>
        /// <param name="componentId">component_id</param>
        int DeleteWithoutWeldingProgram(string componentId);
    }
}
