/*
 * Builds and runs two read queries against a SQL Server parts database through the shared
 * _accessor. GetPIAllList joins two SELECTs with UNION ALL. The first returns components with no
 * process instance, or whose instance row has an empty name and process ID, as QueryNo 1. The
 * second returns per-instance processing and tool-setup rows as QueryNo 0. It then fills the $...$
 * placeholders in the combined text with folder, machine-name and search-condition clauses taken
 * from a PISearchConditionRoot, and calls Select with a parameter dictionary.
 * GetProgramsByComponentID returns one component's program rows, sorted so the DEFAULT instance
 * and the Blanking, Bending and Welding categories come first.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SQLServer用DB操作クラス
    /// </summary>
    public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
    {
        /// <summary>
        /// 部品検索
        /// </summary>
        /// <param name="folderIdIn">フォルダID</param>
        /// <param name="rootCond">検索条件</param>
        /// <returns>明細データ取得</returns>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader GetPIAllList(string folderIdIn, PISearchConditionRoot rootCond)
        {
            // rootCond supplies the folder, the machine name and all other conditions used below,
            // so a null is rejected before any SQL text is built.
            if (rootCond == null)
            {
                throw new ArgumentNullException("rootCond");
            }

            //両検索SQLから作成
            const string SQL1 = @"
SELECT
    CXX.FullName
    ,CXX.ComponentID
    ,CXX.InstanceName
    ,1 AS QueryNo
    ,NULL AS NodeName
    ,CXX.Name
    ,CXX.Type
    ,CXX.ProcessID
    ,CXX.InstanceComment
    ,NULL AS SequenceID
    ,NULL AS Category
    ,NULL AS ProcessComment
    ,NULL AS ProcessType
    ,NULL AS ProcessName
    ,NULL AS Generator
    ,NULL AS IsMultiToolSetups
    ,NULL AS ProgramName
    ,CXX.CreationTime
    ,CXX.UpdateTime
    ,NULL AS ProgramID
    ,CXX.ParentID
    ,NULL AS ComponentAdditionalID
    ,CXX.MaterialSizeX AS [Material Size X]
    ,CXX.MaterialSizeY AS [Material Size Y]
    ,NULL AS ProgramComment
    ,NULL AS ProgDocType
    ,CXX.CurrentInstanceFlg
    ,CXX.Comment
    ,CXX.withBMF
    ,CXX.RelatedID
    ,NULL AS MaterialName_TS
    ,CXX.CreationTime_CX
    ,CXX.LastWriteTime_CX
    ,NULL AS Line
    ,NULL AS Obverse
    ,NULL AS RotationAngle
    ,CXX.Material
    ,CXX.Thickness
    ,CXX.MaterialName
    ,CXX.[Open X]
    ,CXX.[Open Y]
    ,CXX.MachineName
    ,CXX.ProcessTimeInSeconds
    ,CXX.ProcessStatus
    ,CXX.LayoutName
    ,CXX.PunchName
    ,CXX.DieName
    ,CXX.SetupNumber
    ,CXX.DirectModeType
    ,CXX.SelsavikType
    ,CXX.MaterialCode
    ,CXX.SetupFlg
    ,NULL AS AssignmentAngle
    ,NULL AS AssySetupName
FROM
    (
 SELECT
            CASE WHEN CP.Name IS NULL THEN '' ELSE CP.Name END + CX.Name AS FullName
            ,CX.ComponentID AS ComponentID
            ,CX.Name AS Name
            ,CX.Type AS Type
            ,PI.ProcessID AS ProcessID
            ,PI.InstanceName AS InstanceName
            ,PI.InstanceComment AS InstanceComment
            ,CX.CreationTime AS CreationTime
            ,CX.LastWriteTime AS UpdateTime
            ,CX.ParentID AS ParentID
            ,PI.CurrentInstanceFlg AS CurrentInstanceFlg
            ,CX.Comment AS Comment
            ,CX.withBMF AS withBMF
            ,CX.RelatedID AS RelatedID
            ,CX.CreationTime AS CreationTime_CX
            ,CX.LastWriteTime AS LastWriteTime_CX
		    ,CX.Material AS Material
		    ,CX.Thickness AS Thickness
		    ,CX.MaterialName AS MaterialName
		    ,CX.OpenX AS [Open X]
		    ,CX.OpenY AS [Open Y]
		    ,CX.MaterialSizeX AS MaterialSizeX
		    ,CX.MaterialSizeY AS MaterialSizeY
		    ,CX.MachineName AS MachineName
		    ,CX.ProcessTimeInSeconds AS ProcessTimeInSeconds
		    ,CX.ProcessStatus AS ProcessStatus
		    ,CX.LayoutName AS LayoutName
		    ,CX.PunchName AS PunchName
		    ,CX.DieName AS DieName
		    ,CX.SetupNumber AS SetupNumber
		    ,CX.DirectModeType AS DirectModeType
		    ,CX.SelsavikType AS SelsavikType
		    ,CX.MaterialCode AS MaterialCode
		    ,CX.SetupFlg AS SetupFlg
        FROM
        (
			SELECT
				C1.ComponentID AS ComponentID
				,C1.Name AS Name
				,C1.Type AS Type
				,C1.CreationTime AS CreationTime
				,C1.LastWriteTime AS LastWriteTime
				,C1.ParentID AS ParentID
				,C1.Comment AS Comment
				,C1.withBMF AS withBMF
				,C1.RelatedID AS RelatedID
				,AT2.AttributeValue AS Material
				,AT3.AttributeValue AS Thickness
				,AT4.AttributeValue AS MaterialName
				,AT5.AttributeValue AS OpenX
				,AT6.AttributeValue AS OpenY
				,AT7.AttributeValue AS MaterialSizeX
				,AT8.AttributeValue AS MaterialSizeY
				,AT9.AttributeValue AS MachineName
				,AT14.AttributeValue AS ProcessTimeInSeconds
				,AT15.AttributeValue AS ProcessStatus
				,AT16.AttributeValue AS LayoutName
				,AT17.AttributeValue AS PunchName
				,AT18.AttributeValue AS DieName
				,AT19.AttributeValue AS SetupNumber
				,AT20.AttributeValue AS DirectModeType
				,AT22.AttributeValue AS SelsavikType
				,AT24.AttributeValue AS MaterialCode
				,AT25.AttributeValue AS SetupFlg
			FROM
				Components AS C1
				LEFT JOIN Attributes AS AT2 ON C1.ComponentID = AT2.OwnerID AND AT2.SchemaAttributeNo = 2
				LEFT JOIN Attributes AS AT3 ON C1.ComponentID = AT3.OwnerID AND AT3.SchemaAttributeNo = 3
				LEFT JOIN Attributes AS AT4 ON C1.ComponentID = AT4.OwnerID AND AT4.SchemaAttributeNo = 4
				LEFT JOIN Attributes AS AT5 ON C1.ComponentID = AT5.OwnerID AND AT5.SchemaAttributeNo = 5
				LEFT JOIN Attributes AS AT6 ON C1.ComponentID = AT6.OwnerID AND AT6.SchemaAttributeNo = 6
				LEFT JOIN Attributes AS AT7 ON C1.ComponentID = AT7.OwnerID AND AT7.SchemaAttributeNo = 7
				LEFT JOIN Attributes AS AT8 ON C1.ComponentID = AT8.OwnerID AND AT8.SchemaAttributeNo = 8
				LEFT JOIN Attributes AS AT9 ON C1.ComponentID = AT9.OwnerID AND AT9.SchemaAttributeNo = 9
				LEFT JOIN Attributes AS AT14 ON C1.ComponentID = AT14.OwnerID AND AT14.SchemaAttributeNo = 14
				LEFT JOIN Attributes AS AT15 ON C1.ComponentID = AT15.OwnerID AND AT15.SchemaAttributeNo = 15
				LEFT JOIN Attributes AS AT16 ON C1.ComponentID = AT16.OwnerID AND AT16.SchemaAttributeNo = 16
				LEFT JOIN Attributes AS AT17 ON C1.ComponentID = AT17.OwnerID AND AT17.SchemaAttributeNo = 17
				LEFT JOIN Attributes AS AT18 ON C1.ComponentID = AT18.OwnerID AND AT18.SchemaAttributeNo = 18
				LEFT JOIN Attributes AS AT19 ON C1.ComponentID = AT19.OwnerID AND AT19.SchemaAttributeNo = 19
				LEFT JOIN Attributes AS AT20 ON C1.ComponentID = AT20.OwnerID AND AT20.SchemaAttributeNo = 20
				LEFT JOIN Attributes AS AT22 ON C1.ComponentID = AT22.OwnerID AND AT22.SchemaAttributeNo = 22
				LEFT JOIN Attributes AS AT24 ON C1.ComponentID = AT24.OwnerID AND AT24.SchemaAttributeNo = 24
				LEFT JOIN Attributes AS AT25 ON C1.ComponentID = AT25.OwnerID AND AT25.SchemaAttributeNo = 25
			) AS CX
			LEFT JOIN Components AS CP ON CX.ParentID = CP.ComponentID
			LEFT JOIN ProcessInstance AS PI ON CX.ComponentID = PI.ComponentID
			LEFT JOIN PartProcessing AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID
            WHERE
                CX.Type NOT IN ('SHEET','PLAN','SCH','PSM','PANEL-B','UNKNOWN')
                AND
            (
                (( PI.InstanceName='' OR PI.InstanceName IS NULL) AND (PI.ProcessID='' OR PI.ProcessID IS NULL))
            )
        $CONDITION_PARENTFOLDER1$
        $CONDITION_OTHERS1-1$
    ) AS CXX
WHERE
    (0=0)
    $CONDITION_OTHERS1-2$
";

            //インスタンスで検索する場合
            const string SQL2 = @"
SELECT
    CASE WHEN CP.Name IS NULL THEN '' ELSE CP.Name END + CX.Name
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
    ,CASE WHEN (TS.MaterialSizeX Is Null OR TS.MaterialSizeX='') THEN CX.MaterialSizeX ELSE TS.MaterialSizeX END AS [Material Size X]
    ,CASE WHEN (TS.MaterialSizeY Is Null OR TS.MaterialSizeY='') THEN CX.MaterialSizeY ELSE TS.MaterialSizeY END AS [Material Size Y]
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
    ,TS.AssignmentAngle
    ,PP.AssySetupName
FROM
	(
		SELECT 
			C1.Name
			,C1.ComponentID
			,C1.Type
			,C1.ParentID
			,C1.Comment
			,C1.withBMF
			,C1.RelatedID
			,C1.CreationTime
			,C1.LastWriteTime
			,AT2.AttributeValue AS Material
			,AT3.AttributeValue AS Thickness
			,AT4.AttributeValue AS MaterialName
			,AT5.AttributeValue AS OpenX
			,AT6.AttributeValue AS OpenY
			,AT7.AttributeValue AS MaterialSizeX
			,AT8.AttributeValue AS MaterialSizeY
			FROM
		  Components AS C1
		  LEFT JOIN Attributes AS AT2 ON C1.ComponentID = AT2.OwnerID AND AT2.SchemaAttributeNo = 2
		  LEFT JOIN Attributes AS AT3 ON C1.ComponentID = AT3.OwnerID AND AT3.SchemaAttributeNo = 3
		  LEFT JOIN Attributes AS AT4 ON C1.ComponentID = AT4.OwnerID AND AT4.SchemaAttributeNo = 4
		  LEFT JOIN Attributes AS AT5 ON C1.ComponentID = AT5.OwnerID AND AT5.SchemaAttributeNo = 5
		  LEFT JOIN Attributes AS AT6 ON C1.ComponentID = AT6.OwnerID AND AT6.SchemaAttributeNo = 6
		  LEFT JOIN Attributes AS AT7 ON C1.ComponentID = AT7.OwnerID AND AT7.SchemaAttributeNo = 7
		  LEFT JOIN Attributes AS AT8 ON C1.ComponentID = AT8.OwnerID AND AT8.SchemaAttributeNo = 8
	) AS CX
	LEFT JOIN Components AS CP ON CX.ParentID = CP.ComponentID
	LEFT JOIN ProcessInstance AS PI ON CX.ComponentID = PI.ComponentID
	LEFT JOIN PartProcessing AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID
	LEFT JOIN ToolSetup AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID
WHERE
	(
		( PP.Category = 'Bending' )
		OR
		( PP.Category = 'Blanking' )
		OR
		(
			PP.Category = 'Welding'
			AND 
			(
				TS.NodeName=
				(
					SELECT MIN(TSW.NodeName) FROM ToolSetup TSW WHERE TSW.ComponentID=TS.ComponentID AND TSW.ProcessID=TS.ProcessID AND TSW.SequenceID=TS.SequenceID
				)
				OR
				TS.NodeName IS NULL
			)
		)	
    )
$CONDITION_PARENTFOLDER2$
$CONDITION_BENDFLG2$
$CONDITION_ROBOTBENDFLG$
$CONDITION_OTHERS2$
	AND
	(
		(
			CX.ComponentID NOT IN
			(
				SELECT PP01.ComponentID
				FROM PartProcessing PP01
					JOIN ToolSetup TS01
					ON
					(
						PP01.ComponentID=TS01.ComponentID
						AND PP01.ProcessID=TS01.ProcessID
						AND PP01.SequenceID=TS01.SequenceID
					)
				WHERE CX.ComponentID=TS01.ComponentID
					AND
					(
						TS01.NodeName IS NOT NULL AND PP01.ProcessType<>'RobotBending'
					)
			)
			AND (PI.CurrentInstanceFlg='1' OR (CX.Type='SM' AND (PI.CurrentInstanceFlg IS NULL OR PI.CurrentInstanceFlg='')))
			AND PP.SequenceID=
			(
				SELECT MIN(PPMIN.SequenceID) 
				FROM PartProcessing PPMIN 
				WHERE PPMIN.ComponentID=CX.ComponentID
					AND PPMIN.ProcessID=PP.ProcessID
			)
		)
		OR
		(
			(TS.NodeName IS NOT NULL OR TS.NodeName<>'')
			AND
			(TS.Line IS NOT NULL OR TS.Line<>'')
		)
	)
ORDER BY
	1, 2, 3, 4, 5
";
            // SQL1 and SQL2 return the same number of columns in the same order, with SQL1 putting
            // NULL where it has no data, which UNION ALL requires. The result's column names come
            // from SQL1, so SQL2's unaliased first column is still read as FullName. The ORDER BY
            // at the end of SQL2 sorts the whole union by FullName, ComponentID, InstanceName,
            // QueryNo and NodeName.
            string sqlCnanged = null;
            // The combined text still holds seven placeholders, and every path below replaces each
            // of them with either a clause or nothing.
            sqlCnanged = string.Format("{0} UNION ALL {1};", SQL1, SQL2);

            // Collects the named parameters for _accessor.Select; entries are added only in the
            // branches that insert a folder or machine-name clause.
            var paramDic = new Dictionary<string, object>();

            //===========================
            // 検索条件置き換え用文字列
            //===========================
            PIMachineNameCondition machineNameCondition = rootCond.GetMachineNameCondition();
            
            //---　フォルダ
            if (string.Compare(rootCond.TargetFolder, "*", true) == 0)
            {
                // すべて検索の場合、検索条件追加しない
                sqlCnanged = sqlCnanged.Replace("$CONDITION_PARENTFOLDER1$", "");
            }
            else
            {
                // folderIdIn goes into IN ( ... ) as SQL text, so it must already be a comma list
                // of ID literals; for example, 12,15 gives CX.ParentID IN (12,15). A component
                // matches when its parent folder, or the parent of its parent component
                // (CP.ParentID), is in that list.
                string conditionParentFolder1 = "AND (CX.ParentID IN (" + folderIdIn + ") OR CP.ParentID IN (" + folderIdIn + ")) ";
                // This lands in the WHERE of SQL1's inner query, after the type and empty-instance
                // tests, which is why the clause starts with AND.
                sqlCnanged = sqlCnanged.Replace("$CONDITION_PARENTFOLDER1$", conditionParentFolder1);
                paramDic.Add("@ParentID1_1", folderIdIn);
            }

            //---　部品コード以外の項目
            Dictionary<string, string> aliasDic = new Dictionary<string, string>();
            // aliasDic tells the condition builder which alias to write for each table's columns.
            // PartProcessing and ToolSetup are mapped only in the second map, the one used for
            // SQL2.
            aliasDic.Clear();
            aliasDic["Components"] = "CX";
            aliasDic["ProcessInstance"] = "PI";
            // In SQL1, CX is the derived table that already exposes the attribute values as
            // columns such as Material or MachineName, so Attributes conditions are written
            // against CX.
            aliasDic["Attributes"] = "CX"; // Attributeテーブルでも、Components.Name などの条件は与えられるので。
            string conditionOthers1 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref aliasDic, ComponentsConst.ServerType.SqlServer);
            // The result is tested with IsNullOrEmpty; a non-empty expression such as X = 1
            // becomes AND X = 1 so it chains onto the inner WHERE.
            if (!string.IsNullOrEmpty(conditionOthers1))
            {
                //冒頭にANDがついていないため付ける
                conditionOthers1 = string.Format("AND {0} ", conditionOthers1);
            }
            // Replacing with a null or empty string removes the placeholder, so SQL1 gets no extra
            // filter when rootCond has no such conditions.
            sqlCnanged = sqlCnanged.Replace("$CONDITION_OTHERS1-1$", conditionOthers1);

            //---　マシン名
            if (machineNameCondition != null && !machineNameCondition.Value.Equals("*"))
            {
                // すべて検索以外はマシン名検索
                string conditionOthers1_2 = "AND CXX.MachineName {0} @MachineName ";
                // The default is an exact match on the machine name.
                string conditionOparator = "=";
                string machineValue = machineNameCondition.Value;
                // A value containing * or ? switches to LIKE, with * turned into % and ? into _.
                // For example, LASER* becomes LASER% and L?SER becomes L_SER, both compared with
                // LIKE.
                if (machineValue.Contains("*") || machineValue.Contains("?"))
                {
                    machineValue = machineValue.Replace("*", "%");
                    machineValue = machineValue.Replace("?", "_");
                    conditionOparator = "LIKE";
                }
                // Only the operator is formatted into the text; the value itself is sent
                // separately as @MachineName.
                conditionOthers1_2 = string.Format(conditionOthers1_2, conditionOparator);
                // This filter goes only into SQL1's outer WHERE on CXX.MachineName, which comes
                // from an Attributes row. SQL2 rows are not filtered by machine here.
                sqlCnanged = sqlCnanged.Replace("$CONDITION_OTHERS1-2$", conditionOthers1_2);
                paramDic.Add("@MachineName", machineValue);
            }
            else
            {
                // A null condition, or a value of exactly *, leaves SQL1 unfiltered by machine;
                // the (0=0) in that WHERE keeps the SQL valid either way.
                sqlCnanged = sqlCnanged.Replace("$CONDITION_OTHERS1-2$", "");
            }

            // The same case-insensitive * test is applied again for SQL2. The clause text is
            // identical, but it lands in SQL2's WHERE after the category test.
            if (string.Compare(rootCond.TargetFolder, "*", true) == 0)
            {
                // すべて検索の場合、検索条件追加しない
                sqlCnanged = sqlCnanged.Replace("$CONDITION_PARENTFOLDER2$", "");
            }
            else
            {
                string conditionParentFolder2 = "AND (CX.ParentID IN (" + folderIdIn + ") OR CP.ParentID IN (" + folderIdIn + ")) ";
                sqlCnanged = sqlCnanged.Replace("$CONDITION_PARENTFOLDER2$", conditionParentFolder2);
                paramDic.Add("@ParentID2_1", folderIdIn);
            }

            /*-----
            * VSDD独自予約変数はPIOperatorUtilVsddBridgeで処理する
            -----*/
            aliasDic.Clear();
            // This map adds PartProcessing and ToolSetup because SQL2 joins them as PP and TS, so
            // conditions on their columns can be written for this query.
            aliasDic["Components"] = "CX";
            aliasDic["ProcessInstance"] = "PI";
            aliasDic["PartProcessing"] = "PP";
            aliasDic["ToolSetup"] = "TS";
            aliasDic["Attributes"] = "CX";          // Attributeテーブルでも、Components.Name などの条件は与えられるので。
            // SQL2's condition text is built from the same rootCond by the VSDD bridge. Its result
            // is handled the same way as conditionOthers1.
            string conditionOthers2 = PIOperatorUtilVsddBridge.GetWhereFromPIConditions(
                    rootCond, ref aliasDic, 0, ComponentsConst.ServerType.SqlServer
                );

            //冒頭にANDがついていないため付ける
            if (!string.IsNullOrEmpty(conditionOthers2))
            {
                conditionOthers2 = string.Format("AND {0} ", conditionOthers2);
            }

            // As in SQL1, a null or empty condition simply removes the placeholder.
            sqlCnanged = sqlCnanged.Replace("$CONDITION_OTHERS2$", conditionOthers2);
            // This clause is fixed and not taken from rootCond: SQL2 keeps only components of type
            // SDD or SDD-B, or rows whose process instance has a non-empty name.
            sqlCnanged = sqlCnanged.Replace("$CONDITION_BENDFLG2$", "AND ( CX.Type = 'SDD' OR CX.Type = 'SDD-B' OR ( PI.InstanceName <> '' AND PI.InstanceName Is Not Null ) ) ");
            // Also fixed: it drops RobotBending processes but keeps rows whose ProcessType is
            // NULL, because <> on its own is never true against NULL.
            sqlCnanged = sqlCnanged.Replace("$CONDITION_ROBOTBENDFLG$", "AND ( PP.ProcessType <> 'RobotBending' OR  PP.ProcessType IS NULL ) ");

            // 検索実行
            return _accessor.Select(sqlCnanged, paramDic);
        }
        
        /// <summary>
        /// プログラム情報の取得
        /// </summary>
        /// <param name="componentID">コンポーネントID群</param>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader GetProgramsByComponentID(string componentID)
        {
            // The query is assembled fragment by fragment. AppendLine adds the newline that keeps
            // each fragment separate from the next, for example WHERE and PI.ComponentID.
            System.Text.StringBuilder queryDef = new System.Text.StringBuilder();
            queryDef.AppendLine("SELECT");
            queryDef.AppendLine(" PP.ComponentID AS ComponentID");
            queryDef.AppendLine(" ,PI.InstanceName AS InstanceName");
            queryDef.AppendLine(" ,PP.ProcessID AS ProcessID");
            queryDef.AppendLine(" ,PP.SequenceID AS SequenceID");
            queryDef.AppendLine(" ,PP.Category AS Category");
            queryDef.AppendLine(" ,TS.ProgramID AS ProgramID");
            queryDef.AppendLine(" ,PP.MachineName AS MachineName");
            // AssignmentAngle is returned under the name Angle, while the ORDER BY below sorts on
            // the source column.
            queryDef.AppendLine(" ,TS.AssignmentAngle AS Angle");
            queryDef.AppendLine(" ,TS.ProgramName AS ProgramName");
            queryDef.AppendLine(" ,TS.LayoutName AS LayoutName");
            // This column has no alias, so it keeps the name ProcessType.
            queryDef.AppendLine(" , PP.ProcessType");
            queryDef.AppendLine("FROM");
            queryDef.AppendLine("    (");
            // All joins are inner joins, so an instance yields rows only when it has
            // PartProcessing rows with ToolSetup rows matching on component, process and sequence.
            // An instance without a tool setup returns nothing.
            queryDef.AppendLine("        ProcessInstance AS PI");
            queryDef.AppendLine("        INNER JOIN");
            queryDef.AppendLine("            PartProcessing AS PP");
            queryDef.AppendLine("        ON  (");
            queryDef.AppendLine("                PI.ProcessID = PP.ProcessID");
            queryDef.AppendLine("            )");
            queryDef.AppendLine("        AND (");
            queryDef.AppendLine("                PI.ComponentID = PP.ComponentID");
            queryDef.AppendLine("            )");
            queryDef.AppendLine("    )");
            queryDef.AppendLine("    INNER JOIN");
            queryDef.AppendLine("        ToolSetup AS TS");
            queryDef.AppendLine("    ON  (");
            queryDef.AppendLine("            PP.SequenceID = TS.SequenceID");
            queryDef.AppendLine("        )");
            queryDef.AppendLine("    AND (");
            queryDef.AppendLine("            PP.ProcessID = TS.ProcessID");
            queryDef.AppendLine("        )");
            queryDef.AppendLine("    AND (");
            queryDef.AppendLine("            PP.ComponentID = TS.ComponentID");
            queryDef.AppendLine("        )");
            queryDef.AppendLine("WHERE ");
            // The test uses =, so componentID is matched as one ID value, and it is bound as
            // @ComponentID rather than pasted into the text.
            queryDef.AppendLine("    PI.ComponentID = @ComponentID");
            queryDef.AppendLine("ORDER BY");
            // The instance named DEFAULT, in any case thanks to UPPER, sorts first, then other
            // instances by name. Within an instance, Blanking ranks 0, Bending 1, Welding 2 and
            // any other category 3, followed by machine, angle, program and layout. For example,
            // instances Default and A, each with Bending and Blanking rows, come back as
            // Default/Blanking, Default/Bending, A/Blanking, A/Bending.
            queryDef.AppendLine("	CASE WHEN UPPER(PI.InstanceName) = 'DEFAULT' THEN 0 ELSE 1 END");
            queryDef.AppendLine("	,PI.InstanceName");
            queryDef.AppendLine("	,CASE ");
            queryDef.AppendLine("		WHEN UPPER(PP.Category) = 'BLANKING' THEN 0");
            queryDef.AppendLine("		WHEN UPPER(PP.Category) = 'BENDING' THEN 1 ");
            queryDef.AppendLine("		WHEN UPPER(PP.Category) = 'WELDING' THEN 2");
            queryDef.AppendLine("		ELSE 3");
            queryDef.AppendLine("	END");
            queryDef.AppendLine("    ,PP.MachineName");
            queryDef.AppendLine("    ,TS.AssignmentAngle");
            queryDef.AppendLine("    ,TS.ProgramName");
            queryDef.AppendLine("    ,TS.LayoutName");

            var paramDic = new Dictionary<string, object>();
            // This is the only parameter, and it fills @ComponentID in the WHERE clause above.
            paramDic.Add("@ComponentID", componentID);
            // The reader comes from the same _accessor that GetPIAllList uses.
            return this._accessor.Select(queryDef.ToString(), paramDic);
        }
    }
}
