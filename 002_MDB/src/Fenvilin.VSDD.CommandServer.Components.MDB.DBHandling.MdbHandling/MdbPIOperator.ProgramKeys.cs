/*
 * Builds SQL text for process-information queries and changes, then runs it through the shared
 * `_accessor` field, which is the only state these methods share. The two search methods turn a
 * `PISearchConditionRoot` into WHERE fragments by calling
 * `PIOperatorUtil.GetWhereFromPIConditions` once per table group. Each call gets a table-to-alias
 * map, and the fragments are placed into a `string.Format` template. The two key lookups escape
 * single quotes with `EscapeSqlValue` and read program IDs back from the reader. The
 * `editUpdateSQL` and `editInsertSQL` methods turn a column-to-value dictionary into one UPDATE or
 * INSERT statement, choosing the literal format by each value's runtime type, and run it at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.ProcessInformation;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    public partial class MdbPIOperator : IDbPIOperator, IDbHandling
    {
        #region パブリックメソッド

        #region IDbPIOperator メソッド

        /// <summary>
        ///     ブランクプログラムを取得する
        /// </summary>
        /// <param name="rootCond">PIサーチ条件</param>
        /// <returns>
        ///     無し  ：row=null
        ///     既存  ：row=既存のプログラム成形線情報
        /// </returns>
        public VSDDDataReader GetBlankProgram(PISearchConditionRoot rootCond, string strIdList, BlankSearchAngleType angleType, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // Passed unchanged as the third argument to both `GetWhereFromPIConditions` calls
            // below, whereas `GetPIListSelsavikV5` passes 0 or nothing.
            int nWhereNum = 1;
            // Maps table names to the aliases that the generated conditions must use. It is
            // cleared before each reuse so that each call sees only the aliases for its own part
            // of the query.
            Dictionary<string, string> dicTblAs = new Dictionary<string, string>();
            StringBuilder sbSQL = new StringBuilder();
            // Template placeholders: {0} is `strIdList`, inserted as-is inside `IN ( )`, so the
            // caller must supply an already formatted list. {1} is the angle and disabled filter,
            // and {2} is the PI condition. The `Documents` join keeps only tool setups that own at
            // least one document row. `ComponentPaths` limits results to leaves under nodes whose
            // `ParentID` is in the list. `AssignmentName` is `NodeName` only for Blanking rows not
            // named '000', and NULL otherwise.
            sbSQL.Append(@"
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
    ,IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName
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
            // Fills placeholder {1}. For any other angle type it stays empty unless the disabled
            // filter below is added, so no angle filtering is applied.
            StringBuilder sbAngleSql = new StringBuilder();
            if (angleType == BlankSearchAngleType.SearchAngleExist)
            {
                // Keeps only tool setups whose `AssignmentAngle` is NULL, empty or '0'.
                sbAngleSql.Append(@"AND (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')");
            }
            else if (angleType == BlankSearchAngleType.NotSearchAngle)
            {
                // A row is kept if its own angle is NULL, empty or '0', or if no setup with the
                // same ComponentID, ProcessID and SequenceID has such an angle or a later
                // UpdateTime. Example: if angles '90' and '180' exist with the '180' row updated
                // later, only the '180' row survives. If a '0' row also exists, only the '0' row
                // survives. The `<` is strict, so rows with equal times are not excluded by each
                // other.
                sbAngleSql.Append(@"AND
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
            //無効化されたプログラムを除外する場合
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Added to the same builder after any angle clause, so it also lands at {1} inside
                // the inner WHERE. The leading AND chains it to whatever precedes it.
                sbAngleSql.Append(@"
AND (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0)");
            }
            // The table names used in the conditions are mapped to the aliases of the inner query,
            // including the `Documents_forProg` key, which maps to the `Documents` join alias DC.
            dicTblAs.Clear();
            dicTblAs["Components"] = "AC";
            dicTblAs["ProcessInstance"] = "PI";
            dicTblAs["PartProcessing"] = "PP";
            dicTblAs["ToolSetup"] = "TS";
            dicTblAs["Documents_forProg"] = "DC";
            // The returned fragment has no leading keyword. It gets "AND" so that it can extend
            // the inner WHERE at {2`}`. An empty result leaves {2} empty.
            string strWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTblAs, nWhereNum);
            if (0 < strWhere.Length)
            {
                strWhere = "AND " + strWhere;
            }
            // Attribute conditions are aliased to AC, which after the template's closing "AS AC"
            // names the outer derived table. They therefore filter its projected columns.
            dicTblAs.Clear();
            dicTblAs["Attributes"] = "AC";
            string strAttWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTblAs, nWhereNum);
            if (0 < strAttWhere.Length)
            {
                // This fragment is appended to the template itself before `string.Format` runs, so
                // its braces are doubled. Without that, a brace in a condition value would be read
                // as a format item. `strWhere` and `strIdList` are passed as arguments and need no
                // doubling.
                sbSQL.Append("WHERE " + strAttWhere.Replace("{", "{{").Replace("}", "}}"));
            }

            string strSQL = string.Format(sbSQL.ToString(), strIdList, sbAngleSql.ToString(), strWhere);
            // The returned reader is handed to the caller, which must dispose it, as the lookup
            // methods below do with their own readers.
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// 指定した条件の programIDを探す。
        /// </summary>
        /// <param name="componentID"></param>
        /// <param name="instanceName"></param>
        /// <param name="processName"></param>
        /// <param name="machineName"></param>
        /// <param name="programName"></param>
        /// <param name="layoutName"></param>
        /// <returns></returns>
        public string GetProgramIDByKeys(string componentID, string instanceName, string processName, string machineName, string programName, string layoutName)
        {
            // Uses comma joins with equality conditions on the shared ComponentID, ProcessID and
            // SequenceID keys. Each key value is placed inside single quotes.
            string strSQL = @"
SELECT 
	TS.ProgramID
FROM
	Components CO,
	ProcessInstance PI,
	PartProcessing PP,
	ToolSetup TS
WHERE
    CO.ComponentID = '{0}' AND
	PI.InstanceName = '{1}' AND
	PP.ProcessName = '{2}' AND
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
            // `EscapeSqlValue` doubles single quotes so that a value such as O'Neil stays inside
            // its literal. A null key comes back null and `string.Format` renders it as nothing,
            // so that column is compared with ''.
            strSQL = string.Format(strSQL, EscapeSqlValue(componentID), EscapeSqlValue(instanceName), EscapeSqlValue(processName), EscapeSqlValue(machineName), EscapeSqlValue(programName), EscapeSqlValue(layoutName));

            // Stays null when the query returns no rows.
            string programID = null;
            using (VSDDDataReader row = _accessor.Select(strSQL))
            {
                int dataNum = 0;
                while (row.Read())
                {
                    // A second row makes the result ambiguous, so null is returned, the same as
                    // for no match. Example: 0 rows gives null, 1 row gives its ID, and 2 or more
                    // rows give null. The using block still disposes the reader on this early
                    // return.
                    if (dataNum >= 1)
                    {
                        return null;
                    }
                    programID = row.GetString("ProgramID");
                    ++dataNum;
                }
            }
            return programID;
        }

        /// <summary>
        /// 指定した条件の programIDを探す。
        /// </summary>
        /// <param name="componentID"></param>
        /// <param name="instanceName"></param>
        /// <param name="processName"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public List<string> GetProgramIDsByKeys(string componentID, string instanceName, string processName, string machineName)
        {
            // Same lookup without the program-name and layout-name filters, so it can match
            // several tool setups.
            string strSQL = @"
SELECT 
	TS.ProgramID
FROM
	Components CO,
	ProcessInstance PI,
	PartProcessing PP,
	ToolSetup TS
WHERE
    CO.ComponentID = '{0}' AND
	PI.InstanceName = '{1}' AND
	PP.ProcessName = '{2}' AND
	PP.MachineName = '{3}' AND
	CO.ComponentID = PI.ComponentID AND
	PI.ComponentID = PP.ComponentID AND
	PP.ComponentID = TS.ComponentID AND
	PI.ProcessID = PP.ProcessID AND
	PP.ProcessID = TS.ProcessID AND
	PP.SequenceID = TS.SequenceID
";
            // Only single quotes are escaped here. Double quotes pass through unchanged.
            strSQL = string.Format(strSQL, EscapeSqlValue(componentID), EscapeSqlValue(instanceName), EscapeSqlValue(processName), EscapeSqlValue(machineName));

            List<string> progIdList = new List<string>();
            using (VSDDDataReader row = _accessor.Select(strSQL))
            {
                while (row.Read())
                {
                    string prog = string.Empty;
                    prog = row.GetString("ProgramID");
                    // IDs are added in reader order and duplicates are kept. With no match the
                    // method returns an empty list, not null.
                    progIdList.Add(prog);
                }
            }
            return progIdList;
        }

        /// <summary>
        /// PI情報を更新する
        /// </summary>
        /// <param name="sb">  SQL文進捗　シリアライズ用う</param>
        /// <param name="tbl"> テーブル名 </param>
        /// <param name="cond"> PIサ―チ条件 </param>
        /// <param name="values"></param>
        /// <returns></returns>
        public int editUpdateSQL(ref StringBuilder sb, string tbl, PISearchCondition cond, Dictionary<string, object> values)
        {
            //編集準備
            if (sb == null) { throw new ArgumentNullException("sb"); }
            // Appends to the caller's builder without clearing it, so any earlier content comes
            // before "UPDATE". Because `sb` is passed by ref, the caller can read the full
            // statement afterwards.
            sb.Append("UPDATE ");
            sb.Append(tbl);
            sb.Append(" SET ");
            // Counts the assignments written, so a separator goes only before the second and later
            // ones.
            int itemNum = 0;
            foreach (KeyValuePair<string, object> value in values)
            {
                //区切りの付加
                if (0 < itemNum)
                {
                    sb.Append(",\r\n");
                }
                itemNum++;

                //値の付加
                if (value.Value is string)
                {
                    //文字列型はSQLで扱う値に成形
                    //SQL_col_name_='SQL_value'

                    if (value.Key.ToLower().Equals("componentid"))
                    {//コンポーネントIDは独自の制限を掛ける
                        // `ComponentID` values are passed through `Component.GetRealId` before
                        // quoting. Both single and double quotes are then doubled.
                        string strComponentID = Component.GetRealId((string)value.Value);
                        strComponentID = strComponentID.Replace("'", "''");
                        strComponentID = strComponentID.Replace("\"", "\"\"");
                        sb.Append(string.Format("{0}='{1}'", value.Key, strComponentID));
                    }
                    else if (value.Key.ToLower().Equals("parentid"))
                    {//parentIDを登録するときは、バックアウトの為にフォルダ優先とする
                        string strRealID = null;
                        int strLen = ((string)value.Value).Length;
                        // Parent IDs are chosen by length. A 33-character value is used as is.
                        // Fewer than 32 characters throws `ArgumentException`. Exactly 32
                        // characters triggers a folder lookup.
                        if (strLen == 33)
                        {//strParentID がどうか区別するために、先頭に"."が付くので、長さが33だとコンポ。
                            strRealID = (string)value.Value;
                        }
                        else if (strLen < 32)
                        {
                            throw new ArgumentException("parentID value < 32char.");
                        }
                        else if (strLen == 32)
                        {//32だとIDの可能性もある
                            // Creates a new `MdbFolder` on the same `_accessor`. If it finds a
                            // path for the folder form of the ID, the folder ID is used; otherwise
                            // the component ID is used.
                            string path = ((IDbFolder)new MdbFolder(_accessor)).FindFolderPath(Folder.GetRealId((string)value.Value));
                            if (!string.IsNullOrEmpty(path))
                            {//解らな場合は消されている可能性がある
                                strRealID = Folder.GetRealId((string)value.Value);
                            }
                            else
                            {
                                strRealID = Component.GetRealId((string)value.Value);
                            }
                        }
                        string strParentID = strRealID;
                        strParentID = strParentID.Replace("'", "''");
                        strParentID = strParentID.Replace("\"", "\"\"");
                        sb.Append(string.Format("{0}='{1}'", value.Key, strParentID));
                    }
                    else
                    {//上記以外は一般的な対応
                        // Any other string is quoted after doubling single and double quotes. For
                        // example, a value of it's becomes `Col='it''s'`.
                        string strVal = (string)value.Value;
                        strVal = strVal.Replace("'", "''");
                        strVal = strVal.Replace("\"", "\"\"");
                        sb.Append(string.Format("{0}='{1}'", value.Key, strVal));
                    }
                }
                else if (value.Value is bool)
                {
                    //boolean型はSQLで扱う値に成形
                    //SQL_col_name_='SQL_Value'
                    string wkVal = null;
                    // Booleans are written as the quoted text 'True' or 'False', not as numbers.
                    if ((bool)value.Value == true)
                    {
                        wkVal = "True";
                    }
                    else
                    {
                        wkVal = "False";
                    }
                    sb.Append(string.Format("{0}='{1}'", value.Key, wkVal));
                }
                else if (value.Value is DateTime)
                {
                    DateTime dt = (DateTime)value.Value;
                    // Writes a #-delimited date literal in Year/Month/Day Hour:Minute:Second
                    // order. The numbers are not zero-padded and fractional seconds are dropped.
                    sb.Append(string.Format("{0}=#{1}/{2}/{3} {4}:{5}:{6}#", value.Key, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second));
                }
                else if (value.Value is double)
                {
                    //数値型はSQLで扱う値に成形
                    //seal_col_name_=SQL_Value
                    sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}={1}", value.Key, value.Value));
                }
                else if (value.Value is System.Int64)
                {
                    //数値型はSQLで扱う値に成形
                    //seal_col_name_=SQL_Value
                    sb.Append(string.Format("{0}={1}", value.Key, value.Value));
                }
                else if (value.Value == null)
                {
                    // A null value is written as the unquoted keyword NULL.
                    sb.Append(string.Format("{0}={1}", value.Key, "NULL"));
                }
                //上記以外はエラー
                else
                {
                    // Any other type throws. The assignments already appended stay in the caller's
                    // builder.
                    throw new ArgumentException(string.Format("update value {0}/{1} is invalid.", value.Key, value.Value));
                }
            }

            // With a null condition, no WHERE clause is written, so the statement applies to every
            // row of `tbl`.
            if (cond != null)
            {
                sb.Append(" WHERE ");
                Dictionary<string, string> dicTblAs = new Dictionary<string, string>();
                // All four table names map to `tbl` itself, so the condition's columns are
                // qualified with the table being updated.
                dicTblAs["ToolSetup"] = tbl;
                dicTblAs["PartProcessing"] = tbl;
                dicTblAs["ProcessInstance"] = tbl;
                dicTblAs["Components"] = tbl;
                // Appends the conditions straight into `sb` and returns how many it wrote.
                int whereCnt = ParsePICondition.parsePICondition(cond, ref dicTblAs, ref sb);
                // 条件が無い場合にはWHEREを消す。
                if (whereCnt < 1)
                {
                    // Removes the " WHERE " appended above. This relies on nothing having been
                    // appended when the count is below one.
                    sb.Length = sb.Length - " WHERE ".Length;
                }
            }

            //SQL文実行
            string strSql = sb.ToString();
            // Returns the accessor's `Update` result unchanged.
            return _accessor.Update(strSql);
        }

        /// <summary>
        /// PI情報を追加する。
        /// </summary>
        /// <param name="sb"> SQL文進捗　シリアライズ用う</param>
        /// <param name="tbl"> テーブル名 </param>
        /// <param name="values"> データ</param>
        /// <returns></returns>
        public int editInsertSQL(ref StringBuilder sb, string tbl, Dictionary<string, object> values)
        {
            //編集準備
            if (sb == null) { throw new ArgumentNullException("sb"); }
            // `tbl` is checked here because it is lowercased later when testing for ToolSetup.
            if (tbl == null) { throw new ArgumentNullException("tbl"); }

            // Column names go into `sb` and literals into `sbStr`. Each branch appends to both, so
            // the two lists stay in the same order, and they are joined only at the end.
            sb.Append("INSERT INTO ");
            sb.Append(tbl);
            sb.Append("(");
            StringBuilder sbStr = new StringBuilder();
            int itemNum = 0;
            foreach (KeyValuePair<string, object> value in values)
            {
                //格納先のProgramID, ProcessStatusは排除
                if (!value.Key.ToLower().Equals("programid") && !value.Key.ToLower().Equals("processstatus"))
                {
                    // One counter drives the comma in both builders, so the column and value lists
                    // always have the same number of items.
                    if (0 < itemNum)
                    {
                        sb.Append(",");
                        sbStr.Append(",");
                    }
                    itemNum++;

                    //値の付加
                    if (value.Value is string)
                    {
                        //文字列型はSQLで扱う値に成形
                        //SQL_col_name_='SQL_value'
                        if (value.Key.ToLower().Equals("componentid"))
                        {//コンポーネントIDは独自の制限を掛ける
                            sb.Append(string.Format("{0}", value.Key));
                            // Same component-ID handling as in `editUpdateSQL`: `GetRealId`, then
                            // single and double quotes doubled.
                            string strComponentID = Component.GetRealId((string)value.Value);
                            strComponentID = strComponentID.Replace("'", "''");
                            strComponentID = strComponentID.Replace("\"", "\"\"");
                            sbStr.Append(string.Format("'{0}'", strComponentID));
                        }
                        else if (value.Key.ToLower().Equals("parentid"))
                        {//parentIDを登録するときは、バックアウトの為にフォルダ優先とする
                            string strRealID = null;
                            int strLen = ((string)value.Value).Length;
                            // Same length rule as in `editUpdateSQL`. 33 characters is taken as
                            // is, under 32 throws, and 32 checks for a folder path first.
                            if (strLen == 33)
                            {//strParentID がどうか区別するために、先頭に"."が付くので、長さが33だとコンポ。
                                strRealID = (string)value.Value;
                            }
                            else if (strLen < 32)
                            {
                                throw new ArgumentException("parentID value < 32char.");
                            }
                            else if (strLen == 32)
                            {//32だとIDの可能性もある
                                string path = ((IDbFolder)new MdbFolder(_accessor)).FindFolderPath(Folder.GetRealId((string)value.Value));
                                if (!string.IsNullOrEmpty(path))
                                {//解らな場合は消されている可能性がある
                                    strRealID = Folder.GetRealId((string)value.Value);
                                }
                                else
                                {
                                    strRealID = Component.GetRealId((string)value.Value);
                                }
                            }
                            sb.Append(string.Format("{0}", value.Key));
                            string strParentID = strRealID;
                            strParentID = strParentID.Replace("'", "''");
                            strParentID = strParentID.Replace("\"", "\"\"");
                            sbStr.Append(string.Format("'{0}'", strParentID));
                        }
                        else
                        {//上記以外は一般的な対応
                            sb.Append(string.Format("{0}", value.Key));
                            string strVal = (string)value.Value;
                            strVal = strVal.Replace("'", "''");
                            strVal = strVal.Replace("\"", "\"\"");
                            sbStr.Append(string.Format("'{0}'", strVal));
                        }
                    }
                    else if (value.Value is bool)
                    {
                        //boolean型はSQLで扱う値に成形
                        //SQL_col_name_='SQL_Value'
                        string wkVal = null;
                        if ((bool)value.Value == true)
                        {
                            wkVal = "True";
                        }
                        else
                        {
                            wkVal = "False";
                        }
                        sb.Append(string.Format("{0}", value.Key));
                        sbStr.Append(string.Format("'{0}'", wkVal));
                    }
                    else if (value.Value is DateTime)
                    {
                        //Access 2003以降日付時刻型の取得方法が変わったので万国共通表記に変更
                        sb.Append(string.Format("{0}", value.Key));
                        DateTime dt = (DateTime)value.Value;
                        // Same unpadded #Year/Month/Day Hour:Minute:Second# literal as the update
                        // path, without fractional seconds.
                        sbStr.Append(string.Format("#{0}/{1}/{2} {3}:{4}:{5}#", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second));
                    }
                    else if (value.Value is double)
                    {
                        //数値型はSQLで扱う値に成形
                        //seal_col_name_=SQL_Value
                        sb.Append(string.Format("{0}", value.Key));
                        // Invariant culture keeps '.' as the decimal separator in the VALUES list.
                        sbStr.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value.Value));
                    }
                    else if (value.Value is System.Int64)
                    {
                        //数値型はSQLで扱う値に成形
                        //seal_col_name_=SQL_Value
                        sb.Append(string.Format("{0}", value.Key));
                        // Only `Int64` reaches this branch. Other integer types are rejected
                        // below.
                        sbStr.Append(string.Format("{0}", value.Value));
                    }
                    else if (value.Value == null)
                    {
                        sb.Append(string.Format("{0}", value.Key));
                        // A null value becomes unquoted NULL in the VALUES list.
                        sbStr.Append(string.Format("{0}", "NULL"));
                    }
                    //上記以外はエラー
                    else
                    {
                        throw new ArgumentException(string.Format("insert value {0}/{1} is invalid.", value.Key, value.Value));
                    }
                }
            }
            // For ToolSetup, a new ID from `PIOperatorUtil.CreateProgramID` is always written as
            // `ProgramID`, so any `ProgramID` the caller passes is ignored. The table-name test
            // ignores case.
            if (tbl.ToLower().Equals("toolsetup"))
            {
                if (0 < itemNum)
                {
                    sb.Append(",");
                    sbStr.Append(",");
                }
                itemNum++;

                string strProgID = PIOperatorUtil.CreateProgramID();
                sb.Append("ProgramID");
                string strComponentID = strProgID;
                strComponentID = strComponentID.Replace("'", "''");
                strComponentID = strComponentID.Replace("\"", "\"\"");
                sbStr.Append(string.Format("'{0}'", strComponentID));
            }
            // `ProcessStatus` is then appended as the last ToolSetup column.
            if (tbl.ToLower().Equals("toolsetup"))
            {
                if (0 < itemNum)
                {
                    sb.Append(",");
                    sbStr.Append(",");
                }
                itemNum++;

                object objProcessStatus;
                sb.Append(string.Format("{0}", "ProcessStatus"));
                // The lookup uses the dictionary's own comparer with the exact key
                // "ProcessStatus", while the skip above ignored case. A key spelled differently
                // can therefore be dropped and replaced by the default.
                if (values.TryGetValue("ProcessStatus", out objProcessStatus))
                {
                    // The stored object is written through string concatenation and wrapped in
                    // single quotes. For example, a boxed true becomes 'True' and a null entry
                    // becomes ''.
                    sbStr.Append("'" + objProcessStatus + "'");
                }
                else
                {
                    // When no status is given, the default is the text 'False'.
                    sbStr.Append("'False'");
                }
            }
            // Closes the column list and adds the collected literals as the VALUES list.
            sb.Append(") \r\nVALUES (");
            sb.Append(sbStr.ToString());
            sb.Append(")");
            //SQL発行:実行結果を取得
            string strSql = sb.ToString();
            // Returns the accessor's `Insert` result unchanged.
            return _accessor.Insert(strSql);

        }

        /// <summary>
        /// Convenience overload that passes `AvailabilitySettingOff` as the disabled-processing
        /// status.
        /// </summary>
        public VSDDDataReader GetPIListSelsavikV5(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly)
        {
            return GetPIListSelsavikV5(rootCond, compIDs, bCurrentOnly, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// GetPIListSelsavikV5で変更があルため個別に記述
        /// </summary>
        /// <param name="rootCond"></param>
        /// <param name="compIDs"></param>
        /// <param name="bCurrentOnly"></param>
        /// <param name="disableProcessingStatus">プログラム展開無効化の動作</param>
        /// <returns></returns>
        public VSDDDataReader GetPIListSelsavikV5(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // Each table group gets its own condition fragment, built with a separate alias map.
            // The fragment is inlined where that table is read, rather than collected in one outer
            // WHERE.
            Dictionary<string, string> dicTblAs = new Dictionary<string, string>();
            //Componentsを弾く条件式の生成
            dicTblAs.Clear();
            // Conditions on both `Components` and `Components_forBEND` use the alias CZ, so one
            // strip removes them both.
            dicTblAs["Components"] = "CZ";
            dicTblAs["Components_forBEND"] = "CZ";
            string strCompWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTblAs);
            if (0 < strCompWhere.Length)
            {
                // The fragment goes inside the unaliased `SELECT` from `Components`, so "CZ." is
                // replaced with a space. Every occurrence of the text "UpdateTime" is renamed to
                // "LastWriteTime", the column name used in `Components`.
                strCompWhere = strCompWhere.Replace("CZ.", " ").Replace("UpdateTime", "LastWriteTime");//CZ.と最終更新日時列名の変更が必要
                // Placed at {1}, right after `ComponentID IN ({0})`, so it can only narrow the
                // given ID list.
                strCompWhere = " AND " + strCompWhere;//リストの宣言が優先のため、条件で AND 連携のみの対応
            }
            //２次元CADで使用するAttributeを弾く条件式の生成
            dicTblAs.Clear();
            // Attribute conditions lose their CX prefix and become a WHERE at {2}, after the
            // joined FROM.
            dicTblAs["Attributes"] = "CX";
            string strAttWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTblAs);
            if (0 < strAttWhere.Length)
            {
                strAttWhere = strAttWhere.Replace("CX.", " ");//CX.指定の排除　全部抽出して結合したときの指定が異なるため
                strAttWhere = " WHERE " + strAttWhere;
            }

            //ProcessInstance（ProcessID等を含む）を弾く条件式の生成
            dicTblAs.Clear();
            dicTblAs["ProcessInstance"] = "PI";
            string strProcInsTableName = "ProcessInstance";
            string strProcInsWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTblAs);
            // There are four cases for ProcessInstance. Conditions with current-only produce a
            // subquery with both filters. Conditions alone produce a subquery with only the
            // conditions. Current-only alone produces a subquery on `CurrentInstanceFlg='1'`. With
            // neither, the plain table name is used.
            if (0 < strProcInsWhere.Length)
            {
                //AccessはProcessIDを検索条件に含めるとコンポーネントIDが消えてしまうことがある
                if (bCurrentOnly)
                {
                    strProcInsTableName = "(\r\n" +
                        "SELECT * FROM ProcessInstance" +
                        " WHERE " + strProcInsWhere.Replace("PI.", " ") + " AND CurrentInstanceFlg='1'" + "\r\n)";
                }
                else
                {
                    strProcInsTableName = "(\r\n" +
                        "SELECT * FROM ProcessInstance" +
                        " WHERE " + strProcInsWhere.Replace("PI.", " ") + "\r\n)";
                }
            }
            else
            {
                if (bCurrentOnly)
                {
                    strProcInsTableName = "(\r\n" +
                        "SELECT * FROM ProcessInstance" +
                        " WHERE CurrentInstanceFlg='1'" + "\r\n)";
                }
            }

            //PartProcessing（Category等を含む）を弾く条件式の生成
            dicTblAs.Clear();
            dicTblAs["PartProcessing"] = "PP";
            // PartProcessing is always narrowed to Category='Bending', and any conditions are
            // appended after "AND" with the PP prefix removed.
            string strPartProcTableName = "(SELECT * FROM PartProcessing WHERE Category='Bending')";//ベンドだけに変更
            string strPartProcWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTblAs, 0);
            if (0 < strPartProcWhere.Length)
            {
                strPartProcTableName = "(\r\n" +
                    "SELECT * FROM PartProcessing" +
                    " WHERE Category='Bending' AND" + strPartProcWhere.Replace("PP.", " ") + "\r\n)";
            }

            //ToolSetup（Documentテーブルの置き換え）を弾く条件式の生成
            dicTblAs.Clear();
            dicTblAs["ToolSetup"] = "TS";
            // ToolSetup stays a plain table name unless conditions exist, in which case it becomes
            // a filtered subquery with the TS prefix removed.
            string strDocTableName = "ToolSetup";
            string strDocWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTblAs, 0);
            if (0 < strDocWhere.Length)
            {
                strDocTableName = "(\r\n" +
                    "SELECT * FROM ToolSetup" +
                    " WHERE " + strDocWhere.Replace("TS.", " ") + "\r\n)";
            }

            StringBuilder sbSQL = new StringBuilder();
            // Placeholders {3}, {4} and {5} take the table names or subqueries built above. The
            // `IIF` columns fall back to the component's `OpenX`, `OpenY` and `MaterialName`
            // attributes when the tool setup value is null or empty. `DirectModeType` defaults to
            // '1', and `ComponentAdditionalID` is always an empty string.
            sbSQL.Append(@"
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
,IIF(((TS.MaterialSizeX Is Null) OR (TS.MaterialSizeX = '')), CX.OpenX, TS.MaterialSizeX) AS [Material Size X]
,IIF(((TS.MaterialSizeY Is Null) OR (TS.MaterialSizeY = '')), CX.OpenY, TS.MaterialSizeY) AS [Material Size Y]
,IIF(((TS.MaterialName Is Null) OR (TS.MaterialName = '')), CX.MaterialName, TS.MaterialName) AS [MaterialName]
,TS.MaterialCode
,TS.SetupFlg
,IIF((CX.DirectModeType Is Null), '1', CX.DirectModeType) AS [DirectModeType]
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
            //無効化されたプログラムを除外する場合
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Chooses AND when {2} already holds a WHERE from the attribute conditions, and
                // WHERE otherwise. This keeps the statement valid in both cases.
                sbSQL.Append(0 < strAttWhere.Length ? " AND" : " WHERE");
                sbSQL.Append(" (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0)");
            }

            // The fragments are passed as format arguments, so only the template's own braces are
            // read as placeholders.
            string strSQL =
                string.Format(sbSQL.ToString(), compIDs, strCompWhere, strAttWhere,
                    strProcInsTableName, strPartProcTableName, strDocTableName);

            //SQL発行:実行結果を取得
            return _accessor.Select(strSQL);
        }
        #endregion

        #endregion

        #region プライベートメソッド
        /// <summary>
        /// SQL文字列リテラル用に単一引用符をエスケープする
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ後の値</returns>
        private static string EscapeSqlValue(string value)
        {
            // Only single quotes are doubled, and a null input is returned as null, not as an
            // empty string.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}
