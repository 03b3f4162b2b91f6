using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;

using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SQL Server implementation of component storage; every method builds its SQL afresh on each
    /// call and keeps no cached results, so all reads reflect the database at call time.
    /// </summary>
    public class SqlServerComponent : IDbComponent, IDbHandling
    {
        /// <summary>
        /// Every query and update in this class goes through this accessor; it is also handed to
        /// SqlServerFolder and SqlServerSchemas instances created inside methods, so those helpers
        /// share the same connection handling.
        /// </summary>
        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The setter casts to SqlServerAccessor, so assigning any other IDbAccessor
            // implementation throws InvalidCastException, while a null value passes the cast and
            // is stored as null.
            set { _accessor = (SqlServerAccessor)value; }
        }
        /// <summary>
        /// Used only by GetLastWriteTime, whose UniversalSortableDateTimePattern renders
        /// year-month-day, a space, hour:minute:second and a trailing Z.
        /// </summary>
        private DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;
        //------------------------------------------------------------------------------
        //                                Constructors
        //------------------------------------------------------------------------------
        public SqlServerComponent(SqlServerAccessor acces)
        {
            // No null check is made here, so a null accessor only surfaces when the first query
            // runs.
            this._accessor = acces;
        }

        /// <summary>
        /// Returns true as soon as a row with a non-empty ComponentID comes back for the given ID,
        /// and false when the query yields no rows.
        /// </summary>
        public bool IsExistComponent(string componentId)
        {
            bool retFlg = false;
            string sql = @"
SELECT
    Components.ComponentID
FROM
    Components 
WHERE
    Components.ComponentID = @ComponentID
";
            // The ID is passed as a named parameter alongside the SQL rather than written into the
            // text.
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentID", componentId);

            using (VSDDDataReader vsddReader = _accessor.Select(sql, selectKeys))
            {
                while (vsddReader.Read())
                {
                    // A row whose ComponentID reads back empty does not count as a match, so the
                    // loop keeps looking.
                    if (!string.IsNullOrEmpty(vsddReader.GetString("ComponentID")))
                    {
                        retFlg = true;
                        break;
                    }
                }
            }
            return retFlg;
        }

        /// <summary>
        /// Builds the display path of one component: folder names from the outermost folder inward,
        /// then component names from the outermost ancestor down to the component itself, each
        /// component name followed by the type separator and its type.
        /// </summary>
        public string FindComponentPath(string componentId)
        {
            // The two halves of the UNION are told apart by leyerType; folder rows carry
            // @typeFolder and component rows @typeComponent, and ordering by leyerType then hop
            // descending puts every folder before every component and the farthest ancestor first
            // within each group.
            string treeSql = @"
select @typeFolder as leyerType, FP3.Hop as leyerHop, F4.Name as nodeName, null as nodeType
from ComponentPaths as CP1, Components as C2, FolderPaths as FP3, Folders as F4
where CP1.LeafID = '@componentId'
  and CP1.NodeID = C2.ComponentID
  and C2.ParentID = FP3.LeafID
  and FP3.NodeID = F4.FolderID
union
select @typeComponent as leyerType, CP1.Hop as leyerHop, C2.Name as nodeName, C2.Type as nodeType
from ComponentPaths as CP1, Components as C2
where CP1.LeafID = '@componentId'
  and CP1.NodeID = C2.ComponentID
order by leyerType, leyerHop desc";

            // The "0" and "1" values tag folder and component rows; the check on "1" further down
            // relies on the component tag staying "1".
            Hashtable selectKeys = new Hashtable()
            {
                 {"@typeFolder", "0"}    // フォルダのタイプ
                ,{"@componentId", componentId}  // 板構成情報ID
                ,{"@typeComponent", "1"}// 板構成情報のタイプ
            };

            // The quoted placeholders such as '@componentId' sit inside the text, so this call
            // must run before Select; the finished string is executed without a separate parameter
            // set.
            treeSql = DBHandlingUtil.SqlMake(treeSql, selectKeys);


            StringBuilder sb = new StringBuilder();
            // SQL文を実行
            using (VSDDDataReader vsddReader = _accessor.Select(treeSql))
            {
                // The separator is written before every element except the first. For folders F1
                // and F2 above a component X of type T, the rows append F1, then separator + F2,
                // then separator + X + type separator + T.
                bool first = true;
                // 結果セットに行がある限りループする。
                while (vsddReader.Read())
                {
                    // 最初の一行目はセパレータを付与しない、２行目以降は先頭にセパレータを付与する。
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sb.Append(vSDDPath.PathSeparatorChar);
                    }

                    string nodeName = vsddReader.GetString("nodeName");
                    sb.Append(nodeName);

                    // The layer type is read back as a string, which is why it is compared with
                    // the string "1" rather than a number.
                    string leaftype = vsddReader.GetString("leyerType");
                    // もしデータ取得元がコンポーネントの場合は
                    // コンポーネント名＋コンポーネント種別＋セパレータで構成する。
                    if ("1".Equals(leaftype))
                    {
                        sb.Append(vSDDPath.TypeSeparatorChar);
                        string nodeType = vsddReader.GetString("nodeType");
                        sb.Append(nodeType);
                    }
                }
            }

            // With no matching rows the builder stays empty and an empty string is returned.
            return sb.ToString();
        }


        /// <summary>
        /// Batch form of FindComponentPath: one query returns folder and component rows for every
        /// requested ID, and the reader is cut into one path per ID, returned as a dictionary keyed
        /// by component ID.
        /// </summary>
        public Dictionary<string, string> FindComponentPathList(List<string> componentIDList)
        {
            Dictionary<string, string> componentDict = new Dictionary<string, string>();
            // Each ID is added twice under different names, once for each half of the UNION,
            // because the two IN lists need distinct parameter names.
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();

            StringBuilder treeSql = new StringBuilder();
            treeSql.AppendLine("");
            // Folder rows carry maxlayerHop, the largest folder hop for their ancestor component;
            // component rows leave it null. The separator logic below compares each row's hop with
            // this value.
            treeSql.AppendLine("SELECT CP1.LeafID As componentID, 0 As layerType, FP3.Hop As layerHop, maxlayerHop, F4.Name As nodeName, null As nodeType");
            treeSql.AppendLine("FROM ComponentPaths AS CP1");
            treeSql.AppendLine("INNER JOIN Components As C2");
            treeSql.AppendLine("ON CP1.NodeID = C2.ComponentID");
            treeSql.AppendLine("INNER JOIN FolderPaths As FP3");
            treeSql.AppendLine("ON C2.ParentID = FP3.LeafID");
            treeSql.AppendLine("INNER JOIN Folders As F4");
            treeSql.AppendLine("ON FP3.NodeID = F4.FolderID");
            treeSql.AppendLine("INNER JOIN");
            // The subquery computes, per component, the deepest FolderPaths hop from its parent
            // folder, which marks the outermost folder of its path.
            treeSql.AppendLine("(SELECT C2.ComponentID AS componentID, MAX(FP3.Hop) AS maxlayerHop FROM Components As C2 INNER JOIN FolderPaths As FP3 ON C2.ParentID = FP3.LeafID GROUP BY C2.ComponentID) AS SubQuery");
            treeSql.AppendLine("ON CP1.NodeID = SubQuery.componentID");
            treeSql.Append("WHERE CP1.LeafID IN (");

            // Parameter numbering is shared across both IN lists. With two IDs the first list uses
            // @componentID0 and @componentID1, and the second continues with @componentID2 and
            // @componentID3.
            int i = 0;
            foreach (string componentID in componentIDList)
            {
                if (i != 0)
                {
                    treeSql.Append(", ");
                }
                treeSql.Append("@componentID");
                treeSql.Append(i);
                selectKeys.Add(string.Format("@componentID{0}", i), string.Format("{0}", componentID));
                i++;
            }

            // next records where the second list's numbering starts, so the comma test there
            // compares against next instead of zero.
            int next = i;
            treeSql.Append(")");
            treeSql.AppendLine("UNION");
            treeSql.AppendLine("SELECT CP1.LeafID As componentID, 1 As layerType, CP1.Hop As layerHop, null AS maxlayerHop, C2.Name As nodeName, C2.Type As nodeType");
            treeSql.AppendLine("FROM ComponentPaths As CP1");
            treeSql.AppendLine("INNER JOIN Components As C2");
            treeSql.AppendLine("ON CP1.NodeID = C2.ComponentID");
            treeSql.Append("WHERE CP1.LeafID IN (");
            foreach (string componentID in componentIDList)
            {
                if (i != next)
                {
                    treeSql.Append(", ");
                }
                treeSql.Append("@componentID");
                treeSql.Append(i);
                selectKeys.Add(string.Format("@componentID{0}", i), string.Format("{0}", componentID));
                i++;
            }
            treeSql.Append(")");
            // Sorting by componentID first keeps each component's rows contiguous, and within one
            // ID folders precede components with the highest hop first, ending at the component
            // itself with hop 0.
            treeSql.AppendLine("ORDER BY componentID, layerType, layerHop DESC");

            using (VSDDDataReader reader = _accessor.Select(treeSql.ToString(), selectKeys))
            {
                // path accumulates the rows of the current component and is replaced by a fresh
                // builder after each completed path.
                StringBuilder path = new StringBuilder();
                // 結果セットに行がある限りループする。
                while (reader.Read())
                {
                    string layerType = reader.GetString("layerType");
                    string layerHop = reader.GetString("layerHop");
                    // Component rows have a null maxlayerHop, so their hop never matches it and
                    // each component element gets a leading separator.
                    string maxLayerHop = reader.GetString("maxlayerHop");

                    //　隣接リストのホップ数が最大のデータではない時にパスの区切り文字を追加する
                    if (!layerHop.Equals(maxLayerHop))
                    {
                        // For a folder chain with hops 2, 1, 0 and a maximum of 2, the hop-2 row
                        // starts the path without a separator and the hop-1 and hop-0 rows each
                        // get one.
                        path.Append(vSDDPath.PathSeparatorChar);
                    }

                    string nodeName = reader.GetString("nodeName");
                    path.Append(nodeName);

                    // もしデータ取得元が「PART」の場合は「部品」＋「.」で構成する。
                    if ("1".Equals(layerType))
                    {
                        path.Append(vSDDPath.TypeSeparatorChar);
                        string nodeType = reader.GetString("nodeType");
                        path.Append(nodeType);

                        // The hop-0 component row is the requested component itself and sorts last
                        // for its ID, so reaching it means the path is complete and can be stored.
                        if (layerType.Equals("1") && layerHop.Equals("0"))
                        {
                            string componentID = reader.GetString("componentID");

                            // Because rows are grouped by ID and only the hop-0 component row
                            // stores a path, each ID is added once; IDs with no rows are simply
                            // absent from the result.
                            componentDict.Add(componentID, path.ToString());

                            // 初期化
                            path = new StringBuilder();
                        }
                    }
                }
            }
            return componentDict;
        }

        public string FindComponentId(string targetPath)
        {
            // Starts from EntityKey.Empty and includes paths under the recycler prefix.
            return FindComponentId(EntityKey.Empty, targetPath, true);
        }

        public string FindComponentId(IEntityKey folderKey, string targetPath)
        {
            // Same as the three-argument form with includeRecycler set to true.
            return FindComponentId(folderKey, targetPath, true);
        }

        /// <summary>
        /// Resolves a path made of folder names followed by component elements into a component ID.
        /// It first settles the folder (by walking the path upward or by using the handle already
        /// in folderKey), then removes the folder part, and finally matches the remaining elements
        /// with a chain of Components self-joins whose top element must sit in that folder.
        /// </summary>
        public string FindComponentId(IEntityKey folderKey, string targetPath,bool includeRecycler)
        {
            // 板構成情報IDを入手します。
            if (string.IsNullOrEmpty(targetPath) || folderKey == null)
            {
                // An empty path or a null key yields null rather than an exception.
                return null;
            }

            if (!includeRecycler)
            {
                // When recycler content is excluded, any path starting with "RECYCLER" returns
                // null before any query is made.
                if (targetPath.StartsWith("RECYCLER"))
                {
                    return null;
                }
            }

            // The folder helper uses this class's accessor, so its lookups run through the same
            // connection.
            SqlServerFolder folderDb = new SqlServerFolder(_accessor);
            // 「フォルダID」を求める。
            // フォルダＩＤが指定されておらず、パスが指定されている場合
            // 板構成情報パスから下位のフォルダパスを辿り、
            // フォルダのパスを遡って取得し、「フォルダキー」を特定する。
            string getFolderPath = null;
            // Only when the key has no handle: the key's Path and Handle are overwritten in place,
            // so the caller's key object ends up holding the resolved folder. The loop steps from
            // the target path to its parent repeatedly and stops at the first parent that
            // FindFolderId resolves.
            if (string.IsNullOrEmpty(folderKey.Handle))
            {
                folderKey.Path = targetPath;
                for (;;)
                {
                    folderKey.Path = vSDDPath.GetParentPath(folderKey.Path);
                    if (string.IsNullOrEmpty(folderKey.Path))
                    {
                        // Running out of parents means the component sits directly under the root,
                        // so the root folder ID is used and Path keeps the empty parent value.
                        folderKey.Handle = Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.RootFolderId;
                        break;
                    }

                    string folderId = folderDb.FindFolderId(folderKey.Path);
                    // Handle is assigned even when the lookup returns null, so a miss leaves it
                    // null and the loop moves one level further up.
                    folderKey.Handle = folderId;
                    if (folderId != null)
                    {
                        break;
                    }
                }
                getFolderPath = folderKey.Path;
            }

            // フォルダパスが何らかの理由で取得できなかった場合は
            // このタイミングでパスを取得する
            // フォルダIDも例外で整合が取れなかった場合も同様にここで再度検索する
            if (getFolderPath == null)
            {
                // 取得対象のパスを決める
                // 板構成情報IDを算出する為 最終的に「フォルダID」の算出基底に使う値
                string folderPath = targetPath;
                // Reached when the caller supplied a handle, or when the first walk left a null
                // path. It repeats the upward walk by name only to learn the folder path. At the
                // top folderPath is set to RootFolderId itself, so getFolderPath then holds that
                // ID instead of a path.
                while (true)
                {
                    folderPath = vSDDPath.GetParentPath(folderPath);
                    if (string.IsNullOrEmpty(folderPath))
                    {
                        folderPath = Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.RootFolderId;
                        break;
                    }
                    else if (folderDb.FindFolderId(folderPath) != null)
                    {
                        break;
                    }
                }
                getFolderPath = folderPath;
            }

            // ここで「フォルダID」を取得する
            if (folderKey.Handle == null)
            {
                // Fills a missing handle from the folder path found above.
                folderKey.Handle = folderDb.FindFolderId(getFolderPath);
            }
            // If neither the key nor the lookup produced a folder ID, NotFoundIdFromPathException
            // is thrown carrying the folder path that was tried.
            if (folderKey.Handle == null)
            {
                // フォルダパスが不正などの理由でデータが取得できなかった場合
                throw new NotFoundIdFromPathException(getFolderPath,"folder is not found.");
            }

            string folderId2 = folderKey.Handle;

            string parentPath;
            // パス引数には、フォルダパスと板構成情報パスの連結となっているので
            // 先ずは板構成情報パスを取得する
            if (targetPath.IndexOf(vSDDPath.PathSeparatorChar) < 0)
            {
                // セパレータが無い場合は取得済みのフォルダパスと一致するはず
                parentPath = targetPath;
            }
            else if (Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.IsRootFolderId(folderId2))
            {
                // ターゲットパスが引数の時点で板構成情報パスそのもの
                parentPath = targetPath;
            }
            else
            {
                // フォルダパスの長さ＋区切り文字１文字分を除いた残りの文字列
                parentPath = targetPath.Substring(getFolderPath.Length + 1);
            }

            // 板構成情報を式で表現する場合
            // ex. コンポーネント名1.BEND/コンポーネント名2.BEND/コンポーネント名3.SM/コンポーネント名4.SEM
            // ****** 最後の引数は明確化の為の指定で item: StringSplitOptions
            char[] trimChars = { vSDDPath.PathSeparatorChar };
            // RemoveEmptyEntries drops empty pieces produced by doubled or trailing separators, so
            // they do not become join levels.
            string[] splitStr = parentPath.Split(trimChars, StringSplitOptions.RemoveEmptyEntries);

            // 板構成情報IDを求める。
            // SQL文は固定文では必要エントリ分のリスト置き換えが実装できない為
            // 別の方法でSQLを生成している
            StringBuilder joinSqlSb = new StringBuilder();
            // Together these build one aliased Components table per path element: joinSqlSb holds
            // the FROM chain and refSqlSb the WHERE conditions, with C0 being the last element of
            // the path.
            StringBuilder refSqlSb = new StringBuilder();

            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            // Parameter values go into selectKeys under numbered names so the same SQL shape works
            // for any depth.
            joinSqlSb.Append("Components AS C0 ");
            for (int i = 0; i < splitStr.Length; i++)
            {
                // From the third element on, everything joined so far is wrapped in parentheses
                // before the next join is appended. For elements P, Q, R this gives ( C0 JOIN C1
                // ON C0.ParentId = C1.ComponentId ) JOIN C2 ON C1.ParentId = C2.ComponentId.
                if (i > 1)
                {
                    joinSqlSb.Insert(0, " ( ");
                    joinSqlSb.Append(" ) ");
                }
                if (i > 0)
                {
                    // Each new alias is the parent of the previous one, so C1 is the component
                    // containing C0, C2 the one containing C1, and so on.
                    joinSqlSb.AppendFormat("INNER JOIN Components AS C{0} ", i);
                    joinSqlSb.AppendFormat("ON C{0}.ParentId = C{1}.ComponentId ", i - 1, i);
                    refSqlSb.Append("AND ");
                }
                refSqlSb.AppendFormat("C{0}.Name = @Name{0} ", i);
                refSqlSb.Append("AND ");
                refSqlSb.AppendFormat("C{0}.Type = @Type{0} ", i);
                // Elements are taken from the end of the path: for P/Q/R, @Name0 and @Type0 come
                // from R, @Name1 from Q, and @Name2 from P.
                selectKeys.Add(string.Format("@Name{0}", i),
                    vSDDPath.GetElementTitle(splitStr[(splitStr.Length - 1) - i]));
                selectKeys.Add(string.Format("@Type{0}", i),
                    vSDDPath.GetElementType(splitStr[(splitStr.Length - 1) - i]));
            }
            // 最後はフォルダ名との紐づけ用の条件をセットする
            refSqlSb.AppendFormat("AND C{0}.ParentId = @ParentId{0} ",
                (splitStr.Length - 1));
            // Only the outermost alias, built from the first path element, is tied to the folder,
            // through @ParentId with the same index as that alias.
            selectKeys.Add(string.Format("@ParentId{0}", (splitStr.Length - 1)),
                folderId2);
            // The result selects C0.ComponentId, the component named by the last path element.
            string componentIdSql = string.Format(
                "SELECT C0.ComponentId FROM {0} WHERE {1}",
                joinSqlSb.ToString(),
                refSqlSb.ToString()
                );

            // 該当する版構造情報が見つからなかった
            string componentId = null;
            // Only the first row is read; when nothing matches, null is returned.
            using (VSDDDataReader dataReader = _accessor.Select(componentIdSql, selectKeys))
            {
                // ****** RowSetを移動
                if (dataReader.Read())
                {
                    componentId = dataReader.GetString("ComponentID");
                }
            }
            return componentId;
        }

        /// <summary>
        /// Returns every component in the trees that contain the given component: the inner query
        /// collects all its ancestor nodes, and the outer one takes every leaf under any of them.
        /// Hop is the largest path hop per component, so it gives each row's depth below the top
        /// ancestor. The caller owns and must dispose the reader.
        /// </summary>
        public VSDDDataReader SelectComponentTree(Hashtable selKey)
        {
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
            // selKey must hold a value for the quoted '@ComponentID' placeholder; the text is
            // completed here and run without parameters.
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        public int DeleteComponentInternal(Hashtable keys)
        {
            string delSql = @"
delete from Components where
ComponentID in ([@compIdQuueryIn])";

            delSql = DBHandlingUtil.SqlMake(delSql, keys);

            return _accessor.Delete(delSql);
        }

        /// <summary>
        /// Returns ComponentID and RelatedID for every leaf under the given node in ComponentPaths;
        /// the caller disposes the reader.
        /// </summary>
        public VSDDDataReader selectComponentIdsByTopId(Hashtable selKey)
        {
            string sql = @"
                          SELECT ComponentID, RelatedID
                          FROM Components
                          WHERE ComponentID
                            IN (SELECT LeafID as ComponentID
                                FROM ComponentPaths
                                WHERE NodeID = '@componentId')";


            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// Stamps LastWriteTime with the database server's clock through GETDATE(), not the
        /// application's clock, and returns the affected row count.
        /// </summary>
        public int UpdateComponentLastWriteTime(Hashtable updateKey)
        {
            string sql = @"
update Components set LastWriteTime = GETDATE() where ComponentID = '@componentId'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);
            return _accessor.Update(sql);
        }

        /// <summary>
        /// Targets the component linked to a ToolSetup row by ProgramID. The subquery is compared
        /// with '=', so SQL Server raises an error if it returns more than one ComponentID.
        /// </summary>
        public int UpdateParentComponentLastWriteTime(Hashtable updateKey)
        {
            string sql = @"
update Components set LastWriteTime = GETDATE() where ComponentID = 
(SELECT ComponentID FROM ToolSetup WHERE ProgramID='@ProgramID')";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);
            return _accessor.Update(sql);
        }

        public int Insert(Hashtable insertKey)
        {
            string sql = @"
insert into Components
(ComponentID, ParentID, Name, Type, Uses, Comment, CreationTime, LastWriteTime, DisableProcessing, ApplicationVersion)
values
('@componentId', '@parentId', N'@componentName', '@type', '@uses', N'@comment', '@creationTime', '@lastWriteTime', @disableProcessing, '@applicationVersion')";

            sql = DBHandlingUtil.SqlMake(sql, insertKey);
            return _accessor.Insert(sql);
        }

        /// <summary>
        /// Runs the same statement as UpdateComponentLastWriteTime with the same key names.
        /// </summary>
        public int UpdateParentDocumenttLastWriteTime(Hashtable updateKey)
        {
            string sql = @"
update Components set LastWriteTime = GETDATE() where ComponentID = '@componentId'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);
            return _accessor.Update(sql);
        }

        /// <summary>
        /// The column name is concatenated into the text as given, while the value and ID come from
        /// updateKey through SqlMake and end up quoted.
        /// </summary>
        public int UpdateDocIconFlg(string columnName, Hashtable updateKey)
        {
            // You need to make a separate query, because MySQL and MSSQL have different syntax (for MySQL tinyint(1) = 1)
            string sql = "UPDATE Components SET " + columnName + "='@val' WHERE ComponentID='@ComponentID'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);
            return _accessor.Update(sql);
        }

        public VSDDDataReader SelectComponentIDList(Hashtable selKey)
        {
            string sql = @"SELECT cp.LeafID FROM Components as C, ComponentPaths as cp WHERE C.ComponentID = cp.NodeID AND C.ParentID IN ( [@strIdList] )";

            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// Deletes components nested below the top-level components of a folder tree: CP.Hop &gt; 0
        /// excludes those top components themselves. The subquery joins through top components and
        /// their ComponentPaths rows, so it finds nothing if DeleteForComponentsFolderTop or
        /// DeleteForComponentPathsFolder has already run for the same folder.
        /// </summary>
        public int DeleteForComponentsFolder(Hashtable dbKey)
        {
            string deleteSql = @"
delete from Components where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)"
;
            deleteSql = DBHandlingUtil.SqlMake(deleteSql, dbKey);

            return _accessor.Delete(deleteSql);
        }

        /// <summary>
        /// Deletes components whose ParentID is any folder under the given folder in FolderPaths.
        /// DeleteForComponentsFolder and DeleteForComponentPathsFolder both locate rows through
        /// these components, so they have to run before this one.
        /// </summary>
        public int DeleteForComponentsFolderTop(Hashtable dbKey)
        {
            string deleteSql = @"
delete from Components where
ParentID in (
  select FP.LeafID
  from FolderPaths as FP
  where FP.NodeID = '@folderId')";

            deleteSql = DBHandlingUtil.SqlMake(deleteSql, dbKey);

            return _accessor.Delete(deleteSql);
        }

        /// <summary>
        /// Deletes the ComponentPaths rows whose leaf is under a top-level component of the folder
        /// tree. The join needs those components to still exist, and DeleteForComponentsFolder
        /// needs these path rows, so the order is nested components, then paths, then top
        /// components.
        /// </summary>
        public int DeleteForComponentPathsFolder(Hashtable dbKey)
        {
            string deleteSql = @"
delete from ComponentPaths where
LeafID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and CP.NodeID = C.ComponentID
    and C.ParentID = FP.LeafID)"
;
            deleteSql = DBHandlingUtil.SqlMake(deleteSql, dbKey);

            return _accessor.Delete(deleteSql);
        }

        /// <summary>
        /// componentIds is inserted into the IN list as ready-made SQL text, so it must already be
        /// a comma-separated list of quoted IDs. The left join on Folders leaves FolderID and
        /// ParentID null when a component's parent is another component rather than a folder.
        /// </summary>
        public VSDDDataReader GetComponentTitles(string componentIds)
        {
            string sql = @"
select C1.ComponentID as ComponentID, C1.Name as Name, F.FolderID as FolderID, F.ParentID as ParentID
from (
select
 C.ComponentID as ComponentID, C.Name as Name, C.ParentID as ParentID
from Components as C 
where C.ComponentID in (" + componentIds + @")
) as C1
left join Folders as F
on C1.ParentID = F.FolderID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Reads the main columns of one component, including the assembly sizes and
        /// ApplicationVersion; the caller disposes the reader.
        /// </summary>
        public VSDDDataReader LoadComponent(Hashtable selKey)
        {
            // Select component meta attributes
            string sql = @"
select
ComponentID, ParentID, Name, Type, Uses, Comment, CreationTime, LastWriteTime, AssySizeX, AssySizeY, AssySizeZ, ApplicationVersion
from Components
where ComponentID = '@componentId'";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);

        }

        /// <summary>
        /// Returns one row per component and attribute pair; a component without attributes still
        /// appears once with null attribute columns. Ordering by ComponentID keeps each component's
        /// rows together for the caller. The 0=0 condition lets every real filter start with "and".
        /// </summary>
        public VSDDDataReader LoadComponentsPlain(string componentIds)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime, C.ApplicationVersion as ApplicationVersion,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select 
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + componentIds + @")
order by C.ComponentID";

            return _accessor.Select(sql);

        }

        /// <summary>
        /// Joins only the attribute named sortKeyAttributeName and orders by that attribute's name
        /// and then by the chosen Z column, both in sortOrderDesc direction, then by ComponentID.
        /// Column name and direction are concatenated as given, so they must be a Z column and a
        /// valid ORDER BY keyword.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_1(string sortKeyAttributeName, string strIdList, string sortOrderDesc, string sortKeyColumnName)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and S.AttributeName = '" + sortKeyAttributeName + @"' 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by Z.AttributeName " + sortOrderDesc + ", Z." + sortKeyColumnName + " " + sortOrderDesc + ", C.ComponentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Returns every attribute except sortKeyAttributeName; with LoadComponentsPlain_Sort_1 the
        /// two readers cover all attributes of the listed components.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_2_1(string strIdList, string sortKeyAttributeName)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and not(S.AttributeName = '" + sortKeyAttributeName + @"') 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Same rows as LoadComponentsPlain without the ApplicationVersion column.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_2_2(string strIdList)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Orders by a Components column named by the caller, in the given direction, with
        /// ComponentID breaking ties.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_2_3(string strIdList, string sortKeyColumnName, string sortOrderDesc)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C." + sortKeyColumnName + " " + sortOrderDesc + ", C.ComponentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Returns component IDs and names ordered by a column of their documents of the given
        /// type. W repeats a component once per attribute row, and X adds one row per matching
        /// document, so the same component can appear several times; components without such
        /// documents get null X values in the sort.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_3(string strIdList, string sortKeyFileType, string sortKeyColumnName, string sortOrderDesc)
        {
            string sql = @"
select W.ObjectID as ComponentID, W.Name as Name
from
(
select
  C.ComponentID as ObjectID, C.Name as Name
from Components as C
left outer join (
  select A.OwnerID as OwnerID from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
) as W
left outer join
(
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and D.Type = '" + sortKeyFileType + @"') as X on W.ObjectID = X.OwnerID
order by X." + sortKeyColumnName + " " + sortOrderDesc + ", X.Name " + sortOrderDesc + ",X.OwnerID, X.ObjectID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Returns the documents of the given type owned by the listed components, ordered by the
        /// chosen column and name in sortOrderDesc direction, then by owner and document ID.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_4(string strIdList, string sortKeyFileType, string sortKeyColumnName, string sortOrderDesc)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and D.Type = '" + sortKeyFileType + @"'
order by D." + sortKeyColumnName + " " + sortOrderDesc + ", D.Name " + sortOrderDesc + ",D.OwnerID, D.DocumentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Returns the documents of every other type, ordered by owner and document ID,
        /// complementing LoadComponentsPlain_Sort_4.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_5_1(string strIdList, string sortKeyFileType)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and not(D.Type = '" + sortKeyFileType + @"')
order by D.OwnerID, D.DocumentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Returns every document of the listed owners, ordered by owner and document ID.
        /// </summary>
        public VSDDDataReader LoadComponentsPlain_Sort_5_2(string strIdList)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_2_2.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById(string strIdList)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName    
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return _accessor.Select(sql);

        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_1.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_1(string strIdList, string sortKeyAttributeName, string sortOrderDesc, string sortKeyColumnName)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName        
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and S.AttributeName = '" + sortKeyAttributeName + @"' 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by Z.AttributeName " + sortOrderDesc + ", Z." + sortKeyColumnName + " " + sortOrderDesc + ", C.ComponentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_2_1.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_2_1(string strIdList, string sortKeyAttributeName)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName    
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and not(S.AttributeName = '" + sortKeyAttributeName + @"') 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return _accessor.Select(sql);

        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_2_2.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_2_2(string strIdList)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName        
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";


            return _accessor.Select(sql);

        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_2_3.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_2_3(string strIdList, string sortKeyColumnName, string sortOrderDesc)
        {
            string sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName    
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C." + sortKeyColumnName + " " + sortOrderDesc + ", C.ComponentID";


            return _accessor.Select(sql);

        }
        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_3.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_3(string strIdList, string sortKeyFileType, string sortKeyColumnName, string sortOrderDesc)
        {
            string sql = @"
select W.ObjectID as ComponentID, W.Name as Name
from
(
select
  C.ComponentID as ObjectID, C.Name as Name
from Components as C
left outer join (
  select A.OwnerID as OwnerID from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
) as W
left outer join
(
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and D.Type = '" + sortKeyFileType + @"') as X on W.ObjectID = X.OwnerID
order by X." + sortKeyColumnName + " " + sortOrderDesc + ", X.Name " + sortOrderDesc + ",X.OwnerID, X.ObjectID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_4.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_4(string strIdList, string sortKeyFileType, string sortKeyColumnName, string sortOrderDesc)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and D.Type = '" + sortKeyFileType + @"'
order by D." + sortKeyColumnName + " " + sortOrderDesc + ", D.Name " + sortOrderDesc + ",D.OwnerID, D.DocumentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_5_1.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_5_1(string strIdList, string sortKeyFileType)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and not(D.Type = '" + sortKeyFileType + @"')
order by D.OwnerID, D.DocumentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Same query text as LoadComponentsPlain_Sort_5_2.
        /// </summary>
        public VSDDDataReader LoadComponentsPlainById_Sort_5_2(string strIdList)
        {
            string sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Same query text as LoadComponentsPlain, ApplicationVersion included.
        /// </summary>
        public VSDDDataReader LoadComponents(string strIdList)
        {
            string selAttributesSql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime, C.ApplicationVersion as ApplicationVersion,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select
	A.OwnerID as OwnerID,
	A.AttributeValue as AttributeValue,
	S.AttributeName as AttributeName    
  from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";
            return _accessor.Select(selAttributesSql);
        }

        /// <summary>
        /// Adds RelatedID to the attribute rows, following the link in either direction: CR1 is a
        /// component whose RelatedID points at C, and only when none exists is CR2, the component
        /// C.RelatedID points to, used. A component referenced by several others appears once per
        /// such referrer for each attribute row.
        /// </summary>
        public VSDDDataReader LoadComponentsById(string strIdList)
        {
            string sql = @"
SELECT
    C.ComponentID as ObjectID,
    C.Name as Name,
    C.Type as Type,
    C.Uses as Uses,
    C.Comment as Comment,
    C.CreationTime as CreationTime,
    C.LastWriteTime as LastWriteTime,
    C.ApplicationVersion as ApplicationVersion,
    Z.AttributeName as AttributeName,
    Z.AttributeValue as AttributeValue,
    CASE WHEN CR1.ComponentID Is Null THEN CR2.ComponentID ELSE CR1.ComponentID END RelatedID
FROM 
    (
        (
            Components AS C
            LEFT JOIN
            (
                SELECT
                    A.OwnerID as OwnerID,
                    A.AttributeValue as AttributeValue,
                    S.AttributeName as AttributeName
                FROM
                    Schemas as S, Attributes as A
                WHERE
                    S.SchemaAttributeNo = A.SchemaAttributeNo
            ) AS Z
            ON C.ComponentID = Z.OwnerID
        )
        LEFT JOIN Components AS CR1 ON C.ComponentID = CR1.RelatedID
    )
    LEFT JOIN Components AS CR2 ON C.RelatedID = CR2.ComponentID
WHERE
    0=0 
    AND C.ComponentID IN (" + strIdList + @")
ORDER BY C.ComponentID";

            return _accessor.Select(sql);
        }

        public int UpdateComponent(Hashtable updateKey, IDictionary<string, object> dataMap)
        {
            if (dataMap == null)
            {
                throw new System.ArgumentNullException("dataMap");
            }
            StringBuilder sb = new StringBuilder(1024);
            sb.Append("update Components set");
            // LastWriteTimeキーがない場合は自動では設定しない仕様になっているので
            // ここで内容をセットする。値は未設定でもGETDATE()関数を使った日付のセットになるので空初期化
            if (!dataMap.ContainsKey("LastWriteTime"))
            {
                // A missing LastWriteTime is added with a null value, so every update through this
                // method stamps LastWriteTime with GETDATE() unless a time is given. This changes
                // the caller's dictionary.
                dataMap.Add("LastWriteTime", null);
            }
            // The keys are copied first because timestamp entries are removed from dataMap inside
            // the loop, and removing entries while enumerating dataMap.Keys directly would throw.
            List<string> objectKeys = new List<string>(dataMap.Keys);
            // The first column is preceded by a space and later ones by ", ". For keys Name and
            // LastWriteTime (null) the text becomes "update Components set Name = N'@Name',
            // LastWriteTime = GETDATE()".
            string tmpSpacer = " ";
            foreach (string fieldName in objectKeys)
            {
                sb.Append(tmpSpacer);
                tmpSpacer = ", ";   // 次のカラム群の前にはカンマ区切り
                if ("CreationTime".Equals(fieldName)
                    || "LastWriteTime".Equals(fieldName))
                {
                    // 「タイムスタンプ系のカラム」は特殊指定
                    // 未指定の場合はGETDATE()、指定されていた場合は日付変換
                    object cnvObj = dataMap[fieldName];
                    if (cnvObj == null)
                    {
                        sb.Append(fieldName).Append(" = GETDATE()");
                    }
                    else
                    {
                        // A non-null timestamp is cast to DateTime, so any other value type throws
                        // InvalidCastException; the literal's format comes from
                        // ComponentsUtil.BuildToDateTimeString.
                        string convDtBuf = ComponentsUtil.BuildToDateTimeString((System.DateTime)cnvObj);
                        sb.Append(fieldName).Append(" = ").Append(convDtBuf);
                    }
                    // 特殊なので後のツールによる評価回避の為に、今回辞書インスタンスから消してしまう
                    dataMap.Remove(fieldName);
                }
                else
                {
                    // 該当TYPE以外はシンプルに文字列型と同様の仕組みでSQL文を生成する
                    sb.Append(fieldName).Append(" = N'")
                        .Append("@").Append(fieldName).Append("'");
                }
            }
            // The ID placeholder is quoted in the text, so updateKey must also carry @componentId.
            sb.Append(" where ComponentID = '@componentId'");

            // オブジェクト自体のSQL作成
            string sql = sb.ToString();
            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            return _accessor.Update(sql);
        }

        /// <summary>
        /// Sets name and type together; the name goes into an N'' literal so Unicode characters are
        /// kept.
        /// </summary>
        public int RenameComponent(Hashtable keys)
        {
            string sql = @"
update Components set Name = N'@title', Type = '@type'
where ComponentID = '@componentId'";

            sql = DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }

        //-- csv出力処理 --------------------------------------
        public VSDDDataReader LoadAllComponentsFromComponentCSV(Hashtable selectKeys)
        {
            // Uses AvailabilitySettingOff as the disable-processing status.
            return LoadAllComponentsFromComponentCSV(selectKeys, Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// Reads every component in the subtree under the given component with the columns needed
        /// for CSV output, plus the parent component's name, a count of referencing components
        /// outside the recycle bin, and RelatedID following the link in either direction. Rows are
        /// ordered by hop, then parent, then ID.
        /// </summary>
        public VSDDDataReader LoadAllComponentsFromComponentCSV(Hashtable selectKeys, Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            string sql = new StringBuilder()
              .AppendLine("SELECT ")
              .AppendLine("    Cb.ComponentID    as ComponentID  ")
              .AppendLine("    ,Cb.ParentID       as ParentID  ")
              .AppendLine("    ,Cb.Name           as Name  ")
              .AppendLine("    ,Cb.Type           as Type  ")
              .AppendLine("    ,cp.Hop            as Hop ")
              .AppendLine("    ,Cb.Uses           as Uses  ")
              .AppendLine("    ,Cb.Comment        as Comment  ")
              .AppendLine("    ,Cb.CreationTime   as CreationTime  ")
              .AppendLine("    ,Cb.LastWriteTime  as LastWriteTime  ")
              .AppendLine("    ,Cb.FastenerTotal  as FastenerTotal ")
              .AppendLine("    ,Cb.DisableProcessing as DisableProcessing ")
              .AppendLine("    ,0 as FormatVersion ")
              .AppendLine("    ,Cb.CustomerName as CustomerName ")
              .AppendLine("    ,Cb.AssySizeX as AssySizeX ")
              .AppendLine("    ,Cb.AssySizeY as AssySizeY ")
              .AppendLine("    ,Cb.AssySizeZ as AssySizeZ ")
              .AppendLine("    ,Cb.ApplicationVersion as ApplicationVersion  ")
              .AppendLine("    ,Parent.Name        as ParentName ")
              .AppendLine("    , (SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = Cb.ComponentID AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount ")
              .AppendLine("    ,CASE WHEN Cb.RelatedID IS NULL THEN Related.ComponentID ELSE Cb.RelatedID END as RelatedID ")
              .AppendLine("    , Cb.Material, Cb.Thickness, Cb.MaterialName, Cb.OpenX AS [Open X], Cb.OpenY AS [Open Y], Cb.MaterialSizeX AS [Material Size X], Cb.MaterialSizeY AS [Material Size Y], Cb.MachineName, Cb.Status, Cb.DueTime")
              .AppendLine("    , Cb.StartTime, Cb.EndTime, Cb.ProcessTimeInSeconds, Cb.ProcessStatus, Cb.LayoutName, Cb.PunchName, Cb.DieName, Cb.SetupNumber, Cb.DirectModeType")
              .AppendLine("    , Cb.Quantity, Cb.SelsavikType, Cb.ProcessType, Cb.MaterialCode, Cb.SetupFlg, Cb.Rotation, Cb.Line, Cb.Obverse, Cb.RotationAngle, Cb.ExistSYPK")
              .AppendLine("FROM ")
              .AppendLine("    (")
              .AppendLine("    ( Components Cb  ")
              .AppendLine("    LEFT JOIN ComponentPaths cp ")
              .AppendLine("    ON cp.LeafID = Cb.ComponentID ")
              .AppendLine("    ) ")
              .AppendLine("    LEFT JOIN Components Parent ")
              .AppendLine("    ON Cb.ParentID = Parent.ComponentID ")
              .AppendLine("    )")
              .AppendLine("    LEFT JOIN Components Related")
              .AppendLine("    ON Cb.ComponentID = Related.RelatedID ")
              .AppendLine("WHERE ")
              .AppendLine("    cp.NodeID IN ('@componentId') ")
              .AppendLine("    {0} ")
              .AppendLine("ORDER BY Hop, ParentID, ComponentID ")
              .ToString();

            // The optional filter fills the {0} slot through string.Format before SqlMake runs, so
            // the SQL text must contain no other braces or Format throws FormatException.
            string sqlWhere = string.Empty;
            // When IsRemoveDisableProcessing says so, components with DisableProcessing set to a
            // non-zero value are left out; null counts as not disabled.
            if (Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // 処理対象外の条件設定
                sqlWhere = " AND (Cb.DisableProcessing IS NULL OR Cb.DisableProcessing = 0)";
            }
            sql = string.Format(sql, sqlWhere);

            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Returns the distinct leaves under the given node with their hop, name and type; the
        /// caller disposes the reader.
        /// </summary>
        public VSDDDataReader FindSubComponents(Hashtable selectKeys)
        {
            string sql = @"
SELECT distinct 
     cp.LeafID         as ComponentID
    ,cp.Hop            as Hop    
    ,Cb.Name           as Name 
    ,Cb.Type           as Type 
FROM
    ComponentPaths cp, 
    Components Cb 
WHERE
    cp.LeafID = Cb.ComponentID
AND
    cp.NodeID IN ('@componentId')";

            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// Reads the first row's CreationTime and casts column 0 directly to DateTime.
        /// </summary>
        public DateTime selectCreationTimeByComponentId(string componentId)
        {
            string sql = @"
SELECT CreationTime 
FROM Components
WHERE ComponentID = '@componentId'";

            Hashtable selectKeys = new Hashtable()
            {
                 {"@componentId", componentId}
            };
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            DateTime returnDateTime = DateTime.MinValue;
            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {

                vsddReader.Read();

                returnDateTime = (DateTime)vsddReader.GetValue(0);
            }

            return returnDateTime;
        }

        /// <summary>
        /// Reads the first row's ParentID and casts column 0 directly to string.
        /// </summary>
        public string selectParentIDByComponentId(string componentId)
        {
            string parentID = null;

            string sql = @"
SELECT ParentID 
FROM Components
WHERE ComponentID = '@componentId'";

            Hashtable selectKeys = new Hashtable()
            {
                 {"@componentId", componentId}
            };

            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {

                vsddReader.Read();

                parentID = (string)vsddReader.GetValue(0);
            }

            return parentID;
        }


        /// <summary>
        /// Finds the component that owns the given document through Documents.OwnerID.
        /// </summary>
        public VSDDDataReader selectComponentByDocumentId(Hashtable selectKeys)
        {
            string sql = @"
SELECT ComponentID
FROM Components C, Documents D
WHERE C.ComponentID = D.OwnerID AND 
      D.DocumentID = '@DocumentID'
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Collects the distinct types of every component under the given node, the node's own row
        /// included if ComponentPaths holds one for it.
        /// </summary>
        public List<string> GetSubComponentTypes(string strID)
        {
            List<string> types = new List<string>();

            // @NodeID is left unquoted because it is bound as a named parameter, not substituted
            // into the text.
            string selAssySQL = @"SELECT DISTINCT Components.Type 
                       FROM ComponentPaths, Components 
                       WHERE ComponentPaths.LeafID = Components.ComponentID 
                       AND ComponentPaths.NodeID = @NodeID";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@NodeID", strID);

            using (VSDDDataReader reader = _accessor.Select(selAssySQL, selectKeys))
            {
                while (reader.Read())
                {
                    string curType = reader.GetString("Type");
                    types.Add(curType);
                }
            }
            return types;
        }

        /// <summary>
        /// Returns true only when exactly one row was updated, so an unknown ID, or an update
        /// touching several rows, gives false.
        /// </summary>
        public bool UpdateFastenerToltal(string compid, int ftCnt)
        {
            bool retFlg = false;
            string sql = @"UPDATE Components SET FastenerTotal=@FastenerTotal WHERE ComponentID=@ComponentID";
            Dictionary<string, object> updateKeys = new Dictionary<string, object>();
            // The count is passed as its string form and converted by the database into the
            // FastenerTotal column.
            updateKeys.Add("@FastenerTotal", ftCnt.ToString());
            updateKeys.Add("@ComponentID", compid);
            if (_accessor.Update(sql, updateKeys) == 1)
            {
                retFlg = true;
            }
            return retFlg;
        }

        public string GetLastWriteTime(Hashtable selectKeys)
        {
            // Delegates to GetLastWriteTimeByDateTimeType and formats the result with the
            // universal sortable pattern from dtfi.
            return GetLastWriteTimeByDateTimeType(selectKeys).ToString(dtfi.UniversalSortableDateTimePattern);
        }

        /// <summary>
        /// Reads LastWriteTime as a string from the first row and parses it with DateTime.Parse
        /// under the current culture; with no row the string stays empty and the parse throws
        /// FormatException.
        /// </summary>
        public DateTime GetLastWriteTimeByDateTimeType(Hashtable selectKeys)
        {
            string lastWriteTime = string.Empty;
            //-- ｺﾝﾎﾟｰﾈﾝﾄの最新更新日時を取得
            string sql = @"
                           SELECT LastWriteTime 
                           FROM Components 
                           WHERE ComponentID = '@ComponentID'
                           ";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {
                while (vsddReader.Read())
                {
                    lastWriteTime = vsddReader.GetString("LastWriteTime");
                    break;
                }
            }
            return DateTime.Parse(lastWriteTime);
        }

        /// <summary>
        /// True when the component exists and its Type starts with SDDBEND, which covers the plain
        /// type and any suffixed form.
        /// </summary>
        public bool ExistSddbendPart(Hashtable selectKeys)
        {
            //-- SDDBEND部品情報格納変数
            bool isExist = false; ;
            string sql = @"
SELECT *
FROM Components
WHERE
    ComponentID = '@ComponentID'
    AND Type LIKE 'SDDBEND%'
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {
                while (vsddReader.Read())
                {
                    isExist = true;
                    break;
                }
            }
            return isExist;
        }

        /// <summary>
        /// Returns the component's Type, or an empty string when the ID is not found.
        /// </summary>
        public string GetComponentType(string strID)
        {
            string componentType = string.Empty;
            //-- ｺﾝﾎﾟｰﾈﾝﾄの種類を取得
            string sql = @"
SELECT
    Components.Type
FROM
    Components 
WHERE
    Components.ComponentID = @ComponentID
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentID", strID);

            using (VSDDDataReader vsddReader = _accessor.Select(sql, selectKeys))
            {
                while (vsddReader.Read())
                {
                    componentType = vsddReader.GetString("Type");
                    break;
                }
            }
            return componentType;
        }

        /// <summary>
        /// True when an Attributes row exists for the component with schema attribute 27 and a
        /// value other than '0'.
        /// </summary>
        public bool existRobotBendProgram(string componentId)
        {
            bool flg = false;

            string odrResult = string.Empty;
            //-- 自動検索機能
            string sql = @"
SELECT OwnerID
FROM Attributes
WHERE OwnerID=@OwnerID
	AND SchemaAttributeNo=27
	AND AttributeValue<>'0'
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@OwnerID", componentId);

            using (VSDDDataReader vsddReader = _accessor.Select(sql, selectKeys))
            {
                while (vsddReader.Read())
                {
                    odrResult = vsddReader.GetValue(0).ToString();
                    break;
                }
            }
            // An OwnerID that reads back empty is treated the same as no row.
            if (string.IsNullOrEmpty(odrResult))
            {
                // ﾛﾎﾞﾍﾞﾝﾄﾞのレコードなし
                flg = false;
            }
            else
            {
                // ﾛﾎﾞﾍﾞﾝﾄﾞのﾚｺｰﾄﾞあり
                flg = true;
            }

            return flg;
        }

        /// <summary>
        /// Appends to the caller's list the distinct ToolSetup component IDs among componentIds
        /// whose Line is '1' or '2'. The list is not cleared first, so earlier entries are kept.
        /// componentIds is formatted into the IN list as ready-made SQL text.
        /// </summary>
        public void GetRobotBendSemId(string componentIds, ref IList<string> robotBendSemIds)
        {
            string odrResult = string.Empty;
            //-- 自動検索機能
            string sql = @"
SELECT DISTINCT ComponentID
FROM ToolSetup
WHERE Line IN ('1', '2')
	AND ComponentID IN ({0})
";
            // SQL文作成
            sql = string.Format(sql, componentIds);

            // The null check sits after the SQL is formatted but before any query runs, so a null
            // list fails without touching the database.
            if (robotBendSemIds == null)
            {
                throw new ArgumentNullException("robotBendSemIds");
            }

            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {
                while (vsddReader.Read())
                {
                    odrResult = vsddReader.GetValue(0).ToString();
                    robotBendSemIds.Add(odrResult);
                }
            }
        }

        //-----------------------------------------------------------------------
        public IList<string> GetSheetIdWithoutRecycler()
        {
            IList<string> sheetIdList = new List<string>();
            string sql = @"
SELECT COMPONENTID
FROM
	COMPONENTS C
WHERE
	C.TYPE='SHEET'
	AND
		 PARENTID NOT IN
		(
			SELECT LEAFID
			FROM
				FOLDERPATHS FP,
				FOLDERS F
			WHERE FP.NODEID='1f'
				AND FP.LEAFID<>'1f'
				AND FP.LEAFID=F.FOLDERID
		)
";
            string comId = string.Empty;
            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {
                while (vsddReader.Read())
                {
                    comId = vsddReader.GetValue(0).ToString();
                    sheetIdList.Add(comId);
                }
            }
            return sheetIdList;
        }

        //-----------------------------------------------------------------------
        // 構成ツリー表示更新処理
        //  参照情報を関連情報へ変更
        //-----------------------------------------------------------------------
        public VSDDDataReader LoadComponentsByName(string componentName, string componentType)
        {
            string sql = @"
SELECT
    ComponentID
    ,ParentID
    ,Name
    ,Type
    ,Uses
    ,Comment
    ,CreationTime
    ,LastWriteTime
    ,withSEM
    ,withBlankLaser
    ,withBlankPunch
    ,withBlankPunchLaser
    ,withBend
    ,withWeld
    ,withAttach
    ,withOrthographic
    ,withDrawing
    ,withAssembly
    ,FastenerTotal
    ,withBMF
    ,withIGA
    ,RelatedID
FROM
    Components
WHERE
    Name = @Name
AND
    Type = @Type
ORDER BY
    LastWriteTime DESC
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@Name", componentName);
            selectKeys.Add("@Type", componentType);

            return _accessor.Select(sql, selectKeys);
        }

        //-----------------------------------------------------------------------
        // 構成ツリー表示更新処理
        //-----------------------------------------------------------------------
        public VSDDDataReader LoadParentComponentIDByName(string componentName)
        {
            StringBuilder sqlsb = new StringBuilder();
            sqlsb.AppendLine("SELECT  ComponentID, ParentID, Name, Type, Uses, Comment, CreationTime, LastWriteTime, RelatedID");
            sqlsb.AppendLine(" FROM Components");
            sqlsb.Append(" WHERE ");
            sqlsb.AppendLine(PIOperatorUtil.ConvWildCard(componentName, "Name"));

            // アセンブリデータでの参照情報追加
            sqlsb.Append("AND Type IN (");
            // Writes the type list as quoted literals: the element equal to the list's first entry
            // is written bare and every other gets a leading comma, producing 'A', 'B', 'C'.
            Fenvilin.VSDD.Commons.vSDDPath.CanReferTypeList.ToList().ForEach(x => 
            {
                if (x.Equals(Fenvilin.VSDD.Commons.vSDDPath.CanReferTypeList.First()))
                {
                    sqlsb.Append("'" + x + "'");
                }
                else
                {
                    sqlsb.Append(", " + "'" + x + "'");
                }
            });
            sqlsb.AppendLine(")");
            sqlsb.Append(" ORDER BY LastWriteTime DESC");

            Dictionary<string, object> selectKeys = new Dictionary<string, object>()
            {
                {"@Name", componentName}
            };

            return _accessor.Select(sqlsb.ToString(), selectKeys);
        }

        //-----------------------------------------------------------------------
        // 板Part置き換え機能
        //-----------------------------------------------------------------------
        public VSDDDataReader LoadComponentsByPartialMatchNameInFolder(string folderId, string nameExpWord, string componentType)
        {
            string sql = @"
SELECT
    ComponentID
    ,ParentID
    ,Name
    ,Type
    ,Uses
    ,Comment
    ,CreationTime
    ,LastWriteTime
    ,withSEM
    ,withBlankLaser
    ,withBlankPunch
    ,withBlankPunchLaser
    ,withBend
    ,withWeld
    ,withAttach
    ,withOrthographic
    ,withDrawing
    ,withAssembly
    ,FastenerTotal
    ,withBMF
    ,withIGA
    ,RelatedID
FROM
    Components
WHERE
    ParentID = @ParentID
AND
    Name LIKE @Name
AND
    Type = @Type
ORDER BY
    CreationTime DESC
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ParentID", folderId);
            selectKeys.Add("@Name", nameExpWord);
            selectKeys.Add("@Type", componentType);

            return _accessor.Select(sql, selectKeys);
        }

        //-----------------------------------------------------------------------
        // 構成ツリー表示更新処理
        //-----------------------------------------------------------------------
        public VSDDDataReader LoadComponentsByName(string componentName, IList<string> componentTypes)
        {
            if (componentTypes == null)
            {
                throw new System.ArgumentNullException("componentTypes");
            }

            string sql = new StringBuilder()
              .AppendLine("SELECT")
              .AppendLine("    ComponentID")
              .AppendLine("    ,ParentID")
              .AppendLine("    ,Name")
              .AppendLine("    ,Type")
              .AppendLine("    ,Uses")
              .AppendLine("    ,Comment")
              .AppendLine("    ,CreationTime")
              .AppendLine("    ,LastWriteTime")
              .AppendLine("    ,withSEM")
              .AppendLine("    ,withBlankLaser")
              .AppendLine("    ,withBlankPunch")
              .AppendLine("    ,withBlankPunchLaser")
              .AppendLine("    ,withBend")
              .AppendLine("    ,withWeld")
              .AppendLine("    ,withAttach")
              .AppendLine("    ,withOrthographic")
              .AppendLine("    ,withDrawing")
              .AppendLine("    ,withAssembly")
              .AppendLine("    ,FastenerTotal")
              .AppendLine("    ,withBMF")
              .AppendLine("    ,withIGA")
              .AppendLine("    ,RelatedID")
              .AppendLine("FROM")
              .AppendLine("    Components")
              .AppendLine("WHERE")
              .AppendLine("    Name = @Name")
              .AppendLine("AND")
              .AppendLine("    Type IN @Type")
              .AppendLine("AND")
              .AppendLine("    ( RecycleBinFlg IS NULL OR RecycleBinFlg = 0 ) ")
              .AppendLine("ORDER BY")
              .AppendLine("    LastWriteTime DESC")
              .ToString()
              ;

            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@Name", componentName);

            //-- 参照外部キーを設定
            StringBuilder typesb = new StringBuilder();
            typesb.Append("(");
            int count = 0;
            foreach (string type in componentTypes)
            {
                if (count > 0)
                {
                    typesb.Append(",");
                }
                typesb.AppendFormat("@Type{0}", count);
                selectKeys.Add(string.Format("@Type{0}", count), type);
                count++;
            }
            typesb.Append(")");

            // Replace rewrites every occurrence of "@Type" in the text, so any other token
            // containing that string would be rewritten too.
            sql = sql.Replace("@Type", typesb.ToString());

            return _accessor.Select(sql, selectKeys);
        }

        //-----------------------------------------------------------------------
        // CSV出力（出力先新規作成）ダイアログ：CSV出力
        //-----------------------------------------------------------------------
        public Dictionary<string, object> GetComponentForSELSAVIK3i(string componentId)
        {
            Dictionary<string, object> dataHash = new Dictionary<string, object>();
            string sql = @"
SELECT
    ComponentID,
    Name,
    Type,
    Uses,
    Comment,
    CreationTime,
    LastWriteTime,
    (SELECT AttributeValue FROM Attributes WHERE OwnerID = Components.ComponentID AND SchemaAttributeNo = 2) AS Material
FROM
    Components
WHERE
    ComponentID = @ComponentID
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentID", componentId);

            using (VSDDDataReader vsddReader = _accessor.Select(sql, selectKeys))
            {
                while (vsddReader.Read())
                {
                    string getComponentID = vsddReader.GetString("ComponentID");
                    string type = vsddReader.GetString("Type");
                    string uses = vsddReader.GetString("Uses");
                    string comment = vsddReader.GetString("Comment");
                    // Both timestamps are cast directly to DateTime, so a null value in either
                    // column throws here.
                    DateTime creationTime = (DateTime)vsddReader.GetValue("CreationTime");
                    DateTime lastWriteTime = (DateTime)vsddReader.GetValue("LastWriteTime");
                    string material = vsddReader.GetString("Material");

                    dataHash.Add("ComponentID", getComponentID);
                    dataHash.Add("Type", type);
                    dataHash.Add("Uses", uses);
                    dataHash.Add("Comment", comment);
                    dataHash.Add("CreationTime", creationTime);
                    dataHash.Add("LastWriteTime", lastWriteTime);
                    dataHash.Add("Material", material);
                    break;
                }
            }
            return dataHash;
        }

        //-----------------------------------------------------------------------
        //  ゴミ箱移動対応
        //-----------------------------------------------------------------------

        // ゴミ箱から削除
        // 自構成情報ならびに配下の構成情報のゴミ箱フラグを更新する
        // 引数: 指定部品データID、ゴミ箱フラグ値(0>>非ゴミ箱参加、1>>ゴミ箱参加)
        // 戻り値: 現在未使用
        public int UpdateRecycleBinFlgFromComponent(string topComponentId, int val)
        {
            string sql = @"UPDATE Components SET RecycleBinFlg = @Val WHERE ComponentID = @ComponentID1 OR ParentID = @ComponentID2;";

            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@Val", val);
            selectKeys.Add("@ComponentID1", topComponentId);
            selectKeys.Add("@ComponentID2", topComponentId);

            return _accessor.Update(sql, selectKeys);
        }

        // ゴミ箱から削除
        // 配下の構成情報のゴミ箱フラグを更新する
        // 引数: 指定フォルダID、ゴミ箱フラグ値(0>>非ゴミ箱参加、1>>ゴミ箱参加)
        // 戻り値: 現在未使用
        public int UpdateRecycleBinFlgFromFolder(string folderId, int val)
        {
            string sql = @"UPDATE Components SET RecycleBinFlg = @Val 
WHERE ParentID IN ( SELECT LeafID FROM FolderPaths WHERE NodeID = @FolderID1 ) 
OR ParentID IN ( SELECT ComponentID FROM Components AS C JOIN FolderPaths AS F ON C.ParentID = F.LeafID WHERE F.NodeID = @FolderID2 );";

            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@FolderID1", folderId);
            selectKeys.Add("@FolderID2", folderId);
            selectKeys.Add("@Val", val);

            return _accessor.Update(sql, selectKeys);
        }

        //-----------------------------------------------------------------------
        // 生産設計呼び出し処理
        //-----------------------------------------------------------------------
        public VSDDDataReader GetThePartInfoForStartingProductionDesigner(string componentId)
        {
            string sql = @"
SELECT
 C.ComponentID AS ComponentID
,C.Type        AS Type
,C.withIGA     AS WithIGA
,CASE WHEN CR1.ComponentID Is Null THEN CR2.ComponentID ELSE CR1.ComponentID END RelatedID
,PT.ComponentID AS ParentComponentID
FROM
	(
		(
			Components AS C
			LEFT JOIN 
				Components AS CR1
			ON C.ComponentID = CR1.RelatedID
		)
		LEFT JOIN 
			Components AS CR2
		ON C.RelatedID = CR2.ComponentID
	)
	LEFT JOIN
		Components AS PT
	ON C.ParentID = PT.ComponentID
WHERE
C.ComponentID = @ComponentID
;
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("ComponentID", componentId);
            return _accessor.Select(sql, selectKeys);
        }

        //-----------------------------------------------------------------------
        // ベンド工程登録時に取り込み元にする、BENDを含める構成情報重複取得取得処理
        //-----------------------------------------------------------------------
        public VSDDDataReader SelectDuplicatePartNameToRegistBendSchedule(Hashtable selectKeys)
        {
            string sql = @"
SELECT
    CC.ComponentID ComponentId,
    CC.Name Name,
    CC.Type Type,
    CC.LastWriteTime,
    CA.ComponentID PrntId,
    CA.Name PrntName,
    CA.Type PrntType
FROM Components CC	
	LEFT JOIN Components CA
	ON CC.ParentID=CA.ComponentID
WHERE
	CC.TYPE IN ('SEM','SM','SDD','SDD-B')
	AND	CC.Name=N'@PartName'
	AND (CC.RecycleBinFlg=0 OR CC.RecycleBinFlg IS NULL)
ORDER BY
	CC.Type,
	CC.LastWriteTime DESC
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return _accessor.Select(sql);
        }

        //-----------------------------------------------------------------------
        // 板&formのないベンド工程登録取得
        //-----------------------------------------------------------------------
        public VSDDDataReader IsIncludeBendScheduleDataInFolders(string folderIds)
        {
            string sql = @"
SELECT
    CC.NAME,
	CC.Type
FROM
	(
		Components AS CT
		INNER JOIN
		    Components AS CC
		ON  CT.ComponentID = CC.ParentID
	)
	INNER JOIN
    ScheduleData
ON  CC.ComponentID = ScheduleData.ComponentID

WHERE
    CT.ParentID IN ({0}) 

UNION

SELECT
CT.NAME,
CT.Type
FROM
	Components AS CT
	INNER JOIN
		ScheduleData AS SD
	ON  CT.ComponentID = SD.ComponentID
WHERE
    CT.ParentID IN ({0}) 
;
";
            sql = string.Format(sql, folderIds);
            return _accessor.Select(sql);
        }

        //-----------------------------------------------------------------------
        // 加工停止モードON/OFF対応
        //-----------------------------------------------------------------------
        public int UpdateProcessingDisabled(string componentIds, string disabled)
        {
            string sql = string.Format(@"
UPDATE Components SET DisableProcessing={0} WHERE ComponentID IN
(
	{1}
)
AND
(RecycleBinFlg = 0 OR RecycleBinFlg IS NULL)", disabled, componentIds);
            return _accessor.Update(sql);
        }

        //-----------------------------------------------------------------------
        // 加工停止モードON/OFF対応
        //-----------------------------------------------------------------------
        public VSDDDataReader SelectDisableProcessing(string componentId)
        {
            string sql = @"
SELECT
	CASE WHEN DisableProcessing Is Null THEN 0 ELSE DisableProcessing END DisableProcessing
FROM Components
WHERE ComponentID=@ComponentID;
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentID", componentId);
            return _accessor.Select(sql, selectKeys);

        }

	    /// <summary>
	    /// 板Part情報更新処理。
	    /// </summary>
	    /// <param name="componentId">コンポーネントID</param>
        /// <param name="schemaAttributeNo">属性No</param>
	    /// <param name="value">属性値</param>
	    public void UpdateAttributeValue(
            string componentId,
            int schemaAttributeNo,
            string value)
        {
            // Wraps the single pair so it follows the same number-to-name-to-column path as the
            // dictionary overload.
            Dictionary<int, string> tmpHash = 
                new Dictionary<int, string>()
                {
                    {schemaAttributeNo, value}
                }
                ;
            UpdateAttributeValue(componentId, tmpHash);
        }

        public void UpdateAttributeValue(
                    string componentId,
                    string schemaAttributeName,
                    string value)
        {
            // Wraps the single pair for the name-keyed overload, which writes the column update.
            Dictionary<string, string> tmpHash =
                new Dictionary<string, string>()
                {
                    {schemaAttributeName, value}
                }
                ;
            UpdateAttributeValue(componentId, tmpHash);
        }

        /// <summary>
	    /// 板Part情報更新処理。
	    /// </summary>
	    /// <param name="componentId">コンポーネントID</param>
        /// <param name="attributeNoAndValues">属性NoとValueの辞書</param>
        public void UpdateAttributeValue(
            string componentId,
            Dictionary<int, string> attributeNoAndValues)
        {
            // Converts attribute numbers to names through SqlServerSchemas and passes them on. If
            // two numbers map to the same name, Dictionary.Add throws ArgumentException.
            if (attributeNoAndValues == null)
            {
                throw new System.ArgumentNullException("attributeNoAndValues");
            }

            // ------ 引数が属性Noとなってしまっているので属性名に変換する
            IDbSchemas schemasAcc = new SqlServerSchemas(this._accessor);
            var tmpHash = new Dictionary<string, string>();
            foreach (KeyValuePair<int, string> pair in attributeNoAndValues)
		    {
		        int shemasAtributeNo = pair.Key;
                string atributeValue = pair.Value;

                string atributeName = schemasAcc.GetAttributeNameFromNo(shemasAtributeNo);
                tmpHash.Add(atributeName, atributeValue);
		    }

            UpdateAttributeValue(componentId, tmpHash);
        }

        public void UpdateAttributeValue(
            string componentId,
            Dictionary<string, string> attributeNameAndValues)
        {

            if (attributeNameAndValues == null)
            {
                throw new System.ArgumentNullException("attributeNameAndValues");
            }

            StringBuilder sql_tmp = new StringBuilder();
            sql_tmp.AppendLine("UPDATE Components ");

            sql_tmp.AppendLine("SET "); // あとで「,」を手動で確認して増やしている
            Dictionary<string, object> selKeys_tmp = new Dictionary<string, object>();
            // Tracks whether any column has been added yet, both for comma placement and for the
            // early return when no attribute qualified.
            bool isFirstDataSet = true;

            IDbSchemas schemasAcc = new SqlServerSchemas(this._accessor);
            foreach (KeyValuePair<string, string> pair in attributeNameAndValues)
            {
                string atributeName = pair.Key;

                if (String.Compare(
                        "Fenvilin.VSDD.Components.Component",
                        schemasAcc.GetSchemaNameFromAttributeName(atributeName),
                        true)
                    == 0)
                {
                    atributeName = atributeName.Replace(" ", "");
                    string atributeValue = pair.Value;

		            if (isFirstDataSet)
		            {
		            	isFirstDataSet = false;
		            }
		            else
		            {
		            	sql_tmp.Append(",");
		            }
                    sql_tmp.AppendFormat("{0} = @{0} ", atributeName);
                    selKeys_tmp.Add(String.Format("@{0}", atributeName), atributeValue);
                }
            }
             // If no attribute belongs to the component schema, no UPDATE is sent, since a SET
             // with no assignments would be invalid SQL.
             if (isFirstDataSet)
             {
                 // 更新対象外だと思われるのでなにもしない
                 return;
             }

            sql_tmp.AppendLine("WHERE ComponentID = @ComponentID");
            selKeys_tmp.Add("@ComponentID", componentId);

            this._accessor.Update(sql_tmp.ToString(), selKeys_tmp);
        }

        public void UpdateAllAttributeValue(string colName, int attNo)
        {
            // Copies each component's value of attribute attNo into the named column for every
            // component that has that attribute; spaces are stripped from the column name as in
            // UpdateAttributeValue.
            this._accessor.Update(string.Format("UPDATE Components SET Components.{0} = Attributes.AttributeValue FROM Components " +
            "INNER JOIN Attributes ON Components.ComponentID = Attributes.OwnerID " +
            "WHERE Attributes.SchemaAttributeNo = {1}", colName.Replace(" ", ""), attNo));
        }

        public void UpdateAllRecycleBingFlg()
        {
            // Sets RecycleBinFlg to 1 for components directly in any folder under '1f' and for
            // their direct children, the same shape as UpdateRecycleBinFlgFromFolder with fixed
            // arguments.
            this._accessor.Update("UPDATE Components SET RecycleBinFlg = 1 " +
            "WHERE ParentID IN ( SELECT LeafID FROM FolderPaths WHERE NodeID = '1f' ) " +
            "OR ParentID IN ( SELECT ComponentID FROM Components JOIN FolderPaths " +
            "ON Components.ParentID = FolderPaths.LeafID WHERE FolderPaths.NodeID = '1f' )");
        }

        /// <summary>
        /// Writes NumberReferenced through named parameters; the affected row count is discarded.
        /// </summary>
        public void UpdateNumberReferenced(string componentId, int numberReferenced)
        {
            StringBuilder sql_tmp = new StringBuilder();
            sql_tmp.AppendLine("UPDATE Components ");
            sql_tmp.AppendLine("SET NumberReferenced = @NumberReferenced ");
            sql_tmp.AppendLine("WHERE ComponentID = @ComponentID ");

            string sql = sql_tmp.ToString();

            Dictionary<string, object> selKeys_tmp = new Dictionary<string, object>();
            selKeys_tmp.Add("@NumberReferenced", numberReferenced);
            selKeys_tmp.Add("@ComponentID", componentId);

            this._accessor.Update(sql, selKeys_tmp);
        }

        //-----------------------------------------------------------------------
        // 基準SDD部品登録対応
        //-----------------------------------------------------------------------
        public VSDDDataReader SelectTargetPartsIntegratedSDD(string sddPartsName, bool withRelated)
        {
            string sql = @"
SELECT
    ComponentID,
    ParentID,
    Name,
    Type
FROM
    Components AS C1
WHERE
    Name = @Name AND
    (Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'MOL', 'SHEET')) AND
    (RecycleBinFlg = 0 OR RecycleBinFlg IS NULL)";

            if (!withRelated)
            {
                sql += @" AND
    NOT EXISTS
    (SELECT
        *
    FROM
        Components AS C2
    WHERE
        C1.ComponentID = C2.RelatedID
    )";
            }

            Dictionary<string, object> selectKeys =
                new Dictionary<string, object>()
                {
                    {"Name", sddPartsName}
                };

            return _accessor.Select(sql, selectKeys);
        }

        //-----------------------------------------------------------------------
        // 板データ複写対応
        // アセンブリデータ存在フォルダ（子部品合体機能でデータが作られているフォルダ）
        // ここへの複写は現状では機能不可
        // 本処理からは除外する
        //-----------------------------------------------------------------------
        public List<string> SelectDataTitlesUseCopyingIntegratedSDD(string sddPartsName, bool isDuplicateAllow, bool isOtherTypeAllow)
        {
            if (sddPartsName == null)
            {
                throw new System.ArgumentNullException("sddPartsName");
            }

            List<string> resultList = new List<string>();

            string sql = @"
SELECT
    ParentID,
    Name
FROM
    Components AS C1
WHERE
    (RecycleBinFlg = 0 OR RecycleBinFlg IS NULL)";

            //とりあえず共有処理として実装する
            string strSQL_DocType = string.Empty;
            if (isOtherTypeAllow)
            {
                //フラグONで、別種類可
                strSQL_DocType = @" AND
    (Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'MOL', 'SHEET'))"; // 複数種見たい場合はカンマ区切りで
            }
            else
            {
                //フラグOFF
                strSQL_DocType = @" AND
    (Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'MOL', 'SHEET', 'ASSY', 'NONSM'))"; // 複数種見たい場合はカンマ区切りで
            }
            sql += strSQL_DocType;

            string strSQL_Name = @" AND
    (Name like '{0}'"; //フラグOFFの場合はTypeaaa-2015COPY等も見たいので、Like使う

            String checkStr = sddPartsName + "-COPY%";
            // Single quotes in the pattern are doubled so the name stays inside the SQL string
            // literal.
            strSQL_Name = String.Format(strSQL_Name, checkStr.Replace("'", "''"));

            int count = 1;
            // While the pattern is longer than 28 characters, one more character is cut from the
            // name for each extra OR. A 24-character name gives patterns from the full name (30
            // characters), 23 characters (29), and 22 characters (28), where the loop stops.
            while (checkStr.Length > 28)
            {
                checkStr = sddPartsName.Substring(0, sddPartsName.Length - count) + "-COPY%";

                string strSQL_NameOR = @" OR Name like '{0}'";
                strSQL_NameOR = String.Format(strSQL_NameOR, checkStr.Replace("'", "''"));
                strSQL_Name += strSQL_NameOR;
                count++;
            }
            strSQL_Name += ")";
            sql += strSQL_Name;

            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {

                while (vsddReader.Read())
                {
                    // 複写チェック処理
                    if (isDuplicateAllow)
                    {
                        string tmpParentId = vsddReader.GetString("ParentID");
                        // With isDuplicateAllow set, rows whose ParentID ends in lower-case 'c'
                        // are skipped; the check reads the last character directly.
                        if (tmpParentId[tmpParentId.Length - 1] == 'c') //アセンブリ調査

                        { // cで終わる＝アセンブリデータ存在フォルダ
                            continue; // その行は見なかったことにしてデータ送る
                        }
                    }
                    {
                        // This block runs for every row not skipped above; List.Contains compares
                        // ordinally, so names differing only in case are both kept.
                        string tmpName = vsddReader.GetString("Name");
                        if (!resultList.Contains(tmpName))
                        {
                            resultList.Add(tmpName);
                        }
                    }
                }
            }

            return resultList;
        }

        //-----------------------------------------------------------------------
        // 板データ複写対応
        // アセンブリデータ存在フォルダ（子部品合体機能でデータが作られているフォルダ）
        // ここへの複写は現状では機能不可
        // 本処理からは除外する
        //-----------------------------------------------------------------------
        // ユーザーの選択は分かるのにオリジナルの場所を特定できないケース向け
        // (SMとSDD等)
        private List<string> SelectDataTitlesUseCopying(
            string dataName,
            string destinationPath,
            bool isDuplicateAllow,
            bool isOtherTypeAllow,
            List<string> orTypes)
        {
            List<string> resultList = new List<string>();

            string sql = @"
SELECT
    ParentID,
    Name
FROM
    Components AS C1
WHERE
    (RecycleBinFlg = 0 OR RecycleBinFlg IS NULL)";

            string getElementName = vSDDPath.GetElementTitle(dataName);
            string getElementType = vSDDPath.GetElementType(dataName);

            //とりあえず共有処理として実装する
            string strSQL_DocType = @" AND
    (Type IN ({0}))"; // 複数種見たい場合はカンマ区切りで

            // GetCheckTargetTypes widens the type group when this is true, so allowing other types
            // here means checking a narrower group.
            bool duplicateDenyOtherTypes = !isOtherTypeAllow;

            List<string> types = GetCopyCheckTargetTypes(dataName, duplicateDenyOtherTypes);

            // 追加の種類のチェック対象が有る場合は別途名前から探し出してリストに追加する
            if (orTypes != null)
            {
                // Each extra type not already present is expanded to its own group by forming
                // title + type separator + type and reusing GetCopyCheckTargetTypes.
                foreach (string extraType in orTypes)
                {
                    if (!types.Contains(extraType))
                    {
                        string extraElementNmae = getElementName
                            + vSDDPath.TypeSeparatorChar + extraType;
                        
                        // データ名、重複チェック、の引数だけを変えて行ける
                        List<string> tmpExTypes = 
                            GetCopyCheckTargetTypes(extraElementNmae, duplicateDenyOtherTypes);

                        types.AddRange(tmpExTypes);
                    }
                }
            }

            // 重複分を削って再作成する
            types = types.Distinct().ToList();

            // Joins the types as quoted literals, e.g. 'SEM', 'MOL'.
            string parameter = string.Empty;
            if (types != null)
            {
                bool firstFlg = true;
                foreach (string type in types)
                {
                    if (!firstFlg)
                    {
                        parameter += ", ";
                    }
                    parameter = parameter + "'" + type + "'";
                    firstFlg = false;
                }
            }
            strSQL_DocType = string.Format(strSQL_DocType, parameter);
            sql += strSQL_DocType;

            //今は自分以外見ない

            string strSQL_Name = @" AND
    (Name like N'{0}'";
            // Formatting runs twice on purpose: the first Format consumes the bare-title
            // placeholder, then a second clause is appended and the next Format fills only that
            // newly added {0}.
            strSQL_Name = string.Format(strSQL_Name, getElementName.Replace("'", "''")); //フラグOFFの場合はTypeaaa-2015COPY等も見たいので、Like使う
            strSQL_Name += " OR Name like N'{0}'";
            string checkStr = getElementName + "-COPY%";
            strSQL_Name = string.Format(strSQL_Name, checkStr.Replace("'", "''"));

            int count = 1;
            // Same shortening loop as in SelectDataTitlesUseCopyingIntegratedSDD, but using N''
            // literals.
            while (checkStr.Length > 28)
            {
                checkStr = getElementName.Substring(0, getElementName.Length - count)
                    + "-COPY%";

                string strSQL_NameOR = @" OR Name like N'{0}'";
                strSQL_NameOR = string.Format(strSQL_NameOR, checkStr.Replace("'", "''"));
                strSQL_Name += strSQL_NameOR;
                count++;
            }
            strSQL_Name += ")";
            sql += strSQL_Name;

            // 複写処理の場合は格納対象の移動先フォルダに対象名称が存在しないチェック
            if (isDuplicateAllow)
            {
                // 移動先フォルダのＩＤを求める。
                var folderDb = new SqlServerFolder(_accessor);
                // The destination folder ID is looked up by path and inserted as a quoted literal
                // in the ParentID condition.
                string destinationFolderId = folderDb.FindFolderId(destinationPath);
                string selFolderNameStr = @" AND
    ParentID = '{0}'";
                selFolderNameStr = string.Format(selFolderNameStr, destinationFolderId);
                sql += selFolderNameStr;
            }

            using (VSDDDataReader vsddReader = _accessor.Select(sql))
            {
                while (vsddReader.Read())
                {
                    {
                        string tmpName = vsddReader.GetString("Name");
                        if (!resultList.Contains(tmpName))
                        {
                            resultList.Add(tmpName);
                        }
                    }
                }
            }

            return resultList;
        }

        // Type毎の処理だが複数対応、内部的にはオーバーロード版に合流
        public List<string> SelectDataTitlesUseCopying(
            List<string> dataNames,
            string destinationPath,
            bool isDuplicateAllow,
            bool isOtherTypeAllow)
        {
            List<string> resultList = new List<string>();
            bool hasOneDataName = true;

            List<string> dataTypes = new List<string>();

            // A null or empty input returns an empty list without querying.
            if (dataNames == null || dataNames.Count == 0)
            {
                return new List<string>();
            }

            string oneElementName = vSDDPath.GetElementTitle(dataNames[0]);
            string firstElementType = vSDDPath.GetElementType(dataNames[0]);
            foreach (string extraName in dataNames)
            {
                string tmpName = vSDDPath.GetElementTitle(extraName);
                string extraType = vSDDPath.GetElementType(extraName);
                dataTypes.Add(extraType);

                // The loop stops at the first differing title, so dataTypes is complete only in
                // the single-title case, which is the only case that uses it.
                if (String.Compare(oneElementName, tmpName, true) != 0)
                {
                    hasOneDataName = false;
                    break;
                }
            }

            // 単一の名前の場合は種類が複数でも同一名前なので一行の処理が使える
            // 複数名前からのデータ移動の場合は一つにまとめるとややこしいので
            // 自力で各行を総当り風に見て回って回って名前の不安解消をするのが吉
            if (!hasOneDataName)
            {
                foreach (string tmpPath in dataNames)
                {
                    var sqlResList = 
                        SelectDataTitlesUseCopying(
                            tmpPath,
                            destinationPath,
                            isDuplicateAllow,
                            isOtherTypeAllow,
                            null
                        );
                    resultList.AddRange(sqlResList);
                }

                // 重複分を削って再作成する
                resultList = resultList
                    .Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
            }
            else
            {
                // Types are reduced case-insensitively before being passed as extra types.
                dataTypes = dataTypes
                    .Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
                
                resultList = 
                    SelectDataTitlesUseCopying(
                        dataNames[0],
                        destinationPath,
                        isDuplicateAllow,
                        isOtherTypeAllow,
                        dataTypes
                    );
            }

            return resultList;
        }

        /// <summary>
        /// Extracts the type part of a path element and expands it into the group of types to
        /// check.
        /// </summary>
        private List<string> GetCopyCheckTargetTypes(string dataName, bool duplicateDenyOtherTypes)
        {
            string type = vSDDPath.GetElementType(dataName);
            return GetCheckTargetTypes(type, duplicateDenyOtherTypes);
        }
        /// <summary>
        /// For an empty type returns null. With duplicateDenyOtherTypes true, a type in {ASSY, SEM,
        /// MOL, SM, NONSM} expands to that whole group; with false, only SEM and MOL expand to
        /// {SEM, MOL}. Any other type stays alone, so SM with false gives {SM}.
        /// </summary>
        private List<string> GetCheckTargetTypes(string type, bool duplicateDenyOtherTypes)
        {
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            List<string> types = null;
            if (duplicateDenyOtherTypes)
            {
                // ASSYチェック追加
                types = new List<string> { "ASSY", "SEM", "MOL", "SM", "NONSM" };
            }
            else
            {
                // ASSYチェック追加
                types = new List<string> { "SEM", "MOL" };
            }

            if (types.Contains(type))
            {
                return types;
            }
            else
            {
                return new List<string> { type };
            }
        }

        /// <summary>
        /// Decides the format version from the component's type and whether it has any child
        /// component. The left join yields either one row with a null child ID or one row per
        /// child, each with an ID, so reading only the first row is enough.
        /// </summary>
        public ComponentFormatVersion GetFormatVersion(string componentId)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT P.Type AS TYPE, C.ComponentID AS ID");
            sql.AppendLine("FROM Components AS P");
            sql.AppendLine("LEFT JOIN Components AS C ON P.ComponentID = C.ParentID");
            sql.AppendLine("WHERE P.ComponentID = @ComponentID");

            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentID", componentId);

            bool withPart = false;
            string type = null;
            using (VSDDDataReader vsddReader = _accessor.Select(sql.ToString(), selectKeys))
            {
                // ****** RowSetを移動
                while (vsddReader.Read())
                {
                    if (!string.IsNullOrEmpty(vsddReader.GetString("ID")))
                    {
                        withPart = true;
                    }
                    type = vsddReader.GetString("TYPE");
                    break;
                }
            }

            // A referable type with no child components gets None; everything else, including an
            // ID that is not found, gets Version_0.
            if (vSDDPath.CanReferType(type) && !withPart)
            {
                // 参照可能なタイプかつ、部品情報を持っていない時はバージョン情報無し
                return ComponentFormatVersion.None;
            }
            else
            {
                return ComponentFormatVersion.Version_0;
            }
        }

        /// <summary>
        /// Finds non-recycled components with the given name and type written more than `second`
        /// seconds after the base component's LastWriteTime, newest first. MOL always qualifies;
        /// other types need a ProcessInstance row named DEFAULT with MergedUnfold '1'.
        /// </summary>
        public VSDDDataReader SelectIntegratedDataByNameAndType(string name, string type, string baseComponentId, string second)
        {
            Hashtable selectKeys = new Hashtable()
            {
                {"@Name", name}
               ,{"@Type", type}
               ,{"@ComponentId", baseComponentId}
               ,{"@Second", second}
            };

            // @Second is substituted unquoted into DATEADD, so it must be numeric text; the other
            // values are substituted inside quotes.
            string sql = @"
SELECT C2.ComponentID AS ComponentID 
FROM COMPONENTS C2 LEFT JOIN PROCESSINSTANCE AS PI ON C2.ComponentID = PI.ComponentID
WHERE
	C2.NAME='@Name'
	AND C2.Type='@Type'
	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)
AND 
	C2.LastWriteTime > (
	SELECT
		DATEADD(SECOND, @Second, C1.LastWriteTime)
	From Components C1
	WHERE C1.ComponentID='@ComponentId'
	)
	AND ((C2.Type = 'MOL') OR  (C2.Type <> 'MOL'
					AND PI.InstanceName = 'DEFAULT'
					AND PI.MergedUnfold = '1'))
ORDER BY C2.LastWriteTime DESC
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        //-----------------------------------------------------------------------
        // 親ID情報更新処理。
        //-----------------------------------------------------------------------

        public int UpdateParentID(string componentID, string parentID)
        {
            string sql = @"UPDATE Components SET ParentID = @ParentID WHERE ComponentID = @ComponentID";
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("@ParentID", parentID);
            dic.Add("@ComponentID", componentID);
            return _accessor.Update(sql, dic);
        }

        public int UpdateProductAssyInfo(string componentId, string custName)
        {
            string assySizeX = null;
            string assySizeY = null;
            string assySizeZ = null;

            // Passes null for all three sizes, so only the customer name can change.
            return UpdateProductAssyInfo(componentId, custName, assySizeX, assySizeY, assySizeZ);
        }

        public int UpdateProductAssyInfo(string componentId, string custName,
            string assySizeX, string assySizeY, string assySizeZ)
        {
            // With nothing to set, no statement is run and 0 is returned.
            if (custName == null && assySizeX == null && assySizeY == null && assySizeZ == null)
            {
                return 0;
            }

            Dictionary<string, object> dic = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE Components ");
            // The assignment of ComponentID to itself changes nothing; it lets every optional
            // column start with ", ". With a customer name and X size the SET reads "ComponentID =
            // ComponentID , CustomerName = @CustName , AssySizeX = @AssySizeX". A null argument
            // means leave that column as it is.
            sql.AppendLine("SET ComponentID = ComponentID ");
            if (custName != null)
            {
                sql.AppendLine(", CustomerName = @CustName ");
                dic.Add("@CustName", custName);
            }
            if (assySizeX != null)
            {
                sql.AppendLine(", AssySizeX = @AssySizeX ");
                dic.Add("@AssySizeX", assySizeX);
            }
            if (assySizeY != null)
            {
                sql.AppendLine(", AssySizeY = @AssySizeY ");
                dic.Add("@AssySizeY", assySizeY);
            }
            if (assySizeZ != null)
            {
                sql.AppendLine(", AssySizeZ = @AssySizeZ ");
                dic.Add("@AssySizeZ", assySizeZ);
            }
            sql.AppendLine("WHERE ComponentID = @ComponentID ");
            dic.Add("@ComponentID", componentId);

            return _accessor.Update(sql.ToString(), dic);
        }

        /// <summary>
        /// Returns only the direct children of the given parent; the caller disposes the reader.
        /// </summary>
        public VSDDDataReader SelectComponentsFromParentID(string parentId)
        {
            string sql = "SELECT ComponentID FROM Components WHERE ParentID = @ParentID";
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("@ParentID", parentId);

            return _accessor.Select(sql, dic);
        }

        /// <summary>
        /// Returns the component's name and type with its parent's; the parent columns are null
        /// when the parent is a folder rather than a component.
        /// </summary>
        public VSDDDataReader GetNameAndTypeWithParent(string componentId)
        {
            string sql = @"SELECT p.Name AS ParentName, p.Type AS ParentType, c.Name AS Name, c.Type AS Type
            FROM Components AS c LEFT JOIN Components AS p ON c.ParentID = p.ComponentID 
            WHERE c.ComponentID = @ComponentID
            ";
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("@ComponentID", componentId);
            return _accessor.Select(sql, dic);

        }

        /// <summary>
        /// Finds names used by more than one non-recycled component whose type is type1 or type2,
        /// and returns every component with such a name and type, with its parent component. TypeID
        /// is always 1 inside the subquery because of its WHERE clause, so the grouping is
        /// effectively by name alone.
        /// </summary>
        public VSDDDataReader DuplicateCheck(string type1, string type2)
        {
            StringBuilder sql = new StringBuilder()
                .AppendLine("SELECT")
                .AppendLine("    CP.Name AS CaName")
                .AppendLine("    , CC.Name AS CbName")
                .AppendLine("    , CP.ComponentID AS CaComponentID")
                .AppendLine("    , CC.ComponentID AS CbComponentID")
                .AppendLine("    , CP.ParentID AS CaParentID")
                .AppendLine("    , CC.ParentID AS CbParentID")
                .AppendLine("    , CP.Type AS CaType")
                .AppendLine("    , CC.Type As CbType")
                .AppendLine("    , CP.LastWriteTime AS CaLastWriteTime")
                .AppendLine("    , CC.LastWriteTime AS CbLastWriteTime")
                .AppendLine("    , CASE WHEN CP.Name Is Null THEN CC.ParentID ELSE CP.ParentID END AS FolderID")
                .AppendLine("FROM")
                .AppendLine("    Components AS CC")
                .AppendLine("    LEFT JOIN Components AS CP ON CC.ParentID = CP.ComponentID")
                .AppendLine("    INNER JOIN ")
                .AppendLine("    (SELECT Name, CASE WHEN Type = @type1 OR Type = @type2 THEN 1 ELSE 0 END AS TypeID ")
                .AppendLine("    FROM Components ")
                .AppendLine("    WHERE ( Type = @type1 or Type = @type2 ) ")
                .AppendLine("    AND ( RecycleBinFlg IS NULL OR RecycleBinFlg = 0 ) ")
                .AppendLine("    GROUP BY Name, CASE WHEN Type = @type1 OR Type = @type2 THEN 1 ELSE 0 END ")
                .AppendLine("    HAVING COUNT(*) > 1")
                .AppendLine("    ) AS CG ON CC.Name = CG.Name AND CASE WHEN CC.Type = @type1 OR CC.Type = @type2 THEN 1 ELSE 0 END = CG.TypeID ")
                .AppendLine("WHERE")
                .AppendLine("    CC.RecycleBinFlg IS NULL OR CC.RecycleBinFlg = 0");

                Dictionary<string, object> dic = new Dictionary<string, object>();

                // ワイルドカードは置き換え
                if(type1.Contains("*"))
                {
                    // StringBuilder.Replace changes every occurrence, including the ones inside
                    // CASE and in "CC.Type = @type1", so all comparisons for that type switch to
                    // LIKE together.
                    sql.Replace("Type = @type1", "Type LIKE @type1");
                }
                if(type2.Contains("*"))
                {
                    sql.Replace("Type = @type2", "Type LIKE @type2");
                }

                // '*' in a type becomes the SQL '%' wildcard; a type without '*' keeps exact
                // comparison.
                dic.Add("@type1", type1.Replace("*", "%"));
                dic.Add("@type2", type2.Replace("*", "%"));

            return _accessor.Select(sql.ToString(), dic);
        }

        /// <summary>
        /// Single-type form: names shared by more than one non-recycled component of that type,
        /// with the same columns as the two-type form.
        /// </summary>
        public VSDDDataReader DuplicateCheck(string type)
        {
            StringBuilder sql = new StringBuilder()
                .AppendLine("SELECT")
                .AppendLine("    CP.Name AS CaName")
                .AppendLine("    , CC.Name AS CbName")
                .AppendLine("    , CP.ComponentID AS CaComponentID")
                .AppendLine("    , CC.ComponentID AS CbComponentID")
                .AppendLine("    , CP.ParentID AS CaParentID")
                .AppendLine("    , CC.ParentID AS CbParentID")
                .AppendLine("    , CP.Type AS CaType")
                .AppendLine("    , CC.Type As CbType")
                .AppendLine("    , CP.LastWriteTime AS CaLastWriteTime")
                .AppendLine("    , CC.LastWriteTime AS CbLastWriteTime")
                .AppendLine("    , CASE WHEN CP.Name Is Null THEN CC.ParentID ELSE CP.ParentID END AS FolderID")
                .AppendLine("FROM")
                .AppendLine("    Components AS CC")
                .AppendLine("    LEFT JOIN Components AS CP ON CC.ParentID = CP.ComponentID")
                .AppendLine("    INNER JOIN ")
                .AppendLine("    (SELECT Name, Type ")
                .AppendLine("    FROM Components ")
                .AppendLine("    WHERE Type = @type ")
                .AppendLine("    AND ( RecycleBinFlg IS NULL OR RecycleBinFlg = 0 ) ")
                .AppendLine("    GROUP BY Name, Type ")
                .AppendLine("    HAVING COUNT(*) > 1")
                .AppendLine("    ) AS CG ON CC.Name = CG.Name AND CC.Type = CG.Type ")
                .AppendLine("WHERE")
                .AppendLine("    CC.RecycleBinFlg IS NULL OR CC.RecycleBinFlg = 0");

                Dictionary<string, object> dic = new Dictionary<string, object>();

                // ワイルドカードは置き換え
                if(type.Contains("*"))
                {
                    // Only the subquery's "Type = @type" matches; the join condition compares
                    // CC.Type with CG.Type and is unaffected.
                    sql.Replace("Type = @type", "Type LIKE @type");
                }

                dic.Add("@type", type.Replace("*", "%"));


            return _accessor.Select(sql.ToString(), dic);
        }

        /// <summary>
        /// Resets Status to '0' and clears both schedule times in one statement.
        /// </summary>
        public int ClearBlankScheduleResult(string componentId)
        {
            string sql = @"
UPDATE Components
SET
    Status='0',
	StartTime=NULL,
	EndTime=NULL 
WHERE ComponentID=@ComponentId
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentId", componentId);

            return _accessor.Update(sql, selectKeys);
        }

        public int ClearBlankScheduleStartTime(string componentId)
        {
            string sql = @"
UPDATE Components
SET	StartTime=NULL
WHERE ComponentID=@ComponentId
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentId", componentId);

            return _accessor.Update(sql, selectKeys);
        }

        public int ClearBlankScheduleEndTime(string componentId)
        {
            string sql = @"
UPDATE Components
SET	EndTime=NULL 
WHERE ComponentID=@ComponentId
";
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            selectKeys.Add("@ComponentId", componentId);

            return _accessor.Update(sql, selectKeys);
        }

        /// <summary>
        /// Sets all three assembly sizes to NULL, which UpdateProductAssyInfo cannot do because it
        /// treats null as leave unchanged; the row count is discarded.
        /// </summary>
        public void ClearAssemblySize(string componentId)
        {
            string sql = @"
                           UPDATE Components
                           SET
                              AssySizeX = NULL,
                              AssySizeY = NULL,
                              AssySizeZ = NULL
                           WHERE
                              ComponentID = @ComponentID
                          ";
            Dictionary<string, object> updateKeys = new Dictionary<string, object>();
            updateKeys.Add("@ComponentID", componentId);
            _accessor.Update(sql, updateKeys);
        }

        // "指定の構成情報IDから-SEM/-SM/-SDD/-SDD-B/-BEND"を単品の一列だけ取得する
        public List<string> SelectComponentIdsInSingleLine(string componentId)
        {
            List<string> set = new List<string>();

            string sql = @"
SELECT
    C1.ComponentID,
    CASE WHEN C1.Type = 'SEM' THEN 1 
         WHEN C1.Type = 'SM' THEN 2 
         WHEN C1.Type = 'SDD' THEN 3 
         WHEN C1.Type = 'SDD-B' THEN 4 
         WHEN C1.Type = 'BEND' THEN 5 
         WHEN C1.Type like 'BEND$%' THEN 5 
         WHEN C1.Type = 'SDDBEND' THEN 6 
         WHEN C1.Type like 'SDDBEND$%' THEN 6 
         ELSE 99 END AS TypePriority,
    C1.LastWriteTime
FROM
    Components AS C1 INNER JOIN Components AS C2 ON C1.ParentID = C2.ParentID AND C1.Name = C2.Name
WHERE
    C2.ComponentID = @ComponentId AND
    ((C2.Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'BEND', 'SDDBEND')) OR 
     (C2.Type like 'BEND$%') OR (C2.Type like 'SDDBEND$%')) AND 
    ((C1.Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'BEND', 'SDDBEND')) OR 
     (C1.Type like 'BEND$%') OR (C1.Type like 'SDDBEND$%')) AND  
    (C1.ParentID NOT LIKE '%C')
UNION
SELECT 
    ComponentID,
    CASE WHEN Type = 'SEM' THEN 1 
         WHEN Type = 'SM' THEN 2 
         WHEN Type = 'SDD' THEN 3 
         WHEN Type = 'SDD-B' THEN 4 
         WHEN Type = 'BEND' THEN 5 
         WHEN Type like 'BEND$%' THEN 5 
         WHEN Type = 'SDDBEND' THEN 6 
         WHEN Type like 'SDDBEND$%' THEN 6 
         ELSE 99 END AS TypePriority,
    LastWriteTime
FROM
    Components
WHERE
	ComponentID = @ComponentId AND
	Not
	((Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'BEND', 'SDDBEND')) OR 
     (Type like 'BEND$%') OR (Type like 'SDDBEND$%'))
ORDER BY
    TypePriority, LastWriteTime DESC";


            Dictionary<string, object> selKeys = new Dictionary<string, object>();
            selKeys.Add("@ComponentId", componentId);

            using (VSDDDataReader reader = _accessor.Select(sql, selKeys))
            {
                // UNION already merges identical rows; the Contains check also keeps the first,
                // highest-priority position of each ID. Siblings SEM, older SM and BEND$A come
                // back in that order.
                while (reader.Read())
                {
                    string tmpComponentId = reader.GetString("ComponentID");
                    if (!set.Contains(tmpComponentId))
                    {
                        set.Add(tmpComponentId);
                    }
                }
            }
            return set;
        }

        // "指定の親フォルダ、子部品名から-SEM/-SM/-SDD/-SDD-B/-BEND"を単品の一列だけ取得する
        public List<string> SelectComponentIdsInSingleLine(string folderName, string sddPartsName)
        {
            // 対象部品名を構成する親フォルダを特定するため、フォルダInstanceSetを作成する。
            Dictionary<string, object> selKeys = new Dictionary<string, object>();
            selKeys.Add("@partsName", sddPartsName);

            // Several folders may share a name, so all returned IDs are used.
            List<string> folderIDs = new SqlServerFolder(_accessor).SelectFolderID(folderName, true);
            if (folderIDs == null || folderIDs.Count == 0)
            {
                // 対象フォルダがない時は空のリストを返す。
                return new List<string>();
            }

            string sql = @"
SELECT
    C.ComponentID,
    CASE WHEN C.Type = 'SEM' THEN 1 
         WHEN C.Type = 'SM' THEN 2 
         WHEN C.Type = 'SDD' THEN 3 
         WHEN C.Type = 'SDD-B' THEN 4 
         WHEN C.Type = 'BEND' THEN 5 
         WHEN C.Type like 'BEND$%' THEN 5 
         WHEN C.Type = 'SDDBEND' THEN 6 
         WHEN C.Type like 'SDDBEND$%' THEN 6 
         ELSE 99 END AS TypePriority,
   C.LastWriteTime
FROM
    Components AS C
WHERE
    {0} AND
    C.Name = @partsName AND
    ((C.Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'BEND', 'SDDBEND')) OR 
     (C.Type like 'BEND$%') OR (C.Type like 'SDDBEND$%'))
ORDER BY
    TypePriority, LastWriteTime DESC";

            // 対象部品データが登録されている格納フォルダを取得する為のWHERE句を編集。
            // 同名のフォルダーが存在する事もあるので、該当フォルダ全体を対象とする
            StringBuilder folderList = new StringBuilder();
            int idIndex = 0;
            folderList.Append("C.ParentID IN (");
            foreach (string folderID in folderIDs)
            {
                if (idIndex != 0)
                {
                    folderList.Append(", ");
                }
                folderList.Append("@folerId");
                folderList.Append(idIndex);
                // Each folder ID gets its own numbered parameter, @folerId0, @folerId1, and so on,
                // matching the names written into the IN list.
                selKeys.Add(string.Format("@folerId{0}", idIndex), string.Format("{0}", folderID));
                idIndex++;
            }
            folderList.Append(")");

            // 置き換え
            sql = string.Format(sql, folderList.ToString());

            List<string> set = new List<string>();

            using (VSDDDataReader reader = _accessor.Select(sql, selKeys))
            {
                while (reader.Read())
                {
                    string tmpComponentId = reader.GetString("ComponentID");
                    if (!set.Contains(tmpComponentId))
                    {
                        set.Add(tmpComponentId);
                    }
                }
            }
            return set;
        }

        // 板データ一括移動ダイアログにてディスプレイ出力する異フォルダーにある同名の板データ情報
        public VSDDDataReader SelectBulkMovePart()
        {
            string sql = @"
SELECT
	DISTINCT C.Name AS PartName
FROM
	Components AS C
	INNER JOIN Folders AS F
	ON C.ParentID=F.FolderID
WHERE
	(C.RecycleBinFlg=0 OR C.RecycleBinFlg IS NULL)
	AND C.ComponentID NOT IN 
	(
		SELECT DISTINCT ComponentID FROM ScheduleData 
		WHERE ComponentID IS NOT  NULL AND ComponentID<>''
	)
	AND
	(
		C.Type IN 
		(
			'SEM','SM','SDD','SDD-B','BEND','SDDBEND'
		)
		OR C.Type LIKE ('BEND$%')
		OR C.Type LIKE ('SDDBEND$%')
	)
ORDER BY PartName
";
            return _accessor.Select(sql);
        }

        // 板データ一括移動ダイアログ：対象板データが格納されているフォルダー名情報取得
        public VSDDDataReader IsExistBulkMovePart(
            string partName, string folderNameIn)
        {
            Dictionary<string, object> selKeys = new Dictionary<string, object>
            {
                {"@PartName", partName},
            };
            string sql = string.Format(@"
SELECT 
    FC.FolderName
	,FC.ComponentID
FROM
(
	SELECT
		F.Name AS FolderName
		,C.ComponentID
	FROM
		Components AS C
		INNER JOIN Folders AS F
		ON C.ParentID=F.FolderID
	WHERE
		C.Name=@PartName
		AND
		(
		 C.Type IN 
			(
				'SEM','SM','SDD','SDD-B','BEND','SDDBEND'
			)
			OR C.Type LIKE ('BEND$%')
			OR C.Type LIKE ('SDDBEND$%')
		)
		AND (C.RecycleBinFlg=0 OR C.RecycleBinFlg IS NULL)
		AND C.ComponentID NOT IN 
		(
			SELECT DISTINCT ComponentID FROM ScheduleData 
			WHERE ComponentID IS NOT  NULL AND ComponentID<>''
		)
) AS FC
WHERE FC.FolderName NOT IN ({0})
", folderNameIn);

            return _accessor.Select(sql, selKeys);
        }

        // フォルダIDリストから格納部品名一覧取得処理
        public VSDDDataReader GetNamesInFolders(List<string> folderIdList)
        {
            Dictionary<string, object> selKeys = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT");
            sql.AppendLine("    CASE WHEN c.Name IS NULL THEN p.Name ELSE c.Name END AS Name");
            sql.AppendLine("FROM");
            sql.AppendLine("    Components AS p");
            sql.AppendLine("    LEFT JOIN Components AS c ");
            sql.AppendLine("    ON p.ComponentID = c.ComponentID ");
            sql.AppendLine("WHERE");
            sql.AppendLine("    p.ParentID IN (");
            for (int i = 0; i < folderIdList.Count; i++)
            {
                if (i > 0)
                {
                    sql.Append(", ");
                }
                sql.Append("@folderId" + i);
                selKeys.Add(string.Format("@folderId{0}", i), folderIdList[i]);
            }
            sql.AppendLine(")");

            return _accessor.Select(sql.ToString(), selKeys);
        }
    }
}
