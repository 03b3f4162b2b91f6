/*
 * Reads and writes the Components table and the tables linked to it (ComponentPaths, FolderPaths,
 * Folders, Schemas, Attributes, Documents, ToolSetup, ScheduleData, ProcessInstance) through one
 * MdbAccessor kept in _accessor, which every method uses and the Accessor property can replace.
 * SQL is built in three ways: placeholder text filled from a Hashtable by DBHandlingUtil.SqlMake,
 * named parameters handed to the accessor as a dictionary, or caller strings joined or formatted
 * straight into the text. Methods that return a VSDDDataReader leave it open for the caller to
 * dispose. The rest read it inside a using block. Folder lookups go through MdbFolder and
 * attribute names through MdbSchemas, both built on the same accessor, and the SQL uses the Access
 * dialect (Now, IIF, SWITCH, DATEADD, parenthesised join chains).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using System.Data.SqlClient;
using System.Text;
using System.Globalization;
using System.Data;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// コンポーネントテーブルに対するデータベース操作の振る舞いを定義します。
    /// </summary>
    public class MdbComponent : IDbComponent, IDbHandling
    {
        /// <summary>
        /// The one accessor every query in this class runs through. It is set by the constructor
        /// and can be replaced through Accessor, so a swap affects every later call on this
        /// instance.
        /// </summary>
        private MdbAccessor _accessor;
        /// <summary>
        /// Date format of the invariant culture (empty culture name). GetLastWriteTime formats with
        /// its UniversalSortableDateTimePattern, so the returned text does not follow the machine's
        /// regional settings.
        /// </summary>
        private DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

        /// <summary>
        /// MDBアクセスを引数に初期化します。
        /// </summary>
        /// <param name="acces"></param>
        public MdbComponent(MdbAccessor acces)
        {
            // No null check is made here, so a null accessor only fails when the first query is
            // run on it.
            _accessor = acces;
        }

        #region IDbComponent メンバ

        #region プロパティ

        /// <summary>
        /// オブジェクトの操作に利用するアクセサを取得・設定します。
        /// </summary>
        public IDbAccessor Accessor
        {
            get { return this._accessor; }
            // The setter casts, so an IDbAccessor that is not an MdbAccessor throws
            // InvalidCastException at assignment rather than at query time. A null value passes
            // the cast.
            set { this._accessor = (MdbAccessor)value; }
        }

        #endregion

        #region IsExistComponent

        /// <summary>
        /// 指定したコンポーネントIDのコンポーネントが登録されていれば
        /// <c>true</c>、そうでなければ<c>false</c>です。
        /// </summary>
        /// <param name="componentId">調べるコンポーネントのコンポーネントID</param>
        /// <returns>存在する：
        /// <c>true</c>、存在しない：<c>false</c></returns>
        public bool IsExistComponent(string componentId)
        {
            bool retValue = false;
            string sql = @"
SELECT
    Components.ComponentID
FROM
    Components 
WHERE
    Components.ComponentID = @ComponentID
";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);
            // The ID is bound as the named parameter @ComponentID rather than written into the
            // text. The reader is disposed when the using block ends, including after the early
            // break.
            using (VSDDDataReader reader = _accessor.Select(sql, parameters))
            {
                while (reader.Read())
                {
                    // A row counts only if its ComponentID text is non-empty, and the first such
                    // row ends the loop. No rows, or only empty IDs, leave the result false.
                    if (!string.IsNullOrEmpty(reader.GetString("ComponentID")))
                    {
                        retValue = true;
                        break;
                    }
                }
            }
            return retValue;
        }

        #endregion

        #region FindComponentPath

        /// <summary>
        /// 指定したコンポーネントIDのコンポーネントパスを返します。
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public string FindComponentPath(string componentId)
        {
            // Two row sets are merged by UNION. Folder rows (layer 0) carry the names of the
            // folders above each ancestor component whose parent is a folder, with the FolderPaths
            // hop. Component rows (layer 1) carry each node of the component's ComponentPaths
            // chain, with name and type. Ordering by layer and then hop descending puts all
            // folders first, outermost first, and then the components from the top down.
            string sql = @"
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

            // The three keys match the placeholders in the text. The component ID sits inside
            // quotes in the SQL, while the two layer markers are unquoted and are read back
            // through GetString and compared with "1" below.
            Hashtable selectKeys = new Hashtable(){
                {"@typeFolder", "0"},
                {"@componentId", componentId},
                {"@typeComponent", "1"}
            };

            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            StringBuilder sbResult = new StringBuilder();
            using (VSDDDataReader result = _accessor.Select(sql))
            {
                // bFirst suppresses the separator before the first row, so the path has no leading
                // separator. A component with no rows yields an empty string.
                bool bFirst = true;
                while (result.Read())
                {
                    if (bFirst)
                    {
                        bFirst = false;
                    }
                    else
                    {
                        sbResult.Append(vSDDPath.PathSeparatorChar);
                    }

                    // フォルダは名前のみ
                    string nodeName = result.GetString("nodeName");
                    sbResult.Append(nodeName);

                    string leyerType = result.GetString("leyerType");
                    // Only component rows get the type suffix. Example: rows for folder A, folder
                    // B, component X of type ASSY and component Y of type SEM give A, B, X and Y
                    // joined by PathSeparatorChar, with X and Y each followed by TypeSeparatorChar
                    // and its type.
                    if ("1".Equals(leyerType))
                    {
                        // コンポーネントは、名前＋タイプ
                        sbResult.Append(vSDDPath.TypeSeparatorChar);
                        string nodeType = result.GetString("nodeType");
                        sbResult.Append(nodeType);
                    }
                }
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// 指定したコンポーネントID群のコンポーネントパス一覧を返します。
        /// </summary>
        /// <param name="componentIDList"></param>
        /// <returns></returns>
        public Dictionary<string, string> FindComponentPathList(List<string> componentIDList)
        {
            // Builds the paths of many components with one query. Rows arrive grouped by component
            // ID, and each group is appended into one StringBuilder until that component's own row
            // (a component row with hop 0) closes it and stores the text under the ID.
            Dictionary<string, string> dicResult = new Dictionary<string, string>();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine();
            // maxlayerHop comes from the grouped subquery. It is the largest FolderPaths hop for
            // the ancestor component on the row, so it marks the outermost folder row, which the
            // assembly loop uses to start a path.
            sql.AppendLine("SELECT CP1.LeafID As componentID, 0 As layerType, FP3.Hop As layerHop, maxlayerHop, F4.Name As nodeName, null As nodeType");
            // The four opening parentheses are there because Access SQL requires each added INNER
            // JOIN in a chain to wrap the joins before it.
            sql.AppendLine("FROM ((((ComponentPaths AS CP1");
            sql.AppendLine("INNER JOIN Components As C2");
            sql.AppendLine("ON CP1.NodeID = C2.ComponentID)");
            sql.AppendLine("INNER JOIN FolderPaths As FP3");
            sql.AppendLine("ON C2.ParentID = FP3.LeafID)");
            sql.AppendLine("INNER JOIN Folders As F4");
            sql.AppendLine("ON FP3.NodeID = F4.FolderID)");
            sql.AppendLine("INNER JOIN");
            sql.AppendLine("(SELECT C2.ComponentID AS componentID, MAX(FP3.Hop) AS maxlayerHop FROM Components As C2 INNER JOIN FolderPaths As FP3 ON C2.ParentID = FP3.LeafID GROUP BY C2.ComponentID) AS SubQuery");
            sql.AppendLine("ON CP1.NodeID = SubQuery.componentID)");
            sql.Append("WHERE CP1.LeafID IN (");

            // i numbers the parameters across both IN lists, and n records where the second list
            // starts.
            int i = 0;
            int n = 0;
            foreach (var componentID in componentIDList)
            {
                // The first ID gets no leading comma. Each ID is bound as @componentID0,
                // @componentID1 and so on, with the value passed through string.Format as text.
                if (i != 0)
                {
                    sql.Append(", ");
                }
                sql.Append("@componentID");
                sql.Append(i);
                parameters.Add(string.Format("@componentID{0}", i), string.Format("{0}", componentID));
                i++;
            }
            n = i;
            sql.Append(")");
            sql.AppendLine("UNION");
            sql.AppendLine("SELECT CP1.LeafID As componentID, 1 As layerType, CP1.Hop As layerHop, null AS maxlayerHop, C2.Name As nodeName, C2.Type As nodeType");
            sql.AppendLine("FROM ComponentPaths As CP1");
            sql.AppendLine("INNER JOIN Components As C2");
            sql.AppendLine("ON CP1.NodeID = C2.ComponentID");
            sql.Append("WHERE CP1.LeafID IN (");

            // The same IDs are bound a second time for the component half of the UNION. Numbering
            // continues from n so every name stays unique: three IDs give @componentID0 to
            // @componentID2 in the first list and @componentID3 to @componentID5 here. The comma
            // test compares with n because i no longer starts at zero.
            foreach (var componentID in componentIDList)
            {
                if (i != n)
                {
                    sql.Append(", ");
                }
                sql.Append("@componentID");
                sql.Append(i);
                parameters.Add(string.Format("@componentID{0}", i), string.Format("{0}", componentID));
                i++;
            }

            sql.Append(")");
            // This ordering keeps each component's rows together, folders before components, and
            // within each from the highest hop down. The assembly loop below depends on that
            // order.
            sql.AppendLine("ORDER BY componentID, layerType, layerHop DESC");

            using (var result = _accessor.Select(sql.ToString(), parameters))
            {
                // sb carries one component's path across several rows and is replaced only when
                // that component's own row is reached.
                StringBuilder sb = new StringBuilder();
                while (result.Read())
                {
                    // layerType：0=フォルダ　1=コンポーネント
                    var layerType = result.GetString("layerType");
                    // Hops are read as text, so the comparisons below are string comparisons of
                    // the values as the reader returns them.
                    var layerHop = result.GetString("layerHop");
                    var maxlayerHop = result.GetString("maxlayerHop");

                    // 最下層は含めないため、単に"\"を付加して良い
                    if (!layerHop.Equals(maxlayerHop))
                    {
                        sb.Append(vSDDPath.PathSeparatorChar);
                    }

                    string nodeName = result.GetString("nodeName");
                    sb.Append(nodeName);
                    // コンポーネントの場合のみ、type情報が存在する
                    if ("1".Equals(layerType))
                    {
                        sb.Append(vSDDPath.TypeSeparatorChar);
                        string nodeType = result.GetString("nodeType");
                        sb.Append(nodeType);

                        // コンポーネントの場合であり、尚且つ、hopがゼロの場合は、コンポーネントID→パスのデータを１件作成、格納する。
                        if (layerType.Equals("1") && layerHop.Equals("0"))
                        {
                            string componentID = result.GetString("componentID");
                            dicResult.Add(componentID, sb.ToString());
                            sb = new StringBuilder();
                        }
                    }
                }
            }

            // IDs that produced no rows are absent from the dictionary, so callers get no entry
            // rather than an empty path.
            return dicResult;
        }

        #endregion

        #region FindComponentId

        /// <summary>
        /// 指定したコンポーネントパスのコンポーネントIDを返します。
        /// </summary>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public string FindComponentId(string targetPath)
        {
            // Delegates with EntityKey.Empty as the folder key, and recycler paths included.
            return FindComponentId(EntityKey.Empty, targetPath);
        }

        /// <summary>
        /// 指定したコンポーネントパスのコンポーネントIDを返します。
        /// </summary>
        /// <param name="folderKey"></param>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public string FindComponentId(IEntityKey folderKey, string targetPath)
        {   
           // Recycler paths are included by default.
           return FindComponentId(folderKey, targetPath, true);
        }

        /// <summary>
        /// 指定したコンポーネントパスのコンポーネントIDを返します。
        /// </summary>
        /// <param name="folderKey"></param>
        /// <param name="targetPath"></param>
        /// <param name="includeRecycler"></param>
        /// <returns></returns>
        public string FindComponentId(IEntityKey folderKey, string targetPath, bool includeRecycler)
        {
            // A null or empty path, or a null key, gives null instead of an exception.
            if (string.IsNullOrEmpty(targetPath) || folderKey == null)
            {
                return null;
            }

            // With includeRecycler false, a path starting with the literal text RECYCLER is not
            // looked up at all. StartsWith(string) compares case-sensitively under the current
            // culture.
            if (!includeRecycler && targetPath.StartsWith("RECYCLER"))
            {
                return null;
            }

            // Folder IDs are looked up by path through MdbFolder on the same accessor.
            MdbFolder dbFolder = new MdbFolder(_accessor);

            string parentPath = null;
            string elementPath;
            // With no handle on the key, the folder is found by climbing the path. Each step
            // replaces folderKey.Path with its parent and asks for that folder's ID, stopping at
            // the first path that resolves or at an empty path, which means the root. The caller's
            // key is changed: its Path and Handle end up describing the folder found.
            if (string.IsNullOrEmpty(folderKey.Handle))
            {
                // 指定されたフォルダパスからフォルダIDを求める

                folderKey.Path = targetPath;
                string parentId;
                do
                {
                    // The first pass already takes the parent of the target, so the target itself
                    // is never looked up as a folder.
                    folderKey.Path = vSDDPath.GetParentPath(folderKey.Path);
                    if (string.IsNullOrEmpty(folderKey.Path)) // ルートフォルダの親は取得できないので、特別処理
                    {
                        folderKey.Handle = IdUtil.RootFolderId;
                        break;
                    }
                    else // 親フォルダの子要素が、指定された自分と一致するまで、遡る
                    {
                        // A path that is not a registered folder, such as a component in the
                        // middle of the path, returns null and the climb continues upward.
                        parentId = dbFolder.FindFolderId(folderKey.Path);
                        folderKey.Handle = parentId;
                    }
                }
                while (parentId == null);

                // 格納する
                parentPath = folderKey.Path;
            }

            // parentPath is still null when the key arrived with a handle, or when the climb above
            // ended on a null parent path. The target is then climbed again, only to learn the
            // path of the nearest ancestor that resolves as a folder. If none does, RootFolderId
            // itself is used as that path.
            if (parentPath == null)
            {
                // 対象パスから、親フォルダのパスを求める（コンポーネントは格納しているが、親フォルダのコンポーネントではない、対策）
                string path = targetPath;
                do
                {
                    path = vSDDPath.GetParentPath(path);
                    if (string.IsNullOrEmpty(path)) // ルートフォルダの親は取得できないので、特別処理
                    {
                        path = IdUtil.RootFolderId;
                        break;
                    }
                }
                while (dbFolder.FindFolderId(path) == null);

                // 格納する
                parentPath = path;
            }

            // A handle is looked up from parentPath only if still missing. If that also fails,
            // NotFoundIdFromPathException is raised with the parent path.
            if (folderKey.Handle == null)
            {
                folderKey.Handle = dbFolder.FindFolderId(parentPath);
            }
            if (folderKey.Handle == null)
            {
                throw new NotFoundIdFromPathException(parentPath, "folder is not found.");
            }

            // From here on, folderId is the folder directly under which the first element of the
            // remaining path must sit.
            string folderId = folderKey.Handle;

            // 直下がルートフォルダの場合、挙動が異なるので、特別処理
            if (targetPath.IndexOf(vSDDPath.PathSeparatorChar) < 0)
            {
                // A path with no separator is a single element under the folder.
                elementPath = targetPath;
            }
            else if (IdUtil.IsRootFolderId(folderId))
            {
                // Under the root folder the whole target path is kept as the element list.
                elementPath = targetPath;
            }
            else
            {
                // Otherwise the folder part and the separator after it are cut off. Example: a
                // parentPath of 2 characters, followed by a separator, then P, a separator and Q,
                // is cut from index 3 and leaves P, separator, Q.
                elementPath = targetPath.Substring(parentPath.Length + 1);
            }

            // Empty segments, for example from doubled separators, are dropped before the joins
            // are built.
            string[] elemList = elementPath.Split(new char[] { vSDDPath.PathSeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            // 動的にSQLを組み立て

            StringBuilder sbTable = new StringBuilder();
            StringBuilder sbWhere = new StringBuilder();
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // One Components alias is made per element, numbered from the end. C0 is the last
            // element (the component sought), C1 its parent and so on, so the highest alias is the
            // element directly under the folder.
            sbTable.Append("Components AS C0 ");
            for (int i = 0; i < elemList.Length; i++)
            {
                // From the third element on, the joins built so far are wrapped in parentheses as
                // Access requires. With three elements the table text becomes ( Components AS C0
                // INNER JOIN Components AS C1 ON C0.ParentId = C1.ComponentId ) INNER JOIN
                // Components AS C2 ON C1.ParentId = C2.ComponentId.
                if (i > 1)
                {
                    sbTable.Insert(0, " ( ");
                    sbTable.Append(" ) ");
                }

                if (i > 0)
                {
                    sbTable.AppendFormat("INNER JOIN Components AS C{0} ", i);
                    sbTable.AppendFormat("ON C{0}.ParentId = C{1}.ComponentId ", i - 1, i);
                    sbWhere.Append("AND ");
                }

                sbWhere.AppendFormat("C{0}.Name = @Name{0} ", i);
                sbWhere.Append("AND ");
                sbWhere.AppendFormat("C{0}.Type = @Type{0} ", i);

                // Alias i is matched on the title and type of element Length-1-i, as split by
                // vSDDPath.GetElementTitle and GetElementType. With elements P and Q, C0 gets Q's
                // title and type and C1 gets P's.
                parameters.Add(string.Format("@Name{0}", i),
                               vSDDPath.GetElementTitle(elemList[elemList.Length - 1 - i]));
                parameters.Add(string.Format("@Type{0}", i),
                               vSDDPath.GetElementType(elemList[elemList.Length - 1 - i]));
            }

            // Only the outermost alias is tied to the folder. The joins tie every other alias to
            // its parent, so a match must follow the whole chain from the folder down.
            sbWhere.AppendFormat("AND C{0}.ParentId = @ParentId{0} ", elemList.Length - 1);
            parameters.Add(string.Format("@ParentId{0}", elemList.Length - 1), folderId);

            string sql = string.Format("SELECT C0.ComponentId FROM {0} WHERE {1}",
                sbTable.ToString(),
                sbWhere.ToString());

            string retValue = null;
            using (var result = _accessor.Select(sql, parameters))
            {
                // Only the first matching row is read. With no match the result is null.
                if (result.Read())
                {
                    retValue = result.GetString("ComponentID");
                }
            }

            return retValue;
        }

        #endregion

        #region SelectComponentTree

        /// <summary>
        /// 指定したコンポーネントの子孫コンポーネント一覧を返します。
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns></returns>
        public VSDDDataReader SelectComponentTree(Hashtable selKey)
        {
            // C2 selects every node above the given component in ComponentPaths. CP then takes
            // every leaf listed under any of those nodes, so the rows cover the whole tree below
            // the component's ancestors, the component included. Grouping by the component columns
            // folds each component's many path rows into one and keeps the largest hop.
            string sql = @"
SELECT C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, MAX(CP.Hop) As Hop 
FROM Components As C, ComponentPaths As CP, ComponentPaths As C2 
WHERE 
C.ComponentID = CP.LeafID 
AND CP.NodeID = C2.NodeID 
AND C2.LeafID = '@ComponentID'
GROUP BY C.ComponentID, C.ParentID, C.Name, C.Type, C.Uses, C.Comment, C.CreationTime, C.LastWriteTime
";

            // selKey must supply @ComponentID. The returned reader is left open for the caller.
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        #endregion

        #region DeleteComponentInternal

        /// <summary>
        /// 指定したコンポーネントパス一覧に一致するコンポーネントを削除します。
        /// 中間テーブルのデータはカスケード削除されます。
        /// </summary>
        /// <param name="keys">キー情報。<code>@compIdQuueryIn</code>で指定する。</param>
        /// <returns>削除した行数</returns>
        public int DeleteComponentInternal(Hashtable keys)
        {
            // The bracketed placeholder is filled from keys by SqlMake, and its value must form a
            // valid list for the IN clause. The method returns what the accessor's Delete reports.
            string sql = @"
delete from Components where
ComponentID in ([@compIdQuueryIn])";
            sql = DBHandlingUtil.SqlMake(sql, keys);

            return _accessor.Delete(sql);
        }

        #endregion

        #region selectComponentIdsByTopId

        /// <summary>
        /// 指定したトップコンポーネントの子孫のコンポーネントIDを取得します。
        /// </summary>
        /// <param name="selKey">キー情報。<code>@componentId</code>に、
        /// 指定したフォルダノードに属するリーフ要素に該当するコンポーネントが取得される。</param>
        /// <returns>
        /// カラム名は"componentID|relatedID"　の順番で格納されている。
        /// </returns>
        public VSDDDataReader selectComponentIdsByTopId(Hashtable selKey)
        {
            // Returns the ID and RelatedID of each component recorded in ComponentPaths as a leaf
            // under the given node.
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

        #endregion

        #region UpdateComponentLastWriteTime

        /// <summary>
        /// 指定したコンポーネントに対して、最終書き込み日付が現在の日付になるよう更新します。
        /// </summary>
        /// <param name="updateKey">キー情報。<code>@componentId</code>に、
        /// 指定したフォルダノードに属するリーフ要素に該当するコンポーネントが取得される。</param>
        /// <returns>影響を受けたコンポーネントの数</returns>
        public int UpdateComponentLastWriteTime(Hashtable updateKey)
        {
            // Now() is evaluated by the database engine, so the stored time comes from that
            // engine's clock rather than from a value in this process.
            String sql = @"
update Components set LastWriteTime = Now() where ComponentID = '@componentId'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            return _accessor.Update(sql);
        }

        #endregion

        #region UpdateParentComponentLastWriteTime

        /// <summary>
        /// 指定したサブコンポーネントの親コンポーネントを最終更新します。
        /// </summary>
        /// <param name="updateKey">キー情報。<code>@ProgramID</code>に、
        /// 指定したコンポーネントIDの親コンポーネントに該当するコンポーネントが取得される。</param>
        /// <returns>影響を受けたコンポーネントの数</returns>
        public int UpdateParentComponentLastWriteTime(Hashtable updateKey)
        {
            // The target is found through ToolSetup: the component whose ToolSetup row has the
            // given ProgramID is stamped. The = comparison needs the subquery to yield at most one
            // ComponentID.
            String sql = @"
update Components set LastWriteTime = Now() where ComponentID = 
(SELECT ComponentID FROM ToolSetup WHERE ProgramID='@ProgramID')";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            return _accessor.Update(sql);
        }

        #endregion

        #region Insert

        /// <summary>
        /// コンポーネントテーブルへ挿入を行います。
        /// </summary>
        /// <param name="insertKey">コンポーネント情報</param>
        /// <returns>影響を受けた行数</returns>
        public int Insert(Hashtable insertKey)
        {
            // Every value except @disableProcessing is placed inside quotes, so that one must
            // arrive as literal SQL text such as a number. Both time columns take whatever text
            // insertKey supplies.
            String sql = @"
insert into Components
(ComponentID, ParentID, Name, Type, Uses, Comment, CreationTime, LastWriteTime, DisableProcessing, ApplicationVersion)
values
('@componentId', '@parentId', '@componentName', '@type', '@uses', '@comment', '@creationTime', '@lastWriteTime', @disableProcessing, '@applicationVersion')";

            sql = DBHandlingUtil.SqlMake(sql, insertKey);

            return _accessor.Insert(sql);
        }

        #endregion

        #region UpdateParentDocumenttLastWriteTime

        /// <summary>
        /// コンポーネントの最終更新日時を現在日時に変更します。
        /// </summary>
        /// <param name="updateKey">キー情報。<code>@componentId</code></param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateParentDocumenttLastWriteTime(Hashtable updateKey)
        {
            // Same statement as UpdateComponentLastWriteTime, filled from the same @componentId
            // key.
            String sql = @"
update Components set LastWriteTime = Now() where ComponentID = '@componentId'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            return _accessor.Update(sql);
        }

        #endregion

        #region UpdateDocIconFlg

        /// <summary>
        /// Componentテーブルのアイコンフラグを更新します。
        /// </summary>
        /// <param name="columnName">カラム名</param>
        /// <param name="updateKey">コンポーネント情報</param>
        public int UpdateDocIconFlg(string columnName, Hashtable updateKey)
        {
            // The column name is joined into the text as given, so it must name an existing
            // Components column. Only @val and @ComponentID are filled from updateKey.
            String sql = "UPDATE Components SET " + columnName + "='@val' WHERE ComponentID='@ComponentID'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            return _accessor.Update(sql);
        }

        #endregion

        #region SelectComponentIDList

        /// <summary>
        /// コンポーネントIDリストを取得します。
        /// </summary>
        /// <param name="selKey">検索キー</param>
        /// <returns>コンポーネントIDリスト</returns>
        public VSDDDataReader SelectComponentIDList(Hashtable selKey)
        {
            // For every component whose ParentID is in the list, returns each leaf recorded below
            // it in ComponentPaths.
            String sql = "SELECT cp.LeafID FROM Components as C, ComponentPaths as cp WHERE C.ComponentID = cp.NodeID AND C.ParentID IN ( [@strIdList] )";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        #endregion

        #region DeleteForComponentsFolder

        /// <summary>
        /// Componentを削除します。
        /// </summary>
        /// <param name="dbKey">条件</param>
        /// <returns>影響を受けた行数</returns>
        public int DeleteForComponentsFolder(Hashtable dbKey)
        {
            // Deletes every component recorded in ComponentPaths under a top component, meaning
            // one whose parent is the folder or a folder below it. Hop 0 is skipped so the top
            // components themselves remain. The subquery reads ComponentPaths and those top
            // components, so it finds rows only while both are still present. Running
            // DeleteForComponentsFolderTop or DeleteForComponentPathsFolder first would leave
            // these rows behind.
            String sql = @"
delete from Components where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)";

            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Delete(sql);
        }

        #endregion DeleteForComponentsFolder

        #region DeleteForComponentsFolderTop

        /// <summary>
        /// Componentを削除します。
        /// </summary>
        /// <param name="dbKey">条件</param>
        /// <returns>影響を受けた行数</returns>
        public int DeleteForComponentsFolderTop(Hashtable dbKey)
        {
            // Deletes the components whose parent is the folder or any folder below it, which are
            // the top components that DeleteForComponentsFolder leaves in place.
            String sql = @"
delete from Components where
ParentID in (
  select FP.LeafID
  from FolderPaths as FP
  where FP.NodeID = '@folderId')";

            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Delete(sql);
        }

        #endregion

        #region DeleteForComponentPathsFolder

        /// <summary>
        /// Componentを削除します。
        /// </summary>
        /// <param name="dbKey">条件</param>
        /// <returns>影響を受けた行数</returns>
        public int DeleteForComponentPathsFolder(Hashtable dbKey)
        {
            // Removes every path row of each leaf under those top components, hop-0 rows included.
            // It reads the top components through the join, so it must run while they still exist.
            String sql = @"
delete from ComponentPaths where
LeafID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and CP.NodeID = C.ComponentID
    and C.ParentID = FP.LeafID)";

            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Delete(sql);
        }

        #endregion

        #region SelectComponentTitles

        /// <summary>
        /// 指定されたIDのコンポーネントを取得します。
        /// </summary>
        /// <param name="componentIds">コンポーネントIDリスト</param>
        /// <returns>指定されたIDのコンポーネント</returns>        
        public VSDDDataReader GetComponentTitles(string componentIds)
        {
            // componentIds is placed as-is inside IN (...), so it must already be a quoted,
            // comma-separated list. The LEFT JOIN leaves FolderID and ParentID null when the
            // component's parent is not a folder, as for a subcomponent.
            String sql = @"
select C1.ComponentID as ComponentID, C1.Name as Name, F.FolderID as FolderID, F.ParentID as ParentID
from (
select
 C.ComponentID as ComponentID, C.Name as Name, C.ParentID as ParentID
from Components as C 
where C.ComponentID in (" + componentIds + @")
) as C1
left join Folders as F
on C1.ParentID = F.FolderID";

            return this._accessor.Select(sql);
        }

        #endregion SelectComponentTitles

        #region LoadComponent

        /// <summary>
        /// コンポーネントの情報を取得します。
        /// </summary>
        /// <param name="selKey">検索キー</param>
        /// <returns>コンポーネント情報</returns>
        public VSDDDataReader LoadComponent(Hashtable selKey)
        {
            // Reads a single component by ID, including the three assembly sizes and
            // ApplicationVersion.
            string sql = @"
select
ComponentID, ParentID, Name, Type, Uses, Comment, CreationTime, LastWriteTime, AssySizeX, AssySizeY, AssySizeZ, ApplicationVersion
from Components
where ComponentID = '@componentId'";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        #endregion LoadComponent

        #region LoadComponentsPlain

        /// <summary>
        /// 単純なコンポーネント情報を全て取得します。
        /// </summary>
        /// <param name="componentIds">コンポーネントID</param>
        /// <returns>単純なコンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain(string componentIds)
        {
            // Produces one row per component and attribute. The left join gives a component with
            // no attributes one row with null attribute columns. Ordering by ComponentID keeps
            // each component's rows together for the caller to fold.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime, C.ApplicationVersion as ApplicationVersion,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + componentIds + @")
order by C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain

        #region LoadComponentsPlain_Sort_1

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#1]）
        /// </summary>
        /// <param name="sortKeyAttributeName">属性名</param>
        /// <param name="strIdList">コンポーネントパス</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_1(
                                                        string sortKeyAttributeName
                                                        , string strIdList
                                                        , string sortOrderDesc
                                                        , string sortKeyColumnName)
        {
            // Only the sort attribute is joined, so components without it keep null attribute
            // columns. sortOrderDesc is raw text placed after each sort key, such as DESC or
            // nothing. sortKeyColumnName names a column of the joined Schemas/Attributes rows, and
            // ComponentID breaks ties.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and S.AttributeName = '" + sortKeyAttributeName + @"' 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by Z.AttributeName " + sortOrderDesc + @", Z." + sortKeyColumnName + " " + sortOrderDesc + @", C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_1

        #region LoadComponentsPlain_Sort_2_1

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#2-1]）
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyAttributeName">属性名</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_2_1(string strIdList, string sortKeyAttributeName)
        {
            // The complement of Sort_1: every attribute except the sort key, in ComponentID order,
            // so the two results together cover all attributes.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and not(S.AttributeName = '" + sortKeyAttributeName + @"') 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_1

        #region LoadComponentsPlain_Sort_2_2

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#2-2]）
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_2_2(string strIdList)
        {
            // Same rows as LoadComponentsPlain without the ApplicationVersion column.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_2_1

        #region LoadComponentsPlain_Sort_2_3

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#2-3]）
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_2_3(string strIdList, string sortKeyColumnName, string sortOrderDesc)
        {
            // Sorts on the Components column named by sortKeyColumnName, then by ComponentID. The
            // name is joined into the text, so it must be an existing column.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C." + sortKeyColumnName + " " + sortOrderDesc + @", C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_2_1

        #region LoadComponentsPlain_Sort_3

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#3]）
        /// </summary>
        /// <param name="strIdList">コンポーネントパス</param>
        /// <param name="sortKeyFileType">ファイルタイプ</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_3(
            string strIdList, 
            string sortKeyFileType,
            string sortKeyColumnName,
            string sortOrderDesc)
        {
            // Returns only ComponentID and Name, ordered by the chosen column and then the name of
            // each component's document of type sortKeyFileType. X is left-joined, so components
            // without such a document get null sort keys. strIdList is used twice, and
            // sortOrderDesc applies to both document sort keys.
            String sql = @"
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
order by X." + sortKeyColumnName + " " + sortOrderDesc + @", X.Name " + sortOrderDesc + @",X.OwnerID, X.ObjectID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_3

        #region LoadComponentsPlain_Sort_4

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#4]）
        /// </summary>
        /// <param name="strIdList">コンポーネントパス</param>
        /// <param name="sortKeyFileType">ファイルタイプ</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_4(
            string strIdList,
            string sortKeyFileType,
            string sortKeyColumnName,
            string sortOrderDesc)
        {
            // Lists documents of the given type owned by the listed components, sorted on a
            // Documents column, then name, then owner and document ID as tie-breakers.
            String sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and D.Type = '" + sortKeyFileType + @"'
order by D." + sortKeyColumnName + " " + sortOrderDesc + @", D.Name " + sortOrderDesc + @",D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_4

        #region LoadComponentsPlain_Sort_5

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#5-1]）
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyFileType">ファイルタイプ</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_5_1(
            string strIdList,
            string sortKeyFileType)
        {
            // Lists all other documents of the listed owners in owner and document order, the
            // complement of Sort_4's rows.
            String sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and not(D.Type = '" + sortKeyFileType + @"')
order by D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_5_1

        #region LoadComponentsPlain_Sort_5_2

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#5-2]）
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlain_Sort_5_2(string strIdList)
        {
            // Lists every document of the listed owners, with no type filter.
            String sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlain_Sort_5_2

        #region LoadComponentsPlainById

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。 IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントパス</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById(string strIdList)
        {
            // The query text is the same as LoadComponentsPlain_Sort_2_2. The two are separate
            // strings, so a change to one is not carried to the other.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById

        #region LoadComponentsPlainById_Sort_1

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#1]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyAttributeName">属性名</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_1(
                                                        string strIdList
                                                        , string sortKeyAttributeName
                                                        , string sortOrderDesc
                                                        , string sortKeyColumnName)
        {
            // Same text as LoadComponentsPlain_Sort_1, but the parameters are in a different
            // order: strIdList comes first here.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and S.AttributeName = '" + sortKeyAttributeName + @"' 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by Z.AttributeName " + sortOrderDesc + @", Z." + sortKeyColumnName + " " + sortOrderDesc + @", C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_1

        #region LoadComponentsPlainById_Sort_2_1

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#2-1]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyAttributeName">カラム名</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_2_1(string strIdList, string sortKeyAttributeName)
        {
            // Same text as LoadComponentsPlain_Sort_2_1, with the same parameter order.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo
    and not(S.AttributeName = '" + sortKeyAttributeName + @"') 
) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_2_1

        #region LoadComponentsPlainById_Sort_2_2

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#2-2]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_2_2(string strIdList)
        {
            // Same text as LoadComponentsPlain_Sort_2_2.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_2_2

        #region LoadComponentsPlainById_Sort_2_3

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#2-3]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_2_3(string strIdList, string sortKeyColumnName, string sortOrderDesc)
        {
            // Same text as LoadComponentsPlain_Sort_2_3, including the raw column name and sort
            // order.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C." + sortKeyColumnName + " " + sortOrderDesc + @", C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_2_1

        #region LoadComponentsPlainById_Sort_3

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#3]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyFileType">ファイルタイプ</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_3(
            string strIdList,
            string sortKeyFileType,
            string sortKeyColumnName,
            string sortOrderDesc)
        {
            // Same text as LoadComponentsPlain_Sort_3, with the ID list used twice.
            String sql = @"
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
order by X." + sortKeyColumnName + " " + sortOrderDesc + @", X.Name " + sortOrderDesc + @",X.OwnerID, X.ObjectID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_3

        #region LoadComponentsPlainById_Sort_4

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#4]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyFileType">ファイルタイプ</param>
        /// <param name="sortKeyColumnName">カラム名</param>
        /// <param name="sortOrderDesc">ソート順</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_4(
            string strIdList,
            string sortKeyFileType,
            string sortKeyColumnName,
            string sortOrderDesc)
        {
            // Same text as LoadComponentsPlain_Sort_4.
            String sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and D.Type = '" + sortKeyFileType + @"'
order by D." + sortKeyColumnName + " " + sortOrderDesc + @", D.Name " + sortOrderDesc + @",D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_4

        #region LoadComponentsPlainById_Sort_5

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#5-1]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <param name="sortKeyFileType">ファイルタイプ</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_5_1(
            string strIdList,
            string sortKeyFileType)
        {
            // Same text as LoadComponentsPlain_Sort_5_1.
            String sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
  and not(D.Type = '" + sortKeyFileType + @"')
order by D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_5_1

        #region LoadComponentsPlainById_Sort_5_2

        /// <summary>
        /// ソートルールに従いコンポーネント情報を取得します。（[#5-2]）IDバージョン
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <returns>ソートルールに従い、コンポーネント情報</returns>
        public VSDDDataReader LoadComponentsPlainById_Sort_5_2(string strIdList)
        {
            // Same text as LoadComponentsPlain_Sort_5_2.
            String sql = @"
select
  D.OwnerID as OwnerID, D.DocumentID as ObjectID, D.Name as Name, D.Type as Type,
  D.Comment as Comment, D.CreationTime as CreationTime, D.LastWriteTime as LastWriteTime
from Documents as D
where 0=0
  and D.OwnerID in (" + strIdList + @")
order by D.OwnerID, D.DocumentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponentsPlainById_Sort_5_2

        #region LoadComponents

        /// <summary>
        /// 属性情報も含めてコンポーネント情報を全て取得します。
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <returns>属性情報も含めたコンポーネント情報</returns>
        public VSDDDataReader LoadComponents(string strIdList)
        {
            // Same query as LoadComponentsPlain, including ApplicationVersion.
            String sql = @"
select
  C.ComponentID as ObjectID, C.Name as Name, C.Type as Type, C.Uses as Uses,
  C.Comment as Comment, C.CreationTime as CreationTime, C.LastWriteTime as LastWriteTime, C.ApplicationVersion as ApplicationVersion,
  Z.AttributeName as AttributeName, Z.AttributeValue as AttributeValue
from Components as C
left outer join (
  select * from Schemas as S, Attributes as A
  where S.SchemaAttributeNo = A.SchemaAttributeNo) as Z
  on C.ComponentID = Z.OwnerID
where 0=0
  and C.ComponentID in (" + strIdList + @")
order by C.ComponentID";

            return this._accessor.Select(sql);
        }

        #endregion LoadComponents

        #region LoadComponentsById

        /// <summary>
        /// 属性情報も含めてコンポーネント情報を全て取得します。
        /// </summary>
        /// <param name="strIdList">コンポーネントID</param>
        /// <returns>属性情報も含めたコンポーネント情報</returns>
        public VSDDDataReader LoadComponentsById(string strIdList)
        {
            // Adds RelatedID to the LoadComponents rows. CR1 is a component that names this one in
            // its RelatedID, and CR2 is the component this one names. The IIF takes CR1's ID when
            // present, else CR2's. The nested parentheses are the Access form for chaining three
            // joins.
            string SQL = @"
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
    IIF(CR1.ComponentID IS NULL, CR2.ComponentID, CR1.ComponentID) AS RelatedID
FROM 
    (
        (
            Components AS C
            LEFT JOIN
            (
                SELECT
                    *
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

            return this._accessor.Select(SQL);
        }

        #endregion LoadComponentsById

        #region UpdateComponent

        /// <summary>
        /// コンポーネントの情報を更新します。
        /// </summary>
        /// <param name="updateKey">検索キー、
        /// <c>@name</c>、<c>@uses</c>、<c>@comment</c>、<c>@creationTime</c>、<c>@lastWriteTime</c>、<c>@componentId</c>フィールドは必須です。</param>
        /// <param name="dataMap">サブコンポーネント情報</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateComponent(Hashtable updateKey, IDictionary<string, object> dataMap)
        {
            // dataMap supplies only the column names and any CreationTime or LastWriteTime values.
            // It is changed in place: it gains LastWriteTime if that key is absent, and loses both
            // time keys once they are written.
            if (dataMap == null) throw new ArgumentNullException("dataMap");

            StringBuilder sql = new StringBuilder(1024);

            sql.Append(@"
update Components set");

            // LastWriteTimeは、必ず更新します。

            if (!dataMap.ContainsKey("LastWriteTime"))
            {
                // Adding LastWriteTime as null makes every update stamp the row with Now().
                dataMap.Add("LastWriteTime", null);
            }

            // Keys are copied into a list first because dataMap.Remove inside the loop would
            // otherwise break the enumeration.
            List<string> keys = new List<string>(dataMap.Keys);

            // The first column is preceded by a space and each later one by a comma.
            String delemiter = " ";
            foreach (String key in keys)
            {
                sql.Append(delemiter);
                delemiter = ", ";

                // Time columns are written as values. A null value becomes Now(). Any other value
                // must be a DateTime, or the cast throws InvalidCastException; it is formatted by
                // ComponentsUtil.BuildToDateTimeString and appended without quotes.
                if ("CreationTime".Equals(key) ||
                    "LastWriteTime".Equals(key))
                {
                    object val = dataMap[key];

                    if (val == null)
                    {
                        sql.Append(key).Append(" = Now()");
                    }
                    else
                    {
                        DateTime dt = (DateTime)val;
                        string dtStr = ComponentsUtil.BuildToDateTimeString(dt);

                        sql.Append(key).Append(" = ").Append(dtStr);
                    }

                    dataMap.Remove(key);
                }
                else
                {
                    // For every other key only the name is used. It becomes Key = '@Key', which
                    // SqlMake fills from updateKey, so updateKey must hold an entry for that
                    // placeholder. The value stored in dataMap is not read.
                    sql.Append(key).Append(" = '").Append("@").Append(key).Append("'");
                }
            }

            sql.Append(@"
where ComponentID = '@componentId'");

            string sqlStr = sql.ToString();

            // updateKey also supplies @componentId for the WHERE clause.
            sqlStr = DBHandlingUtil.SqlMake(sqlStr, updateKey);

            return this._accessor.Update(sqlStr);
        }

        #endregion UpdateComponet

        #region RenameComponent

        /// <summary>
        /// コンポーネントの名称を更新します。
        /// </summary>
        /// <param name="keys">置換キー。<code>@title</code>、<code>@type</code>、
        /// <code>@componentId</code>が使用されます。</param>
        /// <returns>影響を受けた行数</returns>
        public int RenameComponent(Hashtable keys)
        {
            String sql = @"
update Components set Name = '@title', Type = '@type'
where ComponentID = '@componentId'";

            // Name and type are changed together in one statement, both taken from keys.
            sql = DBHandlingUtil.SqlMake(sql, keys);

            return _accessor.Update(sql);
        }

        #endregion RenameComponent

        #region LoadAllComponentsFromComponentCSV

        /// <summary>
        /// ダウンロードしたコンポーネントに含まれる、
        /// 全てのコンポーネントを取得します。
        /// </summary>
        /// <param name="selectKeys">キー情報。
        /// <code>@componentId</code>が使用されます。</param>
        /// <returns>全てのコンポーネントのPathと情報</returns>
        public VSDDDataReader LoadAllComponentsFromComponentCSV(Hashtable selectKeys)
        {
            // Defaults to AvailabilitySettingOff. Whether rows are then filtered is decided by
            // ComDisableProcessing.IsRemoveDisableProcessing.
            return  LoadAllComponentsFromComponentCSV(selectKeys, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// ダウンロードしたコンポーネントに含まれる、
        /// 全てのコンポーネントを取得します。
        /// </summary>
        /// <param name="selectKeys">キー情報。<code>@componentId</code>が使用されます。</param>
        /// <param name="disableProcessingStatus">加工無効の扱い</param>
        /// <returns>全てのコンポーネントのPathと情報</returns>
        public VSDDDataReader LoadAllComponentsFromComponentCSV(Hashtable selectKeys, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // Returns rows for every component under the given node in ComponentPaths, ordered by
            // hop so nearer levels precede deeper ones, then by parent and ID. ParentName is null
            // when the parent is not a component. ReferenceCount counts ComponentReference rows
            // pointing at the component whose referring component is outside the recycle bin.
            // RelatedID is the component's own value, else the ID of a component naming it.
            // FormatVersion is the constant 0.
            string sql = new StringBuilder()
            .AppendLine("SELECT ")
            .AppendLine("     Cb.ComponentID    as ComponentID  ")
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
            .AppendLine("    ,Cb.ApplicationVersion as ApplicationVersion ")
            .AppendLine("    ,Parent.Name       as ParentName ")

            .AppendLine("    , (SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = Cb.ComponentID AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount")

            .AppendLine("    ,IIF( Cb.RelatedID IS NULL, Related.ComponentID, Cb.RelatedID ) as RelatedID ")

            .AppendLine("    , Cb.Material, Cb.Thickness, Cb.MaterialName, Cb.OpenX AS [Open X], Cb.OpenY AS [Open Y], Cb.MaterialSizeX AS [Material Size X], Cb.MaterialSizeY AS [Material Size Y], Cb.MachineName, Cb.Status, Cb.DueTime")
            .AppendLine("    , Cb.StartTime, Cb.EndTime, Cb.ProcessTimeInSeconds, Cb.ProcessStatus, Cb.LayoutName, Cb.PunchName, Cb.DieName, Cb.SetupNumber, Cb.DirectModeType")
            .AppendLine("    , Cb.Quantity, Cb.SelsavikType, Cb.ProcessType, Cb.MaterialCode, Cb.SetupFlg, Cb.Rotation, Cb.Line, Cb.Obverse, Cb.RotationAngle, Cb.ExistSYPK")

            .AppendLine("FROM ")
            .AppendLine("    (")
            .AppendLine("    ( Components Cb ")
            .AppendLine("    LEFT JOIN ComponentPaths cp")
            .AppendLine("    ON cp.LeafID = Cb.ComponentID")
            .AppendLine("    )")
            .AppendLine("    LEFT JOIN Components Parent")
            .AppendLine("    ON Cb.ParentID = Parent.ComponentID")
            .AppendLine("    )")
            .AppendLine("    LEFT JOIN Components Related")
            .AppendLine("    ON Cb.ComponentID = Related.RelatedID ")
            .AppendLine("WHERE ")
            .AppendLine("    cp.NodeID IN ('@componentId') ")
            .AppendLine("    {0} ")
            .AppendLine("ORDER BY Hop, Cb.ParentID, Cb.ComponentID")
            .ToString();

            // The {0} slot gets either nothing or an extra condition that drops rows marked
            // DisableProcessing.
            string disableProcessing = string.Empty;
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                disableProcessing = " AND (Cb.DisableProcessing IS NULL OR Cb.DisableProcessing = 0)";
            }

            // Format runs before SqlMake because, once key values are in the text, any brace
            // inside them would be read by string.Format as a format item.
            sql = string.Format(sql, disableProcessing);

            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return this._accessor.Select(sql);
        }

        #endregion LoadAllComponentsFromComponentCSV

        #region FindSubComponents

        /// <summary>
        /// 自コンポーネントを含めた子孫コンポーネントを取得
        /// </summary>
        /// <param name="selectKeys">検索キー</param>
        /// <returns>全てのコンポーネントのPathと情報</returns>
        public VSDDDataReader FindSubComponents(Hashtable selectKeys)
        {
            // DISTINCT folds repeated path rows with the same leaf and hop. The given node appears
            // itself only if ComponentPaths holds a hop-0 row for it.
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

            return this._accessor.Select(sql);
        }

        #endregion FindSubComponents

        #region selectCreationTimeByComponentId

        /// <summary>
        /// 指定したコンポーネントの生成日時を取得します。
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public DateTime selectCreationTimeByComponentId(string componentId)
        {
            string sql = @"
SELECT CreationTime 
FROM Components
WHERE ComponentID = '@componentId'";

            Hashtable selectKeys = new Hashtable() {
                {"@componentId", componentId},
            };

            // The ID is quoted in the SQL text and filled by SqlMake from the one-entry key table.
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            DateTime creationTime = DateTime.MinValue;
            using (VSDDDataReader result = _accessor.Select(sql))
            {
                // The result of Read is not checked. The first column is unboxed straight to
                // DateTime, so the stored value must be a DateTime.
                result.Read();
                creationTime = (DateTime)result.GetValue(0);
            }

            return creationTime;
        }

        #endregion selectCreationTimeByComponentId

        #region selectParentIDByComponentId

        /// <summary>
        /// 指定したコンポーネントの親フォルダIDを取得します。
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public string selectParentIDByComponentId(string componentId)
        {
            string parentId = null;

            string sql = @"
SELECT ParentID 
FROM Components
WHERE ComponentID = '@componentId'";

            Hashtable selectKeys = new Hashtable() {
                {"@componentId", componentId},
            };

            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            using (VSDDDataReader result = _accessor.Select(sql))
            {
                result.Read();
                // The first column is cast to string and returned as-is.
                parentId = (string)result.GetValue(0);
            }

            return parentId;
        }

        #endregion selectParentIDByComponentId

        #region selectComponentByDocumentId

        /// <summary>
        /// 指定したドキュメントを持つコンポーネントのIDを取得します。
        /// </summary>
        /// <param name="selectKeys">指定したドキュメントIDを使用する</param>
        /// <returns></returns>
        public VSDDDataReader selectComponentByDocumentId(Hashtable selectKeys)
        {
            string sql = @"
SELECT ComponentID
FROM Components C, Documents D
WHERE C.ComponentID = D.OwnerID AND 
      D.DocumentID = '@DocumentID'
";
            // selectKeys must supply @DocumentID. The owner is found through Documents.OwnerID.
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return this._accessor.Select(sql);
        }

        #endregion selectParentIDByComponentId

        #region GetSubComponentTypes

        /// <summary>
        /// 指定されたコンポーネントのサブコンポーネント種別一覧を取得します。
        /// </summary>
        /// <param name="strID">コンポーネントID</param>
        /// <returns>指定されたコンポーネントのサブコンポーネント種別一覧</returns>
        public List<string> GetSubComponentTypes(string strID)
        {
            List<string> result = new List<string>();
            // Returns the types of all leaves under the node, each type once. NodeID is bound as a
            // parameter.
            string sql = @"SELECT DISTINCT Components.Type 
                       FROM ComponentPaths, Components 
                       WHERE ComponentPaths.LeafID = Components.ComponentID 
                       AND ComponentPaths.NodeID = @NodeID";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@NodeID", strID);
            using (VSDDDataReader reader = this._accessor.Select(sql, parameters))
            {
                while (reader.Read())
                {
                    string type = reader.GetString("Type");
                    result.Add(type);
                }
            }
            return result;
        }

        #endregion

        #region UpdateFastenerToltal

        /// <summary>
        /// ファスナートップ合計数を更新します。
        /// </summary>
        /// <param name="compid">コンポーネントID</param>
        /// <param name="ftCnt">ファスナー合計数</param>
        /// <returns></returns>
        public bool UpdateFastenerToltal(string compid, int ftCnt)
        {
            bool isChange = false;
            string sql = @"UPDATE Components SET FastenerTotal=@FastenerTotal WHERE ComponentID=@ComponentID";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The count is sent as text. The row changes only if the component ID exists.
            parameters.Add("@FastenerTotal", ftCnt.ToString());
            parameters.Add("@ComponentID", compid);
            int rr = this._accessor.Update(sql, parameters);
            // True only when exactly one row changed. Zero rows, such as for an unknown ID, give
            // false.
            if (rr == 1)
            {
                isChange = true;
            }
            return isChange;
        }

        #endregion

        #region GetLastWriteTime

        /// <summary>
        /// 書き込み最終日時を取得します。
        /// </summary>
        /// <param name="selectKeys">キー情報。<code>@componentId</code>を指定する。</param>
        /// <returns>書き込み最終日時</returns>
        public string GetLastWriteTime(Hashtable selectKeys)
        {
            // The invariant culture's sortable pattern writes year-month-day hour:minute:second
            // followed by Z. ToString does not convert the time to UTC; it only writes the letter.
            return GetLastWriteTimeByDateTimeType(selectKeys).ToString(this.dtfi.UniversalSortableDateTimePattern);
        }

        /// <summary>
        /// 書き込み最終日時を取得します。
        /// </summary>
        /// <param name="selectKeys">キー情報。<code>@componentId</code>を指定する。</param>
        /// <returns>書き込み最終日時</returns>
        public DateTime GetLastWriteTimeByDateTimeType(Hashtable selectKeys)
        {
            string sResult = string.Empty;
            string sql = @"
                           SELECT LastWriteTime 
                           FROM Components 
                           WHERE ComponentID = '@ComponentID'
                           ";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            using (var result = this._accessor.Select(sql))
            {
                // Only the first row is used. Without a row sResult stays empty and DateTime.Parse
                // throws FormatException. The text is parsed with the current culture's rules.
                while (result.Read())
                {
                    sResult = result.GetString("LastWriteTime");
                    break;
                }
            }
            return DateTime.Parse(sResult);
        }

        #endregion

        #region ExistSddbendPart

        /// <summary>
        /// 指定されたコンポーネントのタイプが"SDDBEND%"であるか
        /// </summary>
        /// <param name="selectKeys">コンポーネントID</param>
        /// <returns>判定結果(true:SDDBRND%,false:それ以外)</returns>
        public bool ExistSddbendPart(Hashtable selectKeys)
        {
            bool result = false;
            // True as soon as any row exists, meaning the component exists and its Type matches
            // LIKE 'SDDBEND%'.
            string sql = @"
SELECT *
FROM Components
WHERE
    ComponentID = '@ComponentID'
    AND Type LIKE 'SDDBEND%'
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            using (var res = this._accessor.Select(sql))
            {
                while (res.Read())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        #endregion


        /// <summary>
        /// 指定されたコンポーネントIDのタイプを取得する
        /// </summary>
        /// <param name="strID">コンポーネントID</param>
        /// <returns>指定されたコンポーネントのタイプ</returns>
        public string GetComponentType(string strID)
        {
            // Returns an empty string when the ID is not found. Only the first row is read.
            string result = string.Empty;
            string sql = @"
SELECT
    Components.Type
FROM
    Components 
WHERE
    Components.ComponentID = @ComponentID
";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", strID);
            using (VSDDDataReader reader = this._accessor.Select(sql, parameters))
            {
                while (reader.Read())
                {
                    result = reader.GetString("Type");
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 指定されたコンポーネントIDのロボベンドプログラムが存在するか確認
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>存在する：true、存在しない：false</returns>
        public bool existRobotBendProgram(string componentId)
        {
            bool result = false;
            string reObjID = string.Empty;
            // Looks for attribute number 27 of the component with a value other than the text '0'.
            string sql = @"
SELECT OwnerID
FROM Attributes
WHERE OwnerID=@OwnerID
	AND SchemaAttributeNo=27
	AND AttributeValue<>'0'
";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@OwnerID", componentId);
            using (VSDDDataReader reader = this._accessor.Select(sql, parameters))
            {
                while (reader.Read())
                {
                    reObjID = reader.GetValue(0).ToString();
                    break;
                }
            }
            // Any returned OwnerID makes the result true. No row leaves reObjID empty and gives
            // false.
            if (string.IsNullOrEmpty(reObjID))
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 指定リストに含まれるロボベンドプログラムを作成したコンポーネントを取得する
        /// </summary>
        /// <param name="componentIds">コンポーネントIDのリストの文字列</param>
        /// <param name="robotBendSemIds">ロボベンドプログラムを作成したコンポーネントIDの格納先</param>
        public void GetRobotBendSemId(string componentIds, ref IList<string> robotBendSemIds)
        {
            string reObjID = string.Empty;
            string sql = @"
SELECT DISTINCT ComponentID
FROM ToolSetup
WHERE Line IN ('1', '2')
	AND ComponentID IN ({0})
";
            // componentIds is formatted straight into IN ({0}), so it must be a ready, quoted,
            // comma-separated list.
            sql = string.Format(sql, componentIds);
            // The null check runs after the SQL text is built but before any query. Found IDs are
            // appended to the caller's list, which is not cleared first, so repeated calls
            // accumulate.
            if (robotBendSemIds == null) throw new ArgumentNullException("robotBendSemIds");
            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    reObjID = reader.GetValue(0).ToString();
                    robotBendSemIds.Add(reObjID);
                }
            }
        }

        /// <summary>
        /// ゴミ箱以外にあるSHEETコンポーネントのIDを取得する
        /// </summary>
        /// <returns>コンポーネントIDの一覧</returns>
        public IList<string> GetSheetIdWithoutRecycler()
        {
            IList<string> result = new List<string>();
            // Returns SHEET components whose parent is not a folder listed under node '1f' in
            // FolderPaths; the node's own row is excluded from that list. Components whose parent
            // is a component, or '1f' itself, are therefore kept.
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
			ORDER BY FP.LEAFID
		)
";

            string id = string.Empty;
            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    id = reader.GetValue(0).ToString();
                    result.Add(id);
                }
            }
            return result;
        }

        #region LoadComponentsByName

        /// <summary>
        /// 名称とタイプでコンポーネントを取得します。
        /// </summary>
        /// <param name="componentName">名称</param>
        /// <param name="componentType">タイプ</param>
        /// <returns></returns>
        public VSDDDataReader LoadComponentsByName(string componentName, string componentType)
        {
            // Matches exact name and type, newest write first, with all the with* flag columns.
            const string SQL = @"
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
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@Name", componentName);
            parameters.Add("@Type", componentType);

            return this._accessor.Select(SQL, parameters);
        }

        /// <summary>
        /// 名称から親コンポーネントのIDを取得します。
        /// </summary>
        /// <param name="componentName">名称</param>
        public VSDDDataReader LoadParentComponentIDByName(string componentName)
        {
            StringBuilder sqlsb = new StringBuilder();
            sqlsb.AppendLine("SELECT  ComponentID, ParentID, Name, Type, Uses, Comment, CreationTime, LastWriteTime, RelatedID");
            sqlsb.AppendLine(" FROM Components");
            sqlsb.Append(" WHERE ");
            // The name condition text comes from PIOperatorUtil.ConvWildCard for the column Name.
            // @Name is bound alongside it.
            sqlsb.AppendLine(PIOperatorUtil.ConvWildCard(componentName, "Name"));
            sqlsb.Append("AND Type IN (");
            // Builds the quoted type list from vSDDPath.CanReferTypeList. The element equal to the
            // first one is written without a comma and the others with a leading comma, so A and B
            // give 'A', 'B'.
            vSDDPath.CanReferTypeList.ToList().ForEach(x =>
            {
                if(x .Equals(vSDDPath.CanReferTypeList.First()))
                {
                    sqlsb.Append("'" + x + "'");
                    return;
                }
                sqlsb.Append(", " + "'" + x + "'");
            });
            sqlsb.AppendLine(")");
            sqlsb.Append(" ORDER BY LastWriteTime DESC");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@Name", componentName);

            return this._accessor.Select(sqlsb.ToString(), parameters);
        }

        /// <summary>
        /// 指定したフォルダに含まれるコンポーネントを名称の部分一致とタイプで取得します。
        /// </summary>
        /// <param name="folderId">検索フォルダ</param>
        /// <param name="nameExpWord">名称の検索式</param>
        /// <param name="componentType">タイプ</param>
        /// <returns></returns>
        public VSDDDataReader LoadComponentsByPartialMatchNameInFolder(string folderId, string nameExpWord, string componentType)
        {
            // nameExpWord is bound as-is to LIKE, so the caller supplies any wildcards. Results
            // are limited to components whose ParentID is folderId, newest creation first.
            const string SQL = @"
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

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ParentID", folderId);
            parameters.Add("@Name", nameExpWord);
            parameters.Add("@Type", componentType);

            return this._accessor.Select(SQL, parameters);
        }

        /// <summary>
        /// 名称からコンポーネントを取得します。（全階層）
        /// </summary>
        /// <param name="componentName"></param>
        /// <param name="componentTypes"></param>
        /// <returns></returns>
        public VSDDDataReader LoadComponentsByName(string componentName, IList<string> componentTypes)
        {
            // A null type list is rejected before any SQL is built.
            if (componentTypes == null) throw new ArgumentNullException("componentTypes");

            // Only components outside the recycle bin are returned. The types go into an IN list
            // built below.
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
            .AppendLine("    ( RecycleBinFlg IS NULL OR RecycleBinFlg = 0 ) ")  // ゴミ箱キュー内は対象外
            .AppendLine("ORDER BY")
            .AppendLine("    LastWriteTime DESC")
            .ToString();

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@Name", componentName);

            // Each type gets its own parameter, so two types turn Type IN @Type into Type IN
            // (@Type0,@Type1). The Replace runs after the text is complete, and @Type occurs only
            // once in it.
            StringBuilder sbTypes = new StringBuilder();
            sbTypes.Append("(");
            int i = 0;
            foreach (string type in componentTypes)
            {
                if (i > 0)
                {
                    sbTypes.Append(",");
                }
                sbTypes.AppendFormat("@Type{0}", i);

                parameters.Add(string.Format("@Type{0}", i), type);
                i++;
            }
            sbTypes.Append(")");

            sql = sql.Replace("@Type", sbTypes.ToString());

            return this._accessor.Select(sql, parameters);
        }

        #endregion

        #region GetComponentForSELSAVIK3i

        /// <summary>
        /// コンポーネント情報とマテリアル名を取得します
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetComponentForSELSAVIK3i(string componentId)
        {
            Dictionary<string, object> componentData = new Dictionary<string, object>();
            // Material is the AttributeValue stored under attribute number 2 for the component.
            // The subquery must return at most one value.
            const string SQL = @"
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

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);

            using (VSDDDataReader result = this._accessor.Select(SQL, parameters))
            {
                // Only the first row fills the map, so an unknown ID returns an empty dictionary.
                // The time columns are unboxed to DateTime and must hold DateTime values.
                while (result.Read())
                {
                    var id = result.GetString("ComponentID");
                    var type = result.GetString("Type");
                    var uses = result.GetString("Uses");
                    var comment = result.GetString("Comment");
                    DateTime creationTime = (DateTime)result.GetValue("CreationTime");
                    DateTime updateTime = (DateTime)result.GetValue("LastWriteTime");
                    var material = result.GetString("Material");

                    componentData.Add("ComponentID", id);
                    componentData.Add("Type", type);
                    componentData.Add("Uses", uses);
                    componentData.Add("Comment", comment);
                    componentData.Add("CreationTime", creationTime);
                    componentData.Add("LastWriteTime", updateTime);
                    componentData.Add("Material", material);
                    break;
                }
            }

            return componentData;
        }

        #endregion

        #region UpdateRecycleBinFlgFromComponent

        /// <summary>
        /// アセンブリのゴミ箱フラグ値を更新します
        /// </summary>
        /// <param name="topComponentId"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public int UpdateRecycleBinFlgFromComponent(string topComponentId, int val)
        {
            // Flags the component and its direct children (ParentID equal to it); deeper levels
            // are not touched. The ID is bound twice because each placeholder has its own
            // parameter entry.
            const string SQL = @"UPDATE Components SET RecycleBinFlg = @Val WHERE ComponentID = @ComponentID1 OR ParentID = @ComponentID2;";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@Val", val);
            parameters.Add("@ComponentID1", topComponentId);
            parameters.Add("@ComponentID2", topComponentId);

            return this._accessor.Update(SQL, parameters);
        }

        #endregion

        #region UpdateRecycleBinFlgFromFolder

        /// <summary>
        /// フォルダのゴミ箱フラグ値を更新します
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public int UpdateRecycleBinFlgFromFolder(string folderId, int val)
        {
            // アセンブリを更新
            string SQL = @"
UPDATE Components
INNER JOIN 
( Components AS CP 
INNER JOIN FolderPaths AS F ON CP.ParentID = F.LeafID )
ON Components.ParentID = CP.ComponentID
SET Components.RecycleBinFlg = @Val
WHERE F.NodeID = @FolderID";

            // The first statement targets components whose parent is a component sitting in the
            // folder or any folder below it (FolderPaths node equal to folderId).
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@Val", val);
            parameters.Add("@FolderID", folderId);

            int count = this._accessor.Update(SQL, parameters);

            // トップアセンブリ、ローカルコンポーネント、インポートコンポーネント、リンクコンポーネントを更新
            SQL = @"
UPDATE Components
INNER JOIN FolderPaths AS F ON Components.ParentID = F.LeafID
SET Components.RecycleBinFlg = @Val
WHERE F.NodeID = @FolderID";

            // The second statement targets components directly in those folders. A fresh
            // dictionary is built for it, and the two row counts are summed.
            parameters = new Dictionary<string, object>();
            parameters.Add("@Val", val);
            parameters.Add("@FolderID", folderId);

            return count + this._accessor.Update(SQL, parameters);
        }

        #endregion

        #region GetThePartInfoForStartingProductionDesigner
        /// <summary>
        /// プロダクションデザイナ起動に必要な情報を取得します
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public VSDDDataReader GetThePartInfoForStartingProductionDesigner(string componentId)
        {
            // RelatedID is derived as in LoadComponentsById. ParentComponentID is null when the
            // parent is a folder rather than a component.
            const string SQL = @"
SELECT
 C.ComponentID AS ComponentID
,C.Type        AS Type
,C.withIGA     AS WithIGA
,IIF(CR1.ComponentID IS NULL, CR2.ComponentID, CR1.ComponentID) AS RelatedID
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

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("ComponentID", componentId);

            return this._accessor.Select(SQL, parameters);
        }
        #endregion

        #region SelectDuplicatePartNameToRegistBendSchedule
        /// <summary>
        /// ベンド加工スケジュール登録で指定された製品名の登録可能コンポーネント数を取得します
        /// ベンドスケジュールでは以下のルールで登録対象を判断します。
        /// ・登録可能タイプに該当し、名称一致しているか･･･選択可能
        /// ・同名のコンポーネントが別のフォルダに存在する場合でも、登録対象として選択可能
        /// </summary>
        /// <param name="selectKeys">検索キー</param>
        /// <returns></returns>
        public VSDDDataReader SelectDuplicatePartNameToRegistBendSchedule(Hashtable selectKeys)
        {
            // Returns candidates of the four listed types with the exact name, outside the recycle
            // bin, by type and newest first. The Prnt columns are null when the parent is not a
            // component. PartName is quoted in the text and filled by SqlMake.
            string sql = @"
SELECT
    CC.ComponentID AS ComponentId,
    CC.Name AS Name,
    CC.Type AS Type,
    CC.LastWriteTime,
    CA.ComponentID AS PrntId,
    CA.Name AS PrntName,
    CA.Type AS PrntType
FROM Components CC	
	LEFT JOIN Components CA
	ON CC.ParentID=CA.ComponentID
WHERE
	CC.TYPE IN ('SEM','SM','SDD','SDD-B')
	AND	CC.Name='@PartName'
	AND (CC.RecycleBinFlg=0 OR CC.RecycleBinFlg IS NULL)
ORDER BY
	CC.Type,
	CC.LastWriteTime DESC
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return this._accessor.Select(sql);
        }
        #endregion

        #region IsIncludeBendScheduleDataInFolders
        /// <summary>
        /// 指定したフォルダにSDDまたはSEMを含み
        /// かつ登録済みスケジュールのスケジュールデータが存在するか調べます
        /// </summary>
        /// <param name="folderIds">フォルダIDをカンマ区切りした文字列</param>
        /// <returns></returns>
        public VSDDDataReader IsIncludeBendScheduleDataInFolders(string folderIds)
        {
            // Two cases are joined by UNION: components with ScheduleData one level below a
            // component in the given folders, and components with ScheduleData directly in them.
            // {0} occurs twice and string.Format fills both with the same quoted folder list. Any
            // row means such data exists.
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

            return this._accessor.Select(sql);
        }
        #endregion

        #region UpdateProcessingDisabled
        /// <summary>
        /// ベンドスケジューリング無効/有効のパート情報を更新します。
        /// </summary>
        /// <param name="componentIds">コンポーネントIDの集合</param>
        /// <param name="disabled">無効/有効</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateProcessingDisabled(string componentIds, string disabled)
        {
            // Both the flag and the ID list go into the text unchanged. Components in the recycle
            // bin are left untouched.
            string sql = string.Format(
@"
UPDATE Components SET DisableProcessing={0} WHERE ComponentID IN
(
	{1}
)
AND
(RecycleBinFlg = 0 OR RecycleBinFlg IS NULL)", disabled, componentIds);

            return _accessor.Update(sql);
        }
        #endregion

        #region SelectDisableProcessing
        /// <summary>
        /// スケジュールデータ無効/有効の情報を取得します。
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectDisableProcessing(string componentId)
        {
            // A null DisableProcessing is reported as 0, so the caller always gets a value for an
            // existing component.
            string sql = @"
SELECT
	IIF(C.DisableProcessing Is Null, 0, C.DisableProcessing) AS DisableProcessing
FROM Components AS C
WHERE ComponentID=@ComponentID;
";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);
            return this._accessor.Select(sql, parameters);
        }
        #endregion

        #region UpdateAttributeValue

        /// <summary>
        /// 指定属性値を更新する（属性#に関連するカラムがなければならないが、なくてもした呼び出し方ができる）
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="schemaAttributeNo">属性#</param>
        /// <param name="value">値</param>
        public void UpdateAttributeValue(string componentId, int schemaAttributeNo, string value)
        {
            // Wraps the single pair in a one-entry dictionary for the number-based overload.
            this.UpdateAttributeValue(componentId, new Dictionary<int, string> { { schemaAttributeNo, value } });
        }

        /// <summary>
        /// 指定属性値を更新する（属性#に関連するカラムがなければならないが、なくてもした呼び出し方ができる）
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="schemaAttributeName">属性名</param>
        /// <param name="value">値</param>
        public void UpdateAttributeValue(string componentId, string schemaAttributeName, string value)
        {
            // Wraps the single pair in a one-entry dictionary for the name-based overload.
            this.UpdateAttributeValue(componentId, new Dictionary<string, string> { { schemaAttributeName, value } });
        }

        /// <summary>
        /// 指定属性値を更新する（属性#に関連するカラムがなければならないが、なくてもした呼び出し方ができる）
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="attributeNoAndValues">属性#と値</param>
        public void UpdateAttributeValue(string componentId, Dictionary<int, string> attributeNoAndValues)
        {
            if (attributeNoAndValues == null) throw new ArgumentNullException("attributeNoAndValues");

            // Numbers are mapped to attribute names first, and the name-based overload then
            // performs the update.
            IDbSchemas schema = new MdbSchemas(this._accessor);
            var attributeInfos = new Dictionary<string, string>();

            foreach (var item in attributeNoAndValues)
            {
                var schemaAttributeNo = item.Key;
                var value = item.Value;
                string attributeName = schema.GetAttributeNameFromNo(schemaAttributeNo);

                // Dictionary.Add throws ArgumentException if two numbers resolve to the same name.
                attributeInfos.Add(attributeName, value);
            }

            this.UpdateAttributeValue(componentId, attributeInfos);
        }

        /// <summary>
        /// 指定属性値を更新する（属性#に関連するカラムがなければならないが、なくてもした呼び出し方ができる）
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="attributeNameAndValues">属性名と値</param>
        public void UpdateAttributeValue(string componentId, Dictionary<string, string> attributeNameAndValues)
        {
            if (attributeNameAndValues == null) throw new ArgumentNullException("attributeNameAndValues");

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE Components ");
            sql.AppendLine("SET ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            bool first = true;
            IDbSchemas schema = new MdbSchemas(this._accessor);

            foreach (var item in attributeNameAndValues)
            {
                // Only attributes whose schema name equals Fenvilin.VSDD.Components.Component,
                // compared case-insensitively, have a column on Components. Other attributes are
                // skipped here.
                var attributeName = item.Key;

                // 属性のスキーマが部品属性の場合は属性をカラムに持つので更新する
                if (string.Compare("Fenvilin.VSDD.Components.Component", schema.GetSchemaNameFromAttributeName(attributeName), true) == 0 )
                {
                    // The column is the attribute name with spaces removed, so Material Name
                    // becomes column MaterialName and parameter @MaterialName.
                    attributeName = attributeName.Replace(" ", "");

                    var value = item.Value;

                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        sql.Append(",");
                    }
                    sql.AppendFormat("{0} = @{0} ", attributeName);
                    parameters.Add(string.Format("@{0}", attributeName), value);
                }
            }
            
            // 属性がないのでパス
            if (first)
            {
                // If no attribute qualified, no statement is sent.
                return;
            }

            sql.AppendLine("WHERE ComponentID = @ComponentID");

            parameters.Add("@ComponentID", componentId);

            this._accessor.Update(sql.ToString(), parameters);
        }

        #endregion


        /// <summary>
        /// 指定属性値をすべてのコンポーネントについて適用する
        /// （属性#に関連づくカラムがなければならない）
        /// </summary>
        /// <param name="colName">属性カラム名</param>
        /// <param name="attNo">属性#</param>
        public void UpdateAllAttributeValue(string colName, int attNo)
        {
            string sql = "UPDATE Components INNER JOIN Attributes ON Components.ComponentID = Attributes.OwnerID SET Components.{0} = Attributes.AttributeValue " +
                " WHERE Attributes.SchemaAttributeNo = {1}";
            // Copies every component's value of attribute attNo into column colName, with spaces
            // removed from the name. Both go into the text directly. Components without that
            // attribute keep their current column value.
            _accessor.Update(string.Format(sql, colName.Replace(" ", ""), attNo));
        }


        /// <summary>
        /// ゴミ箱フラグを設定する。
        /// </summary>
        public void UpdateAllRecycleBingFlg()
        {
            // Root～全フォルダの構成から フォルダ以外のTOPを抽出しRecycleBingフラグ送信
            _accessor.Update("UPDATE Components, FolderPaths SET Components.RecycleBinFlg = 1 WHERE Components.ParentID = FolderPaths.LeafID AND FolderPaths.NodeID = '1f'");

            // Root～全フォルダの構成から から TOP以外を抽出する
            // 上記の更新で親コンポーネントのRecycleBingフラグが立っていれば子もフラグを立てる
            // まず親コンポーネントを求める
            _accessor.Update("UPDATE Components, Components AS CP, FolderPaths AS F SET Components.RecycleBinFlg = 1 WHERE Components.ParentID = CP.ComponentID AND CP.ParentID = F.LeafID AND F.NodeID = '1f'");

            // 親コンポーネントのRecycleBingフラグが立っていれば子もフラグを立てる
            _accessor.Update("UPDATE Components, Components AS CP SET Components.RecycleBinFlg = 1 WHERE Components.ParentID = CP.ComponentID AND CP.RecycleBinFlg = 1");
        }

        /// <summary>
        /// 指定されたコンポーネントに参照数を更新します。
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="numberReferenced">参照数</param>
        public void UpdateNumberReferenced(string componentId, int numberReferenced)
        {
            // Sets the stored reference count to the given value. The affected row count is
            // discarded.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE Components ");
            sql.AppendLine("SET NumberReferenced = @NumberReferenced ");
            sql.AppendLine("WHERE ComponentID = @ComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@NumberReferenced", numberReferenced);
            parameters.Add("@ComponentID", componentId);

            this._accessor.Update(sql.ToString(), parameters);
        }

        #region SelectTargetPartsIntegratedSDD

        /// <summary>
        /// データ修正コマンドで統合データを作成可否の対象データであるか判定を行います。
        /// </summary>
        /// <param name="sddPartsName">SDD部品名</param>
        /// <param name="withRelated">true：関連情報あり対象、false：関連情報あり非対象</param>
        /// <returns>判定結果</returns>
        /// <remarks>
        /// 取得対象
        /// SEM/SM/SDD/SDD-B/MOL/SHEET
        /// 関連データあり
        /// ごみ箱のデータ以外
        /// </remarks>
        public VSDDDataReader SelectTargetPartsIntegratedSDD(string sddPartsName, bool withRelated)
        {
            // Matches the exact name among the six listed types, outside the recycle bin.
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
            // When withRelated is false, components that another component names in its RelatedID
            // are dropped.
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

            var parameters = new Dictionary<string, object>();
            parameters.Add("Name", sddPartsName);

            return this._accessor.Select(sql, parameters);
        }

        #endregion

        #region SelectDataTitlesUseCopyingIntegratedSDD

        /// <summary>
        /// データ修正コマンドで統合データを作成する対象のデータ名の一覧を取得します
        /// </summary>
        /// <param name="sddPartsName">入力のデータ名</param>
        /// <param name="isDuplicateAllow">重複可能か</param>
        /// <param name="isOtherTypeAllow">他種類の重複可能か</param>
        /// <returns>データ名一覧</returns>
        public List<string> SelectDataTitlesUseCopyingIntegratedSDD(string sddPartsName, bool isDuplicateAllow, bool isOtherTypeAllow)
        {
            // sddPartsName must not be null because its length drives the pattern loop below.
            if (sddPartsName == null) throw new ArgumentNullException("sddPartsName");
            var result = new List<string>();

            string sql = @"
SELECT
    ParentID,
    Name
FROM
    Components AS C1
WHERE
    (RecycleBinFlg = 0 OR RecycleBinFlg IS NULL)";
            string sql2 = string.Empty;
            // With isOtherTypeAllow true, six types are checked. With false, ASSY and NONSM are
            // added to them.
            if (isOtherTypeAllow)
            {
                sql2 = @" AND
    (Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'MOL', 'SHEET'))";
            }
            else
            {
                sql2 = @" AND
    (Type IN ('SEM', 'SM', 'SDD', 'SDD-B', 'MOL', 'SHEET', 'ASSY', 'NONSM'))";
            }
            sql += sql2;
            var parameters = new Dictionary<string, object>();
            string sql3 = @" AND
    (Name like @Name0";
            // Copy names are matched by prefix: the name followed by -COPY and the LIKE wildcard
            // %.
            string columnName = sddPartsName + "-COPY%";
            parameters.Add("@Name0", columnName);
            int i = 1;
            // While a pattern is longer than 28 characters, another is added from a name shortened
            // by one more character at the end. Example: a 24-character name gives a 30-character
            // first pattern, then adds 29- and 28-character patterns as @Name1 and @Name2, and the
            // loop stops.
            while (columnName.Length > 28)
            {
                columnName = sddPartsName.Substring(0, sddPartsName.Length - i) + "-COPY%";
                string str = @" OR Name like @Name{0}";
                str = string.Format(str, i);
                sql3 += str;
                parameters.Add(string.Format("@Name{0}", i), columnName);
                i++;
            }
            sql3 += ")";
            sql += sql3;

            using (var reader = this._accessor.Select(sql, parameters))
            {
                while (reader.Read())
                {
                    // With duplicates allowed, rows whose ParentID ends in a lower-case c are
                    // skipped. ParentID must be non-empty here, or the index falls outside the
                    // string.
                    if (isDuplicateAllow)
                    {
                        var parentId = reader.GetString("ParentID");
                        if (parentId[(parentId.Length - 1)] == 'c')
                        {
                            continue;
                        }
                    }
                    var name = reader.GetString("Name");
                    // Each name is kept once, compared case-sensitively, in reader order.
                    if (!result.Contains(name))
                    {
                        result.Add(name);
                    }
                }
            }
            return result;
        }

        #endregion

        #region SelectDataTitlesUseCopying

        /// <summary>
        /// データ修正コマンドで統合データを作成する対象のデータ名の一覧を取得します
        /// </summary>
        /// <param name="dataName">入力のデータ名</param>
        /// <param name="destinationPath">出力先のパス</param>
        /// <param name="isDuplicateAllow">重複可能か</param>
        /// <param name="isOtherTypeAllow">他種類の重複可能か</param>
        /// <param name="orTypes">追加でチェックする種別</param>
        /// <returns>データ名一覧</returns>
        private List<string> SelectDataTitlesUseCopying(string dataName, string destinationPath, bool isDuplicateAllow, bool isOtherTypeAllow, List<string> orTypes)
        {
            // Combines the name patterns, the type set and the optional destination folder into
            // one query.
            var result = new List<string>();
            var parameters = new Dictionary<string, object>();

            // Only the title part of dataName feeds the name patterns.
            string name = vSDDPath.GetElementTitle(dataName);

            string sql = @"
SELECT
    ParentID,
    Name
FROM
    Components AS C1
WHERE
    (RecycleBinFlg = 0 OR RecycleBinFlg IS NULL)";

            string sql2 = @" AND
    (Type IN ({0}))";

            bool duplicateDenyOtherTypes = !isOtherTypeAllow;

            // Starts with the type group of dataName. Each extra type from orTypes that is not yet
            // listed brings its own group, built from the title plus that type.
            List<string> targetTypes = GetCopyCheckTargetTypes(dataName, duplicateDenyOtherTypes);
            foreach (var dataType in orTypes ?? new List<string>())
            {
                if (!targetTypes.Contains(dataType))
                {
                    var targetType = name + vSDDPath.TypeSeparatorChar + dataType;

                    List<string> wkList = GetCopyCheckTargetTypes(targetType, duplicateDenyOtherTypes);
                    targetTypes.AddRange(wkList);
                }
            }

            // Duplicates from overlapping groups are removed before the types become @Type
            // parameters.
            targetTypes = targetTypes.Distinct().ToList();

            var typeStr = string.Empty;
            if (targetTypes != null)
            {
                bool first = true;
                int typeIndex = 0;
                // Each type is bound as @Type0, @Type1 and so on and listed in the IN clause.
                foreach (var t in targetTypes)
                {
                    if (!first) typeStr += ", ";
                    typeStr += "@Type" + typeIndex;
                    parameters.Add("@Type" + typeIndex, t);
                    typeIndex++;
                    first = false;
                }
            }

            sql2 = string.Format(sql2, typeStr);

            sql += sql2;

            string sql3 = @" AND
    (Name like @Name0";
            // The plain name is matched here too, as @Name0. Copy patterns start at @Name1, so the
            // shortened ones are numbered i+1 to follow.
            parameters.Add("@Name0", name);

            sql3 += @" OR Name like @Name1";
            string checkStr = name + "-COPY%";
            parameters.Add("@Name1", checkStr);


            int i = 1;
            // Same shortening rule as the IntegratedSDD method, shifted by one. A 24-character
            // name adds @Name2 and @Name3 with 29- and 28-character patterns.
            while (checkStr.Length > 28)
            {
                checkStr = name.Substring(0, name.Length - i) + "-COPY%";
                string str = @" OR Name like @Name{0}";
                str = string.Format(str, i + 1);
                sql3 += str;
                parameters.Add(string.Format("@Name{0}", i + 1), checkStr);
                i++;
            }
            sql3 += ")";
            sql += sql3;

            // With duplicates allowed, only names in the destination folder count. Its ID comes
            // from MdbFolder.FindFolderId on destinationPath.
            if (isDuplicateAllow)
            {
                // 重複可能：出力先を含めたデータ名一覧を取得する必要がある
                IDbFolder dbFolder = new MdbFolder(this._accessor);
                string parentFolderId = dbFolder.FindFolderId(destinationPath);
                string sql4 = @" AND
    ParentID = @ParentID";
                parameters.Add("@ParentID", parentFolderId);
                sql += sql4;
            }

            using (var reader = this._accessor.Select(sql, parameters))
            {
                while (reader.Read())
                {
                    var value = reader.GetString("Name");
                    if (!result.Contains(value))
                    {
                        result.Add(value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// データ修正コマンドで統合データを作成する対象のデータ名の一覧を取得します
        /// </summary>
        /// <param name="dataNames">入力のデータ名</param>
        /// <param name="destinationPath">出力先のパス</param>
        /// <param name="isDuplicateAllow">重複可能か</param>
        /// <param name="isOtherTypeAllow">他種類の重複可能か</param>
        /// <returns>データ名一覧</returns>
        public List<string> SelectDataTitlesUseCopying(List<string> dataNames, string destinationPath, bool isDuplicateAllow, bool isOtherTypeAllow)
        {

            var result = new List<string>();
            bool isOneData = true;
            var inputTypes = new List<string>();
            // Null or empty input gives an empty list without a query.
            if (dataNames == null || dataNames.Count == 0) return new List<string>();

            //  いずれかの行の名前が先頭行の名前と違うか判定
            var compareName = vSDDPath.GetElementTitle(dataNames[0]);

            // Collects each input's type while checking, case-insensitively, whether every title
            // equals the first. The loop stops at the first different title, so inputTypes is
            // complete only when all titles match.
            foreach (string name in dataNames)
            {
                string nm = vSDDPath.GetElementTitle(name);
                string tp = vSDDPath.GetElementType(name);

                inputTypes.Add(tp);
                if (string.Compare(compareName, nm, true) != 0)
                {
                    isOneData = false;
                    break;
                }
            }

            // With different titles, one query runs per input and the results are merged with
            // case-insensitive duplicate removal. With one shared title, a single query runs with
            // all input types, deduplicated case-insensitively, passed as orTypes.
            if (!isOneData)
            {
                // 名前が異なる場合は、データ名ごとに取得して格納する
                foreach (string name in dataNames)
                {
                    List<string> wkList = SelectDataTitlesUseCopying(name, destinationPath, isDuplicateAllow, isOtherTypeAllow, null);

                    result.AddRange(wkList);
                }
                // 重複したデータを削除して返却
                result = result.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();
            }
            else
            {
                // 全て同じ名前の場合は、入力された種別をまとめて取得する
                inputTypes = inputTypes.Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();

                // ORで連結している種別で、呼出を行う
                result = SelectDataTitlesUseCopying(dataNames[0], destinationPath, isDuplicateAllow, isOtherTypeAllow, inputTypes);

            }

            return result;
        }


        /// <summary>
        /// コピー時の比較対象に限定したチェック対象種別を返却します
        /// </summary>
        /// <param name="dataName">データ名</param>
        /// <param name="duplicateDenyOtherTypes">他種類のチェックもありか</param>
        /// <returns>チェック対象種別の一覧</returns>
        private List<string> GetCopyCheckTargetTypes(string dataName, bool duplicateDenyOtherTypes)
        {
            // Takes the type part of the data name and looks up its check group.
            var type = vSDDPath.GetElementType(dataName);
            return GetCheckTargetTypes(type, duplicateDenyOtherTypes);

        }

        /// <summary>
        /// チェック対象種別を返却します
        /// </summary>
        /// <param name="type">種別</param>
        /// <param name="duplicateDenyOtherTypes">他種類のチェックもありか</param>
        /// <returns>チェック対象種別の一覧</returns>
        private List<string> GetCheckTargetTypes(string type, bool duplicateDenyOtherTypes)
        {
            // An empty type yields null rather than a list.
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            List<string> result = null;

            // With duplicateDenyOtherTypes, ASSY, SEM, MOL, SM and NONSM are checked against each
            // other; otherwise only SEM and MOL are. A type outside the group is checked only
            // against itself, so SM without the flag gives just SM.
            if (duplicateDenyOtherTypes)
            {
                result = new List<string>
                { 
                    "ASSY",
                    "SEM",
                    "MOL",
                    "SM",
                    "NONSM"
                };
            }
            else
            {
                result = new List<string>
                { 
                    "SEM",
                    "MOL"
                };
            }

            if (result.Contains(type))
            {
                return result;
            }
            else
            {
                return new List<string>
                { 
                    type
                };
            }
        }

        #endregion

        #region GetFormatVersion
        /// <summary>
        /// 指定したコンポーネントのフォーマットバージョンを返します
        /// 指定したコンポーネントが参照部品であり、尚かつ「参照先なし」の場合は 
        /// 非シミュレーション部品扱いにしたいため、PhysicalDataFormatVersionの旧バージョンを返します。
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public ComponentFormatVersion GetFormatVersion(string componentId)
        {
            // 指定したタイプが参照部品の場合「参照先なし」部品である（指定したコンポーネントの子ノードにコンポーネントが無い）か？
            var sql = new StringBuilder();
            // The left join yields one row per child component, or one row with a null ID when
            // there is none. Only the first row is read.
            sql.AppendLine("SELECT P.Type AS TYPE, C.ComponentID AS ID");
            sql.AppendLine("FROM Components AS P");
            sql.AppendLine("LEFT JOIN Components AS C ON P.ComponentID = C.ParentID");
            sql.AppendLine("WHERE P.ComponentID = @ComponentID");

            var parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);

            bool noReferenceTarget = false;
            string type = null;
            using (var reader = this._accessor.Select(sql.ToString(), parameters))
            {
                while (reader.Read())
                {
                    // The flag becomes true when the first row carries a child ID. The type is
                    // read from the same row and stays null for an unknown component.
                    if (!string.IsNullOrEmpty(reader.GetString("ID")))
                    {
                        noReferenceTarget = true;
                    }
                    type = reader.GetString("TYPE");
                    break;
                }
            }

            // CAD_ATTRIVUTE is returned only for a type vSDDPath.CanReferType accepts with no
            // child row. Children present, or a type it does not accept, give DEFAULT.
            if (vSDDPath.CanReferType(type) && !noReferenceTarget)
            {
                return ComponentFormatVersion.CAD_ATTRIVUTE;
            }
            else
            {
                return ComponentFormatVersion.DEFAULT;
            }
        }
        #endregion

        /// <summary>
        /// 名前がnameでtypeがtypeであり、baseComponentIdのcomponentよりも lastwritetimeがsecond秒以上新しいデータをリストに見つける
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="baseComponentId"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        /// <remarks>
        /// 取得対象
        ///  ゴミ箱のデータ以外
        /// </remarks>
        public VSDDDataReader SelectIntegratedDataByNameAndType(string name, string type, string baseComponentId, string second)
        {
            // Name, type and base ID are quoted in the SQL text. @Second is not quoted, so it must
            // be numeric text.
            Hashtable selectKeys = new Hashtable() {
                {"@Name", name},
                {"@Type", type},
                {"@ComponentId", baseComponentId},
                {"@Second", second}
             };
            // Keeps components newer than the base component's time plus the given seconds
            // (DATEADD with 's'). MOL rows always qualify; other types need a ProcessInstance row
            // with InstanceName DEFAULT and MergedUnfold '1'. Rows are newest first.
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
		DATEADD('s', @Second, C1.LastWriteTime)
	From Components C1
	WHERE C1.ComponentID='@ComponentId'
	)
	AND ((C2.Type = 'MOL') OR  (C2.Type <> 'MOL'
				AND PI.InstanceName = 'DEFAULT'
				AND PI.MergedUnfold = '1'))
ORDER BY C2.LastWriteTime DESC
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 部品の親コンポーネントIDを更新
        /// </summary>
        /// <param name="componentID">更新する部品のコンポーネントID</param>
        /// <param name="parentID">更新するコンポーネントの親コンポーネントID</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateParentID(string componentID, string parentID)
        {
            // Changes only the ParentID column of the one component.
            const string SQL = @"UPDATE Components SET ParentID = @ParentID WHERE ComponentID = @ComponentID";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ParentID", parentID);
            parameters.Add("@ComponentID", componentID);
            return this._accessor.Update(SQL, parameters);

        }

        #region UpdateProductAssyInfo

        /// <summary>
        /// Updates the customer name only. The sizes are passed as null, so they are left
        /// unchanged.
        /// </summary>
        public int UpdateProductAssyInfo(string componentId, string custName)
        {
            string assySizeX = null;
            string assySizeY = null;
            string assySizeZ = null;

            return UpdateProductAssyInfo(componentId, custName, assySizeX, assySizeY, assySizeZ);
        }
        
        /// <summary>
        /// 製品アセンブリモデル情報（アセンブリサイズ、顧客名）を更新する
        /// </summary>
        /// <param name="componentId"></param>
        /// <param name="custName"></param>
        /// <param name="assySizeX"></param>
        /// <param name="assySizeY"></param>
        /// <param name="assySizeZ"></param>
        /// <returns></returns>
        public int UpdateProductAssyInfo(string componentId, string custName, string assySizeX, string assySizeY, string assySizeZ)
        {
            // If all four values are null there is nothing to change, and 0 is returned without a
            // query.
            if (custName == null && assySizeX == null && assySizeY == null && assySizeZ == null)
            {
                return 0;
            }

            Dictionary<string, object> paramDic = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE Components ");
            // The no-op assignment ComponentID = ComponentID opens the SET list, so each optional
            // column can be appended with a leading comma whichever ones are present.
            sql.AppendLine("SET ComponentID = ComponentID ");
            if (custName != null)
            {
                sql.AppendLine(", CustomerName = @CustName ");
                paramDic.Add("@CustName", custName);
            }
            if (assySizeX != null)
            {
                sql.AppendLine(", AssySizeX = @AssySizeX ");
                paramDic.Add("@AssySizeX", assySizeX);
            }
            if (assySizeY != null)
            {
                sql.AppendLine(", AssySizeY = @AssySizeY ");
                paramDic.Add("@AssySizeY", assySizeY);
            }
            if (assySizeZ != null)
            {
                sql.AppendLine(", AssySizeZ = @AssySizeZ ");
                paramDic.Add("@AssySizeZ", assySizeZ);
            }
            sql.AppendLine("WHERE ComponentID = @ComponentID ");
            paramDic.Add("@ComponentID", componentId);

            return this._accessor.Update(sql.ToString(), paramDic);
        }

        #endregion

        /// <summary>
        /// 親コンポーネントIDから子コンポーネントを探す
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectComponentsFromParentID(string parentId)
        {
            // Returns direct children only, matched by ParentID.
            const string SQL = @"SELECT ComponentID FROM Components WHERE ParentID = @ParentID";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ParentID", parentId);
            return this._accessor.Select(SQL, parameters);
        }

        /// <summary>
        /// 本コンポーネントと親コンポーネントの名称、タイプを取得する
        /// </summary>
        /// <param name="componentId">本コンポーネントID</param>
        public VSDDDataReader GetNameAndTypeWithParent(string componentId)
        {
            // The parent columns are null when the parent is not a component, such as a folder.
            string sql = @"SELECT p.Name AS ParentName, p.Type AS ParentType, c.Name AS Name, c.Type AS Type
            FROM Components AS c LEFT JOIN Components AS p ON c.ParentID = p.ComponentID 
            WHERE c.ComponentID = @ComponentID
            ";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);

            return this._accessor.Select(sql, parameters);
        }


        /// <summary>
        /// SDD部品重複チェック。
        /// </summary>
        /// <param name="type1">中間部品タイプ</param>
        /// <param name="type2">SHEETタイプ</param>
        /// <returns></returns>
        public VSDDDataReader DuplicateCheck(string type1, string type2)
        {
            // Finds names occurring more than once among components of either type outside the
            // recycle bin, then lists each such component with its parent component. Inside the
            // grouping query TypeID is always 1 because of the WHERE, so both types are grouped
            // together by name alone. FolderID is the component's own parent when it has no parent
            // component, else the parent's parent.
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
            .AppendLine("    , IIf(CP.Name Is Null, CC.ParentID, CP.ParentID) AS FolderID")
            .AppendLine("FROM")
            .AppendLine("    ( Components AS CC")
            .AppendLine("    LEFT JOIN Components AS CP ON CC.ParentID = CP.ComponentID )")
            .AppendLine("    INNER JOIN ")
            .AppendLine("    (SELECT Name, IIF(Type = @type1 OR Type = @type2, 1, 0 ) AS TypeID ")
            .AppendLine("    FROM Components ")
            .AppendLine("    WHERE ( Type = @type1 or Type = @type2 ) ")
            .AppendLine("    AND ( RecycleBinFlg IS NULL OR RecycleBinFlg = 0 ) ")
            .AppendLine("    GROUP BY Name, IIF(Type = @type1 OR Type = @type2, 1, 0 )")
            .AppendLine("    HAVING COUNT(*) > 1")
            .AppendLine("    ) AS CG ON CC.Name = CG.Name AND IIF(CC.Type = @type1 OR CC.Type = @type2, 1, 0) = CG.TypeID ")
            .AppendLine("WHERE")
            .AppendLine("    CC.RecycleBinFlg IS NULL OR CC.RecycleBinFlg = 0");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // 条件に特殊文字が含まれる場合、置換する
            if (type1.Contains("*"))
            {
                sql.Replace("Type = @type1", "Type LIKE @type1");
            }
            if (type2.Contains("*"))
            {
                sql.Replace("Type = @type2", "Type LIKE @type2");
            }

            parameters.Add("@type1", type1.Replace("*", "%"));
            parameters.Add("@type2", type2.Replace("*", "%"));

            return this._accessor.Select(sql.ToString(), parameters);
        }

        /// <summary>
        /// 部品集合重複チェック。
        /// </summary>
        /// <param name="type">部品タイプ</param>
        /// <returns></returns>
        public VSDDDataReader DuplicateCheck(string type)
        {
            // Single-type form: names occurring more than once for that type outside the recycle
            // bin, with each duplicate and its parent component.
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
            .AppendLine("    , IIf(CP.Name Is Null, CC.ParentID, CP.ParentID) AS FolderID")
            .AppendLine("FROM")
            .AppendLine("    ( Components AS CC")
            .AppendLine("    LEFT JOIN Components AS CP ON CC.ParentID = CP.ComponentID )")
            .AppendLine("    INNER JOIN ")
            .AppendLine("    (SELECT Name, Type")
            .AppendLine("    FROM Components ")
            .AppendLine("    WHERE Type = @type ")
            .AppendLine("    AND ( RecycleBinFlg IS NULL OR RecycleBinFlg = 0 ) ")
            .AppendLine("    GROUP BY Name, Type")
            .AppendLine("    HAVING COUNT(*) > 1")
            .AppendLine("    ) AS CG ON CC.Name = CG.Name AND CC.Type = CG.Type ")
            .AppendLine("WHERE")
            .AppendLine("    CC.RecycleBinFlg IS NULL OR CC.RecycleBinFlg = 0");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // 条件に特殊文字が含まれる場合、置換する
            if (type.Contains("*"))
            {
                sql.Replace("Type = @type", "Type LIKE @type");
            }

            parameters.Add("@type", type.Replace("*", "%"));

            return this._accessor.Select(sql.ToString(), parameters);
        }


        /// <summary>
        /// ベンドスケジュール計算結果をクリアする。
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public int ClearBlankScheduleResult(string componentId)
        {
            // Sets Status to the text '0' and clears both times.
            const string SQL = @"
UPDATE Components
SET
    Status='0',
	StartTime=NULL,
	EndTime=NULL 
WHERE ComponentID=@ComponentId
";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", componentId);

            return this._accessor.Update(SQL, parameters);
        }

        /// <summary>
        /// ベンドスケジュール計算開始日時をクリアする。
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public int ClearBlankScheduleStartTime(string componentId)
        {
            const string SQL = @"
UPDATE Components
SET	StartTime=NULL
WHERE ComponentID=@ComponentId
";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", componentId);

            return this._accessor.Update(SQL, parameters);
        }

        /// <summary>
        /// ベンドスケジュール計算終了日時をクリアする。
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public int ClearBlankScheduleEndTime(string componentId)
        {
            const string SQL = @"
UPDATE Components
SET	EndTime=NULL 
WHERE ComponentID=@ComponentId
";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", componentId);

            return this._accessor.Update(SQL, parameters);
        }

        /// <summary>
        /// アセンブリサイズをクリアする。
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public void ClearAssemblySize(string componentId)
        {
            // Clears all three assembly sizes. The affected row count is not returned.
            string sql = @"
                           UPDATE Components
                           SET
                              AssySizeX = NULL,
                              AssySizeY = NULL,
                              AssySizeZ = NULL
                           WHERE
                              ComponentID = @ComponentID
                          ";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);
            _accessor.Update(sql, parameters);
        }

        /// <summary>
        /// 選択コンポーネントが属するフォルダ内の手動・自動・バッチコンポーネントを取得する。
        /// </summary>
        /// <param name="componentId">選択コンポーネントID</param>
        /// <returns>選択コンポーネントが属するフォルダ内の手動・自動・バッチコンポーネントID</returns>
        public List<string> SelectComponentIdsInSingleLine(string componentId)
        {
            // Builds an ordered ID list. It holds components with the same parent and name as the
            // given one among the listed types, ordered by priority (SEM, SM, SDD, SDD-B, BEND,
            // SDDBEND, otherwise 99) and newest first within a priority.
            List<string> result = new List<string>();

            // The first half finds siblings sharing parent and name, but only when the given
            // component has a listed type, and excludes parents matching LIKE '%C'. The second
            // half returns the component itself with priority 99 when its type is not listed. A
            // listed-type component whose parent matches '%C' therefore yields no rows. BEND$%
            // matches types starting with BEND$.
            string sql = @"
SELECT
    C1.ComponentID,
    SWITCH ( C1.Type = 'SEM', 1, 
             C1.Type = 'SM', 2, 
             C1.Type = 'SDD', 3, 
             C1.Type = 'SDD-B', 4, 
             C1.Type = 'BEND', 5, 
             C1.Type like 'BEND$%', 5, 
             C1.Type = 'SDDBEND', 6, 
             C1.Type like 'SDDBEND$%', 6, 
             TRUE, 99) AS TypePriority,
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
    SWITCH ( Type = 'SEM', 1, 
             Type = 'SM', 2, 
             Type = 'SDD', 3, 
             Type = 'SDD-B', 4, 
             Type = 'BEND', 5, 
             Type like 'BEND$%', 5, 
             Type = 'SDDBEND', 6, 
             Type like 'SDDBEND$%', 6, 
             TRUE, 99) AS TypePriority,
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

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentId", componentId);

            using (VSDDDataReader reader = this._accessor.Select(sql, parameters))
            {
                while (reader.Read())
                {
                    string id = reader.GetString("ComponentID");
                    // Duplicates are skipped, so each ID keeps its first, highest-priority
                    // position.
                    if (!result.Contains(id))
                    {
                        result.Add(id);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// 選択フォルダのフォルダ配下から、指定のパートの手動・自動・バッチコンポーネントを再帰的に取得する。
        /// </summary>
        /// <param name="folderName">選択フォルダ</param>
        /// <param name="sddPartsName">指定のパート名</param>
        /// <returns>選択コンポーネントが属するフォルダ内の手動・自動・バッチコンポーネントID</returns>
        public List<string> SelectComponentIdsInSingleLine(string folderName, string sddPartsName)
        {
            // The folder list comes from MdbFolder.SelectFolderID with true. With no folders, an
            // empty list is returned without a query.
            IDbFolder dbFolder = new MdbFolder(this._accessor);
            var folders = dbFolder.SelectFolderID(folderName, true);
            if (folders == null || folders.Count == 0)
            {
                return new List<string>();
            }

            List<string> result = new List<string>();

            // Uses the same priority order as the one-argument overload. {0} receives the ParentID
            // IN list built below.
            string sql = @"
SELECT
    C.ComponentID,
    SWITCH ( C.Type = 'SEM', 1, 
             C.Type = 'SM', 2, 
             C.Type = 'SDD', 3, 
             C.Type = 'SDD-B', 4, 
             C.Type = 'BEND', 5, 
             C.Type like 'BEND$%', 5, 
             C.Type = 'SDDBEND', 6, 
             C.Type like 'SDDBEND$%', 6, 
             TRUE, 99) AS TypePriority,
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

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@partsName", sddPartsName);

            StringBuilder sbFolderIds = new StringBuilder();
            int i = 0;
            sbFolderIds.Append("C.ParentID IN (");
            foreach (string folderId in folders)
            {
                if (i != 0)
                {
                    sbFolderIds.Append(", ");
                }
                // Each folder ID is bound as @folerId0, @folerId1 and so on.
                sbFolderIds.Append("@folerId");
                sbFolderIds.Append(i);
                parameters.Add(string.Format("@folerId{0}", i), string.Format("{0}", folderId));
                i++;
            }
            sbFolderIds.Append(")");

            sql = string.Format(sql, sbFolderIds.ToString());

            using (VSDDDataReader res = this._accessor.Select(sql, parameters))
            {
                while (res.Read())
                {
                    string id = res.GetString("ComponentID");
                    if (!result.Contains(id))
                    {
                        result.Add(id);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// SDD部品一括移動の対象となるデータ名を取得する
        /// </summary>
        public VSDDDataReader SelectBulkMovePart()
        {
            // Returns distinct names of listed-type components that sit directly in a folder, are
            // outside the recycle bin and have no ScheduleData row. ScheduleData rows with a null
            // or empty ComponentID are filtered out, because a NULL inside a NOT IN list makes the
            // comparison unknown and would exclude every row.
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
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 一括移動クエリー可能コンポーネント存在チェック
        /// </summary>
        /// <param name="partName">一括移動指定部品名</param>
        /// <param name="folderNameIn">除外するフォルダ名の一覧</param>
        public VSDDDataReader IsExistBulkMovePart(string partName, string folderNameIn)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { "@PartName", partName }
            };

            // folderNameIn goes into NOT IN ({0}) unchanged, so it must be a quoted,
            // comma-separated list of folder names. PartName is bound as a parameter.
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
            return this._accessor.Select(sql, parameters);
        }

        /// <summary>
        /// 検索したフォルダ内にある全部品を名前で取得する
        /// </summary>
        /// <param name="folderIdList">検索フォルダ一覧</param>
        /// <returns>指定されたフォルダ以下のコンポーネント一覧</returns>
        public VSDDDataReader GetNamesInFolders(List<string> folderIdList)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder();

            sql.AppendLine("SELECT");
            // The left join pairs each component with itself on ComponentID, so Name is the
            // component's own name.
            sql.AppendLine("    IIF(c.Name IS NULL, p.Name, c.Name) AS Name");
            sql.AppendLine("FROM");
            sql.AppendLine("    Components AS p");
            sql.AppendLine("    LEFT JOIN Components AS c ");
            sql.AppendLine("    ON p.ComponentID = c.ComponentID ");
            sql.AppendLine("WHERE");
            sql.AppendLine("    p.ParentID IN (");

            int i = 0;
            // Each folder ID becomes @FolderID0, @FolderID1 and so on in the IN list, closed by
            // the parenthesis after the loop.
            foreach (string folderId in folderIdList)
            {
                if (i > 0)
                {                    
                    sql.Append(", ");
                }

                sql.Append("@FolderID" + i);
                parameters.Add("@FolderID" + i, folderId);

                i++;
            }

            sql.AppendLine(")");

            return this._accessor.Select(sql.ToString(), parameters);
        }

        #endregion

    }
}
