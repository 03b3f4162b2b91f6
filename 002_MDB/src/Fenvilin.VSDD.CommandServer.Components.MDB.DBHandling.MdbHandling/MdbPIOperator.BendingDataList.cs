/*
 * Builds and runs one Access SQL query that lists bending-related components and their process
 * data under an optional folder. Two SELECT templates are joined with UNION. Their $…$ markers are
 * then replaced one at a time with SQL fragments chosen from the caller's flags and search
 * conditions. Parameter values are collected in a dictionary alongside the text. The finished text
 * and parameters go to the shared accessor, whose reader is returned. One inserted fragment
 * carries a marker that a later step fills in, so the order of the replacements matters.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.CommandServer;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Components;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    public partial class MdbPIOperator : IDbPIOperator, IDbHandling
    {
        /// <summary>
        /// Every marker in the combined text is replaced before the query runs. Markers with
        /// nothing to add become empty strings. bIncNoPrg widens the first query's type filter and
        /// loosens its machine filter. bCurrentOnly keeps only instances flagged as current.
        /// bendingFlg picks the type and process-type filters for both queries.
        /// </summary>
        public VSDDDataReader GetBendingDataList( string folderId, PISearchConditionRoot rootCond,
                                                 bool bIncNoPrg, bool bCurrentOnly, BendingFlg bendingFlg )
        {
            #region SQL
			// The first query returns components whose own type starts with BEND or SDDBEND, plus
			// the rows added by the INCNOPROG fragment. It fills component-level columns and sets
			// the tool-setup columns to NULL. QueryNo is 1. In this query CR is any component
			// whose RelatedID points at CX. FolderID is the parent's ParentID when a parent
			// component exists, otherwise CX.ParentID itself. The rule on SDDBEND% types keeps
			// them only when SelsavikType is '1'.
			String sql1 = @"
SELECT
    IIF( CP.Name IS NULL, '', CP.Name ) + CX.Name AS FullName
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
    ,IIF( CP.ComponentID IS NULL, CX.ParentID, CP.ParentID ) AS FolderID
    ,CP.Name AS ParentName
    ,CP.Type AS ParentType
    ,IIF (CX.DisableProcessing IS NULL, 0, CX.DisableProcessing ) AS DisableProcessing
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
            // The second query returns SM/SEM parts that have a 'Bending' process, and SDD
            // components with BMF whose RelatedID matches no component. It returns one row per
            // tool setup reached through PartProcessing. Its timestamps fall back to the
            // component's when the setup has none. QueryNo is 0. Its columns must stay in the same
            // count and order as the first query's for the UNION to work.
            String sql2 = @"
SELECT
    IIF( CP.Name IS NULL, '', CP.Name ) + CX.Name AS FullName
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
    ,IIF (TS.CreationTime Is Null, CX.CreationTime, TS.CreationTime ) AS CreationTime
    ,IIF (TS.UpdateTime Is Null, CX.LastWriteTime, TS.UpdateTime ) AS UpdateTime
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
    ,IIF( CP.ComponentID IS NULL, CX.ParentID, CP.ParentID ) AS FolderID
    ,CP.Name AS ParentName
    ,CP.Type AS ParentType
    ,IIF (CX.DisableProcessing IS NULL, 0, CX.DisableProcessing ) AS DisableProcessing
    ,IIF (TS.ProgramDisabled IS NULL, 0, TS.ProgramDisabled) AS ProgramDisabled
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
			String SELECT_CMD = null;
			// UNION drops duplicate rows. The trailing ORDER BY sorts the whole result by
			// FullName, ComponentID, InstanceName, QueryNo and NodeName. When the first three
			// match, second-query rows (QueryNo 0) come before first-query rows (QueryNo 1).
			SELECT_CMD = String.Format( "{0} UNION {1};", sql1, sql2 );
            #endregion

            // Keys are added only once each, since Dictionary.Add throws on a repeated key. They
            // are added in the order their markers appear in the text: ParentID1_1, ParentID1_2,
            // MachineName, ParentID2_1, ParentID2_2.
            Dictionary<String, Object> param = new Dictionary<string, object>();

            // Replace $CONDITION_INCNOPROG$
            PIMachineNameCondition mCond = rootCond.GetMachineNameCondition();
            // This widens the first query when there is no machine filter, or the filter is "*",
            // or bIncNoPrg is set. It also admits SM/SEM bending rows and SDD rows with BMF that
            // no component relates to.
            if (bIncNoPrg || (mCond == null || mCond.Value.Equals("*")))
            {
                // The inserted text contains $CONDITION_CURRENTONLY$. It is resolved by the
                // CURRENTONLY step further down, so this replacement must run before that step.
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_INCNOPROG$",
                    "OR ( ( CX.Type IN ('SM', 'SEM') AND PP.Category = 'Bending' ) $CONDITION_CURRENTONLY$ ) OR ( CX.Type = 'SDD' AND CR.ComponentID IS NULL AND CX.withBMF = '1' ) ");
            }
            else
            {
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_INCNOPROG$", "");
            }

            // Replace $CONDITION_PARENTFOLDER1$
            if (!String.IsNullOrEmpty(folderId))
            {
                // This matches components directly in the folder, or ones whose parent component
                // sits in the folder. The same folder id is bound twice because each placeholder
                // needs its own parameter.
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_PARENTFOLDER1$", "AND (CX.ParentID = @ParentID1_1 OR CP.ParentID = @ParentID1_2) ");
                param.Add("@ParentID1_1", folderId);
                param.Add("@ParentID1_2", folderId);

            }
            else
            {
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_PARENTFOLDER1$", "");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_PARENTFOLDER1$", "AND ( CX.RecycleBinFlg IS NULL OR CX.RecycleBinFlg = 0 ) ");
            }

            // Replace $CONDITION_OTHERS1-1$
            Dictionary<String, String> tableRenameDic = new Dictionary<string, string>();
            tableRenameDic.Clear();
            // The map passes the query's table aliases to the condition builder, so the generated
            // WHERE text names CX and PI rather than the full table names.
            tableRenameDic["Components"] = "CX";
            tableRenameDic["ProcessInstance"] = "PI";
            String whereCondition = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tableRenameDic, 0);

            if (!String.IsNullOrEmpty(whereCondition))
            {
                // The builder's text is prefixed with AND so it can follow the earlier WHERE
                // clauses. An empty result leaves the marker blank.
                whereCondition = String.Format("AND {0} ", whereCondition);
            }
            SELECT_CMD = SELECT_CMD.Replace("$CONDITION_OTHERS1-1$", whereCondition);

            // Replace $CONDITION_OTHERS1-2$
            if (mCond != null && !mCond.Value.Equals("*"))
            {
                // Example: a machine condition of "PB*" is bound as "PB%", so the LIKE matches
                // every machine name starting with PB.
                String otherCnd = "AND CX.MachineName LIKE @MachineName ";
                if (bIncNoPrg)
                {
                    // With bIncNoPrg set, the machine filter applies only to BEND% and SDDBEND%
                    // components. Rows of other types pass regardless of machine name.
                    otherCnd = "AND ( ( CX.Type NOT LIKE 'BEND%' AND CX.Type NOT LIKE 'SDDBEND%' ) OR CX.MachineName LIKE @MachineName ) ";
                }
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_OTHERS1-2$", otherCnd);
                param.Add("@MachineName", mCond.Value.Replace("*", "%"));
            }
            else
            {
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_OTHERS1-2$", "");
            }

            // Replace $CONDITION_PARENTFOLDER2$
            if (!String.IsNullOrEmpty(folderId))
            {
                // These are separate parameter names from the first query's, for the same folder
                // id.
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_PARENTFOLDER2$", "AND (CX.ParentID = @ParentID2_1 OR CP.ParentID = @ParentID2_2) ");
                param.Add("@ParentID2_1", folderId);
                param.Add("@ParentID2_2", folderId);
            }
            else
            {
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_PARENTFOLDER2$", "");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_PARENTFOLDER2$", "AND ( CX.RecycleBinFlg IS NULL OR CX.RecycleBinFlg = 0 ) ");
            }

            // Replace $CONDITION_OTHERS2$
            tableRenameDic.Clear();
            tableRenameDic["Components"] = "CX";
            tableRenameDic["ProcessInstance"] = "PI";
            // The second query also joins PartProcessing and ToolSetup, so their aliases are
            // added. The builder is also told the server type is Mdb.
            tableRenameDic["PartProcessing"] = "PP";
            tableRenameDic["ToolSetup"] = "TS";

            whereCondition = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tableRenameDic, 0, Common.ComponentsConst.ServerType.Mdb);

            if (!String.IsNullOrEmpty(whereCondition))
            {
                whereCondition = String.Format("AND {0} ", whereCondition);
            }

            SELECT_CMD = SELECT_CMD.Replace("$CONDITION_OTHERS2$", whereCondition);

            // Replace $CONDITION_CURRENTONLY$
            if (bCurrentOnly)
            {
                // This replaces both the marker in the second query and any copy that the
                // INCNOPROG fragment put into the first query.
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_CURRENTONLY$", "AND PI.CurrentInstanceFlg = '1' ");
            }
            else
            {
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_CURRENTONLY$", "");
            }

            // Replace $CONDITION_BENDFLG1$ and $CONDITION_BENDFLG2$
            if (bendingFlg == BendingFlg.Normal)
            {
                // Normal mode drops SDD, SDD-B, BEND% and SDDBEND% types from both queries. In the
                // second query it keeps only RobotBending processes with no instance name, or
                // PressBrakeRobot processes.
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_BENDFLG1$", "AND CX.Type <> 'SDD' AND CX.Type <> 'SDD-B' AND CX.Type NOT LIKE 'BEND%' AND CX.Type NOT LIKE 'SDDBEND%' ");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_BENDFLG2$", "AND CX.Type <> 'SDD' AND CX.Type <> 'SDD-B' AND CX.Type Not Like 'BEND%' AND CX.Type Not Like 'SDDBEND%' AND ( ( ( PI.InstanceName = ''  OR PI.InstanceName Is Null ) AND PP.ProcessType = 'RobotBending' ) OR ( PP.ProcessType = 'PressBrakeRobot' ) ) ");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_ROBOTBENDFLG$", "");
            }
            else if (bendingFlg == BendingFlg.BendingOnly)
            {
                // BendingOnly mode keeps bend and SDD types in the first query, or any row with a
                // non-empty instance name. The second query is limited to SDD or SDD-B and
                // excludes the two robot process types.
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_BENDFLG1$", "AND ( CX.Type = 'SDD' OR CX.Type = 'SDD-B' OR CX.Type LIKE 'BEND%' OR CX.Type LIKE 'SDDBEND%' OR ( PI.InstanceName <> '' AND PI.InstanceName Is Not Null ) ) ");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_BENDFLG2$", "AND ( CX.Type = 'SDD' OR CX.Type = 'SDD-B' ) AND PP.ProcessType <> 'RobotBending' AND PP.ProcessType <> 'PressBrakeRobot' ");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_ROBOTBENDFLG$", "");
            }
            else
            {
                // Any other flag value applies no bending filter.
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_BENDFLG1$", "");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_BENDFLG2$", "");
                SELECT_CMD = SELECT_CMD.Replace("$CONDITION_ROBOTBENDFLG$", "");
            }

            // By this point every marker has been replaced and every parameter named in the text
            // has a value in the dictionary.
            return _accessor.Select(SELECT_CMD, param);
        }

    }
}
