/*
 * Builds SQL Server statements against the ToolSetup table and runs them through the
 * SqlServerAccessor handed to the constructor. Many queries also join PartProcessing,
 * ProcessInstance, Components, Documents or the folder and component path tables. Many statements
 * are text templates whose '@Name' placeholders are filled from a Hashtable by
 * DBHandlingUtil.SqlMake. Others pass a dictionary of bare @ names to the accessor along with the
 * SQL, and the dictionary-driven Update and Insert write the literals themselves. Methods that
 * return a VSDDDataReader leave it open for the caller to dispose, while the boolean, count and
 * list helpers read and dispose their reader internally. The accessor field and a class-wide
 * logger are the only state the methods share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// Implements IDbToolSetup and IDbHandling over a single SqlServerAccessor. Every query and
    /// command in the class goes through that one field, so it must hold an accessor before any
    /// method is called.
    /// </summary>
    public class SqlServerToolSetup : IDbToolSetup, IDbHandling
    {
        #region Private Member

        /// <summary>
        /// Class-wide logger named after this type. SelectToolSetupByKeys uses it for debug
        /// tracing, and DoUpdateToolSetupInner uses it to record the values it writes.
        /// </summary>
        private static readonly log4net.ILog log =
                    log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        public SqlServerToolSetup(SqlServerAccessor accessor)
        {
            this._accessor = accessor;
        }

        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get
            {
                return this._accessor;
            }
            set
            {
                // The setter casts to SqlServerAccessor, so assigning any other IDbAccessor
                // implementation throws InvalidCastException. A null reference passes the cast and
                // is stored.
                this._accessor = (SqlServerAccessor)value;
            }
        }

        /// <summary>
        /// ToolSetup削除
        /// </summary>
        /// <param name="componentIds">コンポーネントIDリスト</param>
        /// <param name="withoutRobot">ロボット曲げの場合はtrue</param>
        /// <param name="notLoadWeldProgramFromSem">SEMからロードした溶接プログラムの場合はfalse</param>
        /// <returns>更新件数</returns>
        public int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem)
        {
            // The INNER JOIN to PartProcessing on SequenceID, ProcessID and ComponentID limits
            // deletion to ToolSetup rows that have a matching processing row. ToolSetup rows of
            // the same components without such a row are kept, and the optional filters below test
            // PartProcessing columns through the alias PP.
            StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.Append(@"
DELETE ToolSetup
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

            // DBHandlingUtil.createQueryIn turns the list into the body of the IN clause; the
            // closing parenthesis is appended separately on the next lines.
            string idsIn = DBHandlingUtil.createQueryIn(componentIds);
            sqlBuilder.Append(idsIn);
            sqlBuilder.Append(")");

            if (withoutRobot)
            {
                // The explicit IS NULL branch keeps rows whose ProcessType is NULL in the
                // deletion. In SQL, NULL <> 'RobotBending' evaluates to unknown, not true, so
                // without that branch those rows would not be deleted either.
                sqlBuilder.Append(@"
AND ((PP.ProcessType <> 'RobotBending') or (PP.ProcessType IS NULL))
");
            }

            if (notLoadWeldProgramFromSem)
            {
                // No IS NULL alternative is given here, so rows with a NULL Category are left in
                // place along with the Welding rows.
                sqlBuilder.Append(@"
AND PP.Category <> 'Welding'
");
            }

            string sql = sqlBuilder.ToString();
            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// componentIds is appended verbatim between the parentheses, so the caller must pass a
        /// ready SQL list with its own quoting and commas. The caller owns the returned reader.
        /// </summary>
        public VSDDDataReader SelectProgramIdsByComponentIds(string componentIds)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append(@"
    SELECT PROGRAMID 
FROM TOOLSETUP
WHERE COMPONENTID IN (");
            sqlBuilder.Append(componentIds);
            sqlBuilder.Append(")");

            string sql = sqlBuilder.ToString();
            return this._accessor.Select(sql);
        }

        public int DeleteForToolSetupFolder(Hashtable dbKey)
        {
            string sql = @"
delete from ToolSetup where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// Deletes ToolSetup rows of the components whose ParentID is a LeafID of the folder's
        /// FolderPaths entries. These are the components that the Hop &gt; 0 query in
        /// DeleteForToolSetupFolder skips.
        /// </summary>
        public int DeleteForToolSetupFolderTop(Hashtable dbKey)
        {
            string sql = @"
delete from ToolSetup where
ComponentID in (
  select C.ComponentID
  from FolderPaths as FP, Components as C
  where FP.NodeID = '@folderId'
  and FP.LeafID = C.ParentID)";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return this._accessor.Delete(sql);
        }

        public VSDDDataReader SelectToolSetupByProgramId(Hashtable selKey)
        {
            string sql = @"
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
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// Select ToolSetup Information In DB
        /// </summary>
        /// <param name="realComponentId">Real component ID</param>
        /// <param name="keys">Program identification key</param>
        /// <param name="assySetupName">Process name of assembly parts</param>
        /// <returns></returns>
        public IList<IDictionary<string, string>> SelectToolSetupByKeys(string realComponentId, IProgramKeys keys, string assySetupName)
        {
            // keys is dereferenced for several placeholders below, so a null is rejected before
            // any SQL is built. A null or empty assySetupName simply leaves its clause out.
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            log.DebugFormat("Before selectToolSetupByKeys();");

            // The try/finally only guarantees that the closing debug line is logged when the query
            // or the row mapping throws; the exception still reaches the caller.
            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                // Every key part must match exactly. InstanceName is compared as an N'' Unicode
                // literal, while the others use plain literals. The SELECT column order matters,
                // because the mapping loop below reads four columns by ordinal position.
                sqlBuilder.Append(@"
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
	PI.InstanceName = N'@InstanceName' AND
	PP.ProcessName = '@ProcessName' AND
	PP.MachineName = '@MachineName' AND
	TS.ProgramName = '@ProgramName' AND
	TS.LayoutName = '@LayoutName' AND
	TS.Line = '@Line' 
");

                // The NodeName filter is added only when the keys carry an AssignmentName, so an
                // empty assignment matches rows with any NodeName.
                if (!string.IsNullOrEmpty(keys.AssignmentName))
                {
                    sqlBuilder.Append(@"      
AND	TS.NodeName = '@NodeName'
");
                }

                // The AssySetupName filter likewise applies only when a non-empty name is passed.
                if (!string.IsNullOrEmpty(assySetupName))
                {
                    sqlBuilder.Append(@"      
AND	PP.AssySetupName = '@AssySetupName'
");
                }

                // make Hashtable for replace
                Hashtable selKey = new Hashtable();
                selKey.Clear();

                // All placeholders are registered even when their optional clause was not
                // appended. Hashtable accepts null values, so a null name does not throw here.
                selKey.Add("@ComponentId", realComponentId);
                selKey.Add("@InstanceName", keys.InstanceName);
                selKey.Add("@AssySetupName", assySetupName);
                selKey.Add("@ProcessName", keys.ProcessName);
                selKey.Add("@MachineName", keys.MachineName);
                selKey.Add("@ProgramName", keys.ProgramName);
                selKey.Add("@LayoutName", keys.LayoutName);
                selKey.Add("@NodeName", keys.AssignmentName);
                selKey.Add("@Line", keys.Line);

                string sql = sqlBuilder.ToString();
                sql = DBHandlingUtil.SqlMake(sql, selKey);

                var outList = new List<IDictionary<string, string>>();

                using (var vReader = this._accessor.Select(sql))
                {
                    var sValue = "";
                    while (vReader.Read())
                    {
                        var oItem = new Dictionary<string, string>();
                        // Builds one dictionary per row, keyed by each name in
                        // ComponentsConst.ToolSetupsColumNames and filled in that list's order.
                        // Dictionary.Add throws if the list holds the same name twice.
                        for (int i = 0; i < ComponentsConst.ToolSetupsColumNames.Count(); i++)
                        {
                            string colum = ComponentsConst.ToolSetupsColumNames[i];

                            // ProcessTimeInSeconds, CreationTime, UpdateTime and SetupNumber are
                            // read with GetValue at the ordinal stored in the matching ColumIndex
                            // constant, then converted with ToString. All other columns go through
                            // GetString by name. The ordinal reads give the right column only
                            // while those constants match the positions in the SELECT list above.
                            if (colum.CompareTo(ComponentsConst.ToolSetupsColumNames[ComponentsConst.ColumIndexToolSetupProcessTimeInSeconds]) == 0)
                            {
                                sValue = vReader.GetValue(ComponentsConst.ColumIndexToolSetupProcessTimeInSeconds).ToString();
                            }
                            else if (colum.CompareTo(ComponentsConst.ToolSetupsColumNames[ComponentsConst.ColumIndexToolSetupCreationTime]) == 0)
                            {
                                sValue = vReader.GetValue(ComponentsConst.ColumIndexToolSetupCreationTime).ToString();
                            }
                            else if (colum.CompareTo(ComponentsConst.ToolSetupsColumNames[ComponentsConst.ColumIndexToolSetupUpdateTime]) == 0)
                            {
                                sValue = vReader.GetValue(ComponentsConst.ColumIndexToolSetupUpdateTime).ToString();
                            }
                            else if (colum.CompareTo(ComponentsConst.ToolSetupsColumNames[ComponentsConst.ColumIndexToolSetupSetupNumber]) == 0)
                            {
                                sValue = vReader.GetValue(ComponentsConst.ColumIndexToolSetupSetupNumber).ToString();
                            }
                            else
                            {
                                sValue = vReader.GetString(colum);
                            }

                            oItem.Add(colum, sValue);
                        }

                        outList.Add(oItem);
                    }
                }

                // When no row matches, an empty list is returned, not null.
                return outList;
            }
            finally
            {
                log.Debug("After selectToolSetupByKeys();");
            }
        }

        /// <summary>
        /// Summarises all ToolSetup rows of a component into three codes, one each for Line,
        /// Obverse and RotationAngle. '1' means only the first group was seen, '2' only the second,
        /// '3' both, and null neither. For example, rows with Line '1' and '4' set both line flags,
        /// giving '3'.
        /// </summary>
        public IDictionary<string, string> GetLineInformationByComponentID(string componentId)
        {
            string outLine = null;
            string outObverse = null;
            string outRotationAngle = null;

            bool line1ExistFlg = false;
            bool line2ExistFlg = false;
            bool obverseTrueExistFlg = false;
            bool obverseFalseExistFlg = false;
            bool rotationAngle0ExistFlg = false;
            bool rotationAngle90ExistFlg = false;

            string sql = @"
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
            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@ComponentId", componentId);
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (var vReader = this._accessor.Select(sql))
            {
                while (vReader.Read())
                {
                    // Line①
                    string line = vReader.GetString("Line");
                    // Line values '1' and '3' count toward the first group, and '2' and '4' toward
                    // the second. Any other value, including null, sets neither flag.
                    if (string.Compare(line, "1", /*ignoreCase*/true) == 0 ||
                        string.Compare(line, "3", /*ignoreCase*/true) == 0)
                    {
                        line1ExistFlg = true;
                    }
                    else if (string.Compare(line, "2", /*ignoreCase*/true) == 0 ||
                             string.Compare(line, "4", /*ignoreCase*/true) == 0)
                    {
                        line2ExistFlg = true;
                    }

                    // 表②
                    string obverse = vReader.GetString("Obverse");
                    // Obverse is matched without regard to case, so 'True' and 'TRUE' both count;
                    // any other text is ignored.
                    if (string.Compare(obverse, "true", /*ignoreCase*/true) == 0)
                    {
                        obverseTrueExistFlg = true;
                    }
                    else if (string.Compare(obverse, "false", /*ignoreCase*/true) == 0)
                    {
                        obverseFalseExistFlg = true;
                    }

                    // 角度③
                    string rotationAngle = vReader.GetString("RotationAngle");
                    // Decimal forms are normalised first, so '90.000' compares equal to '90'. Only
                    // 0 and 90 are tracked, so a row at '180' or '270' changes neither angle flag.
                    // For example, rows '0.00' and '180.0' give outRotationAngle '1'.
                    rotationAngle = GetAngleString(rotationAngle); 
                    if (string.Compare(rotationAngle, "0", /*ignoreCase*/true) == 0)
                    {
                        rotationAngle0ExistFlg = true;
                    }
                    else if (string.Compare(rotationAngle, "90", /*ignoreCase*/true) == 0)
                    {
                        rotationAngle90ExistFlg = true;
                    }
                }
            }

            // Line①
            if (line1ExistFlg)
            {
                if (line2ExistFlg)
                {
                    outLine = "3";
                }
                else
                {
                    outLine = "1";
                }
            }
            else if (line2ExistFlg)
            {
                outLine = "2";
            }

            // 表②
            if (obverseTrueExistFlg)
            {
                if (obverseFalseExistFlg)
                {
                    outObverse = "3";
                }
                else
                {
                    outObverse = "1";
                }
            }
            else if (obverseFalseExistFlg)
            {
                outObverse = "2";
            }

            // 角度③
            if (rotationAngle0ExistFlg)
            {
                if (rotationAngle90ExistFlg)
                {
                    outRotationAngle = "3";
                }
                else
                {
                    outRotationAngle = "1";
                }
            }
            else if (rotationAngle90ExistFlg)
            {
                outRotationAngle = "2";
            }

            //return
            Dictionary<string, string> lineinformation = new Dictionary<string, string>();
            // The returned dictionary always has exactly the keys Line, Obverse and RotationAngle.
            // A value stays null where no row supplied a recognised value, so a component with no
            // ToolSetup rows gets all three null.
            lineinformation.Add("Line", outLine);
            lineinformation.Add("Obverse", outObverse);
            lineinformation.Add("RotationAngle", outRotationAngle);
            return lineinformation;
        }

        /// <summary>
        /// 角度を文字列で取得する
        /// </summary>
        /// <param name="value">変換前角度</param>
        /// <returns>変換後角度</returns>
        private string GetAngleString(string value)
        {
            // 小数点を含んでいないなら変換無しでそのまま返す
            if (!value.Contains('.'))
            {
                return value;
            }

            // 小数点を含んでいる場合には、小数点まで文字列で比較する
            // 0.0 / 0.00 / 0.000
            if (string.Compare(value, "0.0", /*ignoreCase*/true) == 0 ||
                string.Compare(value, "0.00", /*ignoreCase*/true) == 0 ||
                value.StartsWith("0.000"))
            {
                // Exact matches '0.0' and '0.00' and any value starting with '0.000' collapse to
                // '0', so '0.0001' also becomes '0'. Values such as '0.5' or '0.01' fall through
                // every check and are returned unchanged.
                return "0";
            }

            // 90.0 / 90.00 / 90.000
            if (string.Compare(value, "90.0", /*ignoreCase*/true) == 0 ||
                string.Compare(value, "90.00", /*ignoreCase*/true) == 0 ||
                value.StartsWith("90.000"))
            {
                // The 90, 180 and 270 checks follow the same pattern. A value like '90.5' or
                // '-90.0' matches none of them and is returned as given, which
                // GetLineInformationByComponentID then counts toward neither angle.
                return "90";
            }

            // 180.0 / 180.00 / 180.000
            if (string.Compare(value, "180.0", /*ignoreCase*/true) == 0 ||
                string.Compare(value, "180.00", /*ignoreCase*/true) == 0 ||
                value.StartsWith("180.000"))
            {
                return "180";
            }

            // 270.0 / 270.00 / 270.000
            if (string.Compare(value, "270.0", /*ignoreCase*/true) == 0 ||
                string.Compare(value, "270.00", /*ignoreCase*/true) == 0 ||
                value.StartsWith("270.000"))
            {
                return "270";
            }

            // ここに来た場合には、ありえない書式なので指定値のまま返す
            return value;
        }
        
        /// <summary>
        /// .SYPKドキュメントが存在するか？
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>true：存在する / false:存在しない</returns>
        public bool IsExistSYPKDocument(string componentId)
        {
            // Joins ToolSetup to the Documents owned by the component's program IDs, restricted to
            // three Type codes and to names ending in .SYPK. The result becomes true at the first
            // row with a non-empty DocumentID, and later rows are not read.
            bool isExist = false;

            // プログラム内から.SYPKドキュメントが存在するコンポーネントがあるか確認する
            string sql = @"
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
            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@ComponentId", componentId);
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (var vReader = this._accessor.Select(sql))
            {
                while (vReader.Read())
                {
                    // ドキュメントIDを取得
                    string docId = vReader.GetString("DocumentID");
                    if (!String.IsNullOrEmpty(docId))
                    {
                        isExist = true;
                        break;
                    }
                }
            }

            return isExist;
        }

        /// <summary>
        /// Fetches the rows matching the four-part key ComponentID, ProcessID, SequenceID and
        /// NodeName from selKey. It includes the material size, material name and comment columns
        /// that the other reads here omit, and the caller must dispose the returned reader.
        /// </summary>
        public VSDDDataReader Select(Hashtable selKey)
        {
            string sql = @"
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
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// Builds an UPDATE from the recognised entries of vals and ignores any other keys. Keys
        /// are compared after ToUpper and Trim, so ' linE ' is treated as LINE. The WHERE clause
        /// uses the five-part key when ComponentID, ProcessID, SequenceID, NodeName and Line are
        /// all non-null, and the ProgramID otherwise.
        /// </summary>
        public int DoUpdateToolSetupInner(string ProgramID, string ComponentID,
                                           string ProcessID, string SequenceID, string NodeName, string Line,
                                           Dictionary<string, string> vals)
        {
            if (vals == null)
            {
                throw new ArgumentNullException("vals");
            }

            StringBuilder sql = new StringBuilder();
            // sc receives the finished statement text. val accumulates a readable list of the
            // placeholder assignments, which is logged before execution.
            string sc = string.Empty;
            string val = string.Empty;

            Hashtable hstTable = new Hashtable();
            hstTable.Clear();

            //UPDATE TOOLSETUP SET
            sql.Append(@"
            UPDATE ToolSetup Set ");

            // flag counts the SET assignments written so far. Each case prefixes ', ' only when
            // one already exists, and a final count of zero stops the method before any SQL runs.
            int flag = 0;

            foreach (var item in vals)
            {
                switch (item.Key.ToUpper().Trim())
                {
                    case "MATERIALSIZEX":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" MaterialSizeX='@MatX'");
                        // Placeholders go into hstTable through Hashtable.Add. Two vals keys that
                        // differ only in case or surrounding spaces, such as 'MaterialSizeX' and
                        // 'materialsizex', reach the same case, and the second Add throws
                        // ArgumentException.
                        hstTable.Add("@MatX", item.Value);
                        flag++;

                        val += string.Format("\n@MatX={0}", item.Value);
                        break;
                    case "MATERIALSIZEY":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" MaterialSizeY='@MatY'");
                        hstTable.Add("@MatY", item.Value);
                        flag++;

                        val += string.Format("\n@MatY={0}", item.Value);
                        break;
                    case "PROGRAMCOMMENT":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        // ProgramComment is written as an N'' Unicode literal, unlike the other
                        // text columns in this method.
                        sql.Append(" ProgramComment=N'@ProgCom'");
                        hstTable.Add("@ProgCom", item.Value);
                        flag++;

                        val += string.Format("\n@ProgCom={0}", item.Value);
                        break;
                    case "MATERIALNAME":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" MaterialName='@MatName'");
                        hstTable.Add("@MatName", item.Value);
                        flag++;

                        val += string.Format("\n@MatName={0}", item.Value);
                        break;
                    case "PROCESSSTATUS":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        // ProcessStatus gets a fixed literal instead of a placeholder. 'true' in
                        // any casing writes 'True'; every other value, including an empty one,
                        // writes 'False'.
                        if (string.Compare(item.Value, "true", /*ignoreCase*/true) == 0)
                        {
                            sql.Append(" ProcessStatus='True' ");
                        }
                        else
                        {
                            sql.Append(" ProcessStatus='False' ");
                        }

                        flag++;
                        break;
                    case "SETUPFLG":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        // SetupFlg is written without quotes, so a non-empty value must already be
                        // valid SQL literal text such as a number; an empty value writes NULL.
                        // SetupNumber, ProgramStatus and ProgramDisabled below follow the same
                        // rule.
                        if (!String.IsNullOrEmpty(item.Value))
                        {
                            sql.Append(" SetupFlg=@SetupFlg");
                            hstTable.Add("@SetupFlg", item.Value);

                            val += string.Format("\n@SetupFlg={0}", item.Value);
                        }
                        else
                        {
                            sql.Append(" SetupFlg=null");

                            val += string.Format("\n@SetupFlg={0}", "null");
                        }

                        flag++;
                        break;
                    case "PROCESSTIMEINSECONDS":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        // Like SetupFlg, the value is unquoted and is inserted exactly as given.
                        sql.Append(" ProcessTimeInSeconds=@ProcessTime");
                        hstTable.Add("@ProcessTime", item.Value);
                        flag++;

                        val += string.Format("\n@ProcessTime={0}", item.Value);
                        break;
                    case "PUNCHNAME":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" PunchName='@PunchName'");
                        hstTable.Add("@PunchName", item.Value);
                        flag++;

                        val += string.Format("\n@PunchName={0}", item.Value);
                        break;
                    case "DIENAME":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" DieName='@DieName'");
                        hstTable.Add("@DieName", item.Value);
                        flag++;

                        val += string.Format("\n@DieName={0}", item.Value);
                        break;
                    case "SETUPNUMBER":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        if (!String.IsNullOrEmpty(item.Value))
                        {
                            sql.Append(" SetupNumber=@SetupNum");
                            hstTable.Add("@SetupNum", item.Value);

                            val += string.Format("\n@SetupNum={0}", item.Value);
                        }
                        else
                        {
                            sql.Append(" SetupNumber=null");

                            val += string.Format("\n@SetupNum={0}", "null");
                        }

                        flag++;
                        break;
                    case "GENERATOR":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" Generator='@Generator'");
                        hstTable.Add("@Generator", item.Value);
                        flag++;

                        val += string.Format("\n@Generator={0}", item.Value);
                        break;
                    case "ISMULTITOOLSETUPS":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" IsMultiToolSetups='@IsMultiToolSetups'");
                        hstTable.Add("@IsMultiToolSetups", item.Value);
                        flag++;

                        val += string.Format("\n@IsMultiToolSetups={0}", item.Value);
                        break;
                    case "MATERIALCODE":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        // MaterialCode is quoted when a value is given and set to NULL when empty,
                        // so clearing it stores NULL, not an empty string.
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            sql.Append(" MaterialCode='@MaterialCode'");
                            hstTable.Add("@MaterialCode", item.Value);
                            val += string.Format("\n@MaterialCode={0}", item.Value);
                        }
                        else
                        {
                            sql.Append(" MaterialCode=null");
                            val += string.Format("\n@MaterialCode={0}", "null");
                        }

                        flag++;
                        break;
                    case "OBVERSE":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" Obverse='@Obverse'");
                        hstTable.Add("@Obverse", item.Value);
                        flag++;

                        val += string.Format("\n@Obverse={0}", item.Value);
                        break;
                    case "ROTATIONANGLE":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" RotationAngle='@RotationAngle'");
                        hstTable.Add("@RotationAngle", item.Value);
                        flag++;

                        val += string.Format("\n@RotationAngle={0}", item.Value);
                        break;
                    // MARKINGライターからの更新日設定時Trueが渡されている
                    case "ISUPDATELASTWRITETIME":
                        // Only the exact text 'True', which is what bool.ToString produces,
                        // triggers this assignment. Lower-case 'true' and 'False' are both skipped
                        // without adding anything. UpdateTime then takes the database server's
                        // GETDATE().
                        if (!item.Value.Equals(true.ToString()))
                        {
                            // Trueではない場合は何もしない
                            break;
                        }

                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" UpdateTime=GETDATE()");
                        flag++;

                        val += string.Format("\n@UpdateTime=GETDATE()");
                        break;
                    case "PROGRAMSTATUS":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        if (!String.IsNullOrEmpty(item.Value))
                        {
                            sql.Append(" ProgramStatus=@ProgramStatus");
                            hstTable.Add("@ProgramStatus", item.Value);
                            val += string.Format("\n@ProgramStatus={0}", item.Value);
                        }
                        else
                        {
                            sql.Append(" ProgramStatus=null");
                            val += "\n@ProgramStatus=null";
                        }

                        flag++;
                        break;
                    case "PROGRAMDISABLED":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        if (!String.IsNullOrEmpty(item.Value))
                        {
                            sql.Append(" ProgramDisabled=@ProgramDisabled");
                            hstTable.Add("@ProgramDisabled", item.Value);
                            val += string.Format("\n@ProgramDisabled={0}", item.Value);
                        }
                        else
                        {
                            sql.Append(" ProgramDisabled=null");
                            val += "\n@ProgramDisabled=null";
                        }

                        flag++;
                        break;
                    case "LAYOUTNAME":
                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        // LayoutName is the one column here that an empty value clears to an empty
                        // string instead of NULL.
                        if (!String.IsNullOrEmpty(item.Value))
                        {
                            sql.Append(" LayoutName='@LayoutName'");
                            hstTable.Add("@LayoutName", item.Value);
                            val += string.Format("\n@LayoutName={0}", item.Value);
                        }
                        else
                        {
                            sql.Append(" LayoutName=''");
                            val += "\n@LayoutName=''";
                        }

                        flag++;
                        break;
                    case "ASSIGNMENTANGLE":
                        // An empty AssignmentAngle adds no assignment and leaves the stored angle
                        // unchanged; an empty LINE below is handled the same way.
                        if (string.IsNullOrEmpty(item.Value))
                        {
                            break;
                        }

                        if (flag > 0)
                        {
                            sql.Append(", ");
                        }

                        sql.Append(" AssignmentAngle='@AssignmentAngle'");
                        hstTable.Add("@AssignmentAngle", item.Value);
                        flag++;
                        val += string.Format("\n@AssignmentAngle={0}", item.Value);
                        break;
                    case "LINE":
                        if (!String.IsNullOrEmpty(item.Value))
                        {
                            if (flag > 0)
                            {
                                sql.Append(", ");
                            }

                            sql.Append(" LINE='@LINE'");
                            // The SET placeholder is '@LINE', while the WHERE clause uses '@Line'.
                            // Hashtable keys are case-sensitive by default, so both entries can
                            // sit in hstTable together.
                            hstTable.Add("@LINE", item.Value);
                            flag++;

                            val += string.Format("\n@LINE={0}", item.Value);
                        }
                        break;
                }
            }

            // Nothing was set, for example when vals held only an empty LINE or
            // ISUPDATELASTWRITETIME with 'False'. Returning -1 signals that no statement ran,
            // which differs from an update that matched zero rows.
            if (flag < 1)
            {
                return -1;
            }

            // Where 句の追加
            if (ComponentID != null &&
                ProcessID != null &&
                SequenceID != null &&
                NodeName != null &&
                Line != null)
            {
                // ComponentID is converted with Component.GetRealId before use as a key value; the
                // other four key parts are used as given.
                sql.Append(" WHERE ComponentID='@CompID' AND ProcessID='@ProcID' AND SequenceID='@SeqID' AND NodeName='@Node' AND Line='@Line'");

                val += string.Format("\n@CompID={0}\n@ProcID={1}\n@SeqID={2}\n@Node={3}\n@Line={4}\n",
                    Component.GetRealId(ComponentID), ProcessID, SequenceID, NodeName, Line);

                hstTable.Add("@CompID", Component.GetRealId(ComponentID));
                hstTable.Add("@ProcID", ProcessID);
                hstTable.Add("@SeqID", SequenceID);
                hstTable.Add("@Node", NodeName);
                hstTable.Add("@Line", Line);
            }
            else if (!string.IsNullOrEmpty(ProgramID))
            {
                // ProgramID is converted through IdUtil.GetRealProgramId in the same way. When
                // neither branch applies, hstTable holds only the SET placeholders and the UPDATE
                // carries no WHERE clause.
                sql.Append(" WHERE ProgramID='@ProgID'");

                hstTable.Add("@ProgID", Components.Persistences.IdUtil.GetRealProgramId(ProgramID));

                val += string.Format("\n@ProgID={0}\n", Components.Persistences.IdUtil.GetRealProgramId(ProgramID));
            }

            // Command make
            sc = sql.ToString();
            // The log lists placeholders and their values before substitution, so it shows the
            // requested changes, not the final SQL text.
            log.Info(val);

            // SQLServer용 실쿼리문
            // UPDATE 대상 DB에 적용했을때 실행되는 query이다.
            sc = DBHandlingUtil.SqlMake(sc, hstTable);

            // Write On
            return this._accessor.Update(sc);
        }

        /// <summary>
        /// Generic UPDATE from a column-to-value map that formats each value by its runtime type.
        /// Strings become N'' literals with single and double quotes doubled, and bool becomes
        /// 'True' or 'False'. DateTime becomes a quoted year/month/day hour:minute:second string,
        /// double uses the invariant culture, long and int are written bare, and null becomes NULL.
        /// Any other type, such as float or decimal, throws ArgumentException before any SQL runs.
        /// </summary>
        public int Update(PISearchCondition cond, Dictionary<string, object> values)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("UPDATE ToolSetup SET ");

            // UPDATE文のSET部分作成
            int cntSet = 0;
            foreach (var vc in values)
            {
                if (cntSet > 0)
                {
                    sqlBuilder.Append(",\r\n");
                }

                cntSet++;

                // 値がstring型だったら
                if (vc.Value is string)
                {
                    // ComponentIDの場合は、実IDに変換する
                    if (vc.Key.ToLower().Equals("componentid"))
                    {
                        // 末尾に付与した先頭が@の値を取り除いて返す
                        string val = Component.GetRealId((string)vc.Value);

                        // SQLServerのエスケープ文字は「'」
                        val = val.Replace(@"'", @"''");

                        // 二重引用符「"」は2つにする
                        val = val.Replace(@"""", @"""""");

                        sqlBuilder.Append(string.Format("{0}='{1}'", vc.Key, val));
                    }
                    else
                    {
                        // SQLServerのエスケープ文字は「'」
                        string val = (string)vc.Value;
                        val = val.Replace(@"'", @"''");

                        // 二重引用符「"」は2つにする
                        val = val.Replace(@"""", @"""""");

                        sqlBuilder.Append(string.Format("{0}=N'{1}'", vc.Key, val));
                    }
                }
                // 値がbool型だったら
                else if (vc.Value is bool)
                {
                    string val = null;
                    bool b = (bool)vc.Value;
                    if (b == true)
                    {
                        val = @"True";
                    }
                    else
                    {
                        val = @"False";
                    }

                    sqlBuilder.Append(string.Format("{0}='{1}'", vc.Key, val));
                }
                // 値がDateTime型だったら
                else if (vc.Value is DateTime)
                {
                    // Date and time parts are written without zero padding, and any fraction of a
                    // second is dropped.
                    DateTime dt = (DateTime)vc.Value;
                    // SQLServerの場合、日付は単一引用符で囲む
                    sqlBuilder.Append(string.Format("{0}='{1}/{2}/{3} {4}:{5}:{6}'",
                        vc.Key, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second));
                }
                // 値がdouble型だったら
                else if (vc.Value is double)
                {
                    // InvariantCulture keeps '.' as the decimal separator, so 1.5 is written as
                    // 1.5 even under a culture that would format it as 1,5.
                    sqlBuilder.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}={1}", vc.Key, vc.Value));
                }
                // 値がlong型だったら
                else if (vc.Value is long)
                {
                    sqlBuilder.Append(string.Format("{0}={1}", vc.Key, vc.Value));
                }
                // 値がint型だったら
                else if (vc.Value is int)
                {
                    sqlBuilder.Append(string.Format("{0}={1}", vc.Key, vc.Value));
                }

                else if (vc.Value == null)
                {
                    sqlBuilder.Append(string.Format("{0}={1}", vc.Key, "NULL"));
                }
                else
                {
                    throw new ArgumentException(string.Format("update value {0}/{1} is invalid.", vc.Key, vc.Value));
                }
            }

            //PISearchConditionの条件がnullじゃなかったらWHERE文を作成
            if (cond != null)
            {
                // WHERE文の作成
                sqlBuilder.Append(" WHERE ");

                // テーブル名設定
                Dictionary<string, string> tableNames = new Dictionary<string, string>();

                // Skipped entirely when cond is null, in which case the UPDATE has no WHERE and
                // applies to every row. The table map lets ParsePICondition resolve the ToolSetup
                // table name while it appends conditions to sqlBuilder.
                tableNames["ToolSetup"] = "ToolSetup";
                if (ParsePICondition.parsePICondition(cond, ref tableNames, ref sqlBuilder, ComponentsConst.ServerType.SqlServer) < 1)
                {
                    // Seven characters is exactly the length of the ' WHERE ' appended above (a
                    // space, five letters, a space), so a result below 1 strips that keyword off
                    // again.
                    sqlBuilder.Length = sqlBuilder.Length - 7;
                }
            }

            string sql = sqlBuilder.ToString();
            return this._accessor.Update(sql);
        }

        /// <summary>
        /// Builds the column list and the VALUES list in two parallel builders and adds commas to
        /// both at once, so positions stay aligned. Value formatting matches Update, except that
        /// integers are accepted only as long; an int falls through to the ArgumentException
        /// branch.
        /// </summary>
        public int Insert(Dictionary<string, object> values)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("INSERT INTO ToolSetup ");

            sqlBuilder.Append("(");
            //valuesの値を入れるところだから初期値は空
            StringBuilder sqlBuilderValue = new StringBuilder();

            int cntVal = 0;
            foreach (var vc in values)
            {
                // ProgramID / ProcessStatus は後で設定するため、指定値を無視する
                if (vc.Key.ToLower().Equals("programid") ||
                    vc.Key.ToLower().Equals("processstatus"))
                {
                    continue;
                }

                if (cntVal > 0)
                {
                    sqlBuilder.Append(",");
                    sqlBuilderValue.Append(",");
                }
                cntVal++;


                if (vc.Value is string)
                {
                    if (vc.Key.ToLower().Equals("componentid"))
                    {
                        sqlBuilder.Append(string.Format("{0}", vc.Key));

                        string value = Component.GetRealId((string)vc.Value);
                        value = value.Replace(@"'", @"''");
                        value = value.Replace(@"""", @"""""");
                        sqlBuilderValue.Append(string.Format("'{0}'", value));
                    }
                    else if (vc.Key.ToLower().Equals("programstatus") && string.IsNullOrEmpty(Convert.ToString(vc.Value)))
                    {
                        // A programstatus key holding an empty string stores NULL; any other
                        // programstatus text becomes an N'' literal.
                        sqlBuilder.Append(string.Format("{0}", vc.Key));
                        sqlBuilderValue.Append("null");
                    }
                    else
                    {
                        sqlBuilder.Append(string.Format("{0}", vc.Key));
                        string value = (string)vc.Value;

                        // SQLServerの場合、単一引用符「'」は2つにする
                        value = value.Replace(@"'", @"''");

                        // SQLServerの場合、二重引用符「"」は2つにする
                        value = value.Replace(@"""", @"""""");

                        sqlBuilderValue.Append(string.Format("N'{0}'", value));
                    }
                }
                else if (vc.Value is bool)
                {
                    // 文字列に変換
                    string val = null;
                    bool value = (bool)vc.Value;
                    if (value == true)
                    {
                        val = @"True";
                    }
                    else
                    {
                        val = @"False";
                    }
                    sqlBuilder.Append(string.Format("{0}", vc.Key));
                    // bool values are stored as the quoted strings 'True' and 'False', the same
                    // form DoUpdateToolSetupInner writes for ProcessStatus.
                    sqlBuilderValue.Append(string.Format("'{0}'", val));
                }
                else if (vc.Value is DateTime)
                {
                    sqlBuilder.Append(string.Format("{0}", vc.Key));

                    DateTime dt = (DateTime)vc.Value;

                    // SQLServerの場合、日付は単一引用符で囲む
                    sqlBuilderValue.Append(string.Format("'{0}/{1}/{2} {3}:{4}:{5}'",
                        dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second));
                }
                else if (vc.Value is double)
                {
                    sqlBuilder.Append(string.Format("{0}", vc.Key));
                    sqlBuilderValue.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", vc.Value));
                }
                else if (vc.Value is long)
                {
                    sqlBuilder.Append(string.Format("{0}", vc.Key));
                    sqlBuilderValue.Append(string.Format("{0}", vc.Value));
                }
                else if (vc.Value == null)
                {
                    sqlBuilder.Append(string.Format("{0}", vc.Key));
                    sqlBuilderValue.Append(string.Format("{0}", "NULL"));
                }
                else
                {
                    throw new ArgumentException(string.Format("insert value {0}/{1} is invalid.", vc.Key, vc.Value));
                }
            }

            // ProgramID and ProcessStatus are always appended. The separator check matters only
            // before ProgramID, because after cntVal++ the second comma is always added. With an
            // empty or fully skipped map, the row gets only these two columns.
            if (cntVal > 0)
            {
                sqlBuilder.Append(",");
                sqlBuilderValue.Append(",");
            }
            cntVal++;

            // 新規登録時はProgramID を作成して設定（プログラム識別キーに設定するため一意の値が必要）
            sqlBuilder.Append("ProgramID");
            // PIOperatorUtil.CreateProgramID is called once per insert. Quotes in its result are
            // doubled like any string value before it goes into a plain '' literal.
            var progid = PIOperatorUtil.CreateProgramID();

            // SQLServerのエスケープ文字は「'」
            progid = progid.Replace(@"'", @"''");

            // SQLServerの場合、二重引用符「"」は2つにする
            progid = progid.Replace(@"""", @"""""");

            sqlBuilderValue.Append(string.Format("'{0}'", progid));

            if (cntVal > 0)
            {
                sqlBuilder.Append(",");
                sqlBuilderValue.Append(",");
            }
            cntVal++;

            // ProcessStatus追加
            sqlBuilder.Append(string.Format("{0}", "ProcessStatus"));
            // New rows always start with ProcessStatus 'False', whatever value the caller passed.
            sqlBuilderValue.Append("'False'");

            // insert文を作っていく
            sqlBuilder.Append("\r\n) \r\nVALUES \r\n(");
            sqlBuilder.Append(sqlBuilderValue.ToString());
            sqlBuilder.Append(")");

            string sql = sqlBuilder.ToString();
            return this._accessor.Insert(sql);
        }

        /// <summary>
        /// Unlike Update, the WHERE keyword is appended before cond is examined, and cond is handed
        /// to ParsePICondition even when null. A result below 1 trims the seven-character ' WHERE '
        /// back off.
        /// </summary>
        public int Delete(PISearchCondition cond)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("DELETE FROM ToolSetup ");

            sqlBuilder.Append(" WHERE ");

            Dictionary<string, string> tableNames = new Dictionary<string, string>();
            tableNames["ToolSetup"] = "ToolSetup";

            if (ParsePICondition.parsePICondition(cond, ref tableNames, ref sqlBuilder, ComponentsConst.ServerType.SqlServer) < 1)
            {
                sqlBuilder.Length = sqlBuilder.Length - 7;
            }

            string sql = sqlBuilder.ToString();
            return this._accessor.Delete(sql);
        }

        public int DeleteByPrgmId(Hashtable selKey)
        {
            string sql = @"
DELETE FROM ToolSetup
WHERE 
ProgramID = '@ProgramID'
";
            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// The value read is ordinal 0 of SelectToolSetupByProgramId, which is the ComponentID
        /// column of the first matching row. An empty string means no row carries programId.
        /// </summary>
        public string FindProgramId(string programId)
        {
            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@ProgramID", programId);

            string outProgramId = string.Empty;

            // Only the first row is read; the using block disposes the reader whether a row was
            // found or not.
            using (VSDDDataReader reader = this.SelectToolSetupByProgramId(selKey))
            {
                // 1件でもあれば
                while (reader.Read())
                {
                    outProgramId = reader.GetValue(0).ToString();
                    break;
                }
            }

            return outProgramId;
        }

        /// <summary>
        ///  Get from ToolSetup's nodename
        /// </summary>
        /// <param name="selKey">Hashtable</param>
        /// <returns></returns>
        public VSDDDataReader GetTSNodeNameByComponentIdAndProcessIdAndSeqID(Hashtable selKey)
        {
            // Rows come back in descending NodeName order, so the first read yields the largest
            // NodeName for the '@ComponentID', '@ProcessID' and '@SequenceID' values in selKey.
            string sql = @"
SELECT NodeName
FROM ToolSetup
WHERE ComponentID = '@ComponentID' 
AND ProcessID = '@ProcessID'
AND SequenceID = '@SequenceID'
ORDER BY NodeName DESC
";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// プログラムの名前を変更する
        /// </summary>
        /// <param name="updateKey">コンポーネントIDと新しい名前</param>
        /// <returns>更新件数</returns>
        public int RenameProgram(Hashtable updateKey)
        {
            // Sets ProgramName on every ToolSetup row of the component, so all of its programs
            // share the new name. updateKey must be keyed exactly as the placeholders
            // '@programName' and '@componentId' are written.
            string sql = @"
UPDATE TOOLSETUP 
SET PROGRAMNAME='@programName'
WHERE
	COMPONENTID='@componentId'
";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// Update parent ToolSetup of last write
        /// </summary>
        /// <param name="updateKey"></param>
        /// <returns></returns>
        public int UpdateParentToolSetupLastWriteTime(Hashtable updateKey)
        {
            // Stamps UpdateTime on all rows of the program with the database server's GETDATE(),
            // not with a time supplied by the caller.
            string sql = @"
update ToolSetup set UpdateTime = GETDATE() where ProgramID = '@ProgramID'";

            sql = DBHandlingUtil.SqlMake(sql, updateKey);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// 指定されたコンポーネントがSDD(SDD-B)であるか?
        /// </summary>
        /// <param name="programId">対象コンポーネントのプログラムID</param>
        /// <returns>SDD(SDD-B)であった場合true、そうでない場合false</returns>
        public bool IsTypeSdd(string programId)
        {
            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@ProgramID", programId);

            string result = string.Empty;

            bool isSdd = false;

            // Returns true when any ToolSetup row of the program belongs to a component of Type
            // SDD or SDD-B. Only the first row is read, and the result reflects only whether it
            // yielded a non-empty value.
            string sql = @"
SELECT C.ComponentID
FROM Components C, ToolSetup TS 
WHERE
	(TYPE='SDD' OR TYPE='SDD-B')
	AND TS.ComponentID = C.ComponentID
	AND TS.ProgramID='@ProgramID'
";

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    result = reader.GetValue(0).ToString();
                    break;
                }
            }

            // 該当なし
            if (String.IsNullOrEmpty(result))
            {
                isSdd = false;
            }
            else // 該当あり
            {
                isSdd = true;
            }

            // trueかfalseを返す
            return isSdd;
        }

        /// <summary>
        /// プログラムの更新日を更新できるか
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <returns>更新できる場合true</returns>
        public bool CanUpdateProgramLastWriteTime(string programId)
        {
            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@ProgramID", programId);

            string result = string.Empty;

            bool canUpdate = false;

            // Same shape as IsTypeSdd, but a RobotBending process also qualifies. Because the join
            // goes through PartProcessing, ToolSetup rows without a matching processing row never
            // count.
            string sql = @"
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

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    result = reader.GetValue(0).ToString();
                    break;
                }
            }

            // 該当なし
            if (String.IsNullOrEmpty(result)) 
            {
                canUpdate = false;
            }
            else // 該当あり
            {
                canUpdate = true;
            }

            // trueかfalseを返す
            return canUpdate;
        }

        /// <summary>
        /// BMFファイルとToolSetupが登録されているか
        /// </summary>
        /// <param name="componentID"></param>
        /// <returns></returns>
        public int GetCountBMFandToolSetup(string componentID)
        {
            int count = -1;

            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@ComponentID", componentID);

            // Cross-joins two single-row count subqueries, so exactly one row comes back. The
            // first counts Documents owned by the component with Type '12000' and a name ending in
            // BMF; the second counts the component's ToolSetup rows. For example, one such
            // document and two ToolSetup rows give Total_count 3, and 0 means neither exists.
            string sql = @"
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

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    // TryParse sets count to 0 when it fails, so the else branch restores -1. -1
                    // also stays the result when no row is read at all.
                    if (Int32.TryParse(reader.GetValue("Total_count").ToString(), out count))
                    {
                        //Int32.TryParseで数値であったら成功
                        break;
                    }
                    else
                    {
                        // Int32.TryParseで数値以外
                        count = -1;
                        break;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Masterの情報表示時に、BMFファイルとToolSetupの登録を確認する
        /// </summary>
        /// <param name="componentID"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public int GetCountBMFandToolSetupWithoutMachine(string componentID, string machineName)
        {
            int count = -1;

            Hashtable selKey = new Hashtable();
            selKey.Clear();
            selKey.Add("@ComponentID", componentID);
            selKey.Add("@MachineName", machineName);

            // Also counts documents of Type '12001' whose name ends in IGA. Only ToolSetup rows
            // whose PartProcessing MachineName differs from machineName are counted; rows with a
            // NULL MachineName are excluded too, because NOT (NULL = value) is unknown.
            string sql = @"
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

            sql = DBHandlingUtil.SqlMake(sql, selKey);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    if (Int32.TryParse(reader.GetValue("Total_count").ToString(), out count))
                    {
                        //Int32.TryParseで数値であったら成功
                        break;
                    }
                    else
                    {
                        // Int32.TryParseで数値以外
                        count = -1;
                        break;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// 指定プログラムに関連するプログラムの情報を抽出する
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <param name="disabled">無効プログラムを含む場合はfalse</param>
        /// <returns>抽出結果</returns>
        public VSDDDataReader GetRelatedProgram(string programId, bool disabled)
        {
            // CTrg collects the target program's component, instance and process rows. Related
            // rows join from the other side: for an SDD or SDD-B target, components whose
            // RelatedID is the target's ComponentID; for a SEM or SM target, the component named
            // by the target's RelatedID. Both sides must share ProcessName and MachineName, and
            // targets of any other type match nothing.
            Hashtable selTable = new Hashtable();
            selTable.Add("@ProgramId", programId);

            StringBuilder sqlSelect = new StringBuilder();
            sqlSelect.Append(@"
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
            // With disabled true, rows for SDD or SDD-B targets are kept only when the related
            // instance has CurrentInstanceFlg=1. Rows for all other target types pass without this
            // filter.
            if (disabled)
            {
                sqlSelect.Append(@"
WHERE
	(CTrg.Type IN ('SDD','SDD-B') AND PIR.CurrentInstanceFlg=1)
	OR
	CTrg.Type NOT IN ('SDD','SDD-B') 	
");
            }

            string sql = sqlSelect.ToString();
            sql = DBHandlingUtil.SqlMake(sql, selTable);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 無効プログラムを検索する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader GetDisabledPrograms()
        {
            // Lists every ToolSetup row flagged ProgramDisabled=1 together with its component,
            // instance and process data. The inner joins drop any disabled row that lacks one of
            // those records.
            string sql = @"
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

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 指定されたキーに一致するプログラムのレコードを検索する
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="instanceName">インスタンス名</param>
        /// <param name="assySetupName">組立段取り名</param>
        /// <param name="processName">工程名</param>
        /// <param name="machineName">マシン名</param>
        /// <param name="programName">プログラム名</param>
        /// <returns>対象プログラム情報</returns>
        public VSDDDataReader GetTargetProgramRecord(string componentId, string instanceName, string assySetupName, string processName, string machineName, string programName)
        {

            // These values go to the accessor as a map alongside the SQL instead of through
            // SqlMake. That is why the placeholders in the query are bare @ names without quotes.
            // Every key must match, including AssySetupName.
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("@ComponentID", componentId);
            values.Add("@InstanceName", instanceName);
            values.Add("@AssySetupName", assySetupName);
            values.Add("@ProcessName", processName);
            values.Add("@MachineName", machineName);
            values.Add("@ProgramName", programName);

            string sql = @"SELECT
    ToolSetup.ComponentID,
    ToolSetup.ProcessID,
    ToolSetup.SequenceID,
    ToolSetup.NodeName,
    ToolSetup.ProgramStatus
FROM
    (
        ProcessInstance
        INNER JOIN
            PartProcessing
        ON  ProcessInstance.ComponentID = PartProcessing.ComponentID
        AND ProcessInstance.ProcessID = PartProcessing.ProcessID
    )
    INNER JOIN
        ToolSetup
    ON  PartProcessing.SequenceID = ToolSetup.SequenceID
    AND PartProcessing.ComponentID = ToolSetup.ComponentID
    AND PartProcessing.ProcessID = ToolSetup.ProcessID
WHERE
    ProcessInstance.ComponentID = @ComponentID
AND ProcessInstance.InstanceName = @InstanceName
AND PartProcessing.AssySetupName = @AssySetupName
AND PartProcessing.ProcessName = @ProcessName
AND PartProcessing.MachineName = @MachineName
AND ToolSetup.ProgramName = @ProgramName
;";

            return this._accessor.Select(sql, values);
        }

        /// <summary>
        /// Writes setType into ProgramStatus for the rows with this ComponentID, ProcessID,
        /// SequenceID and NodeName. Unlike DoUpdateToolSetupInner, componentId is used as given,
        /// without GetRealId.
        /// </summary>
        public int SetTargetProgramRecord(string componentId, string ProcessID, string SequenceID, string NodeName , int setType)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values.Add("@SetType", setType);
            values.Add("@ComponentID", componentId);
            values.Add("@ProcessID", ProcessID);
            values.Add("@SequenceID", SequenceID);
            values.Add("@NodeName", NodeName);

            string sql = @"UPDATE  
	ToolSetup
SET
	ToolSetup.ProgramStatus = @SetType
WHERE
    ComponentID = @ComponentID
    and
    ProcessID = @ProcessID
    and
    SequenceID = @SequenceID
    and
    NodeName = @NodeName
;";

            return this._accessor.Update(sql, values);
        }

        /// <summary>
        /// すべてのプログラムの無効フラグを「0」に更新する
        /// </summary>
        /// <returns></returns>
        public int UpdateProgramDisabledFlgToEnable()
        {
            // Re-enables every disabled program in a single statement. An empty map is passed
            // because this accessor overload takes one.
            string sql = @"UPDATE ToolSetup SET ProgramDisabled = 0 WHERE ProgramDisabled = 1;";
            Dictionary<string, object> values = new Dictionary<string, object>();
            return this._accessor.Update(sql, values);
        }
        

        /// <summary>
        /// Select PartNames and TIME_STAMP to Regist BendSchedule.
        /// </summary>
        /// <param name="selectKeys">part name and machine name</param>
        /// <returns></returns>
        public VSDDDataReader SelectDuplicatePartNameToRegistBendSchedule(Hashtable selectKeys)
        {
            // Finds bending processes of parts named '@PartName' on machine '@MachineName' among
            // SEM, SM, SDD and SDD-B components whose RecycleBinFlg is 0 or NULL, together with
            // parent and program data. Ordering by Type, then newest LastWriteTime and newest
            // UpdateTime, puts the most recent entry of each type first.
            string sql = @"
SELECT
	CC.ComponentID,
    CC.Name Name,
    CC.Type Type,
	CC.LastWriteTime,
    CA.ComponentID PrntId,
    CA.Name PrntName,
    CA.Type PrntType,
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
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 無効プログラムの更新
        /// </summary>
        /// <param name="componentIds"></param>
        /// <param name="disabled"></param>
        /// <returns></returns>
        public int UpdateProcessingDisabled(string componentIds, string disabled)
        {
            // Both arguments are inserted into the text by string.Format. disabled becomes the
            // bare value assigned to ProgramDisabled, and componentIds must already be a quoted,
            // comma-separated list for the IN clause. The outer UPDATE matches by ProgramID, so
            // every row sharing a selected program ID changes, including rows of components not in
            // the list.
            string sql = string.Format(@"
UPDATE ToolSetup SET ProgramDisabled={0} WHERE ProgramID IN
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
{1}
	)
	AND
	(
		PP.Category='Bending' OR PP.Category='Blanking'
	)
)", disabled, componentIds);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// 無効プログラム数を取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader SelectDisableProgramCount(Hashtable selectKeys)
        {
            // Counts the disabled ToolSetup rows of the component given under '@ComponentId'. The
            // reader yields one row with a Cnt column.
            string sql = @"
SELECT COUNT(*) AS Cnt
FROM ToolSetup
WHERE
    ComponentID='@ComponentId'
    AND ProgramDisabled=1
";

            sql = DBHandlingUtil.SqlMake(sql, selectKeys);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 無効プログラム数を取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader SelectDisableProgramCount(List<string> componentIDList)
        {
            // Creates one parameter per ID, @componentID0, @componentID1 and so on, with the
            // values in selectKeys. Three IDs give IN (@componentID0, @componentID1,
            // @componentID2), and the single Cnt covers all listed components together.
            Dictionary<string, object> selectKeys = new Dictionary<string, object>();
            StringBuilder sbsql = new StringBuilder();

            sbsql.AppendLine();
            sbsql.AppendLine("SELECT COUNT(*) AS Cnt");
            sbsql.AppendLine("FROM ToolSetup");
            sbsql.AppendLine("WHERE");
            sbsql.Append("    ComponentID IN (");

            int index = 0;
            foreach (string eachCompID in componentIDList)
            {
                if (index != 0)
                {
                    sbsql.Append(", ");
                }

                sbsql.Append("@componentID");
                sbsql.Append(index);

                selectKeys.Add(string.Format("@componentID{0}", index), string.Format("{0}", eachCompID));
                index = index + 1;
            }

            sbsql.Append(")");
            sbsql.AppendLine("AND ProgramDisabled = 1");

            return this._accessor.Select(sbsql.ToString(), selectKeys);
        }

        /// <summary>
        /// プログラムIDを指定して、ToolSetupの従属テーブルのNodeName/ProgramNameを更新する
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <param name="newNodeName">従属テーブルに登録するNodeName(全て不要な場合には空文字を設定する)</param>
        /// <param name="newProgramName">従属テーブルに登録するProgramName(全て不要な場合には空文字を設定する)</param>
        /// <returns></returns>
        public int UpdateNodeName(string programId, string newNodeName, string newProgramName)
        {
            if (string.IsNullOrEmpty(newNodeName) && string.IsNullOrEmpty(newProgramName))
            {
                // NodeName/ProgramNameに更新するデータがないため、更新せずに成功を返す
                return 0;
            }

            // パラメータにセットする変数郡
            Dictionary<string, object> hashTable = new Dictionary<string, object>();
            // Both name parameters are always supplied, even when only one of them appears in the
            // SET clause.
            hashTable.Add("@NodeName", newNodeName);
            hashTable.Add("@ProgramName", newProgramName);
            hashTable.Add("@ProgramID", programId);

            string strSetSqlExpression = string.Empty;
            if (!string.IsNullOrEmpty(newNodeName))
            {
                // The SET list holds only the non-empty names. A new ProgramName alone gives
                // 'ProgramName = @ProgramName'; both names give 'NodeName = @NodeName,ProgramName
                // = @ProgramName'.
                strSetSqlExpression += "NodeName = @NodeName";
            }
            if (!string.IsNullOrEmpty(newProgramName))
            {
                if (!string.IsNullOrEmpty(strSetSqlExpression))
                {
                    strSetSqlExpression += ",";
                }

                strSetSqlExpression += "ProgramName = @ProgramName";
            }

            // SQLを作る
            string sqlBuilder = @"
UPDATE
    ToolSetup
SET
{0}
WHERE
    ProgramID = @ProgramID";

            sqlBuilder = string.Format(sqlBuilder, strSetSqlExpression);

            //UPDATE文を実行しレコード件数を返す。
            return this._accessor.Update(sqlBuilder, hashTable);
        }

        /// <summary>
        /// LayoutNameが設定されているToolSetupの全レコードを取得する
        /// </summary>
        /// <returns>取得レコード</returns>
        public VSDDDataReader GetLayoutNameList()
        {
            // Returns ComponentID, ProgramID and LayoutName of each row whose LayoutName is
            // non-empty. NULL layout names are excluded too, since NULL != '' is not true in SQL.
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT ComponentID, ProgramID, LayoutName");
            sbSql.AppendLine("FROM ToolSetup");
            sbSql.AppendLine("WHERE LayoutName != '' ");//nullではないけど''結構入ってる

            return this._accessor.Select(sbSql.ToString());
        }

        /// <summary>
        /// ToolSetupのプログラムIdから本文存プログラムを判断する情報を取得する
        /// </summary>
        /// <param name="programId">プログラムId</param>
        /// <returns>情報</returns>
        public VSDDDataReader SelectProgramKeysByProgramId(string programId)
        {
            // Starts from ToolSetup, so the LEFT JOINs keep program rows that lack PartProcessing
            // or ProcessInstance records, with those columns NULL. ProcessInstance is matched on
            // ComponentID and ProcessID only, so each instance of a process yields its own row.
            string sql= @"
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

            Dictionary<string, object> sqlDic = new Dictionary<string, object>();
            sqlDic.Add("@ProgramId", programId);

            return this._accessor.Select(sql, sqlDic);
        }

        /// <summary>
        /// ToolSetupのProgramNameをComponentsのNameに更新する
        /// </summary>
        /// <param name="componentID">コンポーネントID</param>
        /// <returns>更新件数</returns>
        public int UpdateProgramNameFromComponentName(string componentID)
        {
            // Copies the component's Name into ProgramName of its ToolSetup rows, but only when
            // the component Type is SDD or SDD-B; for any other type the update count is 0.
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine("UPDATE ToolSetup ");
            sqlBuilder.AppendLine("SET ToolSetup.ProgramName = Components.Name ");
            sqlBuilder.AppendLine("FROM ToolSetup INNER JOIN Components ");
            sqlBuilder.AppendLine("ON ToolSetup.ComponentID = Components.ComponentID ");
            sqlBuilder.AppendLine("WHERE ToolSetup.ComponentID = @ComponentID ");
            sqlBuilder.AppendLine("AND Components.Type IN ('SDD', 'SDD-B') ");

            Dictionary<string, object> prmDic = new Dictionary<string, object>();
            prmDic.Add("@ComponentID", componentID);

            return this._accessor.Update(sqlBuilder.ToString(), prmDic);
        }

        /// <summary>
        /// コンポーネントに存在するプロセスに紐付く、外形ラインプログラムからProgramIDのリストを取得する
        /// </summary>
        /// <param name="componentID">コンポーネントID</param>
        /// <returns>取得したプログラムID</returns>
        public List<string> SelectProgramIdsFromComponentID(string componentID)
        {
            StringBuilder sb = new StringBuilder()
                .Append("SELECT ProgramID ")
                .Append("FROM ToolSetup ")
                .Append("WHERE ComponentID = @ComponentID ");

            Dictionary<string, object> prmDic = new Dictionary<string, object>();
            prmDic.Add("componentID", componentID);

            // The list stays null when no row is read and is created on the first row, so callers
            // must handle null instead of an empty list.
            List<string> lstProgramID = null;
            using (VSDDDataReader reader = this._accessor.Select(sb.ToString(), prmDic))
            {
                while (reader.Read())
                {
                    if (lstProgramID == null)
                    {
                        lstProgramID = new List<string>();
                    }

                    lstProgramID.Add(reader.GetString("ProgramID"));
                }
            }

            return lstProgramID;
        }
    }
}
