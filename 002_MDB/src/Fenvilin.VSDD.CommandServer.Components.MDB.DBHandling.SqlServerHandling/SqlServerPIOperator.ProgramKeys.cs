/*
 * Builds SQL Server statements as text for tool-setup program records and runs them through the
 * shared `_accessor`, which executes each statement and returns a reader or a count. The queries
 * join Components, ProcessInstance, PartProcessing and ToolSetup on component, process and
 * sequence IDs. Search conditions come from `PISearchConditionRoot` and are turned into WHERE
 * fragments by `PIOperatorUtil.GetWhereFromPIConditions`. Each table gets its own pass, and each
 * pass sets a table-to-alias map so the fragment names the right alias. The update and insert
 * builders write into a caller-supplied `StringBuilder`, with one fixed set of rules for turning
 * each value type into SQL literal text.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.PISearchConditions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Fenvilin.VSDD.Components;
using System.Data;
using Fenvilin.VSDD.Components.ProcessInformation;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, and passes
        /// null through; `string.Format` later renders a null argument as an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per matching tool setup of the components found under the given parent
        /// IDs, with component attributes and process data flattened into columns. Three
        /// placeholders in the SQL text are filled at the end: `{0}` gets the raw ID list, `{1}`
        /// gets the angle and disabled filters, and `{2}` gets the ToolSetup-side search
        /// conditions.
        /// </summary>
        public VSDDDataReader GetBlankProgram(PISearchConditionRoot rootCond, string strIdList, BlankSearchAngleType angleType, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // Passed as the extra argument to each `GetWhereFromPIConditions` call in this method;
            // the later list query passes 0 or omits it.
            int CREATE_CONDITION_FOR_STATE = 1;
            Dictionary<string, string> dicDBTable = new Dictionary<string, string>();
            StringBuilder sb = new StringBuilder();
            // The inner join keeps only tool setups that have at least one Documents row whose
            // `OwnerID` is the program ID. `ComponentPaths` then keeps leaf components whose path
            // contains a node whose `ParentID` is in `{0}`. `DISTINCT` collapses rows repeated by
            // several documents or several matching path nodes. `AssignmentName` holds `NodeName`
            // only for Blanking rows whose node is not '000'; otherwise it is NULL.
            sb.Append(@"
SELECT DISTINCT 
 AC.ComponentID
,AC.Name
,AC.Type
,AC.ParentID
,AC.Comment
,AC.Uses
,AC.ComponentCreationTime
,AC.ComponentLastWriteTime
,AC.withSEM
,AC.withBlankLaser
,AC.withBlankPunch
,AC.withBlankPunchLaser
,AC.withBend
,AC.withWeld
,AC.withAttach
,AC.withOrthographic
,AC.withDrawing
,AC.withAssembly
,AC.ApplicationVersion
,AC.Material
,AC.Thickness
,AC.MaterialName
,AC.OpenX AS [Open X]
,AC.OpenY AS [Open Y]
,AC.MaterialSizeX AS [Material Size X]
,AC.MaterialSizeY AS [Material Size Y]
,AC.ProcessID
,AC.InstanceName
,AC.InstanceComment
,AC.SequenceID
,AC.Category
,AC.ProcessComment
,AC.MachineName
,AC.ProcessType
,AC.ProcessName
,AC.NodeName
,AC.ProcessTimeInSeconds
,AC.Generator
,AC.IsMultiToolSetups
,AC.LayoutName
,AC.ProgramName
,AC.CreationTime
,AC.UpdateTime
,AC.ProcessStatus
,AC.ProgramID
,AC.PunchName
,AC.DieName
,AC.SetupNumber
,AC.ProgramComment
,AC.AssignmentAngle
,AC.AssignmentName
,AC.Line
FROM
(
    SELECT 
     AC.ComponentID
    ,AC.Name
    ,AC.Type
    ,AC.ParentID
    ,AC.Comment
    ,AC.Uses
    ,AC.CreationTime AS ComponentCreationTime
    ,AC.LastWriteTime AS ComponentLastWriteTime
    ,AC.withSEM
    ,AC.withBlankLaser
    ,AC.withBlankPunch
    ,AC.withBlankPunchLaser
    ,AC.withBend
    ,AC.withWeld
    ,AC.withAttach
    ,AC.withOrthographic
    ,AC.withDrawing
    ,AC.withAssembly
    ,AC.ApplicationVersion
    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 2 ) AS Material
    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 3 ) AS Thickness
    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 4 ) AS MaterialName
    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 5 ) AS OpenX
    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 6 ) AS OpenY
    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 7 ) AS MaterialSizeX
    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 8 ) AS MaterialSizeY
    ,PI.ProcessID
    ,PI.InstanceName
    ,PI.InstanceComment
    ,PP.SequenceID
    ,PP.Category
    ,PP.ProcessComment
    ,PP.MachineName
    ,PP.ProcessType
    ,PP.ProcessName
    ,TS.NodeName
    ,TS.ProcessTimeInSeconds
    ,TS.Generator
    ,TS.IsMultiToolSetups
    ,TS.LayoutName
    ,TS.ProgramName
    ,TS.CreationTime
    ,TS.UpdateTime
    ,TS.ProcessStatus
    ,TS.ProgramID
    ,TS.PunchName
    ,TS.DieName
    ,TS.SetupNumber
    ,TS.ProgramComment
    ,TS.AssignmentAngle
    ,CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName
    ,TS.Line
    FROM 
    (
	    Components AS AC 
	    INNER JOIN 
	    (ProcessInstance AS PI 
	    INNER JOIN 
	    (PartProcessing AS PP 
	    INNER JOIN 
	    (ToolSetup AS TS 
	    INNER JOIN 
	    Documents AS DC 
	    ON DC.OwnerID = TS.ProgramID )
	    ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID) 
	    ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID) 
	    ON AC.ComponentID = PI.ComponentID 
    ), 
    ComponentPaths AS CP, 
    Components AS CC 
    WHERE 
    AC.ComponentID = CP.LeafID 
    AND CP.NodeID = CC.ComponentID 
    AND CC.ParentID IN ( {0} )
    {1}
    {2}
) AS AC
");
            // Collects the extra inner-query filters that go into placeholder `{1}`; it stays
            // empty when no angle mode applies and disabled programs are kept.
            StringBuilder sbAngle = new StringBuilder();
            if (angleType == BlankSearchAngleType.Angle0)
            {
                // Angle0 keeps only setups with no assignment angle, where NULL, empty text and
                // '0' all count as "no angle".
                sbAngle.Append(@"AND (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')");
            }
            else if (angleType == BlankSearchAngleType.Latest)
            {
                // Latest keeps a row when it has no angle itself. It also keeps a row when no
                // sibling setup of the same component, process and sequence either has no angle or
                // was updated later. Example: siblings at 90 and 180 with no zero-angle sibling
                // keep only the one with the later UpdateTime. If a sibling at '0' exists, only
                // that sibling survives.
                sbAngle.Append(@"AND
(
	NOT EXISTS(
		SELECT 1 FROM ToolSetup AS TS2
		WHERE
			TS.ComponentID=TS2.ComponentID
			AND TS.ProcessID=TS2.ProcessID
			AND TS.SequenceID=TS2.SequenceID
			AND ( (TS2.AssignmentAngle IS NULL OR TS2.AssignmentAngle = '' OR TS2.AssignmentAngle='0') OR TS.UpdateTime < TS2.UpdateTime )
	)
    OR (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')
)");
            }
            // The disabled-program filter is appended to the same builder, so it lands in `{1}`
            // whatever the angle mode.
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sbAngle.Append(@"
AND (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0)");
            }
            // The alias map is rebuilt before each condition pass because the call takes it by
            // `ref` and each pass must only see the tables it targets.
            dicDBTable.Clear();
            dicDBTable["Components"] = "AC";
            dicDBTable["ProcessInstance"] = "PI";
            dicDBTable["PartProcessing"] = "PP";
            dicDBTable["ToolSetup"] = "TS";
            dicDBTable["Documents_forProg"] = "DC";
            // create where
            string whereString = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicDBTable, CREATE_CONDITION_FOR_STATE, ComponentsConst.ServerType.SqlServer);
            // The template already has a WHERE clause, so a non-empty fragment has to be joined
            // with AND; an empty one leaves `{2}` blank.
            if (whereString.Length > 0)
            {
                whereString = "AND " + whereString;
            }
            // Attribute conditions are mapped to alias AC, which outside the parentheses names the
            // derived table whose columns include the values pulled from Attributes.
            dicDBTable.Clear();
            dicDBTable["Attributes"] = "AC";

            // This second pass uses the same root condition but only the Attributes mapping,
            // giving a filter for the outer SELECT.
            string whereString2 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicDBTable, CREATE_CONDITION_FOR_STATE, ComponentsConst.ServerType.SqlServer);
            if (whereString2.Length > 0)
            {
                // Braces are doubled because this fragment becomes part of the format string
                // itself; a brace in a condition value would otherwise be read as a placeholder by
                // the `string.Format` below.
                sb.Append("WHERE " + whereString2.Replace("{", "{{").Replace("}", "}}"));
            }
            // Only the template is parsed for placeholders here; the three arguments are inserted
            // as-is.
            string sql = string.Format(sb.ToString(), strIdList, sbAngle.ToString(), whereString);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// Looks up the program ID for one fully keyed tool setup. It returns the ID only when
        /// exactly one row matches, and null when none or several match.
        /// </summary>
        public string GetProgramIDByKeys(string componentID, string instanceName, string processName, string machineName, string programName, string layoutName)
        {
            // Instance and process names are compared as Unicode literals (N prefix); the other
            // keys are plain literals. Table links are spelled out as WHERE equalities rather than
            // JOIN clauses.
            string sql = @"
SELECT 
	TS.ProgramID
FROM
	Components CO,
	ProcessInstance PI,
	PartProcessing PP,
	ToolSetup TS
WHERE
    CO.ComponentID = '{0}' AND
	PI.InstanceName = N'{1}' AND
	PP.ProcessName = N'{2}' AND
	PP.MachineName = '{3}' AND
	TS.ProgramName = '{4}' AND
	TS.LayoutName = '{5}' AND
	CO.ComponentID = PI.ComponentID AND
	PI.ComponentID = PP.ComponentID AND
	PP.ComponentID = TS.ComponentID AND
	PI.ProcessID = PP.ProcessID AND
	PP.ProcessID = TS.ProcessID AND
	PP.SequenceID = TS.SequenceID
";
            // Each key is quote-doubled before insertion; a null key becomes an empty literal,
            // which then only matches empty column values.
            sql = string.Format(sql, EscapeSqlText(componentID), EscapeSqlText(instanceName), EscapeSqlText(processName), EscapeSqlText(machineName), EscapeSqlText(programName), EscapeSqlText(layoutName));
            string programID = null;
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                int count = 0;
                // Stops at the second row instead of reading on, since any count above one gives
                // the same null result.
                while (reader.Read())
                {
                    // A second row means the keys are ambiguous, so the result is null even though
                    // the first ID has already been read.
                    if (count > 0)
                    {
                        return null;
                    }
                    programID = reader.GetString("ProgramID");
                    count++;
                }
            }
            return programID;
        }

        /// <summary>
        /// Same lookup as the single-program version but without program and layout names. Every
        /// matching program ID is returned in reader order, and an empty list means no match.
        /// </summary>
        public List<string> GetProgramIDsByKeys(string componentID, string instanceName, string processName, string machineName)
        {
            // The join conditions are the same as in `GetProgramIDsByKeys`'s single-result
            // sibling, so both methods agree on which rows a component, instance, process and
            // machine select.
            string sql = @"
SELECT 
	TS.ProgramID
FROM
	Components CO,
	ProcessInstance PI,
	PartProcessing PP,
	ToolSetup TS
WHERE
    CO.ComponentID = '{0}' AND
	PI.InstanceName = N'{1}' AND
	PP.ProcessName = N'{2}' AND
	PP.MachineName = '{3}' AND
	CO.ComponentID = PI.ComponentID AND
	PI.ComponentID = PP.ComponentID AND
	PP.ComponentID = TS.ComponentID AND
	PI.ProcessID = PP.ProcessID AND
	PP.ProcessID = TS.ProcessID AND
	PP.SequenceID = TS.SequenceID
";
            sql = string.Format(sql, EscapeSqlText(componentID), EscapeSqlText(instanceName), EscapeSqlText(processName), EscapeSqlText(machineName));
            List<string> idList = new List<string>();
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    string programID = string.Empty;
                    programID = reader.GetString("ProgramID");
                    idList.Add(programID);
                }
            }
            return idList;
        }

        /// <summary>
        /// Appends an UPDATE statement for table `tbl` to `sb` and runs it, returning the count
        /// from `_accessor.Update`. SET items follow `values` in enumeration order. A null `cond`
        /// produces no WHERE clause at all, so the update applies to every row of the table.
        /// </summary>
        public int editUpdateSQL(ref StringBuilder sb, string tbl, PISearchCondition cond, Dictionary<string, object> values)
        {
            if (sb == null)
            {
                throw new ArgumentNullException("sb");
            }
            // The text is appended, not written fresh, so anything already in `sb` becomes the
            // start of the executed statement.
            sb.Append("UPDATE ");
            sb.Append(tbl);
            sb.Append(" SET ");
            int num = 0;
            // `num` only decides whether a separator is needed; items after the first are preceded
            // by a comma and a line break.
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (num > 0)
                {
                    sb.Append(",\r\n");
                }
                num++;
                // String values are quote-doubled for both single and double quotes. ID columns
                // are written as plain literals, while other text uses the N prefix for Unicode.
                if (pair.Value is string)
                {
                    // Key matching ignores case, so "ComponentID" and "componentid" both take this
                    // path and are stored through `Component.GetRealId`.
                    if (pair.Key.ToLower().Equals("componentid"))
                    {
                        string stringValue = Component.GetRealId((string)pair.Value);
                        stringValue = stringValue.Replace("'", "''");
                        stringValue = stringValue.Replace("\"", "\"\"");
                        sb.Append(string.Format("{0}='{1}'", pair.Key, stringValue));
                    }
                    else if (pair.Key.ToLower().Equals("parentid"))
                    {
                        // The value's length picks how it is resolved: at 33 characters it is kept
                        // unchanged, and under 32 the call throws before anything runs.
                        string parentID = null;
                        int parentIDLength = ((string)pair.Value).Length;
                        if (parentIDLength == 33)
                        {
                            // ComponentID, FolderID
                            parentID = (string)pair.Value;
                        }
                        else if (parentIDLength < 32)
                        {
                            // error
                            throw new ArgumentException("parentID value < 32char.");
                        }
                        else if (parentIDLength == 32)
                        {
                            // A 32-character value is first tried as a folder; a non-empty folder
                            // path means the folder form of the ID is stored, otherwise the
                            // component form is.
                            IDbFolder folder = new SqlServerFolder(_accessor);
                            if (!string.IsNullOrEmpty(folder.FindFolderPath(Folder.GetRealId((string)pair.Value))))
                            {
                                parentID = Folder.GetRealId((string)pair.Value);
                            }
                            else
                            {
                                parentID = Component.GetRealId((string)pair.Value);
                            }
                        }
                        // The resolved ID gets the same quote doubling as other text but without
                        // the N prefix.
                        string stringValue = parentID;
                        stringValue = stringValue.Replace("'", "''");
                        stringValue = stringValue.Replace("\"", "\"\"");
                        sb.Append(string.Format("{0}='{1}'", pair.Key, stringValue));
                    }
                    else
                    {
                        // Any other string column is written as a Unicode literal, e.g.
                        // `Name=N'O''Brien'` for the input O'Brien.
                        string stringValue = (string)pair.Value;
                        stringValue = stringValue.Replace("'", "''");
                        stringValue = stringValue.Replace("\"", "\"\"");
                        sb.Append(string.Format("{0}=N'{1}'", pair.Key, stringValue));
                    }
                    continue;
                }
                // Booleans are written as the quoted words 'True' and 'False' rather than 1 and 0.
                if (pair.Value is bool)
                {
                    string stringValue = null;
                    if ((bool)pair.Value)
                    {
                        stringValue = "True";
                    }
                    else
                    {
                        stringValue = "False";
                    }
                    sb.Append(string.Format("{0}='{1}'", pair.Key, stringValue));
                    continue;
                }
                // Date parts are written without zero padding in year/month/day order, so minute 5
                // appears as "5", not "05". The server decides how this text is read.
                if (pair.Value is DateTime)
                {
                    DateTime dt = (DateTime)pair.Value;
                    sb.Append(string.Format("{0}='{1}/{2}/{3} {4}:{5}:{6}'", pair.Key, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second));
                    continue;
                }
                // Doubles use the invariant culture so the decimal separator is always a dot, e.g.
                // 2.5 rather than "2,5" under a comma-decimal locale.
                if (pair.Value is double)
                {
                    sb.Append(string.Format(CultureInfo.InvariantCulture, "{0}={1}", pair.Key, pair.Value));
                }
                else if (pair.Value is long)
                {
                    // Only `long` is accepted as an integer type; a boxed `int` does not match `is
                    // long` and falls through to the exception below.
                    sb.Append(string.Format("{0}={1}", pair.Key, pair.Value));
                }
                else if (pair.Value == null)
                {
                    // A null value sets the column to SQL NULL.
                    sb.Append(string.Format("{0}={1}", pair.Key, "NULL"));
                }
                else
                {
                    // Any other value type, including `int`, `float` and `decimal`, aborts the
                    // build, and nothing is executed.
                    throw new ArgumentException(string.Format("update value {0}/{1} is invalid.", pair.Key, pair.Value));
                }
            }
            // where
            if (cond != null)
            {
                // The condition parser writes into `sb` directly after this keyword.
                sb.Append(" WHERE ");
                // All four tables map to the target table's name, so conditions on any of them are
                // written as columns of the table being updated.
                Dictionary<string, string> _dicDBTable = new Dictionary<string, string>();
                _dicDBTable["ToolSetup"] = tbl;
                _dicDBTable["PartProcessing"] = tbl;
                _dicDBTable["ProcessInstance"] = tbl;
                _dicDBTable["Components"] = tbl;
                // A result below 1 means the parser added no condition, and the dangling " WHERE "
                // must not be left in the statement.
                if (ParsePICondition.parsePICondition(cond, ref _dicDBTable, ref sb, ComponentsConst.ServerType.SqlServer) < 1)
                {
                    // Removes exactly the 7 characters of " WHERE " (space, five letters, space)
                    // appended above.
                    sb.Length = sb.Length - 7;
                }
            }
            // The whole builder is executed, including any text the caller placed in it before
            // this call.
            string sql = sb.ToString();
            return _accessor.Update(sql);
        }

        /// <summary>
        /// Appends an INSERT statement for `tbl` to `sb` and runs it, returning the count from
        /// `_accessor.Insert`. Column names go into `sb` and the matching values are built in
        /// `colStr` in the same order. The two are joined with VALUES at the end.
        /// </summary>
        public int editInsertSQL(ref StringBuilder sb, string tbl, Dictionary<string, object> values)
        {
            if (sb == null) { throw new ArgumentNullException("sb"); }
            if (tbl == null) { throw new ArgumentNullException("tbl"); }
            sb.Append("INSERT INTO ");
            sb.Append(tbl);
            sb.Append("(");
            // Holds the VALUES list in parallel with the column list; `num` counts columns so both
            // lists get commas at the same positions.
            StringBuilder colStr = new StringBuilder();
            int num = 0;
            // Key/Column
            foreach (KeyValuePair<string, object> pair in values)
            {
                // ProgramID and ProcessStatus keys, in any letter case, are left out of the loop.
                // For ToolSetup they are written after it; for any other table they are not
                // inserted at all.
                if (!(pair.Key.ToLower().Equals("programid")))
                {
                    if (!(pair.Key.ToLower().Equals("processstatus")))
                    {
                        if (num > 0)
                        {
                            sb.Append(",");
                            colStr.Append(",");
                        }
                        num++;
                        // Value
                        if (pair.Value is string)
                        {
                            if (pair.Key.ToLower().Equals("componentid"))
                            {
                                sb.Append(string.Format("{0}", pair.Key));
                                string stringValue = Component.GetRealId((string)pair.Value);
                                stringValue = stringValue.Replace("'", "''");
                                stringValue = stringValue.Replace("\"", "\"\"");
                                colStr.Append(string.Format("'{0}'", stringValue));
                            }
                            else if (pair.Key.ToLower().Equals("parentid"))
                            {
                                string parentID = null;
                                int parentIDLength = ((string)pair.Value).Length;
                                // The length rules match the UPDATE builder: 33 characters are
                                // kept as given, and fewer than 32 throw.
                                if (parentIDLength == 33)
                                {
                                    // ComponentID, FolderID
                                    parentID = (string)pair.Value;
                                }
                                else if (parentIDLength < 32)
                                {
                                    // error
                                    throw new ArgumentException("parentID value < 32char.");
                                }
                                else if (parentIDLength == 32)
                                {
                                    // A 32-character value is resolved to its folder form when a
                                    // folder path is found for it, otherwise to its component
                                    // form.
                                    IDbFolder folder = new SqlServerFolder(_accessor);
                                    if (!string.IsNullOrEmpty(folder.FindFolderPath(Folder.GetRealId((string)pair.Value))))
                                    {
                                        parentID = Folder.GetRealId((string)pair.Value);
                                    }
                                    else
                                    {
                                        parentID = Component.GetRealId((string)pair.Value);
                                    }
                                }
                                sb.Append(string.Format("{0}", pair.Key));
                                string stringValue = parentID;
                                stringValue = stringValue.Replace("'", "''");
                                stringValue = stringValue.Replace("\"", "\"\"");
                                colStr.Append(string.Format("'{0}'", stringValue));
                            }
                            else
                            {
                                // The column name is appended before its value in each branch so
                                // the two lists stay aligned position by position.
                                sb.Append(string.Format("{0}", pair.Key));
                                string stringValue = (string)pair.Value;
                                stringValue = stringValue.Replace("'", "''");
                                stringValue = stringValue.Replace("\"", "\"\"");
                                colStr.Append(string.Format("N'{0}'", stringValue));
                            }
                            continue;
                        }
                        // Each branch appends its column and value, then skips to the next pair.
                        if (pair.Value is bool)
                        {
                            string stringValue = null;
                            if ((bool)pair.Value)
                            {
                                stringValue = "True";
                            }
                            else
                            {
                                stringValue = "False";
                            }
                            sb.Append(string.Format("{0}", pair.Key));
                            colStr.Append(string.Format("'{0}'", stringValue));
                            continue;
                        }
                        // Same unpadded year/month/day text as in updates, e.g. hour 9 is written
                        // as "9".
                        if (pair.Value is DateTime)
                        {
                            sb.Append(string.Format("{0}", pair.Key));
                            DateTime dt = (DateTime)pair.Value;
                            colStr.Append(string.Format("'{0}/{1}/{2} {3}:{4}:{5}'", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second));
                            continue;
                        }
                        // Invariant formatting keeps a dot as the decimal separator whatever the
                        // thread culture is.
                        if (pair.Value is double)
                        {
                            sb.Append(string.Format("{0}", pair.Key));
                            colStr.Append(string.Format(CultureInfo.InvariantCulture, "{0}", pair.Value));
                            continue;
                        }
                        if (pair.Value is long)
                        {
                            sb.Append(string.Format("{0}", pair.Key));
                            colStr.Append(string.Format("{0}", pair.Value));
                            continue;
                        }
                        // A null value inserts SQL NULL for its column.
                        if (pair.Value == null)
                        {
                            sb.Append(string.Format("{0}", pair.Key));
                            colStr.Append("NULL");
                            continue;
                        }
                        // Unsupported value types, such as `int`, throw here before the statement
                        // is sent.
                        throw new ArgumentException(string.Format("insert value {0}/{1} is invalid.", pair.Key, pair.Value));
                    }
                }
            }
            // ToolSetup rows always get a newly generated ProgramID, so any ProgramID given in
            // `values` is ignored.
            if (tbl.ToLower().Equals("toolsetup"))
            {
                if (num > 0)
                {
                    sb.Append(",");
                    colStr.Append(",");
                }
                num++;
                // The generated ID is quote-doubled like other text and stored as a Unicode
                // literal.
                string programId = PIOperatorUtil.CreateProgramID();
                // Column
                sb.Append("ProgramID");
                // Value
                string stringValue = programId;
                stringValue = stringValue.Replace("'", "''");
                stringValue = stringValue.Replace("\"", "\"\"");
                colStr.Append(string.Format("N'{0}'", stringValue));
            }
            
            // ProcessStatus is added last for ToolSetup so that column is always present in the
            // insert.
            if( tbl.ToLower().Equals("toolsetup") )
            {
                if (num > 0)
                {
                    sb.Append(",");
                    colStr.Append(",");
                }
                num++;
                // Column
                sb.Append( string.Format( "{0}", "ProcessStatus" ) );
                // Value
                object _procStatus;
                // The lookup uses the dictionary's own key comparer with the exact key
                // "ProcessStatus". The value is converted to text and stored as a Unicode literal
                // with single quotes doubled.
                if ( values.TryGetValue("ProcessStatus", out _procStatus ) ) {
                    colStr.Append("N'" + Convert.ToString(_procStatus).Replace("'", "''") + "'");
                }
                else {
                    // Without a supplied status, ToolSetup rows start with the text 'False'.
                    colStr.Append("'False'");
                }
            }

            // Closes the column list and opens the VALUES list that was built in parallel.
            sb.Append(") \r\nVALUES (");
            sb.Append(colStr.ToString());
            sb.Append(")");
            string sql = sb.ToString();
            return _accessor.Insert(sql);
        }

        /// <summary>
        /// Shorthand that keeps disabled programs, by passing `AvailabilitySettingOff` as the
        /// disable status.
        /// </summary>
        public VSDDDataReader GetPIListSelsavikV5(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly)
        {
            return GetPIListSelsavikV5(rootCond, compIDs, bCurrentOnly, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// Lists Bending tool setups for the given component IDs. Each joined table is pre-filtered
        /// by its own search conditions before the join. Material size and name come from the tool
        /// setup when it has them and fall back to component attribute values when not. Six format
        /// placeholders are filled at the end: `{0}` IDs, `{1}` component filter, `{2}` outer
        /// WHERE, `{3}`–`{5}` the ProcessInstance, PartProcessing and ToolSetup sources.
        /// </summary>
        public VSDDDataReader GetPIListSelsavikV5(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            Dictionary<string, string> dicDBTable = new Dictionary<string, string>();

            String strIDs = compIDs;

            /////// where  
            dicDBTable.Clear();
            // Both component mappings use alias CZ so their conditions share one prefix, which is
            // stripped below.
            dicDBTable["Components"] = "CZ";
            dicDBTable["Components_forBEND"] = "CZ";
            // This overload is called without the extra argument that `GetBlankProgram` passes.
            string whereString = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicDBTable, ComponentsConst.ServerType.SqlServer);
            if (whereString.Length > 0)
            {
                // The fragment goes inside a bare `SELECT ... FROM Components` that has no alias,
                // so the prefix is replaced by a space. Every "UpdateTime" becomes
                // "LastWriteTime", the column name in Components.
                whereString = whereString.Replace("CZ.", " ").Replace("UpdateTime", "LastWriteTime");
                whereString = " AND " + whereString;
            }

            dicDBTable.Clear();
            // Attribute conditions are built against alias CX, which names the component derived
            // table whose columns include the attribute values.
            dicDBTable["Attributes"] = "CX";
            string whereString2 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicDBTable, ComponentsConst.ServerType.SqlServer);
            if (whereString2.Length > 0)
            {
                // With the prefix removed, the outer WHERE refers to bare column names. It is the
                // only WHERE in the outer query, which the disabled filter below relies on.
                whereString2 = whereString2.Replace("CX.", " ");
                whereString2 = " WHERE " + whereString2;
            }

            dicDBTable.Clear();
            // By default the join uses the whole ProcessInstance table; it is replaced by a
            // filtered derived table only when conditions exist or `bCurrentOnly` is set.
            dicDBTable["ProcessInstance"] = "PI";
            string where_PI_table = "ProcessInstance";
            string whereString3 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicDBTable, ComponentsConst.ServerType.SqlServer);
            if (whereString3.Length > 0)
            {
                // where
                if (bCurrentOnly)
                {
                    // Search conditions and the current-instance flag are combined in one derived
                    // table; the prefix is stripped because the inner SELECT has no alias.
                    where_PI_table = @"(
SELECT * FROM ProcessInstance WHERE " + whereString3.Replace("PI.", " ") + @" AND CurrentInstanceFlg='1'
)";
                }
                else
                {
                    where_PI_table = @"(
SELECT * FROM ProcessInstance WHERE " + whereString3.Replace("PI.", " ") + @"
)";
                }
            }
            else
            {
                // With no instance conditions, `bCurrentOnly` alone still limits the join to rows
                // whose `CurrentInstanceFlg` is '1'.
                if (bCurrentOnly)
                {
                    where_PI_table = @"(
SELECT * FROM ProcessInstance WHERE CurrentInstanceFlg='1'
)";
                }
            }

            dicDBTable.Clear();
            dicDBTable["PartProcessing"] = "PP";
            // PartProcessing is always limited to Bending, so only bending setups are ever listed
            // by this method.
            string where_PP_Table = "(SELECT * FROM PartProcessing WHERE Category='Bending')";
            // This pass passes 0 as the extra argument, as the ToolSetup pass below also does.
            string whereString4 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicDBTable, 0, ComponentsConst.ServerType.SqlServer);
            if (whereString4.Length > 0)
            {
                // where
                where_PP_Table = @"(
SELECT * FROM PartProcessing WHERE Category='Bending' AND" + whereString4.Replace("PP.", " ") + @"
)";
            }

            dicDBTable.Clear();
            // ToolSetup conditions replace the plain table with a filtered derived table only when
            // the pass yields a fragment.
            dicDBTable["ToolSetup"] = "TS";
            string where_TS_Table = "ToolSetup";
            string whereString5 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicDBTable, 0, ComponentsConst.ServerType.SqlServer);
            if (whereString5.Length > 0)
            {
                // where
                where_TS_Table = @"(
SELECT * FROM ToolSetup WHERE " + whereString5.Replace("TS.", " ") + @"
)";
            }
            /////// sql
            StringBuilder sb = new StringBuilder();
            // The innermost SELECT filters Components by `{0}` and `{1}`, then adds attribute
            // values as columns. CX is then inner-joined to the instance, processing and setup
            // sources, so components lacking any level drop out. A missing DirectModeType reads as
            // '1', and ComponentAdditionalID is always empty text.
            sb.Append(@"
SELECT
 CX.ComponentID
,CX.Name
,CX.Type
,CX.Comment
,CX.ParentID
,PI.ProcessID
,PI.InstanceName
,PI.InstanceComment
,PI.CurrentInstanceFlg
,PP.SequenceID
,PP.Category
,PP.ProcessComment
,PP.MachineName
,PP.ProcessType
,PP.ProcessName
,TS.NodeName
,TS.ProcessTimeInSeconds
,TS.Generator
,TS.IsMultiToolSetups
,TS.LayoutName
,TS.ProgramName
,TS.CreationTime
,TS.UpdateTime
,TS.ProcessStatus
,TS.ProgramID
,TS.PunchName
,TS.DieName
,TS.SetupNumber
,TS.ProgramComment
,CASE WHEN ((TS.MaterialSizeX Is Null) OR (TS.MaterialSizeX = '')) THEN CX.OpenX ELSE TS.MaterialSizeX END AS [Material Size X]
,CASE WHEN ((TS.MaterialSizeY Is Null) OR (TS.MaterialSizeY = '')) THEN CX.OpenY ELSE TS.MaterialSizeY END AS [Material Size Y]
,CASE WHEN ((TS.MaterialName Is Null) OR (TS.MaterialName = '')) THEN CX.MaterialName ELSE TS.MaterialName END AS [MaterialName]
,TS.MaterialCode
,TS.SetupFlg
,CASE WHEN (CX.DirectModeType Is Null) THEN '1' ELSE CX.DirectModeType END AS [DirectModeType]
,'' AS ComponentAdditionalID
,CX.Thickness AS Thickness
,CX.Material AS Material
,CX.OpenX AS [Open X]
,CX.OpenY AS [Open Y]
,CX.CreationTime AS CreationTime_CX
,CX.LastWriteTime AS LastWriteTime_CX
,CX.withBMF
,CX.withIGA
FROM
(
    ( ( (
    (
    SELECT
         CA.ComponentID AS ComponentID
        ,CA.Name AS Name
        ,CA.Type AS Type
        ,CA.Comment AS Comment
        ,CA.ParentID AS ParentID
        ,CA.CreationTime AS CreationTime
        ,CA.LastWriteTime AS LastWriteTime
        ,CA.withBMF AS withBMF
        ,CA.withIGA AS withIGA
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 2) AS Material
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 3) AS Thickness
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 4) AS MaterialName
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 5) AS OpenX
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 6) AS OpenY
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 20) AS DirectModeType
    FROM
        (SELECT ComponentID,Name,Type,Comment,ParentID,CreationTime,LastWriteTime, withBMF, withIGA From Components where ComponentID IN ({0}) {1}) AS CA
    )  AS CX 
    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN {4} AS PP ON CX.ComponentID = PP.ComponentID AND PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN {5} AS TS ON CX.ComponentID = TS.ComponentID AND PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
)
{2}
");
            // disabled
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Chooses AND or WHERE depending on whether the attribute filter already produced
                // a WHERE clause, so the outer query never gets two.
                sb.Append((whereString2.Length > 0 ? " AND" : " WHERE") + " (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0)");
            }

            // The fragments are format arguments, so braces inside them are inserted as-is and not
            // parsed as placeholders.
            string sql = string.Format(sb.ToString(), strIDs, whereString, whereString2, where_PI_table, where_PP_Table, where_TS_Table);
            return _accessor.Select(sql);
        }
    }
}
