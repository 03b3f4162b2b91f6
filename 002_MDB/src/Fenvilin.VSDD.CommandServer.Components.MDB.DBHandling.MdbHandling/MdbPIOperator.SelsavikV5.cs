/*
 * Builds SQL text for two process-instance searches, runs it through _accessor.Select and returns
 * the resulting VSDDDataReader. The first search lists components under a set of parent IDs. Each
 * row carries any matching process instance and a fixed set of attribute values, and only SDD,
 * SDD-B and SDDBEND types are kept. The second joins components to process instances, part
 * processing and tool setups, and optionally to documents, choosing per column between component
 * attributes and tool-setup values. Both turn search conditions into WHERE fragments with
 * PIOperatorUtil.GetWhereFromPIConditions and a dictionary mapping table names to query aliases,
 * then strip or keep those alias prefixes to fit the surrounding SQL.
 */
using System;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
  public partial class MdbPIOperator : IDbPIOperator, IDbHandling
  {
    #region Initialize

    /// <summary>
		/// IDbPIOperator#GetPIList_CompAndProcInstanceSelsavikV5
		/// メソッド説明：
		/// ParentIDの集合(複数)に一致するレコードを検索する処理を行なう。
		/// (ProcessInstance.ComponentIDとComponents.ComponentIDで結合し、ComponentPathsでComponents.ComponentIDと親Components.ComponentIDで結合)
		/// パンチ型のPIで、複数のツールセットアップが含まれている場合でも1工程とされる。
		/// Componentsにあるけど、ProcessInstanceがないものももちろん抽出される。
		/// 取得するフィールドは、ComponentsおよびProcessInstanceのall fields、ComponentsのAttributeの(2,3,4,5,6,9,14,15,16,17,18,19,20,23,24,25)
		/// </summary>
		/// <param name="rootCond"></param>
		/// <param name="strIdList"></param>
		/// <param name="CurrentOnlyFlg"></param>
    /// <param name="disableProcessingStatus"></param>
		/// <returns></returns>
    public VSDDDataReader GetPIList_CompAndProcInstanceSelsavikV5(Shell.PISearchConditions.PISearchConditionRoot rootCond, String strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
    {
      #region SQL Build

      #region Select文
			// Template with five placeholders filled by string.Format in argument order: {0}
			// parent filter, {1} and {2} inside the LEFT JOIN ON clause, {3} a WHERE on the
			// outermost query, {4} the SDDBEND type test. Because PI conditions sit in the ON
			// clause rather than WHERE, a component with no matching instance still comes back
			// with null PI columns. DISTINCT collapses the duplicates that arise when several
			// ancestor nodes of one component have a ParentID in the list.
			System.Text.StringBuilder SelectSb = new System.Text.StringBuilder();
			SelectSb.Append(@"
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
)
{3}
");
			#endregion

			// SDD and SDD-B are ORed in unconditionally; this fragment only adds SDDBEND types.
			// With AvailabilitySettingOff every SDDBEND component qualifies; with any other status
			// only those whose DisableProcessing is 0 or NULL.
			String DisableProcessingWhere = string.Empty;
			if( ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff == disableProcessingStatus)
			{
				DisableProcessingWhere = "CC.Type LIKE 'SDDBEND%'";
			}
			else
			{
				DisableProcessingWhere = "CC.Type LIKE 'SDDBEND%' AND (CC.DisableProcessing=0 OR cc.DisableProcessing IS NULL)";
			}

      #region WHERE Piece Pro左 Special!        
      
      String ParentIDinWhere = null;
      // strIdList is inserted as-is, so the caller supplies the SQL list syntax; an empty string
      // leaves "IN ( )". The test is on the ancestor CP, so every descendant of those parents
      // reached through ComponentPaths is picked up.
      ParentIDinWhere = string.Format(" CP.ParentID IN ( {0} ) ", strIdList);
      #endregion

      #region WHERE IWB XXXX

      String currentOnlyWhere = String.Empty;
      if (CurrentOnlyFlg)
      {
          // Added to the ON clause, so with the flag set only current instances are joined;
          // components without one keep null PI columns instead of being dropped.
          currentOnlyWhere = " AND CurrentInstanceFlg = '1' ";
      }

      #endregion

      #region WHERE Piece Pro右 Common!        
      System.Collections.Generic.Dictionary<String, String> TableNameTable =
          new System.Collections.Generic.Dictionary<string, string>();

      TableNameTable.Clear();
      // This pass maps only ProcessInstance to PI, and its result goes into the join's ON clause.
      TableNameTable["ProcessInstance"] = "PI";

      String WhereStr1 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TableNameTable, 0);

      // An empty fragment adds nothing, leaving the ON clause a plain ComponentID match.
      if (WhereStr1.Length > 0)
      {
          // Alias prefixes are replaced by a space, leaving bare column names; the leading AND
          // chains it after the ComponentID equality.
          WhereStr1 = " AND " + WhereStr1.Replace("PI.", " ");
      }

      // Second pass uses a separate dictionary mapping Components and Attributes, and their
      // _forBEND entries, to the CC and Zn prefixes stripped below.
      TableNameTable = new System.Collections.Generic.Dictionary<string, string>();

      TableNameTable.Clear();
      TableNameTable["Components"] = "CC";
      TableNameTable["Attributes"] = "Zn";
			TableNameTable["Attributes_forBEND"] = "Zn";
      TableNameTable["Components_forBEND"] = "CC";

      String WhereStr2 =   PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TableNameTable, 0);

      // With no conditions {3} stays empty and the outer query has no WHERE.
      if (WhereStr2.Length > 0)
      {
          // Stripping Zn. and CC. leaves bare names matching the columns the outer subquery
          // exposes, such as Material or Name. This WHERE therefore filters finished rows,
          // including attribute-derived columns that don't exist in the inner join.
          WhereStr2 = " WHERE " + WhereStr2.Replace("Zn.", " ").Replace("CC.", " ");
      }

      #endregion

      #region F R O M 
			//FROM部分は無し

      #endregion

			string SelectSbString = string.Format(SelectSb.ToString()
																						, ParentIDinWhere            //WHERE 左
																						, WhereStr1                  //WHERE 右
							                                        , currentOnlyWhere           //Current only
							                                        , WhereStr2                  //WHERE (再度対象を限定する)
																						, DisableProcessingWhere);   //Disable Flag
      #endregion

      return _accessor.Select(SelectSbString);
    }

    /// <summary>
    /// IDbPIOperator#PISearchSelsavikV5
    /// メソッド説明：
		/// 工程情報検索　アミナの場合
		///  
		///  戻り値　ComponentID, Name, Type, ParentID, Comment, ProcessID, InstanceName, InstanceComment, SequenceID, Category, ProcessComment, MachineName, 
		///  ProcessType, ProcessName, NodeName, ProcessTimeInSeconds, Generator, IsMultiToolSetups, LayoutName, ProgramName, 
		///  AssignmentAngle, AssignmentName, CreationTime, UpdateTime, ProcessStatus, ProgramID, PunchName, DieName, SetupNumber, 
		///  DirectModeType, ProcessType, MaterialCode, SetupFlg, ComponentAdditionalID, MaterialName, Thickness, Material, Open X, Open Y, Material Size X, Material Size Y, ProgramComment
    /// </summary>
    /// <param name="rootCond"></param>
    /// <param name="blFlg"></param>
    /// <param name="folderId"></param>
    /// <param name="condIsComponentIDOnly"></param>
    /// <param name="componentId"></param>
    /// <param name="HasComponentTypeCond"></param>
    /// <param name="typeVal"></param>
    /// <returns></returns>
    public VSDDDataReader PISearchSelsavikV5(Shell.PISearchConditions.PISearchConditionRoot rootCond, bool blFlg, string folderId, bool condIsComponentIDOnly, String componentId, bool HasComponentTypeCond, String typeVal)
    {
			// Forwards with AvailabilitySettingOff as the disable-processing status.
			return PISearchSelsavikV5(rootCond, blFlg, folderId, condIsComponentIDOnly, componentId, HasComponentTypeCond, typeVal, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
    }
		/// <summary>
		/// Joins component, process instance, part processing and tool setup, optionally documents,
		/// limited either to one component or to leaves under folderId. Table tokens such as
		/// ProcessInstance_AS_PI are swapped for real sources only after string.Format, so those
		/// replacements never go through formatting.
		/// </summary>
		public VSDDDataReader PISearchSelsavikV5(Shell.PISearchConditions.PISearchConditionRoot rootCond, bool blFlg, string folderId, bool condIsComponentIDOnly, String componentId, bool HasComponentTypeCond, String typeVal, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
		{
      System.Collections.Generic.Dictionary<String, String> TableNameTable =
          new System.Collections.Generic.Dictionary<string, string>();

      /*
       修正系　This is related to an operation of Documents
       */
      String FromDocument = null;
      TableNameTable.Clear();
      // Only the document alias is mapped in this pass; the code treats any non-empty result as a
      // document condition.
      TableNameTable["Documents_forProg"] = "PD";

      bool HasDocumentCond = false;
      String DocFromStr = String.Empty;

      string WhereStr1 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TableNameTable, 0);
      if (WhereStr1.Length > 0)
      {
          HasDocumentCond = true;
          // Documents is pre-filtered in a derived table aliased PD, with PD. prefixes stripped
          // because columns inside it are unqualified. The string replaces the Documents_AS_PD
          // token later, only outside component-only mode.
          DocFromStr = "(SELECT * FROM Documents WHERE " + WhereStr1.Replace("PD.", " ") + ") AS PD";
      }

			System.Text.StringBuilder CommonSb = new System.Text.StringBuilder();
			// Each IIF takes the component's attribute value for BEND% and SDDBEND% types and the
			// part-processing or tool-setup value otherwise. MaterialName and both material sizes
			// fall back to component values when the tool-setup value is null or empty.
			// DirectModeType defaults to '1' when null, and AssignmentName is NodeName only for
			// Blanking rows whose NodeName is not '000'.
			CommonSb.Append(@"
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
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.MachineName, PP.MachineName) AS MachineName
,PP.ProcessType
,PP.ProcessName
,TS.NodeName
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.ProcessTimeInSeconds, TS.ProcessTimeInSeconds) AS ProcessTimeInSeconds
,TS.Generator
,TS.IsMultiToolSetups
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.LayoutName, TS.LayoutName) AS LayoutName
,TS.ProgramName
,TS.AssignmentAngle
,IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.CreationTime, TS.CreationTime) AS CreationTime
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.UpdateTime, TS.UpdateTime) AS UpdateTime
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.ProcessStatus, TS.ProcessStatus) AS ProcessStatus
,TS.ProgramID
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.PunchName, TS.PunchName) AS PunchName
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.DieName, TS.DieName) AS DieName
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.SetupNumber, TS.SetupNumber) AS SetupNumber
,IIF((CP.DirectModeType Is Null), '1', CP.DirectModeType) AS [DirectModeType]
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.ProcessType, PP.ProcessType) AS ProcessType
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.MaterialCode, TS.MaterialCode) AS MaterialCode
,IIF((CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%'), CP.SetupFlg, TS.SetupFlg) AS SetupFlg
,'' AS ComponentAdditionalID
,IIF(((TS.MaterialName Is Null) OR (TS.MaterialName = '')), CP.MaterialName, TS.MaterialName) AS MaterialName
,CP.Thickness
,CP.Material
,CP.OpenX AS [Open X]
,CP.OpenY AS [Open Y]
,IIF(((TS.MaterialSizeX Is Null) OR (TS.MaterialSizeX = '')), CP.OpenX, TS.MaterialSizeX) AS [Material Size X]
,IIF(((TS.MaterialSizeY Is Null) OR (TS.MaterialSizeY = '')), CP.OpenY, TS.MaterialSizeY) AS [Material Size Y]
,TS.ProgramComment
FROM
( ( (
");
			// In this nested join syntax each join closes one opening parenthesis; this extra one
			// is balanced by the ')' after the Documents join, so both are added under the same
			// condition.
			if (HasDocumentCond)
			{
				CommonSb.Append("(");
			}

			// CP is a derived table over Components with one scalar Attributes subquery per
			// SchemaAttributeNo. For the Blanking category the tool-setup join keeps only setups
			// whose AssignmentAngle is null, empty or '0'; other categories keep every setup.
			CommonSb.Append(@"
(
  SELECT
           AC.ComponentID AS ComponentID
          ,AC.Name AS Name
          ,AC.Type AS Type
          ,AC.ParentID AS ParentID
          ,AC.Comment AS Comment
          ,AC.CreationTime AS CreationTime
          ,AC.LastWriteTime AS UpdateTime
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 4 ) AS MaterialName
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS OpenX
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS OpenY
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 7 ) AS MaterialSizeX
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 8 ) AS MaterialSizeY
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 9 ) AS MachineName
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 14 ) AS ProcessTimeInSeconds
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 15 ) AS ProcessStatus
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 16 ) AS LayoutName
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 17 ) AS PunchName
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 18 ) AS DieName
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 19 ) AS SetupNumber
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 20 ) AS DirectModeType
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 21 ) AS Quantity
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 22 ) AS SelsavikType
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 23 ) AS ProcessType
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 24 ) AS MaterialCode
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 25 ) AS SetupFlg
  FROM
          Components_AS_AC
) AS CP
INNER JOIN ProcessInstance_AS_PI ON CP.ComponentID=PI.ComponentID )
INNER JOIN PartProcessing_AS_PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
INNER JOIN ToolSetup_AS_TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID 
AND ((PP.Category = 'Blanking' AND (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')) OR (PP.Category <> 'Blanking'))
)
");
			if (HasDocumentCond)
			{
				// Joins documents by the tool setup's ProgramID, so rows whose program has no
				// matching filtered document are dropped unless blFlg turns this into a LEFT JOIN.
				CommonSb.Append(@"
INNER JOIN Documents_AS_PD       ON TS.ProgramID = PD.OwnerID)
");
			}

			//***** 部品限定(1:yes 0:no)により条件を分岐
			if (condIsComponentIDOnly)
			{
				// The real ID is quote-escaped for the literal; this branch emits no {0}, so
				// folderId plays no part here.
				CommonSb.Append(string.Format(@"WHERE CP.ComponentID = '{0}' ", EscapeQuote(Component.GetRealId(componentId))));
			}
			else
			{
				//***** SDDのComponentIDから配下PI情報[PartProcessing]取得(指定したSDDのIDがアセンブリのComponentIDの場合)
				if (HasComponentTypeCond && string.Compare(typeVal, "SEM", true) == 0)
				{
					// SEM case: takes leaves below components whose ParentID is in folderId, but
					// drops every leaf under any such top component with a descendant of Type
					// 'SM'. Example: top A contains an SM part and top B does not; all of A's
					// leaves are excluded and B's are kept.
					CommonSb.Append(@"WHERE CP.ComponentID IN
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
					//***** SDDのComponentIDから配下PI情報[PartProcessing]取得(指定したSDDのIDがアセンブリのComponentIDでない場合)
					CommonSb.Append(@"WHERE CP.ComponentID IN
    (
        SELECT LeafID From ComponentPaths, Components 
            WHERE ComponentID = NodeID
            AND ParentID IN ( {0} )
    )
");
				}

				TableNameTable.Clear();
				TableNameTable["Components"] = "CP";
				TableNameTable["ProcessInstance"] = "PI";
				TableNameTable["PartProcessing"] = "PP";
				TableNameTable["ToolSetup"] = "TS";
				TableNameTable["Attributes"] = "CP";
				TableNameTable["Attributes_forBEND"] = "CP";
				TableNameTable["Documents_forProg"] = "PD";
				// Second pass maps every alias of the main query; Attributes maps to CP because
				// attribute values are columns of the CP derived table.
				FromDocument = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TableNameTable);

				if (FromDocument.Length > 0)
				{
					CommonSb.Append(@"AND 
    ");
					// Braces are doubled because CommonSb goes through string.Format below; a
					// literal '{' in a condition value would otherwise be read as a placeholder
					// and raise a FormatException.
					CommonSb.Append(FromDocument.Replace("{", "{{").Replace("}", "}}"));
				}
			}

			// Every branch above has already emitted a WHERE, so the leading AND always follows
			// one.
			if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
			{
				CommonSb.AppendLine(" AND (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0) ");
			}

      // {0} receives folderId; only the non-component-only WHERE text contains it.
      string CommonSbString = string.Format(CommonSb.ToString(),
                                            folderId);

      //LEFT JOINで絞込みの条件に該当しないIDのDocumentsからは情報が得られないのでNULLがセットされる。
      if (blFlg == true)
      {
          // Replaces every "INNER JOIN " in the text, including those inside the SEM subquery, so
          // rows lacking instance, processing, setup or document matches are kept with null
          // columns.
          CommonSbString = CommonSbString.Replace("INNER JOIN ", "LEFT JOIN ");
      }

      //2010.11.16 XMLID対応＆リバセンPIの為に追加
      if (condIsComponentIDOnly)
      {
          // The ID for the table filters comes from the first search condition, cast to
          // PIComponentIDCondition; any other type there throws InvalidCastException. This value
          // and the componentId used in the WHERE are taken independently.
          String componentRealId = EscapeQuote(Component.GetRealId(((Shell.PISearchConditions.PIComponentIDCondition)rootCond.Conditions[0]).Value));

          // Each token becomes a derived table already filtered to the one component, so the joins
          // only see its rows.
          CommonSbString = CommonSbString.Replace("ProcessInstance_AS_PI","(SELECT * FROM ProcessInstance WHERE ComponentID='" + componentRealId + "') AS PI");
          CommonSbString = CommonSbString.Replace("PartProcessing_AS_PP","(SELECT * FROM PartProcessing WHERE ComponentID='" + componentRealId + "') AS PP");
          CommonSbString = CommonSbString.Replace("ToolSetup_AS_TS","(SELECT * FROM ToolSetup WHERE ComponentID='" + componentRealId + "') AS TS");
          CommonSbString = CommonSbString.Replace("Components_AS_AC","(SELECT * FROM Components WHERE ComponentID='" + componentRealId + "' ) AS AC");
          CommonSbString = CommonSbString.Replace("FROM_Attributes_WHERE","FROM Attributes WHERE OwnerID='" + componentRealId + "' AND");
          CommonSbString = CommonSbString.Replace("Components_AS_CB","(SELECT * FROM Components WHERE ComponentID='" + componentRealId + "' ) AS CB");
      }else{
          // Outside component-only mode the tokens become plain aliased tables.
          CommonSbString = CommonSbString.Replace("ProcessInstance_AS_PI","ProcessInstance AS PI");
          CommonSbString = CommonSbString.Replace("PartProcessing_AS_PP","PartProcessing AS PP");
          CommonSbString = CommonSbString.Replace("ToolSetup_AS_TS","ToolSetup AS TS");
          CommonSbString = CommonSbString.Replace("Components_AS_AC","Components AS AC");
          CommonSbString = CommonSbString.Replace("FROM_Attributes_WHERE","FROM Attributes WHERE");
          CommonSbString = CommonSbString.Replace("Components_AS_CB","Components AS CB");

          if (HasDocumentCond) {
              // Inserted after string.Format, so braces in the document condition stay literal.
              CommonSbString = CommonSbString.Replace("Documents_AS_PD",DocFromStr);
          }
      }

      // No parameters are bound; every value is already embedded in the SQL text.
      return _accessor.Select(CommonSbString);
    }

    /// <summary>
    /// Doubles single quotes for use inside a SQL string literal, e.g. a'b becomes a''b; null
    /// passes through as null.
    /// </summary>
    private static string EscapeQuote(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    #endregion property
  }
}
