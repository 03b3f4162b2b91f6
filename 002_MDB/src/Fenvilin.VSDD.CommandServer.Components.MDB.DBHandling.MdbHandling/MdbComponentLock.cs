/*
 * Reads and writes lock rows in the ComponentLock table of an MDB (Access/Jet) database, and joins
 * them with the Components, ComponentPaths, ComponentReference and FOLDERPATHS tables to report
 * which parts of a component tree are locked and by whom. Most methods build SQL text with quoted
 * '@' placeholders and pass it, with a key table whose entries are named after those placeholders,
 * to DBHandlingUtil.SqlMake. Every query runs through the one MdbAccessor held in _accessor. Query
 * methods either return an open VSDDDataReader, which the caller must dispose, or copy each row
 * into a dictionary keyed by column name. A lock owner is the combination of ComputerName,
 * UserName and ApplicationName, and several checks compare all three together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB.ComponentInformation;
using System.Globalization;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Commons.Const;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Restore;
using Fenvilin.VSDD.Components.Const;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// MDB部品ロックデータ操作ハンドリング・クラス
    /// </summary>
    public class MdbComponentLock :IDbComponentLock
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used by every method. Only the constructor and the Accessor setter assign it.
        /// </summary>
        private MdbAccessor _accessor;
        /// <summary>
        /// Accessorを設定・取得する
        /// </summary>
        public IDbAccessor Accessor
        {
            // The cast means that any IDbAccessor that is not an MdbAccessor throws
            // InvalidCastException here, at assignment, rather than later at the first query.
            set { this._accessor = (MdbAccessor)value; }
            get { return this._accessor; }
        }

        //調整ファイルの日時の設定に使う
        private DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

        #region コンストラクタ

        /// <summary>
        /// メンバの初期化をおこなう
        /// </summary>
        public MdbComponentLock(MdbAccessor acces)
        {
            // There is no null check, so a null accessor only fails with NullReferenceException at
            // the first query.
            this._accessor = acces;
        }

        #endregion

        /// <summary>
        /// 自分がロックしている部品が存在するかを調べる
        /// </summary>
        /// <param name="components">対象となる部品</param>
        /// <param name="selKey">keyValue</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader ExistComponetLockByOwn(List<Dictionary<string, string>> components, Hashtable selKey)
        {
            if (components == null)
            {
                // A null list is rejected here. An empty list gets past this check and fails
                // further down, when the trailing comma is removed.
                throw new ArgumentNullException("components");
            }

            StringBuilder query = new StringBuilder();

            // The three owner placeholders are quoted and filled by SqlMake. The IN list is not a
            // placeholder; it is appended as literal text from the components loop below.
            query.Append(@"
    SELECT COUNT(ComponentID) AS CNT
    FROM ComponentLock
    WHERE ComputerName = '@ComputerName' AND 
          UserName = '@UserName' AND 
          ApplicationName = '@ApplicationName' AND 
          ComponentID IN (
    ");
            // Builds a quoted, comma-separated ID list. For example, components with ComponentID
            // "A" and "B" give "'A','B',", and the trailing comma is removed below, leaving
            // "'A','B'". Every dictionary needs a "ComponentID" key, or the indexer throws
            // KeyNotFoundException.
            StringBuilder cids = new StringBuilder();
            foreach (var comp in components)
            {
                cids.Append("'");
                cids.Append(comp["ComponentID"]);
                cids.Append("',");
            }
            // With an empty components list, cids has length 0, so Remove(-1, 1) throws
            // ArgumentOutOfRangeException before any SQL runs.
            cids.Remove(cids.Length - 1, 1);

            query.Append(cids);
            query.Append(")");

            string sel = query.ToString();

            //SQL文の生成
            sel = MDB.Common.DBHandlingUtil.SqlMake(sel, selKey);

            // The reader holds a single CNT row: how many of the listed IDs this exact owner has
            // locked. Comparing that count with components.Count is left to the caller, which also
            // disposes the reader.
            return this._accessor.Select(sel);
        }

        /// <summary>
        /// 他ユーザーもしくは他アプリケーションがロックしているかを調べる。
        /// </summary>
        /// <param name="selKey">keyValue</param>
        /// <returns>数</returns>
        public bool ExistComponetLockByAnotherUserMulti(Hashtable selKey)
        {
            bool existFlag = false;
            // A lock row matches if any one of the three owner fields differs. So a lock by the
            // same user on another computer, or by another application on the same computer,
            // counts as someone else's. The [@ComponentID] placeholder sits unquoted inside IN (
            // ), so selKey supplies the whole list text for it.
            string sqlBaseStr = @"
    SELECT ComponentID
    FROM ComponentLock
    WHERE ( 
          ComputerName <> '@ComputerName' OR 
          UserName <> '@UserName' OR 
          ApplicationName <> '@ApplicationName' 
          ) AND 
          ComponentID IN ( [@ComponentID] )
    ";
            //SQL文の生成
            sqlBaseStr = MDB.Common.DBHandlingUtil.SqlMake(sqlBaseStr, selKey);

            using (VSDDDataReader rWork = this._accessor.Select(sqlBaseStr))
            {
                // Only the existence of a first row matters. The loop stops after one read, and an
                // empty result leaves existFlag false.
                while (rWork.Read())
                {
                    existFlag = true;
                    break;
                }
            }

            return existFlag;
        }

        /// <summary>
        /// Deletes every lock row for the given IDs, whatever the owner or lock type. The IN list
        /// text comes from DBHandlingUtil.createQueryIn, not from SqlMake.
        /// </summary>
        public int DeleteByComponsntIds(List<string> componentIds)
        {
            StringBuilder deleteSQl = new StringBuilder();

            deleteSQl.Append(@"
DELETE FROM ComponentLock
WHERE ComponentID IN (");

            string ids = DBHandlingUtil.createQueryIn(componentIds);

            deleteSQl.Append(ids);
            deleteSQl.Append(")");

            // Returns the number of rows that the accessor reports as deleted.
            return this._accessor.Delete(deleteSQl.ToString());
        }

        /// <summary>
        /// ロック情報テーブルからロック情報を削除する
        /// </summary>
        /// <param name="dbKey">keyValue</param>
        /// <returns>削除数</returns>
        public int deleteLockTableByComponents(Hashtable dbKey)
        {
            if (dbKey == null)
            {
                // dbKey is required because it is probed for the optional filters below, before
                // SqlMake is called.
                throw new ArgumentNullException("dbKey");
            }
            StringBuilder sqlBaseStr = new StringBuilder();
            // The ComponentID IN list is always part of the statement. Each Contains check below
            // appends one more AND condition only when that placeholder key is in dbKey. For
            // example, a dbKey holding only "@ComponentID" and "@UserName" removes that user's
            // locks on those IDs from any computer or application.
            sqlBaseStr.Append(@"
DELETE FROM ComponentLock
WHERE ComponentID in ( [@ComponentID] )
");
            if (dbKey.Contains("@ComputerName"))
            {
                sqlBaseStr.Append(" AND ComputerName = '@ComputerName' ");
            }
            if (dbKey.Contains("@UserName"))
            {
                sqlBaseStr.Append(" AND UserName = '@UserName' ");
            }
            if (dbKey.Contains("@ApplicationName"))
            {
                sqlBaseStr.Append(" And ApplicationName = '@ApplicationName' ");
            }
            // LockType is appended unquoted, so its value is compared as a number, unlike the
            // quoted name filters.
            if (dbKey.Contains("@LockType"))
            {
                sqlBaseStr.Append(" And LockType = @LockType ");
            }

            //SQL文の生成
            string deleSQL = DBHandlingUtil.SqlMake(sqlBaseStr.ToString(), dbKey);

            // Returns the deleted row count, which is 0 when no lock matched all the appended
            // filters.
            return this._accessor.Delete(deleSQL);
        }

        /// <summary>
        /// 指定コンポーネントのツリー構造を取得する
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>取得結果</returns>
        public List<Dictionary<string, string>> selectComponetTree(string componentId)
        {
            //SQL文を組み立てる
            string sqlBaseStr = @"
SELECT C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, MAX(CP.Hop) As Hop 
FROM Components As C, ComponentPaths As CP, ComponentPaths As C2 
WHERE 
C.ComponentID = CP.LeafID 
AND CP.NodeID = C2.NodeID 
AND C2.LeafID = '@ComponentID'
GROUP BY C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime
";

            //キー情報作成
            Hashtable htKeys = new Hashtable()
            {
                {"@ComponentID",componentId}
            };
            //SQL文を作成する
            sqlBaseStr = MDB.Common.DBHandlingUtil.SqlMake(sqlBaseStr, htKeys);

            // C2 finds every NodeID on a ComponentPaths row whose LeafID is the given component.
            // CP then collects every leaf of any of those nodes, and Components supplies each
            // leaf's details. GROUP BY folds the repeats caused by multiple paths into one row per
            // component, and MAX(CP.Hop) is computed per group.
            List<Dictionary<string, string>> retList = new List<Dictionary<string, string>>();

            using (VSDDDataReader rWork = this._accessor.Select(sqlBaseStr))
            {
                while (rWork.Read())
                {
                    Dictionary<string, string> work = new Dictionary<string, string>();
                    // Only ComponentID, Name and Type are copied. Hop and the other selected
                    // columns are read by the query but not returned.
                    work.Add("ComponentID", rWork.GetString("ComponentID"));
                    work.Add("Name", rWork.GetString("Name"));
                    work.Add("Type", rWork.GetString("Type"));
                    retList.Add(work);
                }
            }
            // An ID with no ComponentPaths rows gives an empty list, not null.
            return retList;
        }

        /// <summary>
        /// Picks the set of components by componentLevel and left-joins each one to ComponentLock.
        /// Unlocked components therefore come back too, with empty owner and display strings,
        /// LockType 0 and an empty CreationTime.
        /// </summary>
        public List<Dictionary<string, object>> selectComponetTree(string componentId, ComponentLevel componentLevel)
        {
            string baseSql = null;
            switch (componentLevel)
            {
                // ASSY uses the same double ComponentPaths join as the single-argument overload,
                // wrapped as a Jet derived table with the "[ ... ]. AS" alias form.
                case ComponentLevel.ASSY:
                    baseSql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	IIF((COL.ComputerName IS NULL), '', COL.ComputerName) AS ComputerName,
	IIF((COL.UserName IS NULL), '', COL.UserName) AS UserName,
	IIF((COL.ApplicationName IS NULL), '', COL.ApplicationName) AS ApplicationName,
	COL.CreationTime AS CreationTime,
	IIF((COL.DisplayName IS NULL), '', COL.DisplayName) AS DisplayName,
	IIF((COL.LockType IS NULL), 0, COL.LockType) AS LockType
FROM
[
	SELECT C.ComponentID, C.ParentID, C.Name, C.Type
	FROM Components As C, ComponentPaths As CP, ComponentPaths As C2 
	WHERE 
	C.ComponentID = CP.LeafID 
	AND CP.NodeID = C2.NodeID 
	AND C2.LeafID = '@ComponentID'
	GROUP BY C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime
]. AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";
                    break;
                // SMComponent selects only the given component itself, with no children.
                case ComponentLevel.SMComponent:
                    baseSql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	IIF((COL.ComputerName IS NULL), '', COL.ComputerName) AS ComputerName,
	IIF((COL.UserName IS NULL), '', COL.UserName) AS UserName,
	IIF((COL.ApplicationName IS NULL), '', COL.ApplicationName) AS ApplicationName,
	COL.CreationTime AS CreationTime,
	IIF((COL.DisplayName IS NULL), '', COL.DisplayName) AS DisplayName,
	IIF((COL.LockType IS NULL), 0, COL.LockType) AS LockType
FROM
[
    SELECT C.ComponentID, C.Name, C.Type
    FROM Components As C
    WHERE C.ComponentID = '@ComponentID' 
]. AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";
                    break;
                // SEMFile adds the direct children, meaning rows whose ParentID equals the ID, but
                // leaves out children of Type 'ASSY'.
                case ComponentLevel.SEMFile:
                    baseSql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	IIF((COL.ComputerName IS NULL), '', COL.ComputerName) AS ComputerName,
	IIF((COL.UserName IS NULL), '', COL.UserName) AS UserName,
	IIF((COL.ApplicationName IS NULL), '', COL.ApplicationName) AS ApplicationName,
	COL.CreationTime AS CreationTime,
	IIF((COL.DisplayName IS NULL), '', COL.DisplayName) AS DisplayName,
	IIF((COL.LockType IS NULL), 0, COL.LockType) AS LockType
FROM
[
    SELECT C.ComponentID, C.Name, C.Type
    FROM Components As C
    WHERE C.ComponentID = '@ComponentID' 
    OR ((C.ParentID = '@ComponentID') AND (C.Type <> 'ASSY'))
]. AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";
                    break;
                // SheetMetalFile adds every direct child, ASSY children included.
                case ComponentLevel.SheetMetalFile:
                    baseSql = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	IIF((COL.ComputerName IS NULL), '', COL.ComputerName) AS ComputerName,
	IIF((COL.UserName IS NULL), '', COL.UserName) AS UserName,
	IIF((COL.ApplicationName IS NULL), '', COL.ApplicationName) AS ApplicationName,
	COL.CreationTime AS CreationTime,
	IIF((COL.DisplayName IS NULL), '', COL.DisplayName) AS DisplayName,
	IIF((COL.LockType IS NULL), 0, COL.LockType) AS LockType
FROM
[
    SELECT C.ComponentID, C.Name, C.Type
    FROM Components As C
    WHERE C.ComponentID = '@ComponentID' 
    OR (C.ParentID = '@ComponentID') 
]. AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)";
                    break;
                // Any other level is logged and rejected with a bare Exception before any SQL is
                // built or run.
                default:
                    logger.Error(" :It acquired the unexpected component level.");
                    throw new Exception();
            }
            //キー情報作成
            Hashtable htKeys = new Hashtable()
            {
                {"@ComponentID",componentId}
            };

            // One key entry serves every branch, because each query text uses only the
            // '@ComponentID' placeholder.
            baseSql = MDB.Common.DBHandlingUtil.SqlMake(baseSql, htKeys);

            List<Dictionary<string, object>> retList = new List<Dictionary<string, object>>();

            // Each row is one component paired with one ComponentLock row, or with none.
            using (VSDDDataReader rWork = this._accessor.Select(baseSql))
            {
                while (rWork.Read())
                {
                    Dictionary<string, object> work = new Dictionary<string, object>();
                    work.Add("ComponentID", rWork.GetString("ComponentID"));
                    work.Add("Name", rWork.GetString("Name"));
                    work.Add("Type", rWork.GetString("Type"));
                    // IIF in the SELECT turns the NULL owner columns from the left join into '',
                    // so GetString receives a string even for unlocked components. CreationTime is
                    // not wrapped in IIF, so it is tested for DBNull just below.
                    work.Add("ComputerName", rWork.GetString("ComputerName"));
                    work.Add("UserName", rWork.GetString("UserName"));
                    work.Add("ApplicationName", rWork.GetString("ApplicationName"));
                    Object utc = rWork.GetValue("CreationTime");
                    if (utc is DBNull)
                    {
                        work.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        // dtfi comes from CultureInfo("", true), the invariant culture, so this
                        // pattern is the fixed universal sortable form ending in 'Z'. ToString
                        // only formats the stored value and does not convert it to UTC.
                        work.Add("CreationTime", ((DateTime)utc).ToString(
                        dtfi.UniversalSortableDateTimePattern));
                    }
                    work.Add("DisplayName", rWork.GetString("DisplayName"));
                    // LockType is 0 for unlocked rows because of the IIF. It is stored boxed as an
                    // int, not as a string like the other values.
                    work.Add("LockType", rWork.GetInt32("LockType"));
                    
                    retList.Add(work);
                }
            }
            // An unknown ID yields an empty list.
            return retList;
        }

        /// <summary>
        /// Lists the component plus the non-ASSY components it references through
        /// ComponentReference. IDs already in DuplicationCheckList are skipped, and each new ID is
        /// appended to it. One list shared across several calls therefore returns each component at
        /// most once in total.
        /// </summary>
        public List<Dictionary<string, object>> selectReferenceComponetTree(string componentId, ComponentLevel componentLevel, List<string> DuplicationCheckList)
        {
            // Only SEMFile is accepted. Any other level is logged and raises a bare Exception.
            if (!componentLevel.Equals(ComponentLevel.SEMFile))
            {
                logger.Error(" :It acquired the unexpected component level.");
                throw new Exception();
            }

            // The LEFT JOIN pairs each component with every reference row pointing at it. The
            // given component can therefore come back once for each reference it receives, and the
            // duplicate check below drops those repeats.
            string baseSql = @"SELECT C.ComponentID, C.Name, C.Type
                               FROM Components As C
                               LEFT JOIN ComponentReference CR ON C.ComponentID = CR.ReferenceComponentID
                               WHERE C.ComponentID = '@ComponentID' 
                               OR ((CR.ComponentID = '@ComponentID') AND (C.Type <> 'ASSY'))";
            //キー情報作成
            Hashtable htKeys = new Hashtable()
            {
                {"@ComponentID",componentId}
            };

            baseSql = MDB.Common.DBHandlingUtil.SqlMake(baseSql, htKeys);

            List<Dictionary<string, object>> retList = new List<Dictionary<string, object>>();

            using (VSDDDataReader rWork = this._accessor.Select(baseSql))
            {
                while (rWork.Read())
                {
                    string componentID = rWork.GetString("ComponentID");

                        // The caller's list is both read and grown here. A null list throws
                        // NullReferenceException on the first row.
                        if (!DuplicationCheckList.Contains(componentID))
                        {
                            Dictionary<string, object> work = new Dictionary<string, object>()
                                                                {
                                                                    { "ComponentID", componentID },
                                                                    { "Name", rWork.GetString("Name") },
                                                                    { "Type", rWork.GetString("Type") }
                                                                };

                            retList.Add(work);
                            DuplicationCheckList.Add(componentID);
                        }
                }
            }

            // Rows skipped as duplicates are absent from the result, so an empty list can mean
            // either no match or everything already seen.
            return retList;
        }

        /// <summary>
        /// 指定コンポーネントのロック情報を取得する
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>取得結果</returns>
        public List<Dictionary<string, object>> GetComponentLockTableInfo(string componentId)
        {
            //SQL文を組み立てる
            string sqlBaseStr = @"
SELECT 
	ComponentID,
	Name,
	Type,
	ComputerName,
	UserName,
	ApplicationName,
	CreationTime,
	DisplayName,
	LockType 
FROM ComponentLock 
WHERE ComponentID = '@ComponentID'
";

            //キー情報作成
            Hashtable htKeys = new Hashtable()
            {
                {"@ComponentID",Fenvilin.VSDD.Components.Component.GetRealId(componentId)}
            };
            //SQL文を作成する
            sqlBaseStr = MDB.Common.DBHandlingUtil.SqlMake(sqlBaseStr, htKeys);

            // The key is passed through Component.GetRealId before substitution, so the lookup
            // uses the converted form of the caller's ID.
            List<Dictionary<string, object>> retList = new List<Dictionary<string, object>>();

            using (VSDDDataReader rWork = this._accessor.Select(sqlBaseStr))
            {
                while (rWork.Read())
                {
                    Dictionary<string, object> work = new Dictionary<string, object>();
                    work.Add("ComponentID", rWork.GetString("ComponentID"));
                    work.Add("Name", rWork.GetString("Name"));
                    work.Add("Type", rWork.GetString("Type"));
                    work.Add("ComputerName", rWork.GetString("ComputerName"));
                    work.Add("UserName", rWork.GetString("UserName"));
                    work.Add("ApplicationName", rWork.GetString("ApplicationName"));
                    // Same DBNull check and invariant universal sortable format as the tree
                    // queries, so callers get one date format from both.
                    Object utc = rWork.GetValue("CreationTime");
                    if (utc is DBNull)
                    {
                        work.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        work.Add("CreationTime", ((DateTime)utc).ToString(
                            dtfi.UniversalSortableDateTimePattern));
                    }
                    work.Add("DisplayName", rWork.GetString("DisplayName"));
                    work.Add("LockType", rWork.GetInt32("LockType"));
                    retList.Add(work);
                }
            }
            // Several lock rows on one ID produce one dictionary each.
            return retList;
        }

        /// <summary>
        /// ロック情報テーブルにロック情報を設定する。
        /// </summary>
        /// <param name="dbKey">キー情報</param>
        /// <returns>処理件数</returns>
        public int insertLockTable(Hashtable dbKey)
        {
            // dbKey must supply every quoted placeholder plus the unquoted numeric @LockType.
            // CreationTime does not come from dbKey; Jet's Now() sets it when the row is inserted.
            StringBuilder sqlBaseStr = new StringBuilder();
            sqlBaseStr.Append(@"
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
           ,'@Name'
           ,'@Type'
           ,'@ComputerName'
           ,'@UserName'
           ,'@ApplicationName'
           ,Now()
           ,'@DisplayName'
            ,@LockType)
");

            //SQL文の生成
            string insSQL = MDB.Common.DBHandlingUtil.SqlMake(sqlBaseStr.ToString(), dbKey);

            // Returns the count that the accessor's Insert reports.
            return this._accessor.Insert(insSQL);
        }

        /// <summary>
        /// 部品ロックが存在するかを確認する
        /// </summary>
        /// <returns>ロック状態true 未ロックfalse</returns>
        public bool existComponetLock(string componentId)
        {
            // Checks for any lock row on the ID, whatever the owner or lock type. The ID is used
            // as given, with no GetRealId conversion.
            StringBuilder sqlBaseStr = new StringBuilder();
            sqlBaseStr.Append(@"
 SELECT ComponentID
    FROM ComponentLock
    WHERE ComponentID = '@ComponentID'
");
            Hashtable keys = new Hashtable()
            {
                { "@ComponentID", componentId }
            };
            //SQL文の生成
            string selSQL = MDB.Common.DBHandlingUtil.SqlMake(sqlBaseStr.ToString(), keys);

            using (VSDDDataReader sqlReader = this._accessor.Select(selSQL))
            {
                while (sqlReader.Read())
                {
                    // Returning from inside the using block still disposes the reader.
                    return true;
                }
            }
            // Reached only when the query yields no rows.
            return false;
        }

        /// <summary>
        /// ロック情報テーブルからロック部品を取得する
        /// </summary>
        /// <param name="dbKey">キー情報</param>
        public List<IDictionary<string, string>> selectLockComponentsByComponents(Hashtable dbKey)
        {
            // dbKey supplies the unquoted [@ComponentID] list text, in the same way as
            // ExistComponetLockByAnotherUserMulti.
            string sqlBaseStr = @"
SELECT ComponentID, Name, Type, ComputerName, UserName, CreationTime, ApplicationName, DisplayName, LockType
FROM  ComponentLock
WHERE ComponentID IN ( [@ComponentID] )
";
            List<IDictionary<string, string>> ret = new List<IDictionary<string, string>>();

            //SQL文の生成
            sqlBaseStr = DBHandlingUtil.SqlMake(sqlBaseStr, dbKey);

            using (VSDDDataReader rWork = this._accessor.Select(sqlBaseStr))
            {
                string componentid = "";
                //結果を返す
                while (rWork.Read())
                {
                    IDictionary<string, string> work = new Dictionary<string, string>();

                    string componentIdKey = "ComponentID";
                    componentid = rWork.GetString(componentIdKey);
                    work.Add(componentIdKey, componentid);

                    // Each row also carries the ID converted by Component.GetRealId and by
                    // Component.GetPublicId, under ComponentID_R and ComponentID_P, so callers can
                    // use either form without converting it again.
                    string componentIdRealKey = "ComponentID_R";
                    work.Add(componentIdRealKey, Fenvilin.VSDD.Components.Component.GetRealId(componentid));

                    string componentIdPublicKey = "ComponentID_P";
                    work.Add(componentIdPublicKey, Fenvilin.VSDD.Components.Component.GetPublicId(componentid));

                    string nameKey = "Name";
                    work.Add(nameKey, rWork.GetString(nameKey));

                    string typeKey = "Type";
                    work.Add(typeKey, rWork.GetString(typeKey));

                    string computerNameKey = "ComputerName";
                    work.Add(computerNameKey, rWork.GetString(computerNameKey));

                    string userNameKey = "UserName";
                    work.Add(userNameKey, rWork.GetString(userNameKey));

                    Object utc = rWork.GetValue("CreationTime");
                    if (utc is DBNull)
                    {
                        work.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        work.Add("CreationTime", ((DateTime)utc).ToString(
                            dtfi.UniversalSortableDateTimePattern));
                    }

                    string appKey = "ApplicationName";
                    // GetValue(...).ToString() turns a DBNull into an empty string, because
                    // DBNull.ToString returns String.Empty.
                    work.Add(appKey, rWork.GetValue(appKey).ToString());

                    string displayKey = "DisplayName";
                    work.Add(displayKey, rWork.GetValue(displayKey).ToString());

                    // A LockType that is not an int, for example DBNull, is reported as "1". An
                    // int value is reported as its decimal text.
                    Object lockTypeVal = rWork.GetValue("LockType");
                    if (lockTypeVal is int)
                    {
                        work.Add("LockType", ((int)lockTypeVal).ToString());
                    }
                    else
                    {
                        work.Add("LockType", 1.ToString());
                    }

                    ret.Add(work);
                }
            }
            // Every value in the returned dictionaries is a string, including LockType and
            // CreationTime.
            return ret;
        }

        /// <summary>
        /// 全てのロック部品情報を取得する
        /// </summary>
        /// <param name="dbKey">キー情報</param>
        public List<IDictionary<string, string>> LoadLockComponentsAll(Hashtable dbKey, bool isOldVersion)
        {
            StringBuilder sbQuery = new StringBuilder();

            // CL reduces each locked component to one row with its largest Hop across its
            // ComponentPaths rows. Joining back on that Hop takes the NodeID at that distance as
            // TopComponetID, and Components supplies the name. For example, a lock on X with paths
            // of Hop 0, 1 and 2 keeps HOP 2 and the NodeID of the Hop 2 path. A locked component
            // with no ComponentPaths row is dropped by the inner join in CL. Rows are sorted by
            // top node, then by Hop.
            sbQuery.Append(@"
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
");

            string selSQL = DBHandlingUtil.SqlMake(sbQuery.ToString(), dbKey);

            List<IDictionary<string, string>> ret = null;
            using (VSDDDataReader rWork = this._accessor.Select(selSQL))
            {
                ret = new List<IDictionary<string, string>>();

                //結果を返す
                while (rWork.Read())
                {
                    IDictionary<string, string> work = new Dictionary<string, string>();

                    // The two branches produce different key sets. The default form returns the
                    // public ID plus a computed Path. The old form returns the stored ID with its
                    // _R and _P conversions, plus TopComponetID and Hop.
                    if (!isOldVersion)
                    {
                        string key = "ComponentID";
                        string realid = rWork.GetString(key);
                        string publicId = Fenvilin.VSDD.Components.Component.GetPublicId(realid); ;
                        work.Add(key, publicId);

                        string keyPath = "Path";
                        // A new MdbComponent sharing this accessor is created for each row, and
                        // FindComponentPath is called while this reader is still open. That is one
                        // extra call per locked component.
                        MdbComponent col = new MdbComponent(this._accessor);
                        string path = col.FindComponentPath(realid);
                        work.Add(keyPath, path);

                        string keyName = "Name";
                        work.Add(keyName, rWork.GetString(keyName));

                        string keyType = "Type";
                        work.Add(keyType, rWork.GetString(keyType));

                        string keyComputerName = "ComputerName";
                        work.Add(keyComputerName, rWork.GetString(keyComputerName));

                        string keyUserName = "UserName";
                        work.Add(keyUserName, rWork.GetString(keyUserName));

                        string keyCreationTime = "CreationTime";
                        // Here CreationTime is the DateTime's ToString under the current culture,
                        // not the universal sortable pattern used by the other methods in this
                        // class. A DBNull becomes "".
                        work.Add(keyCreationTime, rWork.GetValue(keyCreationTime).ToString());

                        string keyAppName = "ApplicationName";
                        work.Add(keyAppName, rWork.GetValue(keyAppName).ToString());

                        string keyDisplayName = "DisplayName";
                        work.Add(keyDisplayName, rWork.GetValue(keyDisplayName).ToString());
                    }
                    else
                    {
                        string key = "ComponentID";
                        string realid = rWork.GetString(key);
                        work.Add(key, realid);

                        string keyR = "ComponentID_R";
                        work.Add(keyR, Fenvilin.VSDD.Components.Component.GetRealId(realid));

                        string keyP = "ComponentID_P";
                        work.Add(keyP, Fenvilin.VSDD.Components.Component.GetPublicId(realid));

                        string keyName = "Name";
                        work.Add(keyName, rWork.GetString(keyName));

                        string keyType = "Type";
                        work.Add(keyType, rWork.GetString(keyType));

                        string keyComputerName = "ComputerName";
                        work.Add(keyComputerName, rWork.GetString(keyComputerName));

                        string keyUserName = "UserName";
                        work.Add(keyUserName, rWork.GetString(keyUserName));

                        string keyCreationTime = "CreationTime";
                        work.Add(keyCreationTime, rWork.GetValue(keyCreationTime).ToString());

                        string keyTopComponetID = "TopComponetID";
                        work.Add(keyTopComponetID, rWork.GetValue(keyTopComponetID).ToString());

                        string keyHop = "Hop";
                        work.Add(keyHop, rWork.GetValue(keyHop).ToString());

                        string keyApplicationName = "ApplicationName";
                        work.Add(keyApplicationName, rWork.GetValue(keyApplicationName).ToString());

                        string keyDisplayName = "DisplayName";
                        work.Add(keyDisplayName, rWork.GetValue(keyDisplayName).ToString());
                    }

                    ret.Add(work);
                }
            }
            // Returns an empty list when nothing is locked.
            return ret;
        }

        #region "フォルダツリーのロック状態取得"

        /// <summary>
        /// ロック情報を取得する
        /// </summary>
        /// <param name="dbKey">キー情報</param>
        /// <returns>ロック部品情報</returns>
        public VSDDDataReader LoadLockStatusInFolderTree(Hashtable dbKey, bool isRoot)
        {
            StringBuilder sqlBaseStr = new StringBuilder();
            // The joins chain a FOLDERPATHS leaf to a component's ParentID, that component to a
            // ComponentPaths node, and that path's leaf to a lock row. The result is the locks on
            // anything under components whose parent is a leaf of the folder's paths.
            sqlBaseStr.Append(@"
SELECT
CL.ComponentID, CL.ComputerName, CL.UserName, CL.ApplicationName
FROM
FOLDERPATHS fp, Components c, ComponentPaths cp, ComponentLock CL
WHERE");
            // When isRoot is true the folder filter is left out, so every folder path takes part
            // and dbKey needs no '@folderId'. Otherwise the trailing "and" here joins the filter
            // to the conditions appended next.
            if (!isRoot)
            {
                sqlBaseStr.Append(@"
fp.NodeID='@folderId'
and");
            }
            sqlBaseStr.Append(@"
fp.LeafID=c.ParentID
and
c.ComponentID=cp.NodeID
and
cp.LeafID=CL.ComponentID
");

            //SQL文の生成
            string selQuery = DBHandlingUtil.SqlMake(sqlBaseStr.ToString(), dbKey);

            // The reader is returned open. The caller owns it and must dispose it, and it may
            // repeat a lock once for each path that reaches it.
            return this._accessor.Select(selQuery);
        }
        #endregion

        /// <summary>
        /// 指定コンポーネントのツリー構造を取得する
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>取得結果</returns>
        public List<Dictionary<string, object>> SelectComponetTreeAndLock(string componentId)
        {
            //SQL文を組み立てる
            string sqlBaseStr = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	IIF((COL.ComputerName IS NULL), '', COL.ComputerName) AS ComputerName,
	IIF((COL.UserName IS NULL), '', COL.UserName) AS UserName,
	IIF((COL.ApplicationName IS NULL), '', COL.ApplicationName) AS ApplicationName,
	COL.CreationTime AS CreationTime,
	IIF((COL.DisplayName IS NULL), '', COL.DisplayName) AS DisplayName,
	IIF((COL.LockType IS NULL), 0, COL.LockType) AS LockType
FROM
[
	SELECT C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, MAX(CP.Hop) As Hop 
	FROM Components As C, ComponentPaths As CP, ComponentPaths As C2 
	WHERE 
	C.ComponentID = CP.LeafID 
	AND CP.NodeID = C2.NodeID 
	AND C2.LeafID = '@ComponentID'
	GROUP BY C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime
]. AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";

            //キー情報作成
            Hashtable htKeys = new Hashtable()
            {
                {"@ComponentID",componentId}
            };
            //SQL文を作成する
            sqlBaseStr = MDB.Common.DBHandlingUtil.SqlMake(sqlBaseStr, htKeys);

            // The query combines the single-argument tree query with the ComponentLock left join.
            // It gives the same rows and dictionary shape as selectComponetTree with
            // ComponentLevel.ASSY.
            List<Dictionary<string, object>> retList = new List<Dictionary<string, object>>();

            using (VSDDDataReader rWork = this._accessor.Select(sqlBaseStr))
            {
                while (rWork.Read())
                {
                    Dictionary<string, object> work = new Dictionary<string, object>();
                    work.Add("ComponentID", rWork.GetString("ComponentID"));
                    work.Add("Name", rWork.GetString("Name"));
                    work.Add("Type", rWork.GetString("Type"));
                    work.Add("ComputerName", rWork.GetString("ComputerName"));
                    work.Add("UserName", rWork.GetString("UserName"));
                    work.Add("ApplicationName", rWork.GetString("ApplicationName"));
                    Object utc = rWork.GetValue("CreationTime");
                    if (utc is DBNull)
                    {
                        work.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        work.Add("CreationTime", ((DateTime)utc).ToString(
                        dtfi.UniversalSortableDateTimePattern));
                    }
                    work.Add("DisplayName", rWork.GetString("DisplayName"));
                    work.Add("LockType", rWork.GetInt32("LockType"));

                    retList.Add(work);
                }
            }
            return retList;

        }

        // SemComponentIDから関連部品を取ってくる 復元処理時に必要
        public List<Dictionary<string, object>> SelectSddComponetsAndLock(string semComponentIds)
        {
            //SQL文を組み立てる
            string sqlBaseStr = @"
SELECT 
	CO.ComponentID,
	CO.Name,
	CO.Type,
	IIF((COL.ComputerName IS NULL), '', COL.ComputerName) AS ComputerName,
	IIF((COL.UserName IS NULL), '', COL.UserName) AS UserName,
	IIF((COL.ApplicationName IS NULL), '', COL.ApplicationName) AS ApplicationName,
	COL.CreationTime AS CreationTime,
	IIF((COL.DisplayName IS NULL), '', COL.DisplayName) AS DisplayName,
	IIF((COL.LockType IS NULL), 0, COL.LockType) AS LockType
FROM
[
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
]. AS CO LEFT JOIN ComponentLock AS COL ON
(
	CO.ComponentID=COL.ComponentID
)
";
            // semComponentIds is spliced into IN ( ) as raw text rather than through SqlMake, so
            // the caller must pass a list already in SQL form, such as "'A','B'". The subquery
            // gathers those components' RELATEDID values, and the outer query returns the
            // components with those IDs, each left-joined to its lock row.
            sqlBaseStr = sqlBaseStr.Replace("@SemComponenID", semComponentIds);
            List<Dictionary<string, object>> retList = new List<Dictionary<string, object>>();

            using (VSDDDataReader rWork = this._accessor.Select(sqlBaseStr))
            {
                while (rWork.Read())
                {
                    // Each dictionary has the same keys and value types as in
                    // SelectComponetTreeAndLock, so results from both can be handled alike.
                    Dictionary<string, object> work = new Dictionary<string, object>();
                    work.Add("ComponentID", rWork.GetString("ComponentID"));
                    work.Add("Name", rWork.GetString("Name"));
                    work.Add("Type", rWork.GetString("Type"));
                    work.Add("ComputerName", rWork.GetString("ComputerName"));
                    work.Add("UserName", rWork.GetString("UserName"));
                    work.Add("ApplicationName", rWork.GetString("ApplicationName"));
                    Object utc = rWork.GetValue("CreationTime");
                    if (utc is DBNull)
                    {
                        work.Add("CreationTime", string.Empty);
                    }
                    else
                    {
                        work.Add("CreationTime", ((DateTime)utc).ToString(
                        dtfi.UniversalSortableDateTimePattern));
                    }
                    work.Add("DisplayName", rWork.GetString("DisplayName"));
                    work.Add("LockType", rWork.GetInt32("LockType"));

                    retList.Add(work);
                }
            }
            return retList;

        }

        /// <summary>
        /// ロック情報の更新処理
        /// </summary>
        /// <param name="keys">条件キー情報</param>
        /// <returns>影響を受けた行の数</returns>
        public int UpdateLockType(Hashtable keys)
        {

            // Only the lock held on the component by the exact owner, matching all three names, is
            // changed. A lock held by anyone else leaves the count at 0. LockType is unquoted, so
            // it must be numeric text.
            string selSQL = @"
UPDATE ComponentLock SET
    LockType=@LockType
WHERE ComponentID='@ComponentID'
	AND ComputerName='@ComputerName'
	AND UserName='@UserName'
	AND ApplicationName='@ApplicationName'
";

            //SQL文の生成
            string sel = MDB.Common.DBHandlingUtil.SqlMake(selSQL, keys);

            // Returns the number of lock rows updated.
            return this._accessor.Update(sel);
        }

        /// <summary>
        /// Removes every lock row for every owner. Returns the number of rows deleted.
        /// </summary>
        public int DeleteAll()
        {
            string sql = "DELETE FROM COMPONENTLOCK";
            return this._accessor.Delete(sql);
        }

        public int DeleteNotExistsComponent()
        {
            // Removes the lock rows whose ComponentID has no matching Components row. Locks on
            // components that still exist are kept.
            string sql = @"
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
            return this._accessor.Delete(sql);
        }

        public bool IsLockedPartsIntegratedSDD(Hashtable selKey, bool withSubComponent)
        {
            bool existFlag = false;
            string sqlBaseStr = @"
SELECT
    C.ComponentID
FROM
    ComponentLock AS CL
INNER JOIN
    Components AS C ON CL.ComponentID=C.ComponentID
WHERE
    ( 
	    ComputerName <> '@ComputerName' OR 
	    UserName <> '@UserName' OR 
	    ApplicationName <> '@ApplicationName' 
    ) AND
    C.Name like '@Name' AND
    (C.Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'MOL', 'SHEET')) AND
    (C.RecycleBinFlg = 0 OR C.RecycleBinFlg IS NULL)
";
            if (!withSubComponent)
            {
	            // With withSubComponent false, components whose ParentID matches LIKE '%C' are
	            // left out.
	            sqlBaseStr += @" AND
C.ParentID NOT LIKE '%C'
";
            }
            //SQL文の生成
            sqlBaseStr = MDB.Common.DBHandlingUtil.SqlMake(sqlBaseStr, selKey);

            using (VSDDDataReader rWork = this._accessor.Select(sqlBaseStr))
            {
                // Stops at the first matching row. No match leaves existFlag false.
                while (rWork.Read())
                {
                    existFlag = true;
                    break;
                }
            }

            return existFlag;
        }
    }
}
