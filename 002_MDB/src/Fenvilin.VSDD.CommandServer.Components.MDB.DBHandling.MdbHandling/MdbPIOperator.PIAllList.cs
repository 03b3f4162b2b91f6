/*
 * Builds and runs SQL queries (using the IIF and StrConv functions) that list component panel rows
 * for a folder and a set of search conditions, and that list the programs of a single component.
 * GetPIAllList builds two SELECTs. The first covers components that have no process instance. The
 * second covers process rows joined through ProcessInstance, PartProcessing and ToolSetup. It
 * glues the two with UNION ALL, then fills each $...$ placeholder with a filter fragment or an
 * empty string, collecting the named parameters in one dictionary as it goes. Both methods hand
 * the final SQL and parameters to the _accessor field's Select and return its reader as is.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
	/// <summary>
	/// インスタンスコンポーネントパネル情報の読み込みを行うクラス。
	/// </summary>
	public partial class MdbPIOperator : IDbPIOperator, IDbHandling
	{
		#region 公開メソッド
		/// <summary>
		/// PISearchConditionRootオブジェクトをもとにSQLを発行してパネル情報を取得します。（スクラップ以外）
		/// </summary>
		/// <param name="rootCond">PISearchConditionRootオブジェクト</param>
		/// <returns>PISearchConditionRootオブジェクトで指定された条件に合致したコンポーネント一覧情報</returns>
		public VSDDDataReader GetPIAllList(string folderIdIn, PISearchConditionRoot rootCond)
		{
			// パラメータのチェック
			if(rootCond == null)
			{
				// Only rootCond is checked here; folderIdIn is used as given, and it is read only
				// when TargetFolder is not "*".
				throw new ArgumentNullException("rootCond");
			}

			// First half of the union: one row per component whose Type is outside the excluded
			// list and whose joined process instance has an empty or null instance name and
			// process ID. This also covers components with no ProcessInstance row, because the
			// LEFT JOIN leaves those columns null. Each correlated subquery reads one Attributes
			// value for the component by its schema number. Columns with no value on this side are
			// emitted as NULL so the column list lines up with the second half. The outer (0=0)
			// keeps the WHERE valid when $CONDITION_OTHERS1-2$ becomes empty.
			string nonprocessInstanceCondBase = new StringBuilder()
				.AppendLine()
				.AppendLine("SELECT")
				.AppendLine("    CX.FullName")
				.AppendLine("    ,CX.ComponentID")
				.AppendLine("    ,CX.InstanceName")
				.AppendLine("    ,1 AS QueryNo")
				.AppendLine("    ,NULL AS NodeName")
				.AppendLine("    ,CX.Name")
				.AppendLine("    ,CX.Type")
				.AppendLine("    ,CX.ProcessID")
				.AppendLine("    ,CX.InstanceComment")
				.AppendLine("    ,NULL AS SequenceID")
				.AppendLine("    ,NULL AS Category")
				.AppendLine("    ,NULL AS ProcessComment")
				.AppendLine("    ,NULL AS ProcessType")
				.AppendLine("    ,NULL AS ProcessName")
				.AppendLine("    ,NULL AS Generator")
				.AppendLine("    ,NULL AS IsMultiToolSetups")
				.AppendLine("    ,NULL AS ProgramName")
				.AppendLine("    ,CX.CreationTime")
				.AppendLine("    ,CX.UpdateTime")
				.AppendLine("    ,NULL AS ProgramID")
				.AppendLine("    ,CX.ParentID")
				.AppendLine("    ,NULL AS ComponentAdditionalID")
				.AppendLine("    ,CX.MaterialSizeX AS [Material Size X]")
				.AppendLine("    ,CX.MaterialSizeY AS [Material Size Y]")
				.AppendLine("    ,NULL AS ProgramComment")
				.AppendLine("    ,NULL AS ProgDocType")
				.AppendLine("    ,CX.CurrentInstanceFlg")
				.AppendLine("    ,CX.Comment")
				.AppendLine("    ,CX.withBMF")
				.AppendLine("    ,CX.RelatedID")
				.AppendLine("    ,NULL AS MaterialName_TS")
				.AppendLine("    ,CX.CreationTime_CX")
				.AppendLine("    ,CX.LastWriteTime_CX")
				.AppendLine("    ,NULL AS Line")
				.AppendLine("    ,NULL AS Obverse")
				.AppendLine("    ,NULL AS RotationAngle")
				.AppendLine("    ,CX.Material")
				.AppendLine("    ,CX.Thickness")
				.AppendLine("    ,CX.MaterialName")
				.AppendLine("    ,CX.[Open X]")
				.AppendLine("    ,CX.[Open Y]")
				.AppendLine("    ,CX.MachineName")
				.AppendLine("    ,CX.ProcessTimeInSeconds")
				.AppendLine("    ,CX.ProcessStatus")
				.AppendLine("    ,CX.LayoutName")
				.AppendLine("    ,CX.PunchName")
				.AppendLine("    ,CX.DieName")
				.AppendLine("    ,CX.SetupNumber")
				.AppendLine("    ,CX.DirectModeType")
				.AppendLine("    ,CX.SelsavikType")
				.AppendLine("    ,CX.MaterialCode")
				.AppendLine("    ,CX.SetupFlg")
				.AppendLine("    ,NULL AS AssignmentAngle")
				.AppendLine("    ,NULL AS AssySetupName")
				.AppendLine("FROM")
				.AppendLine("    (")
				.AppendLine("        SELECT")
				.AppendLine("            IIF( CP.Name IS NULL, '', CP.Name ) + C.Name AS FullName")
				.AppendLine("            ,C.ComponentID AS ComponentID")
				.AppendLine("            ,C.Name AS Name")
				.AppendLine("            ,C.Type AS Type")
				.AppendLine("            ,PI.ProcessID AS ProcessID")
				.AppendLine("            ,PI.InstanceName AS InstanceName")
				.AppendLine("            ,PI.InstanceComment AS InstanceComment")
				.AppendLine("            ,C.CreationTime")
				.AppendLine("            ,C.LastWriteTime AS UpdateTime")
				.AppendLine("            ,C.ParentID AS ParentID")
				.AppendLine("            ,PI.CurrentInstanceFlg AS CurrentInstanceFlg")
				.AppendLine("            ,C.Comment AS Comment")
				.AppendLine("            ,C.withBMF AS withBMF")
				.AppendLine("            ,C.RelatedID AS RelatedID")
				.AppendLine("            ,C.CreationTime_CX")
				.AppendLine("            ,C.LastWriteTime_CX")
				.AppendLine("            ,C.Material")
				.AppendLine("            ,C.Thickness")
				.AppendLine("            ,C.MaterialName")
				.AppendLine("            ,C.OpenX AS [Open X]")
				.AppendLine("            ,C.OpenY AS [Open Y]")
				.AppendLine("            ,C.MaterialSizeX")
				.AppendLine("            ,C.MaterialSizeY")
				.AppendLine("            ,C.MachineName")
				.AppendLine("            ,C.ProcessTimeInSeconds")
				.AppendLine("            ,C.ProcessStatus")
				.AppendLine("            ,C.LayoutName")
				.AppendLine("            ,C.PunchName")
				.AppendLine("            ,C.DieName")
				.AppendLine("            ,C.SetupNumber")
				.AppendLine("            ,C.DirectModeType")
				.AppendLine("            ,C.SelsavikType")
				.AppendLine("            ,C.MaterialCode")
				.AppendLine("            ,C.SetupFlg")
				.AppendLine("        FROM")
				.AppendLine("        (")
				.AppendLine("            (                ")
				.AppendLine("                (")
				.AppendLine("					SELECT")
				.AppendLine("					    CC.ComponentID AS ComponentID")
				.AppendLine("					    ,CC.Name AS Name")
				.AppendLine("					    ,CC.Type AS Type")
				.AppendLine("					    ,CC.CreationTime AS CreationTime")
				.AppendLine("					    ,CC.LastWriteTime AS LastWriteTime")
				.AppendLine("					    ,CC.ParentID AS ParentID")
				.AppendLine("					    ,CC.Comment AS Comment")
				.AppendLine("					    ,CC.withBMF AS withBMF")
				.AppendLine("					    ,CC.RelatedID AS RelatedID")
				.AppendLine("					    ,CC.CreationTime AS CreationTime_CX")
				.AppendLine("					    ,CC.LastWriteTime AS LastWriteTime_CX")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 2 ) AS Material")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 3 ) AS Thickness")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 4 ) AS MaterialName")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 5 ) AS OpenX")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 6 ) AS OpenY")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 7 ) AS MaterialSizeX")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 8 ) AS MaterialSizeY")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 9 ) AS MachineName")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 14 ) AS ProcessTimeInSeconds")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 15 ) AS ProcessStatus")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 16 ) AS LayoutName")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 17 ) AS PunchName")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 18 ) AS DieName")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 19 ) AS SetupNumber")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 20 ) AS DirectModeType")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 22 ) AS SelsavikType")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 24 ) AS MaterialCode")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE CC.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 25 ) AS SetupFlg")
				.AppendLine("					FROM")
				.AppendLine("						Components AS CC")
				.AppendLine("				) AS C")
				.AppendLine("                LEFT JOIN Components AS CP ON C.ParentID = CP.ComponentID")
				.AppendLine("            )")
				.AppendLine("            LEFT JOIN ProcessInstance AS PI ON C.ComponentID = PI.ComponentID")
				.AppendLine("        )")
				.AppendLine("        LEFT JOIN PartProcessing AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID")
				.AppendLine("        WHERE")
				.AppendLine("            C.Type NOT IN ('SHEET','PLAN','SCH','PSM','PANEL-B','UNKNOWN')")
				.AppendLine("            AND")
				.AppendLine("            (")
				.AppendLine("                (( PI.InstanceName='' OR PI.InstanceName IS NULL) AND (PI.ProcessID='' OR PI.ProcessID IS NULL))")
				.AppendLine("            )")
				.AppendLine("            $CONDITION_PARENTFOLDER1$")
				.AppendLine("            $CONDITION_OTHERS1-1$")
				.AppendLine("    ) AS CX")
				.AppendLine("WHERE")
				.AppendLine("    (0=0)")
				.AppendLine("    $CONDITION_OTHERS1-2$")
				.ToString();

			// Second half of the union: one row per component, process instance, processing step
			// and tool setup, limited to Bending, Blanking and Welding steps. For Welding, only
			// the setup with the smallest NodeName in its step, or one with no node, is kept. The
			// last block keeps a row when it has both a node and a line. It also keeps a row when
			// all three hold: the component has no noded setup outside RobotBending, the instance
			// is current (or an SM component with no flag), and the step has the lowest SequenceID
			// of its process. Times and material sizes fall back from ToolSetup to the component
			// when null.
			string processInstanceCondBase = new StringBuilder()
				.AppendLine()
				.AppendLine("SELECT")
				.AppendLine("    IIF( CP.Name IS NULL, '', CP.Name ) + CX.Name")
				.AppendLine("    ,CX.ComponentID AS ComponentID")
				.AppendLine("    ,PI.InstanceName AS InstanceName")
				.AppendLine("    ,0 AS QueryNo")
				.AppendLine("    ,TS.NodeName AS NodeName")
				.AppendLine("    ,CX.Name AS Name")
				.AppendLine("    ,CX.Type AS Type")
				.AppendLine("    ,PI.ProcessID AS ProcessID")
				.AppendLine("    ,PI.InstanceComment AS InstanceComment")
				.AppendLine("    ,PP.SequenceID AS SequenceID")
				.AppendLine("    ,PP.Category AS Category")
				.AppendLine("    ,PP.ProcessComment AS ProcessComment")
				.AppendLine("    ,PP.ProcessType AS ProcessType")
				.AppendLine("    ,PP.ProcessName AS ProcessName")
				.AppendLine("    ,TS.Generator AS Generator")
				.AppendLine("    ,TS.IsMultiToolSetups AS IsMultiToolSetups")
				.AppendLine("    ,TS.ProgramName AS ProgramName")
				.AppendLine("    ,IIF (TS.CreationTime Is Null, CX.CreationTime, TS.CreationTime ) AS CreationTime")
				.AppendLine("    ,IIF (TS.UpdateTime Is Null, CX.LastWriteTime, TS.UpdateTime ) AS UpdateTime")
				.AppendLine("    ,TS.ProgramID AS ProgramID")
				.AppendLine("    ,CX.ParentID AS ParentID")
				.AppendLine("    ,NULL AS ComponentAdditionalID")
				.AppendLine("    ,IIF (TS.MaterialSizeX Is Null, CX.MaterialSizeX, TS.MaterialSizeX ) AS [Material Size X]")
				.AppendLine("    ,IIF (TS.MaterialSizeY Is Null, CX.MaterialSizeY, TS.MaterialSizeY ) AS [Material Size Y]")
				.AppendLine("    ,TS.ProgramComment AS ProgramComment")
				.AppendLine("    ,NULL AS ProgDocType")
				.AppendLine("    ,PI.CurrentInstanceFlg AS CurrentInstanceFlg")
				.AppendLine("    ,CX.Comment AS Comment")
				.AppendLine("    ,CX.withBMF AS withBMF")
				.AppendLine("    ,CX.RelatedID AS RelatedID")
				.AppendLine("    ,TS.MaterialName AS MaterialName_TS")
				.AppendLine("    ,CX.CreationTime_CX AS CreationTime_CX")
				.AppendLine("    ,CX.LastWriteTime_CX AS LastWriteTime_CX")
				.AppendLine("    ,TS.Line AS Line")
				.AppendLine("    ,TS.Obverse AS Obverse")
				.AppendLine("    ,TS.RotationAngle AS RotationAngle")
				.AppendLine("    ,CX.Material")
				.AppendLine("    ,CX.Thickness")
				.AppendLine("    ,CX.MaterialName")
				.AppendLine("    ,CX.OpenX AS [Open X]")
				.AppendLine("    ,CX.OpenY AS [Open Y]")
				.AppendLine("    ,PP.MachineName AS MachineName")
				.AppendLine("    ,TS.ProcessTimeInSeconds AS ProcessTimeInSeconds")
				.AppendLine("    ,TS.ProcessStatus AS ProcessStatus")
				.AppendLine("    ,TS.LayoutName AS LayoutName")
				.AppendLine("    ,TS.PunchName AS PunchName")
				.AppendLine("    ,TS.DieName AS DieName")
				.AppendLine("    ,TS.SetupNumber AS SetupNumber")
				.AppendLine("    ,NULL AS DirectModeType")
				.AppendLine("    ,PP.SelsavikType AS SelsavikType")
				.AppendLine("    ,TS.MaterialCode AS MaterialCode")
				.AppendLine("    ,TS.SetupFlg AS SetupFlg")
				.AppendLine("    ,TS.AssignmentAngle")
				.AppendLine("    ,PP.AssySetupName")
				.AppendLine("FROM")
				.AppendLine("(")
				.AppendLine("	(")
				.AppendLine("		(")
				.AppendLine("			(")
				.AppendLine("				(")
				.AppendLine("					SELECT")
				.AppendLine("						C.ComponentID AS ComponentID")
				.AppendLine("					    ,C.Name AS Name")
				.AppendLine("					    ,C.Type AS Type")
				.AppendLine("					    ,C.CreationTime")
				.AppendLine("					    ,C.LastWriteTime")
				.AppendLine("					    ,C.ParentID AS ParentID")
				.AppendLine("					    ,C.Comment AS Comment")
				.AppendLine("					    ,C.withBMF AS withBMF")
				.AppendLine("					    ,C.RelatedID AS RelatedID")
				.AppendLine("					    ,C.CreationTime AS CreationTime_CX")
				.AppendLine("					    ,C.LastWriteTime AS LastWriteTime_CX")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE C.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 2 ) AS Material")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE C.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 3 ) AS Thickness")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE C.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 4 ) AS MaterialName")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE C.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 5 ) AS OpenX")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE C.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 6 ) AS OpenY")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE C.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 7 ) AS MaterialSizeX")
				.AppendLine("					    ,( SELECT AttributeValue FROM Attributes WHERE C.ComponentID = Attributes.OwnerID AND Attributes.SchemaAttributeNo = 8 ) AS MaterialSizeY")
				.AppendLine("					FROM ")
				.AppendLine("					    Components AS C")
				.AppendLine("				) AS CX")
				.AppendLine("				LEFT JOIN Components AS CP ON CX.ParentID = CP.ComponentID")
				.AppendLine("			)")
				.AppendLine("			LEFT JOIN Components AS CR ON CX.RelatedID = CR.ComponentID")
				.AppendLine("		)")
				.AppendLine("		LEFT JOIN ProcessInstance AS PI ON CX.ComponentID = PI.ComponentID")
				.AppendLine("	)")
				.AppendLine("	LEFT JOIN PartProcessing AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID")
				.AppendLine(")LEFT JOIN ToolSetup AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID")
				.AppendLine("WHERE")
				.AppendLine("	(")
				.AppendLine("		( PP.Category = 'Bending' )")
				.AppendLine("		OR")
				.AppendLine("		( PP.Category = 'Blanking' )")
				.AppendLine("		OR")
				.AppendLine("		(")
				.AppendLine("			PP.Category = 'Welding'")
				.AppendLine("			AND ")
				.AppendLine("			(")
				.AppendLine("				TS.NodeName=")
				.AppendLine("				(")
				.AppendLine("					SELECT MIN(TSW.NodeName) FROM ToolSetup TSW WHERE TSW.ComponentID=TS.ComponentID AND TSW.ProcessID=TS.ProcessID AND TSW.SequenceID=TS.SequenceID")
				.AppendLine("				)")
				.AppendLine("				OR")
				.AppendLine("				TS.NodeName IS NULL")
				.AppendLine("			)")
				.AppendLine("		)	")
				.AppendLine("	)")
				.AppendLine("$CONDITION_PARENTFOLDER2$")
				.AppendLine("$CONDITION_BENDFLG2$")
				.AppendLine("$CONDITION_ROBOTBENDFLG$")
				.AppendLine("$CONDITION_OTHERS2$")
				.AppendLine("	AND")
				.AppendLine("	(")
				.AppendLine("		(")
				.AppendLine("			CX.ComponentID NOT IN")
				.AppendLine("			(")
				.AppendLine("				SELECT PP01.ComponentID")
				.AppendLine("				FROM PartProcessing PP01")
				.AppendLine("					LEFT JOIN ToolSetup TS01")
				.AppendLine("					ON")
				.AppendLine("					(")
				.AppendLine("						PP01.ComponentID=TS01.ComponentID")
				.AppendLine("						AND PP01.ProcessID=TS01.ProcessID")
				.AppendLine("						AND PP01.SequenceID=TS01.SequenceID")
				.AppendLine("					)")
				.AppendLine("				WHERE CX.ComponentID=TS01.ComponentID")
				.AppendLine("					AND")
				.AppendLine("					(")
				.AppendLine("						TS01.NodeName IS NOT NULL AND PP01.ProcessType<>'RobotBending'")
				.AppendLine("					)")
				.AppendLine("			)")
				.AppendLine("			AND (PI.CurrentInstanceFlg='1' OR (CX.Type='SM' AND (PI.CurrentInstanceFlg IS NULL OR PI.CurrentInstanceFlg='')))")
				.AppendLine("			AND PP.SequenceID=")
				.AppendLine("			(")
				.AppendLine("				SELECT MIN(PPMIN.SequenceID) ")
				.AppendLine("				FROM PartProcessing PPMIN ")
				.AppendLine("				WHERE PPMIN.ComponentID=CX.ComponentID")
				.AppendLine("					AND PPMIN.ProcessID=PP.ProcessID")
				.AppendLine("			)")
				.AppendLine("		)")
				.AppendLine("		OR")
				.AppendLine("		(")
				.AppendLine("			(TS.NodeName IS NOT NULL OR TS.NodeName<>'')")
				.AppendLine("			AND")
				.AppendLine("			(TS.Line IS NOT NULL OR TS.Line<>'')")
				.AppendLine("		)")
				.AppendLine("	)")
				.AppendLine("ORDER BY")
				.AppendLine("	1, 2, 3, 4, 5")
				.ToString();

			// インスタンスコンポーネントパネルの場合
			string sql = null;
            // Both halves must keep the same number of columns in the same order. The result takes
            // its column names from the first SELECT, which is why the unaliased first column of
            // the second half still arrives as FullName. The closing ORDER BY 1–5 sorts the
            // combined rows by full name, component ID, instance name, QueryNo and node name. So
            // when the first three match, a process row (QueryNo 0) comes before a non-process row
            // (1). Every placeholder below is replaced on every path.
            sql = string.Format("{0} UNION ALL {1};",nonprocessInstanceCondBase,processInstanceCondBase);

			// クエリパラメータ作成
			Dictionary<string, object> parameters = new Dictionary<string, object>();

			// マシン名条件を取得
			PIMachineNameCondition machineNameCond = rootCond.GetMachineNameCondition();

			// 親フォルダ条件追加SQL
			string condParentFolder = null;
			// string.Compare with ignoreCase true matches only "*". A null TargetFolder compares
			// as less than "*", so it takes the folder-filter branch.
			if(string.Compare(rootCond.TargetFolder, "*", true) == 0)
			{
				// 再度SQLを変更する
				sql = sql.Replace("$CONDITION_PARENTFOLDER1$", "");
			}
			else
			{
				// 再度SQLを変更する
				string paramName1_1 = "@ParentID1_1";
				// Two distinct names carry the same folder ID because Dictionary.Add throws on a
				// duplicate key.
				string paramName1_2 = "@ParentID1_2";
				// Keeps a component whose parent is the folder, or whose parent's parent is the
				// folder through the CP join on C.ParentID. Components nested any deeper do not
				// match.
				condParentFolder = new StringBuilder()
					.Append("AND (C.ParentID IN (")
					.Append(paramName1_1)
					.Append(") OR CP.ParentID IN (")
					.Append(paramName1_2)
					.Append(")) ")
					.ToString();
				// The fragment begins with AND, so it chains onto the fixed type and instance
				// conditions in the inner WHERE of the first half.
				sql = sql.Replace("$CONDITION_PARENTFOLDER1$", condParentFolder);
				parameters.Add(paramName1_1, folderIdIn);
				parameters.Add(paramName1_2, folderIdIn);
			}

			// Whereに変換（インスタンスコンポーネントパネルの場合）
            Dictionary<string, string> tblAliases = new Dictionary<string, string>();
            tblAliases.Clear();
            // The condition builder gets the aliases visible in the inner query of the first half,
            // where the component derived table is C and the process instance is PI.
            tblAliases["Components"] = "C";
			tblAliases["ProcessInstance"] = "PI";

            // Attributes also maps to C, because the attribute values are projected as columns of
            // the C derived table instead of being joined as a table.
            tblAliases["Attributes"] = "C";

			// Both condition builders receive this same start value 0. It is an int passed by
			// value, so neither call changes it here.
			int paramNoSequence = 0;
			// tblAliases is passed by ref, so any change the builder makes to the map is visible
			// afterwards. The map is cleared before the second half's aliases are set.
			string whereFrom = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblAliases, paramNoSequence);
			if(!string.IsNullOrEmpty(whereFrom))
			{
				// A non-empty clause gets an AND prefix and a trailing space so it chains after
				// the conditions already in place.
				whereFrom = string.Format("AND {0} ", whereFrom);
			}
			// With an empty or null whereFrom the placeholder is simply removed, because
			// string.Replace treats a null new value as empty.
			sql = sql.Replace("$CONDITION_OTHERS1-1$", whereFrom);

			// マシン名条件追加SQL
			if(machineNameCond != null && !machineNameCond.Value.Equals("*"))
			{
				// マシン名検索

				// ワイルドカード（*、?）を含む場合はLIKE句を使用
				string condOperator = "=";
				// This branch runs only when a machine-name condition exists and its value is not
				// exactly "*". The filter goes only into the first half, on CX.MachineName via
				// $CONDITION_OTHERS1-2$.
				string machineNameValue = machineNameCond.Value ;
				// Shell-style wildcards become SQL LIKE wildcards. For example, "AB*1?" becomes
				// "AB%1_" and the operator switches from = to LIKE. A value with neither character
				// keeps = and is bound unchanged.
				if( machineNameValue.Contains("*") || machineNameValue.Contains("?") )
				{
					// 「*」⇒「%」、「?」⇒「_」に置換
					machineNameValue = machineNameValue.Replace("*", "%");
					machineNameValue = machineNameValue.Replace("?", "_");
					condOperator = "LIKE";
				}

				// マシン名条件SQL置き換え
				string condMachineName
					= new StringBuilder()
					.Append(
						"AND CX.MachineName {0} @MachineName "
					)
					.ToString();
				// sqlステートメント中に埋め込まれたカレントパラメータをreplaceする
				condMachineName = string.Format(condMachineName, condOperator);
				// 引数用置換子をreplaceする
				sql = sql.Replace("$CONDITION_OTHERS1-2$", condMachineName);

				// The operator is formatted into the SQL text, while the possibly translated value
				// travels separately as @MachineName.
				parameters.Add("@MachineName", machineNameValue);
			}
			else
			{
				// 引数用置換子をreplaceする
				sql = sql.Replace("$CONDITION_OTHERS1-2$", "");
			}

			// 親フォルダ条件追加SQL
			if(string.Compare(rootCond.TargetFolder, "*", true) == 0)
			{
				// As in the first half, a "*" target folder removes the folder filter from the
				// second half as well.
				sql = sql.Replace("$CONDITION_PARENTFOLDER2$", "");
			}
			else
			{
				// These names differ from the first half's, so all four folder parameters remain
				// distinct dictionary keys.
				string paramName2_1 = "@ParentID2_1";
				string paramName2_2 = "@ParentID2_2";

				// 再度SQLを変更する
				condParentFolder = new StringBuilder()
					.Append("AND (CX.ParentID IN (")
					.Append(paramName2_1)
					.Append(") OR CP.ParentID IN (")
					.Append(paramName2_2)
					.Append(")) ")
					.ToString();
				// Same parent-or-grandparent test as the first half, but on CX.ParentID, because
				// the component derived table is aliased CX in this query.
				sql = sql.Replace("$CONDITION_PARENTFOLDER2$", condParentFolder);
				parameters.Add(paramName2_1, folderIdIn);
				parameters.Add(paramName2_2, folderIdIn);
			}

			// Whereに変換（プロセスインスタンスパネルの場合）
			tblAliases.Clear();
			// Aliases for the second half: the component table is CX here, and PartProcessing and
			// ToolSetup are also reachable, so conditions on those tables have an alias to use in
			// this half.
			tblAliases["Components"] = "CX";
			tblAliases["ProcessInstance"] = "PI";
			tblAliases["PartProcessing"] = "PP";
			tblAliases["ToolSetup"] = "TS";

			// Attributes again maps to the component alias, because attribute values are projected
			// as CX columns.
			tblAliases["Attributes"] = "CX";

			// This half uses the bridge builder with the Mdb server type in place of
			// PIOperatorUtil, with the same start value 0 and the refreshed alias map.
			whereFrom = PIOperatorUtilVsddBridge.GetWhereFromPIConditions(rootCond, ref tblAliases, paramNoSequence, ComponentsConst.ServerType.Mdb);
			if(!string.IsNullOrEmpty(whereFrom))
			{
				whereFrom = string.Format("AND {0} ", whereFrom);
			}
			// Same AND prefix and empty-removal rule as for $CONDITION_OTHERS1-1$, applied to the
			// second half's WHERE.
			sql = sql.Replace("$CONDITION_OTHERS2$", whereFrom);

			// Fixed filter for the second half: keep rows whose component type is SDD or SDD-B, or
			// whose instance name is non-empty and non-null.
			sql = sql.Replace("$CONDITION_BENDFLG2$","AND ( CX.Type = 'SDD' OR CX.Type = 'SDD-B' OR ( PI.InstanceName <> '' AND PI.InstanceName Is Not Null ) ) ");
			// Excludes RobotBending steps but keeps rows with a null ProcessType. Without the IS
			// NULL test, <> on a null would evaluate to unknown and drop the row.
			sql = sql.Replace("$CONDITION_ROBOTBENDFLG$","AND ( PP.ProcessType <> 'RobotBending' OR  PP.ProcessType IS NULL ) ");

			// SQL実行
			return _accessor.Select(sql,parameters);
		}

		/// <summary>
		/// Lists the programs attached to one component: each of its process instances joined to
		/// their PartProcessing steps and those steps' ToolSetup rows.
		/// </summary>
		public VSDDDataReader GetProgramsByComponentID(string componentID)
		{
			// The joins here are INNER, so an instance or step without a matching ToolSetup row
			// yields no output row, unlike the LEFT JOINs in GetPIAllList.
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("SELECT");
			sb.AppendLine(" PP.ComponentID AS ComponentID");
			sb.AppendLine(" ,PI.InstanceName AS InstanceName");
			sb.AppendLine(" ,PP.ProcessID AS ProcessID");
			sb.AppendLine(" ,PP.SequenceID AS SequenceID");
			sb.AppendLine(" ,PP.Category AS Category");
			sb.AppendLine(" ,TS.ProgramID AS ProgramID");
			sb.AppendLine(" ,PP.MachineName AS MachineName");
			sb.AppendLine(" ,TS.AssignmentAngle AS Angle");
			sb.AppendLine(" ,TS.ProgramName AS ProgramName");
			sb.AppendLine(" ,TS.LayoutName AS LayoutName");
			sb.AppendLine(" , PP.ProcessType");
			sb.AppendLine("FROM");
			sb.AppendLine("    (");
			sb.AppendLine("        ProcessInstance AS PI");
			sb.AppendLine("        INNER JOIN");
			sb.AppendLine("            PartProcessing AS PP");
			sb.AppendLine("        ON  (");
			sb.AppendLine("                PI.ProcessID = PP.ProcessID");
			sb.AppendLine("            )");
			sb.AppendLine("        AND (");
			sb.AppendLine("                PI.ComponentID = PP.ComponentID");
			sb.AppendLine("            )");
			sb.AppendLine("    )");
			sb.AppendLine("    INNER JOIN");
			sb.AppendLine("        ToolSetup AS TS");
			sb.AppendLine("    ON  (");
			sb.AppendLine("            PP.SequenceID = TS.SequenceID");
			sb.AppendLine("        )");
			sb.AppendLine("    AND (");
			sb.AppendLine("            PP.ProcessID = TS.ProcessID");
			sb.AppendLine("        )");
			sb.AppendLine("    AND (");
			sb.AppendLine("            PP.ComponentID = TS.ComponentID");
			sb.AppendLine("        )");
			sb.AppendLine("WHERE ");
			sb.AppendLine("    PI.ComponentID = @ComponentID");
			sb.AppendLine("ORDER BY");
			// The DEFAULT instance sorts first with key 0, and the other instances follow by name.
			sb.AppendLine("    IIF(PI.InstanceName = 'DEFAULT', 0, 1)");
			sb.AppendLine("    ,PI.InstanceName");
			// Category is compared after StrConv(...,1) upper-cases it, so the order Blanking,
			// Bending, Welding, then any other category holds whatever the letter case. For
			// example, 'bending' gets key 1 and 'Painting' gets key 3.
			sb.AppendLine("    ,IIF(  StrConv(PP.Category,1) = 'BLANKING',0,IIF(StrConv(PP.Category,1) = 'BENDING',1,IIF(StrConv(PP.Category,1) = 'WELDING', 2, 3)))");
			sb.AppendLine("    ,PP.MachineName");
			sb.AppendLine("    ,TS.AssignmentAngle");
			sb.AppendLine("    ,TS.ProgramName");
			sb.AppendLine("    ,TS.LayoutName");

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// componentID is bound as a parameter without a null or empty check; an ID that
			// matches no ProcessInstance row returns no rows.
			parameters.Add("@ComponentID", componentID);
			return _accessor.Select(sb.ToString(), parameters);
		}
		#endregion

	}
}
