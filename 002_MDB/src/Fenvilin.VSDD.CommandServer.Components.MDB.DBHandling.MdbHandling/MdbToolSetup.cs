/*
 * Reads and changes rows of the ToolSetup table in an Access-style database, often joined with
 * PartProcessing, ProcessInstance, Components, ComponentPaths, FolderPaths and Documents, and
 * every statement goes through the one MdbAccessor held by the instance. Values reach the SQL in
 * three ways: DBHandlingUtil.SqlMake fills '@name' placeholders that sit inside quotes in the
 * text, literals are built inline with single and double quotes doubled, or a dictionary is passed
 * to the accessor's Select or Update overload with unquoted placeholders. Select methods hand back
 * an open VSDDDataReader for the caller to dispose, while the helper methods that read rows
 * themselves dispose theirs in using blocks. An accessor must be supplied through the constructor
 * or the Accessor setter before any query runs.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.PISearchConditions;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComponentsConst;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// Implements both IDbToolSetup and IDbHandling over the same MdbAccessor, so callers of either
    /// interface share one connection wrapper and no other state; nothing is cached between calls,
    /// and every method builds and runs its statement from scratch.
    /// </summary>
    public class MdbToolSetup : IDbToolSetup, IDbHandling
    {
        /// <summary>
        /// The logger is named after the declaring type, found by reflection, so log output from
        /// this class can be filtered on its full type name.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The only per-instance state. Every query method dereferences it, so it must be non-null
        /// before any call.
        /// </summary>
        private MdbAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The setter casts to MdbAccessor, so assigning any other IDbAccessor implementation
            // throws InvalidCastException; assigning null passes the cast and leaves the instance
            // unusable until a real accessor is set.
            set { _accessor = (MdbAccessor) value; }
        }

        /// <summary>
        /// Stores the accessor as given without checking it for null.
        /// </summary>
        public MdbToolSetup(MdbAccessor accessor)
        {
            _accessor = accessor;
        }

        /// <summary>
        /// QUERY-ID=QR12001
        /// </summary>
        /// <param name="componentIds"></param>
        /// <param name="withoutRobot"></param>
        /// <param name="notLoadWeldProgramFromSem"></param>
        public int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem)
        {
            var sql = new StringBuilder();
            // The inner join on SequenceID, ProcessID and ComponentID limits the delete to
            // ToolSetup rows that have a matching PartProcessing row; ToolSetup rows with no such
            // row are left in place even when their ComponentID is in the list.
            sql.Append(@"
DELETE ToolSetup.*
FROM
    ToolSetup
    INNER JOIN
        PartProcessing AS PP
    ON  (
            PP.SequenceID = ToolSetup.SequenceID
        )
    AND (
            PP.ProcessID = ToolSetup.ProcessID
        )
    AND (
            PP.ComponentID = ToolSetup.ComponentID
        )
WHERE ToolSetup.ComponentID IN (");
            // DBHandlingUtil.createQueryIn turns the id list into the text placed between the
            // parentheses, and the closing parenthesis is appended right after it.
            var componetIdQueryIn = DBHandlingUtil.createQueryIn(componentIds);
            sql.Append(componetIdQueryIn);
            sql.Append(")");
            // The explicit IS NULL branch keeps rows whose ProcessType is NULL, because a plain <>
            // comparison against NULL is not true in SQL and would drop them along with the
            // RobotBending rows.
            if (withoutRobot)
            {
                sql.Append(@"
AND ((PP.ProcessType <> 'RobotBending') or (PP.ProcessType IS NULL))
");
            }
            // Unlike the robot filter, this one has no IS NULL branch, so with the flag set rows
            // whose Category is NULL are excluded too, not just Welding rows.
            if (notLoadWeldProgramFromSem)
            {
                sql.Append(@"
AND PP.Category <> 'Welding'
");
            }
            var selectSql = sql.ToString();
            //MDBの場合、2階層のJOINはMdbAccessor.Updateで解析できないのでExcuteNonQueryを使用 
            return this._accessor.Delete(selectSql);
        }

        /// <summary>
        /// QUERY-ID=QR12002
        /// </summary>
        public VSDDDataReader SelectProgramIdsByComponentIds(string componentIds)
        {
            // componentIds is appended verbatim between the parentheses, so the caller must pass
            // text that is already a valid SQL IN list.
            var sql = new StringBuilder();
            sql.Append(@"
    SELECT PROGRAMID 
FROM TOOLSETUP
WHERE COMPONENTID IN (");
            sql.Append(componentIds);
            sql.Append(")");

            var selectSql = sql.ToString();
            return _accessor.Select(selectSql);
        }

        /// <summary>
        /// ToolSetupテーブルの削除
        /// QUERY-ID=QR12004
        /// </summary> 
        public int DeleteForToolSetupFolder(Hashtable dbKey)
        {
            // Inner query: FolderPaths rows for the folder give the parent ids, C holds components
            // whose parent is one of those, and ComponentPaths with Hop > 0 gives every leaf
            // reachable from C in at least one hop, so C itself is not deleted here.
            var sql = @"
delete from ToolSetup where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)";
            // dbKey must hold an entry for '@folderId'; SqlMake fills that placeholder, which
            // already sits inside quotes in the text.
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// ToolSetupテーブルの削除
        /// QUERY-ID=QR12005
        /// </summary>
        public int DeleteForToolSetupFolderTop(Hashtable dbKey)
        {
            // Deletes the rows of the components directly under the folder's paths, the ones that
            // DeleteForToolSetupFolder skips because of its Hop > 0 filter; callers that want a
            // whole subtree cleared run both.
            var sql = @"
delete from ToolSetup where
ComponentID in (
  select C.ComponentID
  from FolderPaths as FP, Components as C
  where FP.NodeID = '@folderId'
  and FP.LeafID = C.ParentID)";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// ToolSetupテーブルの検索結果返却
        /// QUERY-ID=QR12006
        /// </summary>
        /// <remarks>MTI対応での追加 2008.10.31</remarks>
        public VSDDDataReader SelectToolSetupByProgramId(Hashtable selKey)
        {
            // Returns the reader still open. Column order matters because FindProgramId reads
            // column 0 of this result, which is ComponentID.
            var sql = @"
SELECT
	ComponentID,
    ProcessID,
    SequenceID,
    NodeName,
    ProcessTimeInSeconds,
    Generator,
    IsMultiToolSetups,
    LayoutName,
    ProgramName,
    CreationTime,
    UpdateTime,
    ProcessStatus,
    ProgramID,
    PunchName,
    DieName,
    SetupNumber,
    Line
FROM
	ToolSetup
WHERE
	ProgramID = '@ProgramID'
";
            // selKey must supply '@ProgramID'; the placeholder is already quoted in the text.
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// ToolSetupテーブルの検索結果返却
        /// QUERY-ID=QR12023
        /// </summary>
        /// <remarks>MTI対応での追加 2008.11.4</remarks>
        public IList<IDictionary<string, string>> SelectToolSetupByKeys(string realComponentId, IProgramKeys keys, string assySetupName)
        {
            // keys is checked up front because its properties are read after the base SQL is
            // built; realComponentId and assySetupName are not checked.
            if (keys == null)
                throw new ArgumentNullException("keys");

            log.DebugFormat("Before selectToolSetupByKeys();");
            try
            {
                var sb = new StringBuilder();
                sb.Append(@"
SELECT
	TS.ComponentID,
    TS.ProcessID,
    TS.SequenceID,
    TS.NodeName,
    TS.ProcessTimeInSeconds,
    TS.Generator,
    TS.IsMultiToolSetups,
    TS.LayoutName,
    TS.ProgramName,
    TS.CreationTime,
    TS.UpdateTime,
    TS.ProcessStatus,
    TS.ProgramID,
    TS.PunchName,
    TS.DieName,
    TS.SetupNumber,
    TS.Line,
    TS.Obverse,
    TS.RotationAngle
FROM
	ProcessInstance PI,
	PartProcessing PP,
	ToolSetup TS
WHERE
	PI.ComponentID = '@ComponentId' AND
	PI.ComponentID = PP.ComponentID AND
	PP.ComponentID = TS.ComponentID AND
	PI.ProcessID = PP.ProcessID AND
	PP.SequenceID=TS.SequenceID AND
	PP.ProcessID=TS.ProcessID AND
	PI.InstanceName = '@InstanceName' AND
	PP.ProcessName = '@ProcessName' AND
	PP.MachineName = '@MachineName' AND
	TS.ProgramName = '@ProgramName' AND
	TS.LayoutName = '@LayoutName' AND
	TS.Line = '@Line' 
");
                // The NodeName filter is added only when AssignmentName has text, and the
                // AssySetupName filter only when assySetupName has text; with neither, the match
                // uses the base conditions alone.
                if (!string.IsNullOrEmpty(keys.AssignmentName))
                {
                    sb.Append(@"      
AND	TS.NodeName = '@NodeName'
");
                }

                if (!String.IsNullOrEmpty(assySetupName))
                {
                    sb.Append(@"      
AND	PP.AssySetupName = '@AssySetupName'
");
                }

                // All nine placeholders go into the table even when the optional clauses were not
                // appended, so SqlMake gets the same keys on every call. The keys are all
                // distinct, so none of the Hashtable.Add calls can throw for a duplicate.
                var ht = new Hashtable();
                ht.Clear();
                ht.Add("@ComponentId", realComponentId);
                ht.Add("@InstanceName", keys.InstanceName);
                ht.Add("@AssySetupName", assySetupName);
                ht.Add("@ProcessName", keys.ProcessName);
                ht.Add("@MachineName", keys.MachineName);
                ht.Add("@ProgramName", keys.ProgramName);
                ht.Add("@LayoutName", keys.LayoutName);
                ht.Add("@NodeName", keys.AssignmentName);
                ht.Add("@Line", keys.Line);

                var sql = sb.ToString();
                sql = DBHandlingUtil.SqlMake(sql, ht);

                var buf = new List<IDictionary<string, string>>();
                Dictionary<string, string> dictionary;
                // Each row becomes one dictionary keyed by the names in
                // ComponentsConst.ToolSetupsColumNames, and the list holds one dictionary per row
                // in reader order; with no matching rows the method returns an empty list, not
                // null.
                using (var ret = _accessor.Select(sql))
                {
                    string value = "";
                    while (ret.Read())
                    {
                        dictionary = new Dictionary<string, string>();
                        // ToolSetupsColumNames drives both the keys and the set of columns read,
                        // so it must hold only columns present in the SELECT above.
                        for (int cnt = 0; cnt < ComponentsConst.ToolSetupsColumNames.Count(); cnt++)
                        {
                            string name = ComponentsConst.ToolSetupsColumNames[cnt];
                            // Four columns are read by position, using the ToolSetups enum's
                            // numeric value as the ordinal, and turned to text with ToString; this
                            // only works while that value equals the column's place in the SELECT
                            // list, so reordering the SELECT breaks these four reads.
                            if (name.CompareTo(ComponentsConst.ToolSetupsColumNames[(int)ComponentsConst.ToolSetups.ProcessTimeInSeconds]) == 0)
                            {	//DOUBLE型でデータを取得するために文字列として持ってこない
                                value = ret.GetValue((int)ComponentsConst.ToolSetups.ProcessTimeInSeconds).ToString();
                            }
                            else if (name.CompareTo(ComponentsConst.ToolSetupsColumNames[(int)ComponentsConst.ToolSetups.CreationTime]) == 0)
                            {	//テキストではなくDate型で取得
                                value = ret.GetValue((int)ComponentsConst.ToolSetups.CreationTime).ToString();
                            }
                            else if (name.CompareTo(ComponentsConst.ToolSetupsColumNames[(int)ComponentsConst.ToolSetups.UpdateTime]) == 0)
                            {	//テキストではなくDate型で取得
                                value = ret.GetValue((int)ComponentsConst.ToolSetups.UpdateTime).ToString();
                            }
                            else if (name.CompareTo(ComponentsConst.ToolSetupsColumNames[(int)ComponentsConst.ToolSetups.SetupNumber]) == 0)
                            {	//NUMBER型で取得
                                value = ret.GetValue((int)ComponentsConst.ToolSetups.SetupNumber).ToString();
                            }
                            else
                            {
                                // The remaining columns are read by name through GetString, so
                                // only these depend on the names matching the SELECT list, not on
                                // order.
                                value = ret.GetString(name);
                            }
                            dictionary.Add(name, value);
                        }
                        buf.Add(dictionary);
                    }
                }

                return buf;
            }
            finally
            {
                log.Debug("After selectToolSetupByKeys();");
            }
        }

        /// <summary>
        /// 引数で指定されたComponentが持つPICKING(VS9R3 2.14L31で抹消だが使用しているため今回修正の対象に含んでいない) OBVERSE, ROTATIONANGLE情報をToolSetupテーブルから取得して返却する
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public IDictionary<string, string> GetLineInformationByComponentID(string componentId)
        {
            string line = null;
            string obverse = null;
            string rotAngle = null;

            // Three pairs of flags record which of two value groups appeared in any row; each pair
            // is later folded into a code "1", "2" or "3", or left null.
            bool lineFlg1 = false;
            bool lineFlg2 = false;
            bool obverseFlg = false;
            bool obverseNotFlg = false;
            bool rotationAngle0 = false;
            bool rotationAngle90 = false;

            var sql = @"
SELECT
	TS.ComponentID,
    TS.ProgramID,
    TS.Line,
    TS.Obverse,
    TS.RotationAngle
FROM
	ToolSetup TS
WHERE
	TS.ComponentID = '@ComponentId'
";
            Hashtable dt = new Hashtable();
            dt.Clear();
            dt.Add("@ComponentId", componentId);
            sql = DBHandlingUtil.SqlMake(sql, dt);

            using (var ret = _accessor.Select(sql))
            {
                // Each row sets flags and none clears them, so the result describes the union of
                // all rows for the component rather than any single row.
                while (ret.Read())
                {
                    string value = ret.GetString("Line");
                    // Line values "1" and "3" fall in the first group and "2" and "4" in the
                    // second; any other value, including an empty one, sets neither flag.
                    if (String.Compare(value, "1", true) == 0 || String.Compare(value, "3", true) == 0)
                    {
                        lineFlg1 = true;
                    }
                    else if (String.Compare(value, "2", true) == 0 || String.Compare(value, "4", true) == 0)
                    {
                        lineFlg2 = true;
                    }

                    // Obverse is compared case-insensitively, so "True" and "TRUE" both set
                    // obverseFlg; values other than true or false are ignored.
                    value = ret.GetString("Obverse");
                    if (String.Compare(value, "true", true) == 0)
                    {
                        obverseFlg = true;
                    }
                    else if (String.Compare(value, "false", true) == 0)
                    {
                        obverseNotFlg = true;
                    }

                    value = ret.GetString("RotationAngle");
                    // The angle is normalised first so "90.00" or "90.000" count as 90; only 0 and
                    // 90 set a flag, and 180, 270 or anything else set neither.
                    value = GetAngleString(value);
                    if (String.Compare(value, "0", true) == 0)
                    {
                        rotationAngle0 = true;
                    }
                    else if (String.Compare(value, "90", true) == 0)
                    {
                        rotationAngle90 = true;
                    }
                }
            }
            //取得結果をチェックする
            if (lineFlg1)
            {
                // Folding rule: only the first group gives "1", only the second "2", both give
                // "3", and neither leaves line null. Example: rows with Line "1" and "4" set both
                // flags, so line becomes "3".
                if (lineFlg2)
                {
                    line = "3";
                }
                else
                {
                    line = "1";
                }
            }
            else if (lineFlg2)
            {
                line = "2";
            }

            // Same folding for Obverse: only true gives "1", only false "2", both across the rows
            // give "3".
            if (obverseFlg)
            {
                if (obverseNotFlg)
                {
                    obverse = "3";
                }
                else
                {
                    obverse = "1";
                }
            }
            else if (obverseNotFlg)
            {
                obverse = "2";
            }

            // Same folding for angle: only 0 gives "1", only 90 "2", and both 0 and 90 across the
            // rows give "3".
            if (rotationAngle0)
            {
                if (rotationAngle90)
                {
                    rotAngle = "3";
                }
                else
                {
                    rotAngle = "1";
                }
            }
            else if (rotationAngle90)
            {
                rotAngle = "2";
            }
            // The dictionary always holds all three keys, Line, Obverse and RotationAngle, and any
            // of them may be null when no row matched the code's groups or the component has no
            // rows.
            Dictionary<string, string> ret1 = new Dictionary<string, string>();
            ret1.Add("Line", line);
            ret1.Add("Obverse", obverse);
            ret1.Add("RotationAngle", rotAngle);

            return ret1;
        }

        /// <summary>
        /// 引数の現在値から、0.00,90,00,180,00,270.00を判定し適切なデータを返却する
        /// </summary>
        /// <param name="value">ベンドシートの角度</param>
        /// <returns></returns>
        private string GetAngleString(string value)
        {

            string ret = value;

            // Text without a dot is returned unchanged, so "90" stays "90" and is matched as is by
            // the caller.
            bool flg = value.Contains('.');
            if (flg)
            {
                // For each of 0, 90, 180 and 270 the exact forms with one or two decimals match,
                // and so does any text starting with three zero decimals. Example: "90.0000"
                // starts with "90.000" and returns "90", while "90.5" matches nothing and is
                // returned unchanged.
                if (String.Compare(value, "0.0", true) == 0 || String.Compare(value, "0.00", true) == 0 || value.StartsWith("0.000"))
                {
                    return "0";
                }
                else if (String.Compare(value, "90.0", true) == 0 || String.Compare(value, "90.00", true) == 0 || value.StartsWith("90.000"))
                {
                    return "90";
                }
                else if (String.Compare(value, "180.0", true) == 0 || String.Compare(value, "180.00", true) == 0 || value.StartsWith("180.000"))
                {
                    return "180";
                }
                else if (String.Compare(value, "270.0", true) == 0 || String.Compare(value, "270.00", true) == 0 || value.StartsWith("270.000"))
                {
                    return "270";
                }
            }
            return ret;
        }

        /// <summary>
        /// 引数で指定されたComponentが持つPICKING(VS9R3 2.14L31で抹消だが使用しているため今回修正の対象に含んでいない)プロセスが持つSYPKドキュメントが存在するかチェックする
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public bool IsExistSYPKDocument(string componentId)
        {
            bool ret = false;
            // A program's SYPK document is one in Documents whose OwnerID is the ToolSetup row's
            // ProgramID, whose Type is one of the three listed codes and whose name ends in .SYPK.
            var sql = @"
SELECT
    TS.ComponentID,
    TS.ProgramID,
    DC.Name,
    DC.DocumentID
FROM
    ToolSetup TS,
    Documents DC
WHERE
    TS.ProgramID = DC.OwnerID AND
    TS.ComponentID = '@ComponentId' AND
    DC.Type IN ('21000', '22000', '23000') AND
    DC.Name LIKE '%.SYPK'
";
            Hashtable dt = new Hashtable();
            dt.Clear();
            dt.Add("@ComponentId", componentId);
            sql = DBHandlingUtil.SqlMake(sql, dt);
            using (var ret1 = _accessor.Select(sql))
            {
                while (ret1.Read())
                {
                    // A row is only counted when DocumentID has text; rows with an empty
                    // DocumentID are read past, and the loop stops at the first non-empty one.
                    string value = ret1.GetString("DocumentID");
                    //1件見つかったらループを抜ける
                    if (!string.IsNullOrEmpty(value))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        public VSDDDataReader Select(Hashtable selKey)
        {
            // All four key placeholders sit inside quotes, so selKey must supply '@ComponentID',
            // '@ProcessID', '@SequenceID' and '@NodeName'.
            var sql = @"
SELECT 
    ComponentID, 
    ProcessID, 
    SequenceID, 
    NodeName, 
    ProcessTimeInSeconds, 
    Generator, 
    IsMultiToolSetups, 
    LayoutName, 
    ProgramName, 
    CreationTime, 
    UpdateTime, 
    ProcessStatus, 
    ProgramID, 
    PunchName, 
    DieName, 
    SetupNumber, 
    MaterialSizeX, 
    MaterialSizeY, 
    ProgramComment, 
    MaterialName
FROM ToolSetup
WHERE ComponentID = '@ComponentID' AND
      ProcessID  = '@ProcessID' AND
      SequenceID = '@SequenceID' AND
      NodeName = '@NodeName'";
            // The reader is returned open; the caller disposes it.
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return _accessor.Select(sql);
        }

        public int DoUpdateToolSetupInner(
            string ProgramID, string ComponentID, string ProcessID,
            string SequenceID, string NodeName, string Line,
            Dictionary<string, string> vals)
        {
            // vals is checked first because it is enumerated right away; null key arguments are
            // allowed and decide which WHERE form is used further down.
            if (vals == null)
                throw new ArgumentNullException("vals");

            var sb = new StringBuilder();
            string targetDataForLog = string.Empty;
            string targetValue = string.Empty;
            var ht = new Hashtable();
            ht.Clear();
            // Key名は 2.08 Solid-E で実装したSP_UpdateToolSetupに合わせた。
            sb.Append(@"
            UPDATE ToolSetup Set ");

            // colCount counts the SET assignments written so far; each case writes ", " before its
            // own assignment when colCount is already above zero, so the list comes out
            // comma-separated with no leading comma.
            int colCount = 0;
            foreach (KeyValuePair<string, string> val in vals)
            {
                // SQL文やパラメタ作成
                switch (val.Key.ToUpper().Trim())
                {
                    // メンバ設定
                    case "MATERIALSIZEX":
                        // Keys are matched after ToUpper and Trim, so " materialsizex" selects
                        // this case. Two keys that differ only in case or spacing would add the
                        // same placeholder twice, and Hashtable.Add then throws ArgumentException.
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" MaterialSizeX='@MatX'");
                        ht.Add("@MatX", val.Value);
                        ++colCount;
                        //パラメータ値
                        targetDataForLog += string.Format("\n@MatX={0}", val.Value);
                        break;
                    case "MATERIALSIZEY":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" MaterialSizeY='@MatY'");
                        ht.Add("@MatY", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@MatY={0}", val.Value);
                        break;
                    case "PROGRAMCOMMENT":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" ProgramComment='@ProgCom'");
                        ht.Add("@ProgCom", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@ProgCom={0}", val.Value);
                        break;
                    case "MATERIALNAME":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" MaterialName='@MatName'");
                        ht.Add("@MatName", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@MatName={0}", val.Value);
                        break;
                    case "PROCESSSTATUS":
                        if (colCount > 0) sb.Append(", ");
                        // ProcessStatus is written as the literal 'True' or 'False', with any
                        // value other than a case-insensitive "true" giving 'False', and it is the
                        // one column that adds nothing to the log text.
                        if (String.Compare(val.Value, "true", true) == 0)
                        {
                            sb.Append(" ProcessStatus='True' ");
                        }
                        else
                        {
                            sb.Append(" ProcessStatus='False' ");
                        }
                        ++colCount;
                        break;
                    //----------------------------------
                    // 差分
                    //----------------------------------
                    case "SETUPFLG":
                        // SetupFlg, ProcessTimeInSeconds, SetupNumber, ProgramStatus and
                        // ProgramDisabled use unquoted placeholders so their values land as
                        // numbers; for the ones that test for it, an empty value writes SQL null
                        // instead.
                        if (colCount > 0) sb.Append(", ");
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            sb.Append(" SetupFlg=@SetupFlg");
                            ht.Add("@SetupFlg", val.Value);
                            targetDataForLog += string.Format("\n@SetupFlg={0}", val.Value);
                        }
                        else
                        {
                            sb.Append(" SetupFlg=null");
                            targetDataForLog += string.Format("\n@SetupFlg={0}", "null");
                        }
                        ++colCount;
                        break;
                    case "PROCESSTIMEINSECONDS":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" ProcessTimeInSeconds=@ProcessTime");
                        ht.Add("@ProcessTime", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@ProcessTime={0}", val.Value);
                        break;
                    case "PUNCHNAME":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" PunchName='@PunchName'");
                        ht.Add("@PunchName", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@PunchName={0}", val.Value);
                        break;
                    case "DIENAME":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" DieName='@DieName'");
                        ht.Add("@DieName", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@DieName={0}", val.Value);
                        break;
                    case "SETUPNUMBER":
                        if (colCount > 0) sb.Append(", ");
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            sb.Append(" SetupNumber=@SetupNum");
                            ht.Add("@SetupNum", val.Value);
                            targetDataForLog += string.Format("\n@SetupNum={0}", val.Value);
                        }
                        else
                        {
                            sb.Append(" SetupNumber=null");
                            targetDataForLog += string.Format("\n@SetupNum={0}", "null");
                        }
                        ++colCount;
                        break;
                    case "GENERATOR":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" Generator='@Generator'");
                        ht.Add("@Generator", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@Generator={0}", val.Value);
                        break;
                    case "ISMULTITOOLSETUPS":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" IsMultiToolSetups='@IsMultiToolSetups'");
                        ht.Add("@IsMultiToolSetups", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@IsMultiToolSetups={0}", val.Value);
                        break;
                    case "MATERIALCODE":
                        if (colCount > 0) sb.Append(", ");
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            sb.Append(" MaterialCode='@MaterialCode'");
                            ht.Add("@MaterialCode", val.Value);
                            targetDataForLog += string.Format("\n@MaterialCode={0}", val.Value);
                        }
                        else
                        {
                            sb.Append(" MaterialCode=null");
                            targetDataForLog += string.Format("\n@MaterialCode={0}", "null");
                        }
                        ++colCount;
                        break;
                    case "OBVERSE":
                        {
                            if (colCount > 0) sb.Append(", ");
                            sb.Append(" Obverse='@Obverse'");
                            ht.Add("@Obverse", val.Value);
                            ++colCount;
                            targetDataForLog += string.Format("\n@Obverse={0}", val.Value);
                        }
                        break;
                    case "ROTATIONANGLE":
                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" RotationAngle='@RotationAngle'");
                        ht.Add("@RotationAngle", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@RotationAngle={0}", val.Value);
                        break;
                    //-------------------------------
                    // 追加(新規データの時だけ), 2.06
                    //-------------------------------
                    case "ISUPDATELASTWRITETIME":
                        // The last-write time is stamped only when the value is exactly "True",
                        // the text of true.ToString(); any other value makes continue skip to the
                        // next key without adding a column.
                        if (!val.Value.Equals(true.ToString()))
                        {
                            continue;
                        }

                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" UpdateTime=now()");
                        ++colCount;
                        targetDataForLog += string.Format("\n@UpdateTime=now()");
                        break;
                    case "PROGRAMSTATUS":
                        if (colCount > 0) sb.Append(", ");
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            sb.Append(" ProgramStatus=@ProgramStatus");
                            ht.Add("@ProgramStatus", val.Value);
                            targetDataForLog += string.Format("\n@ProgramStatus={0}", val.Value);
                        }
                        else
                        {
                            sb.Append(" ProgramStatus=null");
                            targetDataForLog += "\n@ProgramStatus=null";
                        }
                        ++colCount;
                        break;
                    // VS9R3.10LT_8 追加 2016/04/17 Start
                    case "PROGRAMDISABLED":
                        if (colCount > 0) sb.Append(", ");
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            sb.Append(" ProgramDisabled=@ProgramDisabled");
                            ht.Add("@ProgramDisabled", val.Value);
                            targetDataForLog += string.Format("\n@ProgramDisabled={0}", val.Value);
                        }
                        else
                        {
                            sb.Append(" ProgramDisabled=null");
                            targetDataForLog += "\n@ProgramDisabled=null";
                        }
                        ++colCount;
                        break;
                    // VS9R3.10LT_8 追加 2016/04/17 End
                    case "LAYOUTNAME":
                        if (colCount > 0) sb.Append(", ");
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            sb.Append(" LayoutName='@LayoutName'");
                            ht.Add("@LayoutName", val.Value);
                            targetDataForLog += string.Format("\n@LayoutName={0}", val.Value);
                        }
                        else
                        {
                            sb.Append(" LayoutName=''");
                            targetDataForLog += "\n@LayoutName=''";
                        }
                        ++colCount;
                        break;
                    // VS9R3.02SP1_2 表裏角度判定定義変更 Start
                    case "ASSIGNMENTANGLE":
                        // An empty AssignmentAngle is skipped with continue, so a blank value
                        // never clears the stored angle.
                        if (string.IsNullOrEmpty(val.Value))
                        {
                            continue;
                        }

                        if (colCount > 0) sb.Append(", ");
                        sb.Append(" AssignmentAngle='@AssignmentAngle'");
                        ht.Add("@AssignmentAngle", val.Value);
                        ++colCount;
                        targetDataForLog += string.Format("\n@AssignmentAngle={0}", val.Value);
                        break;
                    // VS9R3.02SP1_2 表裏角度判定定義変更 End
                    //2.08 Solid-E は「LINE」も出来たので、2.08で修正
                    case "LINE":
                        // An empty LINE value writes no SET assignment and leaves colCount
                        // unchanged, unlike LayoutName, where an empty value writes ''.
                        if (!string.IsNullOrEmpty(val.Value))
                        {
                            if (colCount > 0) sb.Append(", ");
                            sb.Append(" LINE='@LINE'");
                            ht.Add("@LINE", val.Value);
                            ++colCount;
                            targetDataForLog += string.Format("\n@LINE={0}", val.Value);
                        }
                        break;
                    // Keys that match no case are skipped with continue, so unknown entries in
                    // vals have no effect on the statement.
                    default:
                        //readerに無いKeyが有った＝update文にしなかった。
                        continue;
                }
            }

            // -1 tells the caller that vals held nothing to write and that no statement was sent.
            if (colCount < 1) return -1;

            // The five-part key is used only when every one of ComponentID, ProcessID, SequenceID,
            // NodeName and Line is non-null; ComponentID is first turned into its real id through
            // Component.GetRealId.
            if (ComponentID != null && ProcessID != null &&
                    SequenceID != null && NodeName != null && Line != null)
            {
                sb.Append(" WHERE ComponentID='@CompID' AND ProcessID='@ProcID' AND SequenceID='@SeqID' AND NodeName='@Node' AND Line='@Line'");
                targetDataForLog += string.Format("\n@CompID={0}\n@ProcID={1}\n@SeqID={2}\n@Node={3}\n@Line={4}\n",
                                                    Fenvilin.VSDD.Components.Component.GetRealId(ComponentID), ProcessID,
                                                    SequenceID, NodeName, Line);

                //無いと思われるが、SQLにおいて数字はパラメータナイズしなくてはならないので、対応した。2007/09/28
                ht.Add("@CompID", Fenvilin.VSDD.Components.Component.GetRealId(ComponentID));
                ht.Add("@ProcID", ProcessID);
                ht.Add("@SeqID", SequenceID);
                ht.Add("@Node", NodeName);
                ht.Add("@Line", Line);
            }
            else if (!string.IsNullOrEmpty(ProgramID))
            {
                // ProgramID is used only when the composite key was incomplete, and
                // IdUtil.GetRealProgramId maps it before use; with neither key available no WHERE
                // clause is appended and the statement is sent as built.
                sb.Append(" WHERE ProgramID='@ProgID'");
                ht.Add("@ProgID", IdUtil.GetRealProgramId(ProgramID));
                targetDataForLog += string.Format("\n@ProgID={0}\n", IdUtil.GetRealProgramId(ProgramID));
            }

            targetValue = sb.ToString();
            // The log line lists the parameter values before substitution, so it shows what was
            // meant to be written even if SqlMake or the update then fails.
            log.Info(targetDataForLog);
            targetValue = DBHandlingUtil.SqlMake(targetValue, ht);
            return _accessor.Update(targetValue);
        }

        /// <summary>
        /// ToolSetupテーブルの更新
        /// </summary>
        /// <param name="cond"></param>
        /// <param name="values"></param>
        public int Update(PISearchCondition cond, Dictionary<string, object> values)
        {

            // values is enumerated without a null check. Each entry's runtime type picks how its
            // literal is written, and the comma goes in before the type check.
            var sb = new StringBuilder();
            sb.Append("UPDATE ToolSetup SET ");
            int count = 0;

            foreach (KeyValuePair<string, object> val in values)
            {
                if (count > 0)
                {
                    sb.Append(",\r\n");
                }

                count++;

                if (val.Value is string)
                {
                    // componentidのみ
                    if (val.Key.ToLower().Equals("componentid"))
                    {
                        // Only a ComponentID value is passed through Component.GetRealId first;
                        // every string then has single and double quotes doubled so it stays
                        // inside its quoted literal.
                        string buf = Fenvilin.VSDD.Components.Component.GetRealId((string)val.Value);
                        buf = buf.Replace("'", "''");
                        buf = buf.Replace("\"", "\"\"");
                        sb.Append(string.Format("{0}='{1}'", val.Key, buf));
                    }
                    else
                    {
                        string buf = (string)val.Value;
                        buf = buf.Replace("'", "''");
                        buf = buf.Replace("\"", "\"\"");

                        sb.Append(string.Format("{0}='{1}'", val.Key, buf));
                    }
                }
                else if (val.Value is bool)
                {
                    string val2 = null;
                    if ((bool)val.Value)
                    {
                        val2 = "True";
                    }
                    else
                    {
                        val2 = "False";
                    }

                    // Booleans are written as the quoted text 'True' or 'False', the same form
                    // Insert and DoUpdateToolSetupInner use for ProcessStatus.
                    sb.Append(string.Format("{0}='{1}'", val.Key, val2));
                }
                else if (val.Value is DateTime)
                {
                    DateTime val2 = (DateTime)val.Value;
                    // DateTime becomes an Access date literal between # signs in year/month/day
                    // hour:minute:second order, each part unpadded, with seconds truncated and no
                    // fraction.
                    sb.Append(string.Format("{0}=#{1}/{2}/{3} {4}:{5}:{6}#", new object[] { val.Key, val2.Year, val2.Month, val2.Day, val2.Hour, val2.Minute, val2.Second }));
                }
                else if (val.Value is double)
                {
                    // Doubles are formatted with the invariant culture so the decimal separator is
                    // always a dot, e.g. 1.5 stays "1.5" even under a culture that would write
                    // "1,5".
                    sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}={1}", val.Key, val.Value));
                }
                else if (val.Value is long)
                {
                    sb.Append(string.Format("{0}={1}", val.Key, val.Value));
                }
                else if (val.Value is int)
                {
                    sb.Append(string.Format("{0}={1}", val.Key, val.Value));
                }
                else if (val.Value == null)
                {
                    // A null value writes NULL; any type not handled above, such as decimal or
                    // float, throws ArgumentException and nothing is sent.
                    sb.Append(string.Format("{0}={1}", val.Key, "NULL"));
                }
                else
                {
                    // 無いと思うが
                    throw new ArgumentException(string.Format("update value {0}/{1} is invalid.", val.Key, val.Value));
                }
            }

            //検索条件
            if (cond != null)
            {
                // With a null cond no WHERE is added and every ToolSetup row is updated.
                sb.Append(" WHERE ");

                var tableDef = new Dictionary<string, string>();
                tableDef["ToolSetup"] = "ToolSetup";
                // parsePICondition appends the condition text to sb and returns how many
                // conditions it wrote; when that is below one, the 7 characters of " WHERE " are
                // cut off again so the statement stays valid.
                if (ParsePICondition.parsePICondition(cond, ref tableDef, ref sb) < 1)
                {
                    // 条件無し
                    sb.Length = sb.Length - 7;//" WHERE ".Length;

                }
            }

            var sql = sb.ToString();
            return _accessor.Update(sql);
        }

        /// <summary>
        /// ToolSetupテーブルのInsert
        /// </summary>
        /// <param name="values"></param>
        public int Insert(Dictionary<string, object> values)
        {

            var sb = new StringBuilder();
            sb.Append("INSERT INTO ToolSetup ");
            sb.Append("(");

            // sb collects the column names and sb2 the matching values in the same order; sb2 is
            // appended after "VALUES (" at the end.
            var sb2 = new StringBuilder();//VALUES声



            int count = 0;
            // Entries keyed programid or processstatus are skipped whatever their case, because
            // both columns are always appended after the loop with a new id and 'False'.
            foreach (KeyValuePair<string, object> val in values)
            {
                // PROGRAMID と 既定値持ちの列はつけない
                if (val.Key.ToLower().Equals("programid") ||
                    val.Key.ToLower().Equals("processstatus"))
                {
                    continue;
                }

                // count is raised only for columns actually written, so skipped keys leave no
                // stray commas.
                if (count > 0)
                {
                    sb.Append(",");
                    sb2.Append(",");
                }

                count++;

                if (val.Value is string)
                {
                    if (val.Key.ToLower().Equals("componentid"))
                    {
                        sb.Append(string.Format("{0}", val.Key));

                        string val2 = Fenvilin.VSDD.Components.Component.GetRealId((string)val.Value);
                        val2 = val2.Replace("'", "''");
                        val2 = val2.Replace("\"", "\"\"");
                        sb2.Append(string.Format("'{0}'", val2));
                    }
                    else if (val.Key.ToLower().Equals("programstatus") && string.IsNullOrEmpty((string)val.Value))
                    {
                        // 列ProgramStatusがnullの場合はnullを指定する。
                        sb.Append(string.Format("{0}", val.Key));
                        // An empty or null ProgramStatus string is written as SQL null rather than
                        // an empty quoted string.
                        sb2.Append("null");
                    }
                    else
                    {
                        sb.Append(string.Format("{0}", val.Key));
                        string val2 = (string)val.Value;
                        val2 = val2.Replace("'", "''");
                        val2 = val2.Replace("\"", "\"\"");
                        sb2.Append(string.Format("'{0}'", val2));
                    }
                }
                else if (val.Value is bool)
                {
                    string val2 = null;
                    if ((bool)val.Value)
                    {
                        val2 = "True";
                    }
                    else
                    {
                        val2 = "False";
                    }
                    sb.Append(string.Format("{0}", val.Key));
                    sb2.Append(string.Format("'{0}'", val2));
                }
                else if (val.Value is DateTime)
                {
                    sb.Append(string.Format("{0}", val.Key));
                    DateTime val2 = (DateTime)val.Value;
                    sb2.Append(string.Format("#{0}/{1}/{2} {3}:{4}:{5}#", new object[] { val2.Year, val2.Month, val2.Day, val2.Hour, val2.Minute, val2.Second }));
                }
                else if (val.Value is double)
                {
                    sb.Append(string.Format("{0}", val.Key));
                    sb2.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", val.Value));
                }
                else if (val.Value is long)
                {
                    // Unlike Update, there is no int branch here, so an int value goes to the
                    // final else and throws ArgumentException.
                    sb.Append(string.Format("{0}", val.Key));
                    sb2.Append(string.Format("{0}", val.Value));
                }
                else if (val.Value == null)
                {
                    // 無いと思うが
                    sb.Append(string.Format("{0}", val.Key));
                    sb2.Append("NULL");
                }
                else
                {
                    // 無いと思うが
                    throw new ArgumentException(string.Format("insert value {0}/{1} is invalid.", val.Key, val.Value));
                }

            }

            // 2007.04.09 追加 PrimaryKey
            if (count > 0)
            {
                // A comma is needed only when at least one column from values was written; with an
                // empty or all-skipped dictionary the statement starts directly with ProgramID.
                sb.Append(",");
                sb2.Append(",");
            }

            //PROGRAMID
            count++;
            sb.Append("ProgramID");
            // A fresh id from PIOperatorUtil.CreateProgramID is used every time, so a ProgramID
            // passed in values never reaches the table.
            string id = PIOperatorUtil.CreateProgramID();
            id = id.Replace("'", "''");
            id = id.Replace("\"", "\"\"");

            sb2.Append(string.Format("'{0}'", id));

            // count is at least 1 after the ProgramID step, so this comma is always written before
            // ProcessStatus.
            if (count > 0)
            {
                sb.Append(",");
                sb2.Append(",");
            }

            count++;
            sb.Append(string.Format("{0}", "ProcessStatus"));
            sb2.Append("'False'");

            // 2007.04.20 追加 
            sb.Append("\r\n) \r\nVALUES \r\n(");
            // Example: values {ComponentID: id, Generator: "G"} gives INSERT INTO ToolSetup
            // (ComponentID,Generator,ProgramID,ProcessStatus) VALUES ('real id','G','new
            // id','False').
            sb.Append(sb2.ToString());
            sb.Append(")");

            var sql = sb.ToString();
            return _accessor.Insert(sql);

        }

        /// <summary>
        /// ToolSetupテーブルの削除
        /// </summary>
        /// <param name="cond"></param>
        public int Delete(PISearchCondition cond)
        {
            var sb = new StringBuilder();
            sb.Append("DELETE FROM ToolSetup ");
            sb.Append(" WHERE ");

            var tableDef = new Dictionary<string, string>();
            tableDef["ToolSetup"] = "ToolSetup";
            // As in Update, " WHERE " is trimmed when no condition is written, so an empty
            // condition deletes every ToolSetup row; cond is passed on without a null check.
            if (ParsePICondition.parsePICondition(cond, ref tableDef, ref sb) < 1)
            {
                // 条件無し
                sb.Length = sb.Length - 7;//" WHERE ".Length;
            }

            var sql = sb.ToString();
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// ToolSetupテーブルの削除
        /// </summary>
        /// <param name="selKey"></param>
        public int DeleteByPrgmId(Hashtable selKey)
        {
            // selKey must supply '@ProgramID'; every row with that program id is removed.
            var sql = @"
DELETE FROM ToolSetup
WHERE 
ProgramID = '@ProgramID'
";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// ToolSetupテーブルの検索結果返却
        /// </summary>
        public string FindProgramId(string programId)
        {
            var ht = new Hashtable();
            ht.Clear();
            ht.Add("@ProgramID", programId);

            string ret = string.Empty;
            // Reuses SelectToolSetupByProgramId and returns column 0 of the first row as text,
            // which in that query's column list is ComponentID; with no row it returns an empty
            // string.
            using (var result = SelectToolSetupByProgramId(ht))
            {
                while (result.Read())
                {
                    ret = result.GetValue(0).ToString();
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// QUERY-ID=QR12136
        /// </summary>
        public VSDDDataReader GetTSNodeNameByComponentIdAndProcessIdAndSeqID(Hashtable selKey)
        {

            var sql = @"
SELECT NodeName
FROM ToolSetup
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID'
AND SequenceID = '@SequenceID'
ORDER BY NodeName DESC
";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// NCReceiveアップロードでプログラム名が変更された場合のプログラム名の更新。
        /// QUERY-ID=QR12137
        /// </summary>
        /// <param name="updateKey">
        /// programName：プログラム名
        /// componentId：プレセットからのDeflatアップロードの場合、"0";
        ///</param>
        public int RenameProgram(Hashtable updateKey)
        {
            // Sets ProgramName on every ToolSetup row of the component, not one program; updateKey
            // must supply '@programName' and '@componentId', and the count the accessor reports is
            // returned.
            var sqlUpdate = @"
UPDATE TOOLSETUP 
SET PROGRAMNAME='@programName'
WHERE
	COMPONENTID='@componentId'
";

            sqlUpdate = DBHandlingUtil.SqlMake(sqlUpdate, updateKey);
            return _accessor.Delete(sqlUpdate);
        }

        /// <summary>
        /// Documentsテーブルにデータの追加などがあった場合、
        /// プログラムからToolSetupテーブルを更新する際親プログラムが存在すれば
        /// UpdateTimeを更新するためのメソッド。このメソッド名は使用していない。このメソッドは物理削除を行った時に親・・・
        /// QUERY-ID=QR12139
        /// </summary>
        public int UpdateParentToolSetupLastWriteTime(Hashtable updateKey)
        {
            // Nowで時間の取得
            var sql = @"
update ToolSetup set UpdateTime = Now() where ProgramID = '@ProgramID'";
            // updateKey must supply '@ProgramID'; UpdateTime takes the database's own Now(), not
            // the client's clock.
            sql = DBHandlingUtil.SqlMake(sql, updateKey);
            return _accessor.Update(sql);
        }

        /// <summary>
        /// QUERY-ID=QR12152
        /// </summary>
        public bool IsTypeSdd(string programId)
        {
            var ht = new Hashtable();
            ht.Clear();
            ht.Add("@ProgramID", programId);

            string componentId = string.Empty;
            bool ret = false;

            // True when the program belongs to a component of type SDD or SDD-B; only the first
            // row is read, and a row whose ComponentID text is empty counts as no match.
            var sql = @"
SELECT C.ComponentID
FROM Components C, ToolSetup TS 
WHERE
	(TYPE='SDD' OR TYPE='SDD-B')
	AND TS.ComponentID = C.ComponentID
	AND TS.ProgramID='@ProgramID'
";
            sql = DBHandlingUtil.SqlMake(sql, ht);
            using (var result = _accessor.Select(sql))
            {
                while (result.Read())
                {
                    componentId = result.GetValue(0).ToString();
                    break;
                }
            }
            if (string.IsNullOrEmpty(componentId))
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// QUERY-ID=QR12154
        /// </summary>
        ///<remarks>MTI対応での処理 2008.10.31</remarks>
        public bool CanUpdateProgramLastWriteTime(string programId)
        {
            var ht = new Hashtable();
            ht.Clear();
            ht.Add("@ProgramID", programId);

            string componentId = string.Empty;
            bool ret = false;

            // Widens the IsTypeSdd test: a match also counts when the program's PartProcessing row
            // has ProcessType RobotBending, whatever the component type.
            var sql = @"
SELECT C.ComponentID
FROM Components C, PartProcessing PP, ToolSetup TS
WHERE
	(C.TYPE='SDD' OR C.TYPE='SDD-B' OR PP.ProcessType = 'RobotBending')
	AND C.ComponentID = PP.ComponentID
	AND PP.ComponentID = TS.ComponentID
	AND PP.ProcessID = TS.ProcessID
	AND PP.SequenceID = TS.SequenceID
	AND TS.ProgramID='@ProgramID'
";
            sql = DBHandlingUtil.SqlMake(sql, ht);

            using (var result = _accessor.Select(sql))
            {
                while (result.Read())
                {
                    componentId = result.GetValue(0).ToString();
                    break;
                }
            }
            if (string.IsNullOrEmpty(componentId))
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            return ret;
        }

        // VS9R3.02.04_6 キー項目なので、以下2件をToolSetup_BMF、ToolSetup_IGSからToolSetupに移動 Start
        /// <summary>
        ///  ドキュメント数とツールセット数の合計が１０を超えていないかを見る
        ///  webbrowserで表示されていないときに、すでにツールセットと同じ名前のファイルが登録されているかを確認しているはず。
        /// QUERY-ID=QR12164
        /// </summary>
        public int GetCountBMFandToolSetup(string componentID)
        {
            int iCount = -1;
            var ht = new Hashtable();
            ht.Clear();
            ht.Add("@ComponentID", componentID);

            // Adds two single-row counts: BMF documents with the listed Type owned by the
            // component, and all its ToolSetup rows. Example: 2 BMF documents and 3 tool setups
            // give 5.
            var sql = @"
SELECT
    (DC.DC_count + TS.TS_count) as Total_count
FROM
    (SELECT
        count (*) as DC_count
    FROM
        Documents
    WHERE
        Documents.OwnerID = '@ComponentID' AND
        Documents.Type = '12000' AND
        Documents.Name like '%BMF'
    ) as DC,
    (SELECT
        count (*) as TS_count
    FROM
        ToolSetup
    WHERE
        ToolSetup.ComponentID = '@ComponentID'
    ) as TS
";
            sql = DBHandlingUtil.SqlMake(sql, ht);
            using (var result = _accessor.Select(sql))
            {
                while (result.Read())
                {
                    // -1 is returned when no row comes back or the total does not parse as an int,
                    // so callers can tell a failed count from a real 0.
                    if (int.TryParse(result.GetValue("Total_count").ToString(), out iCount))
                    {
                        break;
                    }
                    iCount = -1;
                    break;
                }
            }
            return iCount;
        }
        // VS9R3.02.04_6 キー項目なので、以下2件をToolSetup_BMF、ToolSetup_IGSからToolSetupに移動 End

        /// <summary>
        /// ドキュメント数とツールセット数の合計が１０を超えていないかを見る
        /// QUERY-ID=QR12165
        /// </summary>
        /// <param name="componentID">旧ツールセットのid</param>
        /// <param name="machineName">新ツールセットのmachineName</param>
        public int GetCountBMFandToolSetupWithoutMachine(string componentID, string machineName)
        {
            int iCount = -1;
            var ht = new Hashtable();
            ht.Clear();
            ht.Add("@ComponentID", componentID);
            ht.Add("@MachineName", machineName);

            // Counts BMF and IGA documents with their listed types, plus the component's tool
            // setups whose PartProcessing MachineName differs from machineName; rows with a NULL
            // MachineName fail the NOT comparison and are not counted.
            var sql = @"
SELECT
    (DC.DC_count + TS.TS_count) as Total_count
FROM
    (SELECT
        count (*) as DC_count
    FROM
        Documents
    WHERE
        Documents.OwnerID = '@ComponentID' AND
        (
            (Documents.Type = '12000' AND
            Documents.Name like '%BMF')
            OR
            (Documents.Type = '12001' AND
            Documents.Name like '%IGA')
        )

    ) as DC,
    (SELECT
        count (*) as TS_count
    FROM
        PartProcessing,
        ToolSetup
    WHERE
        PartProcessing.ComponentID = ToolSetup.ComponentID AND
        PartProcessing.ProcessID = ToolSetup.ProcessID AND
        PartProcessing.SequenceID = ToolSetup.SequenceID AND
        ToolSetup.ComponentID = '@ComponentID' AND
        (NOT PartProcessing.MachineName = '@MachineName')
    ) as TS
";
            sql = DBHandlingUtil.SqlMake(sql, ht);

            using (var result = _accessor.Select(sql))
            {
                while (result.Read())
                {
                    if (int.TryParse(result.GetValue("Total_count").ToString(), out iCount))
                    {
                        break;
                    }
                    iCount = -1;
                    break;
                }
            }
            return iCount;
        }


        /// <summary>
        /// QUERY-ID=QR12532
        /// </summary>
        public VSDDDataReader GetRelatedProgram(string programId, bool disabled)
        {
            //引数で指定された構成要素が持つ、SDDか、紐付いているSEM(SM)のプログラムを抽出します。
            //すでに削除済みのSDDからSEMを探すことは不可能です。
            //    ProgramIDから引っかかるコンポーネントを探し、そのComponentIDからSEMを探します。
            //    SEMのサブなら、SEMのComponentIDRelatedIDから親を探します。

            //SDDの場合は、与えられたProcessIDのInstanceNameがCurrentInstanceFlgが１である必要があります。
            //**SDDであればProcessNameは抽出対象となりませんのでこの処理で可能です**

            var ht = new Hashtable();
            // Only one placeholder is filled, and it sits inside quotes within IN, so exactly one
            // program id is matched.
            ht.Add("@ProgramId", programId);

            // CTrg is the target program's own component, process and tool setup rows. Each is
            // joined to related rows when the target is SDD or SDD-B and the related component's
            // RelatedID points at it, or when the target is SEM or SM and its RelatedID points at
            // the related component, always with the same ProcessName and MachineName.
            var sql = new StringBuilder();
            // VS9R3.10LT_8 変更 2016/04/20 Start
            sql.Append(@"
SELECT
	CTrg.ComponentID AS TrgtComponentId,
	CTrg.Type AS TrgtType,
	CTrg.ProgramID AS TrgtProgramId,
	CRltd.ComponentID AS RltdComponentId,
	CRltd.Type AS RltdType,
	TSR.ProgramID as RltdProgramId,
	CRltd.RelatedID,
	CRltd.Name,
	CRltd.Type,
	PIR.InstanceName,
	PIR.CurrentInstanceFlg,
	PPR.ProcessName,
	PPR.MachineName,
	TSR.ProgramName
FROM
	(
		(
			( 
				(
					Components CRltd
					INNER JOIN ProcessInstance PIR
						ON CRltd.ComponentID=PIR.ComponentID
				)
				INNER JOIN PartProcessing PPR
					ON PIR.ComponentID=PPR.ComponentID
					AND PIR.ProcessID=PPR.ProcessID
			)
			INNER JOIN ToolSetup TSR
				ON PPR.ComponentID=TSR.ComponentID
				AND PPR.ProcessID=TSR.ProcessID
				AND PPR.SequenceID=TSR.SequenceID
		)
		INNER JOIN 
		(
			SELECT
				C.ComponentID,
				C.Name,
				C.Type,
				C.RelatedID,
				PI.InstanceName,
				PI.CurrentInstanceFlg,
				PP.ProcessName,
				PP.MachineName,
				TS.ProgramName,
				TS.ProgramID
			FROM
				(
					(
						(
							Components C
							INNER JOIN ProcessInstance PI
								ON C.ComponentID=PI.ComponentID
						)
						INNER JOIN PartProcessing PP
							ON PI.ComponentID=PP.ComponentID
							AND PI.ProcessID=PP.ProcessID
					)
					INNER JOIN ToolSetup TS
						ON PP.ComponentID=TS.ComponentID
						AND PP.ProcessID=TS.ProcessID
						AND PP.SequenceID=TS.SequenceID
				)
			WHERE TS.ProgramID IN ('@ProgramId')
		) AS CTrg
			ON
				(
					(CTrg.Type IN ('SDD','SDD-B') AND CTrg.ComponentID=CRltd.RelatedID)
					OR
					(CTrg.Type IN ('SEM','SM') AND CTrg.RelatedID=CRltd.ComponentID)
				)
				AND CTrg.ProcessName=PPR.ProcessName
				AND CTrg.MachineName=PPR.MachineName
		)
");
            // VS9R3.10LT_8 変更 2016/04/20 End

            if (disabled)
            {
                // With disabled set, related rows of an SDD or SDD-B target are kept only when
                // their instance's CurrentInstanceFlg is '1', while rows for other target types
                // pass unfiltered.
                sql.Append(@"
WHERE
	(CTrg.Type IN ('SDD','SDD-B') AND PIR.CurrentInstanceFlg='1')
	OR
	CTrg.Type NOT IN ('SDD','SDD-B') 	
");
            }

            var strSql = sql.ToString();
            strSql = DBHandlingUtil.SqlMake(strSql, ht);

            return _accessor.Select(strSql);
        }

        /// <summary>
        ///  VS9R3.10LT_8 表裏・回転角度判定定義変更対応 2016/04/12 Start
        /// </summary>
        public VSDDDataReader GetDisabledPrograms()
        {
            // Lists every program with ProgramDisabled = 1 together with its component, instance
            // and process names; only programs that have all three joined rows appear.
            var sql = @"
SELECT
	C.ComponentID,
	C.Name,
	C.Type,
	C.RelatedID,
	PI.InstanceName,
	PI.CurrentInstanceFlg,
	PP.ProcessName,
	PP.MachineName,
	TS.ProgramName,
	TS.ProgramID
FROM
	( 
		(
			Components C
			INNER JOIN ProcessInstance PI
				ON C.ComponentID=PI.ComponentID
		)
		INNER JOIN PartProcessing PP
			ON PI.ComponentID=PP.ComponentID
			AND PI.ProcessID=PP.ProcessID
	)
	INNER JOIN ToolSetup TS
		ON PP.ComponentID=TS.ComponentID
		AND PP.ProcessID=TS.ProcessID
		AND PP.SequenceID=TS.SequenceID
WHERE 
	TS.ProgramDisabled=1
";
            return _accessor.Select(sql);
        }
        //  VS9R3.10LT_8 表裏・回転角度判定定義変更対応 2016/04/12 End

        // VS9R3.10LT_10設定同期時表裏、回転角度更新対応 Start
        /// <summary>
        /// 　ToolSetup.ProgramStatus更新対象データの取得 
        /// </summary>
        public VSDDDataReader GetTargetProgramRecord(string componentId, string instanceName, string assySetupName, string processName, string machineName, string programName)
        {
            // Values go through the accessor's dictionary overload rather than SqlMake, so the
            // placeholders below are written without quotes.
            var ht = new Dictionary<string, object>();
            ht.Add("@ComponentID", componentId);
            ht.Add("@InstanceName", instanceName);
            ht.Add("@AssySetupName", assySetupName);
            ht.Add("@ProcessName", processName);
            ht.Add("@MachineName", machineName);
            ht.Add("@ProgramName", programName);

            // All six filters are equality tests, so a null argument such as assySetupName matches
            // no rows rather than acting as a wildcard.
            string sql = "SELECT\r\n" +
                "    ToolSetup.ComponentID,\r\n" +
                "    ToolSetup.ProcessID,\r\n" +
                "    ToolSetup.SequenceID,\r\n" +
                "    ToolSetup.NodeName,\r\n" +
                "    ToolSetup.ProgramStatus\r\n" +
                "FROM\r\n" +
                "    (\r\n" +
                "        ProcessInstance\r\n" +
                "        INNER JOIN\r\n" +
                "            PartProcessing\r\n" +
                "        ON  ProcessInstance.ComponentID = PartProcessing.ComponentID\r\n" +
                "        AND ProcessInstance.ProcessID = PartProcessing.ProcessID\r\n" +
                "    )\r\n" +
                "    INNER JOIN\r\n" +
                "        ToolSetup\r\n" +
                "    ON  PartProcessing.SequenceID = ToolSetup.SequenceID\r\n" +
                "    AND PartProcessing.ComponentID = ToolSetup.ComponentID\r\n" +
                "    AND PartProcessing.ProcessID = ToolSetup.ProcessID\r\n" +
                "WHERE\r\n" +
                "    ProcessInstance.ComponentID = @ComponentID\r\n" +
                "AND ProcessInstance.InstanceName = @InstanceName\r\n" +
                "AND PartProcessing.AssySetupName = @AssySetupName\r\n" +
                "AND PartProcessing.ProcessName = @ProcessName\r\n" +
                "AND PartProcessing.MachineName = @MachineName\r\n" +
                "AND ToolSetup.ProgramName = @ProgramName\r\n" + ";";

            return _accessor.Select(sql, ht);
        }

        /// <summary>
        /// 　該当名のプログラムのProgramStatus項目をクリア
        /// </summary>
        public int SetTargetProgramRecord(string componentId, string ProcessID, string SequenceID, string NodeName, int setType)
        {

            // setType is stored as an int and written into ProgramStatus; the four key columns
            // pick out a single tool setup row.
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@SetType", setType);
            ht.Add("@ComponentID", componentId);
            ht.Add("@ProcessID", ProcessID);
            ht.Add("@SequenceID", SequenceID);
            ht.Add("@NodeName", NodeName);
            string sql = "UPDATE  " + "\r\n\tToolSetup" + "\r\nSET" + "\r\n\tToolSetup.ProgramStatus = @SetType" +
                "\r\nWHERE" + "\r\n    ComponentID = @ComponentID" + "\r\n    and" + "\r\n    ProcessID = @ProcessID" + "\r\n    and" + "\r\n    SequenceID = @SequenceID" + "\r\n    and" + "\r\n    NodeName = @NodeName" + "\r\n;";

            return _accessor.Update(sql, ht);
        }
        // VS9R3.10LT_10設定同期時表裏、回転角度更新対応 End

        // VS9R3.10LT_8 表裏・回転機能向上 Start
        /// <summary>
        ///  VS9R3.10LT_8 表裏・回転角度判定定義変更対応 2016/04/12 Start
        ///  (ToolSetup.ProgramDisabled)無効な（"1"を設定されている）データを有効へ
        /// </summary>
        public int UpdateProgramDisabledFlgToEnable()
        {
            // Clears the disabled flag on every row at once; the empty dictionary is passed only
            // to use the parameterised Update overload.
            var sql = "UPDATE ToolSetup SET ProgramDisabled = 0 WHERE ProgramDisabled = 1;";
            var ht = new Dictionary<string, object>();
            return _accessor.Update(sql, ht);
        }
        //  VS9R3.10LT_8 表裏・回転角度判定定義変更対応 2016/04/12 End
        // VS9R3.10LT_8 表裏・回転機能向上 End

        // VS9R3.10LT_16 ベンドスケジュールに登録可能なプログラム判定機能対応 Start
        /// <summary>
        /// ベンドスケジュールに登録する部品名でプログラムを特定する
        /// </summary>
        public VSDDDataReader SelectDuplicatePartNameToRegistBendSchedule(Hashtable selectKeys)
        {
            // Although these are left joins, the WHERE tests on PP.Category and PP.MachineName
            // drop rows that have no PartProcessing match. Ordering by type, then newest component
            // write, then newest tool setup update puts the most recent candidate of each type
            // first.
            String sql = @"
SELECT
	CC.ComponentID,
    CC.Name AS Name,
    CC.Type AS Type,
	CC.LastWriteTime,
    CA.ComponentID AS PrntId,
    CA.Name AS PrntName,
    CA.Type AS PrntType,
	PS.InstanceName,
	PP.Category,
	PP.MachineName,
	TS.ProgramID,
	TS.UpdateTime,
    TS.ProgramName
FROM
(
	(
		(
			Components CC	
			LEFT JOIN Components CA
			ON CC.ParentID=CA.ComponentID
		)
		LEFT JOIN ProcessInstance PS
		ON CC.ComponentID=PS.ComponentID
	)
	LEFT JOIN PartProcessing PP
	ON PS.ComponentID=PP.ComponentID
		AND PS.ProcessID=PP.ProcessID
)
LEFT JOIN ToolSetup TS
ON PP.ComponentID=TS.ComponentID
	AND PP.ProcessID=TS.ProcessID
	AND PP.SequenceID=TS.SequenceID
WHERE
	CC.TYPE IN ('SEM','SM','SDD','SDD-B')
	AND (CC.RecycleBinFlg=0 OR CC.RecycleBinFlg IS NULL)
	AND PP.Category='Bending'
	AND	CC.Name='@PartName'
	AND PP.MachineName='@MachineName'
ORDER BY
	CC.Type,
	CC.LastWriteTime DESC,
	TS.UpdateTime DESC
";

            // selectKeys must supply '@PartName' and '@MachineName'; components in the recycle bin
            // (flag not 0 and not NULL) are excluded.
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// 引数で受取ったコンポーネントIDのプログラムの有効／無効をフラグ更新する。
        /// </summary>
        /// <param name="componentIds">コンポーネントID</param>
        /// <param name="disabled">無効にするなら 1 / 有効なら 0</param>
        public int UpdateProcessingDisabled(string componentIds, string disabled)
        {
            // Both arguments are interpolated as raw text: disabled should be 1 or 0, and
            // componentIds must already be a valid IN list. Only programs whose PartProcessing
            // category is Bending or Blanking change.
            string sql = $@"
UPDATE ToolSetup SET ProgramDisabled={disabled} WHERE ProgramID IN
(
	SELECT
		TS.ProgramID
	FROM
		ToolSetup TS LEFT JOIN
		PartProcessing PP
		ON TS.ComponentID=PP.ComponentID
			AND TS.ProcessID=PP.ProcessID
			AND TS.SequenceID=PP.SequenceID
	WHERE TS.ComponentID IN(
{componentIds}
	)
	AND
	(
		PP.Category='Bending' OR PP.Category='Blanking'
	)
)";
            return _accessor.Update(sql);
        }

        /// <summary>
        /// 引数で受取ったコンポーネントIDのプログラムが不正名称か
        /// </summary>
        /// <param name="selectKeys"></param>
        /// <returns></returns>
        public VSDDDataReader SelectDisableProgramCount(Hashtable selectKeys)
        {
            // Returns one row with Cnt, the number of the component's tool setups flagged
            // disabled; selectKeys must supply '@ComponentId'.
            string sql = @"
SELECT COUNT(*) AS Cnt
FROM ToolSetup
WHERE
    ComponentID='@ComponentId'
    AND ProgramDisabled=1
";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// 引数で受取ったコンポーネントIDのプログラムが不正名称か
        /// </summary>
        /// <param name="componentIDList">
        /// </param>
        /// <returns></returns>
        public VSDDDataReader SelectDisableProgramCount(List<string> componentIDList)
        {
            // Each id gets its own numbered placeholder. Example: two ids give "IN (@componentID0,
            // @componentID1)" with both keys in selectKeys; an empty list gives "IN ()".
            var selectKeys = new Dictionary<string, object>();

            var sql = new StringBuilder();
            sql.AppendLine();
            sql.AppendLine("SELECT COUNT(*) AS Cnt");
            sql.AppendLine("FROM ToolSetup");
            sql.AppendLine("WHERE");

            sql.Append("    ComponentID IN (");
            var isFirst = true;
            var loopCount = 0;
            foreach (var componentID in componentIDList)
            {
                if (isFirst == false)
                {
                    sql.Append(", ");
                }
                sql.Append("@componentID");
                sql.Append(loopCount);

                selectKeys.Add(string.Format("@componentID{0}", loopCount), string.Format("{0}", componentID));

                isFirst = false;
                loopCount += 1;
            }
            sql.Append(")");

            sql.AppendLine("AND ProgramDisabled = 1");

            // The counts of all listed components are added into one Cnt value.
            return _accessor.Select(sql.ToString(), selectKeys);
        }
        // VS9R3.10LT_16 ベンドスケジュールに登録可能なプログラム判定機能対応 End

        /// <summary>
        /// 「差分全展開」でコンポーネント名を変更した時のプログラム名を更新する処理
        /// </summary>
        /// <param name="programId"></param>
        /// <param name="newNodeName"></param>
        /// <param name="newProgramName"></param>
        public int UpdateNodeName(string programId, string newNodeName, string newProgramName)
        {
            // Returns 0 without touching the database when there is nothing to set.
            if (string.IsNullOrEmpty(newNodeName) && string.IsNullOrEmpty(newProgramName))
            {
                return 0;
            }

            // All three parameters are added even when one of the names is empty, though the SET
            // text below refers only to the ones present.
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@NodeName", newNodeName);
            param.Add("@ProgramName", newProgramName);
            param.Add("@ProgramID", programId);

            // Example: only newProgramName given makes strSet "ProgramName = @ProgramName"; both
            // given joins the two with a comma.
            var strSet = string.Empty;
            if (!string.IsNullOrEmpty(newNodeName))
            {
                strSet += "NodeName = @NodeName";
            }
            if (!string.IsNullOrEmpty(newProgramName))
            {
                if (!string.IsNullOrEmpty(strSet))
                {
                    strSet += ",";
                }
                strSet += "ProgramName = @ProgramName";
            }

            string sql = @"
UPDATE
    ToolSetup
SET
{0}
WHERE
    ProgramID = @ProgramID";
            sql = string.Format(sql, strSet);

            return _accessor.Update(sql, param);
        }

        /// <summary>
        /// ToolSetupテーブルから、LayoutName が入っているデータの一覧を返却
        /// </summary>
        public VSDDDataReader GetLayoutNameList()
        {
            var sql = new StringBuilder();
            sql.AppendLine("SELECT ComponentID, ProgramID, LayoutName");
            sql.AppendLine("FROM ToolSetup");
            // The <> '' test also leaves out NULL LayoutName rows, since a comparison with NULL is
            // not true.
            sql.AppendLine("WHERE LayoutName <> '' ");
            return _accessor.Select(sql.ToString());
        }

        /// <summary>
        /// 引数のプログラムIDからプログラムの配置に必要な情報を返却する。
        /// </summary>
        /// <param name="programId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectProgramKeysByProgramId(string programId)
        {
            // Left joins keep the ToolSetup row even when no PartProcessing or ProcessInstance row
            // matches, in which case those columns come back null.
            string sql = @"
SELECT
    PI.ComponentID
    ,PI.InstanceName
    ,PP.ProcessName
    ,PP.MachineName
    ,PP.AssySetupName
    ,TS.ProgramName
    ,TS.LayoutName
    ,TS.NodeName
    ,TS.ProgramID
    ,TS.Line
From
    (
        ToolSetup AS TS LEFT JOIN PartProcessing AS PP 
        ON TS.ComponentID=PP.ComponentID AND TS.ProcessID=PP.ProcessID AND TS.SequenceID=PP.SequenceID
    ) LEFT JOIN ProcessInstance AS PI ON
    TS.ComponentID=PI.ComponentID AND TS.ProcessID=PI.ProcessID
WHERE TS.ProgramID=@ProgramId";
            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("@ProgramId", programId);
            return _accessor.Select(sql, ht);
        }

        /// <summary>
        /// QUERY-ID=QR18251
        /// </summary>
        /// <param name="componentID">componentID</param>
        public int UpdateProgramNameFromComponentName(string componentID)
        {
            // Copies each SDD or SDD-B component's Name into ProgramName for all its tool setup
            // rows; components of other types are left untouched.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE ToolSetup ");
            sql.AppendLine("INNER JOIN Components ");
            sql.AppendLine("ON ToolSetup.ComponentID = Components.ComponentID ");
            sql.AppendLine("SET ToolSetup.ProgramName = Components.Name ");
            sql.AppendLine("WHERE ToolSetup.ComponentID = @ComponentID ");
            sql.AppendLine("AND Components.Type IN ('SDD', 'SDD-B') ");
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@ComponentID", componentID);
            return _accessor.Update(sql.ToString(), param);
        }

        /// <summary>
        /// QUERY-ID=QR18271
        /// </summary>
        /// <param name="componentID">componentID</param>
        public List<string> SelectProgramIdsFromComponentID(string componentID)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT ProgramID ")
                .Append("FROM ToolSetup ")
                .Append("WHERE ComponentID = @ComponentID ");
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("componentID", componentID);
            // Returns null, not an empty list, when the component has no tool setup rows; the list
            // is created on the first row read.
            List<string> programIds = null;

            using (VSDDDataReader reader = _accessor.Select(sql.ToString(), param))
            {
                while (reader.Read())
                {
                    if (programIds == null)
                    {
                        programIds = new List<string>();
                    }

                    programIds.Add(reader.GetString("ProgramID"));
                }
            }

            return programIds;
        }
    }
}
