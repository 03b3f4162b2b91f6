/*
 * Builds SQL Server query text for process-instance searches and runs it through _accessor.Select,
 * returning a VSDDDataReader. PICount and GetWeldingDataList follow the same path. They pick the
 * components under the given folder IDs. They turn the search condition tree into per-table WHERE
 * fragments with PIOperatorUtil.GetWhereFromPIConditions, naming one table and alias at a time in
 * a reused dictionary. They wrap each filtered table in a subquery and join components,
 * ProcessInstance, PartProcessing and ToolSetup on their shared keys. PICount yields a single
 * count column, while GetWeldingDataList yields per-tool-setup or grouped per-sequence rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell.PISearchConditions;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// PIオペレータ クラス
    /// </summary>
    public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
    {
  #region パブリックメソッド
        // *********************************************************
        //  機　能： PIカウント
        //  説　明： データブロック構造対応
        // *********************************************************
        /// <summary>
        /// データブロック構造対応
        /// </summary>
        public VSDDDataReader PICount(PISearchConditionRoot rootCond, Category category, string folderIds, bool HasComponentTypeCond,
                                      string typeVal, BlankSearchAngleType angleType, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // Bending, Blanking and Welding each become a filter on PartProcessing.Category; any
            // other value, such as All, leaves cond empty so no category filter is added.
            string cond = null;
            switch (category)
            {
                case Category.Bending: { cond = "(Category='Bending')"; break; }
                case Category.Blanking: { cond = "(Category='Blanking')"; break; }
                case Category.Welding: { cond = "(Category='Welding')"; break; }
                default: { cond = string.Empty; break; }
            }
            
            // One dictionary is reused for every condition call; it is cleared and refilled before
            // each call so only the named table and alias feed that fragment.
            Dictionary<string, string> tablenames = new Dictionary<string, string>();
            bool hasProgramDoc = false;

            // 下位フォルダまで検索するようにする(SQLServer用)
            string whereCmponents = null;
            // The type value is compared ignoring case, so "sem" and "SEM" both take the SEM
            // branch; any other value, or no component-type condition, takes the simpler branch.
            if(HasComponentTypeCond && string.Compare(typeVal,"SEM",true)==0){
                // Takes the children of the given folders, expands each through ComponentPaths to
                // its LeafIDs, then drops every leaf belonging to a top component whose expansion
                // reaches a component of Type 'SM'. folderIds is inserted as text into both IN
                // lists.
                whereCmponents = string.Format("(ComponentID IN \r\n" +
                                            "(\r\n" +
                                            "SELECT \r\n" +
                                            "\tFamily.LeafID \r\n" +
                                            "FROM \r\n" +
                                            "\t(SELECT ComponentID FROM Components WHERE ParentID IN ( {0} )) AS TopC \r\n" +
                                            "\tINNER JOIN ComponentPaths AS Family ON TopC.ComponentID = Family.NodeID \r\n" +
                                            "WHERE \r\n" +
                                            "\tFamily.LeafID NOT IN \r\n" +
                                            "\t(\r\n" +
                                            "        SELECT\r\n" +
                                            "          resultFamily.LeafID\r\n" +
                                            "        FROM\r\n" +
                                            "          ((         Components     AS Tops \r\n" +
                                            "          INNER JOIN ComponentPaths AS FamilyX      ON FamilyX.NodeID=Tops.ComponentID) \r\n" +
                                            "          INNER JOIN Components     AS Bros         ON FamilyX.LeafID=Bros.ComponentID) \r\n" +
                                            "          INNER JOIN ComponentPaths AS resultFamily ON resultFamily.NodeID=Tops.ComponentID\r\n" +
                                            "        WHERE  Tops.ParentID IN ({0})\r\n" +
                                            "        AND    Bros.Type='SM'\r\n" +
                                            "\t)\r\n" +
                                            ")\r\n)", folderIds);
            }else{
                // Keeps every LeafID that ComponentPaths reaches from a component whose ParentID
                // is one of the folder IDs.
                whereCmponents = string.Format("(ComponentID IN \r\n" +
                                                "(SELECT LeafID From ComponentPaths, Components \r\n" +
                                                "WHERE ComponentID = NodeID \r\n" +
                                                "AND ParentID IN ({0})\r\n" +
                                                "))", folderIds);
            }

            // With only Components mapped to CZ, the returned fragment covers only conditions on
            // the component table.
            tablenames.Clear();
            tablenames["Components"] = "CZ";
            string subWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);

            if (subWhere.Length > 0)
            {
                // The fragment is placed inside an unaliased SELECT over Components, so the alias
                // prefix is blanked out: "CZ.Name='A'" becomes " Name='A'".
                subWhere = subWhere.Replace("CZ.", " ");
            }

            tablenames.Clear();
            tablenames["ProcessInstance"] = "PI";
            // Used as is when no ProcessInstance condition exists, so the join reads the whole
            // table.
            string fromFormula = "ProcessInstance AS PI";
            string where = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
            if (where.Length > 0)
            {
                // With conditions, ProcessInstance is pre-filtered in a subquery that keeps the PI
                // alias, so the join text stays the same either way.
                fromFormula = "(\r\n" +
                              "SELECT * FROM ProcessInstance \r\n" +
                              "WHERE \r\n" +
                              where.Replace("PI.", " ") + "\r\n" +
                              ") AS PI";
            }

            tablenames.Clear();
            tablenames["PartProcessing"] = "PP";
            string fromFormulaPp = "PartProcessing AS PP";
            // This call passes an extra 0 argument, unlike the Components and ProcessInstance
            // calls, and the result is handled the same way.
            string wherePp = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, 0, ComponentsConst.ServerType.SqlServer);

            // The category filter is put in front of any user conditions. For example, with
            // Bending and "PP.MachineName='X'", the result is "(Category='Bending') AND
            // PP.MachineName='X'".
            if (string.IsNullOrEmpty(cond) == false)
            {
                if (wherePp.Length > 0) { wherePp = cond + " AND " + wherePp; }
                else { wherePp = cond; }
            }

            if (wherePp.Length > 0)
            {
                // Any PP prefix is blanked, since the subquery reads PartProcessing without an
                // alias; the subquery still exposes the PP alias to the outer join.
                fromFormulaPp = "(\r\n" +
                                "SELECT * FROM PartProcessing \r\n" +
                                "WHERE \r\n" +
                                wherePp.Replace("PP.", " ") + "\r\n" +
                                ") AS PP";
            }

            tablenames.Clear();
            tablenames["ToolSetup"] = "TS";
            string fromFormulaTs = "ToolSetup AS TS";
            // Same pattern as PartProcessing, but with no category filter; ToolSetup is wrapped
            // only when it has its own conditions.
            string whereTs = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, 0, ComponentsConst.ServerType.SqlServer);

            if (whereTs.Length > 0)
            {
                fromFormulaTs = "(\r\n" +
                                "SELECT * FROM ToolSetup \r\n" +
                                "WHERE \r\n" +
                                whereTs.Replace("TS.", " ") + "\r\n" +
                                ") AS TS";
            }

            tablenames.Clear();
            tablenames["Documents_forProg"] = "PD";
            // Stays empty unless a program-document condition exists; the document join and its
            // placeholder are used only in that case.
            string fromFormulaPd = string.Empty;
            string wherePd = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, 0, ComponentsConst.ServerType.SqlServer);
            if (wherePd.Length > 0)
            {
                hasProgramDoc = true;
                // The condition is keyed as Documents_forProg, but the subquery reads the
                // Documents table and names it PD for the join on TS.ProgramID.
                fromFormulaPd = "(SELECT * FROM Documents WHERE " + wherePd.Replace("PD.", " ") + ") AS PD";
            }

            // 抜き板計算(未抜板)で、SequenceIDも条件に加える必要あり。
            StringBuilder sb = new StringBuilder();
            // The three opening parentheses are closed one by one by the ProcessInstance,
            // PartProcessing and ToolSetup joins, as the joins are written in nested form.
            sb.Append(
            "\r\nSELECT count(*) AS num\r\n"+
            "FROM\r\n"+
            "( ( ( ");
            if (hasProgramDoc)
            {
                // One more parenthesis is opened only for the optional document join, which closes
                // it; adding the join without this would unbalance the text.
                sb.Append("  ( ");
            }
            // The CP derived table turns each attribute row into a named column by LEFT JOINing
            // Attributes once per SchemaAttributeNo. Components without a given attribute still
            // appear with NULL.
            sb.Append(
            "\r\n" +
            "(\r\n"+
            "  SELECT\r\n" +
            "           AC.ComponentID AS ComponentID\r\n" +
            "          ,AC.Name AS Name\r\n" +
            "          ,AC.Type AS Type\r\n" +
            "          ,AC.ParentID AS ParentID\r\n" +
            "          ,AC.Comment AS Comment\r\n" +
            "          ,AC.CreationTime AS CreationTime\r\n" +
            "          ,AC.LastWriteTime AS UpdateTime\r\n" +
            "          ,AC.DisableProcessing\r\n" +
            "          ,A2.AttributeValue AS Material\r\n" +
            "          ,A3.AttributeValue AS Thickness\r\n" +
            "          ,A4.AttributeValue AS MaterialName\r\n" +
            "          ,A5.AttributeValue AS OpenX\r\n" +
            "          ,A6.AttributeValue AS OpenY\r\n" +
            "          ,A7.AttributeValue AS MaterialSizeX\r\n" +
            "          ,A8.AttributeValue AS MaterialSizeY\r\n" +
            "          ,A9.AttributeValue AS MachineName");
            // Bending and All add seven more attribute columns; Blanking and Welding skip them
            // together with their joins below.
            if (category == Category.Bending || category == Category.All)
            {
                sb.Append(
                 "\r\n" +
                 "          ,AE.AttributeValue AS ProcessTimeInSeconds\r\n" +
                 "          ,AF.AttributeValue AS ProcessStatus\r\n" +
                 "          ,AG.AttributeValue AS LayoutName\r\n" +
                 "          ,AH.AttributeValue AS PunchName\r\n" +
                 "          ,AI.AttributeValue AS DieName\r\n" +
                 "          ,AJ.AttributeValue AS SetupNumber\r\n" +
                 "          ,AK.AttributeValue AS DirectModeType");
            }
            // Eight opening parentheses, one for each of the eight LEFT JOINs A2 to A9, each of
            // which ends with a closing parenthesis.
            sb.Append(
            "\r\n" +
            "  FROM\r\n" +
            "          ( ( ( ( ( ( ( (");
            if (category == Category.Bending || category == Category.All)
            {
                // Seven more opening parentheses, matching the seven extra Bending joins AE to AK;
                // both blocks must use the same category test.
                sb.Append(
            "\r\n" +
            "          ( ( ( ( ( ( (");
            }
            // Components_AS_AC is a placeholder token swapped for the filtered component subquery
            // after the whole text is built.
            sb.Append(
            "\r\n" +
            "          Components_AS_AC\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 2 ) A2 ON AC.ComponentID=A2.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 3 ) A3 ON AC.ComponentID=A3.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 4 ) A4 ON AC.ComponentID=A4.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 5 ) A5 ON AC.ComponentID=A5.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 6 ) A6 ON AC.ComponentID=A6.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 7 ) A7 ON AC.ComponentID=A7.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 8 ) A8 ON AC.ComponentID=A8.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 9 ) A9 ON AC.ComponentID=A9.OwnerID)");
            if (category == Category.Bending || category == Category.All)
            {
                sb.Append(
            "\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=14 ) AE ON AC.ComponentID=AE.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=15 ) AF ON AC.ComponentID=AF.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=16 ) AG ON AC.ComponentID=AG.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=17 ) AH ON AC.ComponentID=AH.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=18 ) AI ON AC.ComponentID=AI.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=19 ) AJ ON AC.ComponentID=AJ.OwnerID)\r\n" +
            "          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=20 ) AK ON AC.ComponentID=AK.OwnerID)");
            }
            // Each INNER JOIN drops components with no process instance, no matching part
            // processing, or no matching tool setup, so only fully linked rows are counted.
            sb.Append(
            "\r\n" +
            ") AS CP\r\n" +
            "INNER JOIN ProcessInstance_AS_PI ON CP.ComponentID=PI.ComponentID )\r\n" +
            "INNER JOIN PartProcessing_AS_PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )\r\n" +
            "INNER JOIN ToolSetup_AS_TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )\r\n");
            if (hasProgramDoc)
            {
                // Documents_AS_PD is replaced with fromFormulaPd at the end; the join needs a
                // ToolSetup ProgramID matching a document OwnerID.
                sb.Append("INNER JOIN Documents_AS_PD ON TS.ProgramID=PD.OwnerID )");
            }
            tablenames.Clear();
            // The outer condition is built against the joined aliases: component columns are
            // reached through CP, the other tables through their own aliases.
            tablenames["Components"] = "CP";
            tablenames["ProcessInstance"] = "PI";
            tablenames["PartProcessing"] = "PP";
            tablenames["ToolSetup"] = "TS";

            // Attribute conditions map to CP because the attribute values appear as columns of the
            // CP derived table.
            tablenames["Attributes"] = "CP";
            if (category == Category.Bending || category == Category.All)
            {
                tablenames["Attributes_forBEND"] = "CP";
                tablenames["Components_forBEND"] = "CP";
            }

            if (hasProgramDoc)
            {
                // The document alias is registered only when the document join exists, so a
                // condition cannot point to PD when PD is absent.
                tablenames["Documents_forProg"] = "PD";
            }

            // Records whether a WHERE keyword has been written, so later filters know to start
            // with AND or with WHERE.
            bool hasWhere = false;
            // The full condition tree is also applied to the joined result, on top of the
            // per-table subquery filters built above.
            string where1 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
            if (where1.Length > 0)
            {
                hasWhere = true;
                sb.Append("WHERE \r\n");
                sb.Append(where1);

                // The assignment-angle filters apply only to Blanking. This branch adds them with
                // AND after the user conditions, and the branch below opens a WHERE for them.
                if (category == Category.Blanking)
                {
                    if (angleType == BlankSearchAngleType.NotAssignmentAngleOnly)
                    {
                        // Counts only tool setups whose AssignmentAngle is NULL, an empty string
                        // or '0'.
                        sb.Append("\r\nAND\t(TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')\r\n");
                    }
                    else if (angleType == BlankSearchAngleType.NotSimulatedOrNotAssignmentAngleOnly)
                    {
                        // A row passes if its own angle is NULL, '' or '0', or if no ToolSetup row
                        // with the same ComponentID, ProcessID and SequenceID has such an angle or
                        // a later UpdateTime.
                        sb.Append("\r\nAND\r\n" +
                                  "(\tNOT EXISTS(\r\n" +
                                  "\t\tSELECT 1 FROM ToolSetup AS TS2\r\n" +
                                  "\t\tWHERE\r\n" +
                                  "\t\t\tTS.ComponentID=TS2.ComponentID\r\n" +
                                  "\t\t\tAND TS.ProcessID=TS2.ProcessID\r\n" +
                                  "\t\t\tAND TS.SequenceID=TS2.SequenceID\r\n" +
                                  "\t\t\tAND ( TS2.AssignmentAngle IS NULL OR TS2.AssignmentAngle = '' OR TS2.AssignmentAngle='0' OR TS.UpdateTime < TS2.UpdateTime )\r\n" +
                                  "\t\t)\r\n" +
                                  "\tOR (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')\r\n" +
                                  ")\r\n");
                    }
                }
            }
            else
            {
                if (category == Category.Blanking)
                {
                    if (angleType == BlankSearchAngleType.NotAssignmentAngleOnly)
                    {
                        // A WHERE is opened here because no user condition wrote one; hasWhere is
                        // set so the disable-processing filter joins with AND.
                        hasWhere = true;
                        sb.Append("\r\nWHERE\r\n" +
                                  "\t(TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')\r\n");
                    }
                    else if (angleType == BlankSearchAngleType.NotSimulatedOrNotAssignmentAngleOnly)
                    {
                        hasWhere = true;
                        sb.Append("\r\nWHERE\r\n" +
                                  "(\tNOT EXISTS(\r\n" +
                                  "\t\tSELECT 1 FROM ToolSetup AS TS2\r\n" +
                                  "\t\tWHERE\r\n" +
                                  "\t\t\tTS.ComponentID=TS2.ComponentID\r\n" +
                                  "\t\t\tAND TS.ProcessID=TS2.ProcessID\r\n" +
                                  "\t\t\tAND TS.SequenceID=TS2.SequenceID\r\n" +
                                  "\t\t\tAND ( TS2.AssignmentAngle IS NULL OR TS2.AssignmentAngle = '' OR TS2.AssignmentAngle='0' OR TS.UpdateTime < TS2.UpdateTime )\r\n" +
                                  "\t\t)\r\n" +
                                  "\tOR (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')\r\n" +
                                  ")\r\n");
                    }
                }
            }
            // When the status asks for disabled components to be removed, components with
            // DisableProcessing NULL or 0 are kept.
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Chooses AND or WHERE depending on whether any WHERE was written earlier.
                sb.Append(hasWhere ? " AND " : "\r\nWHERE ");
                sb.Append("(CP.DisableProcessing IS NULL OR CP.DisableProcessing=0) ");
            }
            string sqlText = sb.ToString();
            string tempSubQ = null;
            // The component-condition fragment is ANDed with the folder filter inside the
            // component subquery; without conditions only the folder filter applies.
            if (subWhere.Length > 0)
            {
                tempSubQ = "(SELECT * FROM Components WHERE " + whereCmponents + " AND " + subWhere + ") AS AC";
            }
            else
            {
                tempSubQ = "(SELECT * FROM Components WHERE " + whereCmponents + ") AS AC";
            }
            // The placeholders are swapped only after the full text is built, so the filtered
            // subqueries can be decided independently of the join layout.
            sqlText = sqlText.Replace("Components_AS_AC", tempSubQ);
            sqlText = sqlText.Replace("ProcessInstance_AS_PI", fromFormula);
            sqlText = sqlText.Replace("PartProcessing_AS_PP", fromFormulaPp);
            sqlText = sqlText.Replace("ToolSetup_AS_TS", fromFormulaTs);
            if (hasProgramDoc)
            {
                sqlText = sqlText.Replace("Documents_AS_PD", fromFormulaPd);
            }
            // The query returns one row with the count in column num.
            return _accessor.Select(sqlText);
        }

        // Summary : Get PIList Data (for Welding)
        //           溶接用
        //            rootCond : Condition
        //            FolderIds : Target Folder Ids
        //           return : Data List
        public VSDDDataReader GetWeldingDataList(PISearchConditionRoot rootCond, string FolderIds, Boolean withMultiToolSetups)
        {
            // A null condition root throws ArgumentNullException before any SQL is built, since
            // rootCond is later read directly through rootCond.Conditions.
            if (rootCond == null)
            {
                throw new ArgumentNullException("rootCond");
            }
            // 溶接機ではNo.複数のトンボが設定可能なのでMachineでは配下のトンボ取得を行わない（モードによってはNo.単一トンボも存在）
            // ので、WITH句は使用しない
            string whereComponentsFormula3Dim = string.Format(
                       "\r\n" +
                        "    SELECT CC.ComponentID\r\n" +
                        "    FROM ((Components CC LEFT JOIN ComponentPaths PC ON CC.ParentID=PC.LeafID) LEFT JOIN Components CP ON PC.NodeID=CP.ComponentID)\r\n" +
                        "    WHERE CC.ParentID IN ({0}) OR CP.ParentID IN ({0})", FolderIds);

            // 下位フォルダまで検索するようにする(SQLServer用)
            Dictionary<string, string> tablenames = new Dictionary<string, string>();
            // The component set in whereComponentsFormula3Dim keeps components whose ParentID is
            // in the folder list, or whose parent's ComponentPaths node has a ParentID in that
            // list.
            tablenames.Clear();
            tablenames["Components"] = "CZ";
            // Gets the Components-only part of the conditions, as in PICount.
            string subWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
            if (subWhere.Length > 0)
            {
                // The prefix is blanked and the fragment starts with AND because it goes after
                // "ComponentID IN ({0})" in the template. For example, "CZ.Name='A'" becomes " AND
                // Name='A'".
                subWhere = subWhere.Replace("CZ.", " ");
                subWhere = " AND " + subWhere;
            }
            // The exclusion of components under a top holding an 'SM' type component is always
            // added, so placeholder 1 is never empty even without user conditions.
            subWhere += string.Format("\r\n" +
                                        "    AND ComponentID NOT IN\r\n" +
                                        "\t    (\r\n" +
                                        "        SELECT\r\n" +
                                        "        resultFamily.LeafID\r\n" +
                                        "        FROM\r\n" +
                                        "         ((Components AS Tops INNER JOIN ComponentPaths AS Family ON Family.NodeID=Tops.ComponentID ) \r\n" +
                                        "         INNER JOIN Components AS Bros ON Family.LeafID=Bros.ComponentID) \r\n" +
                                        "         INNER JOIN ComponentPaths AS resultFamily ON resultFamily.NodeID=Tops.ComponentID\r\n" +
                                        "        WHERE Tops.ParentID IN ({0})\r\n" +
                                        "        AND Bros.Type='SM'\r\n" +
                                        "\t    )\r\n", FolderIds);

            // Placeholder 2 is always empty, so nothing is added after the CB join.
            string fromFormula2Dim = string.Empty;

            // Create Where Formula for ProcessInstance
            tablenames.Clear();
            tablenames["ProcessInstance"] = "PI";
            // Without conditions the bare table name is used and the template adds "AS PI" to it.
            string fromFormula3Dim = "ProcessInstance";
            string whereFormula3Dim = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
            if (whereFormula3Dim.Length > 0)
            {
                // The filtered subquery keeps only the columns used by the joins and the SELECT
                // list; the outer alias comes from the template.
                fromFormula3Dim = "(\r\n" +
                                  "SELECT \r\n" +
                                  "     ComponentID\r\n" +
                                  "    ,ProcessID\r\n" +
                                  "    ,InstanceName\r\n" +
                                  "    ,InstanceComment\r\n" +
                                  "FROM \r\n" +
                                  "    ProcessInstance \r\n" +
                                  "WHERE " + whereFormula3Dim.Replace("PI.", " ") + ")";
            }

            // Create Where Formula for PartProcessing
            tablenames.Clear();
            tablenames["PartProcessing"] = "PP";
            string fromFormula4Dim = "PartProcessing";
            string whereFormula4Dim = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
            if (whereFormula4Dim.Length > 0)
            {
                // The projected columns cover the PartProcessing fields used in the output and in
                // the join on ComponentID, ProcessID and SequenceID.
                fromFormula4Dim = "(\r\n" +
                                  "SELECT \r\n" +
                                  "     ComponentID\r\n" +
                                  "    ,ProcessID\r\n" +
                                  "    ,SequenceID\r\n" +
                                  "    ,Category\r\n" +
                                  "    ,ProcessComment\r\n" +
                                  "    ,MachineName\r\n" +
                                  "    ,ProcessType\r\n" +
                                  "    ,ProcessName\r\n" +
                                  "    ,AssySetupName\r\n" +
                                  "FROM \r\n" +
                                  "    PartProcessing \r\n" +
                                  "WHERE " + whereFormula4Dim.Replace("PP.", " ") + ")";
            }

            // Create Where Formula for ToolSetup
            tablenames.Clear();
            tablenames["ToolSetup"] = "TS";
            string fromFormula5Dim = "ToolSetup";
            string whereFormula5Dim = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
            if (whereFormula5Dim.Length > 0)
            {
                // The projection includes ProgramComment and ProgramStatus, which the grouped
                // query reads through MIN and MAX.
                fromFormula5Dim = "(\r\n" +
                                  "SELECT \r\n" +
                                  "     ComponentID\r\n" +
                                  "    ,ProcessID\r\n" +
                                  "    ,SequenceID\r\n" +
                                  "    ,NodeName\r\n" +
                                  "    ,ProcessTimeInSeconds\r\n" +
                                  "    ,Generator\r\n" +
                                  "    ,IsMultiToolSetups\r\n" +
                                  "    ,LayoutName\r\n" +
                                  "    ,ProgramName\r\n" +
                                  "    ,CreationTime\r\n" +
                                  "    ,UpdateTime\r\n" +
                                  "    ,ProcessStatus\r\n" +
                                  "    ,ProgramID\r\n" +
                                  "    ,PunchName\r\n" +
                                  "    ,DieName\r\n" +
                                  "    ,SetupNumber\r\n" +
                                  "    ,ProgramComment\r\n" +
                                  "    ,ProgramStatus\r\n" +
                                  "FROM \r\n" +
                                  "    ToolSetup \r\n" +
                                  "WHERE " + whereFormula5Dim.Replace("TS.", " ") + ")";
            }

            StringBuilder sb = new StringBuilder();
            string SQLText;

            // Create SQL
            if (withMultiToolSetups)
            {
                // In this mode each matching ToolSetup row is returned as its own row, with no
                // grouping.
                sb.Append(
                    "\r\n" +
                    "SELECT\r\n" +
                    " CX.ComponentID\r\n" +
                    ",CX.Name\r\n" +
                    ",CX.Type\r\n" +
                    ",CX.ParentID\r\n" +
                    ",CX.ParentName\r\n" +
                    ",PI.ProcessID\r\n" +
                    ",PI.InstanceName\r\n" +
                    ",PP.SequenceID\r\n");
                sb.Append(
                    ",PP.Category\r\n" +
                    ",PP.MachineName\r\n" +
                    ",PP.ProcessName\r\n" +
                    ",PP.AssySetupName\r\n");
                // Placeholders 0 to 5 in this text are filled by string.Format at the end. CX
                // joins each component to its parent's name through a LEFT JOIN, so components
                // without a parent row still appear.
                sb.Append(
                    ",TS.NodeName\r\n" +
                    ",TS.ProcessTimeInSeconds\r\n" +
                    ",TS.ProgramName\r\n" +
                    ",TS.CreationTime\r\n" +
                    ",TS.UpdateTime\r\n" +
                    ",TS.ProgramID\r\n" +
                    ",TS.ProgramStatus\r\n" +
                    "FROM\r\n" +
                    "    ( ( (\r\n" +
                    "    (\r\n" +
                    "    SELECT\r\n" +
                    "         CA.ComponentID AS ComponentID\r\n" +
                    "        ,CA.Name AS Name\r\n" +
                    "        ,CA.Type AS Type\r\n" +
                    "        ,CA.ParentID AS ParentID\r\n" +
                    "        ,CB.Name AS ParentName\r\n" +
                    "    FROM\r\n" +
                    "        (SELECT ComponentID,Name,Type,ParentID From Components where ComponentID IN ({0}) {1}) AS CA\r\n" +
                    "        LEFT JOIN Components AS CB ON CA.ParentID=CB.ComponentID\r\n" +
                    "    {2}\r\n" +
                    "    )  AS CX \r\n" +
                    "    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )\r\n" +
                    "    INNER JOIN {4} AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)\r\n" +
                    "    INNER JOIN {5} AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)\r\n");

                // The full condition tree is applied to the joined result only when it holds an OR
                // condition; otherwise filtering comes only from the per-table subqueries.
                if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
                {
                    tablenames.Clear();
                    tablenames["ToolSetup"] = "TS";
                    tablenames["PartProcessing"] = "PP";
                    tablenames["ProcessInstance"] = "PI";
                    tablenames["Components"] = "CX";
                    string where = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
                    if (where.Length > 0)
                    {
                        sb.Append("WHERE");
                        // Braces in the condition text are doubled because the whole builder text
                        // is later passed to string.Format as its format string; single braces
                        // would be read as placeholders.
                        sb.Append(where.Replace("{", "{{").Replace("}", "}}"));
                    }
                }
            }
            else
            {
                // Without multi-tool-setup rows, the rows are grouped per component, process and
                // sequence so multiple ToolSetup rows fold into one.
                sb.Append(
                        "\r\n" +
                        "SELECT\r\n" +
                        " CX.ComponentID\r\n" +
                        ",CX.Name\r\n" +
                        ",CX.Type\r\n" +
                        ",CX.ParentID\r\n" +
                        ",CX.ParentName\r\n" +
                        ",PI.ProcessID\r\n" +
                        ",PI.InstanceName\r\n" +
                        ",PP.SequenceID\r\n");
                sb.Append(
                    ",PP.Category\r\n" +
                    ",PP.MachineName\r\n" +
                    ",PP.ProcessName\r\n" +
                    ",PP.AssySetupName\r\n");
                // Each tool setup column is reduced with MIN, while ProgramStatus uses MAX. The
                // values in one row can therefore come from different ToolSetup rows of the same
                // sequence.
                sb.Append(
                    ",MIN(TS.NodeName) AS NodeName\r\n" +
                    ",MIN(TS.ProcessTimeInSeconds) AS ProcessTimeInSeconds\r\n" +
                    ",MIN(TS.ProgramName) AS ProgramName\r\n" +
                    ",MIN(TS.CreationTime) AS CreationTime\r\n" +
                    ",MIN(TS.UpdateTime) AS UpdateTime\r\n" +
                    ",MIN(TS.ProgramID) AS ProgramID\r\n" +
                    ",MIN(TS.ProgramComment) AS ProgramComment\r\n" +
                    ",MAX(TS.ProgramStatus) AS ProgramStatus\r\n" +
                    "FROM\r\n" +
                    "    ( ( (\r\n" +
                    "    (\r\n" +
                    "    SELECT\r\n" +
                    "         CA.ComponentID AS ComponentID\r\n" +
                    "        ,CA.Name AS Name\r\n" +
                    "        ,CA.Type AS Type\r\n" +
                    "        ,CA.ParentID AS ParentID\r\n" +
                    "        ,CB.Name AS ParentName\r\n" +
                    "    FROM\r\n" +
                    "        (SELECT ComponentID,Name,Type,ParentID From Components where ComponentID IN ({0}) {1}) AS CA\r\n" +
                    "        LEFT JOIN Components AS CB ON CA.ParentID=CB.ComponentID\r\n" +
                    "    {2}\r\n" +
                    "    )  AS CX \r\n" +
                    "    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )\r\n" +
                    "    INNER JOIN {4} AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)\r\n" +
                    "    INNER JOIN {5} AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)\r\n");

                // Same OR handling and brace escaping as the other branch; the WHERE has to come
                // before the GROUP BY added next.
                if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
                {
                    tablenames.Clear();
                    tablenames["ToolSetup"] = "TS";
                    tablenames["PartProcessing"] = "PP";
                    tablenames["ProcessInstance"] = "PI";
                    tablenames["Components"] = "CX";
                    string where = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tablenames, ComponentsConst.ServerType.SqlServer);
                    if (where.Length > 0)
                    {
                        sb.Append("WHERE");
                        sb.Append(where.Replace("{", "{{").Replace("}", "}}"));
                    }
                }

                // The GROUP BY lists every non-aggregated column of the SELECT, which SQL Server
                // requires for the grouped query to run.
                sb.Append(
                    "\r\n" +
                    "GROUP BY\r\n" +
                    " CX.ComponentID\r\n" +
                    ",CX.Name\r\n" +
                    ",CX.Type\r\n" +
                    ",CX.ParentID\r\n" +
                    ",CX.ParentName\r\n" +
                    ",PI.ProcessID\r\n" +
                    ",PI.InstanceName\r\n" +
                    ",PP.SequenceID\r\n" +
                    ",PP.Category\r\n" +
                    ",PP.MachineName\r\n" +
                    ",PP.ProcessName\r\n" +
                    ",PP.AssySetupName\r\n");
            }
            // Fills the placeholders: 0 is the component ID subquery, 1 the component filter with
            // the SM exclusion, 2 is empty, and 3 to 5 are the table names or filtered subqueries
            // for PI, PP and TS.
            SQLText = string.Format(
                  sb.ToString(),
                                    whereComponentsFormula3Dim,                     // 0
                                    subWhere,                                       // 1
                                    fromFormula2Dim,                                // 2
                                    fromFormula3Dim,  // 3
                                    fromFormula4Dim,   // 4
                                    fromFormula5Dim   // 5
                                    );
            // The reader returns the rows built above; the columns depend on which branch was
            // taken.
            return _accessor.Select(SQLText);
        }

        public VSDDDataReader GetPIList(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, BendingFlg bendingFlg)
        {
            // Forwards to the overload that takes a disable-processing status, passing
            // AvailabilitySettingOff.
            return GetPIList(rootCond, compIDs, bCurrentOnly, bendingFlg, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }
  #endregion
  #region プライベートメソッド
  #endregion
    }
}
