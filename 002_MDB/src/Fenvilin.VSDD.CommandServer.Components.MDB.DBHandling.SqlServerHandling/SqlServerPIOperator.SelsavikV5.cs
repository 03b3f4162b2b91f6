/*
 * Builds and runs SQL Server queries that list components with their process-instance,
 * part-processing and tool-setup data, either for folders or for a single component, and returns
 * the reader from _accessor.Select. Each query starts as a text template. String.Format fills its
 * numbered placeholders with folder ID lists and with WHERE fragments from
 * PIOperatorUtil.GetWhereFromPIConditions. Before each helper call, a subKeys dictionary is
 * rebuilt to set which table aliases the helper receives. The instance search then swaps marker
 * tokens such as ProcessInstance_AS_PI for real table expressions, and when searching by ID it
 * narrows every table to one component.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{

	public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
	{

        #region コンポーネント関連

		#region コンポーネントIDリストからコンポーネントリストの取得

		/// <summary>
		/// コンポーネントIDリスト(フォルダの直下のみ)からコンポーネントリストを取得します。
		/// </summary>
		/// <param name="rootCond">加工情報検索条件式ルート</param>
		/// <param name="strIdList">対象フォルダID群</param>
		/// <param name="CurrentOnlyFlg">カレントインスタンスのみか否か</param>
		/// <returns>VSDDDataReader</returns>
		public VSDDDataReader GetPIList_CompAndProcInstanceSelsavikV5(
		  PISearchConditionRoot rootCond,
		  string strIdList,
		  bool CurrentOnlyFlg,
		  ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
		{
			// The template uses five placeholders: {0} is the folder range on CP.ParentID, {1} and
			// {2} are extra conditions inside the ProcessInstance LEFT JOIN's ON clause, {3} is a
			// WHERE on the outer COMP rows, and {4} is an extra type test OR-ed with the SDD and
			// SDD-B types.
			StringBuilder sb = new StringBuilder();

			// CC is each component reached as a leaf in ComponentPaths from a node CP whose
			// ParentID is in the folder list. DISTINCT folds the identical rows that arise when
			// one leaf has several such nodes. Because the process filters sit in the LEFT JOIN's
			// ON clause, a component with no matching instance still appears, with null ProcessID,
			// InstanceName and CurrentInstanceFlg.
			sb.Append( @"
SELECT 
ComponentID,
Name,
Type,
ParentID,
CreationTime,
UpdateTime,
Comment,
Material,
Thickness,
MaterialName,
OpenX AS [Open X],
OpenY AS [Open Y],
MachineName,
ProcessTimeInSeconds,
ProcessStatus,
LayoutName,
PunchName,
DieName,
SetupNumber,
DirectModeType,
ProcessType,
MaterialCode,
SetupFlg,
ProcessID,
InstanceName,
CurrentInstanceFlg,
withBMF,
withIGA,
DisableProcessing
FROM
(
    SELECT DISTINCT
        CZ.ComponentID,
        CZ.Name,
        CZ.Type,
        CZ.ParentID,
        CZ.CreationTime,
        CZ.UpdateTime,
        CZ.Comment,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 2) AS Material,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 3) AS Thickness,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 4) AS MaterialName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 5) AS OpenX,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 6) AS OpenY,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 9) AS MachineName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 14) AS ProcessTimeInSeconds,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 15) AS ProcessStatus,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 16) AS LayoutName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 17) AS PunchName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 18) AS DieName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 19) AS SetupNumber,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 20) AS DirectModeType,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 23) AS ProcessType,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 24) AS MaterialCode,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 25) AS SetupFlg,
        CZ.ProcessID,
        CZ.InstanceName,
        CZ.CurrentInstanceFlg,
        CZ.withBMF,
        CZ.withIGA,
		CZ.DisableProcessing  
    FROM
        ( SELECT
            CC.ComponentID,
            CC.Name,
            CC.Type,
            CC.ParentID,
            CC.CreationTime,
            CC.LastWriteTime AS UpdateTime,
            CC.Comment,
            CC.withBMF,
            CC.withIGA,
			CC.DisableProcessing,
            PI.ProcessID,
            PI.InstanceName,
            PI.CurrentInstanceFlg
          From
            (((
            Components CC
            INNER JOIN ComponentPaths PC ON CC.ComponentID=PC.LeafID )
            INNER JOIN Components CP ON PC.NodeID = CP.ComponentID )
            LEFT  JOIN ProcessInstance PI ON ( CC.ComponentID = PI.ComponentID {1} {2}) )
          WHERE  {0}
          AND    ((CC.Type IN ('SDD')) or (CC.Type IN ('SDD-B')) or ({4})) 
        ) AS CZ
) AS COMP
{3}
" );

			// 2014/11 Exporter SDD-Bを読み込む対策.
			// CC.LayoutNameは、無いのでここをtype = 'SDD'の場合と区別する
			string bendWhere = "CC.Type LIKE 'SDDBEND%'";
			// Any status other than AvailabilitySettingOff adds the disable test. It applies to
			// the SDDBEND branch of {4} only, so SDD and SDD-B rows are kept whatever their
			// DisableProcessing value.
			if(ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff != disableProcessingStatus)
			{
				// A null DisableProcessing counts like 0, so only rows with a non-null, non-zero
				// value are dropped.
				bendWhere = "CC.Type LIKE 'SDDBEND%' AND (CC.DisableProcessing=0 OR cc.DisableProcessing IS NULL)";
			}

			// strIdList is pasted in as-is and must already be SQL list text; for example 'A','B'
			// gives CP.ParentID IN ( 'A','B' ).
			string topIn = null;
			{
				// 範囲
				topIn = String.Format(" CP.ParentID IN ( {0} ) ", strIdList);
			}

			string curOnly = String.Empty;
			// The flag test goes into the ON clause with the other process conditions. With
			// CurrentOnlyFlg true, non-current instances are simply not joined, and their
			// components are not removed.
			if (CurrentOnlyFlg)
			{
				// カレント
				curOnly = " AND CurrentInstanceFlg = '1' ";
			}

			Dictionary<string, string> subKeys = new Dictionary<string, string>();
			subKeys.Clear();

			// Only the ProcessInstance table is mapped, with alias PI, for the helper call below.
			subKeys["ProcessInstance"] = "PI";
			string procWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref subKeys, 0, ComponentsConst.ServerType.SqlServer);
			if (procWhere.Length > 0)
			{
				// The PI. prefix is removed because the fragment lands in the ON clause as bare
				// column names; a fragment PI.InstanceName = 'X' would become " AND  InstanceName
				// = 'X'".
				procWhere = " AND " + procWhere.Replace("PI.", " ");
			}

			// A fresh dictionary maps the component and attribute tables, including the
			// BEND-specific keys, for a second helper call whose output filters the outer rows.
			subKeys = new Dictionary<string, string>();
			subKeys.Clear();

			subKeys["Components"] = "CC";
			subKeys["Attributes"] = "Zn";
			subKeys["Attributes_forBEND"] = "Zn";
			subKeys["Components_forBEND"] = "CC";
			string compWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref subKeys, 0, ComponentsConst.ServerType.SqlServer);

			if (compWhere.Length > 0)
			{
				// The Zn. and CC. prefixes are stripped because the fragment applies to the outer
				// COMP query, whose columns such as Material or ComponentID are reachable only by
				// their bare aliased names.
				compWhere = " WHERE " + compWhere.Replace("Zn.", " ").Replace("CC.", " ");
			}

			// The fragments go in as Format arguments rather than as template text, so braces
			// inside them need no escaping here, unlike in the instance search below.
			string sql = String.Format(sb.ToString(), topIn, procWhere, curOnly, compWhere, bendWhere);

			//--------------------------------------------------------
			return _accessor.Select(sql);
		}

		#endregion
        #endregion

        #region インスタンス情報関連

		#region インスタンス情報検索
		/// <summary>
		/// AMNC用に変更(マルチツール追加、BMFのみインスタンス無しをあり判定に修正)
		/// </summary>
		public VSDDDataReader PISearchSelsavikV5(PISearchConditionRoot rootCond, bool blFlg, string folderId, bool condIsComponentIDOnly, string componentId, bool HasComponentTypeCond, string typeVal)
		{
			// Keeps the shorter signature by passing AvailabilitySettingOff to the full overload.
			return PISearchSelsavikV5(rootCond, blFlg, folderId, condIsComponentIDOnly, componentId, HasComponentTypeCond, typeVal, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
		}
		/// <summary>
		/// Builds one row per component, process instance, process sequence and tool setup. For
		/// BEND and SDDBEND component types, the machine, time, layout, tooling, status and
		/// timestamp columns come from the component's own attributes instead of from
		/// PartProcessing or ToolSetup. blFlg turns every join into a LEFT JOIN.
		/// condIsComponentIDOnly switches from a folder search to a search for one component.
		/// </summary>
		public VSDDDataReader PISearchSelsavikV5(PISearchConditionRoot rootCond, bool blFlg, string folderId, bool condIsComponentIDOnly, string componentId, bool HasComponentTypeCond, string typeVal, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
		{

			Dictionary<string, string> subKeys = new Dictionary<string, string>();

			// add  2013.03  for SELSAVIK
			subKeys.Clear();
			// Only the program-document table is mapped at first. A non-empty result from the
			// helper makes the query join a filtered Documents subquery.
			subKeys["Documents_forProg"] = "PD";

			Boolean withPD = false;
			String pdTbl = String.Empty;
			string pdWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref subKeys, 0, ComponentsConst.ServerType.SqlServer);
			if (pdWhere.Length > 0)
			{
				withPD = true;
				// pdTbl is held back and substituted for Documents_AS_PD after Format runs, so
				// braces in its condition text never reach Format.
				pdTbl = "(SELECT * FROM Documents WHERE " + pdWhere.Replace("PD.", " ") + ") AS PD";
			}

			StringBuilder sb = new StringBuilder();

			// In this outer SELECT, DirectModeType defaults to '1' when null. MaterialName and the
			// material sizes fall back to the component's values when the tool setup's are null or
			// empty. AssignmentName is filled only for Blanking rows whose NodeName is not '000'.
			sb.Append(
@"
SELECT
 CP.ComponentID
,CP.Name
,CP.Type
,CP.ParentID
,CP.Comment
,PI.ProcessID
,PI.InstanceName
,PI.InstanceComment
,PP.SequenceID
,PP.Category
,PP.ProcessComment
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.MachineName ELSE PP.MachineName END AS MachineName
,PP.ProcessType
,PP.ProcessName
,TS.NodeName
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.ProcessTimeInSeconds ELSE TS.ProcessTimeInSeconds END AS ProcessTimeInSeconds
,TS.Generator
,TS.IsMultiToolSetups
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.LayoutName ELSE TS.LayoutName END AS LayoutName
,TS.ProgramName
,TS.AssignmentAngle
,CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.CreationTime ELSE TS.CreationTime END AS CreationTime
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.UpdateTime ELSE TS.UpdateTime END AS UpdateTime
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.ProcessStatus ELSE TS.ProcessStatus END AS ProcessStatus
,TS.ProgramID
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.PunchName ELSE TS.PunchName END AS PunchName
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.DieName ELSE TS.DieName END AS DieName
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.SetupNumber ELSE TS.SetupNumber END SetupNumber
,CASE WHEN (CP.DirectModeType Is Null) THEN '1' ELSE CP.DirectModeType END AS [DirectModeType]
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.ProcessType ELSE PP.ProcessType END AS ProcessType
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.MaterialCode ELSE TS.MaterialCode END AS MaterialCode
,CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.SetupFlg ELSE TS.SetupFlg END AS SetupFlg
,'' AS ComponentAdditionalID
,CASE WHEN ((TS.MaterialName Is Null) OR (TS.MaterialName = '')) THEN CP.MaterialName ELSE TS.MaterialName END AS MaterialName
,CP.Thickness
,CP.Material
,CP.OpenX AS [Open X]
,CP.OpenY AS [Open Y]
,CASE WHEN ((TS.MaterialSizeX Is Null) OR (TS.MaterialSizeX = '')) THEN CP.OpenX ELSE TS.MaterialSizeX END [Material Size X]
,CASE WHEN ((TS.MaterialSizeY Is Null) OR (TS.MaterialSizeY = '')) THEN CP.OpenY ELSE TS.MaterialSizeY END [Material Size Y]
,TS.ProgramComment
FROM
( ( (
");
			// This extra opening parenthesis pairs with the closing one after the Documents join
			// appended below, which keeps the nested join syntax balanced when that join is
			// present.
			if (withPD)
			{
				sb.Append("(");
			}

			// Tokens such as Components_AS_AC and FROM_Attributes_WHERE are markers that the
			// Replace calls near the end turn into table expressions. Each attribute column comes
			// from a LEFT JOIN on one SchemaAttributeNo, so a missing attribute gives null rather
			// than dropping the component. Blanking tool setups join only when AssignmentAngle is
			// null, empty or '0'; other categories join unconditionally.
			sb.Append(@"
(
  SELECT
           AC.ComponentID AS ComponentID
          ,AC.Name AS Name
          ,AC.Type AS Type
          ,AC.ParentID AS ParentID
          ,AC.Comment AS Comment
          ,AC.CreationTime AS CreationTime
          ,AC.LastWriteTime AS UpdateTime
          ,A2.AttributeValue AS Material
          ,A3.AttributeValue AS Thickness
          ,A4.AttributeValue AS MaterialName
          ,A5.AttributeValue AS OpenX
          ,A6.AttributeValue AS OpenY
          ,A7.AttributeValue AS MaterialSizeX
          ,A8.AttributeValue AS MaterialSizeY
          ,A9.AttributeValue AS MachineName
          ,AE.AttributeValue AS ProcessTimeInSeconds
          ,AF.AttributeValue AS ProcessStatus
          ,AG.AttributeValue AS LayoutName
          ,AH.AttributeValue AS PunchName
          ,AI.AttributeValue AS DieName
          ,AJ.AttributeValue AS SetupNumber
          ,AK.AttributeValue AS DirectModeType
          ,AL.AttributeValue AS Quantity
          ,AM.AttributeValue AS SelsavikType
          ,AN.AttributeValue AS ProcessType
          ,AO.AttributeValue AS MaterialCode
          ,AP.AttributeValue AS SetupFlg
  FROM
          ( ( ( ( ( (  ( ( ( ( ( ( ( ( ( ( ( ( ( (
          Components_AS_AC
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 2 ) A2 ON AC.ComponentID=A2.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 3 ) A3 ON AC.ComponentID=A3.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 4 ) A4 ON AC.ComponentID=A4.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 5 ) A5 ON AC.ComponentID=A5.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 6 ) A6 ON AC.ComponentID=A6.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 7 ) A7 ON AC.ComponentID=A7.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 8 ) A8 ON AC.ComponentID=A8.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 9 ) A9 ON AC.ComponentID=A9.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=14 ) AE ON AC.ComponentID=AE.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=15 ) AF ON AC.ComponentID=AF.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=16 ) AG ON AC.ComponentID=AG.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=17 ) AH ON AC.ComponentID=AH.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=18 ) AI ON AC.ComponentID=AI.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=19 ) AJ ON AC.ComponentID=AJ.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=20 ) AK ON AC.ComponentID=AK.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=21 ) AL ON AC.ComponentID=AL.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=22 ) AM ON AC.ComponentID=AM.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=23 ) AN ON AC.ComponentID=AN.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=24 ) AO ON AC.ComponentID=AO.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=25 ) AP ON AC.ComponentID=AP.OwnerID)
) AS CP
INNER JOIN ProcessInstance_AS_PI ON CP.ComponentID=PI.ComponentID )
INNER JOIN PartProcessing_AS_PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
INNER JOIN ToolSetup_AS_TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID 
AND ((PP.Category = 'Blanking' AND (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')) OR (PP.Category <> 'Blanking'))
)
");

			if (withPD)
			{
				// Links tool setups to documents through ToolSetup.ProgramID. As an inner join it
				// drops setups with no matching filtered document, unless blFlg later turns it
				// into a LEFT JOIN.
				sb.Append(@"
INNER JOIN Documents_AS_PD       ON TS.ProgramID = PD.OwnerID)
");
			}


			// The component ID is passed through Component.GetRealId and then escaped, so any
			// quote in it is doubled inside the literal.
			if (condIsComponentIDOnly)
			{
				// 直接システム内のコンポーネントIDを指定
				sb.Append(String.Format("WHERE CP.ComponentID = '{0}' ", EscapeSqlLiteral(Component.GetRealId(componentId))));
			}
			else
			{

				// The SEM comparison ignores case, so "sem" also selects this branch.
				if (HasComponentTypeCond && string.Compare(typeVal, "SEM", true) == 0)
				{
					// Leaves under each top-level component of the folders are kept, unless some
					// leaf in that top's family has type 'SM'; in that case the whole family is
					// excluded. {0} appears twice, and both occurrences receive folderId.
					sb.Append(@"WHERE CP.ComponentID IN
(
SELECT 
	Family.LeafID 
FROM 
	(SELECT ComponentID FROM Components WHERE ParentID IN ( {0} )) AS TopC 
	INNER JOIN ComponentPaths AS Family ON TopC.ComponentID = Family.NodeID 
WHERE 
	Family.LeafID NOT IN 
	(
        SELECT
          resultFamily.LeafID
        FROM
          ((         Components     AS Tops 
          INNER JOIN ComponentPaths AS FamilyX      ON FamilyX.NodeID=Tops.ComponentID ) 
          INNER JOIN Components     AS Bros         ON FamilyX.LeafID=Bros.ComponentID) 
          INNER JOIN ComponentPaths AS resultFamily ON resultFamily.NodeID=Tops.ComponentID
        WHERE Tops.ParentID IN ({0})
        AND Bros.Type='SM'
	)
)
");
				}
				else
				{
					// Otherwise, every leaf under any component whose ParentID is in the folder
					// list is kept.
					sb.Append(@"WHERE CP.ComponentID IN
    (
        SELECT LeafID From ComponentPaths, Components 
            WHERE ComponentID = NodeID
            AND ParentID IN ( {0} )
    )
");
				}

				// The mapping now covers every alias the query exposes. Attributes maps to CP
				// because the attribute values are columns of the CP subquery.
				subKeys.Clear();
				subKeys["Components"] = "CP";
				subKeys["ProcessInstance"] = "PI";
				subKeys["PartProcessing"] = "PP";
				subKeys["ToolSetup"] = "TS";
				subKeys["Attributes"] = "CP";
				subKeys["Attributes_forBEND"] = "CP";
				subKeys["Documents_forProg"] = "PD";

				string wheres = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref subKeys, ComponentsConst.ServerType.SqlServer);
				if (wheres.Length > 0)
				{
					sb.Append("AND \r\n    ");
					// The braces are doubled because this text becomes part of the format string.
					// Without this, a condition containing {0} would receive folderId, and other
					// brace text would make Format throw.
					sb.Append(wheres.Replace("{", "{{").Replace("}", "}}"));
				}
			}

			// This filter always follows a WHERE, since both branches above start one, so it can
			// begin with AND.
			if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
			{
				sb.AppendLine(" AND (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0) ");
			}

			// Fills {0} with folderId and turns doubled braces back into single ones.
			string sql = String.Format(sb.ToString(), folderId);

			if (blFlg)
			{
				// The replacement is textual and global, so it also changes the joins inside the
				// SEM subquery and the Documents join.
				sql = sql.Replace("INNER JOIN ", "LEFT JOIN ");
			}

			if (condIsComponentIDOnly)
			{
				// Requires the first condition to be a PIComponentIDCondition; any other type
				// makes this cast throw InvalidCastException.
				string val = ((PIComponentIDCondition)rootCond.Conditions[0]).Value;
				string cid = EscapeSqlLiteral(Component.GetRealId(val));
				// Each table is cut down to the rows of that single component before joining, and
				// the attribute subqueries gain an OwnerID test.
				sql = sql.Replace("ProcessInstance_AS_PI", "(SELECT * FROM ProcessInstance WHERE ComponentID='" + cid + "') AS PI");
				sql = sql.Replace("PartProcessing_AS_PP", "(SELECT * FROM PartProcessing WHERE ComponentID='" + cid + "') AS PP");
				sql = sql.Replace("ToolSetup_AS_TS", "(SELECT * FROM ToolSetup WHERE ComponentID='" + cid + "') AS TS");
				sql = sql.Replace("Components_AS_AC", "(SELECT * FROM Components WHERE ComponentID='" + cid + "' ) AS AC");
				sql = sql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE OwnerID='" + cid + "' AND");
				sql = sql.Replace("Components_AS_CB", "(SELECT * FROM Components WHERE ComponentID='" + cid + "' ) AS CB");
			}
			else
			{
				// For folder searches, the markers become plain table names with their aliases.
				sql = sql.Replace("ProcessInstance_AS_PI", "ProcessInstance AS PI");
				sql = sql.Replace("PartProcessing_AS_PP", "PartProcessing AS PP");
				sql = sql.Replace("ToolSetup_AS_TS", "ToolSetup AS TS");
				sql = sql.Replace("Components_AS_AC", "Components AS AC");
				sql = sql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE");
				sql = sql.Replace("Components_AS_CB", "Components AS CB");
				if (withPD)
				{
					// Documents_AS_PD is replaced only here, on the folder path.
					sql = sql.Replace("Documents_AS_PD", pdTbl);
				}
			}

			//--------------------------------------------------------
			return _accessor.Select(sql);
		}

		/// <summary>
		/// SQL文字列リテラル用に単一引用符をエスケープします。
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			// For example, a'b becomes a''b, and null is returned as null.
			return value == null ? null : value.Replace("'", "''");
		}
		#endregion
        #endregion

    }

}
