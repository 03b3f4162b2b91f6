/*
 * Reads and deletes rows of the Schemas table through the SqlServerAccessor given to the
 * constructor or set through Accessor. The list queries read every row into a List and dispose the
 * reader before returning. CreateSchemaDic instead hands its open reader to the caller. Filters
 * that come from a Hashtable go through DBHandlingUtil.SqlMake, while the two lookup methods pass
 * a parameter dictionary to Select and throw when no row matches.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components;
namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
        /// <summary>
    /// SqlserverのSchemasテーブル用のハンドリングクラス
    /// </summary>
    public class SqlServerSchemas : IDbSchemas, IDbHandling
    {
            private Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor _accessor;
            /// <summary>
            /// The setter casts to SqlServerAccessor, so assigning any other IDbAccessor
            /// implementation throws InvalidCastException; null passes the cast.
            /// </summary>
            public Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor { get => _accessor; set => _accessor = (SqlServerAccessor)value; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="access"></param>
        public SqlServerSchemas(Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor access)
        {
            _accessor = access;
        }

        public IList<string> LoadSchemaTypes()
        {
            IList<string> outList = new List<string>();

            ///// 実行部分 /////
            string sql = "select distinct SchemaName from Schemas order by SchemaName";
            // Because of distinct and order by, each schema name appears once, in ascending order.
            // The using block disposes the reader even if a read throws.
            using (VSDDDataReader dr = _accessor.Select(sql))
            {
                while (dr.Read())
                {
                    string val = dr.GetString("SchemaName");
                    outList.Add(val);
                }
            }

            return outList;
        }
        public int DeleteSchemaName(System.Collections.Hashtable delKey)
        {
            string sql;
            // The quoted @ markers sit inside string literals, so they are not SQL parameters. The
            // statement that actually runs is whatever SqlMake returns from this template and
            // delKey, and the result is the count that Delete reports.
            sql= "delete from Schemas where SchemaName = '@schemaName' and AttributeName = '@attributeName'";
            sql = DBHandlingUtil.SqlMake(sql, delKey);
            return _accessor.Delete(sql);
        }
        public int DeleteSchema(System.Collections.Hashtable delKey)
        {
            string sql;
            sql = "delete from Schemas where SchemaName = '@schemaName'";
            sql = DBHandlingUtil.SqlMake(sql, delKey);
            return _accessor.Delete(sql);
        }
        /// <summary>
        /// Removes every row of Schemas, with no filter.
        /// </summary>
        public int DeleteAllSchemas()
        {
            string sql;
            sql = "delete from Schemas";
            return _accessor.Delete(sql);
        }

        public IList<string> LoadSchemaNames(System.Collections.Hashtable selKey)
        {
            IList<string> outList = new List<string>();
            string sql;

            ///// 実行部分 /////
            sql = "select AttributeName from Schemas where SchemaName = '@schemaName' order by AttributeName";
            // Attribute names for one schema come back sorted. A schema name that matches nothing
            // gives an empty list, not null.
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (VSDDDataReader dr = _accessor.Select(sql))
            {
                while (dr.Read())
                {
                    outList.Add(dr.GetString("AttributeName"));
                }
            }
            return outList;
        }
        public VSDDDataReader CreateSchemaDic()
        {
            // The reader is returned still open, so the caller must read it and dispose it. Rows
            // come in SchemaAttributeNo order for the single fixed schema name.
            string sql = "SELECT SchemaAttributeNo, AttributeName FROM Schemas WHERE SchemaName = 'Fenvilin.VSDD.Components.Component' ORDER BY SchemaAttributeNo";

            return _accessor.Select(sql);
        }
        public string GetAttributeNameFromNo(int attributeNo)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT AttributeName ");
            sql.AppendLine("FROM Schemas ");
            sql.AppendLine("WHERE SchemaAttributeNo = @SchemaAttributeNo");

            Dictionary<string, object> condition = new Dictionary<string, object>();
            // The number is bound as a parameter through the condition dictionary rather than
            // being spliced into the SQL text.
            condition.Add("@SchemaAttributeNo", attributeNo);
            string attributeName = null;

            using (VSDDDataReader dr = _accessor.Select(sql.ToString(), condition))
            {
                // If several rows share the number, each one overwrites the last, so the final row
                // read wins. Zero rows leave null, which triggers the exception below.
                while (dr.Read())
                {
                    attributeName = dr.GetString("AttributeName");
                }
            }
            if (attributeName == null)
            {
                throw new ApplicationException("Fail to get attribute Name. attribute No is :"+ attributeNo);
            }
            return attributeName;
        }
        public string GetSchemaNameFromAttributeName(string attributeName)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT SchemaName ");
            sql.AppendLine("FROM Schemas ");
            sql.AppendLine("WHERE AttributeName = @AttributeName");

            Dictionary<string, object> condition = new Dictionary<string, object>();
            condition.Add("@AttributeName", attributeName);
            string schemaName=null;

            using (VSDDDataReader dr = _accessor.Select(sql.ToString(), condition))
            {
                // This follows the same pattern as GetAttributeNameFromNo: the last matching row
                // decides the result, and no match throws an ApplicationException that names the
                // attribute.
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

    }
}
