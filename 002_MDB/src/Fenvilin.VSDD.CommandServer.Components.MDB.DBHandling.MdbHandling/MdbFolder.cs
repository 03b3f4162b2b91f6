/*
 * Stores and queries a folder tree held in two Access tables: Folders, with one row per folder and
 * its ParentID, and FolderPaths, which links each folder (LeafID) to itself and to every ancestor
 * (NodeID) with their distance (Hop). Most methods put their inputs into a SQL template, either
 * through DBHandlingUtil.SqlMake, which fills quoted @ tokens from a Hashtable, or through the
 * accessor's dictionary-parameter overload, and then hand the text to the shared MdbAccessor.
 * Creating a folder takes CreateFolder followed by CreateFolderPaths, because the path insert
 * reads the new Folders row. Deep lookups build chains of self-joins on Folders instead of using
 * FolderPaths. Methods that return a VSDDDataReader leave it open, so the caller must dispose it.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Common;
using Fenvilin.VSDD.CommandServer;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;

#endregion

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    public class MdbFolder : IDbFolder, IDbHandling
    {
        #region imprements
        /// <summary>
        /// The only state the class holds; every query in the class runs through it.
        /// </summary>
        private MdbAccessor _accessor;
        public IDbAccessor Accessor
        {
            // The setter casts, so assigning any IDbAccessor that is not an MdbAccessor throws
            // InvalidCastException.
            set { this._accessor = (MdbAccessor)value; }
            get { return this._accessor; }
        }
        #endregion

        /// <summary>
        /// default constructe
        /// </summary>
        public MdbFolder(MdbAccessor acces) { _accessor = acces; }

        #region methods
        public Int32 CreateFolder(Hashtable insKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            sb.Append(@"
insert into Folders
(FolderID, ParentID, Name, Type, Comment, CreationTime, LastWriteTime)
values
('@newFolderId', '@parentId', '@folderName', '@folderType', '@comment', Now(), Now())");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), insKey);
            return _accessor.Insert(strExecute);
        }

        /// <summary>
        /// <para>new folder's path create.</para>
        /// <para>connect own hop 0 and parent's connectionS' hop+1.</para>
        /// </summary>
        public Int32 CreateFolderPaths(Hashtable insKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // The hop-0 self row is selected from Folders, so it is written only if the folder row
            // already exists. For example, if parent P has rows (P,0,P) and (P,1,R), new folder N
            // gets (N,0,N), (N,1,P) and (N,2,R).
            sb.Append(@"
insert into FolderPaths (LeafID, Hop, NodeID)
select * from
(
select '@newFolderId' as LeafID, 0 as Hop, '@newFolderId' as NodeID from Folders as F
where F.FolderID = '@newFolderId'
union
select '@newFolderId' as LeafID, P.Hop + 1 as Hop, P.NodeID from FolderPaths as P
where P.LeafID = '@parentId'
)");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), insKey);
            return _accessor.Insert(strExecute);
        }

        public String FindFolderPath(String folderId)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Sorting by Hop descending puts the outermost ancestor first and the folder itself
            // last.
            sb.Append(@"
select FO2.Name as folderName, FP1.Hop as folderHop
from FolderPaths as FP1
inner join Folders as FO2 on FP1.NodeID = FO2.FolderID
where FP1.LeafID = '@folderId'
order by  FP1.Hop desc");

            Hashtable keyMap = new Hashtable();
            keyMap.Add("@folderId", folderId);
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), keyMap);

            StringBuilder folderPathBuff = new StringBuilder();
            using (VSDDDataReader reader = _accessor.Select(strExecute))
            {
                while (reader.Read())
                {
                    // Adds a separator before every name except the first. With hops R=2, P=1, N=0
                    // the result is "R", separator, "P", separator, "N"; an unknown ID gives an
                    // empty string.
                    if (0 < folderPathBuff.Length) {
                        folderPathBuff.Append(vSDDPath.PathSeparatorChar);
                    }
                    String folderName = reader.GetString("folderName");
                    folderPathBuff.Append(folderName);
                }
            }
            return folderPathBuff.ToString();
        }


        public VSDDDataReader BuildFolderPathMap(Hashtable selKey)
        {
            if (selKey == null) {
                throw new ArgumentNullException("selKey");
            }

            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // An empty @rootId starts from every top-level folder (ParentID ''); any other value
            // starts from that folder. FP1 picks the leaves at the requested distance below the
            // start (exactly at @targetFolderHop, or at least that far when recursive), and FP2
            // brings in every ancestor of each leaf. The ordering lists each leaf's ancestor names
            // from the top down.
            sb.Append(@"
select
FP1.Hop as folderDepth, FP1.LeafID as folderLeafId,
FP2.Hop as folderHop, F2.Name as folderName
from Folders as F1, FolderPaths as FP1, FolderPaths as FP2, Folders as F2
where (F1.ParentID = '@rootId' and '@rootId' = ''
         or F1.FolderID = '@rootId' and '@rootId' <> '')
  and F1.FolderID = FP1.NodeID
  and FP1.LeafID = FP2.LeafID
  and FP2.NodeID = F2.FolderID
  and (FP1.Hop >= @targetFolderHop and @isFolderRecursive = true
         or FP1.Hop = @targetFolderHop and @isFolderRecursive = false)
order by FP1.Hop, FP1.LeafID, FP2.Hop desc");

            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), selKey);
            return _accessor.Select(strExecute);
        }

        public VSDDDataReader BuildFolderPathMapExceptTrash(Hashtable selKey)
        {
            if (selKey == null) {
                throw new ArgumentNullException("selKey");
            }

            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Uses the same start and depth selection as BuildFolderPathMap and also returns the
            // starting folder's name as AncestorFolder.
            sb.Append(@"
select
FP1.Hop as folderDepth, FP1.LeafID as folderLeafId, F1.Name as AncestorFolder,
FP2.Hop as folderHop, F2.Name as folderName
from Folders as F1, FolderPaths as FP1, FolderPaths as FP2, Folders as F2
where (F1.ParentID = '@rootId' and '@rootId' = ''
         or F1.FolderID = '@rootId' and '@rootId' <> '')
  and F1.FolderID = FP1.NodeID
  and FP1.LeafID = FP2.LeafID
  and FP2.NodeID = F2.FolderID
  and (FP1.Hop >= @targetFolderHop and '@isFolderRecursive' = true
         or FP1.Hop = @targetFolderHop and '@isFolderRecursive' = false)
order by FP1.Hop, FP1.LeafID, FP2.Hop desc");

            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), selKey);
            return _accessor.Select(strExecute);
        }

        public Int32 UpdateParentFolderLastWriteTime(Hashtable updateKeys)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Changes only LastWriteTime on the one folder given by @folderId.
            sb.Append(@"
update Folders set LastWriteTime = Now()
where FolderID = '@folderId'");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), updateKeys);
            return _accessor.Update(strExecute);
        }

        public VSDDDataReader LoadSubFolders(Hashtable selKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // The cnt subquery returns the parent's own FolderID when at least one folder has it
            // as ParentID, and NULL otherwise, so a non-null cnt means the row has children.
            sb.Append(@"
select FolderID, ParentID, Name, Type, Comment, CreationTime, 
LastWriteTime,(select top 1 t1.FolderID from Folders t2 where t1.FolderID=t2.ParentID) as cnt from Folders t1 where t1.ParentID = '@folderId'");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), selKey);
            return _accessor.Select(strExecute);
        }


        public VSDDDataReader LoadFolder(Hashtable selKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Same columns and cnt child marker as LoadSubFolders, but for the single folder whose
            // ID is given.
            sb.Append(@"
select FolderID, ParentID, Name, Type, Comment, CreationTime, 
LastWriteTime,(select top 1 t1.FolderID from Folders t2 where t1.FolderID=t2.ParentID) as cnt from Folders t1 where t1.FolderID = '@folderId'");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), selKey);
            return _accessor.Select(strExecute);
        }

        public VSDDDataReader SelectFolderID(Hashtable selKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Returns a row only when the ID exists and has the given Type, so an empty result
            // means either the ID is missing or its type differs.
            sb.Append(@"
select FolderID from Folders
where FolderID = '@folderId' and Type = '@folderType'");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), selKey);
            return _accessor.Select(strExecute);
        }

        /// <summary>
        /// Collects the IDs of every folder with this name anywhere in the tree; the name is passed
        /// as a real parameter rather than spliced into the text.
        /// </summary>
        public List<String> SelectFolderID(String folderName, Boolean isCaseSensitive)
        {
            List<String> folderIds = new List<String>();

            #region variables define
            StringBuilder sb = new StringBuilder();
            Dictionary<String, Object> selKey = new Dictionary<String, Object>();
            #endregion

            // フォルダID取得
            sb.Append(@"
SELECT
    FolderID,
    Name
FROM
    Folders
Where
    Name = @Name");

            selKey.Add("@Name", folderName);

            using (VSDDDataReader dr = _accessor.Select(sb.ToString(), selKey))
            {
                while (dr.Read())
                {
                    // The SQL equality may match names that differ only in case, so the
                    // case-sensitive String.Compare (ignoreCase false) drops those rows when the
                    // caller asks for an exact match.
                    if (isCaseSensitive)
                    {
                        String wFolderName = dr.GetString("Name");

                        if (String.Compare(folderName, wFolderName, false) != 0)
                        {
                            continue;
                        }
                    }

                    String wFolderID = dr.GetString("FolderID");
                    folderIds.Add(wFolderID);
                }
            }
            return folderIds;
        }

        // フォルダ直下のフォルダIDを取得する
        public VSDDDataReader SelectFolderIDList(Hashtable selKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Matches every FolderPaths row that names the folder as an ancestor, so the result
            // contains the folder itself (hop 0) and its descendants at every depth.
            sb.Append("SELECT FP.LeafID FROM FolderPaths as FP WHERE FP.NodeID = '@folderId'");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), selKey);
            return _accessor.Select(strExecute);
        }

        public Int32 DeleteForFoldersFolder(Hashtable dbKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // With @minHop 0 this deletes the folder and its whole subtree; with 1 it deletes only
            // the descendants. The subquery reads FolderPaths, so this must run before
            // DeleteForFolderPathsFolder removes those rows.
            sb.Append(@"
delete from Folders where
FolderID in (
  select FP.LeafID
  from FolderPaths as FP
  where FP.NodeID = '@folderId'
    and FP.Hop >= @minHop)");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), dbKey);
            return _accessor.Delete(strExecute);
        }

        public Int32 DeleteForFolderPathsFolder(Hashtable dbKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Removes every path row of the affected leaves, including their links to ancestors
            // above the given folder, so no path rows are left for deleted folders.
            sb.Append(@"
delete from FolderPaths where
LeafID in (
  select FP.LeafID
  from FolderPaths as FP
  where FP.NodeID = '@folderId'
    and FP.Hop >= @minHop)");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), dbKey);
            return _accessor.Delete(strExecute);
        }

        public Int32 UpdateFolderName(Hashtable updateKeys)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Renames a single folder and does not touch LastWriteTime; callers that need the
            // timestamp updated use UpdateParentFolderLastWriteTime or UpdateFolders.
            sb.Append(@"
update Folders set Name = '@folderName'
where FolderID = '@folderId'");
            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), updateKeys);
            return _accessor.Update(strExecute);
        }

        /// <summary>
        /// Builds an UPDATE from a column-to-value map. LastWriteTime is always set: if the key is
        /// missing it is added with null, which becomes Now().
        /// </summary>
        public Int32 UpdateFolders(String folderId, IDictionary<String, Object> dataMap)
        {
            if (dataMap == null) {
                throw new ArgumentNullException("dataMap");
            }
            #region variables define
            StringBuilder sb = new StringBuilder(1024);
            #endregion

            sb.Append(@"
update Folders set");
            if (! dataMap.ContainsKey("LastWriteTime")) {
                dataMap.Add("LastWriteTime", null);
            }
            // The loop runs over a copy of the keys, which allows date keys to be removed from
            // dataMap inside it. The caller's map is changed as a result: the date keys are gone
            // once the call returns.
            List<String> ks = new List<String>(dataMap.Keys);
            var head = " ";
            foreach (String key in ks) {
                sb.Append(head);
                head = ", ";
                Object v = dataMap[key];
                // A date column with a null value is written as Now(); any other value must be a
                // DateTime, is formatted by ComponentsUtil.BuildToDateTimeString and is written
                // without quotes.
                if ("CreationTime".Equals(key) || "LastWriteTime".Equals(key))
                {
                    if (v == null)
                    {
                        sb.Append(key).Append(" = Now()");
                    }
                    else
                    {
                        String dtstr = ComponentsUtil.BuildToDateTimeString((DateTime)v);
                        sb.Append(key).Append(" = ").Append(dtstr);
                    }
                    dataMap.Remove(key);
                }
                else
                {
                    // Every other value is turned into a string with each single quote doubled and
                    // then quoted, so O'K becomes 'O''K'.
                    sb.Append(key).Append(" = '").Append(Convert.ToString(v).Replace("'", "''")).Append("'");
                }
            }

            sb.Append("where FolderID = '").Append((folderId ?? String.Empty).Replace("'", "''")).Append("'");
            String strExecute = sb.ToString();

            return _accessor.Update(strExecute);
        }

        public VSDDDataReader SelectComponentUnderRecycler(Hashtable selKey)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // PC takes the component's highest-hop ComponentPaths node, meaning its outermost
            // ancestor component. PF then looks at the folder holding that component, and the
            // final Top 1 by Hop descending returns that folder's topmost ancestor folder and its
            // distance.
            sb.Append(@"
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
ORDER BY PF.Hop DESC");

            string strExecute = DBHandlingUtil.SqlMake(sb.ToString(), selKey);
            return _accessor.Select(strExecute);
        }

        public VSDDDataReader SelectRootFolderExceptSP()
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion

            // Lists only top-level folders whose Type is exactly 'FOLDER'; top-level folders of
            // any other type are left out.
            sb.Append(@"
SELECT FolderID, Name 
FROM
	Folders AS F
WHERE
		 F.Type='FOLDER'
	AND F.ParentID = ''
");

            return _accessor.Select(sb.ToString());
        }

        /// <summary>
        /// Returns the ID of the named child under the fixed IdUtil.BendScheduleFolderID parent,
        /// and creates that child first if no such child exists yet.
        /// </summary>
        public String CreateBendScheduleFolder(String wcNo, String wcName)
        {
            string folderName = DBHandlingUtil.createBendScheduleFolderName(wcNo, wcName);
            string parentId = IdUtil.BendScheduleFolderID;

            Hashtable wKey = new Hashtable();

            // フォルダ名の一覧を取得する
            wKey.Clear();
            wKey.Add("@BendScheduleFolder", parentId);
            wKey.Add("@FolderName", folderName);

            String wSql = @"
SELECT FOLDERID
FROM FOLDERS
WHERE 
    PARENTID='@BendScheduleFolder'
    AND NAME='@FolderName'
";

            string folderId = String.Empty;
            string strExecute = DBHandlingUtil.SqlMake(wSql, wKey);
            using (VSDDDataReader dr = _accessor.Select(strExecute))
            {
                // Only the first matching row is used; any further folders with the same name are
                // ignored.
                while (dr.Read())
                {
                    folderId = (String)dr.GetValue(0);
                    break;
                }
            }

            // データがなければ作成する
            if (String.IsNullOrEmpty(folderId))
            {
                Hashtable wkDic = new Hashtable();
                folderId = ComponentsUtil.CreateFolderId();
                wkDic.Clear();
                // フォルダの作成
                wkDic.Add("@newFolderId", folderId);
                wkDic.Add("@parentId", parentId);
                wkDic.Add("@folderName", folderName);
                wkDic.Add("@folderType", "FOLDER");
                wkDic.Add("@comment", String.Empty);
                // The folder row has to be written before CreateFolderPaths runs, because that
                // method selects the hop-0 row from Folders.
                this.CreateFolder(wkDic);
                wkDic.Clear();
                wkDic.Add("@newFolderId", folderId);
                wkDic.Add("@parentId", parentId);
                this.CreateFolderPaths(wkDic);
            }
            return folderId;
        }

        public int DeleteBendScheduleFolder(String folderId)
        {

            string parentId = IdUtil.BendScheduleFolderID;

            Hashtable wKey = new Hashtable();

            wKey.Clear();
            wKey.Add("@BendScheduleFolder", parentId);
            wKey.Add("@FolderId", folderId);

            // Deletes the Folders row only when it sits directly under the fixed parent; no
            // FolderPaths rows are removed here.
            String wSql = @"
DELETE FROM FOLDERS
WHERE 
    PARENTID='@BendScheduleFolder'
    AND FOLDERID='@FolderId'
";
            string strExecute = DBHandlingUtil.SqlMake(wSql, wKey);
            return _accessor.Delete(strExecute);
        }

        /// <summary>
        /// ターゲットのフォルダパスからフォルダIDを取得する
        /// </summary>
        public String FindFolderId(String TargetPath)
        {
            // A null path gives null, and a root path gives IdUtil.RootFolderId without querying
            // the database.
            if (null == TargetPath)
            {
                return null;
            }

            // ルートパスであるかの判断。
            if (IdUtil.IsRootFolderPath(TargetPath))
            {
                return IdUtil.RootFolderId;
            }

            char[] pathSep = { vSDDPath.PathSeparatorChar };
            // Empty entries are dropped, so leading, trailing or doubled separators do not add
            // levels.
            String[] names = TargetPath.Split(pathSep,
                StringSplitOptions.RemoveEmptyEntries);

            StringBuilder sbFrom = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();

            // ルートから始まるフォルダ構成の Where を作成する
            Dictionary<String, Object> selcKey = new Dictionary<string, object>();

            sbFrom.Append(" Folders AS f0 ");

            var levelIdx = 0;
            sbWhere.Append(" f0.ParentID = '' ");
            foreach (var name in names)
            {
                // From the third name onward the existing FROM is wrapped in parentheses, the
                // nesting Access SQL needs when a query has more than one join. For "A/B/C" this
                // yields (f0 JOIN f1) JOIN f2 with f0.ParentID = '' and @Name0..@Name2 = A, B, C.
                if (levelIdx > 1)
                {
                    sbFrom.Insert(0, "(");
                    sbFrom.Append(") ");
                }

                if (levelIdx > 0)
                {
                    sbFrom.AppendFormat(" INNER JOIN Folders AS f{0} ON f{1}.FolderID = f{0}.ParentID ", levelIdx, levelIdx - 1);
                }

                sbWhere.AppendFormat(" AND f{0}.Name = @Name{0} ", levelIdx);
                selcKey.Add(String.Format("@Name{0}", levelIdx), name);

                ++levelIdx;
            }

            const string cSqlSelectFolderIdViaFolderPath = @"SELECT f{0}.FolderID FROM {1} WHERE {2} ";

            // Selects the ID of the last alias, the folder named by the final path segment; when
            // several folders match, the first row read wins, and when none match the result is
            // null.
            String SQL = String.Format(cSqlSelectFolderIdViaFolderPath, names.Length - 1, sbFrom.ToString(), sbWhere.ToString());
            String RetID = null;
            using (VSDDDataReader dr = _accessor.Select(SQL, selcKey))
            {
                if (dr.Read())
                {
                    RetID = dr.GetString("FolderID");
                }
            }

            return RetID;
        }

        public VSDDDataReader GetPathStructure(String FolderID, int NodeLevel, int MaxLevel, bool ExcludeTrash, bool ExcludeSchedule, string folderNameCondition)
        {
            // select string作成
            StringBuilder sbSelect = new StringBuilder();
            // from string作成
            StringBuilder sbFrom = new StringBuilder();
            // where string作成
            StringBuilder sbWhere = new StringBuilder();

            // MaxLevel + 1 の最大階層がゴミ箱用フォルダ
            //    0: ゴミ箱以外の最下層
            //    1: ゴミ箱以外の２番目の層
            //  ～  : 
            //   N : ゴミ箱以外の一番上の層
            // N+1 : ゴミ箱
            // N+2 : NULL fill

            sbFrom.AppendFormat(@" FOLDERS f0 ");
            // Creates aliases f0 through fMaxLevel, each the child of the previous one, so f0 is
            // the shallowest folder and fMaxLevel the deepest. Each level adds a NAMEi and
            // FOLDERIDi column pair. Because these are inner joins, only chains at least
            // MaxLevel+1 deep return rows.
            for (int int_i = 0; int_i < MaxLevel + 1; int_i++)
            {
                if (int_i > 1)
                {
                    sbFrom.Insert(0, " ( ");
                    sbFrom.Append(@" ) ");
                }
                if (int_i > 0)
                {
                    sbSelect.Append(@" , ");
                    sbFrom.AppendFormat(@" INNER JOIN FOLDERS f{0} ON f{1}.FOLDERID = f{0}.PARENTID ", int_i, int_i - 1);
                }
                sbSelect.AppendFormat(" f{0}.Name AS NAME{0} ", int_i);
                sbSelect.AppendFormat(@" , f{0}.FOLDERID AS FOLDERID{0} ", int_i);
            }

            // An empty FolderID anchors alias fNodeLevel to folders whose ParentID is '' (top
            // level); any other ID anchors that alias to that folder.
            if ("".Equals(FolderID))
            {
                sbWhere.AppendFormat(@" f{0}.PARENTID = @ParentID ", NodeLevel);
            }
            else
            {
                sbWhere.AppendFormat(@" f{0}.FOLDERID = @ParentID ", NodeLevel);
            }

            // The exclusion flags only test f0, so they drop whole chains that begin at the fixed
            // IDs.
            if (ExcludeTrash)
            {
                sbWhere.Append(@" AND f0.FOLDERID <> '1f' ");
            }
            if (ExcludeSchedule)
            {
                sbWhere.Append(@" AND f0.FOLDERID <> 'schedulellllllllllllllllllllllllf' ");
            }

            // The name filter applies to the deepest alias. An empty condition or "*" means no
            // filter, and the same check controls whether @FolderName is added below, which keeps
            // the SQL and its parameters in step.
            if (!string.IsNullOrEmpty(folderNameCondition) && !folderNameCondition.Equals("*"))
            {
                sbWhere.AppendFormat(@" AND f{0}.Name like @FolderName", MaxLevel);
            }

            String ssSql = String.Format(@"SELECT {0} FROM {1} WHERE {2} ORDER BY f{3}.FOLDERID ", sbSelect.ToString(), sbFrom.ToString(), sbWhere.ToString(), MaxLevel);

            var selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ParentID", FolderID);
            if (!string.IsNullOrEmpty(folderNameCondition) && !folderNameCondition.Equals("*"))
            {
                // Turns the caller's wildcard pattern into the form used by the LIKE operator
                // before binding it.
                string cnvstr = PIOperatorUtil.ConvWildCard(folderNameCondition, null);

                selectKeys.Add("@FolderName", cnvstr);
            }

            return _accessor.Select(ssSql, selectKeys);
        }

        /// <summary>
        /// Returns the folder's depth, the largest hop to any ancestor, so a top-level folder is 0.
        /// An empty ID gives 0 without a query.
        /// </summary>
        public int GetFolderLevelFromFolderID(string FolderID)
        {
            if ("".Equals(FolderID))
            {
                return 0;
            }
            // select string作成
            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append(@"SELECT MAX( Hop ) AS MAX_HOP ");
            sbSelect.Append(@"FROM FolderPaths ");
            sbSelect.Append(@"WHERE LEAFID = @LEAFID ");

            var wKeys = new Dictionary<string, object>();
            wKeys.Add("@LEAFID", FolderID);

            var retInt = 0;
            using (VSDDDataReader vdr = _accessor.Select(sbSelect.ToString(), wKeys))
            {
                // MAX over no rows returns NULL, which converts to an empty string, so an unknown
                // ID keeps the default 0.
                if (vdr.Read() && !"".Equals(vdr.GetValue(0).ToString()))
                {
                    retInt = vdr.GetInt16("MAX_HOP");
                }
            }
            return retInt;
        }

        /// <summary>
        /// The deepest depth in the whole tree; with an empty FolderPaths table the NULL maximum
        /// leaves 0.
        /// </summary>
        public int GetMaxFolderLevel()
        {
            // select string作成
            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append(@"SELECT MAX( Hop ) AS MAX_HOP ");
            sbSelect.Append(@"FROM FolderPaths ");

            int retInt = 0;
            using (VSDDDataReader vdr = _accessor.Select(sbSelect.ToString()))
            {
                while (vdr.Read())
                {
                    if (!"".Equals(vdr.GetValue(0).ToString()))
                    {
                        retInt = vdr.GetInt16("MAX_HOP");
                    }
                }
            }
            return retInt;
        }

        public VSDDDataReader GetFolderListFromFolderLevel(int FolderLevel)
        {
            // select string作成
            StringBuilder sbSelect = new StringBuilder();
            // from string作成
            StringBuilder sbFrom = new StringBuilder();
            // where string作成
            StringBuilder sbWhere = new StringBuilder();


            sbFrom.AppendFormat(@" FOLDERS f0 ");
            // Joins FolderLevel+1 aliases down from a top-level f0 other than '1f'. FolderLevel 0
            // lists those top-level folders, and FolderLevel 1 lists their children. The constant
            // Hop column repeats the requested level on every row.
            for (int int_i = 0; int_i < FolderLevel + 1; int_i++)
            {
                if (int_i > 1)
                {
                    sbFrom.Insert(0, " ( ");
                    sbFrom.Append(@" ) ");
                }
                if (int_i > 0)
                {
                    sbFrom.AppendFormat(@" INNER JOIN FOLDERS f{0} ON f{1}.FOLDERID = f{0}.PARENTID ", int_i, int_i - 1);
                }
            }
            sbSelect.AppendFormat(@" f{0}.NAME AS Name  , f{0}.FOLDERID AS FolderID , f{0}.PARENTID AS ParentID, {0} AS Hop ", FolderLevel);

            sbWhere.Append(@" f0.PARENTID = ''  AND f0.FOLDERID <> '1f' ");
            String ssSql = String.Format(@"SELECT {0} FROM {1} WHERE {2} ", sbSelect.ToString(), sbFrom.ToString(), sbWhere.ToString());

            return _accessor.Select(ssSql);
        }

        /// <summary>
        /// 指定VidのComponentが所属するパスの最長パスのレベル1のNodeIDを取得する
        /// </summary>
        public string GetNodeIdOfMaxHop(String leafId)
        {
            // select string作成
            StringBuilder sbSelect = new StringBuilder();
            // Ordering by Hop descending makes the first row the leaf's farthest ancestor, the
            // top-level folder of its path.
            sbSelect.Append(@"
SELECT
    NodeID
FROM
    FolderPaths
WHERE
    LeafID = @LeafID
Order By
    Hop Desc
");
            

            var wKeys = new Dictionary<string,object>();
            wKeys.Add("@LeafID",leafId);

            String nodeId = null;
            using (var vdr = _accessor.Select(sbSelect.ToString(), wKeys))
            {
                // Only the first row is read; null is returned when the ID has no path rows.
                if (vdr.Read())
                {
                    nodeId = vdr.GetString("NodeID");
                }
            }

            return nodeId;
        }

        public List<String> GetAutoDeleteFolderList(int settingDeleteDays)
        {
            // Date() - n + Time() gives the current date and time minus n days, so for n = 7 only
            // children of '1f' created more than a week ago qualify.
            var strSQL = 
                "SELECT FL.FolderID FROM Folders AS FL INNER JOIN Components AS [COMP]"
                + " ON FL.FolderID = COMP.ParentID WHERE FL.ParentID = '1f' and FL.CreationTime < Date() -"
                + settingDeleteDays.ToString()
                + " + Time() and COMP.ComponentID NOT IN ( SELECT RelatedID FROM Components "
                +  "WHERE RelatedID is NOT NULL ) UNION"
                 +" SELECT FL.FolderID FROM Folders AS FL INNER JOIN Folders AS FL2 ON  FL.FolderID = FL2.ParentID "
                +"WHERE FL.ParentID = '1f' and FL.CreationTime < Date() - "
                +settingDeleteDays.ToString()
                + " + Time()";

          var folderList = new List<String>();
          // The first half of the UNION keeps folders holding a component that no other component
          // names as its RelatedID; the second half keeps folders that contain a subfolder. The
          // inner joins leave out folders with neither, and UNION removes duplicate IDs.
          using (var vdr = _accessor.Select(strSQL))
          {
              while (vdr.Read())
              {
                  folderList.Add(vdr.GetValue("FolderID").ToString());
              }
          }
          return folderList;
        }

        // Related がない部品検索用
        public VSDDDataReader SelectComponentsWithoutRelated(string folderIDs)
        {
            #region variables define
            StringBuilder sb = new StringBuilder();
            #endregion
            // The left join keeps components that have no ComponentReference row, with a null
            // ReferenceComponentID, and returns one row per reference when there are several.
            // Components that some other component lists as its RelatedID are dropped.
            string strExecute = sb.AppendLine("SELECT ")
            .AppendLine("    C.ComponentID ")
            .AppendLine("    ,C.ParentID ")
            .AppendLine("    ,C.Name ")
            .AppendLine("    ,C.Type ")
            .AppendLine("    ,R.ReferenceComponentID ")
            .AppendLine("FROM ")
            .AppendLine("    Components AS C ")
            .AppendLine("LEFT JOIN ")
            .AppendLine("    ComponentReference AS R ")
            .AppendLine("ON ")
            .AppendLine("    C.ComponentID = R.ComponentID ")
            .AppendLine("WHERE ")
            .AppendLine("    ParentID IN ( {0} ) AND ") // フォルダ内の部品
            .AppendLine("    NOT EXISTS ")
            .AppendLine("    (SELECT ")
            .AppendLine("        * ")
            .AppendLine("    FROM ")
            .AppendLine("        Components AS C2 ")
            .AppendLine("    WHERE ")
            .AppendLine("        C.ComponentID = C2.RelatedID) ")
            .ToString();

            // folderIDs is put into IN ( ) exactly as given, so the caller must pass a ready SQL
            // list of quoted IDs.
            strExecute = String.Format(strExecute, folderIDs);
            return _accessor.Select(strExecute);
        }

        public VSDDDataReader LoadDuplicateFolders()
        {
            // Only counts FOLDER-type folders that have no path to '1f'. F5 keeps names used more
            // than once, and the join back to F4 lists every folder sharing such a name along with
            // how many there are, sorted by name and then ID.
            const string cSql = @"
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
            return _accessor.Select(cSql);
        }

        public bool IsExistSameNameExceptRecycle(List<string> folderNames)
        {
            // The excluded set covers folders under '1f' unless they are type SP, plus folders
            // whose parent is an SP folder other than '1f'. The inner join to Par means top-level
            // folders are never excluded.
            string sqlFormat = @"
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
            // Each string from makeIDListStrSeparate goes into the IN list of its own query; the
            // method returns true at the first row found in any of them.
            foreach (var folder in DBHandlingUtil.makeIDListStrSeparate(folderNames))
            {
                var sql = string.Format(sqlFormat, folder);

                using (var dr = _accessor.Select(sql))
                {
                    while (dr.Read())
                    {
                        return true;
                    }
                }
            }//foreach

            return false;
        }

        public bool IsExistSameNameWithoutOwnExceptRecycle(Dictionary<string, string> folders)
        {
            string sqlFormat = @"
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
            // Keys and Values of one Dictionary enumerate in matching order, so names[idx] and
            // ownIds[idx] refer to the same folders, provided both lists split into the same
            // chunks.
            var names = DBHandlingUtil.makeIDListStrSeparate(folders.Keys.ToList());
            var ownIds = DBHandlingUtil.makeIDListStrSeparate(folders.Values.ToList());

            for (int idx=0;idx < names.Count; ++idx)
            {
                //Foldersテーブルに対する検索で、名称だけだと同名のフォルダを全て取得してしまうので、フォルダIDで絞る必要がある。

                var name = names[idx];
                var ownId = ownIds[idx];

                // Each chunk of names is checked while its own folders are left out of the match,
                // so a folder never counts as a duplicate of itself.
                var sql = string.Format(sqlFormat, name, ownId);

                using (var dr = _accessor.Select(sql))
                {
                    while (dr.Read())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public VSDDDataReader SelectNormalFolder(string folderName)
        {
            //リサイクルSPを除くフォルダ（＝通常フォルダとスケジュールフォルダ）を検索する
            var sql = @"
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
            Dictionary<string, object> selKey = new Dictionary<string, object>(){ {"@FolderName",folderName}};
            return _accessor.Select(sql, selKey);
        }
        #endregion
    }
}
