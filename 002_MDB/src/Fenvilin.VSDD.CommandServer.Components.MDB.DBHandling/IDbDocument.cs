using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// Several members here (DeleteComponentInternal, Insert, UpdateParentDocumenttLastWriteTime
    /// and the LoadComponents* family) match IDbComponent signatures exactly. One class
    /// implementing both interfaces would share those methods unless it implements them explicitly.
    /// </summary>
    public interface IDbDocument : IDbHandling
    {
        /// <summary>
        /// fillComponentWithDocuments and fillComponentWithDocumentsCsv take the same key table and
        /// both return a reader.
        /// </summary>
        VSDDDataReader fillComponentWithDocuments(Hashtable selKey);
        /// <summary>
        /// Same parameter as fillComponentWithDocuments.
        /// </summary>
        VSDDDataReader fillComponentWithDocumentsCsv(Hashtable selKey);
        /// <summary>
        /// ドキュメント検索
        /// </summary>
        string FindDocumentId(string documentPath);

        /// <summary>
        /// ドキュメント検索
        /// </summary>
        string FindDocumentId(string ownerId, string fileName, string fileTypeNo);
        
        /// <summary>
        /// ドキュメントfullpath検索
        /// </summary>
        string FindDocumentPath(string ownerId, string fileTypeNo);
        /// <summary>
        /// Reports the outcome as a bool. deleteDocumentId and deleteFileName are ref, so the
        /// caller must initialise both variables before the call, and the implementation may
        /// overwrite them.
        /// </summary>
        bool FindDocumentIdByExtension(string ownerId, string extension, string fileTypeNo,ref string deleteDocumentId,ref string deleteFileName);
        /// <summary>
        /// One-string overload of FindDocumentPath. The other takes ownerId and fileTypeNo, so
        /// overloads are resolved only by argument count.
        /// </summary>
        string FindDocumentPath(string documentId);

        /// <summary>
        /// Delete the document which has specified path.
        /// </summary>
        /// <param name="keys">Delete target path</param>
        /// <returns>Processed rows</returns>
        int DeleteComponentInternal(Hashtable keys);
        /// <summary>
        /// Keyed by a plain owner ID string; returns a count.
        /// </summary>
        int DeleteByOwnerId(string ownerId);
        /// <summary>
        /// Update parent document's last write time.
        /// </summary>
        int UpdateParentDocumenttLastWriteTime(Hashtable updateKey);

        /// <summary>
        /// Insert into document table.
        /// </summary>
        /// <param name="insertKey">Document</param>
        /// <returns>Insert number</returns>
        int Insert(Hashtable insertKey);

        /// <summary>
        /// Select DocIcon flag in the document list.
        /// </summary>
        VSDDDataReader DelDocIconFlg(Hashtable selKey);

        /// <summary>
        /// Counterpart of IDbComponent.SelectComponentIDList with the same Hashtable-in, reader-out
        /// shape.
        /// </summary>
        VSDDDataReader SelectDocumentIDList(Hashtable selKey);

        /// <summary>
        /// DocumentsFolderTopWithBelowDocument delete (for Document)
        /// </summary>
        /// <param name="keys">delete condition</param>
        /// <returns>delete</returns>
        int DeleteForDocumentFolder(Hashtable keys);

        /// <summary>
        /// Returns the document which has designated document_id from the document table.
        /// </summary>
        /// <param name="componentIds">Document</param>
        /// <returns>Document information that became target</returns>
        VSDDDataReader LoadComponentsPlain(string componentIds);

        /// <summary>
        /// Returns the document which has designated document_id from the Document table.
        /// </summary>
        /// <param name="strIdList">Document</param>
        /// <returns>Document information that became target</returns>
        VSDDDataReader LoadComponentsPlainById(string strIdList);

        /// <summary>
        /// Returns the document which has designated document_id from the Document table.
        /// </summary>
        /// <param name="strIdList">Document</param>
        /// <returns>Document information that became target</returns>
        VSDDDataReader LoadComponents(string strIdList);

        /// <summary>
        /// Returns the document which has designated document_id from the Document table.
        /// </summary>
        /// <param name="strIdList">Document</param>
        /// <returns>Document information that became target</returns>
        VSDDDataReader LoadComponentsById(string strIdList);

        /// <summary>
        ///  Returns the document which has designated ComponentID from the Document table.
        /// </summary>
        /// <param name="selKey">Specified ComponentID</param>
        /// <returns>Reader that stores the Document</returns>
        VSDDDataReader GetAttachedFileEntityKeyList(Hashtable selKey);

        /// <summary>
        /// Method name announcement
        /// </summary>
        /// <param name="selectKey">selection conditions</param>
        /// <returns>Set in data reader</returns>
        VSDDDataReader LoadDocumentsByComponentID(Hashtable selectKey);

        /// <summary>
        /// Card that correspond in retrieval path and searching name are selected as one result. 
        /// </summary>
        /// <param name="selectKey">Hash table that insert Folder path and card name</param>
        /// <returns>Subject card Information</returns>
        VSDDDataReader LoadDocument(Hashtable selectKey);

        /// <summary>
        /// Renames the Document from the target path.
        /// </summary>
        /// <param name="selKey">Path</param> 
        /// <returns>Renamed number</returns>
        int RenameDocument(Hashtable selKey);
        
        /// <summary>
        ///  Returns the Component which has designated document_id from the Document table, 
        ///  and Component which has designated document_id from the Component table.
        /// </summary>
        /// <param name="selKey">Specified document_id</param>
        /// <returns>Reader that stores the document information</returns>
        VSDDDataReader UploadDocumentSelect(Hashtable selKey);

        /// <summary>
        /// Update the Component from the target path.
        /// </summary>
        /// <param name="updateKey">Informationtokeywordstobeapplied</param>
        /// <returns>Update number</returns>
        int UploadDocumentUpdate(Hashtable updateKey);

        /// <summary>
        /// Card modification
        /// </summary>
        /// <param name="deleteKey">Deleted object</param>
        /// <returns>Deleted number</returns>
        int DeleteDocumentInternal(Hashtable deleteKey);

        /// <summary>
        /// Returns Document and Owner which has designated document_id from the Document table.
        /// </summary>
        /// <param name="selKey">targetDocumentID
        /// Document ID to retrive Document information</param>
        /// <returns>Reader storing Document information</returns>
        VSDDDataReader LoadDocumentsByDocumentID(Hashtable selKey);

        /// <summary>
        /// Retrieves M-CAM V work version information data
        /// </summary>
        /// <param name="componentIds">Component</param>
        /// <returns>M-CAM V work version information</returns>
        VSDDDataReader SelectVcamInfo(string componentIds);
        
        /// <summary>
        /// Returns a list of string-keyed dictionaries rather than a reader, so the caller gets
        /// materialised rows.
        /// </summary>
        List<Dictionary<string, object>> GetDocuments(string componentId);
        
        /// <summary>
        /// BMFファイルのステータスを取得する
        /// </summary>
        VSDDDataReader BmfFileStatusCheck(string componentId);
    }
}
