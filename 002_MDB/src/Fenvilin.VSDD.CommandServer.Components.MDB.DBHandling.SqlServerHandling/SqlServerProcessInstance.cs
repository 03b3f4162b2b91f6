/*
 * Builds SQL Server statements against the ProcessInstance table and its joined tables
 * (PartProcessing, ToolSetup, Components, TubeInfo, folder and component path tables), then hands
 * each finished string to the shared SqlServerAccessor for select, insert, update or delete.
 * Queries are built in one of three ways: as named parameters passed with the SQL, as quoted
 * placeholder text passed through DBHandlingUtil.SqlMake with a Hashtable of keys, or as caller
 * text formatted straight into the SQL. Read methods return the accessor's VSDDDataReader
 * unchanged, and write methods return the accessor's affected-row count. Most methods are
 * independent, with no required call order beyond having an accessor set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// The IDbProcessInstance implementation for SQL Server; every method runs through the one
    /// accessor held in _accessor.
    /// </summary>
    public class SqlServerProcessInstance : IDbProcessInstance
    {
        /// <summary>
        /// Typed as SqlServerAccessor rather than IDbAccessor so the parameterised Select and
        /// Update overloads used below are reachable.
        /// </summary>
        private SqlServerAccessor _accessor;

        /// <summary>
        /// The setter casts, so assigning any IDbAccessor that is not a SqlServerAccessor throws
        /// InvalidCastException instead of being stored.
        /// </summary>
        public IDbAccessor Accessor { get => _accessor; set => _accessor = (SqlServerAccessor)value; }

        public SqlServerProcessInstance(SqlServerAccessor accessor)
        {
            _accessor = accessor;
        }

        /// <summary>
        /// Deletes process instances whose ComponentID is in componentIds, keeping some of them
        /// depending on the flags, and returns the accessor's delete count.
        /// </summary>
        public int DeleteByComponentIds(List<string> componentIds, bool withoutRobot, bool notLoadWeldProgramFromSem)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"
DELETE FROM ProcessInstance
WHERE ComponentID IN (");
            // The text from createQueryIn is placed directly between the IN parentheses, so it
            // must already be a valid SQL list for the given IDs.
            string queryIn = DBHandlingUtil.createQueryIn(componentIds);
            sql.Append(queryIn);

            sql.Append(")");
            // The exclusion matches on ProcessID alone against every PartProcessing row with
            // ProcessType 'RobotBending', not only rows of the same component.
            if (withoutRobot)
            {
                sql.Append(@" AND 
    NOT
    (
        ProcessInstance.ProcessID IN
        (
            SELECT
                PartProcessing.ProcessID
            FROM
                PartProcessing
            WHERE
                PartProcessing.ProcessType = 'RobotBending'
        )
    )
");
            }

            // Appended after the robot clause with AND, so with both flags set an instance
            // survives if its ProcessID appears as either RobotBending or Welding.
            if (notLoadWeldProgramFromSem)
            {
                sql.Append(@" 
AND NOT
(
	ProcessInstance.ProcessID IN
	(
		SELECT
		PartProcessing.ProcessID
		FROM
		PartProcessing
		WHERE
		PartProcessing.Category = 'Welding'
	)
)
                ");
            }

            string query = sql.ToString();
            return _accessor.Delete(query);
        }

        /// <summary>
        /// Removes instances of the descendant components (CP.Hop &gt; 0 leaves out each component
        /// itself) of components whose parent is a folder under the given folder.
        /// </summary>
        public int DeleteForProcessInstanceFolder(Hashtable dbKey)
        {
            // '@folderId' sits inside quotes, so SQL Server reads it as literal text; the value
            // has to be put there by SqlMake using dbKey before the delete runs.
            string query = @"
delete from ProcessInstance where
ComponentID in (
  select CP.LeafID
  from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@folderId'
    and C.ComponentID = CP.NodeID
    and CP.Hop > 0
    and FP.LeafID = C.ParentID)";

            query = DBHandlingUtil.SqlMake(query, dbKey);
            return _accessor.Delete(query);
        }

        /// <summary>
        /// Unlike DeleteForProcessInstanceFolder, this only reaches components directly parented by
        /// a folder in the FolderPaths subtree, not their descendants.
        /// </summary>
        public int DeleteForProcessInstanceFolderTop(Hashtable dbKey)
        {
            string query = @"
delete from ProcessInstance where
ComponentID in (
  select C.ComponentID
  from FolderPaths as FP, Components as C
  where FP.NodeID = '@folderId'
  and FP.LeafID = C.ParentID)";

            query = DBHandlingUtil.SqlMake(query, dbKey);
            return _accessor.Delete(query);
        }

        /// <summary>
        /// Returns tool setup rows joined to their process instance and part processing step,
        /// filtered to the listed components with one bound parameter per ID.
        /// </summary>
        public VSDDDataReader GetToolSetupProgramIDs(List<string> listComponentID)
        {
            // A null list throws, but an empty list is allowed and adds no filter, so the query
            // then returns the joined rows for every component.
            if (listComponentID == null)
            {
                throw new ArgumentNullException("listComponentID");
            }

            string query = @"
SELECT
    ToolSetup.ComponentID,
    ToolSetup.ProcessID,
    ProcessInstance.InstanceName,
    PartProcessing.Category,
    PartProcessing.ProcessName,
    PartProcessing.MachineName,
    PartProcessing.AssySetupName,
    ToolSetup.NodeName,
    ToolSetup.LayoutName,
    ToolSetup.ProgramName,
    ToolSetup.Line,
    ToolSetup.ProgramID,
    ToolSetup.ProcessStatus,
    ToolSetup.ProgramDisabled,
    ToolSetup.ProgramStatus
FROM 
    ProcessInstance, PartProcessing, ToolSetup 
WHERE 
    ProcessInstance.ComponentID = PartProcessing.ComponentID AND
    ProcessInstance.ProcessID = PartProcessing.ProcessID AND
    PartProcessing.ComponentID = ToolSetup.ComponentID AND
    PartProcessing.ProcessID = ToolSetup.ProcessID AND
    PartProcessing.SequenceID = ToolSetup.SequenceID";

            // Example: for ["A", "B"] this appends " AND ( ToolSetup.ComponentID = @ComponentId0
            // OR ToolSetup.ComponentID = @ComponentId1)" and binds @ComponentId0 = "A",
            // @ComponentId1 = "B".
            StringBuilder whereBuilder = new StringBuilder();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            int currentCount = 0;
            foreach (string id in listComponentID)
            {
                if (currentCount == 0)
                {
                    whereBuilder.Append(" AND (");
                }
                else
                {
                    whereBuilder.Append(" OR");
                }

                string paramName = "@ComponentId" + currentCount;
                whereBuilder.Append(string.Format(" ToolSetup.ComponentID = {0}", paramName));
                // A parameter name is built from the loop counter, so duplicate IDs in the list
                // still get distinct names and do not collide in the dictionary.
                parameters.Add(paramName, id);
                currentCount++;
            }

            // The closing parenthesis is only added when an opening " AND (" was written, that is
            // when the list had at least one ID.
            if (whereBuilder.Length > 0)
            {
                whereBuilder.Append(")");
            }

            query += whereBuilder.ToString();

            return _accessor.Select(query, parameters);
        }

        public VSDDDataReader GetInstanceNames(string componentID)
        {
            const string sql = @"
SELECT 
    InstanceName,
    CurrentInstanceFlg,
    ProcessID
FROM 
    ProcessInstance 
WHERE 
    ProcessInstance.ComponentID = @ComponentId
";
            Dictionary<string, object> parameters = new Dictionary<string, object>() { { "@ComponentId", componentID } };

            return _accessor.Select(sql, parameters);
        }

        /// <summary>
        /// Reads one instance row by its ComponentID and ProcessID; both quoted placeholders are
        /// filled by SqlMake from selKey since no parameters reach the accessor.
        /// </summary>
        public VSDDDataReader Select(Hashtable selKey)
        {
            string query = @"
SELECT 
    ComponentID, 
    ProcessID, 
    InstanceName, 
    InstanceComment, 
    MergedUnfold, 
    SizeX, 
    SizeY, 
    LineCount, 
    FormingUp, 
    FormingDown, 
    ExtUp, 
    ExtDown, 
    AvoidBendDeformation, 
    Quality, 
    Specification, 
    Rotation, 
    ThreeZT
FROM ProcessInstance
WHERE ComponentID = '@ComponentID' AND
      ProcessID  = '@ProcessID'";

            query = DBHandlingUtil.SqlMake(query, selKey);
            return _accessor.Select(query);
        }

        /// <summary>
        /// Builds one INSERT whose column list and VALUES list are filled in the same dictionary
        /// order, so the n-th column always pairs with the n-th value.
        /// </summary>
        public int Insert(Dictionary<string, object> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            StringBuilder sql = new StringBuilder();
            sql.Append("INSERT INTO ProcessInstance ");
            sql.Append("(");
            StringBuilder insValues = new StringBuilder();
            int count = 0;
            foreach (KeyValuePair<string, object> kv in values)
            {
                // A comma goes before every entry except the first, in both lists at once, keeping
                // them aligned.
                if (count > 0)
                {
                    sql.Append(",");
                    insValues.Append(",");
                }
                count++;

                // Strings get their single and double quotes doubled before being wrapped in
                // quotes, so O'Neil is written as 'O''Neil'.
                if (kv.Value is string)
                {
                    // ComponentIDは小文字になることがあるので大文字に置き換える 
                    if (kv.Key.ToLower().Equals("componentid"))
                    {
                        sql.Append(string.Format("{0}", kv.Key));
                        string realId = Component.GetRealId((string)kv.Value);
                        // シングルクォーテーション、ダブルクォーテーション対応
                        realId = realId.Replace("\'", "\'\'");
                        realId = realId.Replace("\"", "\"\"");
                        insValues.Append(string.Format("'{0}'", realId));
                    }
                    else
                    {
                        sql.Append(string.Format("{0}", kv.Key));
                        string val = (string)kv.Value;
                        // シングルクォーテーション、ダブルクォーテーション対応
                        val = val.Replace("\'", "\'\'");
                        val = val.Replace("\"", "\"\"");
                        // The N prefix makes SQL Server treat the literal as Unicode so non-ASCII
                        // text keeps its characters.
                        insValues.Append(string.Format("N'{0}'", val));
                    }
                }
                else if (kv.Value is double)
                {
                    sql.Append(string.Format("{0}", kv.Key));
                    // Invariant culture fixes the decimal separator, so 1.5 is written as 1.5 even
                    // where the current culture would produce 1,5.
                    insValues.Append(string.Format(CultureInfo.InvariantCulture, "{0}", kv.Value));
                }
                else if (kv.Value is long)
                {
                    sql.Append(string.Format("{0}", kv.Key));
                    insValues.Append(string.Format("{0}", kv.Value));
                }
                else if (kv.Value == null)
                {
                    sql.Append(string.Format("{0}", kv.Key));
                    insValues.Append(string.Format("NULL"));
                }
                else
                {
                    // Only string, double, long and null values are accepted; an int, decimal,
                    // bool or DateTime value lands here and throws, so callers must box whole
                    // numbers as long.
                    throw new ArgumentException(string.Format("insert value {0}/{1} is invalid.", kv.Key, kv.Value));
                }
            }
            sql.Append(@"
) 
VALUES 
(");
            sql.Append(insValues.ToString());
            sql.Append(")");

            string query = sql.ToString();
            return _accessor.Insert(query);
        }

        /// <summary>
        /// Deletes rows matching the search condition tree, with the WHERE text written by
        /// ParsePICondition into the same builder.
        /// </summary>
        public int Delete(PISearchCondition cond)
        {
            StringBuilder query = new StringBuilder();


            query.Append("DELETE FROM ProcessInstance ");

            query.Append(" WHERE ");

            // The table-name map is passed by reference with ProcessInstance already present, so
            // the parser can name or add tables as it needs.
            Dictionary<string, string> tableNames = new Dictionary<string, string>();
            tableNames["ProcessInstance"] = "ProcessInstance";
            int whereLength = ParsePICondition.parsePICondition(cond, ref tableNames, ref query, ComponentsConst.ServerType.SqlServer);
            // " WHERE " is seven characters, so trimming seven removes exactly that suffix; the
            // statement then has no filter and affects every ProcessInstance row.
            if (whereLength < 1)
            {
                // " WHERE "分を削除する
                query.Length = query.Length - 7;
            }

            string sql = query.ToString();
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// Looks up the ProcessID of an instance by component and instance name; the N'' wrapper
        /// keeps the substituted name as Unicode text.
        /// </summary>
        public VSDDDataReader GetPIProcessID(Hashtable selKey)
        {
            string query = @"
SELECT ProcessID
FROM ProcessInstance
WHERE ComponentID = '@ComponentID' 
AND InstanceName = N'@InstanceName'";

            query = DBHandlingUtil.SqlMake(query, selKey);
            return _accessor.Select(query);
        }

        /// <summary>
        /// Returns every instance of the listed components, ordered by component then process, with
        /// a Welding column of '1' when a Welding part processing row exists and '' otherwise.
        /// </summary>
        public VSDDDataReader fillComponentWithProcessInstancesCsv(Hashtable selKey)
        {
            // The Category test sits in the JOIN condition, not in WHERE, so instances without a
            // welding step are still returned with a null PP.ProcessID; [@ComponentID] must become
            // a ready IN list through SqlMake.
            string query = @"
SELECT 
     PI.ComponentID as ComponentID
    ,PI.ProcessID as ProcessID
    ,PI.InstanceName as InstanceName
    ,PI.InstanceComment as InstanceComment
    ,PI.MergedUnfold as MergedUnfold
    ,PI.SizeX as SizeX
    ,PI.SizeY as SizeY
    ,PI.LineCount as LineCount
    ,PI.FormingUp as FormingUp
    ,PI.FormingDown as FormingDown
    ,PI.ExtUp as ExtUp
    ,PI.ExtDown as ExtDown
    ,PI.AvoidBendDeformation as AvoidBendDeformation
    ,PI.Quality as Quality
    ,PI.Specification as Specification
    ,PI.Rotation as Rotation
    ,PI.ThreeZT as ThreeZT
    ,PI.CurrentInstanceFlg as CurrentInstanceFlg
    ,CASE WHEN PP.ProcessID Is Null THEN '' ELSE '1' END Welding
FROM  
    ProcessInstance as PI
LEFT JOIN 
    PartProcessing PP ON (PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID AND PP.Category='Welding')
WHERE  
    PI.ComponentID IN ( [@ComponentID] )
ORDER BY 
     PI.ComponentID, PI.ProcessID ;";

            query = DBHandlingUtil.SqlMake(query, selKey);
            return _accessor.Select(query);
        }

        /// <summary>
        /// Builds the full program list for one component, starting from Components so tube info
        /// can appear even when no process instance exists.
        /// </summary>
        public VSDDDataReader GetProgramList(string componentID)
        {
            // The final WHERE drops a component row only when it has neither a process instance
            // nor tube info; missing ProgramStatus reads as '1' and missing ProgramDisabled as
            // '0', and AssignmentName is filled only for Blanking steps whose NodeName is not
            // '000'.
            string sql = @"
SELECT
	CP.ComponentID
    ,CP.ApplicationVersion
	,PI.Quality
	,PI.Specification
	,PI.Rotation
	,PI.ThreeZT
	,PI.InstanceName
	,PI.InstanceComment
	,PI.MergedUnfold
	,PI.SizeX
	,PI.SizeY
	,PI.LineCount
	,PI.FormingUp
	,PI.FormingDown
	,PI.ExtUp
	,PI.ExtDown
	,PI.AvoidBendDeformation
	,PP.Category
	,PP.ProcessName
	,PP.ProcessComment
	,PP.DataType
	,PP.MachineName
	,PP.ProcessType
	,PP.LaserMaterialName
	,TS.ProcessTimeInSeconds
	,TS.CreationTime
	,TS.UpdateTime
	,TS.NodeName
	,TS.ProgramName
	,TS.LayoutName
	,TS.IsMultiToolSetups
	,TS.Generator
	,TS.ProgramID
    ,CASE WHEN PP.Category = 'Welding' THEN '1' ELSE '' END Welding
    ,CP.FastenerTotal
	,PP.AssySetupName
	,PI.CurrentInstanceFlg
    ,CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName
   	,TS.AssignmentAngle
	,TS.SetupNumber
	,TS.PunchName
	,TS.DieName
	,TS.SetupFlg
    ,CASE WHEN TS.ProgramStatus Is Null THEN '1' ELSE TS.ProgramStatus END AS ProgramStatus
    ,PP.SelsavikType
    ,TS.Line
    ,TS.Obverse
    ,TS.RotationAngle
    ,CASE WHEN TS.ProgramDisabled Is Null THEN '0' ELSE TS.ProgramDisabled END AS ProgramDisabled
	,TS.ProgramComment
	,TS.ProcessStatus
    ,TI.PipeType
    ,TI.PipeLength
    ,TI.PipeWidth
    ,TI.PipeHeight
    ,TI.PipeR1
    ,TI.PipeR2
    ,TI.CadType
    ,TI.IsInner
    ,TI.IsAttribute
    ,TI.UseAttribute
    ,TI.EnableRotate
    ,TI.EnableFlip
    ,TI.IsSeamLine
	,PP.SequenceID
FROM
    (((Components CP
       LEFT JOIN ProcessInstance PI ON CP.ComponentID=PI.ComponentID)
       LEFT JOIN PartProcessing PP ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID)
       LEFT JOIN ToolSetup TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID) 
       LEFT JOIN TubeInfo TI ON CP.ComponentID=TI.ComponentID 
WHERE
CP.ComponentID = @ComponentId AND ((PI.ComponentID IS NOT NULL) OR (TI.ComponentID IS NOT NULL))
";
            Dictionary<string, object> parameters = new Dictionary<string, object>() { { "@ComponentId", componentID } };
            return _accessor.Select(sql, parameters);

        }

        /// <summary>
        /// Same program list shape but driven by a condition tree; part processing is inner-joined,
        /// so instances without any step are not returned, while tool setup stays optional.
        /// </summary>
        public VSDDDataReader GetProgramList(PISearchConditionRoot rootCond)
        {
            StringBuilder sql = new StringBuilder();

            sql.Append(@"
SELECT
	PI.ComponentID
	,PI.ProcessID
	,PI.InstanceName
	,PI.InstanceComment
	,PI.MergedUnfold
	,PI.SizeX
	,PI.SizeY
	,PI.LineCount
	,PI.FormingUp
	,PI.FormingDown
	,PI.ExtUp
	,PI.ExtDown
	,PI.AvoidBendDeformation
	,PI.Quality
	,PI.Specification
	,PI.Rotation
	,PI.ThreeZT
	,PI.CurrentInstanceFlg
	,PP.SequenceID
	,PP.Category
	,PP.ProcessComment
	,PP.MachineName
	,PP.ProcessType
	,PP.ProcessName
	,PP.AssySetupName
	,PP.DataType
	,PP.LaserMaterialName
    ,CASE WHEN PP.Category = 'Welding' THEN '1' ELSE '' END Welding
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
	,TS.MaterialSizeX
	,TS.MaterialSizeY
	,TS.ProgramComment
	,TS.MaterialName
	,TS.AssignmentAngle
	,TS.SetupFlg
    ,TS.Line
    ,TS.Obverse
    ,TS.RotationAngle
    ,CASE WHEN TS.ProgramDisabled Is Null THEN '0' ELSE TS.ProgramDisabled END AS ProgramDisabled
    ,CASE WHEN TS.ProgramStatus Is Null THEN '1' ELSE TS.ProgramStatus END AS ProgramStatus
    ,CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName
    ,CP.FastenerTotal
FROM
	((
		ProcessInstance PI INNER JOIN PartProcessing PP
			ON 
				PI.ComponentID = PP.ComponentID
				AND PI.ProcessID = PP.ProcessID
	)
    INNER JOIN Components CP ON CP.ComponentID=PI.ComponentID)
	LEFT JOIN ToolSetup TS
		ON
			PP.ComponentID = TS.ComponentID
			AND PP.ProcessID = TS.ProcessID
			AND PP.SequenceID = TS.SequenceID
WHERE
");
            // Each recognised condition becomes one clause with its own parameter; condition types
            // other than the three handled here are skipped without error.
            string conditionComponentID = string.Empty;
            string conditionMachineName = string.Empty;
            string conditionCategory = string.Empty;
            List<string> list = new List<string>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            foreach (PISearchCondition condition in rootCond.Conditions)
            {
                if (condition is PIComponentIDCondition)
                {
                    string id = ((PIComponentIDCondition)condition).Value;
                    // The component ID is normalised with Component.GetRealId before binding, the
                    // same step Insert applies to ComponentID values.
                    string realId = Component.GetRealId(id);

                    // Names come from the dictionary's current size, so they run @Param0, @Param1,
                    // and so on in the order the conditions appear, whatever their type.
                    string paramName = "@Param" + parameters.Count;
                    conditionComponentID = " PI.ComponentID = {0}";
                    conditionComponentID = string.Format(conditionComponentID, paramName);
                    parameters.Add(paramName, realId);
                    list.Add(conditionComponentID);
                }

                if (condition is PICategoryCondition)
                {
                    PICategoryCondition cond = (PICategoryCondition)condition;
                    string paramName = "@Param" + parameters.Count;
                    conditionCategory = " PP.Category = {0}";
                    conditionCategory = string.Format(conditionCategory, paramName);
                    parameters.Add(paramName, cond.Value);
                    list.Add(conditionCategory);
                }

                if (condition is PIMachineNameCondition)
                {
                    PIMachineNameCondition cond = (PIMachineNameCondition)condition;
                    string paramName = "@Param" + parameters.Count;
                    conditionMachineName = " PP.MachineName = {0}";
                    conditionMachineName = string.Format(conditionMachineName, paramName);
                    parameters.Add(paramName, cond.Value);
                    list.Add(conditionMachineName);
                }
            }

            // クエリに条件を設定する
            int count = 0;
            // Clauses are joined with AND, so all listed conditions must hold for a row to be
            // returned.
            foreach (string value in list)
            {
                if (count != 0)
                {
                    sql.Append(" AND");
                }
                sql.Append(value);
                count++;
            }

            string query = sql.ToString();
            return _accessor.Select(query, parameters);
        }

        /// <summary>
        /// Deletes one instance by its ComponentID and ProcessID, both filled in through SqlMake
        /// from dbKey.
        /// </summary>
        public int DeleteByCmpntIdPrcsId(Hashtable dbKey)
        {
            string query = @"
DELETE
FROM ProcessInstance
WHERE 
ComponentID = '@ComponentID'
AND ProcessID = '@ProcessID'";

            query = DBHandlingUtil.SqlMake(query, dbKey);
            return _accessor.Delete(query);
        }

        /// <summary>
        /// Returns the distinct process IDs of bending steps that have a non-empty machine name for
        /// the given components.
        /// </summary>
        public VSDDDataReader GetProcessIdDisableOnlyPartTarget(string ids)
        {
            // ids is formatted straight into IN ({0}), so the caller must pass an already quoted,
            // comma-separated list; the WHERE tests on PP make the LEFT JOIN behave like an inner
            // join.
            string sql = string.Format(@"
SELECT DISTINCT(PI.ProcessID)
FROM ProcessInstance PI
	LEFT JOIN PartProcessing PP
		ON
		(
			PI.ComponentID=PP.ComponentID
			AND PI.ProcessID=PP.ProcessID
		)
WHERE PP.Category='Bending'
	AND (PP.MachineName IS NOT NULL AND PP.MachineName<>'')
	AND PP.ComponentID IN ({0}
)
", ids);
            return _accessor.Select(sql);
        }

        public VSDDDataReader GetInstanceNameList(string componentIds)
        {
            // As above, componentIds is inserted as raw SQL list text rather than bound as a
            // parameter.
            string sql = string.Format(@"
SELECT DISTINCT 
    PI.ComponentID,
    PI.InstanceName
FROM
    ProcessInstance PI

WHERE 
	PI.ComponentID IN ({0})
", componentIds);
            return _accessor.Select(sql);


        }

        /// <summary>
        /// True when the component has at least one current instance flagged as a merged unfold.
        /// </summary>
        public bool HasMergdUnfold(string id)
        {
            // IDからマージアンフォールドを探す。
            string query = @"
SELECT
    *
FROM
	PROCESSINSTANCE AS PI 
WHERE
    PI.ComponentID=@ComponentId
	AND PI.CurrentInstanceFlg = '1' 
    AND PI.MergedUnfold = '1'
";
            Dictionary<string, object> dic = new Dictionary<string, object>() { { "@ComponentId", id } };

            using (VSDDDataReader reader = _accessor.Select(query, dic))
            {
                // Returning on the first row is enough for the answer; the using block still
                // disposes the reader on that early return.
                while (reader.Read())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes instances of a 'NONSM' component that have no part processing row at all, and
        /// returns the total rows deleted.
        /// </summary>
        public int DeleteWithoutWeldingProgram(String componentId)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>() { { "@ComponentId", componentId } };
            // After the LEFT JOIN, a null PP.SequenceID means no PartProcessing row matched that
            // instance, which is what selects it for deletion.
            String query = @"
SELECT
    C.ComponentID,
    PI.ProcessID
FROM
    (Components AS C INNER JOIN ProcessInstance AS PI
    ON C.ComponentID=PI.ComponentID)
    LEFT JOIN PartProcessing AS PP
        ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID
WHERE
    C.ComponentID=@ComponentId
	AND C.Type='NONSM'
	AND PP.SequenceID IS NULL";

            String delQuery = @"
DELETE FROM ProcessInstance
WHERE
    ComponentID=@ComponentId
	AND ProcessID=@ProcessId
";

            int result = 0;
            using (VSDDDataReader reader = _accessor.Select(query, dic))
            {
                while (reader.Read())
                {
                    string processId = reader.GetString("ProcessID");

                    // The dictionary is cleared and refilled for each row, which is possible
                    // because the select has already received its parameters; @ProcessId is added
                    // only here.
                    dic.Clear();
                    dic.Add("@ComponentId", componentId);
                    dic.Add("@ProcessId", processId);
                    // The delete statement is run through Update, and its per-row counts are
                    // summed into result.
                    int updItem = _accessor.Update(delQuery, dic);
                    result += updItem;
                }
            }
            return result;
        }

    }
}
