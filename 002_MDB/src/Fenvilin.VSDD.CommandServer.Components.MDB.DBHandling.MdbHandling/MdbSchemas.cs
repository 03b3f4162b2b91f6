/*
 * Reads and deletes rows of the Schemas table through one MdbAccessor, which the constructor or
 * the Accessor property supplies and every method shares. The list lookups read a VSDDDataReader
 * to the end inside a using block and return an in-memory list, while CreateSchemaDic hands its
 * open reader to the caller. The delete methods and LoadSchemaNames build SQL from quoted @-tokens
 * and a Hashtable through DBHandlingUtil.SqlMake. The two single-name lookups instead pass a
 * parameter dictionary to Select and throw when no row matches.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// スキーマテーブル処理クラス
    /// </summary>
    public class MdbSchemas : IDbSchemas
    {

        #region メンバ変数

        /// <summary>
        /// Set by the constructor and replaced through Accessor; every query in this class runs
        /// through it, so it must be non-null before any method is called.
        /// </summary>
        private global::Fenvilin.VSDD.CommandServer.MDB.Accessor.MdbAccessor _accessor;

        #endregion

        #region プロパティ

        /// <summary>
        /// MBDアクセスクラス
        /// </summary>
        public global::Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor
        {
            get { return _accessor; }
            // The cast means only an MdbAccessor can be assigned: any other IDbAccessor throws
            // InvalidCastException here, while null passes the cast and only fails at the first
            // query.
            set { _accessor = (MdbAccessor)value; }

        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="access">MDBオブジェクト</param>
        public MdbSchemas(MdbAccessor access)
        {
            this._accessor = access;
        }

        #endregion

        #region スキーマ情報

        #region スキーマ情報取得(スキーマタイプ)

        /// <summary>
        /// スキーマ情報(スキーマタイプ)を取得します。
        /// </summary>
        /// <returns></returns>
        public IList<string> LoadSchemaTypes()
        {
            IList<string> list = new List<string>();

            // DISTINCT collapses the repeated SchemaName values, one per attribute row, into a
            // single sorted entry each; an empty table gives an empty list.
            string selSql = "select distinct SchemaName from Schemas order by SchemaName";

            // The reader is disposed as soon as the loop ends, so nothing is left open once the
            // list is returned.
            using (var dr = _accessor.Select(selSql))
            {
                while (dr.Read())
                {
                    string schemaName = dr.GetString("SchemaName");
                    list.Add(schemaName);
                }
            }
            return list;
        }

        #endregion

        #region スキーマ情報削除

        /// <summary>
        /// スキーマ情報を削除します。
        /// </summary>
        /// <param name="delKey">削除条件</param>
        /// <remarks>削除条件には、以下のキーを含める必要があります。
        /// 	[schemaName]		スキーマ名:string
        /// 	[attributeName]		属性名:string
        /// </remarks>
        public int DeleteSchemaName(Hashtable delKey)
        {
            // The quoted @schemaName and @attributeName tokens are handed with delKey to SqlMake,
            // and its result is what runs, so delKey needs the keys listed in the remarks. The
            // count from Delete is returned unchanged.
            string delSql = "delete from Schemas where SchemaName = '@schemaName' and AttributeName = '@attributeName'";
            delSql = DBHandlingUtil.SqlMake(delSql, delKey);
            return _accessor.Delete(delSql);
        }

        /// <summary>
        /// スキーマ情報を削除します。
        /// </summary>
        /// <param name="delKey">削除条件</param>
        /// <remarks>削除条件には、以下のキーを含める必要があります。
        /// 	[schemaName]		スキーマ名:string
        /// </remarks>
        public int DeleteSchema(Hashtable delKey)
        {
            // Only the schema name is matched, so every attribute row of that schema is removed,
            // unlike DeleteSchemaName, which also matches one attribute.
            string delSql = "delete from Schemas where SchemaName = '@schemaName'";
            delSql = DBHandlingUtil.SqlMake(delSql, delKey);
            return _accessor.Delete(delSql);
        }

        /// <summary>
        /// スキーマ情報を削除します。
        /// </summary>
        public int DeleteAllSchemas()
        {
            // There is no WHERE clause, so every row of Schemas is deleted and the count from
            // Delete is returned.
            string delSql = "delete from Schemas";
            return _accessor.Delete(delSql);
        }

        #endregion

        #region スキーマ情報取得(スキーマ名)

        /// <summary>
        /// スキーマ情報(スキーマ名)を取得します。
        /// </summary>
        /// <param name="selKey">検索条件</param>
        /// <returns></returns>
        public IList<string> LoadSchemaNames(Hashtable selKey)
        {
            IList<string> list = new List<string>();

            // Lists one schema's attribute names alphabetically; selKey must carry schemaName for
            // the quoted token, and an unknown schema gives an empty list.
            string selSql = "select AttributeName from Schemas where SchemaName = '@schemaName' order by AttributeName";

            //schemaName Set
            selSql = DBHandlingUtil.SqlMake(selSql, selKey);

            using (var dr = _accessor.Select(selSql))
            {
                while (dr.Read())
                {
                    list.Add(dr.GetString("AttributeName"));
                }
            }
            return list;
        }

        #endregion

        #region スキーマ情報取得(Schamata)

        /// <summary>
        /// スキーマ情報(Schamaタイプ)を取得します。
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader CreateSchemaDic()
        {
            // The schema name is fixed in the query, so the result always holds attribute numbers
            // and names of that one schema, ordered by number.
            string selSql = "SELECT SchemaAttributeNo, AttributeName FROM Schemas WHERE SchemaName = 'Fenvilin.VSDD.Components.Component' ORDER BY SchemaAttributeNo";

            // The reader is returned open and unread; the caller must read and dispose it.
            return _accessor.Select(selSql);
        }

        #endregion

        #region 属性IDから属性名取得

        /// <summary>
        /// 属性IDから属性名取得を取得します。
        /// </summary>
        /// <param name="attributeNo">属性No</param>
        /// <returns></returns>
        public string GetAttributeNameFromNo(int attributeNo)
        {

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT AttributeName ");
            sbSql.AppendLine("FROM Schemas ");
            // Unlike the Hashtable-based methods, the number goes in as a named parameter through
            // the dictionary instead of being spliced into the text.
            sbSql.AppendLine("WHERE SchemaAttributeNo = @SchemaAttributeNo");

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("@SchemaAttributeNo", attributeNo);

            string attributeName = null;
            using (var dr = _accessor.Select(sbSql.ToString(), sqlParams))
            {
                // If several rows match, each overwrites the previous one, so the last row read
                // wins.
                while (dr.Read())
                {
                    attributeName = dr.GetString("AttributeName");
                }
            }
            // Null here means no row matched; for example, attributeNo 42 with no such row throws
            // with a message ending in ":42".
            if (attributeName == null)
            {
                throw new ApplicationException("Fail to get attribute Name. attribute No is :" + attributeNo);
            }
            return attributeName;
        }

        #endregion

        #region 属性名からスキーマ名を取得

        /// <summary>
        /// 属性名からスキーマ名を取得します。
        /// </summary>
        /// <param name="attributeName">属性名</param>
        /// <returns></returns>
        public string GetSchemaNameFromAttributeName(string attributeName)
        {

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT SchemaName ");
            sbSql.AppendLine("FROM Schemas ");
            sbSql.AppendLine("WHERE AttributeName = @AttributeName");

            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("@AttributeName", attributeName);

            // Works like GetAttributeNameFromNo: the name is passed as a parameter, the last
            // matching row wins, and no match throws ApplicationException naming the attribute.
            string schemaName = null;
            using (var dr = _accessor.Select(sbSql.ToString(), sqlParams))
            {
                while (dr.Read())
                {
                    schemaName = dr.GetString("SchemaName");
                }
            }
            if (schemaName == null)
            {
                throw new ApplicationException("Fail to get schema Name. attribute Name is :" + attributeName);
            }
            return schemaName;
        }

        #endregion

        #endregion

    }
}
