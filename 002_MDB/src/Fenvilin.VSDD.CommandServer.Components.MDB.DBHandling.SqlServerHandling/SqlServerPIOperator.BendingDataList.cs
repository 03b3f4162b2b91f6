/*
 * Builds and runs one SQL Server query that lists bending data by joining two SELECTs with UNION.
 * The first returns bending components of their own type, with the program-level columns set to
 * NULL. The second returns the bending processes of sheet-metal and SDD parts, joined down to
 * their tool setups. Both start as templates with $...$ placeholders, and each branch fills a
 * placeholder with a fragment or with nothing while adding the matching named parameters to one
 * dictionary. Every placeholder must be filled before the text and dictionary go to the accessor's
 * Select.
 */
using System;
using System.Collections.Generic;

using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.SharedData;
using Fenvilin.VSDD.Shell.DataObjects;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components.ExtractTS;
using Fenvilin.VSDD.Components.SetNoSelection;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.PrecisionMachineData;
using Fenvilin.VSDD.CommandServer.Components.MDB.SearchEngine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{   // 2013/07/22 bendingFlg Add
    public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
    {
        // 2013/07/22 bendingFlg Add
        public VSDDDataReader GetBendingDataList(string folderId, PISearchConditionRoot rootCond, bool bIncNoPrg, bool bCurrentOnly, BendingFlg bendingFlg)
        {
            // First SELECT: components whose type starts with BEND or SDDBEND, with QueryNo 1 and
            // only component, instance and parent columns filled. Here CR joins components whose
            // RelatedID points at CX, so CR.ComponentID IS NULL means no component refers to CX.
            // The later filters are ANDed after the parenthesised type test, and SDDBEND rows pass
            // only with SelsavikType '1'.
            string bendingSqlA = @"
SELECT
    CASE WHEN CP.Name IS NULL THEN '' ELSE CP.Name END + CX.Name AS FullName
    ,CX.ComponentID
    ,PI.InstanceName
    ,1 AS QueryNo
    ,NULL AS NodeName
    ,CX.Name
    ,CX.Type
    ,PI.ProcessID
    ,PI.InstanceComment
    ,NULL AS SequenceID
    ,NULL AS Category
    ,NULL AS ProcessComment
    ,NULL AS ProcessType
    ,NULL AS ProcessName
    ,NULL AS Generator
    ,NULL AS IsMultiToolSetups
    ,NULL AS ProgramName
    ,CX.CreationTime AS CreationTime
    ,CX.LastWriteTime AS UpdateTime
    ,NULL AS ProgramID
    ,CX.ParentID
    ,NULL AS ComponentAdditionalID
    ,NULL AS [Material Size X]
    ,NULL AS [Material Size Y]
    ,NULL AS ProgramComment
    ,NULL AS ProgDocType
    ,PI.CurrentInstanceFlg
    ,CX.Comment
    ,CX.withBMF
    ,CX.RelatedID
    ,NULL AS MaterialName_TS
    ,CX.CreationTime AS CreationTime_CX
    ,CX.LastWriteTime AS LastWriteTime_CX
    ,NULL AS Line
    ,NULL AS Obverse
    ,NULL AS RotationAngle
    ,NULL AS ProgramStatus
    ,CX.Material
    ,CX.Thickness
    ,CX.MaterialName
    ,CX.OpenX AS [Open X]
    ,CX.OpenY AS [Open Y]
    ,CX.MachineName
    ,CX.ProcessTimeInSeconds
    ,CX.ProcessStatus
    ,CX.LayoutName
    ,CX.PunchName
    ,CX.DieName
    ,CX.SetupNumber
    ,CX.DirectModeType
    ,CX.SelsavikType
    ,CX.MaterialCode
    ,CX.SetupFlg
    ,CASE WHEN CP.ComponentID IS NULL THEN CX.ParentID ELSE CP.ParentID END AS FolderID
    ,CP.Name AS ParentName
    ,CP.Type AS ParentType
    ,CASE WHEN CX.DisableProcessing IS NULL THEN 0 ELSE CX.DisableProcessing END AS DisableProcessing
    ,0 AS ProgramDisabled
    ,CX.NumberReferenced AS NumberOfReference
FROM
(
    (
        (
            Components AS CX
            LEFT JOIN Components AS CR ON CX.ComponentID = CR.RelatedID
        )
        LEFT JOIN Components AS CP ON CX.ParentID = CP.ComponentID
    )
    LEFT JOIN ProcessInstance AS PI ON CX.ComponentID = PI.ComponentID
)
LEFT JOIN PartProcessing AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID
WHERE
    (
	    ( CX.Type LIKE 'BEND%' )
	    OR 
	    ( CX.Type LIKE 'SDDBEND%' )
        $CONDITION_INCNOPROG$
    )
    $CONDITION_PARENTFOLDER1$
    $CONDITION_BENDFLG1$
    $CONDITION_OTHERS1-1$
    AND
    ( CX.Type NOT LIKE 'SDDBEND%' OR CX.SelsavikType = '1' )
    $CONDITION_OTHERS1-2$
";
            // Second SELECT, with QueryNo 0: SM or SEM parts with a Bending process, or SDD parts
            // with SelsavikType 1, withBMF '1' and a RelatedID matching no component. It yields
            // one row per tool-setup sequence. Its columns must match the first query in count and
            // order for UNION, and its times fall back to the component's times when no tool setup
            // exists.
            string bendingSqlB = @"
SELECT
    CASE WHEN CP.Name IS NULL THEN '' ELSE CP.Name END + CX.Name AS FullName
    ,CX.ComponentID AS ComponentID
    ,PI.InstanceName AS InstanceName
    ,0 AS QueryNo
    ,TS.NodeName AS NodeName
    ,CX.Name AS Name
    ,CX.Type AS Type
    ,PI.ProcessID AS ProcessID
    ,PI.InstanceComment AS InstanceComment
    ,PP.SequenceID AS SequenceID
    ,PP.Category AS Category
    ,PP.ProcessComment AS ProcessComment
    ,PP.ProcessType AS ProcessType
    ,PP.ProcessName AS ProcessName
    ,TS.Generator AS Generator
    ,TS.IsMultiToolSetups AS IsMultiToolSetups
    ,TS.ProgramName AS ProgramName
    ,CASE WHEN TS.CreationTime Is Null THEN CX.CreationTime ELSE TS.CreationTime END AS CreationTime
    ,CASE WHEN TS.UpdateTime Is Null THEN CX.LastWriteTime ELSE TS.UpdateTime END AS UpdateTime
    ,TS.ProgramID AS ProgramID
    ,CX.ParentID AS ParentID
    ,NULL AS ComponentAdditionalID
    ,NULL AS [Material Size X]
    ,NULL AS [Material Size Y]
    ,TS.ProgramComment AS ProgramComment
    ,NULL AS ProgDocType
    ,PI.CurrentInstanceFlg AS CurrentInstanceFlg
    ,CX.Comment AS Comment
    ,CX.withBMF AS withBMF
    ,CX.RelatedID AS RelatedID
    ,TS.MaterialName AS MaterialName_TS
    ,CX.CreationTime AS CreationTime_CX
    ,CX.LastWriteTime AS LastWriteTime_CX
    ,TS.Line AS Line
    ,TS.Obverse AS Obverse
    ,TS.RotationAngle AS RotationAngle
    ,TS.ProgramStatus AS ProgramStatus
    ,CX.Material AS Material
    ,CX.Thickness AS Thickness
    ,CX.MaterialName AS MaterialName
    ,CX.OpenX AS [Open X]
    ,CX.OpenY AS [Open Y]
    ,PP.MachineName AS MachineName
    ,TS.ProcessTimeInSeconds AS ProcessTimeInSeconds
    ,TS.ProcessStatus AS ProcessStatus
    ,TS.LayoutName AS LayoutName
    ,TS.PunchName AS PunchName
    ,TS.DieName AS DieName
    ,TS.SetupNumber AS SetupNumber
    ,NULL AS DirectModeType
    ,PP.SelsavikType AS SelsavikType
    ,TS.MaterialCode AS MaterialCode
    ,TS.SetupFlg AS SetupFlg
    ,CASE WHEN CP.ComponentID IS NULL THEN CX.ParentID ELSE CP.ParentID END AS FolderID
    ,CP.Name AS ParentName
    ,CP.Type AS ParentType
    ,CASE WHEN CX.DisableProcessing IS NULL THEN 0 ELSE CX.DisableProcessing END AS DisableProcessing
    ,CASE WHEN TS.ProgramDisabled IS NULL THEN 0 ELSE TS.ProgramDisabled END AS ProgramDisabled
    ,CX.NumberReferenced AS NumberOfReference
FROM
(
	(
		(
			(
				Components AS CX
				LEFT JOIN Components AS CP ON CX.ParentID = CP.ComponentID
			)
			LEFT JOIN Components AS CR ON CX.RelatedID = CR.ComponentID
		)
		LEFT JOIN ProcessInstance AS PI ON CX.ComponentID = PI.ComponentID
	)
	LEFT JOIN PartProcessing AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID
)
LEFT JOIN ToolSetup AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID
WHERE
	(
		( CX.Type IN ('SM', 'SEM') AND PP.Category = 'Bending' )
		OR
		( CX.Type = 'SDD' AND CR.ComponentID IS NULL AND PP.SelsavikType = 1 AND CX.withBMF = '1' )
	)
$CONDITION_PARENTFOLDER2$
$CONDITION_CURRENTONLY$
$CONDITION_BENDFLG2$
$CONDITION_ROBOTBENDFLG$
$CONDITION_OTHERS2$
ORDER BY
	1, 2, 3, 4, 5
";
            // ORDER BY 1 to 5 sorts the whole union by FullName, ComponentID, InstanceName,
            // QueryNo and NodeName, so a query-B row sorts ahead of a query-A row with the same
            // first three values. UNION also drops identical rows, and each later Replace changes
            // every occurrence of its placeholder.
            string bendingSql = null;
            bendingSql = string.Format("{0} UNION {1};", bendingSqlA, bendingSqlB);
            // Each fragment uses its own parameter names, such as @ParentID1_1 and @ParentID2_1,
            // because Add throws on a duplicate key.
            Dictionary<string, object> bendingSqlParam = new Dictionary<string, object>();

            // Fetched once and used both to decide whether parts without programs are included and
            // to build the machine filter.
            PIMachineNameCondition machineNameCond = rootCond.GetMachineNameCondition();
            // When there is no specific machine filter (none, or the value "*"), or when bIncNoPrg
            // is set, query A also takes SM/SEM bending parts and unreferenced SDD parts with
            // withBMF '1'. Parts without a bending program then still appear, with NULL program
            // columns.
            if (bIncNoPrg || (machineNameCond == null) || (machineNameCond.Value.Equals("*")) )
            {
                // The inserted text carries $CONDITION_CURRENTONLY$, so this must run before the
                // current-only step, which then fills both this copy and the one in query B.
                bendingSql = bendingSql.Replace("$CONDITION_INCNOPROG$", "OR ( ( CX.Type IN ('SM', 'SEM') AND PP.Category = 'Bending' ) $CONDITION_CURRENTONLY$ ) OR ( CX.Type = 'SDD' AND CR.ComponentID IS NULL AND CX.withBMF = '1' ) ");
            } else
            {
                bendingSql = bendingSql.Replace("$CONDITION_INCNOPROG$", "");
            }

            // ----- ParentFolder
            if (!string.IsNullOrEmpty(folderId))
            {
                // Matches components directly in the folder, or one level down under a parent
                // component whose ParentID is the folder; an empty or null folderId blanks the
                // placeholder and searches all folders.
                bendingSql = bendingSql.Replace("$CONDITION_PARENTFOLDER1$", "AND (CX.ParentID = @ParentID1_1 OR CP.ParentID = @ParentID1_2) ");
                bendingSqlParam.Add("@ParentID1_1", folderId);
                bendingSqlParam.Add("@ParentID1_2", folderId);
            }
            else
            {
                bendingSql = bendingSql.Replace("$CONDITION_PARENTFOLDER1$", "");
            }

            // Tells the condition builder which alias stands for each table; it is passed by ref
            // and cleared before reuse because query B joins more tables than query A.
            Dictionary<string, string> tableNameAlias = new Dictionary<string, string>();
            // ----- condition
            tableNameAlias.Clear();
            tableNameAlias["Components"] = "CX";
            tableNameAlias["ProcessInstance"] = "PI";
            // Query A joins only Components and ProcessInstance, so only these are mapped; an
            // empty result removes the placeholder, otherwise the fragment gets a leading AND to
            // follow the earlier filters.
            string condition = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tableNameAlias, 0, ComponentsConst.ServerType.SqlServer);
            if (!string.IsNullOrEmpty(condition))
            {
                condition = string.Format("AND {0} ", condition);
            }
            bendingSql = bendingSql.Replace("$CONDITION_OTHERS1-1$", condition);

            // Applies to query A against CX.MachineName; "*" in the value becomes the SQL wildcard
            // %, so "PB*" is sent as "PB%".
            if ((machineNameCond != null) && (!machineNameCond.Value.Equals("*")))
            {
                string sMachineNameCond = "AND CX.MachineName LIKE @MachineName ";
                if (bIncNoPrg)
                {
                    // The rows that $CONDITION_INCNOPROG$ admits are not BEND or SDDBEND types, so
                    // here they bypass the machine filter and only BEND and SDDBEND rows must
                    // match it.
                    sMachineNameCond = "AND ( ( CX.Type NOT LIKE 'BEND%' AND CX.Type NOT LIKE 'SDDBEND%' ) OR CX.MachineName LIKE @MachineName ) ";
                }
                bendingSql = bendingSql.Replace("$CONDITION_OTHERS1-2$", sMachineNameCond);
                bendingSqlParam.Add("@MachineName", machineNameCond.Value.Replace("*", "%"));
            }
            else
            {
                bendingSql = bendingSql.Replace("$CONDITION_OTHERS1-2$", "");
            }

            // ----- ParentFolder
            if (!string.IsNullOrEmpty(folderId))
            {
                // Same folder test for query B, with a second pair of parameter names because the
                // first pair is already in the dictionary.
                bendingSql = bendingSql.Replace("$CONDITION_PARENTFOLDER2$", "AND (CX.ParentID = @ParentID2_1 OR CP.ParentID = @ParentID2_2) ");
                bendingSqlParam.Add("@ParentID2_1", folderId);
                bendingSqlParam.Add("@ParentID2_2", folderId);
            }
            else
            {
                bendingSql = bendingSql.Replace("$CONDITION_PARENTFOLDER2$", "");
            }

            // ----- condition
            tableNameAlias.Clear();
            // Query B also joins PartProcessing and ToolSetup, so conditions on those tables are
            // mapped to PP and TS too.
            tableNameAlias["Components"] = "CX";
            tableNameAlias["ProcessInstance"] = "PI";
            tableNameAlias["PartProcessing"] = "PP";
            tableNameAlias["ToolSetup"] = "TS";
            condition = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tableNameAlias, 0, ComponentsConst.ServerType.SqlServer);
            if (!string.IsNullOrEmpty(condition))
            {
                condition = string.Format("AND {0} ", condition);
            }
            bendingSql = bendingSql.Replace("$CONDITION_OTHERS2$", condition);

            if (bCurrentOnly)
            {
                // Keeps only rows whose process instance is flagged '1'; in query A this reaches
                // only the SM/SEM rows added through $CONDITION_INCNOPROG$.
                bendingSql = bendingSql.Replace("$CONDITION_CURRENTONLY$", "AND PI.CurrentInstanceFlg = '1' ");
            }
            else
            {
                bendingSql = bendingSql.Replace("$CONDITION_CURRENTONLY$", "");
            }

            // 2013/07/22 bendingFlg Add (S)
            if (bendingFlg == BendingFlg.RobotBending) // 2:ロボット曲げしか検索しない
            {
                // Robot mode. Query A excludes BEND%, SDDBEND%, SDD and SDD-B, so only the SM/SEM
                // bending branch added through $CONDITION_INCNOPROG$ can still pass; without that
                // branch, query A returns no rows.
                bendingSql = bendingSql.Replace("$CONDITION_BENDFLG1$", "AND CX.Type <> 'SDD' AND CX.Type <> 'SDD-B' AND CX.Type NOT LIKE 'BEND%' AND CX.Type NOT LIKE 'SDDBEND%' ");
                // In query B, robot rows are SM/SEM processes of type RobotBending with an empty
                // or NULL instance name, or of type PressBrakeRobot with any instance name.
                bendingSql = bendingSql.Replace("$CONDITION_BENDFLG2$", "AND CX.Type <> 'SDD' AND CX.Type <> 'SDD-B' AND CX.Type Not Like 'BEND%' AND CX.Type Not Like 'SDDBEND%' AND ( ( ( PI.InstanceName = ''  OR PI.InstanceName Is Null ) AND PP.ProcessType = 'RobotBending' ) OR ( PP.ProcessType = 'PressBrakeRobot' ) ) ");
                bendingSql = bendingSql.Replace("$CONDITION_ROBOTBENDFLG$", "");
            }
            else if (bendingFlg == BendingFlg.PressBending) // 1:非ロボット曲げしか検索しない
            {
                // Press mode keeps query A's BEND, SDDBEND, SDD and SDD-B rows, and keeps SM/SEM
                // rows only when their instance name is non-empty.
                bendingSql = bendingSql.Replace("$CONDITION_BENDFLG1$", "AND ( CX.Type = 'SDD' OR CX.Type = 'SDD-B' OR CX.Type LIKE 'BEND%' OR CX.Type LIKE 'SDDBEND%' OR ( PI.InstanceName <> '' AND PI.InstanceName Is Not Null ) ) ");
                // In query B only SDD and SDD-B parts remain, and their process type must be
                // neither robot type; a NULL ProcessType fails the <> tests, so those rows drop
                // out as well.
                bendingSql = bendingSql.Replace("$CONDITION_BENDFLG2$", "AND ( CX.Type = 'SDD' OR CX.Type = 'SDD-B' ) AND PP.ProcessType <> 'RobotBending' AND PP.ProcessType <> 'PressBrakeRobot' ");
                bendingSql = bendingSql.Replace("$CONDITION_ROBOTBENDFLG$", "");
            }
            else // 0:ロボット、非ロボットを問わず曲げは全部
            {
                // Any other flag value searches all bending data; every branch clears
                // $CONDITION_ROBOTBENDFLG$ so no placeholder text reaches the server.
                bendingSql = bendingSql.Replace("$CONDITION_BENDFLG1$", "");
                bendingSql = bendingSql.Replace("$CONDITION_BENDFLG2$", "");
                bendingSql = bendingSql.Replace("$CONDITION_ROBOTBENDFLG$", "");
            }
            // 2013/07/22 bendingFlg Add (E)

            return _accessor.Select(bendingSql, bendingSqlParam);
        } // GetBendingDataList()
    }
}
