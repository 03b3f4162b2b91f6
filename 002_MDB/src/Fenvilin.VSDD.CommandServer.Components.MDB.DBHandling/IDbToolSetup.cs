/*
 * Declares the database operations for tool setup records and the programs tied to them. Callers
 * identify records by component ID, program ID, search conditions or untyped Hashtable keys.
 * Queries return a VSDDDataReader, a list or a dictionary, and writes return an int.
 */
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// Extends IDbHandling, so any implementation must also provide that interface's members.
    /// </summary>
    public interface IDbToolSetup : IDbHandling
    {
        /// <summary>
        /// Takes the component IDs as a list, while SelectProgramIdsByComponentIds and
        /// UpdateProcessingDisabled take them as a single string.
        /// </summary>
        int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem);
        VSDDDataReader SelectProgramIdsByComponentIds(string componentIds);
        int DeleteForToolSetupFolder(System.Collections.Hashtable dbKey);
        int DeleteForToolSetupFolderTop(System.Collections.Hashtable dbKey);
        /// <summary>
        /// Key names and value types in a Hashtable argument are not checked by the compiler, so
        /// caller and implementation must agree on them.
        /// </summary>
        VSDDDataReader Select(System.Collections.Hashtable selKey);
        /// <summary>
        /// Update and Delete choose rows with a PISearchCondition, while the other delete members
        /// take Hashtable keys.
        /// </summary>
        int Update(PISearchCondition cond, Dictionary<string, object> values);
        int Insert(Dictionary<string, object> values);
        int Delete(PISearchCondition cond);
        VSDDDataReader SelectToolSetupByProgramId(System.Collections.Hashtable selKey);
        IDictionary<string, string> GetLineInformationByComponentID(string componentId);
        bool IsExistSYPKDocument(string componentId);
        /// <summary>
        /// Returns rows already copied into string dictionaries rather than an open reader.
        /// </summary>
        IList<IDictionary<string, string>> SelectToolSetupByKeys(string realComponentId, IProgramKeys keys, string assySetupName);
        /// <summary>
        /// Column values come as strings here, unlike Insert, which takes object values.
        /// </summary>
        int DoUpdateToolSetupInner(string ProgramID, string ComponentID, string ProcessID, string SequenceID, string NodeName, string Line,
            Dictionary<string, string> vals);
        int DeleteByPrgmId(System.Collections.Hashtable selKey);
        string FindProgramId(string retId);

        VSDDDataReader GetTSNodeNameByComponentIdAndProcessIdAndSeqID(System.Collections.Hashtable selKey);
        
        int RenameProgram(System.Collections.Hashtable updateKey);

        int UpdateParentToolSetupLastWriteTime(System.Collections.Hashtable updateKey);

        bool IsTypeSdd(string programId);

        bool CanUpdateProgramLastWriteTime(string programId);

        int GetCountBMFandToolSetup(string componentID);

        int GetCountBMFandToolSetupWithoutMachine(string componentID, string machineName);

        VSDDDataReader GetRelatedProgram(string programId, bool disabled);

        VSDDDataReader GetDisabledPrograms();

        VSDDDataReader GetTargetProgramRecord(string componentId, string instanceName, string assySetupName, string processName, string machineName, string programName);

        /// <summary>
        /// setType is a plain int, so its accepted values are not enforced by the signature.
        /// </summary>
        int SetTargetProgramRecord(string componentId, string ProcessID, string SequenceID, string NodeName, int setType);

        int UpdateProgramDisabledFlgToEnable();

        VSDDDataReader SelectDuplicatePartNameToRegistBendSchedule(System.Collections.Hashtable selectKeys);

        int UpdateProcessingDisabled(string componentIds, string disabled);

        /// <summary>
        /// Overloaded: the same count can be requested by Hashtable keys or by a list of component
        /// IDs.
        /// </summary>
        VSDDDataReader SelectDisableProgramCount(System.Collections.Hashtable selectKeys);

        VSDDDataReader SelectDisableProgramCount(List<string> componentIDList);

        int UpdateNodeName(string programId, string newNodeName, string newProgramName);

        VSDDDataReader GetLayoutNameList();

        /// <summary>
        /// プログラムIDからプログラムキー情報の取得
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <returns>プログラムキー情報</returns>
        VSDDDataReader SelectProgramKeysByProgramId(string programId);

        int UpdateProgramNameFromComponentName(string componentID);

        List<string> SelectProgramIdsFromComponentID(string componentID);
    }
}
