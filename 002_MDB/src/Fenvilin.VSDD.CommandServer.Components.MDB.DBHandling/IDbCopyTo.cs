using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// This interface contains all methods related to generating handler for CopyTo service.
    /// </summary>
    public interface IDbCopyTo : IDbHandling
    {
        /// <summary>
        /// Inserts Component attribute information.
        /// </summary>
        /// <param name="insertKeys">Component attribute information</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertAttributes7(Hashtable insertKeys);

        /// <summary>
        /// Inserts the Component attribute information.
        /// </summary>
        /// <param name="insertKeys">Specified Component attribute information</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertAttributes10(Hashtable insertKeys);

        /// <summary>
        /// Selects Component pass information related to Component copied previously.
        /// </summary>
        /// <param name="selectKeys">query subject component</param>
        /// <returns>Reader that stores Component pass</returns>
        VSDDDataReader CopyTo_SelectComponentPaths1(Hashtable selectKeys);

        /// <summary>
        /// Insert Component class information related to the target Component.
        /// </summary>
        /// <param name="insertKeys">Specified Component information</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertComponent3(Hashtable insertKeys);

        /// <summary>
        /// Besides the key table, takes a bool, isComponentCreationTime, that the caller must
        /// supply on every call.
        /// </summary>
        int CopyTo_UpdateComponentCreationTime(Hashtable updateKeys, bool isComponentCreationTime);

        /// <summary>
        /// Select Component information targeted by the target Component.
        /// </summary>
        /// <param name="selectKeys">query subject component</param>
        /// <returns>Reader that stores Component information</returns>
        VSDDDataReader CopyTo_SelectComponent3(Hashtable selectKeys);

        /// <summary>
        /// Update the Component class name as name designated by the target Component.
        /// </summary>
        /// <param name="updateKeys">specified component</param>
        /// <returns>updated count</returns>
        int CopyTo_UpdateComponentName3(Hashtable updateKeys);

        /// <summary>
        /// Insert the target Component pass information. 
        /// </summary>
        /// <param name="insertKeys">specified component Path</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertComponentPaths8(Hashtable insertKeys);

        /// <summary>
        /// Insert Component pass information of target Component and its lower Component.
        /// </summary>
        /// <param name="insertKeys">specified component Path</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertComponentPaths2xN(Hashtable insertKeys);

        /// <summary>
        /// Selects ComponentID of Component existing under the target Component.
        /// </summary>
        /// <param name="selectKeys">query subject component</param>
        /// <returns>Reader that stores ComponentID of Component</returns>
        VSDDDataReader CopyTo_SelectComponentID4(Hashtable selectKeys);

        /// <summary>
        /// Inserts Component pass information in the copy destination. 
        /// </summary>
        /// <param name="insertKeys">Specified Component Path</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertComponentPaths5xN(Hashtable insertKeys);

        /// <summary>
        /// Inserts Component pass information in folder at the copy destination.
        /// </summary>
        /// <param name="insertKeys">Specified Component Path</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertComponentPaths8xN(Hashtable insertKeys);

        /// <summary>
        /// Insert the Component pass information. 
        /// </summary>
        /// <param name="insertKeys">Specified Component Path</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertComponentPaths13(Hashtable insertKeys);

        /// <summary>
        /// Delete ComponentPath when copying between same folder.
        /// </summary>
        /// <param name="dbKey">path of component deleted</param>
        /// <returns>Record count</returns>
        int CopyTo_DeleteComponentPaths14(Hashtable dbKey);

        /// <summary>
        /// Select the Document information included in the target Component from the Document table.
        /// </summary>
        /// <param name="selectKeys">Specified Component</param>
        /// <returns>Reader that stores Document information</returns>
        VSDDDataReader CopyTo_SelectDocuments4(Hashtable selectKeys);

        /// <summary>
        /// Insert the Document information related to the target Component.
        /// </summary>
        /// <param name="insertKeys">Specified Component Path</param>
        /// <returns>Records count</returns>
        int CopyTo_InsertDocuments6(Hashtable insertKeys);

        /// <summary>
        /// Select the Document information included in the target Component from the Document table.
        /// </summary>
        /// <param name="selectKeys">Specified Component</param>
        /// <returns>Reader that stores Document information</returns>
        VSDDDataReader CopyTo_SelectDocuments61(Hashtable selectKeys);
        /// <summary>
        /// Same Hashtable-in, reader-out shape as CopyTo_SelectDocuments4 and
        /// CopyTo_SelectDocuments61.
        /// </summary>
        VSDDDataReader CopyTo_SelectDocuments7(Hashtable selectKeys);
        /// <summary>
        /// Returns an int count, like the other CopyTo_Insert members.
        /// </summary>
        int CopyTo_InsertDocuments9(Hashtable insertKeys);
        /// <summary>
        /// Same shape as CopyTo_SelectDocuments61: key table in, reader out.
        /// </summary>
        VSDDDataReader CopyTo_SelectDocuments91(Hashtable selectKeys);
        /// <summary>
        /// Folder-path insert taking a key table and returning a count, like the ComponentPaths xN
        /// inserts above.
        /// </summary>
        int CopyTo_InsertFolderPaths2xN(Hashtable dbKey);
        /// <summary>
        /// Same shape as CopyTo_InsertFolderPaths2xN.
        /// </summary>
        int CopyTo_InsertFolderPaths5xN(Hashtable dbKey);
        /// <summary>
        /// Delete counterpart among the folder-path members; returns a count.
        /// </summary>
        int CopyTo_DeleteFolderPaths10(Hashtable dbKey);
        /// <summary>
        /// Returns a reader rather than a count.
        /// </summary>
        VSDDDataReader CopyTo_SelectFolderPaths1(Hashtable dbKey);
        /// <summary>
        /// Takes a key table and returns a count.
        /// </summary>
        int CopyTo_InsertFolders3(Hashtable dbKey);
        /// <summary>
        /// Takes a key table and returns a reader.
        /// </summary>
        VSDDDataReader CopyTo_SelectFolders15(Hashtable dbKey);
        /// <summary>
        /// CopyTo_InsertFolderPaths11 and 12 have identical signatures, so only the name selects
        /// the statement.
        /// </summary>
        int CopyTo_InsertFolderPaths11(Hashtable dbKey);
        /// <summary>
        /// Same signature as CopyTo_InsertFolderPaths11.
        /// </summary>
        int CopyTo_InsertFolderPaths12(Hashtable dbKey);
        /// <summary>
        /// Returns a reader like the CopyTo_Select members, despite the "create" prefix.
        /// </summary>
        VSDDDataReader createQueryForPartProgramDocument(Hashtable selectKeys);
        /// <summary>
        /// Same Hashtable-in, reader-out shape as createQueryForPartProgramDocument.
        /// </summary>
        VSDDDataReader createQueryForPartProgram(Hashtable selectKeys);
        /// <summary>
        /// Same Hashtable parameter as CopyTo_InsertComponent3; the two are chosen by name only.
        /// </summary>
        int CopyTo_InsertComponent3_SubPartsSameSuffix(Hashtable insertKeys);
    }
}
