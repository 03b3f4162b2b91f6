/*
 * Reads and writes the Attributes table, where each row holds one value for an OwnerID and a
 * SchemaAttributeNo. Many queries join the Schemas table to turn a schema name and attribute name
 * into that number, while others use fixed numbers (1, 9, 10 to 13) directly. Each method builds
 * an SQL string, fills its markers from a Hashtable through DBHandlingUtil.SqlMake (or binds a
 * parameter dictionary), and runs it on the shared MdbAccessor, returning a reader or a row count.
 * Marker key names differ between methods, so each caller must supply the exact keys its template
 * uses. Write paths that have a withComponentUpdate flag (on by default in the one-argument
 * overloads) then create an MdbComponent on the same accessor and call UpdateAttributeValue, so
 * the component side receives the same value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using log4net;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
	/// <summary>
	/// Access Attributes using MDB.
	/// </summary>
	public class MdbAttribute : IDbAttribute
	{
		/// <summary>
		/// MdbAccessor.
		/// </summary>
		MdbAccessor _accessor;

		#region IDBHandling implementation

		/// <summary>
		/// MdbAccessor.
		/// </summary>
		public IDbAccessor Accessor
		{
			get 
			{
				return this._accessor; 
			}
			set 
			{
				// The cast means only an MdbAccessor, or null, can be assigned; any other
				// IDbAccessor throws InvalidCastException here rather than on first use.
				this._accessor = (MdbAccessor)value; 
			}
		}
		#endregion

		/// <summary>
		/// constructor of MdbAttribute.
		/// </summary>
		/// <param name="access"></param>
		public MdbAttribute(MdbAccessor access)
		{
			// Every query in this class, and every MdbComponent created for mirrored updates, runs
			// through this one accessor instance.
			this._accessor = access;
		}

		#region fillComponentWithAttributes
		/// <summary>
		/// fillComponentWithAttributes.
		/// </summary>
		/// <param name="selKey">IDs.</param>
		/// <returns>VSDDDataReader.</returns>
		public VSDDDataReader fillComponentWithAttributes(Hashtable selKey)
		{
			// The LEFT OUTER JOIN keeps a component that has no attributes as a single row with
			// null AttributeName and AttributeValue. A component with n attributes yields n rows
			// that repeat its Components columns. Ordering by ParentID, ComponentID and
			// AttributeName keeps each component's rows adjacent, so a reader can group them by
			// watching ComponentID change.
			string sql = @"SELECT
 c.ComponentID    as ComponentID 
,c.ParentID       as ParentID 
,c.Name           as Name 
,c.Type           as Type 
,c.Uses           as Uses 
,c.Comment        as Comment 
,c.CreationTime   as CreationTime 
,c.LastWriteTime  as LastWriteTime
,c.ApplicationVersion           as ApplicationVersion
,z.AttributeName  as AttributeName 
,z.AttributeValue as AttributeValue 
FROM
    Components c  
    LEFT OUTER JOIN 
    ( 
        SELECT 
        a.OwnerID        as OwnerID, 
        s.AttributeName  as AttributeName, 
        a.AttributeValue as AttributeValue 
        FROM 
        Schemas as s, 
        Attributes as a 
        WHERE 
        s.SchemaAttributeNo = a.SchemaAttributeNo 
    ) as z 
    ON c.ComponentID = z.OwnerID 
WHERE 
    c.ComponentID IN ( [@strIdList] ) ORDER BY c.ParentID, c.ComponentID, z.AttributeName
            ";
			// selKey must carry the ID list text for the [@strIdList] marker. MdbTubeInfo.Delete
			// shows the key spelled with its brackets to match such a marker.
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}
		#endregion fillComponentWithAttributes

		#region fillComponentWithAttributesCsv
		/// <summary>
		/// fillComponentWithAttributesCsv.
		/// </summary>
		/// <param name="selKey">IDs.</param>
		/// <returns>VSDDDataReader.</returns>
		public VSDDDataReader fillComponentWithAttributesCsv(Hashtable selKey)
		{
			// Returns the same columns as fillComponentWithAttributes, with two differences. The
			// ID list also filters the Attributes subquery before the join, and there is no ORDER
			// BY, so a component's rows are not guaranteed to be adjacent. The marker here is
			// [@strIds], not [@strIdList].
			StringBuilder sql = new StringBuilder();
			sql.Append(@"
SELECT
 c.ComponentID    as ComponentID 
,c.ParentID       as ParentID 
,c.Name           as Name 
,c.Type           as Type 
,c.Uses           as Uses 
,c.Comment        as Comment 
,c.CreationTime   as CreationTime 
,c.LastWriteTime  as LastWriteTime
,c.ApplicationVersion           as ApplicationVersion 
,z.AttributeName  as AttributeName 
,z.AttributeValue as AttributeValue 
FROM
    Components c  
    LEFT OUTER JOIN 
    ( 
        SELECT 
        a.OwnerID        as OwnerID, 
        s.AttributeName  as AttributeName, 
        a.AttributeValue as AttributeValue 
        FROM 
        Schemas as s, 
        Attributes as a 
        WHERE 
        s.SchemaAttributeNo = a.SchemaAttributeNo 
        AND 
        a.OwnerID IN ([@strIds])
    ) as z 
    ON c.ComponentID = z.OwnerID  
WHERE 
    c.ComponentID IN ([@strIds])"
			);
			// The template uses [@strIds] twice, and both occurrences need the same ID list for
			// each component to be matched with its own attributes.
			string faSql = DBHandlingUtil.SqlMake(sql.ToString(), selKey);
			return this._accessor.Select(faSql);
		}
		#endregion fillComponentWithAttributesCsv

		#region DeleteSchemaName
		/// <summary>
		/// DeleteSchemaName.
		/// </summary>
		/// <param name="delKey">IDs.</param>
        /// <returns>int of delete count.</returns>
		public int DeleteSchemaName(Hashtable delKey)
		{
			// Removes the stored values of one attribute for every owner. The Schemas row that
			// defines the attribute stays, so CreateAttributeInternalSelect still finds the pair
			// afterwards.
			string sql = @"
delete A.* from Attributes as A, Schemas as S
where A.SchemaAttributeNo = S.SchemaAttributeNo
  and S.SchemaName = '@schemaName'
  and S.AttributeName = '@attributeName'";
			sql = DBHandlingUtil.SqlMake(sql, delKey);
			return this._accessor.Delete(sql);
		}
		#endregion DeleteSchemaName

		#region DeleteSchema
		/// <summary>
		/// DeleteSchema.
		/// </summary>
		/// <param name="delKey">IDs.</param>
        /// <returns>int of delete count.</returns>
		public int DeleteSchema(Hashtable delKey)
		{
			// Works like DeleteSchemaName but without the attribute-name filter. Values of every
			// attribute in the schema are removed for all owners, and the Schemas rows remain.
			string sql = @"
delete A.* from Attributes as A, Schemas as S
where A.SchemaAttributeNo = S.SchemaAttributeNo
  and S.SchemaName = '@schemaName'";
			sql = DBHandlingUtil.SqlMake(sql, delKey);
			return this._accessor.Delete(sql);
		}
		#endregion DeleteSchema

		#region DeleteAllSchemas
		/// <summary>
		/// DeleteAllSchemas.
		/// </summary>
        /// <returns>int of delete count.</returns>
		public int DeleteAllSchemas()
		{
			// With no WHERE clause, every row in Attributes is removed regardless of schema or
			// owner; Schemas is not touched.
			string sql = @"delete from Attributes";
			return this._accessor.Delete(sql);
		}
		#endregion DeleteAllSchemas

		#region DeleteComponentInternal
		/// <summary>
		/// DeleteComponentInternal.
		/// </summary>
		/// <param name="selKey">IDs.</param>
        /// <returns>int of delete count.</returns>
		public int DeleteComponentInternal(Hashtable selKey)
		{
			// Deletes all attributes of the listed owners, whatever their schema. The marker key
			// is [@AttriOwnerQuueryIn], spelled exactly as written here.
			string sql = @"
delete from Attributes where
OwnerID in ([@AttriOwnerQuueryIn])";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Delete(sql);
		}
		#endregion DeleteComponentInternal

		#region CreateAttributeInternalInsert
		/// <summary>
		/// CreateAttributeInternalInsert.
		/// </summary>
		/// <param name="insertKey">insert keys.</param>
		/// <returns>inserted count.</returns>
		public int CreateAttributeInternalInsert(Hashtable insertKey)
		{
			// The one-argument form always mirrors the new value to the component side.
			return CreateAttributeInternalInsert(insertKey, true);
		}

		/// <summary>
		/// CreateAttributeInternalInsert.
		/// </summary>
		/// <param name="insertKey">insert keys.</param>
		/// <param name="withComponentUpdate">whether update replication key in ComponentTable or not.</param>
		/// <returns>updated count.</returns>
		public int CreateAttributeInternalInsert(Hashtable insertKey, bool withComponentUpdate)
		{
			// INSERT ... SELECT looks up SchemaAttributeNo in Schemas by the name pair. If no
			// Schemas row matches, nothing is inserted and the count is 0. If several rows match,
			// one Attributes row is inserted for each match.
			string sql = @"
insert into Attributes (OwnerID, SchemaAttributeNo, AttributeValue)
select '@ownerId', S.SchemaAttributeNo, '@value'
from Schemas as S
where S.SchemaName = '@schemaName' and S.AttributeName = '@attributeName'";
			sql = DBHandlingUtil.SqlMake(sql, insertKey);

			int r = this._accessor.Insert(sql);
			// The component update runs after the insert whatever r is, using the @ownerId,
			// @attributeName and @value entries. A missing entry returns null from the Hashtable,
			// and ToString on it then throws NullReferenceException.
			if (withComponentUpdate)
			{
				MdbComponent compHandler = new MdbComponent(this._accessor);
				((IDbComponent)compHandler).UpdateAttributeValue(insertKey["@ownerId"].ToString(), insertKey["@attributeName"].ToString(), insertKey["@value"].ToString());
			}
			return r;
		}
		#endregion CreateAttributeInternalInsert

		#region CreateAttributeInternalSelect
		/// <summary>
		/// CreateAttributeInternalSelect.
		/// </summary>
		/// <param name="selKey">IDs.</param>
		/// <returns>VSDDDataReader.</returns>
		public VSDDDataReader CreateAttributeInternalSelect(Hashtable selKey)
		{
			// Serves as an existence check: the reader has a row only when Schemas defines this
			// schema/attribute name pair.
			string sql = @"
select AttributeName from Schemas
where SchemaName = '@schemaName' and AttributeName = '@attributeName'";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}
		#endregion CreateAttributeInternalSelect

		#region DeleteForAttributeFolder
		/// <summary>
		/// DeleteForAttributeFolder.
		/// </summary>
		/// <param name="selKey">IDs.</param>
		/// <returns>deleted count.</returns>
		public int DeleteForAttributeFolder(Hashtable selKey)
		{
			// Has the same effect as DeleteComponentInternal, but takes the owner list under the
			// [@strIdList] key.
			string sql = @"DELETE FROM Attributes WHERE OwnerID IN ( [@strIdList] )";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Delete(sql);
		}
		#endregion DeleteForAttributeFolder

		#region LoadAttributes
		/// <summary>
		/// LoadAttributes.
		/// </summary>
		/// <param name="selKey">IDs.</param>
		/// <returns>VSDDDataReader.</returns>
		public VSDDDataReader LoadAttributes(Hashtable selKey)
		{
			// Returns one row per stored attribute of a single owner, with the name resolved
			// through Schemas. An owner without attributes gives an empty reader.
			string sql = @"
select S.AttributeName as AttributeName, A.AttributeValue as AttributeValue
from Schemas as S, Attributes as A
where S.SchemaAttributeNo = A.SchemaAttributeNo
  and A.OwnerID = '@ownerId'";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}
		#endregion LoadAttributes

		#region UpdateAttribute
		/// <summary>
		/// UpdateAttribute.
		/// </summary>
		/// <param name="updData">update keys.</param>
		/// <returns>updated count.</returns>
		public int UpdateAttribute(Hashtable updData)
		{
			// The one-argument form always mirrors the value to the component side.
			return UpdateAttribute(updData, true);
		}

		/// <summary>
		/// UpdateAttribute.
		/// </summary>
		/// <param name="updData">update keys.</param>
		/// <param name="withComponentUpdate">whether update replication key in ComponentTable or not.</param>
		/// <returns>updated count.</returns>
		public int UpdateAttribute(Hashtable updData, bool withComponentUpdate)
		{
			// Changes only an existing value. When the owner has no row for the pair, the count is
			// 0 and no row is created; that count is what tells a caller to use
			// CreateAttributeInternalInsert instead.
			string sql = @"
update Attributes as A, Schemas as S
set A.AttributeValue = '@value'
where A.OwnerID = '@ownerId'
and A.SchemaAttributeNo = S.SchemaAttributeNo
and S.SchemaName = '@schemaName' and S.AttributeName = '@attributeName'";
			sql = DBHandlingUtil.SqlMake(sql, updData);

			int r = this._accessor.Update(sql);
			// The mirror call runs whatever r is, and identifies the attribute by name, unlike the
			// Update and Insert overloads below.
			if (withComponentUpdate)
			{
				MdbComponent compHandler = new MdbComponent(this._accessor);
				((IDbComponent)compHandler).UpdateAttributeValue(updData["@ownerId"].ToString(), updData["@attributeName"].ToString(), updData["@value"].ToString());
			}
			return r;
		}
		#endregion UpdateAttribute

		#region DeleteAttribute
		/// <summary>
		/// DeleteAttribute.
		/// </summary>
		/// <param name="delKey">IDs.</param>
		/// <returns>deleted count.</returns>
		public int DeleteAttribute(Hashtable delKey)
		{
			// Removes one owner's value for one schema/attribute pair; other owners keep theirs.
			string sql = @"
delete A.* from Attributes as A, Schemas as S
where A.OwnerID = '@ownerId'
and A.SchemaAttributeNo = S.SchemaAttributeNo
and S.SchemaName = '@schemaName'
and S.AttributeName = '@attributeName'";
			sql = DBHandlingUtil.SqlMake(sql, delKey);
			return this._accessor.Update(sql);
		}
		#endregion DeleteAttribute

        #region Update
        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="dbKey">update keys.</param>
        /// <returns>updated count</returns>
        public int Update(Hashtable dbKey)
        {
            // The one-argument form always mirrors the value to the component side.
            return Update(dbKey, true);
        }

        public int Update(Hashtable dbKey, bool withComponentUpdate)
        {
            string sqlTemplate = "UPDATE Attributes SET AttributeValue='@VAL' WHERE SchemaAttributeNo='@NUM' AND OwnerID='@ID'";
            string sql = DBHandlingUtil.SqlMake(sqlTemplate, dbKey);
            int r = _accessor.Update(sql);

            if (withComponentUpdate)
            {
                MdbComponent compHandler = new MdbComponent(this._accessor);
                int no = 0;
                // When @NUM is not an integer, TryParse leaves no at 0. For example, "12a" gives
                // 0, and the component side is then updated for schema number 0.
                int.TryParse(dbKey["@NUM"].ToString(), out no);
                ((IDbComponent)compHandler).UpdateAttributeValue(dbKey["@ID"].ToString(), no, dbKey["@VAL"].ToString());
            }
            return r;
        }
        #endregion

        #region Insert
        /// <summary>
        /// Insert.
        /// </summary>
        /// <param name="dbKey">insert keys.</param>
        /// <returns>inserted count.</returns>
        public int Insert(Hashtable dbKey)
        {
            return Insert(dbKey, true);
        }

        /// <summary>
        /// Insert.
        /// </summary>
        /// <param name="dbKey">insert keys</param>
        /// <param name="withComponentUpdate">whether update replication key in ComponentTable or not.</param>
        /// <returns>updated count.</returns>
        public int Insert(Hashtable dbKey, bool withComponentUpdate)
        {
            // The explicit column list lets the VALUES order differ from the table's column order.
            // The keys are the same three used by Update.
            string sqlTemplate = "INSERT INTO Attributes (AttributeValue,SchemaAttributeNo,OwnerID) VALUES ('@VAL','@NUM','@ID')";
            string sql = DBHandlingUtil.SqlMake(sqlTemplate, dbKey);
            int r = _accessor.Insert(sql);

            // Mirrors by schema number, the same way the Update overload does.
            if (withComponentUpdate)
            {
                MdbComponent compHandler = new MdbComponent(this._accessor);
                int no = 0;
                int.TryParse(dbKey["@NUM"].ToString(), out no);
                ((IDbComponent)compHandler).UpdateAttributeValue(dbKey["@ID"].ToString(), no, dbKey["@VAL"].ToString());
            }
            return r;
        }
        #endregion

		#region UploadDocumentInsert_10
		/// <summary>
		/// UploadDocumentInsert_10.
		/// </summary>
		/// <param name="InsertKey">insert keys.</param>
		/// <returns>inserted count.</returns>
		public int UploadDocumentInsert_10(Hashtable InsertKey)
		{
			// With no column list, the three values are matched by position to the Attributes
			// columns in table order. Unlike the update variant, this insert does not mirror the
			// value to the component side.
			string sql_3 = @"
insert into Attributes values ('@ownerId', 10, '@value')";
			sql_3 = DBHandlingUtil.SqlMake(sql_3, InsertKey);

			return this._accessor.Insert(sql_3);
		}
		#endregion UploadDocumentInsert_10

		#region UploadDocumentUpdate_10
		/// <summary>
		/// UploadDocumentUpdate_10.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_10(Hashtable updateKey)
		{
			// The one-argument form always mirrors the value to the component side.
			return UploadDocumentUpdate_10(updateKey, true);
		}

		/// <summary>
		/// UploadDocumentUpdate_10.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <param name="withComponentUpdate">whether update replication key in ComponentTable or not.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_10(Hashtable updateKey, bool withComponentUpdate)
		{
			// Changes only an existing SchemaAttributeNo 10 row. If the owner has none, the count
			// is 0 and nothing is inserted.
			string sql = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 10";
			sql = DBHandlingUtil.SqlMake(sql, updateKey);

			int r = this._accessor.Update(sql);
			// The component side receives the value under ComponentsConst.SCHEMA_STATUS, the
			// constant this method pairs with number 10.
			if (withComponentUpdate)
			{
				MdbComponent compHandler = new MdbComponent(this._accessor);
				((IDbComponent)compHandler).UpdateAttributeValue(updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_STATUS, updateKey["@value"].ToString());
			}
			return r;
		}
		#endregion UploadDocumentUpdate_10

		#region UploadDocumentDelete_10
		/// <summary>
		/// UploadDocumentDelete_10.
		/// </summary>
		/// <param name="deleteKey">delete keys.</param>
		/// <returns>deleted count.</returns>
		public int UploadDocumentDelete_10(Hashtable deleteKey)
		{
			// Deletes without calling the component side, unlike UploadDocumentDelete_12 and
			// UploadDocumentDelete_13.
			string sql = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 10";
			sql = DBHandlingUtil.SqlMake(sql, deleteKey);

			return this._accessor.Delete(sql);
		}
		#endregion UploadDocumentDelete_10

		#region UploadDocumentInsert_11
		/// <summary>
		/// UploadDocumentInsert_11.
		/// </summary>
		/// <param name="InsertKey">insert keys.</param>
		/// <returns>inserted count.</returns>
		public int UploadDocumentInsert_11(Hashtable InsertKey)
		{
			// Uses positional VALUES like UploadDocumentInsert_10, here with schema number 11 and
			// no component update.
			string sql_3 = @"
insert into Attributes values ('@ownerId', 11, '@value')";
			sql_3 = DBHandlingUtil.SqlMake(sql_3, InsertKey);

			return this._accessor.Insert(sql_3);
		}
		#endregion UploadDocumentInsert_11

		#region UploadDocumentUpdate_11
		/// <summary>
		/// UploadDocumentUpdate_11.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_11(Hashtable updateKey)
		{
			return UploadDocumentUpdate_11(updateKey, true);
		}

		/// <summary>
		/// UploadDocumentUpdate_11.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <param name="withComponentUpdate">whether update replication key in ComponentTable or not.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_11(Hashtable updateKey, bool withComponentUpdate)
		{
			string sql = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 11";
			sql = DBHandlingUtil.SqlMake(sql, updateKey);

			int r = this._accessor.Update(sql);
			// The component side receives the value under ComponentsConst.SCHEMA_DUE, the constant
			// this method pairs with number 11.
			if (withComponentUpdate)
			{
				MdbComponent compHandler = new MdbComponent(this._accessor);
				((IDbComponent)compHandler).UpdateAttributeValue(updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_DUE, updateKey["@value"].ToString());
			}
			return r;
		}
		#endregion UploadDocumentUpdate_11

		#region UploadDocumentDelete_11
		/// <summary>
		/// UploadDocumentDelete_11.
		/// </summary>
		/// <param name="deleteKey">delete keys.</param>
		/// <returns>deleted count.</returns>
		public int UploadDocumentDelete_11(Hashtable deleteKey)
		{
			string sql = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 11";
			sql = DBHandlingUtil.SqlMake(sql, deleteKey);

			return this._accessor.Delete(sql);
		}
		#endregion UploadDocumentDelete_11

		#region UploadDocumentInsert_12
		/// <summary>
		/// UploadDocumentInsert_12.
		/// </summary>
		/// <param name="InsertKey">insert keys.</param>
		/// <returns>inserted count.</returns>
		public int UploadDocumentInsert_12(Hashtable InsertKey)
		{
			// Uses positional VALUES like UploadDocumentInsert_10, here with schema number 12 and
			// no component update.
			string sql_3 = @"
insert into Attributes values ('@ownerId', 12, '@value')";
			sql_3 = DBHandlingUtil.SqlMake(sql_3, InsertKey);

			return this._accessor.Insert(sql_3);
		}
		#endregion UploadDocumentInsert_12

		#region UploadDocumentUpdate_12
		/// <summary>
		/// UploadDocumentUpdate_12.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_12(Hashtable updateKey)
		{
			return UploadDocumentUpdate_12(updateKey, true);
		}

		/// <summary>
		/// UploadDocumentUpdate_12.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <param name="withComponentUpdate">whether update replication key in ComponentTable or not.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_12(Hashtable updateKey, bool withComponentUpdate)
		{
			string sql = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 12";
			sql = DBHandlingUtil.SqlMake(sql, updateKey);

			int r = this._accessor.Update(sql);
			// The component side receives the value under ComponentsConst.SCHEMA_START, the
			// constant this method pairs with number 12.
			if (withComponentUpdate)
			{
				MdbComponent compHandler = new MdbComponent(this._accessor);
				((IDbComponent)compHandler).UpdateAttributeValue(updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_START, updateKey["@value"].ToString());
			}
			return r;
		}
		#endregion UploadDocumentUpdate_12

		#region UploadDocumentDelete_12
		/// <summary>
		/// UploadDocumentDelete_12.
		/// </summary>
		/// <param name="deleteKey">delete keys.</param>
		/// <returns>deleted count.</returns>
		public int UploadDocumentDelete_12(Hashtable deleteKey)
		{
			string sql = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 12";
			sql = DBHandlingUtil.SqlMake(sql, deleteKey);

			int r = this._accessor.Delete(sql);

			// ClearBlankScheduleStartTime runs after the delete on every call, with no flag to
			// skip it. The (string) cast throws InvalidCastException if the @ownerId entry holds a
			// non-string value, and passes null through.
			MdbComponent comp = new MdbComponent(this._accessor);
			((IDbComponent)comp).ClearBlankScheduleStartTime((string)deleteKey["@ownerId"]);

			return r;
		}
		#endregion UploadDocumentDelete_12

		#region UploadDocumentInsert_13
		/// <summary>
		/// UploadDocumentInsert_13.
		/// </summary>
		/// <param name="InsertKey">insert keys.</param>
		/// <returns>inserted count.</returns>
		public int UploadDocumentInsert_13(Hashtable InsertKey)
		{
			// Uses positional VALUES like UploadDocumentInsert_10, here with schema number 13 and
			// no component update.
			string sql_3 = @"
insert into Attributes values ('@ownerId', 13, '@value')";
			sql_3 = DBHandlingUtil.SqlMake(sql_3, InsertKey);

			return this._accessor.Insert(sql_3);
		}
		#endregion UploadDocumentInsert_13

		#region UploadDocumentUpdate_13
		/// <summary>
		/// UploadDocumentUpdate_13.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_13(Hashtable updateKey)
		{
			return UploadDocumentUpdate_13(updateKey, true);
		}

		/// <summary>
		/// Upload Document Update.
		/// </summary>
		/// <param name="updateKey">update keys.</param>
		/// <param name="withComponentUpdate">whether update replication key in ComponentTable or not.</param>
		/// <returns>updated count.</returns>
		public int UploadDocumentUpdate_13(Hashtable updateKey, bool withComponentUpdate)
		{
			string sql = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 13";
			sql = DBHandlingUtil.SqlMake(sql, updateKey);

			int r = this._accessor.Update(sql);
			// The component side receives the value under ComponentsConst.SCHEMA_END, the constant
			// this method pairs with number 13.
			if (withComponentUpdate)
			{
				MdbComponent compHandler = new MdbComponent(this._accessor);
				((IDbComponent)compHandler).UpdateAttributeValue(updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_END, updateKey["@value"].ToString());
			}
			return r;
		}
		#endregion UploadDocumentUpdate_13

		#region UploadDocumentDelete_13
		/// <summary>
		/// UploadDocumentDelete_13.
		/// </summary>
		/// <param name="deleteKey">delete keys.</param>
		/// <returns>deleted count.</returns>
		public int UploadDocumentDelete_13(Hashtable deleteKey)
		{
			string sql = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 13";
			sql = DBHandlingUtil.SqlMake(sql, deleteKey);

			int r = this._accessor.Delete(sql);

			// As in UploadDocumentDelete_12, the component call always follows the delete, here
			// ClearBlankScheduleEndTime.
			MdbComponent comp = new MdbComponent(this._accessor);
			((IDbComponent)comp).ClearBlankScheduleEndTime((string)deleteKey["@ownerId"]);

			return r;
		}
		#endregion UploadDocumentDelete_13

		#region DeleteDocumentInternal
		/// <summary>
		/// DeleteDocumentInternal.
		/// </summary>
		/// <param name="deleteKey">delete keys.</param>
		/// <returns>deleted count.</returns>
		public int DeleteDocumentInternal(Hashtable deleteKey)
		{
			// Removes every attribute the owner has. The key here is @documentId, not @ownerId.
			string sql = @"
delete from Attributes where OwnerId = '@documentId'";
			sql = DBHandlingUtil.SqlMake(sql, deleteKey);

			return this._accessor.Delete(sql);
		}
		#endregion DeleteDocumentInternal

		#region GetAllAttributeValue
		/// <summary>
		/// GetAllAttributeValue.
		/// </summary>
		/// <param name="objectType">target.</param>
		/// <param name="attibuteName">attribute name.</param>
		/// <returns>attribute values.</returns>
		public IList<string> GetAllAttributeValue(string objectType, string attibuteName)
		{
			IList<string> result = new List<string>();

			string sql = @"SELECT DISTINCT Attributes.AttributeValue 
                  FROM Attributes, Schemas 
                  WHERE Attributes.SchemaAttributeNo = Schemas.SchemaAttributeNo 
                  AND Schemas.SchemaName = '{0}' 
                  AND Schemas.AttributeName = @AttributeName";

			// objectType is compared case-sensitively, so "folder" or null throws
			// ArgumentException. The chosen type's FullName becomes the schema name.
			Type tp = null;
			if ("Folder".Equals(objectType))
			{
				tp = typeof(Folder);
			}
			else if ("Component".Equals(objectType))
			{
				tp = typeof(Component);
			}
			else if ("Document".Equals(objectType))
			{
				tp = typeof(Document);
			}
			else
			{
				throw new ArgumentException("objectType");
			}
			string schemaName = tp.FullName;//Fenvilin.VSDD.Components.Component or Fenvilin.VSDD.Components.Folder or Fenvilin.VSDD.Components.Document

			// The schema name is formatted into the SQL text, while the attribute name is bound as
			// the @AttributeName parameter. A null attribute name is sent as an empty string.
			sql = string.Format(sql, schemaName);
			var dic = new Dictionary<string, object>();
			dic.Add("@AttributeName", attibuteName ?? string.Empty);
			// The using block disposes the reader after the loop, even if Read or GetValue throws.
			using (VSDDDataReader reader = this._accessor.Select(sql, dic))
			{
				while (reader.Read())
				{
					object o = reader.GetValue("AttributeValue");
					// Null values are left out. DISTINCT in the query means each remaining value
					// is added once.
					if (o != null)
					{
						string value = o.ToString();
						result.Add(value);
					}
				}
			}
			return result;
		}
		#endregion GetAllAttributeValue

		#region LoadComponentDeletePath
		/// <summary>
		/// LoadComponentDeletePath.
		/// </summary>
		/// <param name="selKey">select keys.</param>
		/// <returns>VSDDDataReader</returns>
		public VSDDDataReader LoadComponentDeletePath(Hashtable selKey)
		{
			// Finds the SchemaAttributeNo 1 attribute of the component's parent by matching the
			// component's ParentID to the attribute's OwnerID. If the parent has no such row, the
			// reader is empty.
			string sql = @"
SELECT A.OwnerID, A.SchemaAttributeNo, A.AttributeValue
FROM COMPONENTS C, ATTRIBUTES A
WHERE
	C.ComponentID = '@ComponentID'
	AND A.SchemaAttributeNo = 1
	AND C.ParentID = A.OwnerID
";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}
		#endregion LoadComponentDeletePath

		#region LoadTrashFolderComponentID
		/// <summary>
		/// LoadTrashFolderComponentID.
		/// </summary>
		/// <param name="selKey">con.</param>
		/// <returns>VSDDDataReader</returns>
		public VSDDDataReader LoadTrashFolderComponentID(Hashtable selKey)
		{
			// Returns the child components of @FolderID, but only when that folder owns a
			// SchemaAttributeNo 1 row; otherwise the reader is empty.
			string sql = @"
SELECT C.ComponentID
FROM COMPONENTS C, ATTRIBUTES A
WHERE
	A.OwnerID = '@FolderID'
	AND A.SchemaAttributeNo = 1
	AND C.ParentID = A.OwnerID
";
			sql = DBHandlingUtil.SqlMake(sql, selKey);
			return this._accessor.Select(sql);
		}
		#endregion LoadTrashFolderComponentID

		#region GetMachineNameValue
		/// <summary>
		/// GetMachineNameValue.
		/// </summary>
		/// <param name="targetMode">target.</param>
		/// <returns>VSDDDataReader</returns>
		public VSDDDataReader GetMachineNameValue(DXDisplayTarget targetMode)
		{
			string sql = @"SELECT
	PartProcessing.MachineName
FROM
	Components INNER JOIN PartProcessing ON (
        Components.ComponentID = PartProcessing.ComponentID AND 
        (PartProcessing.MachineName IS NOT NULL AND PartProcessing.MachineName <> ''))
";
			// There are three cases. Assy keeps only the PartProcessing names of ASSY components.
			// Part keeps those of non-ASSY components and appends the SchemaAttributeNo 9 values.
			// Any other target appends those values to all PartProcessing names. UNION ALL keeps
			// duplicates, so one name can appear many times.
			if (targetMode == DXDisplayTarget.Assy)
			{
				sql += @"
WHERE
	Components.Type = 'ASSY'
";
			}
			else
			{
				if (targetMode == DXDisplayTarget.Part)
				{
					sql += @"
WHERE
	Components.Type <> 'ASSY'
";
				}

				// The appended SELECT has no type filter, so SchemaAttributeNo 9 values of every
				// component, ASSY ones included, are returned for Part and for other targets.
				sql += @"
UNION ALL
SELECT
	Attributes.AttributeValue as MachineName
FROM
	Components INNER JOIN Attributes  ON (Components.ComponentID = Attributes.OwnerID AND (Attributes.AttributeValue IS NOT NULL AND Attributes.AttributeValue <> ''))
WHERE
    Attributes.SchemaAttributeNo = 9";
			}
			return this._accessor.Select(sql);
		}
		#endregion GetMachineNameValue

		#region ClearBlankScheduleResult
		/// <summary>
		/// ClearBlankScheduleResult.
		/// </summary>
		/// <param name="componentId">componentId.</param>
		public void ClearBlankScheduleResult(string componentId)
		{
			// Removes the rows for 12 and 13 first, then sets row 10 to '0'. If the owner has no
			// row 10, the update changes nothing and no row is created.
			string sql1 = @"
DELETE FROM Attributes WHERE SchemaAttributeNo IN (12,13) AND OwnerID='@ComponentID'
";
			// One key table serves both statements, since each uses only @ComponentID.
			Hashtable selKey = new Hashtable {
				{ "@ComponentID", componentId }
			};
			string delSql = DBHandlingUtil.SqlMake(sql1, selKey);
			// The counts from both statements are discarded, and the method returns nothing.
			this._accessor.Delete(delSql);

			string sql2 = @"
UPDATE Attributes SET AttributeValue='0' WHERE SchemaAttributeNo=10 AND OwnerID='@ComponentID'
";
			string updSql = DBHandlingUtil.SqlMake(sql2, selKey);
			this._accessor.Update(updSql);
		}
		#endregion ClearBlankScheduleResult

	}
}
