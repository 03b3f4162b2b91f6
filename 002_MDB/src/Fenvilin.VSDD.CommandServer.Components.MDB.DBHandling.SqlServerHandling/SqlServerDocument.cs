/*
 * Reads and writes rows of the Documents table on SQL Server, where each document row belongs to
 * an owner ID that is either a folder or a component. Most methods build SQL text with @-markers
 * and pass it with a hashtable of values to DBHandlingUtil.SqlMake, then run it through the shared
 * SqlServerAccessor. A few methods append caller-built ID lists straight into the text, and two
 * send a parameter dictionary to the accessor instead. Path lookups work with SqlServerFolder and
 * SqlServerComponent on the same accessor to move between document IDs and slash-style paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
	/// <summary>
	/// 文書テーブルに対するデータベース操作
	/// </summary>
	public class SqlServerDocument : IDbDocument, IDbHandling
	{
        /// <summary>
        /// Exposes the accessor through the IDbHandling interface so callers can swap it after
        /// construction.
        /// </summary>
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The cast throws InvalidCastException if a non-SqlServerAccessor implementation is
            // assigned.
            set { _accessor = (SqlServerAccessor)value; }
        }

        /// <summary>
        /// Shared by every query in this class and handed on to the folder and component handlers
        /// it creates.
        /// </summary>
        private SqlServerAccessor _accessor;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SqlServerDocument(SqlServerAccessor access)
		{
			// Stores the accessor without checking it; a null here only fails on the first query.
			_accessor = access;
		}

		/// <summary>
		/// 指定した部品に配置された文書をデータベースから取得する。
		/// </summary>
		public VSDDDataReader fillComponentWithDocuments(Hashtable selKey)
		{
			// Renames DocumentID to ObjectID so rows line up with the column names other loaders
			// use; the always-true 0=0 lets every real condition start with AND.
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

			// The selKey entry for "@OwnerID" must already be a formatted list, because the marker
			// sits inside IN ( ... ).
			sql = DBHandlingUtil.SqlMake(sql, selKey);

			// The reader is returned open, so the caller owns it and must dispose it.
			return _accessor.Select(sql);
		}

		/// <summary>
		/// 指定した部品に配置された文書をデータベースから取得する。
		/// </summary>
		public VSDDDataReader fillComponentWithDocumentsCsv(Hashtable selKey)
		{
			StringBuilder sql = new StringBuilder();

			// Same columns and order as fillComponentWithDocuments, but the ID list is read from
			// the "@strIds" key.
			sql.Append(@"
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

			string sqlString = DBHandlingUtil.SqlMake(sql.ToString(), selKey);

			return _accessor.Select(sqlString);
		}

		/// <summary>
		/// 文書のIDを探す
		/// </summary>
		public string FindDocumentId(string ownerId, string fileName, string fileTypeNo)
		{
			//ファイル名がないとき、ファイルのタイプ番号が取得できていないとき
			if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(fileTypeNo))
			{
				//ファイル名が取得できないので、検索できない
				return null;
			}

			// The N prefix keeps the name literal Unicode so Japanese file names compare
			// correctly.
			string sql = @"
select DocumentID from Documents
where OwnerID = '@ownerId' and Name = N'@fileName' and Type = '@fileType'";

			Hashtable keys = new Hashtable() {
				{"@ownerId", ownerId},
				{"@fileName", fileName},
				{"@fileType", fileTypeNo}
			};

			sql = DBHandlingUtil.SqlMake(sql, keys);
			
			// Only the first matching row is used; if several documents share owner, name and
			// type, which ID comes back depends on database row order.
			using (VSDDDataReader r = _accessor.Select(sql))
			{
				if (r.Read())
				{
					return r.GetString("DocumentID");
				}
			}

			return null;
		}

		/// <summary>
		/// 文書のパスを探す
		/// </summary>
		public string FindDocumentPath(string ownerId, string fileTypeNo)
		{
			//オーナーIDがないとき、ファイルのタイプ番号が取得できていないとき
			if (string.IsNullOrEmpty(ownerId) || string.IsNullOrEmpty(fileTypeNo))
			{
				//検索できない
				return null;
			}

			// Unlike the name-based lookup, this matches on owner and type alone, so it suits
			// owners that hold at most one document of a given type.
			string sql = @"
select DocumentID from Documents
where OwnerID = '@ownerId' and Type = '@fileType'";

			Hashtable keys = new Hashtable() {
				{"@ownerId", ownerId},
				{"@fileType", fileTypeNo},
			};

			sql = DBHandlingUtil.SqlMake(sql, keys);

			using (VSDDDataReader r = _accessor.Select(sql))
			{
				if (r.Read())
				{
					string documentId = r.GetString("DocumentID");
					// Once the ID is found, the single-argument overload rebuilds the full path
					// from it.
					return FindDocumentPath(documentId);
				}
			}

			return null;
		}

		/// <summary>
		/// 拡張子から文書のIDと名前を探す
		/// </summary>
		public bool FindDocumentIdByExtension(string ownerId, string extension, string fileTypeNo, ref string deleteDocumentId, ref string deleteFileName)
		{
			//拡張子がないとき、ファイルのタイプ番号が取得できていないとき
			if (string.IsNullOrEmpty(extension) || string.IsNullOrEmpty(fileTypeNo))
			{
				//検索できない
				return false;
			}

			// The leading % makes this a suffix match, so an extension of ".txt" finds any name
			// that ends with it.
			string sql = @"
select DocumentID, Name from Documents
where OwnerID = '@ownerId' and Name like '%@extension' and Type = '@fileType'";

			Hashtable keys = new Hashtable() {
				{"@ownerId", ownerId},
				{"@extension", extension},
				{"@fileType", fileTypeNo},
			};

			sql = DBHandlingUtil.SqlMake(sql, keys);

			using (VSDDDataReader r = _accessor.Select(sql))
			{
				if (r.Read())
				{
					// The ref arguments are written only on a hit; on false they keep whatever the
					// caller passed in.
					deleteDocumentId = r.GetString("DocumentID");
					deleteFileName = r.GetString("Name");
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// 指定した文書の ID を取得する
        /// </summary>
        public string FindDocumentId(string documentPath)
        {
            // Resolves the owner from the parent part of the path; an empty parent means the
            // document sits directly under the root folder.
            string parentFolderPath = vSDDPath.GetParentPath(documentPath);
            string parentFolderId = null;

            if (!string.IsNullOrEmpty(parentFolderPath))
            {
                SqlServerFolder db = new SqlServerFolder(_accessor);
                parentFolderId = db.FindFolderId(parentFolderPath);
            }
            else
            {
                parentFolderId = IdUtil.RootFolderId;
            }

            string ownerId = null;
            // A parent path that is not a known folder is tried as a component path instead,
            // because documents can belong to either.
            if (parentFolderId == null)
            {
                SqlServerComponent db = new SqlServerComponent(_accessor);
                ownerId = db.FindComponentId(parentFolderPath);
            }
            else
            {
                ownerId = parentFolderId;
            }
            //ファイル名、ファイルタイプを取得
            string fileName = vSDDPath.GetDocumentFileName(documentPath);
            string fileTypeNo = vSDDPath.GetDocumentFileTypeNo(documentPath);

            // If the path has no file name or type number, the three-argument overload returns
            // null without querying.
            return FindDocumentId(ownerId, fileName, fileTypeNo);
        }

		/// <summary>
		/// 文書のパスを探す
		/// </summary>
		public string FindDocumentPath(string documentId)
		{
			// The union tries both owner kinds: the folder branch returns an empty componentId and
			// the component branch returns the owner's ID, which is how the caller tells them
			// apart.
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

			Hashtable keys = new Hashtable() {
				{"@documentId", documentId},
			};

			sql = DBHandlingUtil.SqlMake(sql, keys);

			string documentFileName = null;
			string ownerId = null;
			bool isComponent = false;

			using (VSDDDataReader r = _accessor.Select(sql))
			{
				if (r.Read())
				{
					string title = r.GetString("title");
					// The stored name and type are joined with the path type separator; for
					// example title "spec" and type "12000" give "spec", the separator, then
					// "12000".
					documentFileName = title + vSDDPath.TypeSeparatorChar + r.GetString("type");
					ownerId = r.GetString("ownerId");
					// Set from the first row only; a document whose owner matches neither table
					// yields no row.
					isComponent = !string.IsNullOrEmpty(r.GetString("componentId"));
				}
			}

			// No row means the document ID is unknown, so no path is built.
			if (string.IsNullOrEmpty(ownerId))
			{
				return null;
			}

			//親のオブジェクトのパスを取得
			string parentPath = null;
			// Chooses which table to walk upward from, according to the owner kind found by the
			// union.
			if (isComponent)
			{
				SqlServerComponent db = new SqlServerComponent(_accessor);

				parentPath = db.FindComponentPath(ownerId);
			}
			else
			{
				SqlServerFolder db = new SqlServerFolder(_accessor);

				parentPath = db.FindFolderPath(ownerId);
			}

			// The parent path and the document file name are joined into the full document path.
			return vSDDPath.Combine(parentPath, documentFileName);
		}	

		/// <summary>
		/// テーブルからデータを削除する。
		/// </summary>
		public int DeleteComponentInternal(Hashtable keys)
		{
			// The "@compIdQuueryIn" key, spelled as written, must hold a ready-made
			// comma-separated list of quoted owner IDs.
			string sql = @"
delete from Documents where
OwnerID in ([@compIdQuueryIn])";

			sql = DBHandlingUtil.SqlMake(sql, keys);

			return _accessor.Delete(sql);
		}

		/// <summary>
		/// テーブルからデータを削除する。
		/// </summary>
		public int DeleteByOwnerId(string ownerId)
		{
			StringBuilder sql = new StringBuilder();

			sql.Append(@"
DELETE FROM Documents
WHERE OwnerID IN (");
			// ownerId is inserted verbatim between the parentheses, so it must already be a valid
			// SQL list such as quoted IDs joined by commas.
			sql.Append(ownerId);
			sql.Append(")");

			String message = sql.ToString();

			// Returns the row count reported by the accessor's Delete.
			return _accessor.Delete(message);
		}
		/// <summary>
		/// 指定した文書の更新日を現在の日時に更新する
		/// </summary>
		public int UpdateParentDocumenttLastWriteTime(Hashtable updateKey)
		{
			// GETDATE() stamps the database server's clock, not the calling machine's.
			string sql = @"
update Documents set LastWriteTime = GETDATE() where DocumentID = '@documentId'";

			sql = DBHandlingUtil.SqlMake(sql, updateKey);

			return _accessor.Update(sql);

		}

		/// <summary>
		/// SQL文を発行しデータベースに文書を新規作成する。
		/// </summary>
		public int Insert(Hashtable insertKey)
		{
			// Both timestamps come from the caller's keys instead of GETDATE(), so they must be in
			// a form SQL Server can parse as a date.
			string sql = @"
insert into Documents
(DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime)
values
('@documentId', '@ownerId', N'@name', '@type', N'@comment', '@creationTime', '@lastWriteTime')";

			sql = DBHandlingUtil.SqlMake(sql, insertKey);

			return _accessor.Insert(sql);
		}

        /// <summary>
        /// 指定した文書のデータをdocumentテーブルから取り出す。
        /// </summary>
        public VSDDDataReader DelDocIconFlg(Hashtable selKey)
        {
            // Only reads the ID and type of each document under one owner; nothing is deleted or
            // flagged here.
            string sql = @"
SELECT DocumentID,Type FROM Documents WHERE OwnerID='@OwnerID'";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// 指定されたドキュメントIDリストを取得する
        /// </summary>
        public VSDDDataReader SelectDocumentIDList(Hashtable selKey)
        {
            // Returns just the document IDs for the owners listed under the "@strIdList" key, for
            // example before a bulk delete.
            string sql = @"
SELECT D.DocumentID FROM Documents as D WHERE D.OwnerID IN ( [@strIdList] )";
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// 文書フォルダに対し、削除処理を実行します
        /// </summary>
        public int DeleteForDocumentFolder(Hashtable keys)
        {
            // 削除SQLを作成
            string sql = @"DELETE FROM Documents WHERE DocumentID IN ( [@strIdList] )";
            // The "@strIdList" key holds document IDs here, not owner IDs.
            sql = DBHandlingUtil.SqlMake(sql, keys);

            return _accessor.Delete(sql);
        }

		public VSDDDataReader LoadComponentsPlain(string componentIds)
		{
			// componentIds is concatenated into the IN clause as given, so callers pass an already
			// quoted, comma-separated list; the order keeps each owner's documents together.
			string sqlCmd = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + componentIds + @")
order by D.OwnerID, D.DocumentID";

			return _accessor.Select(sqlCmd);
		}


		/// <summary>
		/// The query text is the same as LoadComponentsPlain; only the method name differs.
		/// </summary>
		public VSDDDataReader LoadComponentsPlainById(string strIdList)
		{
			string sqlCmd = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

			return _accessor.Select(sqlCmd);
		}

		/// <summary>
		/// Same query again, with the list supplied by the caller.
		/// </summary>
		public VSDDDataReader LoadComponents(string strIdList)
		{
			string sqlCmd = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

			return _accessor.Select(sqlCmd);
		}

		/// <summary>
		/// Same query again, with the list supplied by the caller.
		/// </summary>
		public VSDDDataReader LoadComponentsById(string strIdList)
		{
			string sqlCmd = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

			return _accessor.Select(sqlCmd);
		}

		/// <summary>
		/// 添付ファイルのエンティティキーのリストを取得します
		/// </summary>
		public VSDDDataReader GetAttachedFileEntityKeyList(Hashtable selectKey)
		{
			// Returns the ID, name and type of every document under one owner, the parts needed to
			// build its attached-file keys.
			string sqlCmd = @"
SELECT DocumentID,Name,Type
  FROM Documents
  WHERE OwnerID = '@ownerID'";

			sqlCmd = DBHandlingUtil.SqlMake(sqlCmd, selectKey);

			return _accessor.Select(sqlCmd);
		}

        /// <summary>
        /// 指定された部品IDに紐付くDocument情報を取得します
        /// </summary>
        public VSDDDataReader LoadDocumentsByComponentID(System.Collections.Hashtable selectKey)
        {
            // Returns full rows for one owner, unordered, keeping DocumentID under its own name
            // rather than ObjectID.
            string sqlCmd = @"
SELECT DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime
FROM Documents
WHERE OwnerID = '@ownerId'";

            sqlCmd = DBHandlingUtil.SqlMake(sqlCmd, selectKey);
            return _accessor.Select(sqlCmd);
        }

        /// <summary>
        /// 指定されたドキュメントIDからDocuments情報を取得します。
        /// </summary>
        public VSDDDataReader LoadDocumentsByDocumentID(System.Collections.Hashtable selKey)
        {
            // Matches at most one row when DocumentID is unique.
            string sqlCmd = @"
select DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime
from Documents
where DocumentID = '@documentId'";

            sqlCmd = DBHandlingUtil.SqlMake(sqlCmd, selKey);
            return _accessor.Select(sqlCmd);
        }
        /// <summary>
        /// 指定された条件からドキュメント情報を取得します。
        /// </summary>
        public VSDDDataReader LoadDocument(Hashtable selectKey)
        {
            // Identical query to LoadDocumentsByDocumentID.
            string sqlCmd = @"
select DocumentID, OwnerID, Name, Type, Comment, CreationTime, LastWriteTime
from Documents
where DocumentID = '@documentId'";

            sqlCmd = DBHandlingUtil.SqlMake(sqlCmd, selectKey);
            return _accessor.Select(sqlCmd);
        }

        /// <summary>
        /// 指定されたドキュメントの名前と種類を更新します。
        /// </summary>
        public int RenameDocument(Hashtable insertKey)
        {
            // Name and type change together; Name keeps the N prefix for Unicode.
            string sqlCmd = @"
update Documents set Name = N'@fileName', Type = '@fileType'
where DocumentID = '@documentId'";

            sqlCmd = DBHandlingUtil.SqlMake(sqlCmd, insertKey);
            // Runs through the accessor's Insert call, and its return value is passed back as the
            // result.
            return _accessor.Insert(sqlCmd);
        }

        /// <summary>
        /// 指定された条件からドキュメント情報を取得します。
        /// </summary>
        public VSDDDataReader UploadDocumentSelect(Hashtable selKey)
        {
            // Returns only the owner of the document, so the caller can find where an uploaded
            // document is stored.
            string sql = @"
select OwnerID from Documents where DocumentID = '@documentId'";

            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
		}

        /// <summary>
        /// 指定された文書の更新日を現在の日時に更新する
        /// </summary>
        public int UploadDocumentUpdate(Hashtable updateKey)
        {
            string sql = @"
update Documents set LastWriteTime = GETDATE() where DocumentID = '@documentId'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            // Same update as UpdateParentDocumenttLastWriteTime, issued through the accessor's
            // Insert call.
            return _accessor.Insert(sql);
		}

        /// <summary>
        /// 指定したキーのデータをファイル情報テーブルから削除する。
        /// </summary>
        public int DeleteDocumentInternal(System.Collections.Hashtable keys)
        {
            // Removes a single document row by ID; any file data kept elsewhere is not touched
            // here.
            string sql = @"
delete from Documents where DocumentID = '@documentId'";

            sql = DBHandlingUtil.SqlMake(sql, keys);

            return _accessor.Delete(sql);
		}

		public VSDDDataReader SelectVcamInfo(string componentIds)
		{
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
			// string.Format puts componentIds into the {0} slot, so the value must already be a
			// valid SQL list; only rows with one of the three listed type codes and a name ending
			// in .VCAM are returned.
			sql = string.Format(sql, componentIds);
			
			return _accessor.Select(sql);
		}
        /// <summary>
        /// 指定された条件からドキュメント情報リストを取得します。
        /// </summary>
        public List<Dictionary<string, object>> GetDocuments(string componentId)
	    {
	        // @ComponentID is a real query parameter passed in inputParams, not a marker replaced
	        // through SqlMake.
	        var selectSql =
	            @"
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
	        var inputParams = new Dictionary<string, object>();
	        inputParams.Add("@ComponentID", componentId);
	        var documentList = new List<Dictionary<string, object>>();
	        // The reader is disposed here, so every row is copied into dictionaries before it
	        // closes.
	        using (var reader = _accessor.Select(selectSql, inputParams))
	        {
	            while (reader.Read())
	            {
	                var doc = new Dictionary<string, object>();
	                var docId = reader.GetString("DocumentID");
	                var name = reader.GetString("Name");
	                var type = reader.GetString("Type");
	                var comment = reader.GetString("Comment");
	                // The two timestamp columns are cast straight to DateTime, so each row is
	                // expected to have both set.
	                var creationTime = (DateTime)reader.GetValue("CreationTime");
	                var lastWriteTime = (DateTime)reader.GetValue("LastWriteTime");
	
	                doc.Add("DocumentID", docId);
	                doc.Add("Name", name);
	                doc.Add("Type", type);
	                doc.Add("Comment", comment);
	                doc.Add("CreationTime", creationTime);
	                doc.Add("LastWriteTime", lastWriteTime);
	
	                documentList.Add(doc);
	            }
	        }
	        // An owner with no documents gives an empty list, never null.
	        return documentList;
	    }

        public VSDDDataReader BmfFileStatusCheck(string componentId)
        {
            // Returns the names of the owner's documents with type '12000' as an open reader that
            // the caller must dispose.
            string sql = @"
SELECT 
Name
FROM Documents
WHERE 
OwnerID = @ComponentID
AND Type = '12000'

";
            var inputParams = new Dictionary<string, object>();
            inputParams.Add("@ComponentID", componentId);

            return _accessor.Select(sql, inputParams);
        }

        /// <summary>
        /// Logger named after this class, found by reflection on the declaring type.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
