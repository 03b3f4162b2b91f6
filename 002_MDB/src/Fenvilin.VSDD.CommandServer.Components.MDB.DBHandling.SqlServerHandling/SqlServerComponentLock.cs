/*
 * Reads and writes the ComponentLock table on SQL Server, where each row ties a component ID to
 * the computer, user and application holding it, along with a display name, lock type and creation
 * time. Most methods build SQL from a template whose @-placeholders are filled by
 * DBHandlingUtil.SqlMake from a Hashtable, then run it through the shared SqlServerAccessor. Tree
 * queries walk ComponentPaths rows (NodeID, LeafID, Hop) to reach a component's hierarchy, and
 * LEFT JOIN ComponentLock so unlocked components still appear with empty owner fields and lock
 * type 0. Result rows are copied into dictionaries keyed by column name, except in two methods
 * that hand the open reader back to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using log4net;
using IDbAccessor = Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// コンポーネントロック関連
    /// </summary>
    public class SqlServerComponentLock : IDbComponentLock, IDbHandling
    {

        /// <summary>
        /// ログ出力のためのLoggerを取得する。
        /// </summary>
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// SQLアクセスオブジェクト.
        /// </summary>
        private SqlServerAccessor _accessor;

        /// <summary>
        /// SQLアクセスオブジェクト。
        /// </summary>
        public IDbAccessor Accessor
        {
            get => _accessor;
            set
            {
                // The cast makes the setter throw InvalidCastException for any IDbAccessor that is
                // not a SqlServerAccessor. A null value passes the cast and leaves the instance
                // without an accessor.
                _accessor = (SqlServerAccessor)value;
            }
        }

        /// <summary>
        /// 日付変換
        /// </summary>
        private System.Globalization.DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="acces">SQLアクセスオブジェクト.</param>
        public SqlServerComponentLock(SqlServerAccessor acces)
        {
            // Every query method goes through this accessor, so it must be set before any of them
            // is called.
            _accessor = acces;
        }
        #region IDbComponentLock メンバ
        /// <summary>
        /// 自分がロックしているかどうか
        /// </summary>
        /// <param name="components">対象部品情報</param>
        /// <param name="selKey">クライアント情報</param>
        /// <returns>SQL結果</returns>
        public VSDDDataReader ExistComponetLockByOwn(List<Dictionary<string, string>> components, Hashtable selKey)
        {
            if (components == null)
            {
                throw new ArgumentNullException("components");
            }
            // The three owner fields are left as placeholders for SqlMake to fill from selKey. The
            // ComponentID IN list is built here from the component dictionaries instead.
            StringBuilder idBuilder = new StringBuilder();
            idBuilder.Append(@"
    SELECT COUNT(ComponentID) AS CNT
    FROM ComponentLock
    WHERE ComputerName = N'@ComputerName' AND 
          UserName = N'@UserName' AND 
          ApplicationName = N'@ApplicationName' AND 
          ComponentID IN (
    ");
            StringBuilder idIn = new StringBuilder();
            // Each dictionary must contain the ComponentID key, or the indexer throws
            // KeyNotFoundException. A null value becomes an empty ID, and embedded single quotes
            // are doubled so each ID stays one SQL literal. Example: IDs A1 and B'2 produce
            // 'A1','B''2', with a trailing comma.
            foreach (Dictionary<string, string> component in components)
            {
                idIn.Append("'");
                idIn.Append((component["ComponentID"] ?? string.Empty).Replace("'", "''"));
                idIn.Append("',");
            }
            // Drops the trailing comma, so 'A1','B''2', becomes 'A1','B''2'. With an empty
            // component list the builder is empty and Remove(-1, 1) throws
            // ArgumentOutOfRangeException, so at least one component is required.
            idIn.Remove(idIn.Length - 1, 1);
            idBuilder.Append(idIn);
            idBuilder.Append(")");
            string sql = idBuilder.ToString();
            // SqlMake runs after the ID list is inserted, so the list text passes through it
            // together with the owner placeholders.
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            // Returns the open reader, not a number. Its single CNT column counts how many of the
            // given IDs this exact computer, user and application already holds, and the caller
            // must dispose the reader.
            return _accessor.Select(sql);
        }

        /// <summary>
        /// 他のユーザーがロックしているかどうか
        /// </summary>
        /// <param name="selKey">クライアント情報</param>
        /// <returns>true:ロックあり、false:ロックなし</returns>
        public bool ExistComponetLockByAnotherUserMulti(Hashtable selKey)
        {
            bool result = false;
            // A row counts as another owner's lock when any one of the three owner columns
            // differs. The same user on another computer, or in another application, is therefore
            // treated as a different holder.
            string sql = @"
    SELECT ComponentID
    FROM ComponentLock
    WHERE ( 
          ComputerName <> N'@ComputerName' OR 
          UserName <> N'@UserName' OR 
          ApplicationName <> N'@ApplicationName' 
          ) AND 
          ComponentID IN ( [@ComponentID] )
    ";
            // The bracketed [@ComponentID] sits inside IN ( ) and is filled from selKey by
            // SqlMake, together with the owner placeholders.
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                // Only the existence of a first row matters, and the loop breaks after it. The
                // result is true as soon as any listed component is held by a different owner, and
                // false for an empty result.
                while (reader.Read())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 部品IDのリストからロックテーブルのレコードを削除
        /// </summary>
        /// <param name="componentIds">ロックテーブルのレコードから削除されるべき部品IDのリスト</param>
        /// <returns>削除されたレコード数</returns>
        public int DeleteByComponsntIds(List<string> componentIds)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(@"
DELETE FROM ComponentLock
WHERE ComponentID IN (");
            // createQueryIn produces the text between the parentheses. Rows for these IDs are
            // removed whatever their owner, and the count comes from the accessor's Delete.
            string str = DBHandlingUtil.createQueryIn(componentIds);
            builder.Append(str);
            builder.Append(")");
            return _accessor.Delete(builder.ToString());
        }

        /// <summary>
        /// 対象のロック情報を削除する
        /// </summary>
        /// <param name="dbKey">部品情報</param>
        /// <returns>削除されたレコード数</returns>
        public int deleteLockTableByComponents(Hashtable dbKey)
        {
            if (dbKey == null)
            {
                throw new ArgumentNullException("dbKey");
            }

            StringBuilder builder = new StringBuilder();
            builder.Append(@"
DELETE FROM ComponentLock
WHERE ComponentID in ( [@ComponentID] )
");
            // Each owner filter is appended only when its key is present in dbKey. A table holding
            // just @ComponentID deletes every lock on those components regardless of owner, while
            // owner keys narrow the delete. Example: keys @ComponentID and @UserName remove only
            // that user's locks on the listed components, from any computer or application.
            if (dbKey.Contains("@ComputerName"))
            {
                builder.Append(" AND ComputerName = N'@ComputerName' ");
            }
            if (dbKey.Contains("@UserName"))
            {
                builder.Append(" AND UserName = N'@UserName' ");
            }
            if (dbKey.Contains("@ApplicationName"))
            {
                builder.Append(" And ApplicationName = N'@ApplicationName' ");
            }
            if (dbKey.Contains("@LockType"))
            {
                // @LockType is not quoted, so its value goes into the SQL as a number.
                builder.Append(" And LockType = @LockType ");
            }
            string sql = DBHandlingUtil.SqlMake(builder.ToString(), dbKey);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// ロック対象部品リスト取得
        /// </summary>
        /// <param name="componentId">部品ID</param>
        /// <returns>SQL結果</returns>
        public List<Dictionary<string, string>> selectComponetTree(string componentId)
        {
            // The innermost query collects every NodeID that has the component as LeafID, that is,
            // the nodes above it. The middle query takes every LeafID under any of those nodes, so
            // the result spans the hierarchy from the top node down, not only the component's own
            // subtree. Example: for path T > A > X with X given, all leaves under T and A come
            // back. The join with CP and the GROUP BY give one row per component.
            string sql = @"
SELECT C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, MAX(CP.Hop) As Hop 
FROM Components As C, ComponentPaths As CP 
WHERE ComponentID IN ( 
	SELECT LeafID 
	FROM ComponentPaths 
	WHERE NodeID IN (
		SELECT NodeID FROM ComponentPaths 
		WHERE LeafID = '@ComponentID'
	) 
) AND 
C.ComponentID = CP.LeafID 
GROUP BY C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime
";

            // SqlMake receives the template and this one-entry table, whose key matches the
            // '@ComponentID' placeholder.
            Hashtable keys = new Hashtable
                    {
                        {"@ComponentID", componentId}
                    };
            sql = DBHandlingUtil.SqlMake(sql, keys);

            List<Dictionary<string, string>> componentIds = new List<Dictionary<string, string>>();
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                // Only ComponentID, Name and Type are copied. The other grouped columns and the
                // MAX(Hop) value are selected but not returned.
                while (reader.Read())
                {
                    Dictionary<string, string> item = new Dictionary<string, string>();
                    item.Add("ComponentID", reader.GetString("ComponentID"));
                    item.Add("Name", reader.GetString("Name"));
                    item.Add("Type", reader.GetString("Type"));

                    componentIds.Add(item);
                }
            }
            return componentIds;
        }

        /// <summary>
        /// ロック対象部品リスト取得
        /// </summary>
        /// <param name="componentId">部品ID</param>
        /// <param name="componentLevel">取得部品レベル</param>
        /// <returns>SQL結果</returns>
        public List<Dictionary<string, object>> selectComponetTree(string componentId, ComponentLevel componentLevel)
        {
            string sql = null;
            // Each level selects a different set of components, but every variant LEFT JOINs
            // ComponentLock with the same column list, so the single row-copy loop below serves
            // all of them. The CASE expressions map a missing lock row to empty owner strings and
            // LockType 0, and CreationTime stays NULL.
            switch (componentLevel)
            {
                // This level walks the same hierarchy as the one-argument overload: every leaf
                // under any node above the component.
                case ComponentLevel.SDDTICKET:
                    /*
                     * 最上位部品とその配下のすべて
                     */
                    sql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	CASE WHEN (COL.ComputerName IS NULL) THEN '' ELSE COL.ComputerName END AS ComputerName,
	CASE WHEN (COL.UserName IS NULL) THEN '' ELSE COL.UserName END AS UserName,
	CASE WHEN (COL.ApplicationName IS NULL) THEN '' ELSE COL.ApplicationName END AS ApplicationName,
	COL.CreationTime AS CreationTime,
	CASE WHEN (COL.DisplayName IS NULL) THEN '' ELSE COL.DisplayName END AS DisplayName,
	CASE WHEN (COL.LockType IS NULL) THEN 0 ELSE COL.LockType END AS LockType
FROM
(
    SELECT C.ComponentID, C.Name, C.Type
    FROM Components As C, ComponentPaths As CP 
    WHERE ComponentID IN ( 
	    SELECT LeafID 
	    FROM ComponentPaths 
	    WHERE NodeID IN (
		    SELECT NodeID FROM ComponentPaths 
		    WHERE LeafID = '@ComponentID'
	    ) 
    ) AND 
    C.ComponentID = CP.LeafID 
    GROUP BY C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime
) AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";

                    break;
                // This level uses a plain lookup of the one Components row, so the list holds at
                // most that component, or more only if it has several lock rows.
                case ComponentLevel.ROOT:
                    /*
                    * 自分のみ
                    */
                    sql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	CASE WHEN (COL.ComputerName IS NULL) THEN '' ELSE COL.ComputerName END AS ComputerName,
	CASE WHEN (COL.UserName IS NULL) THEN '' ELSE COL.UserName END AS UserName,
	CASE WHEN (COL.ApplicationName IS NULL) THEN '' ELSE COL.ApplicationName END AS ApplicationName,
	COL.CreationTime AS CreationTime,
	CASE WHEN (COL.DisplayName IS NULL) THEN '' ELSE COL.DisplayName END AS DisplayName,
	CASE WHEN (COL.LockType IS NULL) THEN 0 ELSE COL.LockType END AS LockType
FROM
(
    SELECT C.ComponentID, C.Name, C.Type
    FROM Components As C
    WHERE C.ComponentID = '@ComponentID' 
) AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";

                    break;
                // Direct children are kept only when their Type is not ASSY, so nested assemblies
                // are excluded. The component itself is always kept, whatever its type.
                case ComponentLevel.ASSY:
                    /*
                    * 自分と同レベルの部品のみ
                    */
                    sql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	CASE WHEN (COL.ComputerName IS NULL) THEN '' ELSE COL.ComputerName END AS ComputerName,
	CASE WHEN (COL.UserName IS NULL) THEN '' ELSE COL.UserName END AS UserName,
	CASE WHEN (COL.ApplicationName IS NULL) THEN '' ELSE COL.ApplicationName END AS ApplicationName,
	COL.CreationTime AS CreationTime,
	CASE WHEN (COL.DisplayName IS NULL) THEN '' ELSE COL.DisplayName END AS DisplayName,
	CASE WHEN (COL.LockType IS NULL) THEN 0 ELSE COL.LockType END AS LockType
FROM
(
    SELECT C.ComponentID, C.Name, C.Type
    FROM Components As C
    WHERE C.ComponentID = '@ComponentID' 
    OR ((C.ParentID = '@ComponentID') AND (C.Type <> 'ASSY'))
) AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";
                    break;

                // Unlike ASSY, every direct child is kept whatever its Type. Grandchildren are not
                // reached, because only ParentID is tested.
                case ComponentLevel.COMPONENT:
                    /*
                    * 自分とその直下の子部品のみ
                    */
                    sql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	CASE WHEN (COL.ComputerName IS NULL) THEN '' ELSE COL.ComputerName END AS ComputerName,
	CASE WHEN (COL.UserName IS NULL) THEN '' ELSE COL.UserName END AS UserName,
	CASE WHEN (COL.ApplicationName IS NULL) THEN '' ELSE COL.ApplicationName END AS ApplicationName,
	COL.CreationTime AS CreationTime,
	CASE WHEN (COL.DisplayName IS NULL) THEN '' ELSE COL.DisplayName END AS DisplayName,
	CASE WHEN (COL.LockType IS NULL) THEN 0 ELSE COL.LockType END AS LockType
FROM
(
    SELECT C.ComponentID, C.Name, C.Type
    FROM Components As C
    WHERE C.ComponentID = '@ComponentID' 
    OR (C.ParentID = '@ComponentID') 
) AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)";
                    break;
                // Any other level is logged and rejected with a bare Exception before any query
                // runs.
                default:
                    logger.Error(" :It acquired the unexpected component level.");
                    throw new Exception();
            }

            Hashtable keys = new Hashtable
                    {
                        {"@ComponentID", componentId}
                    };
            sql = DBHandlingUtil.SqlMake(sql, keys);

            List<Dictionary<string, object>> componentIds = new List<Dictionary<string, object>>();
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item.Add("ComponentID", reader.GetString("ComponentID"));
                    item.Add("Name", reader.GetString("Name"));
                    item.Add("Type", reader.GetString("Type"));
                    item.Add("ComputerName", reader.GetString("ComputerName"));
                    item.Add("UserName", reader.GetString("UserName"));
                    item.Add("ApplicationName", reader.GetString("ApplicationName"));

                    // CreationTime is NULL when no lock row matched the LEFT JOIN, and it becomes
                    // an empty string. Otherwise the DateTime is formatted with dtfi's universal
                    // sortable pattern.
                    object creationTime = reader.GetValue("CreationTime");
                    if (creationTime is DBNull)
                    {
                        item.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        item.Add("CreationTime", ((DateTime)creationTime).ToString(dtfi.UniversalSortableDateTimePattern));
                    }

                    item.Add("DisplayName", reader.GetString("DisplayName"));
                    // LockType is read as Int32. The CASE in every variant turns NULL into 0, so
                    // unlocked rows yield 0 here.
                    item.Add("LockType", reader.GetInt32("LockType"));

                    componentIds.Add(item);
                }
            }
            return componentIds;
        }

        /// <summary>
        /// ロック対象部品(リファレンス以外)リスト取得
        /// </summary>
        /// <param name="componentId">コンポーネント管理の部品ID</param>
        /// <param name="componentLevel">取得部品レベル</param>
        /// <param name="DuplicationCheckList">コンポーネント管理の部品ID</param>
        /// <returns>SQL結果</returns>
        public List<Dictionary<string, object>> selectReferenceComponetTree(string componentId, ComponentLevel componentLevel, List<string> DuplicationCheckList)
        {
            // DuplicationCheckList is both filter and output. IDs already in it are skipped, and
            // each newly returned ID is appended to it. Passing the same list across several calls
            // therefore keeps a component from being returned twice.
            if (DuplicationCheckList == null)
            {
                throw new ArgumentNullException("DuplicationCheckList");
            }
            // Only the ASSY level is accepted. Every other level is logged and thrown before the
            // query is built.
            switch (componentLevel)
            {
                case ComponentLevel.ASSY:
                    /*
                    * 自分と参照先により、参照されている同レベルの部品まで（自部品の重複チェックは部品表示時に実施）
                    */
                    break;
                default:
                    logger.Error(" :It acquired the unexpected component level.");
                    throw new Exception();
            }
            // Referenced components are reached through ComponentReference rows whose ComponentID
            // is the given component, and referenced ASSY components are excluded. The component
            // itself is always included. Because of the LEFT JOIN it can come back once per
            // reference row pointing at it, which the duplicate check below absorbs.
            string sql = @"SELECT C.ComponentID, C.Name, C.Type
                           FROM Components As C
                           LEFT JOIN ComponentReference CR ON C.ComponentID = CR.ReferenceComponentID
                           WHERE C.ComponentID = '@ComponentID' 
                           OR ((CR.ComponentID = '@ComponentID') AND (C.Type <> 'ASSY'))";

            Hashtable keys = new Hashtable
                    {
                        {"@ComponentID", componentId}
                    };
            sql = DBHandlingUtil.SqlMake(sql, keys);

            List<Dictionary<string, object>> componentIds = new List<Dictionary<string, object>>();
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    string _componentId = reader.GetString("ComponentID");
                    /*
                    * 在り得ない筈だが参照、被参照の部品が重複して入っていた場合はAdd前にチェック（ASSYに限ると無意味でもあるが）
                    */
                    {
                        // Example: with the list holding A, and rows A, B, B returned, only B is
                        // added, once, and the list ends as A, B.
                        if (!DuplicationCheckList.Contains(_componentId))
                        {
                            Dictionary<string, object> item = new Dictionary<string, object>
                                                                  {
                                                                      {"ComponentID", _componentId},
                                                                      {"Name", reader.GetString("Name")},
                                                                      {"Type", reader.GetString("Type")}
                                                                  };
                            componentIds.Add(item);
                            DuplicationCheckList.Add(_componentId);
                        }
                    }

                }
            }
            return componentIds;
        }

        /// <summary>
        /// ロック対象部品リスト取得
        /// </summary>
        /// <param name="componentId">部品ID</param>
        /// <returns>ロック対象部品リスト</returns>
        public List<Dictionary<string, object>> GetComponentLockTableInfo(string componentId)
        {
            // This reads the lock rows themselves rather than joining Components, so a component
            // with no lock yields an empty list. The CASE expressions still map NULL owner columns
            // to '' and a NULL LockType to 0.
            string sql = @"
SELECT 
	ComponentID,
	Name,
	Type,
	CASE WHEN (ComputerName IS NULL) THEN '' ELSE ComputerName END AS ComputerName,
	CASE WHEN (UserName IS NULL) THEN '' ELSE UserName END AS UserName,
	CASE WHEN (ApplicationName IS NULL) THEN '' ELSE ApplicationName END AS ApplicationName,
	CreationTime ,
	CASE WHEN (DisplayName IS NULL) THEN '' ELSE DisplayName END AS DisplayName,
	CASE WHEN (LockType IS NULL) THEN 0 ELSE LockType END AS LockType
FROM ComponentLock
WHERE ComponentID =  '@ComponentID'
";
            //ロック管理は実IDで管理しており必ず実IDにコンバートする必要がある為。
            string realId = Component.GetRealId(componentId);

            Hashtable keys = new Hashtable
                    {
                        {"@ComponentID", realId}
                    };
            sql = DBHandlingUtil.SqlMake(sql, keys);

            List<Dictionary<string, object>> componentIds = new List<Dictionary<string, object>>();
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item.Add("ComponentID", reader.GetString("ComponentID"));
                    item.Add("Name", reader.GetString("Name"));
                    item.Add("Type", reader.GetString("Type"));
                    item.Add("ComputerName", reader.GetString("ComputerName"));
                    item.Add("UserName", reader.GetString("UserName"));
                    item.Add("ApplicationName", reader.GetString("ApplicationName"));

                    // CreationTime gets the same handling as in the tree queries: NULL gives an
                    // empty string, and any other value uses the sortable pattern.
                    object creationTime = reader.GetValue("CreationTime");
                    if (creationTime is DBNull)
                    {
                        item.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        item.Add("CreationTime", ((DateTime)creationTime).ToString(dtfi.UniversalSortableDateTimePattern));
                    }

                    item.Add("DisplayName", reader.GetString("DisplayName"));
                    item.Add("LockType", reader.GetInt32("LockType"));


                    componentIds.Add(item);
                }
            }
            return componentIds;
        }

        /// <summary>
        /// ロック情報を追加する
        /// </summary>
        /// <param name="dbKey">部品情報</param>
        /// <returns>追加されたレコード数</returns>
        public int insertLockTable(Hashtable dbKey)
        {
            // CreationTime comes from the server's GETDATE(), not from dbKey. @LockType is
            // unquoted and so must be numeric. The text columns use N'' literals, while
            // ComponentID and Type use plain ones.
            string sql = @"
INSERT INTO ComponentLock
           (ComponentID
           ,Name
           ,Type
           ,ComputerName
           ,UserName
           ,ApplicationName
           ,CreationTime
           ,DisplayName
           ,LockType)
     VALUES
           ('@ComponentID'
           ,N'@Name'
           ,'@Type'
           ,N'@ComputerName'
           ,N'@UserName'
           ,N'@ApplicationName'
           ,GETDATE()
           ,N'@DisplayName'
            ,@LockType)
";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            // The returned count comes from the accessor's Insert.
            return _accessor.Insert(sql);
        }
        /// <summary>
        /// 部品表IDを元に検索を行い、ロックされているかチェック
        /// </summary>
        /// <param name="componentId">部品表ID</param>
        /// <returns>SQL結果</returns>
        public bool existComponetLock(string componentId)
        {
            StringBuilder idBuilder = new StringBuilder();
            // The query matches any lock row on the ID, regardless of which computer, user or
            // application holds it.
            idBuilder.Append(@"
 SELECT ComponentID
    FROM ComponentLock
    WHERE ComponentID = '@ComponentID'
");
            Hashtable keys = new Hashtable
                    {
                        {"@ComponentID", componentId}
                    };
            string sql = DBHandlingUtil.SqlMake(idBuilder.ToString(), keys);
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                // Returning from inside the using block on the first row still disposes the
                // reader. No row falls through to false.
                while (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 対象部品で部品リストを取得
        /// </summary>
        /// <param name="dbKey">クライアント情報</param>
        /// <returns>部品リスト</returns>
        public List<IDictionary<string, string>> selectLockComponentsByComponents(Hashtable dbKey)
        {
            // Unlike the join queries, NULL columns are not mapped in SQL, so the loop guards
            // CreationTime, ApplicationName, DisplayName and LockType itself.
            string sql = @"
SELECT ComponentID, Name, Type, ComputerName, UserName, CreationTime, ApplicationName, DisplayName, LockType
FROM  ComponentLock
WHERE ComponentID IN ( [@ComponentID] )
";
            List<IDictionary<string, string>> datas = new List<IDictionary<string, string>>();
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                string strComponetnId = "";
                while (reader.Read())
                {
                    IDictionary<string, string> item = new Dictionary<string, string>();

                    string columnName = "ComponentID";
                    strComponetnId = reader.GetString(columnName);

                    item.Add(columnName, strComponetnId);

                    // Each row also carries the stored ID converted to its real and public forms,
                    // under ComponentID_R and ComponentID_P.
                    columnName = "ComponentID_R";
                    item.Add(columnName, Component.GetRealId(strComponetnId));

                    columnName = "ComponentID_P";
                    item.Add(columnName, Component.GetPublicId(strComponetnId));

                    columnName = "Name";
                    item.Add(columnName, reader.GetString(columnName));


                    columnName = "Type";
                    item.Add(columnName, reader.GetString(columnName));


                    columnName = "ComputerName";
                    item.Add(columnName, reader.GetString(columnName));

                    columnName = "UserName";
                    item.Add(columnName, reader.GetString(columnName));

                    object creationTime = reader.GetValue("CreationTime");
                    if (creationTime is DBNull)
                    {
                        item.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        item.Add("CreationTime", ((DateTime)creationTime).ToString(dtfi.UniversalSortableDateTimePattern));
                    }

                    columnName = "ApplicationName";
                    // GetValue(...).ToString() turns a DBNull into an empty string, so a missing
                    // ApplicationName or DisplayName reads as "".
                    item.Add(columnName, reader.GetValue(columnName).ToString());

                    columnName = "DisplayName";
                    item.Add(columnName, reader.GetValue(columnName).ToString());

                    // A LockType that is not a boxed int, such as DBNull, is reported as "1". An
                    // int 2 is reported as "2".
                    object lockType = reader.GetValue("LockType");
                    if (lockType is int)
                    {
                        item.Add("LockType", ((int)lockType).ToString());
                    }
                    else
                    {
                        item.Add("LockType", 1.ToString());
                    }

                    datas.Add(item);
                }
            }
            return datas;
        }

        /// <summary>
        /// ロック中の全部品取得
        /// </summary>
        /// <param name="dbKey">パラメータ</param>
        /// <param name="isOldVersion">パスを返すかどうか</param>
        /// <returns>部品リスト</returns>
        public List<IDictionary<string, string>> LoadLockComponentsAll(Hashtable dbKey, bool isOldVersion)
        {
            // The inner query pairs each lock with its ComponentPaths rows and keeps MAX(Hop), the
            // longest path reaching the locked component. Joining back on that Hop picks the
            // NodeID at the far end, which is returned as TopComponetID. Example: path rows (X,0),
            // (A,1), (T,2) for a lock on X give HOP 2 and TopComponetID T. Locks with no
            // ComponentPaths row are dropped by the comma join. Rows are ordered by top node, then
            // by hop.
            string sql = @"
SELECT CL.ComponentID, C.Name, CP.NodeID AS TopComponetID, CL.type, CL.ComputerName, CL.UserName, CL.CreationTime, CL.ApplicationName, CL.HOP, CL.DisplayName
FROM
(
	(
		SELECT L.ComponentID, L.Name, L.type, L.ComputerName, L.UserName, L.CreationTime, L.ApplicationName, MAX(P.Hop) AS HOP, L.DisplayName
		FROM ComponentLock AS L, ComponentPaths AS P
		WHERE L.ComponentID = P.LeafID
		GROUP BY L.ComponentID, L.Name, L.type, L.ComputerName, L.UserName, L.CreationTime, L.ApplicationName, L.DisplayName
	) AS CL 
	LEFT JOIN ComponentPaths AS CP
	ON
	(
		CL.ComponentID = CP.LeafID AND
		CL.HOP = CP.Hop
	)
)
LEFT JOIN COMPONENTS AS C
ON
(
	CL.ComponentID=C.ComponentID
)
ORDER BY CP.NodeID, CP.Hop			
";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            List<IDictionary<string, string>> dataList = null;
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                dataList = new List<IDictionary<string, string>>();
                while (reader.Read())
                {
                    IDictionary<string, string> data = new Dictionary<string, string>();
                    // The two branches return different key sets. The current form gives the
                    // public ID, a Path, and Name, Type, owner and time fields. The old form keeps
                    // the stored ID plus ComponentID_R, ComponentID_P, TopComponetID and Hop, and
                    // has no Path.
                    if (!isOldVersion)
                    {
                        string columnName = "ComponentID";
                        string componentId = reader.GetString(columnName);
                        //ロック中の部品一覧はPublicIdで返す
                        string publicId = Component.GetPublicId(componentId);
                        data.Add(columnName, publicId);

                        columnName = "Path";
                        // A new SqlServerComponent on the same accessor is created for each row.
                        // FindComponentPath receives the stored ID, not the public one, and is
                        // called while this reader is still open.
                        SqlServerComponent cmpo = new SqlServerComponent(_accessor);
                        string path = cmpo.FindComponentPath(componentId);
                        data.Add(columnName, path);

                        columnName = "Name";
                        data.Add(columnName, reader.GetString(columnName));

                        columnName = "Type";
                        data.Add(columnName, reader.GetString(columnName));


                        columnName = "ComputerName";
                        data.Add(columnName, reader.GetString(columnName));

                        columnName = "UserName";
                        data.Add(columnName, reader.GetString(columnName));

                        columnName = "CreationTime";
                        // CreationTime is made into text with the default ToString, which follows
                        // the current culture rather than the sortable pattern used elsewhere in
                        // this class. A DBNull gives an empty string.
                        data.Add(columnName, reader.GetValue(columnName).ToString());

                        columnName = "ApplicationName";
                        data.Add(columnName, reader.GetValue(columnName).ToString());

                        columnName = "DisplayName";
                        data.Add(columnName, reader.GetValue(columnName).ToString());
                    }
                    else
                    {
                        string columnName = "ComponentID";
                        string strComponetnId = reader.GetString(columnName);
                        data.Add(columnName, strComponetnId);

                        columnName = "ComponentID_R";
                        data.Add(columnName, Component.GetRealId(strComponetnId));

                        columnName = "ComponentID_P";
                        data.Add(columnName, Component.GetPublicId(strComponetnId));

                        columnName = "Name";
                        data.Add(columnName, reader.GetString(columnName));

                        columnName = "Type";
                        data.Add(columnName, reader.GetString(columnName));


                        columnName = "ComputerName";
                        data.Add(columnName, reader.GetString(columnName));

                        columnName = "UserName";
                        data.Add(columnName, reader.GetString(columnName));

                        columnName = "CreationTime";
                        // The old branch formats CreationTime the same way, with the
                        // current-culture default ToString.
                        data.Add(columnName, reader.GetValue(columnName).ToString());

                        columnName = "TopComponetID";
                        data.Add(columnName, reader.GetValue(columnName).ToString());

                        columnName = "Hop";
                        data.Add(columnName, reader.GetValue(columnName).ToString());

                        columnName = "ApplicationName";
                        data.Add(columnName, reader.GetValue(columnName).ToString());

                        columnName = "DisplayName";
                        data.Add(columnName, reader.GetValue(columnName).ToString());
                    }

                    dataList.Add(data);
                }
            }
            return dataList;
        }

        /// <summary>
        /// テーブルのあるフォルダ配下でロックした部品のロック情報を取得。
        /// ロック部品表成型のため実パス指定にしておりParID=実ID
        /// </summary>
        /// <param name="dbKey">パラメータ</param>
        /// <param name="isRoot">ルートフォルダかどうか</param>
        /// <returns>SQL結果</returns>
        public VSDDDataReader LoadLockStatusInFolderTree(Hashtable dbKey, bool isRoot)
        {
            StringBuilder idBuilder = new StringBuilder();
            idBuilder.Append(@"
SELECT
CL.ComponentID, CL.ComputerName, CL.UserName, CL.ApplicationName
FROM
FolderPaths fp, Components c, ComponentPaths cp, ComponentLock CL
WHERE");
            //ルートフォルダでなければSQLにIn句解析用の親ノードを付加しSQLに条件文を追加する
            if (!isRoot)
            {
                idBuilder.Append(@"
fp.NodeID='@folderId'
and");
            }
            // The joins run from the folder tree, to components whose ParentID is a folder leaf,
            // to every ComponentPaths leaf under those components, to the lock rows on those
            // leaves. As a result, a lock anywhere beneath a component filed in the folder tree is
            // listed. The optional clause above ends in 'and', so it relies on this text following
            // it.
            idBuilder.Append(@"
fp.LeafID=c.ParentID
and
c.ComponentID=cp.NodeID
and
cp.LeafID=CL.ComponentID
");
            // dbKey must supply @folderId whenever isRoot is false.
            string sql = DBHandlingUtil.SqlMake(idBuilder.ToString(), dbKey);
            // Returns the open reader, which the caller must dispose.
            return _accessor.Select(sql);
        }
        /// <summary>
        /// [データベース]ロック対象部品リスト取得
        /// </summary>
        /// <param name="componentId">コンポーネント管理の部品ID</param>
        /// <returns>SQL結果</returns>
        public List<Dictionary<string, object>> SelectComponetTreeAndLock(string componentId)
        {
            // The hierarchy is the same as at the SDDTICKET level of selectComponetTree, written
            // as a self-join. C2 rows with the component as LeafID give the nodes above it, CP
            // rows under those nodes give their leaves, and GROUP BY folds the repeated pairs into
            // one row per component.
            string sql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	CASE WHEN (COL.ComputerName IS NULL) THEN '' ELSE COL.ComputerName END AS ComputerName,
	CASE WHEN (COL.UserName IS NULL) THEN '' ELSE COL.UserName END AS UserName,
	CASE WHEN (COL.ApplicationName IS NULL) THEN '' ELSE COL.ApplicationName END AS ApplicationName,
	COL.CreationTime AS CreationTime,
	CASE WHEN (COL.DisplayName IS NULL) THEN '' ELSE COL.DisplayName END AS DisplayName,
	CASE WHEN (COL.LockType IS NULL) THEN 0 ELSE COL.LockType END AS LockType
FROM
(
	SELECT C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, MAX(CP.Hop) As Hop 
	FROM Components As C, ComponentPaths As CP, ComponentPaths As C2 
	WHERE 
	C.ComponentID = CP.LeafID 
	AND CP.NodeID = C2.NodeID 
	AND C2.LeafID = '@ComponentID'
	GROUP BY C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime
) AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";
            Hashtable keys = new Hashtable
                    {
                        {"@ComponentID", componentId}
                    };
            sql = DBHandlingUtil.SqlMake(sql, keys);
            List<Dictionary<string, object>> componentIds = new List<Dictionary<string, object>>();
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item.Add("ComponentID", reader.GetString("ComponentID"));
                    item.Add("Name", reader.GetString("Name"));
                    item.Add("Type", reader.GetString("Type"));
                    item.Add("ComputerName", reader.GetString("ComputerName"));
                    item.Add("UserName", reader.GetString("UserName"));
                    item.Add("ApplicationName", reader.GetString("ApplicationName"));

                    object creationTime = reader.GetValue("CreationTime");
                    if (creationTime is DBNull)
                    {
                        item.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        item.Add("CreationTime", ((DateTime)creationTime).ToString(dtfi.UniversalSortableDateTimePattern));
                    }
                    item.Add("DisplayName", reader.GetString("DisplayName"));
                    item.Add("LockType", reader.GetInt32("LockType"));
                    componentIds.Add(item);
                }
            }
            return componentIds;
        }
        /// <summary>
        /// [データベース]ロック対象部品リスト取得
        /// </summary>
        /// <param name="semComponentIds">SEM管理の部品ID</param>
        /// <returns>SQL結果</returns>
        public List<Dictionary<string, object>> SelectSddComponetsAndLock(string semComponentIds)
        {
            // Selects the components whose ComponentID appears as the RELATEDID of any listed
            // component. Each one is LEFT JOINed with its lock, with the usual NULL-to-empty
            // mapping.
            string sql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	CASE WHEN (COL.ComputerName IS NULL) THEN '' ELSE COL.ComputerName  END AS ComputerName,
	CASE WHEN (COL.UserName IS NULL) THEN '' ELSE COL.UserName END AS UserName,
	CASE WHEN (COL.ApplicationName IS NULL) THEN '' ELSE COL.ApplicationName END AS ApplicationName,
	COL.CreationTime AS CreationTime,
	CASE WHEN (COL.DisplayName IS NULL) THEN '' ELSE COL.DisplayName END AS DisplayName,
	CASE WHEN (COL.LockType IS NULL) THEN 0 ELSE COL.LockType END AS LockType
FROM
(
SELECT * 
FROM COMPONENTS
WHERE COMPONENTID IN
	(
	SELECT RELATEDID
	FROM COMPONENTS
	WHERE COMPONENTID
		 IN (@SemComponenID)
		AND (RELATEDID<>'' OR RELATEDID IS NOT NULL)
	)
) AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";
            // Plain Replace is used here, not SqlMake. semComponentIds is inserted verbatim inside
            // IN ( ), so the caller must pass a finished list of SQL literals, such as 'A','B'.
            sql = sql.Replace("@SemComponenID", semComponentIds);
            List<Dictionary<string, object>> componentIds = new List<Dictionary<string, object>>();
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item.Add("ComponentID", reader.GetString("ComponentID"));
                    item.Add("Name", reader.GetString("Name"));
                    item.Add("Type", reader.GetString("Type"));
                    item.Add("ComputerName", reader.GetString("ComputerName"));
                    item.Add("UserName", reader.GetString("UserName"));


                    item.Add("ApplicationName", reader.GetString("ApplicationName"));

                    object creationTime = reader.GetValue("CreationTime");
                    if (creationTime is DBNull)
                    {
                        item.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        item.Add("CreationTime", ((DateTime)creationTime).ToString(dtfi.UniversalSortableDateTimePattern));
                    }

                    item.Add("DisplayName", reader.GetString("DisplayName"));
                    item.Add("LockType", reader.GetInt32("LockType"));

                    componentIds.Add(item);
                }
            }
            return componentIds;
        }
        #region ロック情報の更新
        /// <summary>
        /// ロック情報の更新(ロック種別の更新)
        /// </summary>
        /// <param name="keys">パラメータ</param>
        /// <returns>処理件数</returns>
        public int UpdateLockType(Hashtable keys)
        {
            // Only a lock held by exactly this computer, user and application is changed. For any
            // other holder, or no lock at all, no row matches the WHERE clause.
            string sql = @"
UPDATE ComponentLock SET
    LockType=@LockType
WHERE ComponentID='@ComponentID'
	AND ComputerName=N'@ComputerName'
	AND UserName=N'@UserName'
	AND ApplicationName=N'@ApplicationName'
";
            sql = DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }
        #endregion
        /// <summary>
        /// クリア用に追加した関数
        /// </summary>
        /// <returns>削除されたレコード数</returns>
        public int DeleteAll()
        {
            // Removes every lock row, with no condition.
            var query = "DELETE FROM COMPONENTLOCK";
            return _accessor.Delete(query);
        }
        /// <summary>
        /// 部品表にない部品のロック情報を削除
        /// </summary>
        /// <returns>削除されたレコード数</returns>
        public int DeleteNotExistsComponent()
        {
            // Removes only locks whose ComponentID has no Components row, leaving locks on
            // existing components untouched.
            var query = @"
DELETE FROM COMPONENTLOCK
WHERE COMPONENTID IN
(
	SELECT CL.ComponentID FROM COMPONENTLOCK CL
	WHERE NOT EXISTS
	(
		SELECT * FROM COMPONENTS C
		WHERE C.COMPONENTID=CL.COMPONENTID
	)
)
";
            return _accessor.Delete(query);
        }

        public bool IsLockedPartsIntegratedSDD(Hashtable selKey, bool withSubComponent)
        {
            bool result = false;
            string sql = @"
SELECT
    C.ComponentID
FROM
    ComponentLock AS CL
INNER JOIN
    Components AS C ON CL.ComponentID=C.ComponentID
WHERE
    ( 
	    ComputerName <> N'@ComputerName' OR 
	    UserName <> N'@UserName' OR 
	    ApplicationName <> N'@ApplicationName' 
    ) AND
    C.Name like N'@Name' AND
    (C.Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'MOL', 'SHEET')) AND
    (C.RecycleBinFlg = 0 OR C.RecycleBinFlg IS NULL)
";

            // When withSubComponent is true, the ParentID condition is skipped and sub-components
            // count as well.
            if (!withSubComponent)
            {
                // 最上位部品だけの場合は最上位部品以外の部品の絞り込み部品IDが'%C'
                sql = sql + " AND\r\n" + @"C.ParentID NOT LIKE '%C'
";

            }
            // SqlMake fills the owner fields and @Name from selKey after the optional clause is
            // appended, so the appended text is processed too.
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                // The loop stops at the first row, because only existence decides the result.
                while (reader.Read())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion

    }
}
