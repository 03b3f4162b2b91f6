/*
 * Declares the database operations for process information as an extension of IDbHandling. Most
 * members return a VSDDDataReader over query rows. A few return plain values instead: a single ID
 * string, a list of ID strings, an int from the two SQL-editing methods, or nothing at all. Many
 * lookups come in pairs where the second overload adds a trailing DisableProcessingStatus,
 * imported through a static using of ComDisableProcessing, so callers choose per call whether to
 * pass that status. Searches usually combine a PISearchConditionRoot with ID lists passed as one
 * string rather than as collections.
 */
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.SearchCondition;
using System.Collections.Generic;
using System.Collections;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components.ProcessInformation;
using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： 工程情報処理（PartInformation 操作）
    /// </summary>
    public interface IDbPIOperator : IDbHandling
    {
        #region メソッド
        /// <summary>
        /// Criteria arrive in an untyped Hashtable, so the key names the implementation reads are
        /// not checked at compile time.
        /// </summary>
        VSDDDataReader PISearch_ProgramID(System.Collections.Hashtable selKey);

        /// <summary>
        /// Same Hashtable lookup as the overload above, with a DisableProcessingStatus appended.
        /// </summary>
        VSDDDataReader PISearch_ProgramID(System.Collections.Hashtable selKey,
            DisableProcessingStatus disableProcessingStatus);

        //工程情報用のDB検索（フォルダ用）
        VSDDDataReader PISearch(PISearchConditionRoot rootCond, bool blFlg, string componentIds, bool condIsComponentIDOnly, string componentId,
            BlankSearchAngleType angleType);

        //工程情報用のDB検索（フォルダ用）
        VSDDDataReader PISearch(PISearchConditionRoot rootCond, bool blFlg, string componentIds, bool condIsComponentIDOnly, string componentId,
            BlankSearchAngleType angleType,
            DisableProcessingStatus disableProcessingStatus);

        //工程情報用検索
        VSDDDataReader PIComponentSearchNoAttr(Hashtable selKey);

        /// <summary>
        /// Takes one folder ID and a blanking flag and returns reader rows rather than a list, so
        /// callers iterate the rows themselves.
        /// </summary>
        VSDDDataReader GetComponentIDs(string folderId, bool isBlanking);

        /// <summary>
        /// One of the few members here that returns a single string instead of a reader.
        /// </summary>
        string GetComponentIDByProgramID(string proramID);

        /// <summary>
        /// Unlike most searches here, this one has no overload without DisableProcessingStatus, so
        /// every caller must supply one.
        /// </summary>
        VSDDDataReader PICount(PISearchConditionRoot rootCond, Category category,
            string folderIds, bool HasComponentTypeCond, string typeVal, BlankSearchAngleType angleType,
            DisableProcessingStatus disableProcessingStatus);

        //切断ワーク検索
        VSDDDataReader GetPIList(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, BendingFlg bendingFlg);

        //切断ワーク検索
        VSDDDataReader GetPIList(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, BendingFlg bendingFlg
            , DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// Takes only a string of component IDs, with no search-condition root.
        /// </summary>
        VSDDDataReader GetPIListByComponentID(string compIDs);

        VSDDDataReader GetPIListByComponentID(string compIDs,
            DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// Looks up rows by the pair of a component ID and a program ID.
        /// </summary>
        VSDDDataReader GetPIListByProgramID(string componentID, string programID);

        VSDDDataReader GetPIListByProgramID(string componentID, string programID,
            DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// WorldInfoのツリー用工程情報取得用_V5対応
        /// </summary>
        VSDDDataReader GetPIList_CompAndProcInstance(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg,
            DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// WorldInfoのツリー用ComponentID取得用_V5対応
        /// </summary>
        VSDDDataReader GetPIListByComponentID_CompAndProcInstance(string compIDs);

        //溶接情報取得
        VSDDDataReader GetWeldingDataList(
            PISearchConditionRoot rootCond
           , string FolderIds
           , bool withMultiToolSetups
           );

        /// <summary>
        /// Takes a PICPFlg selector and the CondIsComponentIDOnly flag alongside the ID list
        /// string, and has no DisableProcessingStatus overload.
        /// </summary>
        VSDDDataReader PICPSearch(PISearchConditionRoot rootCond, PICPFlg selectFlg,
                                       string strIdList, bool CondIsComponentIDOnly);

        /// <summary>
        /// Paired with the overload below, which adds DisableProcessingStatus; both take a
        /// BlankSearchAngleType.
        /// </summary>
        VSDDDataReader GetBlankProgram(PISearchConditionRoot rootCond, string strIdList, BlankSearchAngleType angleType);

        VSDDDataReader GetBlankProgram(PISearchConditionRoot rootCond, string strIdList, BlankSearchAngleType angleType,
            DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// ComponentIDとPIで指定された鈑金（桁数が0）一意の情報を取得する
        /// </summary>
        string GetProgramIDByKeys(string componentID, string instanceName, string processName, string machineName,
            string programName, string layoutName);

        /// <summary>
        /// ComponentIDとPIで指定された曲げ（桁数が1以上）一意の情報を取得する
        /// </summary>
        List<string> GetProgramIDsByKeys(string componentID, string instanceName, string processName,
            string machineName);

        /// <summary>
        /// Updateコマンド編集
        /// </summary>
        int editUpdateSQL(ref System.Text.StringBuilder sb, string tbl, PISearchCondition cond, Dictionary<string, object> values);

        /// <summary>
        /// Insertコマンド編集
        /// </summary>
        int editInsertSQL(ref System.Text.StringBuilder sb, string tbl, Dictionary<string, object> values);

        /// <summary>
        /// WorldInfoのツリー用工程情報取得用_V5対応
        /// </summary>
        VSDDDataReader GetPIList_CompAndProcInstanceSelsavikV5(PISearchConditionRoot rootCond, string strIdList,
            bool CurrentOnlyFlg,
            DisableProcessingStatus disableProcessingStatus);

        //切断ワーク検索
        VSDDDataReader GetPIListSelsavikV5(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly);

        /// <summary>
        /// 工程情報用のDB検索（フォルダ用）
        /// </summary>
        VSDDDataReader PISearchSelsavikV5(PISearchConditionRoot rootCond, bool blFlg,
            string folderId, bool condIsComponentIDOnly, string componentId, bool HasComponentTypeCond, string typeVal);

        //切断ワーク検索
        VSDDDataReader GetPIListSelsavikV5(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly,
            DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// 工程情報用のDB検索（フォルダ用）
        /// </summary>
        VSDDDataReader PISearchSelsavikV5(PISearchConditionRoot rootCond, bool blFlg,
            string folderId, bool condIsComponentIDOnly, string componentId, bool HasComponentTypeCond, string typeVal,
            DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// First of three GetBendingDataList overloads; only this one starts with a folder ID and
        /// takes the bIncNoPrg flag.
        /// </summary>
        VSDDDataReader GetBendingDataList(string folderId, PISearchConditionRoot rootCond, bool bIncNoPrg, bool bCurrentOnly,
            BendingFlg bendingFlg);

        /// <summary>
        /// Takes a folder ID string and a condition root, with no flags.
        /// </summary>
        VSDDDataReader GetPIAllList(string folderIdIn, PISearchConditionRoot rootCond);
        VSDDDataReader GetProgramsByComponentID(string componentID);
        /// <summary>
        /// The only overload with isLargeData, which comes after DisableProcessingStatus rather
        /// than before it.
        /// </summary>
        VSDDDataReader GetBendingDataList( PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, BendingFlg bendingFlg
            , DisableProcessingStatus disableProcessingStatus,bool isLargeData);
        /// <summary>
        /// Has exactly the same parameter list as InsertIdToTmpTable below.
        /// </summary>
        VSDDDataReader GetBendingDataList(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg,
       DisableProcessingStatus disableProcessingStatus);
        /// <summary>
        /// Same parameters as the GetBendingDataList overload above, but returns void, so the
        /// caller receives no rows or count from it.
        /// </summary>
        void InsertIdToTmpTable(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// This member and the next take one string ID list and nothing else.
        /// </summary>
        VSDDDataReader PIListComponentSearchNoAttr(string stringIdList);
        VSDDDataReader PIListForExportEstimateInfo(string stringIdList);
        #endregion

    }
}
