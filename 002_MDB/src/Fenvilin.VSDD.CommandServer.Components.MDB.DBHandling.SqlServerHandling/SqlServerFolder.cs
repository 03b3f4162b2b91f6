/*
 * Reads and writes a folder tree kept in SQL Server in two tables. Folders holds one row per
 * folder with its ParentID. FolderPaths is an ancestor table with one (LeafID, Hop, NodeID) row
 * for each folder and each of its ancestors, where Hop 0 is the folder itself. Every statement
 * runs through the one SqlServerAccessor in _accessor. Some statements are text with quoted
 * @-placeholders filled by DBHandlingUtil.SqlMake; others pass a parameter dictionary to Select.
 * Call order matters: CreateFolder must come before CreateFolderPaths, and the Folders delete must
 * come before the FolderPaths delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common.Constants;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SqlServerFolder
    /// </summary>
    public class SqlServerFolder : IDbFolder, IDbHandling
    {
        // ------------SqlServer Access------------
        #region SqlServer Access
        private Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor _accessor;
        /// <summary>
        /// The setter casts to SqlServerAccessor, so assigning any other IDbAccessor implementation
        /// throws InvalidCastException instead of being stored.
        /// </summary>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor { get { return this._accessor; } set { this._accessor = (SqlServerAccessor)value; } }
        #endregion
        #region SqlServerHandling

        public SqlServerFolder(Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor accessor)
        {
            // The accessor is stored as given with no null check; every query method dereferences
            // it.
            this._accessor = accessor;
        }
        #endregion


        public int CreateFolder(Hashtable insKey)
        {
            // The name and comment placeholders sit inside N'...' so the text goes in as Unicode;
            // the ID and type placeholders sit in plain quotes.
            string sql = @"
insert into Folders
(FolderID, ParentID, Name, Type, Comment, CreationTime, LastWriteTime)
values
('@newFolderId', '@parentId', N'@folderName', '@folderType', N'@comment', GETDATE(), GETDATE())";

            sql = DBHandlingUtil.SqlMake(sql, insKey);

            return this._accessor.Insert(sql);
        }

        /// <summary>
        /// Adds FolderPaths rows for a new folder by copying the parent's ancestor rows one hop
        /// further out. For example, if parent P has (P,0,P) and (P,1,R), new folder N gets
        /// (N,0,N), (N,1,P) and (N,2,R).
        /// </summary>
        public int CreateFolderPaths(Hashtable insKey)
        {
            // The Hop 0 self row comes from selecting the new folder in Folders, so it is written
            // only if CreateFolder already inserted that row. For a top-level folder whose parent
            // has no FolderPaths rows, only the self row is added.
            string sql = @"
insert into FolderPaths (LeafID, Hop, NodeID)
select X.LeafID, X.Hop, X.NodeID from
(
select '@newFolderId' as LeafID, 0 as Hop, '@newFolderId' as NodeID from Folders as F
where F.FolderID = '@newFolderId'
union
select '@newFolderId' as LeafID, P.Hop + 1 as Hop, P.NodeID from FolderPaths as P
where P.LeafID = '@parentId'
) as X";

            sql = DBHandlingUtil.SqlMake(sql, insKey);

            return this._accessor.Insert(sql);
        }
        /// <summary>
        /// Builds the display path of folderId from its ancestor rows, outermost first. For
        /// example, rows R (Hop 2), P (Hop 1) and N (Hop 0) give R, P and N joined by
        /// vSDDPath.PathSeparatorChar. An ID with no FolderPaths rows yields an empty string.
        /// </summary>
        public string FindFolderPath(string folderId)
        {
            // Ordering by Hop descending puts the farthest ancestor first, so appending names in
            // reader order builds the path from the top down.
            string sql = @"
select FO2.Name as folderName, FP1.Hop as folderHop
from FolderPaths as FP1
inner join Folders as FO2 on FP1.NodeID = FO2.FolderID
where FP1.LeafID = '@folderId'
order by  FP1.Hop desc";

            Hashtable selKey = new Hashtable();

            selKey.Add("@folderId", folderId);

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            StringBuilder folderPath = new StringBuilder();
            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    // The separator is written before every name except the first, so the result
                    // has no leading or trailing separator.
                    if (0 < folderPath.Length)
                    {
                        folderPath.Append(vSDDPath.PathSeparatorChar);
                    }

                    string folderName = reader.GetString("folderName");

                    folderPath.Append(folderName);
                }
            }

            return folderPath.ToString();
        }


        /// <summary>
        ///  フォルダパスリスト読込 
        /// </summary> 
        /// <returns>VSDDDataReader</returns> 
        public VSDDDataReader BuildFolderPathMap(Hashtable selKey)
        {
            // selKey must also hold @isFolderRecursive as a string. A missing or non-string value
            // fails at the cast or ToUpper below.
            if (selKey == null) throw new ArgumentNullException("selKey");

            StringBuilder sql = new StringBuilder();
            // F1 is the starting set: the top-level children of an empty @rootId, or the @rootId
            // folder itself. FP1 finds every leaf below F1 and its depth under it. FP2 and F2 then
            // list all ancestors of that leaf with their names, so each leaf comes back as several
            // rows.
            sql.Append(@"
select
FP1.Hop as folderDepth, FP1.LeafID as folderLeafId,
FP2.Hop as folderHop, F2.Name as folderName
from Folders as F1, FolderPaths as FP1, FolderPaths as FP2, Folders as F2
where (F1.ParentID = '@rootId' and '@rootId' = ''
         or F1.FolderID = '@rootId' and '@rootId' <> '')
  and F1.FolderID = FP1.NodeID
  and FP1.LeafID = FP2.LeafID
  and FP2.NodeID = F2.FolderID ");

            // Only the text TRUE, in any letter case, selects the recursive form. Any other string
            // restricts rows to leaves exactly @targetFolderHop levels below the start folder.
            if (((string)selKey["@isFolderRecursive"]).ToUpper().Equals("TRUE"))
            {
                //再帰的
                sql.Append(" and (FP1.Hop >= @targetFolderHop) ");
            }
            else
            {
                //非再帰的
                sql.Append("and (FP1.Hop = @targetFolderHop) ");
            }

            // Rows are grouped by depth and leaf. Within a leaf they run from the farthest
            // ancestor down to the leaf itself, which lets a caller join the names into a path in
            // read order.
            sql.Append("order by FP1.Hop, FP1.LeafID, FP2.Hop desc");

            string statement = DBHandlingUtil.SqlMake(sql.ToString(), selKey);

            return this._accessor.Select(statement);
        }

        /// <summary>
        /// フォルダパスリスト（ゴミ箱除く）
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns></returns>
        public VSDDDataReader BuildFolderPathMapExceptTrash(Hashtable selKey)
        {
            // Same query and ordering as BuildFolderPathMap, with the same requirement that
            // @isFolderRecursive be a string. It also returns F1.Name as AncestorFolder, the name
            // of the start folder each leaf was reached from.
            if (selKey == null) throw new ArgumentNullException("selKey");

            StringBuilder sql = new StringBuilder();
            sql.Append(@"
select
FP1.Hop as folderDepth, FP1.LeafID as folderLeafId, F1.Name as AncestorFolder,
FP2.Hop as folderHop, F2.Name as folderName
from Folders as F1, FolderPaths as FP1, FolderPaths as FP2, Folders as F2
where (F1.ParentID = '@rootId' and '@rootId' = ''
         or F1.FolderID = '@rootId' and '@rootId' <> '')
  and F1.FolderID = FP1.NodeID
  and FP1.LeafID = FP2.LeafID
  and FP2.NodeID = F2.FolderID");

            if (((string)selKey["@isFolderRecursive"]).ToUpper().Equals("TRUE"))
            {
                //再帰的
                sql.Append(" and (FP1.Hop >= @targetFolderHop) ");
            }
            else
            {
                //非再帰的
                sql.Append(" and (FP1.Hop = @targetFolderHop) ");
            }
            sql.Append(" order by FP1.Hop, FP1.LeafID, FP2.Hop desc");

            string statement = DBHandlingUtil.SqlMake(sql.ToString(), selKey);

            return this._accessor.Select(statement);
        }

        /// <summary>
        /// 親フォルダの変更日時を更新する
        /// </summary>
        /// <param name="updateKeys"></param>
        /// <returns></returns>
        public int UpdateParentFolderLastWriteTime(Hashtable updateKeys)
        {
            // Stamps the server time into LastWriteTime of the single folder named by @folderId;
            // the return value is the accessor's update count.
            string sql = @"
update Folders set LastWriteTime = GETDATE()
where FolderID = '@folderId'";

            sql = DBHandlingUtil.SqlMake(sql, updateKeys);

            return this._accessor.Update(sql);
        }




        /// <summary>
        /// フォルダ[folderId]のサブフォルダの取得。
        /// </summary>
        /// <param name="selKey">検索キー。</param>
        /// <returns>データリーダ。</returns>
        public VSDDDataReader LoadSubFolders(Hashtable selKey)
        {
            // The cnt subquery yields this folder's own ID when at least one folder has it as
            // ParentID, and NULL otherwise. It acts as a has-children flag rather than a count.
            // Rows are the direct children of @folderId only.
            string sql = @"
select FolderID, ParentID, Name, Type, Comment, CreationTime, 
LastWriteTime,(select top 1 t1.FolderID from Folders t2 where t1.FolderID=t2.ParentID) as cnt from Folders t1 where t1.ParentID = '@folderId'";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return this._accessor.Select(sql);
        }
        /// <summary>
        /// フォルダの情報を取得する
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns></returns>
        public VSDDDataReader LoadFolder(Hashtable selKey)
        {
            // Same columns and has-children flag as LoadSubFolders, but it selects the folder
            // whose own ID is @folderId.
            string sql = @"
select FolderID, ParentID, Name, Type, Comment, CreationTime, 
LastWriteTime,(select top 1 t1.FolderID from Folders t2 where t1.FolderID=t2.ParentID) as cnt from Folders t1 where t1.FolderID = '@folderId'";
            		
            sql = DBHandlingUtil.SqlMake(sql, selKey);
		
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// FolderIDを取得する
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns></returns>
        public VSDDDataReader SelectFolderID(Hashtable selKey)
        {
            // Returns a row only when the folder exists with exactly the given @folderType, so an
            // empty reader means missing ID or wrong type.
            string sql = @"
select FolderID from Folders
where FolderID = '@folderId' and Type = '@folderType'";
	
            sql = DBHandlingUtil.SqlMake(sql, selKey);
		
            return this._accessor.Select(sql);
        }
        /// <summary>
        /// 指定したフォルダ名のフォルダID一覧を取得する
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public List<string> SelectFolderID(string folderName, bool isCaseSensitive)
        {
            List<string> folderIds = new List<string>();
            string sql = @"
SELECT
    FolderID,
    Name
FROM
    Folders
Where
    Name = @Name";
            Dictionary<string, object> selKey = new Dictionary<string, object>();
            selKey.Add("@Name", folderName);

            using (VSDDDataReader reader = this._accessor.Select(sql, selKey))
            {
                while (reader.Read())
                {
                    // The SQL equality follows the database collation. When isCaseSensitive is
                    // true, this culture-aware, case-sensitive string.Compare drops rows whose
                    // stored name differs from folderName only in letter case.
                    if (isCaseSensitive)
                    {
                        string name = reader.GetString("Name");
                        if (string.Compare(folderName, name, false) != 0)
                        {
                            continue;
                        }
                    }

                    string id = reader.GetString("FolderID");
                    folderIds.Add(id);
                }
            }

            return folderIds;
        }
        /// <summary>
        /// フォルダの登録順を取得する
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns></returns>
        public VSDDDataReader SelectFolderIDList(Hashtable selKey)
        {
            // Because FolderPaths includes the Hop 0 self row, the result lists @folderId itself
            // plus every folder below it at any depth.
            string sql = @"SELECT FP.LeafID FROM FolderPaths as FP WHERE FP.NodeID = '@folderId'";

            sql = DBHandlingUtil.SqlMake(sql, selKey);
		
            return this._accessor.Select(sql);
        }
        
        #region フォルダの削除

        /// <summary>
        /// Folderの削除
        /// </summary>
        /// <param name="dbKey"></param>
        /// <returns></returns> 
        public int DeleteForFoldersFolder(Hashtable dbKey)
        {
            // The subquery reads FolderPaths, so this delete must run before
            // DeleteForFolderPathsFolder. Once those rows are gone, the subquery matches nothing
            // and no Folders rows would be removed.
            string sql = @"
delete from Folders where
FolderID in (
  select FP.LeafID
  from FolderPaths as FP
  where FP.NodeID = '@folderId'
    and FP.Hop >= @minHop)";

            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// FolderPathの削除
        /// </summary>
        /// <param name="dbKey"></param>
        /// <returns></returns> 
        public int DeleteForFolderPathsFolder(Hashtable dbKey)
        {
            // Removes every FolderPaths row, of any hop, whose leaf lies at least @minHop levels
            // below @folderId. This drops the whole ancestor chain of each removed folder, not
            // only its link to @folderId.
            string sql = @"
delete from FolderPaths where
LeafID in (
  select FP.LeafID
  from FolderPaths as FP
  where FP.NodeID = '@folderId'
    and FP.Hop >= '@minHop')";

            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return this._accessor.Delete(sql);
        }

        #endregion


        /// <summary>
        ///  フォルダ名更新   
        /// </summary> 
        /// <returns>int：更新件数</returns> 
        public int UpdateFolderName(Hashtable updateKeys)
        {
            // Renames the single folder @folderId. The new name is placed inside N'...' so Unicode
            // text is kept; the return value is the update count.
            string sql = @"
update Folders set Name = N'@folderName'
where FolderID = '@folderId'";

            sql = DBHandlingUtil.SqlMake(sql, updateKeys);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// フォルダ情報を更新する
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="dataMap"></param>
        /// <returns></returns>
        public int UpdateFolders(string folderId, IDictionary<string, object> dataMap)
        {
            // Sets the given columns of folder folderId from dataMap. The caller's dataMap is
            // changed: LastWriteTime is added as null when absent, and both date columns are
            // removed once written.
            if (dataMap == null) throw new ArgumentNullException("dataMap");

            StringBuilder sql = new StringBuilder(1024);

            sql.Append(@"
update Folders set");

            // Adding LastWriteTime as null guarantees every update also refreshes the modification
            // time to GETDATE().
            if (!(dataMap.ContainsKey("LastWriteTime")))
            {
                dataMap.Add("LastWriteTime", null);
            }
            // The keys are copied first because dataMap.Remove runs inside the loop, and removing
            // while enumerating the dictionary's own key collection would throw.
            List<string> columnList = new List<string>(dataMap.Keys);
            // The first column gets a plain space before it and every later one a comma, giving,
            // for example, set Name = 'x', LastWriteTime = GETDATE().
            string delimita = " ";
            foreach (string column in columnList)
            {
                sql.Append(delimita);
                delimita = ", ";

                object val = dataMap[column];
                if ("CreationTime".Equals(column) || "LastWriteTime".Equals(column))
                {
                    // A null date means the server clock. Any other value must be a DateTime or
                    // the cast throws InvalidCastException; it is formatted by
                    // ComponentsUtil.BuildToDateTimeString and appended unquoted.
                    if (val == null)
                    {
                        sql.Append(column).Append(" = GETDATE()");
                    }
                    else
                    {
                        string dateString = ComponentsUtil.BuildToDateTimeString((DateTime)val);
                        sql.Append(column).Append(" = ").Append(dateString);
                    }
                    dataMap.Remove(column);
                }
                else
                {
                    // Other values are converted with Convert.ToString and single quotes are
                    // doubled. For example, O'Neil becomes 'O''Neil'.
                    sql.Append(column).Append(" = '").Append(Convert.ToString(val).Replace("'", "''")).Append("'");
                }
            }

            sql.Append("where FolderID = '").Append(Convert.ToString(folderId).Replace("'", "''")).Append("'");

            string statement = sql.ToString();

            return this._accessor.Update(statement);
        }


        /// <summary>
        /// ゴミ箱配下にある部品表（空フォルダの場合は、Select文が0件で返ってくる)
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns></returns>
        public VSDDDataReader SelectComponentUnderRecycler(Hashtable selKey)
        {
            // PC picks the top-level component above @compID: the ComponentPaths node with the
            // greatest Hop for that leaf. Its ParentID is the folder holding it. The outer query
            // then returns that folder's farthest ancestor NodeID and Hop, or no row when any link
            // is missing.
            string sql = @"
SELECT Top 1
PF.NodeID,
PF.Hop
FROM
Components C,
FolderPaths PF,
( SELECT Top 1 NodeID FROM ComponentPaths
  WHERE LeafID='@compID'
  ORDER BY Hop DESC ) PC
WHERE
C.ParentID=PF.LeafID
AND
C.ComponentID=PC.NodeID
ORDER BY PF.Hop DESC";

            sql = DBHandlingUtil.SqlMake(sql, selKey);
		
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// Rootフォルダ(SchedileFolderは除く)を取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader SelectRootFolderExceptSP()
        {
            // Lists top-level folders, meaning those with an empty ParentID, whose Type is FOLDER;
            // folders of any other type at the root are left out.
            string sql = @"
SELECT FolderID, Name 
FROM
	Folders AS F
WHERE
		 F.Type='FOLDER'
	AND F.ParentID = ''
";
            return this._accessor.Select(sql);
        }


        /// <summary>
        /// 曲げスケジュールフォルダの作成
        /// </summary>
        /// <returns></returns>
        public string CreateBendScheduleFolder(string wcNo, string wcName)
        {
            string folderName = DBHandlingUtil.createBendScheduleFolderName(wcNo, wcName);
            string bendScheduleFolderId = IdUtil.BendScheduleFolderID;

            // 対象の加工指示フォルダがあるかチェック
            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@BendScheduleFolder", bendScheduleFolderId);
            selKey.Add("@FolderName", folderName);

            string sql = @"
SELECT FOLDERID
FROM FOLDERS
WHERE 
    PARENTID='@BendScheduleFolder'
    AND NAME=N'@FolderName'
";
            string id = string.Empty;

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                // Only the first matching row is used; if several folders share the name under
                // this parent, the rest are ignored.
                while (reader.Read())
                {
                    id = (string)reader.GetValue(0);
                    break;
                }
            }

            // ない場合は作成、ある場合はそのIDを返す
            if (string.IsNullOrEmpty(id))
            {
                // フォルダ新規登録
                Hashtable insKey = new Hashtable();
                id = ComponentsUtil.CreateFolderId();
                insKey.Clear();
                insKey.Add("@newFolderId", id);
                insKey.Add("@parentId", bendScheduleFolderId);
                insKey.Add("@folderName", folderName);
                insKey.Add("@folderType", "FOLDER");
                insKey.Add("@comment", string.Empty);
                // CreateFolder runs before CreateFolderPaths because the path insert builds the
                // Hop 0 row by selecting the new folder from Folders.
                this.CreateFolder(insKey);

                // フォルダパス新規登録
                insKey.Clear();
                insKey.Add("@newFolderId", id);
                insKey.Add("@parentId", bendScheduleFolderId);
                this.CreateFolderPaths(insKey);
            }

            return id;
        }

        /// <summary>
        /// 加工指示フォルダの削除
        /// </summary>
        /// <returns></returns>
        public int DeleteBendScheduleFolder(string folderId)
        {
            string bendScheduleFolderId = IdUtil.BendScheduleFolderID;

            // 対象の加工指示フォルダを削除する
            Hashtable deleteKey = new Hashtable();
            deleteKey.Clear();
            deleteKey.Add("@BendScheduleFolder", bendScheduleFolderId);
            deleteKey.Add("@FolderId", folderId);

            string sql = @"
DELETE FROM FOLDERS
WHERE 
    PARENTID='@BendScheduleFolder'
    AND FOLDERID='@FolderId'
";

            sql = DBHandlingUtil.SqlMake(sql, deleteKey);
	
            return this._accessor.Delete(sql);
        }


        /// <summary>
        /// 指定したパスからフォルダIDを取得する
        /// </summary>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public string FindFolderId(string targetPath)
        {
            // Resolves a separator-delimited path of names to a folder ID, starting from a
            // top-level folder. Null input gives null and a root path gives IdUtil.RootFolderId. A
            // path that matches nothing also yields null.
            if (targetPath == null) return null;

            if (IdUtil.IsRootFolderPath(targetPath))
            {
                // ルートフォルダのとき
                return IdUtil.RootFolderId; 
            }

            char[] splitter = { vSDDPath.PathSeparatorChar };
            // Empty segments are dropped, so doubled, leading or trailing separators do not add
            // levels.
            string[] folderNameArray = targetPath.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            
            // join用のテーブル結合条件Build
            StringBuilder innerJoinCondition = new StringBuilder();

            // IDを取得するための絞り込み条件Build用
            StringBuilder whereCondition = new StringBuilder();

            // 名前のパラメータ
            Dictionary<string, object> selKey = new Dictionary<string, object>();
            
            // ベースとなるフォルダを結合する
            innerJoinCondition.Append(" Folders AS f0 ");
            whereCondition.Append(" f0.ParentID = '' ");

            // 配列順（指定したフォルダ直下から遡る）
            int cnt = 0;
            // For each name, the query adds one more Folders alias joined to the previous one by
            // ParentID, plus a name condition. For example, A, B and C produce ((Folders f0 JOIN
            // f1) JOIN f2) with f0.ParentID = '' and f0, f1, f2 named @Name0, @Name1, @Name2.
            foreach (string folderName in folderNameArray)
            {
                // From the third name onward, the join built so far is wrapped in parentheses
                // before the next JOIN is added. This keeps each INNER JOIN nested left to right.
                if (cnt > 1)
                {
                    innerJoinCondition.Insert(0, "(");
                    innerJoinCondition.Append(") ");
                }

                if (cnt > 0)
                {
                    innerJoinCondition.AppendFormat(" INNER JOIN Folders AS f{0} ON f{1}.FolderID = f{0}.ParentID ", cnt, cnt - 1);
                }

                whereCondition.AppendFormat(" AND f{0}.Name = @Name{0} ", cnt);
                selKey.Add(string.Format("@Name{0}", cnt), folderName);
                ++cnt;
            }
            
            // The selected alias is the last one, f(Length-1), so the ID returned belongs to the
            // deepest named folder.
            string statement
                = string.Format(
                    "SELECT f{0}.FolderID FROM {1} WHERE {2} "
                        , folderNameArray.Length - 1
                        , innerJoinCondition.ToString()
                        , whereCondition.ToString()
                );

            // 実行
            string ret = null;
            using (VSDDDataReader reader = this._accessor.Select(statement, selKey))
            {
                // Only the first row is read; if sibling folders share a name, which match is
                // returned depends on the row order the server produces.
                if (reader.Read())
                {
                    ret = reader.GetString("FolderID");
                }
            }

            return ret;
        }

        /// <summary>
        /// 指定したフォルダの階層構造を取得する
        /// </summary>
        /// <param name="FolderID"></param>
        /// <param name="NodeLevel"></param>
        /// <param name="MaxLevel"></param>
        /// <param name="ExcludeTrash"></param>
        /// <param name="ExcludeSchedule"></param>
        /// <param name="folderNameCondition"></param>
        /// <returns></returns>
        public VSDDDataReader GetPathStructure(
            string FolderID
            , int NodeLevel
            , int MaxLevel
            , bool ExcludeTrash
            , bool ExcludeSchedule
            , string folderNameCondition
            )
        {
            StringBuilder selectCondition = new StringBuilder();
            StringBuilder innerJoinCondition = new StringBuilder();
            StringBuilder whereCondition = new StringBuilder();

            innerJoinCondition.AppendFormat(" FOLDERS f0 ");

            // Builds MaxLevel+1 chained aliases f0..fMaxLevel, each the child of the one before.
            // Every result row is one full chain of folders, with NAMEj and FOLDERIDj for each
            // level. For example, MaxLevel 2 gives NAME0, FOLDERID0, NAME1, FOLDERID1, NAME2 and
            // FOLDERID2. Because the joins are inner joins, only chains that reach the full depth
            // appear.
            for (int j = 0; j < MaxLevel + 1; j++)
            {
                // 1.Inner join の自身に対してのConditionの追加
                if (j > 1)
                {
                    innerJoinCondition.Insert(0, " ( ");
                    innerJoinCondition.Append(" ) ");
                }

                // 2.ORDER BY で使用する 各階層の Folder をキーにしたの条件追加
                if (j > 0)
                {
                    selectCondition.Append(" , ");
                    innerJoinCondition.AppendFormat(" INNER JOIN FOLDERS f{0} ON f{1}.FOLDERID = f{0}.PARENTID ", j, (j - 1));
                }

                // 3.Select結果として取得する、階層毎のフォルダ名の情報
                selectCondition.AppendFormat(" f{0}.Name AS NAME{0} ", j);
                selectCondition.AppendFormat(" , f{0}.FOLDERID AS FOLDERID{0} ", j);
            }

            // inner join のなかの 取得対象条件の条件追加
            if ("".Equals(FolderID))
            {
                whereCondition.AppendFormat(" f{0}.PARENTID = @ParentID ", NodeLevel);
            }
            else
            {
                whereCondition.AppendFormat(" f{0}.FOLDERID = @ParentID ", NodeLevel);
            }

            // The two exclusions test only f0, the top of each chain, so they drop whole subtrees
            // under those fixed top-level IDs.
            if (ExcludeTrash)
            {
                whereCondition.Append(" AND f0.FOLDERID <> '1f' ");
            }
            if (ExcludeSchedule)
            {
                whereCondition.Append(" AND f0.FOLDERID <> 'schedulellllllllllllllllllllllllf' ");
            }


            // The name filter is applied to the deepest alias, fMaxLevel, and is skipped for an
            // empty condition or a single asterisk. The pattern is converted by
            // PIOperatorUtil.ConvWildCard before being bound to @FolderName.
            if (!string.IsNullOrEmpty(folderNameCondition) && !folderNameCondition.Equals("*"))
            {
                whereCondition.AppendFormat(" AND f{0}.Name like @FolderName", MaxLevel);
            }

            string statement
                = string.Format(
                    "SELECT {0} FROM {1} WHERE {2} ORDER BY f{3}.FOLDERID "
                        , selectCondition.ToString()
                        , innerJoinCondition.ToString()
                        , whereCondition.ToString()
                        , MaxLevel
                );

            Dictionary<string, object> dbKeys = new Dictionary<string, object>();
            dbKeys.Add("@ParentID", FolderID);
            if (!string.IsNullOrEmpty(folderNameCondition) && !folderNameCondition.Equals("*"))
            {
                string folderName = PIOperatorUtil.ConvWildCard(folderNameCondition, null);
                dbKeys.Add("@FolderName", folderName);
            }

            // 階層分取得する
            return this._accessor.Select(statement, dbKeys);
        }

        /// <summary>
        /// Returns how deep a folder sits: the largest Hop among its ancestor rows, which equals
        /// its number of ancestors. An empty ID gives 0, and so does an ID with no FolderPaths
        /// rows.
        /// </summary>
        public int GetFolderLevelFromFolderID(string FolderID)
        {
            if("".Equals(FolderID))
            {
                // ルートの場合は0を返す
                return 0;
            }
            StringBuilder selectCondition = new StringBuilder();
            selectCondition.Append("SELECT MAX( Hop ) AS MAX_HOP ");
            selectCondition.Append("FROM FolderPaths ");
            selectCondition.Append("WHERE LEAFID = @LEAFID ");

            Dictionary<string, object> dbKeys = new Dictionary<string, object>();
            dbKeys.Add("@LEAFID", FolderID);

            int ret = 0;
            using(VSDDDataReader reader = this._accessor.Select(selectCondition.ToString(),dbKeys))
            {
                // MAX returns a row even when nothing matches. The empty-string check skips
                // reading it when the value converts to empty text, leaving ret at 0.
                if(reader.Read() && !("".Equals(reader.GetValue(0).ToString()))) 
                {
                    ret = reader.GetInt16("MAX_HOP");
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the deepest level present anywhere in FolderPaths, or 0 when the table yields no
        /// value. MAX yields a single row, so the loop reads once.
        /// </summary>
        public int GetMaxFolderLevel()
        {
            StringBuilder selectCondition = new StringBuilder();
            selectCondition.Append("SELECT MAX( Hop ) AS MAX_HOP ");
            selectCondition.Append("FROM FolderPaths ");


            int ret = 0;
            using (VSDDDataReader reader = this._accessor.Select(selectCondition.ToString()))
            {
                while (reader.Read())
                {
                    if (!("".Equals(reader.GetValue(0).ToString())))
                    {
                        ret = reader.GetInt16("MAX_HOP");
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Lists every folder exactly FolderLevel levels below a top-level folder, by chaining
        /// FolderLevel+1 aliases as in GetPathStructure and selecting only the last one. For
        /// example, level 0 returns the top-level folders themselves. Hop is returned as the
        /// constant FolderLevel.
        /// </summary>
        public VSDDDataReader GetFolderListFromFolderLevel(int FolderLevel)
        {
            StringBuilder selectCondition = new StringBuilder();
            StringBuilder innerJoinCondition = new StringBuilder();
            StringBuilder whereCondition = new StringBuilder();

            innerJoinCondition.AppendFormat(" FOLDERS f0 ");

            for (int j = 0; j < FolderLevel + 1; j++)
            {
                // 1.Inner join の自身に対してのConditionの追加
                if (j > 1)
                {
                    innerJoinCondition.Insert(0, " ( ");
                    innerJoinCondition.Append(" ) ");
                }

                // 2.ORDER BY で使用する 各階層の Folder をキーにしたの条件追加
                if (j > 0)
                {
                    innerJoinCondition.AppendFormat(" INNER JOIN FOLDERS f{0} ON f{1}.FOLDERID = f{0}.PARENTID ", j, (j - 1));
                }

            }

            selectCondition.AppendFormat(" f{0}.NAME AS Name "
                + " , f{0}.FOLDERID AS FolderID "
                + " , f{0}.PARENTID AS ParentID"
                + ", {0} AS Hop ",FolderLevel);


            // ゴミ箱は除く
            whereCondition.Append(" f0.PARENTID = ''  AND f0.FOLDERID <> '1f' ");

            string statement
                = string.Format(
                    "SELECT {0} FROM {1} WHERE {2} "
                        , selectCondition.ToString()
                        , innerJoinCondition.ToString()
                        , whereCondition.ToString()
                );

            return this._accessor.Select(statement);
        }

        /// <summary>
        /// Returns the NodeID with the greatest Hop for leafId, which is the top-level ancestor of
        /// that folder, or the folder itself at the top level. It returns null when the folder has
        /// no FolderPaths rows.
        /// </summary>
        public string GetNodeIdOfMaxHop(string leafId)
        {
            string sql = @"
SELECT
    NodeID
FROM
    FolderPaths
WHERE
    LeafID = @LeafID
Order By
    Hop Desc
";

            Dictionary<string, object> selKey = new Dictionary<string, object>();
            selKey.Add("@LeafID", leafId);

            // 実行
            string ret = null;
            using (VSDDDataReader reader = this._accessor.Select(sql, selKey))
            {
                if (reader.Read())
                {
                    ret = reader.GetString("NodeID");
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns IDs of direct children of '1f' created more than settingDeleteDays days ago. The
        /// first branch requires at least one component in the folder whose ComponentID no
        /// component lists as RelatedID. The second branch requires at least one subfolder. A child
        /// with neither components nor subfolders is not returned.
        /// </summary>
        public List<string> GetAutoDeleteFolderList(int settingDeleteDays)
        {
            // Subtracting an integer from GETDATE() moves it back that many days. For example, 30
            // keeps folders created more than 30 days before now. UNION removes the duplicates
            // that the joins produce for folders with several matching children.
            string sql = @"
SELECT  FL.[FolderID]
  FROM [vSDD].[dbo].[Folders] AS FL
  INNER JOIN [vSDD].[dbo].[Components] AS COMP ON  FL.[FolderID] = COMP.[ParentID] 
  WHERE FL.[ParentID] = '1f' and FL.[CreationTime] < GETDATE() - " + settingDeleteDays.ToString() + @"and
    COMP.ComponentID NOT in ( select [RelatedID] from vSDD.dbo.Components where [RelatedID] is NOT NULL )
            union
  SELECT  FL.[FolderID]
  FROM [vSDD].[dbo].[Folders] AS FL
  INNER JOIN [vSDD].[dbo].[Folders] AS FL2 ON  FL.[FolderID] = FL2.[ParentID]
  WHERE FL.[ParentID] = '1f' and FL.[CreationTime] < GETDATE() - " + settingDeleteDays.ToString();

            List<string> ret = new List<string>();

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    ret.Add(reader.GetValue("FolderID").ToString());
                }
            }

            return ret;
        }


        /// <summary>
        /// 指定したフォルダ直下のComponentsから、他部品に依存していない部品一覧を返却する
        /// </summary>
        /// <param name="folderIDs"></param>
        /// <returns></returns>
        public VSDDDataReader SelectComponentsWithoutRelated(string folderIDs)
        {
            // The LEFT JOIN returns one row per reference, with a null ReferenceComponentID when
            // there is none. The NOT EXISTS removes any component that another component names as
            // its RelatedID.
            string sql = new StringBuilder().
                AppendLine("SELECT ").
                AppendLine("    C.ComponentID ").
                AppendLine("    ,C.ParentID ").
                AppendLine("    ,C.Name ").
                AppendLine("    ,C.Type ").
                AppendLine("    ,R.ReferenceComponentID ").
                AppendLine("FROM ").
                AppendLine("    Components AS C ").
                AppendLine("LEFT JOIN ").
                AppendLine("    ComponentReference AS R ").
                AppendLine("ON ").
                AppendLine("    C.ComponentID = R.ComponentID ").
                AppendLine("WHERE ").
                AppendLine("    ParentID IN ( {0} ) AND ").
                AppendLine("    NOT EXISTS ").
                AppendLine("    (SELECT ").
                AppendLine("        * ").
                AppendLine("    FROM ").
                AppendLine("        Components AS C2 ").
                AppendLine("    WHERE ").
                AppendLine("        C.ComponentID = C2.RelatedID) ").
                ToString();
            sql = string.Format(sql, folderIDs);
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// RooftoFolder直下1階層ResourceFolderを除く同名フォルダを取得する。
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader LoadDuplicateFolders()
        {
            // Both halves apply the same filter: Type FOLDER and not in FolderPaths under '1f',
            // where the self row also removes '1f' itself. F5 keeps names occurring more than
            // once, and joining it back to F4 returns every folder carrying such a name with its
            // occurrence count, sorted by name then ID.
            string sql = @"
SELECT
  F4.FolderID
  ,F4.Name
  ,F5.FolderCount
FROM 
(
  SELECT * FROM Folders
  WHERE
    Type='FOLDER'
    AND FolderID NOT IN 
    (
      SELECT DISTINCT (F.FolderID)
      FROM Folders AS F LEFT JOIN FolderPaths as FP
        ON F.FolderID=FP.LeafID
      WHERE fp.NodeID='1f' 
    )  
) AS F4
INNER JOIN 
(
    SELECT F0.Name, COUNT(F0.Name) AS FolderCount FROM Folders AS F0
    WHERE
      F0.Type='FOLDER'
      AND F0.FolderID NOT IN 
      (
        SELECT  DISTINCT (F.FolderID)
        FROM
          Folders AS F LEFT JOIN FolderPaths as FP
          ON F.FolderID=FP.LeafID
        WHERE fp.NodeID='1f' 
      )
    GROUP BY F0.Name HAVING COUNT(*) > 1
) AS F5
ON F4.Name=F5.Name
ORDER BY F4.Name,F4.FolderID
";

		    return this._accessor.Select(sql);
        }

        /// <summary>
        /// ゴミ箱を除く同名フォルダがあるかを返す
        /// </summary>
        /// <param name="folderNames"></param>
        /// <returns></returns>
        public bool IsExistSameNameExceptRecycle(List<string> folderNames)
        {
            // The excluded set covers folders under '1f' at any depth unless their own Type is SP,
            // plus every folder whose direct parent is an SP folder other than '1f'. A folder
            // without a parent row cannot be excluded, because of the inner join to Par.
            string sql = @"
SELECT TOP 1 FolderID FROM Folders
WHERE FolderID NOT IN
    (
	    SELECT DISTINCT(F.FolderID)
	    FROM
		    ( Folders AS F INNER JOIN Folders Par
			    ON F.ParentID=Par.FolderID
		    ) LEFT JOIN FolderPaths as FP
		    ON F.FolderID=FP.LeafID
	    WHERE (fp.NodeID='1f' AND F.Type<>'SP') OR (Par.Type='SP' AND Par.FolderID<>'1f')
    )
	AND Name IN ({0})
";
            // Each string from makeIDListStrSeparate is placed inside IN ( ... ) as is. One query
            // runs per string, the first row found returns true, and an empty name list returns
            // false.
            List<string> foldersList = DBHandlingUtil.makeIDListStrSeparate(folderNames);

            foreach (string folders in foldersList)
            {
                string statement
                    = string.Format(
                               sql
                                   , folders);

                using (VSDDDataReader reader = this._accessor.Select(statement))
                {
                    while (reader.Read())
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// ゴミ箱を除く同名フォルダがあるかを返す
        /// </summary>
        /// <param name="folders"></param>
        /// <returns></returns>
        public bool IsExistSameNameWithoutOwnExceptRecycle(Dictionary<string, string> folders)
        {
            // Same exclusions as IsExistSameNameExceptRecycle. It also skips the folders being
            // checked, so a folder does not count as its own duplicate.
            string sql = @"
SELECT TOP 1 FolderID FROM Folders
WHERE
	FolderID NOT IN
    (
	    SELECT DISTINCT(F.FolderID)
	    FROM
		    ( Folders AS F INNER JOIN Folders Par
			    ON F.ParentID=Par.FolderID
		    ) LEFT JOIN FolderPaths as FP
		    ON F.FolderID=FP.LeafID
	    WHERE (fp.NodeID='1f' AND F.Type<>'SP') OR (Par.Type='SP' AND Par.FolderID<>'1f')
    )
	AND Name IN ({0})
    AND FolderID NOT IN ({1})
";
            // Keys are folder IDs, used in FolderID NOT IN, and values are names, used in Name IN.
            // The Keys and Values of one Dictionary enumerate in matching order, so entry i of
            // each list is paired by index and both lists must come back with the same count.
            List<string> keyList = DBHandlingUtil.makeIDListStrSeparate(folders.Keys.ToList());
            List<string> valueList = DBHandlingUtil.makeIDListStrSeparate(folders.Values.ToList());
            for (int i = 0; i < keyList.Count; i++)
            {
                string key = keyList[i];
                string value = valueList[i];
                string statement
                    = string.Format(
                               sql
                                   , value
                                   , key);

                using (VSDDDataReader reader = this._accessor.Select(statement))
                {
                    while (reader.Read())
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// 名前を指定して、通常フォルダ(種別：FOLDER)を取得する
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public VSDDDataReader SelectNormalFolder(string folderName)
        {
            // The subquery removes every folder lying under any SP-type folder, and the SP folders
            // themselves through their Hop 0 rows. Folders of other types that are outside an SP
            // subtree and carry the name are still returned.
            string sql = @"
SELECT * FROM Folders
WHERE
	FolderID NOT IN 
	(
		SELECT
		DISTINCT (F.FolderID)
		FROM
		Folders AS F
		LEFT JOIN FolderPaths as FP
		ON F.FolderID=FP.LeafID
		WHERE fp.NodeID IN 
		(
			SELECT FolderID From Folders WHERE Type='SP'
		)
	)  
	AND Name=@FolderName
";
            Dictionary<string, object> dbKeys = new Dictionary<string, object>() { { "@FolderName", folderName } };

            return this._accessor.Select(sql, dbKeys);
        }
    }
}
