/*
 * Builds SQL Server query text for process-information lookups over components and runs it through
 * the shared _accessor, which returns a VSDDDataReader. One method lists given components of
 * bending-related types together with their process instances and attribute values. The search
 * method builds a large nested-join query from fixed fragments, placeholder tokens and WHERE
 * fragments that PIOperatorUtil produces from a condition tree. The selection flag and the tables
 * the conditions touch decide which extra columns appear, which tables are joined and whether each
 * join is INNER or LEFT. Placeholders are replaced only after the text is complete, and
 * string.Format inserts the ID list, so braces in condition text are doubled first.
 */
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.PISearchConditions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// ProcessInformationテーブルへのHandling
    /// </summary>
    public partial class SqlServerPIOperator :
                IDbPIOperator, IDbHandling
    {
        #region Select

        /// <summary>
        /// Returns one row per component whose ID is in componentIDs and whose type is
        /// bending-related, with any process instance and its attribute values. componentIDs is
        /// inserted verbatim inside IN ( ), so it must already be SQL list text such as 'A1','B2'.
        /// An empty string gives IN (), which SQL Server refuses as a syntax error.
        /// </summary>
        public VSDDDataReader GetPIListByComponentID_CompAndProcInstance(string componentIDs)
        {
            StringBuilder sbSql = new StringBuilder();

            #region SQLステートメント

            // The innermost query joins each component to its ComponentPaths rows, so a component
            // appears once per path node. DISTINCT collapses these copies because no path column
            // is selected. For SM and SEM types, PP.Category = 'Bending' can pass only when a
            // PartProcessing row matched. SDD, SDD-B, BEND% and SDDBEND% rows are kept even
            // without a process instance. Each correlated attribute subquery yields NULL when no
            // row exists and raises an error if one owner has two rows with the same number. The
            // outer WHERE drops SDDBEND% rows unless SelsavikType is '1'. For example, SDDBEND-A
            // with '0' is removed, while SDD is always kept.
            sbSql.Append(@"
SELECT 
ComponentID,
Name,
Type,
ParentID,
CreationTime,
UpdateTime,
Comment,
withBMF,
RelatedID,
DisableProcessing,
MachineName,
ProcessTimeInSeconds,
ProcessStatus,
LayoutName,
PunchName,
DieName,
SetupNumber,
DirectModeType,
MaterialName,
Thickness,
Material,
OpenX AS [Open X],
OpenY AS [Open Y],
SelsavikType,
MaterialCode,
SetupFlg,
ProcessID,
InstanceName,
CurrentInstanceFlg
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
        CZ.withBMF,
        CZ.RelatedID,
		CZ.DisableProcessing,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 9) AS MachineName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 14) AS ProcessTimeInSeconds,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 15) AS ProcessStatus,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 16) AS LayoutName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 17) AS PunchName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 18) AS DieName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 19) AS SetupNumber,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 20) AS DirectModeType,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 4) AS MaterialName,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 3) AS Thickness,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 2) AS Material,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 5) AS OpenX,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 6) AS OpenY,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 22) AS SelsavikType,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 24) AS MaterialCode,
        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 25) AS SetupFlg,
        CZ.ProcessID,
        CZ.InstanceName,
        CZ.CurrentInstanceFlg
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
            CC.RelatedID,
			CC.DisableProcessing,
            PI.ProcessID,
            PI.InstanceName,
            PI.CurrentInstanceFlg
          From
            ((((
            Components CC
            INNER JOIN ComponentPaths PC ON CC.ComponentID=PC.LeafID )
            INNER JOIN Components CP ON PC.NodeID = CP.ComponentID )
            LEFT  JOIN ProcessInstance PI ON ( CC.ComponentID = PI.ComponentID) )
            LEFT  JOIN PartProcessing PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID )
          WHERE
            CC.ComponentID IN ({0}) AND
            (
                ( CC.Type IN ('SM', 'SEM') AND PP.Category = 'Bending' )
                OR
                CC.Type = 'SDD'
                OR 
                CC.Type = 'SDD-B'
                OR 
                CC.Type LIKE 'BEND%' 
                OR 
                CC.Type LIKE 'SDDBEND%'
            ) 
            
        ) AS CZ    
) AS CX
WHERE
    NOT(CX.Type LIKE 'SDDBEND%')  OR  (SelsavikType = '1' AND CX.Type LIKE 'SDDBEND%')
");

            #endregion

            #region SQLステートメントにパラメータをSetする

            // The only format item is the {0} inside IN. The statement text has no other braces,
            // so string.Format changes nothing else.
            string selectSql = string.Format(sbSql.ToString(), componentIDs);

            #endregion
            #region 実行

            // _accessor runs the finished text as a query, and its reader is returned directly.
            return this._accessor.Select(selectSql);

            #endregion
        }

        #region PICPSearch

        /// <summary>
        /// PICP系情報取得
        /// </summary>
        /// <param name="selectFlg"></param>
        /// <param name="strIdList"></param>
        /// <returns></returns>
        public VSDDDataReader PICPSearch(PISearchConditionRoot rootCond, PICPFlg selectFlg, string strIdList, bool CondIsComponentIDOnly)
        {
            // Maps table names to aliases and is passed by ref to PIOperatorUtil. It is cleared
            // and refilled before each call, so a call sees only the pairs set just before it.
            Dictionary<string, string> dicTableNameInWhere = new Dictionary<string, string>();
            string componentWhere = null;
            // Passed unchanged to every GetWhereFromPIConditions call in this method.
            int tmpMySqlUpperCase = 1;

            // Holds one WHERE fragment per table, each built from the same condition tree with
            // only that table's alias mapped. An empty string means the tree gave nothing for that
            // table.
            string compWhere = string.Empty;
            string compDocWhere = string.Empty;
            string procInstWhere = string.Empty;
            string partProcWhere = string.Empty;
            string procSetupWhere = string.Empty;
            string progDocWhere = string.Empty;

            // These flags record which table groups have conditions. Later they force joins into
            // the query and make those joins INNER.
            bool processSearch = false;
            bool componentDocSearch = false;
            bool progDocSearch = false;

            #region Where句を作成する
            // WHERE
            dicTableNameInWhere.Clear();
            // With only Components mapped to AC, this fragment is later placed inside the AC
            // subquery once its AC. prefixes are blanked.
            dicTableNameInWhere["Components"] = "AC";
            compWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTableNameInWhere, tmpMySqlUpperCase, ComponentsConst.ServerType.SqlServer);

            dicTableNameInWhere.Clear();
            dicTableNameInWhere["ProcessInstance"] = "PI";
            procInstWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTableNameInWhere, tmpMySqlUpperCase, ComponentsConst.ServerType.SqlServer);
            
            dicTableNameInWhere.Clear();
            dicTableNameInWhere["PartProcessing"] = "PP";
            partProcWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTableNameInWhere, tmpMySqlUpperCase, ComponentsConst.ServerType.SqlServer);

            dicTableNameInWhere.Clear();
            dicTableNameInWhere["ToolSetup"] = "TS";
            procSetupWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTableNameInWhere, tmpMySqlUpperCase, ComponentsConst.ServerType.SqlServer);
            // A condition on ProcessInstance, PartProcessing or ToolSetup marks a process search,
            // which requires the whole PI, PP, TS join chain.
            if (procInstWhere.Length > 0 || partProcWhere.Length > 0 || procSetupWhere.Length > 0)
            {
                processSearch = true;
            }

            dicTableNameInWhere.Clear();
            dicTableNameInWhere["Documents_forComp"] = "CD";
            compDocWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTableNameInWhere, tmpMySqlUpperCase, ComponentsConst.ServerType.SqlServer);
            // A component document condition forces the CD join inside CP and makes it INNER.
            if (compDocWhere.Length > 0)
            {
                componentDocSearch = true;
            }

            dicTableNameInWhere.Clear();
            dicTableNameInWhere["Documents_forProg"] = "PD";
            progDocWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTableNameInWhere, tmpMySqlUpperCase, ComponentsConst.ServerType.SqlServer);
            // A program document condition needs PD, and PD is reached only through TS.ProgramID.
            if (progDocWhere.Length > 0)
            {
                progDocSearch = true;
            }
            #endregion


            #region SQLステートメント

            StringBuilder sbSql = new StringBuilder();
            // Selects from the derived table CP built below. These base component columns are
            // always present; the rest depend on selectFlg.
            sbSql.Append(@"
SELECT 
 CP.ComponentID
,CP.Name
,CP.Type
,CP.ParentID
,CP.Comment
,CP.Uses
,CP.CreationTime AS ComponentCreationTime
,CP.LastWriteTime AS ComponentLastWriteTime");
            sbSql.Append(@"
,CP.withSEM
,CP.withBlankLaser
,CP.withBlankPunch
,CP.withBlankPunchLaser
,CP.withBend
,CP.withWeld
,CP.withAttach
,CP.withOrthographic
,CP.withDrawing
,CP.withAssembly");



            // The five process-related flags add process, part-processing and tool-setup columns;
            // every other flag adds only the component's attribute columns. In the CASE
            // expressions a ToolSetup value replaces the component value when it is not NULL.
            // BEND% types use the component attribute instead, so a BEND01 component reports its
            // own MachineName even when PP.MachineName is set. DirectModeType is an empty string
            // for non-BEND types.
            switch (selectFlg)
            {
                case PICPFlg.x_PROCESSINST:
                case PICPFlg.SHOWALL_CP_PROG:
                case PICPFlg.FOR_PROCESSINST:
                case PICPFlg.FOR_TOOLSET:
                case PICPFlg.x_PROGDOC:
                    sbSql.Append(@"
,CASE WHEN TS.MaterialName Is Null THEN CP.MaterialName ELSE TS.MaterialName END MaterialName
,CP.Thickness
,CP.Material
,CP.OpenX AS [Open X]
,CP.OpenY AS [Open Y]
,CASE WHEN TS.MaterialSizeX Is Null THEN CP.MaterialSizeX ELSE TS.MaterialSizeX END AS [Material Size X]
,CASE WHEN TS.MaterialSizeY Is Null THEN CP.MaterialSizeY ELSE TS.MaterialSizeY END AS [Material Size Y]
,PI.ProcessID
,PI.InstanceName
,PI.InstanceComment
,PP.SequenceID
,PP.Category
,PP.ProcessComment
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.MachineName ELSE PP.MachineName END AS MachineName
,PP.ProcessType
,PP.ProcessName
,TS.NodeName
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.ProcessTimeInSeconds ELSE TS.ProcessTimeInSeconds END AS ProcessTimeInSeconds
,TS.Generator
,TS.IsMultiToolSetups
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.LayoutName ELSE TS.LayoutName END AS LayoutName
,TS.ProgramName
,TS.CreationTime
,TS.UpdateTime
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.ProcessStatus ELSE TS.ProcessStatus END AS ProcessStatus
,TS.ProgramID
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.PunchName ELSE TS.PunchName END AS PunchName
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.DieName ELSE TS.DieName END AS DieName
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.SetupNumber ELSE TS.SetupNumber END AS SetupNumber
,CASE WHEN CP.Type LIKE 'BEND%' THEN CP.DirectModeType ELSE '' END AS DirectModeType
,TS.ProgramComment");
                    break;
                default:
                    sbSql.Append(@"
,CP.MaterialName
,CP.Thickness
,CP.Material
,CP.OpenX AS [Open X]
,CP.OpenY AS [Open Y]
,CP.MaterialSizeX AS [Material Size X]
,CP.MaterialSizeY AS [Material Size Y]
,CP.MachineName");
                    break;
            }

            // 部品図情報
            if (selectFlg == PICPFlg.x_COMPDOC)
            {
                // These CompDoc columns exist in CP only when the CD join is added inside CP, and
                // that happens whenever selectFlg is x_COMPDOC.
                sbSql.Append(@"
,CP.CompDocID
,CP.CompDocName
,CP.CompDocType
,CP.CompDocComment
,CP.CompDocCreationTime
,CP.CompDocLastWriteTime");
            }

            // プログラム図情報
            if (selectFlg == PICPFlg.x_PROGDOC || selectFlg == PICPFlg.SHOWALL_CP_PROG)
            {
                // PD is joined outside CP, and the PD join below is added for these same two
                // flags.
                sbSql.Append(@"
,PD.DocumentID AS ProgDocID
,PD.Name AS ProgDocName
,PD.Type AS ProgDocType
,PD.Comment AS ProgDocComment
,PD.CreationTime As ProgDocCreationTime
,PD.LastWriteTime AS ProgDocLastWriteTime");
            }

            sbSql.Append(@"
FROM");

            // Opens one parenthesis for each process join (PI, PP, TS), and each __PROGRAM_JOIN__
            // line below ends with the matching ')'. This condition must select the same cases as
            // the one guarding those join lines, or the parentheses no longer balance.
            if (processSearch || progDocSearch || 
                selectFlg == PICPFlg.FOR_PROCESSINST ||
                selectFlg == PICPFlg.x_PROCESSINST ||
                selectFlg == PICPFlg.SHOWALL_CP_PROG ||
                selectFlg == PICPFlg.FOR_TOOLSET ||
                selectFlg == PICPFlg.SHOWALL_CP_PROG ||
                selectFlg == PICPFlg.x_PROGDOC)
            {
                sbSql.Append(@"
( ( (");
            }

            // Opens the parenthesis closed by the __PROGRAM_DOCUMENT_JOIN__ line. It uses the same
            // condition as that line so the two stay paired.
            if (progDocSearch || selectFlg == PICPFlg.SHOWALL_CP_PROG || selectFlg == PICPFlg.x_PROGDOC)
            {
                sbSql.Append(@"
(");
            }



            // Derived table CP is the component with its attribute values turned into columns. It
            // uses one LEFT JOIN per schema attribute number, so a missing attribute gives NULL
            // and never drops the component.
            sbSql.Append(@"
(
  SELECT 
           AC.ComponentID
          ,AC.Name
          ,AC.Type
          ,AC.ParentID
          ,AC.Comment
          ,AC.Uses
          ,AC.CreationTime
          ,AC.LastWriteTime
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
          ,A2.AttributeValue AS Material
          ,A3.AttributeValue AS Thickness
          ,A4.AttributeValue AS MaterialName
          ,A5.AttributeValue AS OpenX
          ,A6.AttributeValue AS OpenY
          ,A7.AttributeValue AS MaterialSizeX
          ,A8.AttributeValue AS MaterialSizeY
          ,A9.AttributeValue AS MachineName");

            sbSql.Append(@"
          ,AE.AttributeValue AS ProcessTimeInSeconds
          ,AF.AttributeValue AS ProcessStatus
          ,AG.AttributeValue AS LayoutName
          ,AH.AttributeValue AS PunchName
          ,AI.AttributeValue AS DieName
          ,AJ.AttributeValue AS SetupNumber
          ,AK.AttributeValue AS DirectModeType");

            // 部品図情報
            if (componentDocSearch || selectFlg == PICPFlg.x_COMPDOC)
            {
                // The CD columns are added under the same condition as the CD join below, so the
                // alias exists whenever it is referenced.
                sbSql.Append(@"
          ,CD.DocumentID AS CompDocID
          ,CD.Name AS CompDocName
          ,CD.Type AS CompDocType
          ,CD.Comment AS CompDocComment
          ,CD.CreationTime AS CompDocCreationTime
          ,CD.LastWriteTime AS CompDocLastWriteTime");
            }

            // Together with the next line, this opens fifteen parentheses: one for each attribute
            // LEFT JOIN, A2 to A9 and AE to AK. Each join closes one with its trailing ')'. Adding
            // or removing an attribute join means changing this count.
            sbSql.Append(@"
  FROM
          ( ( ( ( ( (  ( ( ");

            sbSql.Append(@"
          ( ( ( ( ( ( (  ");


            if (componentDocSearch || selectFlg == PICPFlg.x_COMPDOC)
            {
                // This extra parenthesis is closed by the document join line, and both are guarded
                // by the same condition.
                sbSql.Append(@"
          (");
            }


            // Components_AS_AC and FROM_Attributes_WHERE are placeholder tokens, not SQL. They are
            // replaced after formatting, either with a single-ID filter or with the ID-list
            // subquery, depending on CondIsComponentIDOnly.
            sbSql.Append(@"
          Components_AS_AC
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 2 ) A2 ON AC.ComponentID=A2.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 3 ) A3 ON AC.ComponentID=A3.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 4 ) A4 ON AC.ComponentID=A4.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 5 ) A5 ON AC.ComponentID=A5.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 6 ) A6 ON AC.ComponentID=A6.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 7 ) A7 ON AC.ComponentID=A7.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 8 ) A8 ON AC.ComponentID=A8.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo= 9 ) A9 ON AC.ComponentID=A9.OwnerID)");

            sbSql.Append(@"
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=14 ) AE ON AC.ComponentID=AE.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=15 ) AF ON AC.ComponentID=AF.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=16 ) AG ON AC.ComponentID=AG.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=17 ) AH ON AC.ComponentID=AH.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=18 ) AI ON AC.ComponentID=AI.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=19 ) AJ ON AC.ComponentID=AJ.OwnerID)
          LEFT  JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=20 ) AK ON AC.ComponentID=AK.OwnerID)");

            if (componentDocSearch || selectFlg == PICPFlg.x_COMPDOC)
            {
                // __COMPONENT_DOCUMENT_JOIN__ later becomes INNER or LEFT JOIN, and
                // Documents_AS_CD becomes the joined table with its ON clause.
                sbSql.Append(@"
          __COMPONENT_DOCUMENT_JOIN__ Documents_AS_CD)");
            }

            // Closes the parenthesis opened before SELECT AC.ComponentID and names the result CP,
            // the alias used by every outer column.
            sbSql.Append(@"
) AS CP");

            if (processSearch || progDocSearch ||
                selectFlg == PICPFlg.FOR_PROCESSINST ||
                selectFlg == PICPFlg.x_PROCESSINST ||
                selectFlg == PICPFlg.FOR_TOOLSET ||
                selectFlg == PICPFlg.SHOWALL_CP_PROG ||
                selectFlg == PICPFlg.x_PROGDOC)
            {
                // The chain runs CP to PI by component, PI to PP by component and process, and PP
                // to TS by component, process and sequence.
                sbSql.Append(@"
__PROGRAM_JOIN__ ProcessInstance_AS_PI )
__PROGRAM_JOIN__ PartProcessing_AS_PP )
__PROGRAM_JOIN__ ToolSetup_AS_TS )");
            }
            // Adds PD only after TS, because its ON clause refers to TS.ProgramID.
            if (progDocSearch || selectFlg == PICPFlg.SHOWALL_CP_PROG || selectFlg == PICPFlg.x_PROGDOC)
            {
                sbSql.Append(@"
__PROGRAM_DOCUMENT_JOIN__ Documents_AS_PD )");
            }
            // Chooses the join kind for each placeholder. INNER JOIN keeps only components with
            // matching rows, while LEFT JOIN keeps every component with NULLs in the missing
            // columns.
            bool componentDocs = false;
            bool programInstance = false;
            bool doProgramDocs = false;
            // The flags set the starting join kinds, and x_ALL leaves all three false.
            // FOR_PROCESSINST keeps the process joins LEFT, so components without a process
            // instance still appear.
            if(selectFlg != PICPFlg.x_ALL)
            {
                if(selectFlg == PICPFlg.x_COMPDOC)
                {
                    componentDocs = true;
                }
                else if(selectFlg == PICPFlg.x_PROCESSINST || selectFlg == PICPFlg.FOR_TOOLSET)
                {
                    programInstance = true;
                }
                else if(selectFlg == PICPFlg.FOR_PROCESSINST)
                {
                    programInstance = false;
                }
                else if (selectFlg == PICPFlg.SHOWALL_CP_PROG || selectFlg == PICPFlg.x_PROGDOC)
                {
                    programInstance = true;
                    doProgramDocs = true;
                }
            }
            // Search conditions override the flags, because a condition on a table needs that
            // table's rows. For example, x_ALL with a ToolSetup condition still gets INNER process
            // joins. A program document condition also forces the process chain, since PD hangs
            // off TS.
            if (processSearch)
            {
                programInstance = true;
            }
            if (componentDocSearch)
            {
                componentDocs = true;
            }
            if (progDocSearch)
            {
                programInstance = true;
                doProgramDocs = true;
            }

#endregion
            #region SQLステートメントにパラメータをSetする

            // Replaces every occurrence of each join token at once, so all three process joins
            // always share one kind.
            string selectSql = sbSql.ToString();
            if (programInstance)
            {
                selectSql = selectSql.Replace("__PROGRAM_JOIN__",
                    "INNER JOIN ");
            }
            else
            {
                selectSql = selectSql.Replace("__PROGRAM_JOIN__",
                    "LEFT  JOIN ");
            }
            if (componentDocs)
            {
                selectSql = selectSql.Replace("__COMPONENT_DOCUMENT_JOIN__",
                    "INNER JOIN ");
            }
            else
            {
                selectSql = selectSql.Replace("__COMPONENT_DOCUMENT_JOIN__",
                    "LEFT  JOIN ");
            }
            if (doProgramDocs)
            {
                selectSql = selectSql.Replace("__PROGRAM_DOCUMENT_JOIN__",
                    "INNER JOIN ");
            }
            else
            {
                selectSql = selectSql.Replace("__PROGRAM_DOCUMENT_JOIN__",
                    "LEFT  JOIN ");
            }
            // The outer WHERE is appended to the joined text. The string.Format that follows fills
            // {0} with strIdList.
            StringBuilder sbWhereOfOuterCompWhere = new StringBuilder(selectSql);
            string strCompID = string.Empty;

            // When the tree holds only a component ID, the outer filter is that single ID and no
            // condition fragment is appended. Conditions[0] must then be a PIComponentIDCondition,
            // or the casts throw InvalidCastException.
            if (PIOperatorUtil.IsComponentIDOnly(rootCond, ref strCompID))
            {
                string outerRealId = Component.GetRealId(((PIStringCondition)((PIComponentIDCondition)rootCond.Conditions[0])).Value);
                // The ID is quoted with each ' doubled, so AB'1 becomes 'AB''1'. A null real ID
                // becomes ''.
                sbWhereOfOuterCompWhere.Append(string.Format(@"
WHERE CP.ComponentID = '{0}' ", (outerRealId ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                // Otherwise rows are limited to the leaves of paths whose node has a ParentID in
                // strIdList, which string.Format inserts at {0}.
                sbWhereOfOuterCompWhere.Append(@"
WHERE CP.ComponentID IN
    (
        SELECT LeafID From ComponentPaths, Components 
            WHERE ComponentID = NodeID
            AND ParentID IN ( {0} )
    )");

                // This fragment is built against the outer query, so tables map to outer aliases.
                // Attributes and Attributes_forBEND map to CP because attribute values are CP
                // columns.
                dicTableNameInWhere.Clear();
                dicTableNameInWhere["Components"] = "CP";
                dicTableNameInWhere["ProcessInstance"] = "PI";
                dicTableNameInWhere["PartProcessing"] = "PP";
                dicTableNameInWhere["ToolSetup"] = "TS";
                dicTableNameInWhere["Attributes"] = "CP";
                dicTableNameInWhere["Attributes_forBEND"] = "CP";
                // Component document conditions point at CP, whose CompDoc columns come from the
                // inner CD join.
                if (selectFlg == PICPFlg.x_COMPDOC || selectFlg == PICPFlg.x_ALL)
                {
                    dicTableNameInWhere["Documents_forComp"] = "CP";
                }


                // For the process-related flags, program document conditions refer to the outer PD
                // join.
                switch (selectFlg)
                {
                    case PICPFlg.x_PROCESSINST:
                    case PICPFlg.SHOWALL_CP_PROG:
                    case PICPFlg.FOR_PROCESSINST:
                    case PICPFlg.FOR_TOOLSET:
                    case PICPFlg.x_PROGDOC:
                        dicTableNameInWhere["Documents_forProg"] = "PD";
                        break;
                }
                componentWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dicTableNameInWhere, tmpMySqlUpperCase, ComponentsConst.ServerType.SqlServer);
                if (componentWhere.Length > 0)
                {
                    sbWhereOfOuterCompWhere.Append(@"
AND 
    ");
                    // Braces are doubled so the string.Format below keeps them as literal text. A
                    // value containing {1}, for example, would otherwise cause a FormatException.
                    sbWhereOfOuterCompWhere.Append(componentWhere.Replace("{", "{{").Replace("}", "}}"));
                }
            }


            // 名称と値を埋め込む
            string strSql = string.Format(sbWhereOfOuterCompWhere.ToString(), strIdList);

            // 各テーブルの結合部分
            string componentsTable = "(SELECT * FROM Components WHERE ComponentID IN (SELECT LeafID From ComponentPaths, Components WHERE ComponentID = NodeID AND ParentID IN ({0}))__AND_COMPONENTWHERE_) AS AC";
            // These are the default join texts for the non-single-ID case. Each one below is
            // replaced by a filtering subquery when its table has conditions. componentsTable
            // limits AC to the same leaves as the outer WHERE, so the attribute joins handle fewer
            // rows.
            string compDocTable = "Documents AS CD ON AC.ComponentID=CD.OwnerID";
            string procInstTable = "ProcessInstance AS PI ON CP.ComponentID=PI.ComponentID";
            string partProcTable = "PartProcessing AS PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID";
            string toolSetupTable = "ToolSetup AS TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID";
            string progDocTable = "Documents AS PD       ON PD.OwnerID=TS.ProgramID";

            // CondIsComponentIDOnly comes from the caller and is separate from the
            // IsComponentIDOnly check above. When true, each base table is narrowed to the single
            // ID before joining, and Conditions[0] must be a PIComponentIDCondition.
            if (CondIsComponentIDOnly)
            {
                string realId = Component.GetRealId(((PIStringCondition)((PIComponentIDCondition)rootCond.Conditions[0])).Value);
                // Doubles single quotes so the ID can sit inside the '...' literals below. A null
                // ID becomes an empty literal.
                realId = (realId ?? string.Empty).Replace("'", "''");
                strSql = strSql.Replace("Components_AS_AC", "(SELECT * FROM Components WHERE ComponentID='" + realId + "' ) AS AC");
                strSql = strSql.Replace("ProcessInstance_AS_PI", "(SELECT * FROM ProcessInstance WHERE ComponentID='" + realId + "') AS PI ON CP.ComponentID=PI.ComponentID");
                strSql = strSql.Replace("PartProcessing_AS_PP", "(SELECT * FROM PartProcessing WHERE ComponentID='" + realId + "') AS PP ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID");
                strSql = strSql.Replace("ToolSetup_AS_TS", "(SELECT * FROM ToolSetup WHERE ComponentID='" + realId + "') AS TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID");
                // Attribute subqueries become FROM Attributes WHERE OwnerID='id' AND
                // SchemaAttributeNo= 2, so the number test that follows the token stays valid.
                strSql = strSql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE OwnerID='" + realId + "' AND");
                strSql = strSql.Replace("Documents_AS_CD", "(SELECT * FROM Documents WHERE OwnerID='" + realId + "' ) AS CD ON AC.ComponentID=CD.OwnerID");
                // PD is not narrowed by ID, because it joins on TS.ProgramID and TS is already
                // limited to that ID.
                strSql = strSql.Replace("Documents_AS_PD", "Documents AS PD ON PD.OwnerID=TS.ProgramID");
            }
            else
            {
                if (compWhere.Length > 0)
                {
                    // The component fragment moves inside the AC subquery, which reads Components
                    // without an alias, so AC. prefixes are blanked. For example, AC.Name = 'X'
                    // becomes  Name = 'X'. Braces are doubled for the string.Format applied to
                    // componentsTable later.
                    componentsTable = componentsTable.Replace("__AND_COMPONENTWHERE_", " AND " + compWhere.Replace("AC.", " ").Replace("{", "{{").Replace("}", "}}"));
                }
                else
                {
                    // With no component conditions the token is simply removed, leaving only the
                    // ID-list filter.
                    componentsTable = componentsTable.Replace("__AND_COMPONENTWHERE_", string.Empty);
                }
                if (componentDocSearch)
                {
                    // Document conditions are written against CP's CompDoc aliases. The subquery
                    // reads Documents directly, so they are mapped back to its column names; for
                    // example, CD.CompDocName = 'D' becomes Name = 'D'.
                    compDocWhere = compDocWhere.Replace("CD.CompDocID", "DocumentID");
                    compDocWhere = compDocWhere.Replace("CD.CompDocName", "Name");
                    compDocWhere = compDocWhere.Replace("CD.CompDocType", "Type");
                    compDocWhere = compDocWhere.Replace("CD.CompDocComment", "Comment");
                    compDocWhere = compDocWhere.Replace("CD.CompDocCreationTime", "CreationTime");
                    compDocWhere = compDocWhere.Replace("CD.CompDocLastWriteTime", "LastWriteTime");
                    compDocTable = "(SELECT * FROM Documents WHERE " + compDocWhere + ") AS CD ON AC.ComponentID=CD.OwnerID";
                }
                // Each process table with its own fragment gets a filtering subquery with its
                // alias prefix blanked. Tables without one keep the plain join text.
                if (processSearch)
                {
                    if (procInstWhere.Length > 0)
                    {
                        procInstTable = "(SELECT * FROM ProcessInstance WHERE " + procInstWhere.Replace("PI.", " ") + ") AS PI ON CP.ComponentID=PI.ComponentID";
                    }
                    if (partProcWhere.Length > 0)
                    {
                        partProcTable = "(SELECT * FROM PartProcessing WHERE " + partProcWhere.Replace("PP.", " ") + ") AS PP ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID";
                    }
                    if (procSetupWhere.Length > 0)
                    {
                        toolSetupTable = "(SELECT * FROM ToolSetup WHERE " + procSetupWhere.Replace("TS.", " ") + ") AS TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID";
                    }
                }
                if (progDocSearch)
                {
                    // This is built only when progDocSearch is set, which guarantees progDocWhere
                    // is not empty.
                    progDocTable = "(SELECT * FROM Documents WHERE " + progDocWhere.Replace("PD.", " ") + ") AS PD ON PD.OwnerID=TS.ProgramID";
                }
                // componentsTable is formatted here so its {0} receives strIdList, which is why
                // its braces were doubled earlier.
                strSql = strSql.Replace("Components_AS_AC", string.Format(componentsTable, strIdList));
                strSql = strSql.Replace("ProcessInstance_AS_PI", procInstTable);
                strSql = strSql.Replace("PartProcessing_AS_PP", partProcTable);
                strSql = strSql.Replace("ToolSetup_AS_TS", toolSetupTable);
                // Without the single-ID filter, each attribute subquery reads all rows for its
                // schema number.
                strSql = strSql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE");
                strSql = strSql.Replace("Documents_AS_CD", compDocTable);
                strSql = strSql.Replace("Documents_AS_PD", progDocTable);
            }


#endregion
            #region 実行

            // _accessor runs the assembled statement, and its reader is returned directly.
            return this._accessor.Select(strSql);

#endregion
        }


        #endregion

        #region GetBlankProgram
        /// <summary>
        ///     ブランクプログラム情報取得
        /// </summary>
        /// <param name="strIdList"></param>
        /// <param name="angleType"></param>
        /// <returns></returns>
        public VSDDDataReader GetBlankProgram(
            PISearchConditionRoot rootCond,
            string strIdList,
            BlankSearchAngleType angleType)
        {
            // Forwards to the overload with AvailabilitySettingOff as the disable-processing
            // status. rootCond, strIdList and angleType pass through unchanged.
            return
                GetBlankProgram(rootCond, strIdList, angleType,
                                ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        #endregion

        #endregion

    }
}
