/*
 * Reads and changes rows of the Documents table, where each row belongs to a folder or a component
 * through its OwnerID. Most methods fill a SQL template whose '@name' or '[@name]' markers
 * DBHandlingUtil.SqlMake replaces from a Hashtable. They then pass the finished text to the shared
 * MdbAccessor's Select, Insert, Update or Delete. A few methods splice a caller string straight
 * into the SQL, and GetDocuments and BmfFileStatusCheck hand their value to the accessor in a
 * dictionary instead. FindDocumentId(documentPath) turns a path into an ID with help from
 * MdbFolder and MdbComponent, and FindDocumentPath(documentId) turns an ID back into a path.
 * Readers returned by the select methods are not disposed here, so the caller owns them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using System.Text;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
	/// <summary>
	/// One instance serves both interfaces, and its only working state is the _accessor field, so
	/// calls can come in any order and leave nothing behind between them.
	/// </summary>
	public class MdbDocument : IDbDocument, IDbHandling
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every query goes through this accessor, and the same object is handed to the MdbFolder
        /// and MdbComponent helpers, so their lookups use the same connection path.
        /// </summary>
        MdbAccessor _accessor;

        public IDbAccessor Accessor
        {
            get
            {
                return _accessor;
            }
            set
            {
                // The cast means any IDbAccessor that is not an MdbAccessor throws
                // InvalidCastException here, while a null passes the cast and only fails at the
                // next query.
                _accessor = (MdbAccessor)value;
            }
        }

		public MdbDocument(MdbAccessor access)
		{
			this._accessor = access;
		}

		/// <summary>
		/// 指定した条件の部品リストを取得する.
		/// </summary>
		/// <param name="selKey">取得条件(所属フォルダ検索)</param>
		/// <returns>取得結果(フォルダ直属の部品リスト)</returns>
		public VSDDDataReader fillComponentWithDocuments(Hashtable selKey)
		{
			// 0=0 is always true, so the OwnerID IN list alone decides the rows; selKey must carry
			// the entry that SqlMake puts in place of [@OwnerID], i.e. the text that sits inside
			// IN ( ).
			string sql = @"
SELECT 
     D.OwnerID       as OwnerID
    ,D.DocumentID    as ObjectID
    ,D.Name          as Name
    ,D.Type          as Type
    ,D.Comment       as Comment
    ,D.CreationTime  as CreationTime
    ,D.LastWriteTime as LastWriteTime
FROM  
    Documents as D
WHERE 
    0=0
AND 
    D.OwnerID IN ( [@OwnerID] )
ORDER BY 
     D.OwnerID
    ,D.DocumentID ;";

            sql=DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}

        /// <summary>
        /// 指定した条件の部品リストを取得する.
        /// </summary>
        /// <param name="selKey">取得条件(所属フォルダ検索)</param>
        /// <returns>取得結果(フォルダ直属の部品リスト)</returns>
        public VSDDDataReader fillComponentWithDocumentsCsv(Hashtable selKey)
        {
            // The columns and ordering match fillComponentWithDocuments, but the marker is
            // [@strIds], so callers must key their owner list under that name instead.
            StringBuilder strSql = new StringBuilder();

            strSql.Append(@"
SELECT 
     D.OwnerID       as OwnerID
    ,D.DocumentID    as ObjectID
    ,D.Name          as Name
    ,D.Type          as Type
    ,D.Comment       as Comment
    ,D.CreationTime  as CreationTime
    ,D.LastWriteTime as LastWriteTime
FROM  
    Documents as D
WHERE  
    D.OwnerID IN ([@strIds])
ORDER BY 
     D.OwnerID, D.DocumentID ;");

            string sql = strSql.ToString();
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return this._accessor.Select(sql);
        }

        public String FindDocumentId(String ownerId, String fileName, String fileTypeNo)
        {
            // An empty name or type number returns null without a query; ownerId is not checked
            // here.
            if (String.IsNullOrEmpty(fileName) || String.IsNullOrEmpty(fileTypeNo))
            {
                return null;
            }

            string sql = @"
select DocumentID from Documents
where OwnerID = '@ownerId' and Name = '@fileName' and Type = '@fileType'";
            Hashtable ht = new Hashtable();
            ht.Add("@ownerId", ownerId);
            ht.Add("@fileName", fileName);
            ht.Add("@fileType", fileTypeNo);

            sql = DBHandlingUtil.SqlMake(sql, ht);

            // Only the first row is read, so if several documents share owner, name and type, the
            // ID returned depends on the row order the database produces.
            using (VSDDDataReader dataReader = _accessor.Select(sql))
            {
                if (dataReader.Read())
                {
                    return dataReader.GetString("DocumentID");
                }
            }

            return null;
        }

        /// <summary>
        /// This overload needs no name: it takes the first document of the given type under the
        /// owner and delegates to FindDocumentPath(documentId), so it yields null when no row
        /// matches or when that second lookup finds nothing.
        /// </summary>
        public String FindDocumentPath(String ownerId, String fileTypeNo)
        {

            if (String.IsNullOrEmpty(ownerId) || String.IsNullOrEmpty(fileTypeNo))
            {
                return null;
            }

            string sql = @"
select DocumentID from Documents
where OwnerID = '@ownerId' and Type = '@fileType'";
            Hashtable ht = new Hashtable();
            ht.Add("@ownerId", ownerId);
            ht.Add("@fileType", fileTypeNo);

            sql = DBHandlingUtil.SqlMake(sql, ht);

            using (VSDDDataReader dataReader = _accessor.Select(sql))
            {
                if (dataReader.Read())
                {
                    string id = dataReader.GetString("DocumentID");
                    // The nested lookup runs its own Select on the same accessor while this reader
                    // is still inside its using block.
                    return this.FindDocumentPath(id);
                }
            }

            return null;
        }

        /// <summary>
        /// 拡張子検索にてドキュメント一覧（DocumentDataTableに詰める前の名称とドキュメントID）を取得します。
        /// </summary>
        /// <param name="ownerId">IN【必須】</param>
        /// <param name="extension">IN【必須】拡張子</param>
        /// <param name="fileTypeNo">IN【必須】</param>
        /// <param name="deleteDocumentId">OUT 削除対象のドキュメントID</param>
        /// <param name="deleteFileName">OUT 削除対象のドキュメント名称</param>
        /// <returns></returns>
        public bool FindDocumentIdByExtension(String ownerId, String extension, String fileTypeNo, ref String deleteDocumentId
          , ref String deleteFileName)
        {
            // On this early false the ref parameters are left untouched, so callers still see the
            // values they passed in.
            if (String.IsNullOrEmpty(extension) || String.IsNullOrEmpty(fileTypeNo))
            {
                return false;
            }

            // The leading % makes LIKE match names that end with the extension; for example,
            // extension ".txt" matches the name "a.txt".
            string sql = @"
select DocumentID, Name from Documents
where OwnerID = '@ownerId' and Name like '%@extension' and Type = '@fileType'";
            Hashtable ht = new Hashtable();
            ht.Add("@ownerId", ownerId);
            ht.Add("@extension", extension);
            ht.Add("@fileType", fileTypeNo);

            sql = DBHandlingUtil.SqlMake(sql, ht);

            using (VSDDDataReader dataReader = _accessor.Select(sql))
            {
                if (dataReader.Read())
                {
                    // Only the first matching row fills the ref parameters; later matches are
                    // ignored.
                    deleteDocumentId = dataReader.GetString("DocumentID");
                    deleteFileName = dataReader.GetString("Name");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The path is split by vSDDPath into parent path, name and type number. The owner is
        /// resolved in three steps: an empty parent gives the root folder ID, a parent found as a
        /// folder gives its folder ID, and otherwise the parent is looked up as a component path.
        /// </summary>
        public String FindDocumentId(String documentPath)
        {
            string ownerParentPath = vSDDPath.GetParentPath(documentPath);

            // 親がフォルダだった場合
            string folderId = null;
            // An empty parent path means the document sits directly under the root, so
            // RootFolderId is used without a query.
            if (!String.IsNullOrEmpty(ownerParentPath))
            {
                MdbFolder folder = new MdbFolder(this._accessor);
                folderId = folder.FindFolderId(ownerParentPath);
            }
            // 親がルートだった場合
            else
            {
                folderId = IdUtil.RootFolderId;
            }

            // フォルダ直下にデータセットが無い場合、部品管理時
            string componentId = null;
            // A null folder ID means the parent path names no folder, so the same path is tried as
            // a component; if that also gives null, the null owner is passed on to FindDocumentId.
            if (folderId == null)
            {
                MdbComponent component = new MdbComponent(this._accessor);
                componentId = component.FindComponentId(ownerParentPath);
            }
            else
            {
                componentId = folderId;
            }

            string name = vSDDPath.GetDocumentFileName(documentPath);
            string typeNo = vSDDPath.GetDocumentFileTypeNo(documentPath);

            return FindDocumentId(componentId, name, typeNo);
        }

        public String FindDocumentPath(String documentId)
        {
            // The two UNION branches cover the two kinds of owner. The folder branch returns '' as
            // componentId and the component branch returns the ComponentID, so a non-empty
            // componentId marks a component owner. UNION also drops duplicate rows.
            string sql = @"
select D.OwnerID as ownerId, D.Name as title, D.Type as type, '' as componentId
from Documents as D, Folders as F
where D.OwnerID = F.FolderID
  and D.DocumentID = '@documentId'
union
select D.OwnerID as ownerId, D.Name as title, D.Type as type, C.ComponentID as componentId
from Documents as D, Components as C
where D.OwnerID = C.ComponentID
  and D.DocumentID = '@documentId'";
            Hashtable ht = new Hashtable();
            ht.Add("@documentId", documentId);

            sql = DBHandlingUtil.SqlMake(sql, ht);

            String title = null;
            String ownerId = null;
            bool isComponent = false;

            using (VSDDDataReader dataReader = _accessor.Select(sql))
            {
                if (dataReader.Read())
                {
                    // The title is rebuilt as name, TypeSeparatorChar and type, the same pieces
                    // FindDocumentId(documentPath) splits off a path. For example, name "spec" and
                    // type "100" give "spec", the separator, then "100".
                    title = dataReader.GetString("title") + vSDDPath.TypeSeparatorChar.ToString() + dataReader.GetString("type");
                    ownerId = dataReader.GetString("ownerId");
                    isComponent = !String.IsNullOrEmpty(dataReader.GetString("componentId"));
                }
            }

            // データセットが見つからなかった場合
            if (String.IsNullOrEmpty(ownerId))
            {
                return null;
            }

            string ownerPath;
            // The owner's path comes from the helper that matches the owner kind found by the
            // UNION, because folders and components are stored in different tables.
            if (isComponent)
            {
                MdbComponent component = new MdbComponent(this._accessor);
                ownerPath = component.FindComponentPath(ownerId);
            }
            else
            {
                MdbFolder folder = new MdbFolder(this._accessor);
                ownerPath = folder.FindFolderPath(ownerId);
            }

            // The result is the owner's path with the rebuilt title as its last part.
            return vSDDPath.Combine(ownerPath, title);
        }

		/// <summary>
		/// 取得した条件に該当する部品に紐付くデータセットを削除する
		/// </summary>
		/// <param name="keys">取得した条件に該当する部品のKey(フォルダ削除時に取得した所属部品の検索結果)</param>
		/// <returns>削除件数</returns>
		public int DeleteComponentInternal(Hashtable keys)
		{
            // The marker name [@compIdQuueryIn] must appear with this exact spelling as a key in
            // keys. Every document of every listed owner is deleted, and the accessor's row count
            // is returned.
            string sql = @"
delete from Documents where
OwnerID in ([@compIdQuueryIn])";
			sql = DBHandlingUtil.SqlMake(sql, keys);
			return this._accessor.Delete(sql);
		}

        /// <summary>
        /// ddocumentデータの削除
        /// </summary>
        /// <param name="ownerId">IN【必須】所属しているツリーのID</param>
        /// <returns>対象件数</returns>
        public int DeleteByOwnerId(String ownerId)
        {
            // ownerId is appended inside IN ( ) without quoting by this method. Since other
            // queries here compare OwnerID as quoted text, the caller passes a list already in
            // that form, e.g. 'A','B'.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"
DELETE FROM DOCUMENTS
WHERE OWNERID IN (");
            sql.Append(ownerId);
            sql.Append(")");

            string strSql = sql.ToString();
            return this._accessor.Delete(strSql);
        }

        public int UpdateParentDocumenttLastWriteTime(Hashtable updateKey)
        {
            // Now() stamps LastWriteTime with the database's own clock rather than a value from
            // the caller.
            string sql = @"
update Documents set LastWriteTime = Now() where DocumentID = '@documentId'";
            sql = DBHandlingUtil.SqlMake(sql, updateKey);
            return this._accessor.Update(sql);
        }

        public int Insert(Hashtable insertKey)
        {
           // All seven values are quoted text markers that insertKey must supply. The two time
           // values go in as quoted text, so they must be in a form the database reads as a date.
           string sql = @"
insert into Documents
(DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime)
values
('@documentId', '@ownerId', '@name', '@type', '@comment', '@creationTime', '@lastWriteTime')";
			sql = DBHandlingUtil.SqlMake(sql, insertKey);

			return this._accessor.Insert(sql);
        }

		/// <summary>
		/// 部品IDに紐づくアイコン取得
		/// </summary>
		/// <param name="selKey">探索キー</param>
		/// <returns>部品IDに紐づくアイコン</returns>
		public VSDDDataReader DelDocIconFlg(Hashtable selKey)
		{
            // Returns the ID and type of every document whose OwnerID equals the @OwnerID entry in
            // selKey.
            string sql = @"
SELECT DocumentID,Type FROM Documents WHERE OwnerID='@OwnerID'";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}

		/// <summary>
		/// ドキュメントID一覧を取得します
		/// </summary>
		/// <param name="selKey">探索キー</param>
		/// <returns>ドキュメントID一覧</returns>
		public VSDDDataReader SelectDocumentIDList(Hashtable selKey)
		{
			// [@strIdList] holds owner IDs here, and only the document IDs of those owners are
			// returned.
			string sql = @"
SELECT D.DocumentID FROM Documents as D WHERE D.OwnerID IN ( [@strIdList] )";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}

        /// <summary>
        /// ドキュメントフォルダ内のドキュメントを削除します
        /// </summary>
        /// <param name="keys">探索キー</param>
        /// <returns>削除件数</returns>
        public int DeleteForDocumentFolder(Hashtable keys)
        {
            // The same [@strIdList] marker is matched against DocumentID here, so in this method
            // the list holds document IDs, not owner IDs.
            string sql = @"DELETE FROM Documents WHERE DocumentID IN ( [@strIdList] )";
			sql = DBHandlingUtil.SqlMake(sql, keys);
			return this._accessor.Delete(sql);
        }

        /// <summary>
        /// componentIds is concatenated directly inside IN ( ), so it must already be a formatted
        /// list; rows come back ordered by owner, then document.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain(string componentIds)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + componentIds + @")
order by D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// Same query and ordering as LoadComponentsPlain; only the parameter name differs.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById(string strIdList)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }


        /// <summary>
        /// Same query and ordering as LoadComponentsPlain.
        /// </summary>
        public VSDDDataReader LoadComponents(string strIdList)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }


        /// <summary>
        /// Same query and ordering as LoadComponentsPlain.
        /// </summary>
        public VSDDDataReader LoadComponentsById(string strIdList)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";
            return this._accessor.Select(sql);
        }

        public VSDDDataReader GetAttachedFileEntityKeyList(Hashtable selectKey)
        {
            // The marker here is spelled @ownerID, unlike @ownerId in LoadDocumentsByComponentID,
            // so each method needs its key spelled to match its own template.
            string sql = @"
SELECT DocumentID,Name,Type
  FROM Documents
  WHERE OwnerID = '@ownerID'";
            sql = DBHandlingUtil.SqlMake(sql, selectKey);

            return this._accessor.Select(sql);
        }

        public VSDDDataReader LoadDocumentsByComponentID(Hashtable selectKey)
        {
            string sql = @"
SELECT DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime
FROM Documents
WHERE OwnerID = '@ownerId'";
            sql = DBHandlingUtil.SqlMake(sql, selectKey);
            return this._accessor.Select(sql);
        }

        public VSDDDataReader LoadDocumentsByDocumentID(Hashtable selKey)
        {
            // Returns the full row of a single document, and the SQL is the same as in
            // LoadDocument.
            string sql = @"
select DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime
from Documents
where DocumentID = '@documentId'";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return this._accessor.Select(sql);
        }

        public VSDDDataReader LoadDocument(Hashtable selectKey)
        {
            string sql = @"
select DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime
from Documents
where DocumentID = '@documentId'";
            sql = DBHandlingUtil.SqlMake(sql, selectKey);
            return this._accessor.Select(sql);
        }

        public int RenameDocument(Hashtable insertKey)
        {
            // The UPDATE runs through the accessor's Insert method, and the count returned comes
            // from that call; nothing here checks that the document exists.
            string sql = @"
update Documents set Name = '@fileName', Type = '@fileType'
where DocumentID = '@documentId'";
			sql = DBHandlingUtil.SqlMake(sql, insertKey);
			return this._accessor.Insert(sql);
        }

        /// <summary>
        /// ドキュメント登録時に必要な情報を取得
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns></returns>
        public VSDDDataReader UploadDocumentSelect(Hashtable selKey)
        {
            // Returns a reader over the OwnerID of the one document named by @documentId.
            string sql = @"
select OwnerID from Documents where DocumentID = '@documentId'";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return this._accessor.Select(sql);
        }

        public int UploadDocumentUpdate(Hashtable updateKey)
        {
            // Same SQL as UpdateParentDocumenttLastWriteTime, but run through the accessor's
            // Insert method.
            string sql = @"
update Documents set LastWriteTime = Now() where DocumentID = '@documentId'";
            sql = DBHandlingUtil.SqlMake(sql, updateKey);
            return this._accessor.Insert(sql);
        }

		public int DeleteDocumentInternal(Hashtable keys)
		{
            // Deletes at most the rows with that one DocumentID; the returned count is 0 when none
            // match.
            string sql = @"
delete from Documents where DocumentID = '@documentId'";

			sql = DBHandlingUtil.SqlMake(sql, keys);
			return this._accessor.Delete(sql);
		}

        /// <summary>
        /// #13364を解消するための対応（開発側）
        /// VCAMファイルを検索して、親部品IDおよび関連カラムを取得する。
        /// </summary>
        /// <param name="componentIds">部品IDリスト</param>
        /// <returns>VCAMファイル情報を取得できるリーダー</returns>
        public VSDDDataReader SelectVcamInfo(String componentIds)
        {
            // Rows must pass all three conditions: one of the three listed type codes, a name
            // ending in .VCAM, and an owner in the given list.
            string sql = @"
SELECT DOCUMENTID,OWNERID,NAME,TYPE 
FROM DOCUMENTS D
WHERE 
 	D.TYPE IN ('21000','22000','23000')
 	AND NAME LIKE '%.VCAM'
 	AND OWNERID IN (
{0}
 		)
";
            // string.Format replaces {0} with componentIds; braces inside componentIds are not
            // parsed, because only the format string is read for placeholders.
            sql = string.Format(sql, componentIds);
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// ドキュメント情報を取得する。
        /// ※RESTでドキュメント情報をする際に使用（VSDD-4518 の対応）
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns>componentIdに関連するドキュメント一覧</returns>
        public List<Dictionary<string, object>> GetDocuments(string componentId)
        {
            List<Dictionary<string, object>> docInfo = new List<Dictionary<string, object>>();
            // Here @ComponentID is not quoted and not filled by SqlMake; the value travels to the
            // accessor in the dictionary next to the SQL.
            string sql = @"
SELECT
    DocumentID,
    Name,
    Type,
    Comment,
    CreationTime,
    LastWriteTime
FROM
    Documents
WHERE
OwnerID = @ComponentID;
";
            Dictionary<string, object> valueDictionaries = new Dictionary<string, object>();
            valueDictionaries.Add("@ComponentID", componentId);

            using (VSDDDataReader dataReader = this._accessor.Select(sql, valueDictionaries))
            {
                // One dictionary with the same six keys is built per row. With no ORDER BY, list
                // order follows whatever order the database returns.
                while (dataReader.Read())
                {
                    Dictionary<string, object> functionDictionarie = new Dictionary<string, object>();
                    string documentId = dataReader.GetString("DocumentID");
                    string name = dataReader.GetString("Name");
                    string type = dataReader.GetString("Type");
                    string comment = dataReader.GetString("Comment");
                    // The times are unboxed with a direct cast, so a value that is not a DateTime,
                    // such as DBNull, throws InvalidCastException.
                    DateTime creationTime = (DateTime)dataReader.GetValue("CreationTime");
                    DateTime lastWriteTime = (DateTime)dataReader.GetValue("LastWriteTime");
                    functionDictionarie.Add("DocumentID", documentId);
                    functionDictionarie.Add("Name", name);
                    functionDictionarie.Add("Type", type);
                    functionDictionarie.Add("Comment", comment);
                    functionDictionarie.Add("CreationTime", creationTime);
                    functionDictionarie.Add("LastWriteTime", lastWriteTime);
                    docInfo.Add(functionDictionarie);
                }
            }

            // When the owner has no documents, the list is empty rather than null.
            return docInfo;
        }

        /// <summary>
        /// BMFファイルの有無チェック
        /// ※AMNserverの用件「#13375」の対応で追加
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public VSDDDataReader BmfFileStatusCheck(string componentId)
		{
			// Returns a reader over the names of the component's documents with Type '12000'; the
			// check is whether the caller finds any row, and the caller must dispose the reader.
			string sql = @"
SELECT 
Name
FROM Documents
WHERE 
OwnerID = @ComponentID
AND Type = '12000'

";
            Dictionary<string, object> valueDictionaries = new Dictionary<string, object>();
			valueDictionaries.Add("@ComponentID", componentId);
			return this._accessor.Select(sql, valueDictionaries);
		}
    }
}
