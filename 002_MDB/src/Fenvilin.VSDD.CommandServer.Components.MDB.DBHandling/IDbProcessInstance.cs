/*
 * Declares deletion, insertion and lookup operations for process-instance data as an extension of
 * IDbHandling. DeleteByComponentIds and DeleteWithoutWeldingProgram have the same signatures as in
 * IDbPartProcessing. Select, Insert and Delete use the same Hashtable, Dictionary and
 * PISearchCondition parameter shapes found there.
 */
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Collections;
using Fenvilin.VSDD.Shell.PISearchConditions;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： 工程情報処理（PartInformation 操作）
    /// </summary>
    public interface IDbProcessInstance : IDbHandling
    {
        /// <summary>
        /// ComponentIDsでlistから削除する
        /// </summary>
        int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem);

        /// <summary>
        ///  工程情報をdbKey で削除する
        /// </summary>
        int DeleteForProcessInstanceFolder(Hashtable dbKey);

        /// <summary>
        ///  工程情報をdbKey で削除する
        /// </summary>
        int DeleteForProcessInstanceFolderTop(Hashtable dbKey);

        /// <summary>
        /// Takes a List of component IDs, while the later ID-list members take a single string.
        /// </summary>
        VSDDDataReader GetToolSetupProgramIDs(List<string> listComponentID);
        VSDDDataReader GetInstanceNames(string componentID);

        VSDDDataReader Select(Hashtable selKey);

        /// <summary>
        /// Values are keyed by string in a Dictionary, unlike the Hashtable used for lookups and
        /// keyed deletes.
        /// </summary>
        int Insert(Dictionary<string, object> values);

        int Delete(PISearchCondition cond);

        /// <summary>
        /// 工程テーブル取得(更新用に使う)
        /// </summary>
        VSDDDataReader GetPIProcessID(Hashtable selKey);

        VSDDDataReader fillComponentWithProcessInstancesCsv(Hashtable selKey);

        /// <summary>
        /// Two overloads: one takes a single component ID, and the next takes a
        /// PISearchConditionRoot.
        /// </summary>
        VSDDDataReader GetProgramList(string componentID);

        VSDDDataReader GetProgramList(PISearchConditionRoot rootCond);

        /// <summary>
        /// dbKey による setik_ProcessInstance 内のデータを削除する
        /// </summary>
        /// <param name="dbKey">処理対象データのクエリを含むハッシュテーブル</param>
        int DeleteByCmpntIdPrcsId(Hashtable dbKey);

        VSDDDataReader GetProcessIdDisableOnlyPartTarget(string ids);

        /// <summary>
        /// Takes IDs as one string, as GetProcessIdDisableOnlyPartTarget above does.
        /// </summary>
        VSDDDataReader GetInstanceNameList(string ids);
        /// <summary>
        /// 接合プロセスが存在すれば True
        /// </summary>
        bool HasMergdUnfold(string id);
        
        /// <summary>
        /// 溶接プログラムがない場合の工程データの削除
        /// </summary>
        int DeleteWithoutWeldingProgram(string componentId);
    }
}
