using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// This interface contains all methods related to generating handler for Estimate table.
    /// </summary>
    public interface IDbComponentEstimate : IDbHandling
    {
        /// <summary>
        /// Hashtable keys are plain objects that the compiler does not check. The key names a
        /// caller sets must match the ones the implementation reads.
        /// </summary>
        VSDDDataReader SelectByProgramId(Hashtable selKey);
        /// <summary>
        /// Retrieves SEM Component ID that corresponding to the NC program ID.
        /// </summary>
        /// <param name="selKey"> NC program ID</param>
        /// <returns>SEM Component ID</returns>
        string GetSemComponentIdByProgramId(Hashtable selKey);

        /// <summary>
        /// Retrieves SDD corresponding to the NC program ID Component ID.
        /// </summary>
        /// <param name="selKey"> NC program ID</param>
        /// <returns>SDD Component ID</returns>
        string GetSddComponentIdByProgramId(Hashtable selKey);

        /// <summary>
        /// Acquire Part name of CAM that corresponds in ProgramID.
        /// </summary>       
        /// <param name="selKey">program ID</param>                
        /// <returns>Part name of CAM</returns>
        IDictionary GetSddComponentInfoByProgramId(Hashtable selKey);

        /// <summary>
        /// Takes a plain string ID, while the program-ID lookups in this interface take a
        /// Hashtable.
        /// </summary>
        VSDDDataReader SelectByComponentId(string componentId);

        /// <summary>
        /// Retrieve target program ID by Component ID and file type.
        /// </summary>      
        /// <param name="componentId">ComponentID</param>
        /// <param name="suffix">file type</param>
        /// <returns>list of program ID</returns>
        List<string> GetProgramIDByCompIdAndFileType(string componentId, string suffix);

        /// <summary>
        /// Component list obtains corresponding Estimate. 
        /// </summary>
        VSDDDataReader SelectByComponentIDList(List<string> componentIDList);

        /// <summary>
        /// Obtains Component list of corresponding cost evaluation NC program ID List. 
        /// </summary>
        VSDDDataReader SelectByProgramIdList(List<string> programIDList);
    }
}
