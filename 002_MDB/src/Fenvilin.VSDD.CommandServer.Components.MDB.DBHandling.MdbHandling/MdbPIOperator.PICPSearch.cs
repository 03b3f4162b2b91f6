/*
 * Builds Access-style SQL text at run time to read components together with their process
 * instances, part processing, tool setups and documents, and hands it to `_accessor.Select`, which
 * returns a `VSDDDataReader`. `GetPIListByComponentID_CompAndProcInstance` is one fixed query over
 * a caller-supplied ID list. `PICPSearch` first renders one WHERE fragment per table through
 * `PIOperatorUtil.GetWhereFromPIConditions`. It then builds the SELECT list and the nested joins
 * from the `PICPFlg` value and chooses INNER or LEFT joins. Last, it swaps placeholder tokens for
 * real or filtered table sources. `GetBlankProgram` forwards to an overload with a fixed
 * processing status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.CuttingTool;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Components.Programing;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common.Machine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    public partial class MdbPIOperator : IDbPIOperator, IDbHandling
    {
        #region Process Information

        /// <summary>
        /// スマートディスプレイ：加工セットアップ情報検索 成形スタートアイコンリストの取得<br/>
        /// </summary>
        /// <param name="componentIDs">Component IDs</param>
        /// <returns>VSDD Data reader object.</returns>
        public VSDDDataReader GetPIListByComponentID_CompAndProcInstance(string componentIDs)
        {
            // The query is built with a `{0}` slot in its WHERE clause and filled with
            // `componentIDs` at the end, so the text must contain no other braces.
            StringBuilder csvQueryB = new StringBuilder();

            csvQueryB.Append("\r\n");
            // The outer SELECT only re-lists the columns of the derived table. It exists so that
            // the final WHERE can filter on the computed `SelsavikType` alias, which the inner
            // level cannot reference in its own WHERE.
            csvQueryB.Append("SELECT \r\n");
            csvQueryB.Append("ComponentID,\r\n");
            csvQueryB.Append("Name,\r\n");
            csvQueryB.Append("Type,\r\n");
            csvQueryB.Append("ParentID,\r\n");
            csvQueryB.Append("CreationTime,\r\n");
            csvQueryB.Append("UpdateTime,\r\n");
            csvQueryB.Append("Comment,\r\n");
            csvQueryB.Append("withBMF,\r\n");
            csvQueryB.Append("RelatedID,\r\n");
            csvQueryB.Append("DisableProcessing,\r\n");
            csvQueryB.Append("MachineName,\r\n");
            csvQueryB.Append("ProcessTimeInSeconds,\r\n");
            csvQueryB.Append("ProcessStatus,\r\n");
            csvQueryB.Append("LayoutName,\r\n");
            csvQueryB.Append("PunchName,\r\n");
            csvQueryB.Append("DieName,\r\n");
            csvQueryB.Append("SetupNumber,\r\n");
            csvQueryB.Append("DirectModeType,\r\n");
            csvQueryB.Append("MaterialName,\r\n");
            csvQueryB.Append("Thickness,\r\n");
            csvQueryB.Append("Material,\r\n");
            // The square brackets give the output columns the names "Open X" and "Open Y", with a
            // space. Readers of this result must use those names, not OpenX and OpenY.
            csvQueryB.Append("OpenX AS [Open X],\r\n");
            csvQueryB.Append("OpenY AS [Open Y],\r\n");
            csvQueryB.Append("SelsavikType,\r\n");
            csvQueryB.Append("MaterialCode,\r\n");
            csvQueryB.Append("SetupFlg,\r\n");
            csvQueryB.Append("ProcessID,\r\n");
            csvQueryB.Append("InstanceName,\r\n");
            csvQueryB.Append("CurrentInstanceFlg\r\n");
            csvQueryB.Append("FROM\r\n");
            csvQueryB.Append("(\r\n");
            // DISTINCT is needed because the join through ComponentPaths below can produce one row
            // per path entry for the same leaf. Without it, a component could be returned several
            // times.
            csvQueryB.Append("    SELECT DISTINCT\r\n");
            csvQueryB.Append("        CZ.ComponentID,\r\n");
            csvQueryB.Append("        CZ.Name,\r\n");
            csvQueryB.Append("        CZ.Type,\r\n");
            csvQueryB.Append("        CZ.ParentID,\r\n");
            csvQueryB.Append("        CZ.CreationTime,\r\n");
            csvQueryB.Append("        CZ.UpdateTime,\r\n");
            csvQueryB.Append("        CZ.Comment,\r\n");
            csvQueryB.Append("        CZ.withBMF,\r\n");
            csvQueryB.Append("        CZ.RelatedID,\r\n");
            csvQueryB.Append("\t\tCZ.DisableProcessing,\r\n");
            // Each scalar subquery reads one AttributeValue for the current component by schema
            // attribute number and exposes it as a named column. A component with no such
            // attribute gets NULL in that column.
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 9) AS MachineName,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 14) AS ProcessTimeInSeconds,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 15) AS ProcessStatus,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 16) AS LayoutName,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 17) AS PunchName,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 18) AS DieName,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 19) AS SetupNumber,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 20) AS DirectModeType,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 4) AS MaterialName,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 3) AS Thickness,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 2) AS Material,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 5) AS OpenX,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 6) AS OpenY,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 22) AS SelsavikType,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 24) AS MaterialCode,\r\n");
            csvQueryB.Append("        (SELECT AttributeValue FROM Attributes WHERE OwnerID = CZ.ComponentID AND SchemaAttributeNo = 25) AS SetupFlg,\r\n");
            csvQueryB.Append("        CZ.ProcessID,\r\n");
            csvQueryB.Append("        CZ.InstanceName,\r\n");
            csvQueryB.Append("        CZ.CurrentInstanceFlg\r\n");
            csvQueryB.Append("    FROM\r\n");
            // The innermost SELECT picks component rows and their process instances. Only
            // `ComponentID`, `Name` and similar fields come from `Components`; the attribute
            // values are added one level up.
            csvQueryB.Append("        ( SELECT\r\n");
            csvQueryB.Append("            CC.ComponentID,\r\n");
            csvQueryB.Append("            CC.Name,\r\n");
            csvQueryB.Append("            CC.Type,\r\n");
            csvQueryB.Append("            CC.ParentID,\r\n");
            csvQueryB.Append("            CC.CreationTime,\r\n");
            csvQueryB.Append("            CC.LastWriteTime AS UpdateTime,\r\n");
            csvQueryB.Append("            CC.Comment,\r\n");
            csvQueryB.Append("            CC.withBMF,\r\n");
            csvQueryB.Append("            CC.RelatedID,\r\n");
            csvQueryB.Append("\t\t\tCC.DisableProcessing,\r\n");
            csvQueryB.Append("            PI.ProcessID,\r\n");
            csvQueryB.Append("            PI.InstanceName,\r\n");
            csvQueryB.Append("            PI.CurrentInstanceFlg\r\n");
            csvQueryB.Append("          From\r\n");
            csvQueryB.Append("            ((((\r\n");
            // `Components` is joined to itself through `ComponentPaths` (leaf to node), but no CP
            // column is selected. The join only requires that the component appears as a leaf in
            // at least one path.
            csvQueryB.Append("            Components CC\r\n");
            csvQueryB.Append("            INNER JOIN ComponentPaths PC ON CC.ComponentID=PC.LeafID )\r\n");
            csvQueryB.Append("            INNER JOIN Components CP ON PC.NodeID = CP.ComponentID )\r\n");
            // ProcessInstance and PartProcessing are LEFT joined, so SDD and BEND types keep rows
            // even with no process instance. For those rows, PI columns are NULL.
            csvQueryB.Append("            LEFT  JOIN ProcessInstance PI ON ( CC.ComponentID = PI.ComponentID) )\r\n");
            csvQueryB.Append("            LEFT  JOIN PartProcessing PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID )\r\n");
            csvQueryB.Append("          WHERE\r\n");
            // `{0}` is replaced by `componentIDs` verbatim, so the caller must pass text that is
            // already a valid SQL list, e.g. `'A','B'`.
            csvQueryB.Append("            CC.ComponentID IN ({0}) AND\r\n");
            csvQueryB.Append("            (\r\n");
            // Because this test reads `PP.Category`, an SM or SEM component only passes when a
            // PartProcessing row with Category 'Bending' matched. The LEFT join behaves like an
            // inner join for these two types.
            csvQueryB.Append("                ( CC.Type IN ('SM', 'SEM') AND PP.Category = 'Bending' )\r\n");
            csvQueryB.Append("                OR\r\n");
            csvQueryB.Append("                CC.Type = 'SDD'\r\n");
            csvQueryB.Append("                OR\r\n");
            csvQueryB.Append("                CC.Type = 'SDD-B'\r\n");
            csvQueryB.Append("                OR \r\n");
            // `Mid(CC.Type, 1, 4)` is a prefix test: a Type of 'BEND2' gives 'BEND' and passes. A
            // Type shorter than four characters yields a shorter string and fails.
            csvQueryB.Append("                Mid(CC.Type, 1, 4) = 'BEND' \r\n");
            csvQueryB.Append("                OR \r\n");
            csvQueryB.Append("                Mid(CC.Type, 1, 7) = 'SDDBEND'\r\n");
            csvQueryB.Append("            )\r\n");
            csvQueryB.Append("        ) AS CZ    \r\n");
            csvQueryB.Append(")\r\n");
            csvQueryB.Append("WHERE\r\n");
            // Rows whose Type starts with 'SDDBEND' are kept only when `SelsavikType` is '1'.
            // Every other row passes. Example: 'SDDBEND1' with SelsavikType '0' is dropped, while
            // 'BEND1' is kept. An SDDBEND row whose attribute is missing (NULL) is also dropped.
            csvQueryB.Append("    NOT(Mid(Type, 1, 7) = 'SDDBEND')  OR  (SelsavikType = '1' AND Mid(Type, 1, 7) = 'SDDBEND')\r\n");
            // Only this one Format call touches the text, so the single `{0}` receives the ID
            // list.
            string csvQuery = string.Format(csvQueryB.ToString(), componentIDs);

            return _accessor.Select(csvQuery);
        }
    

        /// <summary>
        /// Retrieve a information from Components, ProcessInstance, PartProcessing table 
        /// </summary>
        /// <param name="rootCond">The search condition object for Components, ProcessInstance, PartProcessing table</param>
        /// <param name="selectFlg">Flag that determines whether component, a document or both are retrieved</param>
        /// <param name="strIdList">wrapping Component IDs</param>
        /// <param name="CondIsComponentIDOnly">True if this condition contains ComponentID only, false otherwise</param>
        /// <returns>VSDD Data reader object.</returns>
        public VSDDDataReader PICPSearch(PISearchConditionRoot rootCond, PICPFlg selectFlg, string strIdList, bool CondIsComponentIDOnly)
        {
            // One dictionary is reused for every fragment. It is cleared before each call so that
            // each fragment is rendered with just the one table-to-alias entry set for it.
            Dictionary<string, string> attrDic = new Dictionary<string, string>();
            // `whereProg` is assigned only on the subtree-search path below and stays null on the
            // single-ID path.
            string whereProg = null;
            int suffix = 1;
            string whereComp = String.Empty;
            string whereDocComp = String.Empty;
            string whereInst = String.Empty;
            string wherePart = String.Empty;
            string whereTool = String.Empty;
            string whereDocProg = String.Empty;

            // These flags record which tables have conditions. They later decide whether a join is
            // added, whether it is INNER, and whether a table source becomes a filtered subquery.
            bool instOrProcOrTool = false;
            bool compDocExist = false;
            bool programDocExist = false;

            // プログラム系の条件を削除した「Components」のWHERE句を取得
            attrDic.Clear();
            // Components conditions are rendered with alias AC. The resulting fragment is placed
            // inside the AC subquery later, after its "AC." prefixes are stripped.
            attrDic["Components"] = "AC";
            whereComp = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref attrDic, suffix);

            //  「ProcessInstance」のプロセス情報のWHERE句
            attrDic.Clear();
            // ProcessInstance conditions use alias PI. A non-empty result turns the PI join source
            // into a filtered subquery further down.
            attrDic["ProcessInstance"] = "PI";
            whereInst = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref attrDic, suffix);

            //  「PartProcessing」のプロセスパートのWHERE句
            attrDic.Clear();
            attrDic["PartProcessing"] = "PP";
            wherePart = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref attrDic, suffix);

            //  「ToolSetup」のWHERE句
            attrDic.Clear();
            attrDic["ToolSetup"] = "TS";
            whereTool = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref attrDic, suffix);

            // A condition on any of the three process tables forces the process joins into the
            // query and makes them INNER. Components without matching process rows are then
            // excluded.
            if (whereInst.Length > 0 || wherePart.Length > 0 || whereTool.Length > 0)
            {
                instOrProcOrTool = true;
            }

            // 「Documents」のWHERE句を取得
            // Condition : Component documents
            attrDic.Clear();
            // The component-document fragment uses the CompDoc column names under alias CD. Those
            // names are mapped back to real Documents columns before the fragment is used in a
            // subquery.
            attrDic["Documents_forComp"] = "CD";
            whereDocComp = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref attrDic, suffix);
            if (whereDocComp.Length > 0)
            {
                compDocExist = true;
            }

            // 「Documents」のWHERE句を取得 
            // Condition : Program document
            attrDic.Clear();
            // Program documents hang off `TS.ProgramID`, so a condition here also forces the
            // process and tool-setup joins.
            attrDic["Documents_forProg"] = "PD";
            whereDocProg = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref attrDic, suffix);
            if (whereDocProg.Length > 0)
            {
                programDocExist = true;
            }

            // 基準クエリ文を作成
            StringBuilder pISearch = new StringBuilder();
            // The outer SELECT always reads from the derived table CP. The `with...` flag columns
            // are common to every `selectFlg` value.
            pISearch.Append("\r\n");
            pISearch.Append("SELECT \r\n");
            pISearch.Append(" CP.ComponentID\r\n");
            pISearch.Append(",CP.Name\r\n");
            pISearch.Append(",CP.Type\r\n");
            pISearch.Append(",CP.ParentID\r\n");
            pISearch.Append(",CP.Comment\r\n");
            pISearch.Append(",CP.Uses\r\n");
            pISearch.Append(",CP.CreationTime AS ComponentCreationTime\r\n");
            pISearch.Append(",CP.LastWriteTime AS ComponentLastWriteTime");

            pISearch.Append("\r\n");
            pISearch.Append(",CP.withSEM\r\n");
            pISearch.Append(",CP.withBlankLaser\r\n");
            pISearch.Append(",CP.withBlankPunch\r\n");
            pISearch.Append(",CP.withBlankPunchLaser\r\n");
            pISearch.Append(",CP.withBend\r\n");
            pISearch.Append(",CP.withWeld\r\n");
            pISearch.Append(",CP.withAttach\r\n");
            pISearch.Append(",CP.withOrthographic\r\n");
            pISearch.Append(",CP.withDrawing\r\n");
            pISearch.Append(",CP.withAssembly");

            // The five process-related flags add process, part, tool-setup and bend columns. Every
            // other value, including None and CompAndDocument, gets component-only columns from
            // the attributes.
            switch (selectFlg)
            {
                case PICPFlg.CompAndProcInstance:
                case PICPFlg.CompProcInstAndDoc:
                case PICPFlg.CompAndProcInstAndDoc:
                case PICPFlg.FullProcInfoForSPC:
                case PICPFlg.FullProcInfoForBend:
                    pISearch.Append("\r\n");
                    // The tool-setup value is preferred and the component attribute is used only
                    // when TS gave NULL. This also covers the case where the LEFT join found no
                    // ToolSetup row.
                    pISearch.Append(",IIF((TS.MaterialName Is Null), CP.MaterialName, TS.MaterialName) AS MaterialName\r\n");
                    pISearch.Append(",CP.Thickness\r\n");
                    pISearch.Append(",CP.Material\r\n");
                    pISearch.Append(",CP.OpenX AS [Open X]\r\n");
                    pISearch.Append(",CP.OpenY AS [Open Y]\r\n");
                    pISearch.Append(",IIF((TS.MaterialSizeX Is Null), CP.MaterialSizeX, TS.MaterialSizeX) AS [Material Size X]\r\n");
                    pISearch.Append(",IIF((TS.MaterialSizeY Is Null), CP.MaterialSizeY, TS.MaterialSizeY) AS [Material Size Y]\r\n");
                    pISearch.Append(",PI.ProcessID\r\n");
                    pISearch.Append(",PI.InstanceName\r\n");
                    pISearch.Append(",PI.InstanceComment\r\n");
                    pISearch.Append(",PP.SequenceID\r\n");
                    pISearch.Append(",PP.Category\r\n");
                    pISearch.Append(",PP.ProcessComment\r\n");
                    // For component types beginning with 'BEND' or 'SDDBEND', machine and setup
                    // values come from the component's own attributes instead of PP/TS. Example:
                    // Type 'SDDBEND1' takes `CP.MachineName`; Type 'SM' takes `PP.MachineName`.
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.MachineName, PP.MachineName) AS MachineName\r\n");
                    pISearch.Append(",PP.ProcessType\r\n");
                    pISearch.Append(",PP.ProcessName\r\n");
                    pISearch.Append(",TS.NodeName\r\n");
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.ProcessTimeInSeconds, TS.ProcessTimeInSeconds) AS ProcessTimeInSeconds\r\n");
                    pISearch.Append(",TS.Generator\r\n");
                    pISearch.Append(",TS.IsMultiToolSetups\r\n");
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.LayoutName, TS.LayoutName) AS LayoutName\r\n");
                    pISearch.Append(",TS.ProgramName\r\n");
                    pISearch.Append(",TS.CreationTime\r\n");
                    pISearch.Append(",TS.UpdateTime\r\n");
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.ProcessStatus, TS.ProcessStatus) AS ProcessStatus\r\n");
                    pISearch.Append(",TS.ProgramID\r\n");
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.PunchName, TS.PunchName) AS PunchName\r\n");
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.DieName, TS.DieName) AS DieName\r\n");
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.SetupNumber, TS.SetupNumber) AS SetupNumber\r\n");
                    // Non-bend rows get an empty string rather than NULL for DirectModeType.
                    pISearch.Append(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.DirectModeType, '') AS DirectModeType\r\n");
                    pISearch.Append(",TS.ProgramComment");
                    break;
                default:
                    // Without process joins, only attribute-based columns are available.
                    // MachineName here is the component attribute, not the PartProcessing value.
                    pISearch.Append("\r\n");
                    pISearch.Append(",CP.MaterialName\r\n");
                    pISearch.Append(",CP.Thickness\r\n");
                    pISearch.Append(",CP.Material\r\n");
                    pISearch.Append(",CP.OpenX AS [Open X]\r\n");
                    pISearch.Append(",CP.OpenY AS [Open Y]\r\n");
                    pISearch.Append(",CP.MaterialSizeX AS [Material Size X]\r\n");
                    pISearch.Append(",CP.MaterialSizeY AS [Material Size Y]\r\n");
                    pISearch.Append(",CP.MachineName");
                    break;
            }

            // These CompDoc columns exist in CP only because the CP subquery adds them when the
            // flag is CompAndDocument. A component-document condition alone adds the columns to
            // CP, but they are not selected here; in that case the join only filters.
            if (selectFlg == PICPFlg.CompAndDocument)
            {
                pISearch.Append("\r\n");
                pISearch.Append(",CP.CompDocID\r\n");
                pISearch.Append(",CP.CompDocName\r\n");
                pISearch.Append(",CP.CompDocType\r\n");
                pISearch.Append(",CP.CompDocComment\r\n");
                pISearch.Append(",CP.CompDocCreationTime\r\n");
                pISearch.Append(",CP.CompDocLastWriteTime");

            }
            // The PD columns read the Documents table joined on `TS.ProgramID`, so they are only
            // valid when the ToolSetup join is present. The condition at the PD join below
            // guarantees this.
            if (selectFlg == PICPFlg.CompProcInstAndDoc || selectFlg == PICPFlg.CompAndProcInstAndDoc)
            {
                pISearch.Append("\r\n");
                pISearch.Append(",PD.DocumentID AS ProgDocID\r\n");
                pISearch.Append(",PD.Name AS ProgDocName\r\n");
                pISearch.Append(",PD.Type AS ProgDocType\r\n");
                pISearch.Append(",PD.Comment AS ProgDocComment\r\n");
                pISearch.Append(",PD.CreationTime As ProgDocCreationTime\r\n");
                pISearch.Append(",PD.LastWriteTime AS ProgDocLastWriteTime");
            }
            pISearch.Append("\r\n");
            pISearch.Append("FROM");

            // Each of the three process joins appended later closes one parenthesis, so exactly
            // three are opened here. This condition must stay identical to the one that appends
            // those joins, or the parentheses will not balance.
            if (instOrProcOrTool || programDocExist ||
                selectFlg == PICPFlg.CompAndProcInstance ||
                selectFlg == PICPFlg.CompProcInstAndDoc ||
                selectFlg == PICPFlg.CompAndProcInstAndDoc ||
                selectFlg == PICPFlg.FullProcInfoForSPC ||
                selectFlg == PICPFlg.FullProcInfoForBend)
            {
                pISearch.Append("\r\n");
                pISearch.Append("( ( (");
            }

            // One more opening parenthesis for the program-document join, which closes its own.
            // Every case true here is also true in the check above, so PD is always joined after
            // TS.
            if (programDocExist || selectFlg == PICPFlg.CompProcInstAndDoc ||
                selectFlg == PICPFlg.CompAndProcInstAndDoc)
            {
                pISearch.Append("\r\n");
                pISearch.Append("(");
            }

            // CP is a derived table of component columns plus attribute lookups; all outer
            // references to component data go through it.
            pISearch.Append("\r\n");
            pISearch.Append("(\r\n");
            pISearch.Append("  SELECT \r\n");
            pISearch.Append("           AC.ComponentID\r\n");
            pISearch.Append("          ,AC.Name\r\n");
            pISearch.Append("          ,AC.Type\r\n");
            pISearch.Append("          ,AC.ParentID\r\n");
            pISearch.Append("          ,AC.Comment\r\n");
            pISearch.Append("          ,AC.Uses\r\n");
            pISearch.Append("          ,AC.CreationTime\r\n");
            pISearch.Append("          ,AC.LastWriteTime\r\n");
            pISearch.Append("          ,AC.withSEM\r\n");
            pISearch.Append("          ,AC.withBlankLaser\r\n");
            pISearch.Append("          ,AC.withBlankPunch\r\n");
            pISearch.Append("          ,AC.withBlankPunchLaser\r\n");
            pISearch.Append("          ,AC.withBend\r\n");
            pISearch.Append("          ,AC.withWeld\r\n");
            pISearch.Append("          ,AC.withAttach\r\n");
            pISearch.Append("          ,AC.withOrthographic\r\n");
            pISearch.Append("          ,AC.withDrawing\r\n");
            pISearch.Append("          ,AC.withAssembly\r\n");
            // `FROM_Attributes_WHERE` is a token, not SQL. It is replaced later either by a lookup
            // bound to one OwnerID or by a plain "FROM Attributes WHERE".
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 2 ) AS Material\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 3 ) AS Thickness\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 4 ) AS MaterialName\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 5 ) AS OpenX\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 6 ) AS OpenY\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 7 ) AS MaterialSizeX\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 8 ) AS MaterialSizeY\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 9 ) AS MachineName");
            pISearch.Append("\r\n");
            // for Bending
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 14 ) AS ProcessTimeInSeconds\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 15 ) AS ProcessStatus\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 16 ) AS LayoutName\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 17 ) AS PunchName\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 18 ) AS DieName\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 19 ) AS SetupNumber\r\n");
            pISearch.Append("          ,(SELECT AttributeValue FROM_Attributes_WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo= 20 ) AS DirectModeType");
        
            // The document columns are added inside CP when a component-document join is present.
            // This applies both to a document condition and to the CompAndDocument flag.
            if (compDocExist || selectFlg == PICPFlg.CompAndDocument)
            {
                pISearch.Append("\r\n");
                pISearch.Append("          ,CD.DocumentID AS CompDocID\r\n");
                pISearch.Append("          ,CD.Name AS CompDocName\r\n");
                pISearch.Append("          ,CD.Type AS CompDocType\r\n");
                pISearch.Append("          ,CD.Comment AS CompDocComment\r\n");
                pISearch.Append("          ,CD.CreationTime AS CompDocCreationTime\r\n");
                pISearch.Append("          ,CD.LastWriteTime AS CompDocLastWriteTime");
            }

            pISearch.Append("\r\n");
            pISearch.Append("  FROM ");
            // The extra parenthesis wraps the Components-to-Documents join inside CP's FROM and is
            // closed at the end of the join line below.
            if (compDocExist || selectFlg == PICPFlg.CompAndDocument)
            {
                pISearch.Append("\r\n");
                pISearch.Append("          (");
            }
            pISearch.Append("\r\n");
            // `Components_AS_AC` is later replaced with a subquery limited to the requested IDs
            // and, where given, the component conditions.
            pISearch.Append("          Components_AS_AC ");

            if (compDocExist || selectFlg == PICPFlg.CompAndDocument)
            {
                pISearch.Append("\r\n");
                // `__COMPONENT_DOCUMENT_JOIN__` becomes INNER or LEFT JOIN, and `Documents_AS_CD`
                // becomes the document source with its ON clause.
                pISearch.Append("          __COMPONENT_DOCUMENT_JOIN__ Documents_AS_CD)");
            }
            pISearch.Append("\r\n");
            pISearch.Append(") AS CP");

            // Each line closes one of the three parentheses opened after FROM. The join keyword
            // stays a token until the INNER/LEFT decision below.
            if (instOrProcOrTool || programDocExist ||
                selectFlg == PICPFlg.CompAndProcInstance ||
                selectFlg == PICPFlg.CompProcInstAndDoc ||
                selectFlg == PICPFlg.FullProcInfoForBend ||
                selectFlg == PICPFlg.FullProcInfoForSPC ||
                selectFlg == PICPFlg.CompAndProcInstAndDoc)
            {
                pISearch.Append("\r\n");
                pISearch.Append("__PROGRAM_JOIN__ ProcessInstance_AS_PI )\r\n");
                pISearch.Append("__PROGRAM_JOIN__ PartProcessing_AS_PP )\r\n");
                pISearch.Append("__PROGRAM_JOIN__ ToolSetup_AS_TS )");
            }
            // The closing parenthesis matches the one opened for the program-document case.
            if (programDocExist || selectFlg == PICPFlg.CompProcInstAndDoc ||
                selectFlg == PICPFlg.CompAndProcInstAndDoc)
            {
                pISearch.Append("\r\n");
                pISearch.Append("__PROGRAM_DOCUMENT_JOIN__ Documents_AS_PD )");
            }

            // 「LEFT JOIN」か「INNER JOIN」かを指定する際に利用
            //何を求めるかによってLEFT JOIN 又はINNER JOINを使い分けるためのフラグ
            //Blank程度で良く使うComponentとProcessInstanceとPartProcessingのみを求める場合はfalse（何でも良い）
            bool compDocInner = false;
            // These three flags decide INNER versus LEFT for the join tokens. The flag-based
            // choice is made first, and any conditions present can only raise a join to INNER
            // afterwards.
            bool progInnerJoin = false;
            bool progDocInner = false;
            // With `PICPFlg.None`, every join stays LEFT unless a condition below forces INNER.
            if (selectFlg != PICPFlg.None)
            {
                // ドキュメント情報のみの取得を行う際は、ドキュメント情報が必ず存在しなくてはならない
                if (selectFlg == PICPFlg.CompAndDocument)
                {
                    // With CompAndDocument, only components that have at least one document are
                    // returned.
                    compDocInner = true;
                }
                // 大体はProcessInstanceとPartProcessingは必ずドッキングしているので、Innerで良い
                else if (selectFlg == PICPFlg.CompAndProcInstance || selectFlg == PICPFlg.FullProcInfoForBend)
                {
                    progInnerJoin = true;
                }
                // このパターンだけLEFT JOIN
                else if (selectFlg == PICPFlg.FullProcInfoForSPC)
                {
                    // FullProcInfoForSPC keeps LEFT joins, so a component with no process instance
                    // still appears, with NULL PI/PP/TS columns. A process condition below still
                    // overrides this to INNER.
                    progInnerJoin = false;
                }
                // Document以外はSqlの中に入っているので、コンポーネントドキュメントに関しては常にLEFT
                else if (selectFlg == PICPFlg.CompProcInstAndDoc || selectFlg == PICPFlg.CompAndProcInstAndDoc)
                {
                    // Both flag values with program documents require process, tool-setup and
                    // document rows to exist.
                    progInnerJoin = true;
                    progDocInner = true;
                }
            }
            // プロセス系にWHERE条件がついていたらInner
            if (instOrProcOrTool)
            {
                // Example: FullProcInfoForSPC with a PartProcessing condition becomes INNER here,
                // so components without a matching part row disappear.
                progInnerJoin = true;
            }

            if (compDocExist)
            {
                // A document condition on components must drop components with no matching
                // document, so the join becomes INNER.
                compDocInner = true;
            }

            if (programDocExist)
            {
                // Program documents are reached through ToolSetup, so a PD condition makes both
                // the process chain and the PD join INNER.
                progInnerJoin = true;
                progDocInner = true;
            }

            // ベースのクエリを読み込む
            string baseQuery = pISearch.ToString();
            // Tokens are replaced by plain string replacement. Every occurrence of a token gets
            // the same join type.
            if (progInnerJoin)
                baseQuery = baseQuery.Replace("__PROGRAM_JOIN__", "INNER JOIN ");
            else
                baseQuery = baseQuery.Replace("__PROGRAM_JOIN__", "LEFT  JOIN ");
            if (compDocInner)
                baseQuery = baseQuery.Replace("__COMPONENT_DOCUMENT_JOIN__", "INNER JOIN ");
            else
                baseQuery = baseQuery.Replace("__COMPONENT_DOCUMENT_JOIN__", "LEFT  JOIN ");
            if (progDocInner)
                baseQuery = baseQuery.Replace("__PROGRAM_DOCUMENT_JOIN__", "INNER JOIN ");
            else
                baseQuery = baseQuery.Replace("__PROGRAM_DOCUMENT_JOIN__", "LEFT  JOIN ");

            // クエリ文を作成
            StringBuilder Query = new StringBuilder(baseQuery);

            // `strCondID` receives output from `IsComponentIDOnly`, but the WHERE below reads the
            // ID directly from the first condition.
            string strCondID = string.Empty;
            if (PIOperatorUtil.IsComponentIDOnly(rootCond, ref strCondID))
            {
                // `GetRealId` on the first condition's value gives the ID. A null result becomes
                // an empty string, and single quotes are doubled for the SQL literal. This branch
                // has no `{0}`, so `strIdList` is not used by the Format call below.
                Query.Append(string.Format("\r\nWHERE CP.ComponentID = '{0}' ", (Component.GetRealId(((PIComponentIDCondition)rootCond.Conditions[0]).Value) ?? string.Empty).Replace("'", "''")));
            }
            else
            {
                // The search covers components that are leaves in ComponentPaths under a node
                // whose ParentID is in the supplied list. The list itself enters through `{0}`.
                Query.Append("\r\n");
                Query.Append("WHERE CP.ComponentID IN\r\n");
                Query.Append("    (\r\n");
                Query.Append("        SELECT LeafID From ComponentPaths, Components \r\n");
                Query.Append("            WHERE ComponentID = NodeID\r\n");
                Query.Append("            AND ParentID IN ( {0} )\r\n");
                Query.Append("    )");

                // A second rendering of the conditions maps every table to its outer alias,
                // Attributes included as CP. The outer WHERE therefore repeats the conditions
                // against the joined result.
                attrDic.Clear();
                attrDic["Components"] = "CP";
                attrDic["ProcessInstance"] = "PI";
                attrDic["PartProcessing"] = "PP";
                attrDic["ToolSetup"] = "TS";
                attrDic["Attributes"] = "CP";
                attrDic["Attributes_forBEND"] = "CP";

                // プロセス情報とコンポーネントの時はコンポーネント情報にDocumentに条件をつけている
                if (selectFlg == PICPFlg.CompAndDocument ||
                    selectFlg == PICPFlg.None)
                    attrDic["Documents_forComp"] = "CP";

                // Program-document conditions are mapped to PD only for flag values whose FROM
                // clause contains the PD join.
                if (selectFlg == PICPFlg.CompAndProcInstance ||
                    selectFlg == PICPFlg.FullProcInfoForBend ||
                    selectFlg == PICPFlg.CompProcInstAndDoc || 
                    selectFlg == PICPFlg.CompAndProcInstAndDoc ||
                    selectFlg == PICPFlg.FullProcInfoForSPC)
                    attrDic["Documents_forProg"] = "PD";

                // The same `suffix` value is passed to every call in this method.
                whereProg = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref attrDic, suffix);
                if (whereProg.Length > 0)
                {
                    // SELECT文にWHERE句を追加
                    Query.Append("\r\n");
                    Query.Append("AND ");
                    Query.Append("\r\n");
                    Query.Append("    ");
                    // Braces are doubled because the whole query goes through `string.Format`
                    // next. Literal braces inside a condition would otherwise be read as format
                    // items.
                    Query.Append(whereProg.Replace("{", "{{").Replace("}", "}}"));
                }
            }

            // 必要IDで切ったクエリを作成する
            string reqIDQuery = string.Format(Query.ToString(), strIdList);

            // 競合してくるテーブルとタグを書き換える
            // SQL側の定義と同じものを作っておく
            string compSql = "(SELECT * FROM Components WHERE ComponentID IN (SELECT LeafID From ComponentPaths, Components WHERE ComponentID = NodeID AND ParentID IN ({0}))__AND_COMPONENTWHERE_) AS AC";
            // These defaults are unfiltered table sources with their ON clauses. They are used
            // whenever the matching fragment is empty.
            string compDocSql = "Documents AS CD ON AC.ComponentID=CD.OwnerID";
            string progInstSql = "ProcessInstance AS PI ON CP.ComponentID=PI.ComponentID";
            string partSql = "PartProcessing AS PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID";
            string toolSql = "ToolSetup AS TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID";
            string progDocSql = "Documents AS PD       ON PD.OwnerID=TS.ProgramID";

            // This early path is chosen by the caller's flag, not by the `IsComponentIDOnly`
            // result above. Every table source is limited to the one component. None of the
            // fragments `whereComp`, `whereInst`, `wherePart`, `whereTool` or the document
            // fragments are applied on this path.
            if (CondIsComponentIDOnly)
            {
                string componentId = (Component.GetRealId(((PIComponentIDCondition)rootCond.Conditions[0]).Value) ?? string.Empty).Replace("'", "''");
                reqIDQuery = reqIDQuery.Replace("Components_AS_AC",
                    "(SELECT * FROM Components WHERE ComponentID='" + componentId + "' ) AS AC");
                reqIDQuery = reqIDQuery.Replace("ProcessInstance_AS_PI",
                    "(SELECT * FROM ProcessInstance WHERE ComponentID='" + componentId + "') AS PI ON CP.ComponentID=PI.ComponentID");
                reqIDQuery = reqIDQuery.Replace("PartProcessing_AS_PP",
                    "(SELECT * FROM PartProcessing WHERE ComponentID='" + componentId + "') AS PP ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID");
                reqIDQuery = reqIDQuery.Replace("ToolSetup_AS_TS",
                    "(SELECT * FROM ToolSetup WHERE ComponentID='" + componentId + "') AS TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID");
                // The attribute lookups are also bound to the same OwnerID. The original condition
                // `AC.ComponentID = OwnerID` follows the inserted "AND".
                reqIDQuery = reqIDQuery.Replace("FROM_Attributes_WHERE", ("FROM Attributes WHERE OwnerID='" + componentId + "' AND"));
                reqIDQuery = reqIDQuery.Replace("Documents_AS_CD",
                    "(SELECT * FROM Documents WHERE OwnerID='" + componentId + "' ) AS CD ON AC.ComponentID=CD.OwnerID");
                // Program documents stay unfiltered here and are matched only through
                // `TS.ProgramID`.
                reqIDQuery = reqIDQuery.Replace("Documents_AS_PD", "Documents AS PD ON PD.OwnerID=TS.ProgramID");

                // The ID-only query never gets the subtree substitutions below.
                return _accessor.Select(reqIDQuery);
            }

            if (whereComp.Length > 0)
            {
                // "AC." prefixes are replaced with a space so the fragment works on bare
                // Components columns inside the subquery. Braces are doubled because `compSql` is
                // formatted with `strIdList` at the end.
                compSql = compSql.Replace("__AND_COMPONENTWHERE_", (" AND " + whereComp.Replace("AC.", " ").Replace("{", "{{").Replace("}", "}}")));
            }
            else
            {
                compSql = compSql.Replace("__AND_COMPONENTWHERE_", string.Empty);
            }

            if (compDocExist)
            {
                // The fragment refers to the CompDoc output names, but this subquery reads the
                // Documents table directly, so each name is mapped back to its real column.
                whereDocComp = whereDocComp.Replace("CD.CompDocID", "DocumentID");
                whereDocComp = whereDocComp.Replace("CD.CompDocName", "Name");
                whereDocComp = whereDocComp.Replace("CD.CompDocType", "Type");
                whereDocComp = whereDocComp.Replace("CD.CompDocComment", "Comment");
                whereDocComp = whereDocComp.Replace("CD.CompDocCreationTime", "CreationTime");
                whereDocComp = whereDocComp.Replace("CD.CompDocLastWriteTime", "LastWriteTime");
                compDocSql = "(SELECT * FROM Documents WHERE " + whereDocComp + ") AS CD ON AC.ComponentID=CD.OwnerID";
            }

            if (instOrProcOrTool)
            {
                if (whereInst.Length > 0)
                {
                    // The PI subquery is filtered with the prefix-stripped fragment. No brace
                    // escaping is needed because this text is inserted after the last Format call
                    // on the main query.
                    progInstSql = "(SELECT * FROM ProcessInstance WHERE " + whereInst.Replace("PI.", " ") + ") AS PI ON CP.ComponentID=PI.ComponentID";
                }
                if (wherePart.Length > 0)
                {
                    partSql = "(SELECT * FROM PartProcessing WHERE " + wherePart.Replace("PP.", " ") + ") AS PP ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID";
                }
                if (whereTool.Length > 0)
                {
                    toolSql = "(SELECT * FROM ToolSetup WHERE " + whereTool.Replace("TS.", " ") + ") AS TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID";
                }
            }

            if (programDocExist)
            {
                // The program-document fragment is applied inside a Documents subquery. The ON
                // clause still matches through `TS.ProgramID`.
                progDocSql = "(SELECT * FROM Documents WHERE " + whereDocProg.Replace("PD.", " ") + ") AS PD ON PD.OwnerID=TS.ProgramID";
            }

            // `compSql` gets its own Format call so its `{0}` receives the same ID list as the
            // outer WHERE.
            reqIDQuery = reqIDQuery.Replace("Components_AS_AC", string.Format(compSql, strIdList));
            reqIDQuery = reqIDQuery.Replace("ProcessInstance_AS_PI", progInstSql);
            reqIDQuery = reqIDQuery.Replace("PartProcessing_AS_PP", partSql);
            reqIDQuery = reqIDQuery.Replace("ToolSetup_AS_TS", toolSql);
            // Outside the single-ID path, the attribute lookups are correlated only through
            // `AC.ComponentID = OwnerID`.
            reqIDQuery = reqIDQuery.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE");
            reqIDQuery = reqIDQuery.Replace("Documents_AS_CD", compDocSql);
            reqIDQuery = reqIDQuery.Replace("Documents_AS_PD", progDocSql);

            // クエリを送信する
            return _accessor.Select(reqIDQuery);
        }   

        /// <summary>
        /// Retrieve a information from Components, ProcessInstance, PartProcessing table 
        /// </summary>
        /// <param name="rootCond">The search condition object for Components, ProcessInstance, PartProcessing table</param>
        /// <param name="strIdList">wrapping Component IDs</param>
        /// <param name="angleType">Parameter to limit retrieving angle</param>
        /// <returns>VSDD Data reader object.</returns>
        public VSDDDataReader GetBlankProgram(PISearchConditionRoot rootCond, string strIdList, BlankSearchAngleType angleType)
        {
           // Callers that pass no processing status get
           // `DisableProcessingStatus.AvailabilitySettingOff` as the fourth argument of the
           // overload.
           return GetBlankProgram(rootCond, strIdList, angleType, Common.ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        #endregion
    }
}
