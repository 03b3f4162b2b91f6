using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// This interface contains all methods related to generating handler for ComponentLock table.
    /// </summary>
    public interface IDbComponentLock : IDbHandling
    {
        /// <summary>
        ///  ExistComponetLockByOwn exists determination.
        /// </summary>
        /// <param name="components">picking_component_id in the selection. It's <path, componentID>.</param>
        /// <param name="setKey">setKeyOwner and setKeySubmitChangeFlg</param>
        /// <returns>ExceptionKeys. key includes ExceptionKeysExceptionType and key Parameters. 
        /// ExceptionKeys may differ depending on ExceptionKeysExceptionType.
        ///  In the case ComponentLock exists, returns ExceptionType.Busy. 
        ///  In the case ComponentLock doesn't exist or existing ComponentLock is locked by itself,
        ///  returns ExceptionType.Success.
        /// </returns>
        VSDDDataReader ExistComponetLockByOwn(List<Dictionary<string, string>> components, Hashtable setKey);

        /// <summary>
        /// ComponentLock is existed, is it a general application lock.
        /// </summary>
        /// <param name="selKey">selKKeySubTreeChildComponentIDList of selection perimeter</param>
        /// <returns>Exist : true, Not Exist : false</returns>
        bool ExistComponetLockByAnotherUserMulti(Hashtable selKey);

        /// <summary>
        /// Deletes ComponentLock in accordance with the designation paths.
        /// </summary>
        /// <param name="componentIds">Component IDs to delete the ComponentLock</param>
        /// <returns>deletion rows</returns>
        int DeleteByComponsntIds(List<string> componentIds);

        /// <summary>
        /// ComponentLockTableWithBelowComponentInternal(For SubmitChange)
        /// </summary>
        /// <param name="dbKey">Delete condition</param>
        /// <returns>Delte</returns>
        int deleteLockTableByComponents(Hashtable dbKey);

        /// <summary>
        /// ComponetTree the component which selects.
        /// </summary>
        /// <param name="componentId">component_Id that is set as a retrieval key</param>
        /// <returns>ComponetTree which it is selected one or more</returns>
        List<Dictionary<string, string>> selectComponetTree(string componentId);

        /// <summary>
        /// ComponetTree the component which selects.
        /// </summary>
        /// <param name="componentId">component_Id that is set as a retrieval key</param>
        /// <param name="componentLevel">ComponentLevel</param>
        /// <returns>ComponetTree which it is selected one or more</returns>
        List<Dictionary<string, object>> selectComponetTree(string componentId, ComponentLevel componentLevel);

        /// <summary>
        /// Same componentId and componentLevel parameters as selectComponetTree.
        /// DuplicationCheckList is a List reference, so the implementation can add to the caller's
        /// list, and the caller can see those additions after the call.
        /// </summary>
        List<Dictionary<string, object>> selectReferenceComponetTree(
            string componentId, ComponentLevel componentLevel, List<string> DuplicationCheckList);

        /// <summary>
        /// Retrieves ComponentLock for Feature Management.
        /// </summary>
        /// <param name="KeyCompId">Key Component ComponentId</param>
        /// <returns>ComponentLock information</returns>
        List<Dictionary<string, object>> GetComponentLockTableInfo(string KeyCompId);
        
        /// <summary>
        /// Registers in the ComponentLock.
        /// </summary>
        /// <param name="dbKey">Registered information</param>
        /// <returns>Registrations</returns>
        int insertLockTable(Hashtable dbKey);

        /// <summary>
        /// Retrieve the lock conformation between components
        /// </summary>
        /// <param name="componentId">Parent componentId</param>
        /// <returns>Retrieve at least one result lock status</returns>
        bool existComponetLock(string componentId);

        /// <summary>
        /// Lock list acquires Component. 
        /// </summary>
        /// <param name="dbKey">retrieving key</param>
        /// <returns>Lock list under Component</returns>
        List<IDictionary<string, string>> selectLockComponentsByComponents(Hashtable dbKey);

        /// <summary>
        /// Reads all component lock information from ComponentLockTable.
        /// </summary>
        /// <param name="dbKey">data mapped with hashtable to be read</param>
        /// <param name="isOldVersion">after FFFTF500 or before it</param>
        List<IDictionary<string, string>> LoadLockComponentsAll(Hashtable dbKey, bool isOldVersion);

        /// <summary>
        /// Loads the lock status of components displayed in the folder tree.
        /// </summary>
        /// <param name="dbKey">folder Id list</param>
        VSDDDataReader LoadLockStatusInFolderTree(Hashtable dbKey, bool isRoot);
        
        /// <summary>
        /// ComponetTree looks for the component_id that correspond in entered component,
        /// the ComponentLock and simultaneously; information (70, 82, 22); determines their existence.
        /// </summary>
        /// <param name="componentId">Retrieval keys</param>
        /// <returns>List<Linq> Dictionary<string, object>>
        /// component_id,name,componentClass,parentID,creationTime,UserName,
        /// LockType,LockUserName,EXCEL,VC,MCV2,MCV3,R11_Folder,DRAFT_Folder,SOLID_Folder,ASMFlag,
        /// parliament, counter,NoComponent
        /// </returns>
        List<Dictionary<string, object>> SelectComponetTreeAndLock(string componentId);

        /// <summary>
        /// In ComponentLock , retrieva of selection, and existence confirmation.
        /// Retrieves the component_id lock information of designated componentsIds list 
        /// at the same time retrieves (Id, name, and sddComponent Class; 10,11,12,13, 14) corresponding 
        /// NcCode Project's sddComponentId together.
        /// </summary>
        /// <param name="semComponentIds">Retrieval keys</param>
        List<Dictionary<string, object>> SelectSddComponetsAndLock(string semComponentIds);

        /// <summary>
        /// Update the ComponentLock by lock type.
        /// </summary>
        /// <param name="dbKey">Update Information</param>
        /// <returns>Update number</returns>
        int UpdateLockType(Hashtable dbKey);


        /// <summary>
        /// Deletes all lock information registered to ComponentLock table.
        ///
        /// Intentionally use 'ExecuteQuery' because this operation does not belong to any
        /// component close operation(e.g. SaveAndClose of RC, Save, etc.).
        /// </summary>
        int DeleteAll();

        /// <summary>
        /// Deletes the lock information whose component does not exist.
        ///
        /// Intentionally use 'ExecuteQuery' because this operation does not belong to any
        /// component close operation(e.g. SaveAndClose of RC, Save, etc.).
        /// </summary>
        int DeleteNotExistsComponent();

        /// <summary>
        /// Find the lock information of part which is target of the part integrated SDD.
        /// </summary>
        /// <param name="selKey">Search serurce keys</param>
        /// <param name="withSubComponent">if this value is true, search goes to the sub component also.</param>
        /// <returns>found data list</returns>
        bool IsLockedPartsIntegratedSDD(Hashtable selKey, bool withSubComponent );
    }
}
