/*
 * Reads and writes component attribute values in SQL Server through the shared SqlServerAccessor.
 * Each method builds SQL text with '@' markers, has DBHandlingUtil.SqlMake fill them from the
 * given Hashtable, and runs the result as a select, insert, update or delete. Attributes rows are
 * keyed by OwnerID and SchemaAttributeNo, and attribute names are reached by joining Schemas. Many
 * write methods have a flag that defaults to true in the one-argument overload. When it is set,
 * the same value is also written onto the owning component through a SqlServerComponent built on
 * the same accessor, after the Attributes statement has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using log4net;

using Fenvilin.VSDD.Components;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// Databese衣錣 Attribute
    /// shared Attributes Table ぷ挬イ矪瞶碞
    /// 玡虫挬イ矪瞶碞猭 SchemasTableぐ
    /// まMAdd(Attribute)矪瞶碞
    /// join Chemas.Name = Attribute.SuchemaNametrue
    /// </summary>
    /// SqlServerDb
    public class SqlServerAttribute : IDbAttribute, IDbHandling
    {
        /// <summary>
        /// Runs every statement in this class, and is also handed to each SqlServerComponent
        /// created for the component mirror step.
        /// </summary>
        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get
            {
                return _accessor;
            }
            set
            {
                // The cast throws InvalidCastException for any IDbAccessor that is not a
                // SqlServerAccessor; null is stored as is.
                _accessor = (SqlServerAccessor)value;
            }
        }

        public SqlServerAttribute(SqlServerAccessor access)
        {
            this._accessor = access;
        }

        #region IDbAttribute 

        /// <summary>
        /// 玱絑
        /// @param
        ///     ComponentIDCsvablet
        /// @return
        ///     Components
        /// </summary>
        public VSDDDataReader fillComponentWithAttributes(Hashtable selKey)
        {
            // The LEFT OUTER JOIN gives one row per component and attribute pair. A component with
            // no attributes still gives one row, with null AttributeName and AttributeValue. For
            // example, a component with three attributes yields three rows that repeat the
            // component columns. The ORDER BY keeps the rows of one component together, sorted by
            // attribute name, so a reader can group them by watching ComponentID change.
            string strQuery = @"SELECT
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

            // selKey supplies the id list for the IN marker; an id with no Components row simply
            // produces no rows.
            strQuery = DBHandlingUtil.SqlMake(strQuery, selKey);

            return _accessor.Select(strQuery);
        }

        /// <summary>
        /// 玱絑
        /// @param
        ///     ComponentIDCsvablet
        /// @return
        ///     ComponentsData[].
        ///         Components.Key
        ///         Components.Name
        ///         Components.Comment
        ///         Attribute.Hashtable
        /// </summary>
        public VSDDDataReader fillComponentWithAttributesCsv(Hashtable selKey)
        {
            StringBuilder sb = new StringBuilder();

            // Unlike fillComponentWithAttributes, the same id list also filters the inner
            // Attributes subquery, so only attributes of the requested owners are joined. There is
            // no ORDER BY, so rows of one component are not guaranteed to be adjacent.
            sb.Append(@"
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
    c.ComponentID IN ([@strIds])");

            string strQuery = DBHandlingUtil.SqlMake(sb.ToString(), selKey);

            return _accessor.Select(strQuery);
        }
        /// <summary>
        /// uSchemaNamevf
        /// @param
        ///     AttributeCsvablet
        /// @return
        ///     int
        /// </summary>
        public int DeleteSchemaName(Hashtable delKey)
        {
            // Removes that attribute's values for every owner at once; the Schemas row itself is
            // kept.
            string strQuery =
@"
delete A from Attributes as A, Schemas as S
where A.SchemaAttributeNo = S.SchemaAttributeNo
  and S.SchemaName = '@schemaName'
  and S.AttributeName = '@attributeName'";

            strQuery = DBHandlingUtil.SqlMake(strQuery, delKey);

            return _accessor.Delete(strQuery);
        }

        /// <summary>
        /// uSchemaDef.Schemaname|vf
        /// @param
        ///     AttributeDataSetableset
        /// @return
        ///     int
        /// </summary>
        public int DeleteSchema(Hashtable delKey)
        {
            // Like DeleteSchemaName, but matches every attribute name under the schema.
            string strQuery =
@"
delete A from Attributes as A, Schemas as S
where A.SchemaAttributeNo = S.SchemaAttributeNo
  and S.SchemaName = '@schemaName'";

            strQuery = DBHandlingUtil.SqlMake(strQuery, delKey);

            return _accessor.Delete(strQuery);
        }

        /// <summary>
        /// AttributeTableすSchemaAttributeファ@Аи| true
        /// @param
        ///     None
        /// @return
        ///     None
        /// </summary>
        public int DeleteAllSchemas()
        {
            // Empties the whole Attributes table for every owner and schema; Schemas is left
            // untouched.
            string strQuery = "delete from Attributes";

            return _accessor.Delete(strQuery);
        }

        /// <summary>
        /// Component矪瞶碞
        /// @param
        ///     ComponentIDable
        /// @return
        ///     int
        /// </summary>
        public int DeleteComponentInternal(Hashtable selKey)
        {
            // Removes every attribute of each owner in the id list, whatever schema it belongs to.
            string strQuery = @"
delete from Attributes where
OwnerID in ([@AttriOwnerQuueryIn])";
            strQuery = DBHandlingUtil.SqlMake(strQuery, selKey);

            return _accessor.Delete(strQuery);
        }

        #endregion

        /// <summary>
        /// Attribute歌マCsvable矪瞶碞
        /// @param
        ///     AttributeDatatablKeyтName
        ///                   valuIgnoreCase
        /// @return
        ///     int
        /// @retval
        ///     >0: 矪瞶碞た
        ///     =0:
        ///     <0:\
        /// </summary>
        public int CreateAttributeInternalInsert(Hashtable insertKey)
        {
            // The one-argument form always mirrors the value onto the component.
            return CreateAttributeInternalInsert(insertKey, true);
        }

        public int CreateAttributeInternalInsert(Hashtable insertKey, bool withComponentUpdate)
        {
            // INSERT ... SELECT takes SchemaAttributeNo from Schemas. If no Schemas row matches
            // the schema and attribute names, nothing is inserted and the count is 0; each
            // matching Schemas row inserts one attribute.
            string strQuery = @"
insert into Attributes (OwnerID, SchemaAttributeNo, AttributeValue)
select '@ownerId', S.SchemaAttributeNo, '@value'
from Schemas as S
where S.SchemaName = '@schemaName' and S.AttributeName = '@attributeName'";
            strQuery = DBHandlingUtil.SqlMake(strQuery, insertKey);

            int result = _accessor.Insert(strQuery);

            // The mirror step runs even when the insert added no row. insertKey must hold
            // "@ownerId", "@attributeName" and "@value"; a missing key makes the Hashtable indexer
            // return null and ToString throw NullReferenceException after the insert has already
            // run.
            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                dbComponent.UpdateAttributeValue(insertKey["@ownerId"].ToString(),
                    insertKey["@attributeName"].ToString(), insertKey["@value"].ToString());
            }

            return result;
        }

        /// <summary>
        /// Attribute歌マCsvable矪瞶碞
        /// @param
        ///     AttributeDatatablKeyтName
        ///                   valuIgnoreCase
        /// @return
        ///     VSDDDataReader
        /// </summary>
        public VSDDDataReader CreateAttributeInternalSelect(Hashtable selKey)
        {
            // Returns the attribute name when the schema and attribute pair exists in Schemas; an
            // empty reader means the pair is not defined.
            string strQuery = @"
select AttributeName from Schemas
where SchemaName = '@schemaName' and AttributeName = '@attributeName'";
            strQuery = DBHandlingUtil.SqlMake(strQuery, selKey);
            return _accessor.Select(strQuery);
        }

        /// <summary>
        /// FolderTableぃ叨hVn真屬徺(SchemaName='Folder'しタ)Attribute
        /// ㄓL肈uON Schemas.SchemaAttributeNo = Attributes.SchemaAttributeNoBかㄏノ
        /// @param
        ///     Attributesablet
        ///                 OwnerIDwCсName(Dictionary<string, string>)
        /// @return
        ///     int
        /// </summary>
        public int DeleteForAttributeFolder(Hashtable selKey)
        {
            // Same effect as DeleteComponentInternal, but the id list is read from the
            // "[@strIdList]" marker.
            string strQuery = @"DELETE FROM Attributes WHERE OwnerID IN ( [@strIdList] )";
            strQuery = DBHandlingUtil.SqlMake(strQuery, selKey);
            return _accessor.Delete(strQuery);
        }

        /// <summary>
        /// Attributes|PHashtabletoㄓAttributeNameCAttributeValue
        /// в呎FfsAsql server选ЧfuzecowISchemasたrm亲Schemas掸肈Bㄏノ
        /// Attributes.SchemaAttributeNoBSchemas.SchemaAttributeNoNwBㄏノ矪瞶眉hㄓ
        /// s崩Schemasn╜wSЪSchemaAttributeNoT禠
        /// 挡SchemaAttributeNoWゲウ|@ё跑,
        /// 狠埃攻WSchemasAttributeだ叨wB挡SchemasAttributeator涛ゲウ
        /// mkiHYAttributesA逼AㄓXSchemaAttributeNoA
        /// ㄐロ` load attributes(SchemaAttributeNo=1)
        /// vC., SchemasmAXrAA|pG`load attributes`,                                                                  `
        /// SchemaAttributeNoэ`1`A呎Fs`load attributes(1)`,
        /// `1`SchemaAttributeNoAㄓSchemas `
        /// template,memberattribute,COMPONENTTYPE,etc. `мㄨIㄆ拜漱ㄧ计Юtて傻矪
        /// template,memberattribute ....,
        /// load attributes({''template'',''memberattribute''] 腹`SchemaAttributeNoぐ
        /// A逼h惠T莉X`load attributes('template','memberattribute')`,
        /// SchemaAttributeNoAㄓSchemasヘ邯`template`,`memberattribute`\r獺,
        /// `Schemas塆翩臣い锘`Schemasタ斐妓啻
        ///
        /// @param
        ///     OwnerIDх父т鸭AttributeName歆ヘㄓ
        /// @return
        ///     VSDDDataReader
        /// </summary>
        public VSDDDataReader LoadAttributes(Hashtable selKey)
        {
            // Inner join: an attribute row whose SchemaAttributeNo has no Schemas row is left out
            // of the result.
            string strQuery = @"
select S.AttributeName as AttributeName, A.AttributeValue as AttributeValue
from Schemas as S, Attributes as A
where S.SchemaAttributeNo = A.SchemaAttributeNo
  and A.OwnerID = '@ownerId'";
            strQuery = DBHandlingUtil.SqlMake(strQuery, selKey);
            return _accessor.Select(strQuery);
        }

        /// <summary>
        /// AttributeDatatableс UpdateA
        /// @param
        ///     AttributeDatatable, component row
        ///                   valuIgnoreCase
        /// @return
        ///     tablе hIgnoreCase
        /// @retval
        ///     True  : 矪瞶碞た
        ///     False : 
        /// </summary>
        public int UpdateAttribute(Hashtable updData)
        {
            // The one-argument form always mirrors the value onto the component.
            return UpdateAttribute(updData, true);
        }

        public int UpdateAttribute(Hashtable updData, bool withComponentUpdate)
        {
            // The attribute is matched by names through Schemas. If the owner has no such row,
            // nothing is updated or inserted and the result is 0, but the component mirror below
            // still runs.
            string strQuery = @"
update A
set A.AttributeValue = '@value'
from Attributes as A, Schemas as S
where A.OwnerID = '@ownerId'
and A.SchemaAttributeNo = S.SchemaAttributeNo
and S.SchemaName = '@schemaName' and S.AttributeName = '@attributeName'";
            strQuery = DBHandlingUtil.SqlMake(strQuery, updData);
            int result = _accessor.Update(strQuery);

            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                dbComponent.UpdateAttributeValue(updData["@ownerId"].ToString(),
                    updData["@attributeName"].ToString(), updData["@value"].ToString());
            }

            return result;

        }

        /// <summary>
        /// Attribute歌またnс
        /// @param
        ///     AttributeDatatablKeyтName
        ///                   valuIgnoreCase
        /// @return
        ///     intn緇
        /// @retval
        ///     1 : Ч\
        ///     0 : ヘL歆ナ
        ///     -1: \~  
        /// </summary>
        public int DeleteAttribute(Hashtable delKey)
        {
            string strQuery =
            @"
delete A from Attributes as A, Schemas as S
where A.OwnerID = '@ownerId'
and A.SchemaAttributeNo = S.SchemaAttributeNo
and S.SchemaName = '@schemaName'
and S.AttributeName = '@attributeName'";
            strQuery = DBHandlingUtil.SqlMake(strQuery, delKey);
            // The delete is sent through the accessor's Update call; the returned int is whatever
            // that call reports for the statement.
            return _accessor.Update(strQuery);

        }


        public int Update(Hashtable dbKey)
        {
            return Update(dbKey, true);
        }

        public int Update(Hashtable dbKey, bool withComponentUpdate)
        {
            // Addresses the row directly by SchemaAttributeNo rather than by names; dbKey uses the
            // keys "@VAL", "@NUM" and "@ID".
            string strQuery = @"UPDATE Attributes SET AttributeValue='@VAL' WHERE SchemaAttributeNo='@NUM' AND OwnerID='@ID'";

            strQuery = DBHandlingUtil.SqlMake(strQuery, dbKey);

            int result = _accessor.Update(strQuery);

            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                int schemaAttributeNo = 0;
                // If "@NUM" is not an integer string, TryParse leaves 0 and the component is
                // updated with schema number 0; "10" gives 10.
                int.TryParse(dbKey["@NUM"].ToString(), out schemaAttributeNo);
                dbComponent.UpdateAttributeValue(dbKey["@ID"].ToString(), schemaAttributeNo, dbKey["@VAL"].ToString());
            }

            return result;
        }

        public int Insert(Hashtable dbKey)
        {
            return Insert(dbKey, true);
        }

        public int Insert(Hashtable dbKey, bool withComponentUpdate)
        {
            // Uses the same keys as Update, and mirrors onto the component through the same
            // numeric path.
            string strQuery = @"INSERT INTO Attributes (AttributeValue,SchemaAttributeNo,OwnerID) VALUES ('@VAL','@NUM','@ID')";

            strQuery = DBHandlingUtil.SqlMake(strQuery, dbKey);

            int result = _accessor.Insert(strQuery);

            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                int schemaAttributeNo = 0;
                int.TryParse(dbKey["@NUM"].ToString(), out schemaAttributeNo);
                dbComponent.UpdateAttributeValue(dbKey["@ID"].ToString(), schemaAttributeNo, dbKey["@VAL"].ToString());
            }

            return result;

        }

        /// <summary>
        /// ファロA
        /// @param
        ///     т鸭骘h计虫ㄏノ
        ///     OwnerIDwDocumnt.DocumentID ;A
        /// @return
        ///     tぃㄏノ
        /// </summary>
        public int UploadDocumentInsert_10(Hashtable InsertKey)
        {
            // The VALUES list names no columns, so it relies on the Attributes column order
            // OwnerID, SchemaAttributeNo, AttributeValue, the order named in
            // CreateAttributeInternalInsert. None of the numbered insert variants mirror onto the
            // component.
            string strQuery = @"
insert into Attributes values ('@ownerId', 10, '@value')";
            strQuery = DBHandlingUtil.SqlMake(strQuery, InsertKey);
            return _accessor.Insert(strQuery);
        }

        public int UploadDocumentUpdate_10(Hashtable updateKey)
        {
            return UploadDocumentUpdate_10(updateKey, true);
        }

        public int UploadDocumentUpdate_10(Hashtable updateKey, bool withComponentUpdate)
        {
            string strQuery = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 10";
            strQuery = DBHandlingUtil.SqlMake(strQuery, updateKey);

            int result = _accessor.Update(strQuery);

            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                // Number 10 is mirrored under ComponentsConst.SCHEMA_STATUS; the _11, _12 and _13
                // variants pair 11, 12 and 13 with SCHEMA_DUE, SCHEMA_START and SCHEMA_END.
                dbComponent.UpdateAttributeValue(
                    updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_STATUS, updateKey["@value"].ToString());
            }

            return result;
        }

        public int UploadDocumentDelete_10(Hashtable deleteKey)
        {
            // The _10 and _11 deletes only remove the attribute row; the _12 and _13 deletes also
            // clear a value on the component.
            string strQuery = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 10";
            strQuery = DBHandlingUtil.SqlMake(strQuery, deleteKey);
            return _accessor.Delete(strQuery);
        }

        public int UploadDocumentInsert_11(Hashtable InsertKey)
        {
            string strQuery = @"
insert into Attributes values ('@ownerId', 11, '@value')";
            strQuery = DBHandlingUtil.SqlMake(strQuery, InsertKey);
            return _accessor.Insert(strQuery);
        }

        public int UploadDocumentUpdate_11(Hashtable updateKey)
        {
            return UploadDocumentUpdate_11(updateKey, true);
        }

        public int UploadDocumentUpdate_11(Hashtable updateKey, bool withComponentUpdate)
        {
            string strQuery = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 11";
            strQuery = DBHandlingUtil.SqlMake(strQuery, updateKey);

            int result = _accessor.Update(strQuery);

            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                dbComponent.UpdateAttributeValue(
                    updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_DUE, updateKey["@value"].ToString());
            }

            return result;
        }

        public int UploadDocumentDelete_11(Hashtable deleteKey)
        {
            string strQuery = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 11";
            strQuery = DBHandlingUtil.SqlMake(strQuery, deleteKey);
            return _accessor.Delete(strQuery);
        }

        public int UploadDocumentInsert_12(Hashtable InsertKey)
        {
            string strQuery = @"
insert into Attributes values ('@ownerId', 12, '@value')";
            strQuery = DBHandlingUtil.SqlMake(strQuery, InsertKey);
            return _accessor.Insert(strQuery);
        }

        public int UploadDocumentUpdate_12(Hashtable updateKey)
        {
            return UploadDocumentUpdate_12(updateKey, true);
        }

        public int UploadDocumentUpdate_12(Hashtable updateKey, bool withComponentUpdate)
        {
            string strQuery = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 12";
            strQuery = DBHandlingUtil.SqlMake(strQuery, updateKey);

            int result = _accessor.Update(strQuery);

            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                dbComponent.UpdateAttributeValue(
                    updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_START, updateKey["@value"].ToString());
            }

            return result;
        }

        public int UploadDocumentDelete_12(Hashtable deleteKey)
        {
            string strQuery = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 12";
            strQuery = DBHandlingUtil.SqlMake(strQuery, deleteKey);
            int rtn = _accessor.Delete(strQuery);

            IDbComponent dbComponent = new SqlServerComponent(_accessor);
            // Runs after the delete whatever its count. The cast throws InvalidCastException when
            // "@ownerId" holds a non-string value.
            dbComponent.ClearBlankScheduleStartTime((string)deleteKey["@ownerId"]);

            return rtn;
        }

        public int UploadDocumentInsert_13(Hashtable InsertKey)
        {
            string strQuery = @"
insert into Attributes values ('@ownerId', 13, '@value')";
            strQuery = DBHandlingUtil.SqlMake(strQuery, InsertKey);
            return _accessor.Insert(strQuery);
        }

        public int UploadDocumentUpdate_13(Hashtable updateKey)
        {
            return UploadDocumentUpdate_13(updateKey, true);
        }

        public int UploadDocumentUpdate_13(Hashtable updateKey, bool withComponentUpdate)
        {
            string strQuery = @"
update Attributes set AttributeValue = '@value' where OwnerID = '@ownerId' and SchemaAttributeNo = 13";
            strQuery = DBHandlingUtil.SqlMake(strQuery, updateKey);
            int result = _accessor.Update(strQuery);

            if (withComponentUpdate == true)
            {
                // v┮Componentow
                IDbComponent dbComponent = new SqlServerComponent(_accessor);
                dbComponent.UpdateAttributeValue(
                    updateKey["@ownerId"].ToString(), ComponentsConst.SCHEMA_END, updateKey["@value"].ToString());
            }

            return result;
        }

        public int UploadDocumentDelete_13(Hashtable deleteKey)
        {
            string strQuery = @"
delete from Attributes where OwnerID = '@ownerId' and SchemaAttributeNo = 13";
            strQuery = DBHandlingUtil.SqlMake(strQuery, deleteKey);
            int rtn = _accessor.Delete(strQuery);

            IDbComponent dbComponent = new SqlServerComponent(_accessor);
            // Same pattern as UploadDocumentDelete_12, clearing the end time for number 13.
            dbComponent.ClearBlankScheduleEndTime((string)deleteKey["@ownerId"]);

            return rtn;
        }

        public int DeleteDocumentInternal(Hashtable deleteKey)
        {
            // The key here is "@documentId", not the "@ownerId" used by the other owner-scoped
            // methods.
            string strQuery = @"
delete from Attributes where OwnerID = '@documentId'";
            strQuery = DBHandlingUtil.SqlMake(strQuery, deleteKey);
            return _accessor.Delete(strQuery);
        }

        /// <summary>
        /// hvめシAttributeValue
        /// @param
        ///     objectTypeTFolder,Component,Document [System.Type.FullName]
        ///     attibuteNametっじ歌
        /// @return
        ///     AttributeValue
        /// </summary>
        public IList<string> GetAllAttributeValue(string objectType, string attibuteName)
        {
            IList<string> result = new List<string>();

            string query =
@"SELECT DISTINCT Attributes.AttributeValue 
                  FROM Attributes, Schemas 
                  WHERE Attributes.SchemaAttributeNo = Schemas.SchemaAttributeNo 
                  AND Schemas.SchemaName = '{0}' 
                  AND Schemas.AttributeName = '{1}'";

            Type target = null;
            // Matching is exact and case-sensitive. Any other objectType, including null, throws
            // ArgumentException before any query runs.
            if ("Folder".Equals(objectType))
            {
                target = typeof(Folder);
            }
            else if ("Component".Equals(objectType))
            {
                target = typeof(Component);
            }
            else if ("Document".Equals(objectType))
            {
                target = typeof(Document);
            }
            else
            {
                throw new ArgumentException("objectType");
            }
            // Schemas.SchemaName is compared with the type's full name, namespace included.
            string schemaName = target.FullName; // 兰ゲ

            // Doubling each quote keeps the name inside one SQL string literal, so a'b becomes
            // a''b; null becomes the empty string.
            string safeAttributeName = (attibuteName ?? string.Empty).Replace("'", "''");
            query = string.Format(query, schemaName, safeAttributeName);

            using (VSDDDataReader sqlDataReader = _accessor.Select(query))
            {
                while (sqlDataReader.Read())
                {
                    // DISTINCT returns each value once. Values the reader returns as null are
                    // skipped, and the list is empty when nothing matches.
                    object data = sqlDataReader.GetValue("AttributeValue");
                    if (data != null)
                    {
                        string dataStr = data.ToString();
                        result.Add(dataStr);
                    }
                }
            }

            return result;
        }


        #region вpArchive

        /// <summary>
        /// vnComponent_Id陪ボ0MArchive猔渣f
        /// @param
        ///     vnComponent_Id.
        /// @return
        ///     vn, 陪ボ0MArchiveComponent_Id.
        /// </summary>
        public VSDDDataReader LoadComponentDeletePath(Hashtable selKey)
        {
            // Looks up the component's parent and returns the parent's attribute rows with
            // SchemaAttributeNo 1. No row comes back if the component is missing or its parent has
            // no such attribute.
            string strQuery = @"
SELECT A.OwnerID, A.SchemaAttributeNo, A.AttributeValue
FROM COMPONENTS C, ATTRIBUTES A
WHERE
	C.ComponentID = '@ComponentID'
	AND A.SchemaAttributeNo = 1
	AND C.ParentID = A.OwnerID
";
            strQuery = DBHandlingUtil.SqlMake(strQuery, selKey);
            return _accessor.Select(strQuery);
        }

        /// <summary>
        /// t_LASTDELETEFLDㄏノ艴Component_Id砞
        /// @param
        ///     ㄏノt_LASTDELETEFLDComponent_Id.
        /// @return
        ///     t_LASTDELETEFLD_Component_Id.
        /// </summary>
        public VSDDDataReader LoadTrashFolderComponentID(Hashtable selKey)
        {

            // Returns the children of the folder only when that folder owns a SchemaAttributeNo 1
            // attribute; without one, the reader is empty even if the folder has children.
            string strQuery = @"
SELECT C.ComponentID
FROM COMPONENTS C, ATTRIBUTES A
WHERE
	A.OwnerID = '@FolderID'
	AND A.SchemaAttributeNo = 1
	AND C.ParentID = A.OwnerID
";
            strQuery = DBHandlingUtil.SqlMake(strQuery, selKey);
            return _accessor.Select(strQuery);
        }

        #endregion


        public VSDDDataReader GetMachineNameValue(DXDisplayTarget targetMode)
        {
            // Only PartProcessing rows with a non-null, non-empty MachineName take part in the
            // join.
            string baseQuery = @"SELECT
	PartProcessing.MachineName
FROM
	Components INNER JOIN PartProcessing ON (
        Components.ComponentID = PartProcessing.ComponentID AND 
        (PartProcessing.MachineName IS NOT NULL AND PartProcessing.MachineName <> ''))
";


            // GENERAL_ASSEMBLY keeps only ASSY components and skips the attribute branch entirely.
            if (targetMode == DXDisplayTarget.GENERAL_ASSEMBLY)
            {
                string addWhere = @"
WHERE
	Components.Type = 'ASSY'
";
                baseQuery = baseQuery + addWhere;
            }
            else
            {
                // GENERAL_PART limits the PartProcessing branch to non-ASSY components, while any
                // other mode leaves it unfiltered; both then append the attribute branch.
                if (targetMode == DXDisplayTarget.GENERAL_PART)
                {
                    string addWhere = @"
WHERE
	Components.Type <> 'ASSY'
";
                    baseQuery = baseQuery + addWhere;
                }

                // UNION ALL keeps duplicates, so one machine name can appear many times. This
                // branch takes non-empty SchemaAttributeNo 9 values for components of any type.
                string attributeQuery = @"
UNION ALL
SELECT
	Attributes.AttributeValue as MachineName
FROM
	Components INNER JOIN Attributes  ON (Components.ComponentID = Attributes.OwnerID AND (Attributes.AttributeValue IS NOT NULL AND Attributes.AttributeValue <> ''))
WHERE
    Attributes.SchemaAttributeNo = 9";

                baseQuery = baseQuery + attributeQuery;
            }

            string query = baseQuery;

            return _accessor.Select(query);
        }

        /// <summary>
        /// w惘パGΩタ气お计锘
        /// Γ诀tじGΩ絏ōAGΩ挫m珊瞒
        /// </summary>
        public void ClearBlankScheduleResult(string componentId)
        {
            // For one component, deletes numbers 12 and 13 and then resets number 10 to '0'; both
            // statements are filled from the same key table.
            string strQueryForDel =
@"
DELETE FROM Attributes WHERE SchemaAttributeNo IN (12,13) AND OwnerID='@ComponentID'
";
            Hashtable delKey = new Hashtable()
            {
                { "@ComponentID", componentId },
            };
            string strdelQuery = DBHandlingUtil.SqlMake(strQueryForDel, delKey);
            int deletedAttrs = _accessor.Delete(strdelQuery);

            string strQueryForUpd =
@"
UPDATE Attributes SET AttributeValue='0' WHERE SchemaAttributeNo=10 AND OwnerID='@ComponentID'
";
            string strUpdateQuery = DBHandlingUtil.SqlMake(strQueryForUpd, delKey);
            // Neither count is returned. If the component has no row for number 10, the update
            // changes nothing and no row is created.
            int updatedAttrs = _accessor.Update(strUpdateQuery);
        }
    }
}
