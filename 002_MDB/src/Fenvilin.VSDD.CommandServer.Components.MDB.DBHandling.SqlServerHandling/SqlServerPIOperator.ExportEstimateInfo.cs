/*
 * Builds and runs SQL Server queries that list components with their process instances, part
 * processing steps and tool setups, for bending data and for estimate export. Search conditions
 * from a PISearchConditionRoot become WHERE fragments via PIOperatorUtil.GetWhereFromPIConditions.
 * Each query section passes it a table-to-alias map chosen for that section, and the results are
 * spliced into fixed SQL templates with string.Format. For large id lists, InsertIdToTmpTable
 * fills the session temp table #GETBENDINGTMP first. The six-argument GetBendingDataList with
 * isLargeData set then reads ids from that table instead of a literal list. All statements are
 * executed through _accessor.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Fenvilin.VSDD.CommandServer.MDB;
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.Components.ProcessInformation;
    using Fenvilin.VSDD.Shell.PISearchConditions;
    using log4net;
    using System.Reflection;
    

    /// <summary>
    /// The sql server pi operator
    /// </summary>
    public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
    {
        /// <summary>
        /// Class-wide logger named after the declaring type, resolved through reflection on the
        /// current method.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the bending data list.
        /// </summary>
        /// <param name="rootCond">The root cond.</param>
        /// <param name="compIDs">The component id list.</param>
        /// <param name="bCurrentOnly">if set to <c>true</c> [b current only].</param>
        /// <param name="bendingFlg">The bending FLG.</param>
        /// <param name="disableProcessingStatus">The disable processing status.</param>
        /// <param name="isLargeData">if set to <c>true</c> the ids are read from the temporary table.</param>
        /// <returns></returns>
        public VSDDDataReader GetBendingDataList(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, BendingFlg bendingFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus, bool isLargeData)
        {
            // One map is reused for every section and cleared before each refill, so aliases set
            // for one table group are never passed into the next GetWhereFromPIConditions call.
            Dictionary<string, string> whereClmnToAlias = new Dictionary<string, string>();
            
            //---------------
            // sub query
            //---------------
            string strIdList = compIDs;
            // With isLargeData the ids come from #GETBENDINGTMP, which InsertIdToTmpTable creates;
            // it must have run earlier in the same SQL Server session, since a local temp table is
            // visible only there.
            if (isLargeData)
            {
                // This subquery is spliced into "ComponentID IN ({0})", so the query reads the ids
                // from the temp table rather than from compIDs.
                strIdList = "SELECT ComponentID FROM #GETBENDINGTMP";
            }

            // Components   where component-search condition
            whereClmnToAlias.Clear();
            whereClmnToAlias["Components"] = "CZ";
            whereClmnToAlias["Components_forBEND"] = "CZ";
            // Both component keys map to CZ, and the prefix is stripped below because the
            // condition runs inside the inner Components select, where columns are unqualified.
            string strComponentsQryClmn = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, ComponentsConst.ServerType.SqlServer);
            if (strComponentsQryClmn.Length > 0)
            {
                // Components stores the modified time as LastWriteTime, so an UpdateTime condition
                // is renamed to that column; the result follows the IN list, hence the leading
                // AND.
                strComponentsQryClmn = strComponentsQryClmn.Replace("CZ.", " ").Replace("UpdateTime", "LastWriteTime");
                strComponentsQryClmn = " AND " + strComponentsQryClmn;
            }

            // Attributes   where attribute-search condition
            whereClmnToAlias.Clear();
            whereClmnToAlias["Attributes"] = "CX";
            // Attribute conditions are applied as a WHERE on the derived table CA (placeholder
            // {2}), filtering the selected components after the id and component filters.
            string strAttributeQryClmn = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, ComponentsConst.ServerType.SqlServer);
            if (strAttributeQryClmn.Length > 0)
            {
                strAttributeQryClmn = strAttributeQryClmn.Replace("CX.", " ");
                strAttributeQryClmn = " WHERE " + strAttributeQryClmn;
            }

            // ProcessInstance  where condition    PIに対する検索条件
            whereClmnToAlias.Clear();
            whereClmnToAlias["ProcessInstance"] = "PI";
            string strPIWhere = "ProcessInstance";
            string strPIQryClmn = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, ComponentsConst.ServerType.SqlServer);
            // The ProcessInstance source becomes a filtered subquery when there are conditions or
            // bCurrentOnly is set. For example, no conditions with bCurrentOnly true gives only
            // rows where CurrentInstanceFlg='1'; no conditions with bCurrentOnly false leaves the
            // bare table name.
            if (strPIQryClmn.Length > 0)
            {
                if (bCurrentOnly)
                {
                    strPIWhere = "(\r\nSELECT * FROM ProcessInstance WHERE " + strPIQryClmn.Replace("PI.", " ") + " AND CurrentInstanceFlg='1'\r\n)";
                }
                else
                {
                    strPIWhere = "(\r\nSELECT * FROM ProcessInstance WHERE " + strPIQryClmn.Replace("PI.", " ") + "\r\n)";
                }
            }
            else if (bCurrentOnly)
            {
                strPIWhere = "(\r\nSELECT * FROM ProcessInstance WHERE CurrentInstanceFlg='1'\r\n)";
            }

            // PartProcessing   where condition    PPに対する検索条件
            whereClmnToAlias.Clear();
            whereClmnToAlias["PartProcessing"] = "PP";
            string strPPWhere = "PartProcessing";
            // PartProcessing and ToolSetup use the overload with an extra 0 argument; as with
            // ProcessInstance, a non-empty result wraps the table in a filtered subquery with the
            // alias prefix removed.
            string strPPQryClmn = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, 0, ComponentsConst.ServerType.SqlServer);
            if (strPPQryClmn.Length > 0)
            {
                strPPWhere = "(\r\nSELECT * FROM PartProcessing WHERE " + strPPQryClmn.Replace("PP.", " ") + "\r\n)";
            }

            // ToolSetup  where condition  TSに対する検索条件
            whereClmnToAlias.Clear();
            whereClmnToAlias["ToolSetup"] = "TS";
            string strTSWhere = "ToolSetup";
            string strTSQryClmn = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, 0, ComponentsConst.ServerType.SqlServer);
            if (strTSQryClmn.Length > 0)
            {
                strTSWhere = "(\r\nSELECT * FROM ToolSetup WHERE " + strTSQryClmn.Replace("TS.", " ") + "\r\n)";
            }

            //---------------
            // main-query
            //---------------
            var sb = new StringBuilder();
            // Template placeholders are {0} id list, {1} component filter, {2} attribute WHERE,
            // {3} ProcessInstance source, {4} PartProcessing source, {5} ToolSetup source. The
            // inner joins keep only components that have an instance, a processing step and a
            // matching tool setup. Literal '' columns keep the reader's column set fixed.
            sb.Append(@"
SELECT
 CX.ComponentID
,CX.Name
,CX.Type
,CX.Comment
,CX.ParentID
,CX.DisableProcessing
,PI.ProcessID
,PI.InstanceName
,PI.InstanceComment
,PI.CurrentInstanceFlg
,PP.SequenceID
,PP.Category
,PP.ProcessComment
,PP.MachineName
,PP.ProcessType
,PP.ProcessName
,PP.SelsavikType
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
,TS.ProgramComment
,TS.MaterialCode
,TS.SetupFlg
,TS.Line
,TS.Obverse
,TS.RotationAngle
,'' AS DirectModeType
,'' AS ComponentAdditionalID
,CX.MaterialName AS MaterialName
,CX.Thickness AS Thickness
,CX.Material AS Material
,CX.OpenX AS [Open X]
,CX.OpenY AS [Open Y]
,CASE WHEN TS.ProgramDisabled IS NULL THEN 0 ELSE TS.ProgramDisabled END AS ProgramDisabled
,CX.NumberReferenced AS NumberOfReference
,CX.Type AS TypeDetail
FROM
    ( ( (
    (
(
SELECT *
FROM
    (SELECT
        *
    FROM
        Components where ComponentID IN ({0}) {1}
    ) AS CA
{2}
)  AS CX 
    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN {4} AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN {5} AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
)
");
            string whereCluase = string.Empty;
            // Only when hasOrCondition is true is the whole condition rendered again over every
            // table alias and applied to the joined rows; Attributes columns are read through CX
            // because CX carries the component columns.
            if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
            {
                // all tables  where condition
                whereClmnToAlias.Clear();
                whereClmnToAlias["ToolSetup"] = "TS";
                whereClmnToAlias["PartProcessing"] = "PP";
                whereClmnToAlias["ProcessInstance"] = "PI";
                whereClmnToAlias["Components"] = "CX";
                whereClmnToAlias["Attributes"] = "CX";
                whereCluase = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, ComponentsConst.ServerType.SqlServer);
            }

            if (whereCluase.Length > 0)
            {
                sb.Append("WHERE ");
                // The condition is appended to the format template itself, so braces are doubled;
                // otherwise string.Format would read them as placeholders or throw.
                sb.Append(whereCluase.Replace("{", "{{").Replace("}", "}}"));
                // Keeps only Bending steps. Types other than SDD and SDD-B always pass, SDD passes
                // only when PP.SelsavikType = 1, and SDD-B never passes, since it fails both sides
                // of the OR.
                sb.Append(" AND PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))");
            }
            else
            {
                sb.Append("WHERE ");
                sb.Append("PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))");
            }

            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // A NULL ProgramDisabled counts as enabled, matching the CASE in the select list
                // that reports NULL as 0.
                sb.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }

            // Only the template goes through formatting, so the argument strings are inserted
            // unchanged. The id list must already be valid SQL inside IN(...), either quoted
            // literals or a subquery.
            string strSQL = string.Format(sb.ToString(),
                strIdList, strComponentsQryClmn, strAttributeQryClmn, strPIWhere, strPPWhere, strTSWhere);
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// Gets the bending SQL STR.
        /// </summary>
        /// <param name="rootCond">The root cond.</param>
        /// <param name="strIdList">The string id list.</param>
        /// <param name="CurrentOnlyFlg">if set to <c>true</c> [current only FLG].</param>
        /// <param name="disableProcessingStatus">The disable processing status.</param>
        /// <param name="bInsertToTmp">if set to <c>true</c> [b insert to temporary].</param>
        /// <returns></returns>
        private string GetBendingSqlStr(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus, bool bInsertToTmp)
        {
            StringBuilder sb = new StringBuilder();
            // In temp-table mode the same query only collects distinct ComponentIDs into
            // #GETBENDINGTMP. Within one session, CREATE TABLE fails while that table still
            // exists.
            if (bInsertToTmp)
            {
                sb.AppendLine("CREATE TABLE #GETBENDINGTMP (ComponentID NVARCHAR(36) NOT NULL );")
                    .AppendLine("INSERT INTO #GETBENDINGTMP ")
                    .AppendLine("SELECT DISTINCT ")
                    .AppendLine("    CZ.ComponentID ");
            }
            else
            {
                sb.AppendLine("SELECT DISTINCT ")
                    .AppendLine("    CZ.ComponentID, CZ.Name, CZ.Type, CZ.ParentID, CZ.CreationTime, CZ.UpdateTime, CZ.Comment, CZ.withBMF, CZ.RelatedID, CZ.DisableProcessing, CZ.MachineName AS MachineName, CZ.ProcessTimeInSeconds AS ProcessTimeInSeconds, CZ.ProcessStatus AS ProcessStatus, CZ.LayoutName AS LayoutName, CZ.PunchName AS PunchName, CZ.DieName AS DieName, CZ.SetupNumber AS SetupNumber, CZ.DirectModeType AS DirectModeType, CZ.MaterialName AS MaterialName, CZ.Thickness AS Thickness, CZ.Material AS Material, CZ.MaterialCode AS MaterialCode, CZ.SetupFlg AS SetupFlg, CZ.OpenX AS [Open X], CZ.OpenY AS [Open Y], CZ.SelsavikType AS SelsavikType, CZ.ProcessID, CZ.InstanceName, CZ.CurrentInstanceFlg, CZ.Type AS TypeDetail, CZ.ProcessName AS ProcessName, CZ.Category AS Category ");
            }
            // Inner query CZ joins each component to its path nodes, then left-joins instances and
            // steps. Placeholders are {0} parent filter, {1}/{2} instance filters in the ON
            // clause, {3} outer WHERE, {4}/{5} BEND and SDDBEND type tests. Filtering instances in
            // the ON clause keeps a component that has no match, with NULL instance columns.
            sb.AppendLine("FROM ")
            .AppendLine("    ( ")
            .AppendLine("        SELECT ")
            .AppendLine("            CC.ComponentID, CC.Name, CC.Type, CC.ParentID, CC.CreationTime, CC.LastWriteTime AS UpdateTime, CC.Comment, CC.withBMF, CC.RelatedID, CC.DisableProcessing, PI.ProcessID, PI.InstanceName, PI.CurrentInstanceFlg, CC.MachineName AS MachineName, CC.ProcessTimeInSeconds AS ProcessTimeInSeconds, CC.ProcessStatus AS ProcessStatus, CC.LayoutName AS LayoutName, CC.PunchName AS PunchName, CC.DieName AS DieName, CC.SetupNumber AS SetupNumber, CC.DirectModeType AS DirectModeType, CC.MaterialName AS MaterialName, CC.Thickness AS Thickness, CC.Material AS Material, CC.MaterialCode AS MaterialCode, CC.SetupFlg AS SetupFlg, CC.OpenX AS OpenX, CC.OpenY AS OpenY, CC.SelsavikType AS SelsavikType, PP.ProcessName AS ProcessName, PP.Category AS Category ")
            .AppendLine("        From ")
            .AppendLine("            ( ")
            .AppendLine("                ( ")
            .AppendLine("                    ( ")
            .AppendLine("                        ( ")
            .AppendLine("                            Components CC ")
            .AppendLine("                            INNER JOIN ComponentPaths PC ON  CC.ComponentID = PC.LeafID ")
            .AppendLine("                        ) ")
            .AppendLine("                        INNER JOIN Components CP ON  PC.NodeID = CP.ComponentID ")
            .AppendLine("                    ) ")
            .AppendLine("                    LEFT JOIN ProcessInstance PI ON  ( CC.ComponentID = PI.ComponentID {1} {2} ) ")
            .AppendLine("                ) ")
            .AppendLine("                LEFT JOIN PartProcessing PP ON  PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID ")
            .AppendLine("            ) ")
            .AppendLine("        WHERE ")
            .AppendLine("            {0} ")
            .AppendLine("        AND ( ")
            .AppendLine("                ( ( CC.Type = 'SM' OR  CC.Type = 'SEM' ) AND PP.Category = 'Bending' ) ")
            .AppendLine("                OR  CC.Type = 'SDD' ")
            .AppendLine("                OR  {4} ")
            .AppendLine("                OR  {5} ")
            .AppendLine("            ) ")
            .AppendLine("    ) AS CZ  ")
            .AppendLine("{3} ");

            string strWhere1 = null;
            // Selects components whose path, through ComponentPaths, contains a node whose
            // ParentID is in the list, not only direct children.
            strWhere1 = string.Format(" CP.ParentID IN ( {0} ) ", strIdList);

            string strCurrentOnlyWHERE = string.Empty;
            if (CurrentOnlyFlg)
            {
                // Placed in the ProcessInstance ON clause, so non-current instances become NULL
                // rows instead of removing the component.
                strCurrentOnlyWHERE = " AND CurrentInstanceFlg = '1' ";
            }


            // ProcessInstance  where condition    PIに対する検索条件
            var whereClmnToAlias = new Dictionary<string, string>();

            whereClmnToAlias.Clear();
            whereClmnToAlias["ProcessInstance"] = "PI";
            string strWhere2 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, 0, ComponentsConst.ServerType.SqlServer);
            if (strWhere2.Length > 0)
            {
                // The PI prefix is stripped like the other sections and the fragment is appended
                // after the join key inside the ON clause.
                strWhere2 = " AND " + strWhere2.Replace("PI.", " ");
            }

            whereClmnToAlias = new Dictionary<string, string>();

            whereClmnToAlias.Clear();
            whereClmnToAlias["Components"] = "CC";
            whereClmnToAlias["Attributes"] = "Zn";
            whereClmnToAlias["Attributes_forBEND"] = "Zn";
            whereClmnToAlias["Components_forBEND"] = "CC";

            // Component and attribute conditions run on the outer CZ rows, whose columns are
            // unqualified, so both the CC and Zn prefixes are removed.
            string strWhere4 = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref whereClmnToAlias, 0, ComponentsConst.ServerType.SqlServer);
            if (strWhere4.Length > 0)
            {
                strWhere4 = " WHERE " + strWhere4.Replace("Zn.", " ").Replace("CC.", " ");
                // Adds the SDDBEND rule. For example, Type 'SDDBEND2' with SelsavikType '0' is
                // dropped, while any type not starting with SDDBEND passes.
                strWhere4 += " AND (NOT(CZ.Type LIKE 'SDDBEND%')  OR  (SelsavikType = '1' AND CZ.Type LIKE 'SDDBEND%'))";
            }
            else
            {
                // Without other conditions the rule is the whole WHERE. Its single OR needs no
                // outer parentheses because nothing else is joined to it.
                strWhere4 = " WHERE NOT(CZ.Type LIKE 'SDDBEND%')  OR  (SelsavikType = '1' AND CZ.Type LIKE 'SDDBEND%')";
            }

            string strSqlMain = " CC.Type LIKE 'BEND%' ";
            string strSqlMainSDD = " CC.Type LIKE 'SDDBEND%'";

            // Unless the setting is AvailabilitySettingOff, BEND and SDDBEND components pass only
            // when DisableProcessing is 0 or NULL. The SM, SEM and SDD branches of the type test
            // are not affected by this setting.
            if (ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff != disableProcessingStatus)
            {
                strSqlMain = " (CC.Type LIKE 'BEND%' AND (CC.DisableProcessing=0 OR cc.DisableProcessing IS NULL)) ";
                strSqlMainSDD = " (CC.Type LIKE 'SDDBEND%' AND (CC.DisableProcessing=0 OR cc.DisableProcessing IS NULL)) ";
            }

            // Argument order matches the template: strWhere1 {0}, strWhere2 {1},
            // strCurrentOnlyWHERE {2}, strWhere4 {3}, strSqlMain {4}, strSqlMainSDD {5}.
            return string.Format(sb.ToString(), strWhere1, strWhere2, strCurrentOnlyWHERE, strWhere4, strSqlMain, strSqlMainSDD);
        }

        /// <summary>
        /// Inserts the string id list to temporary table.
        /// </summary>
        /// <param name="rootCond">The root cond.</param>
        /// <param name="strIdList">The string id list.</param>
        /// <param name="CurrentOnlyFlg">if set to <c>true</c> [current only FLG].</param>
        /// <param name="disableProcessingStatus">The disable processing status.</param>
        public void InsertIdToTmpTable(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            //---------------
            // main-query
            //---------------
            var strSQL = GetBendingSqlStr(rootCond, strIdList, CurrentOnlyFlg, disableProcessingStatus, true);
            // Runs the CREATE TABLE and INSERT batch; GetBendingDataList with isLargeData reads
            // the ids it stores.
            _accessor.Insert(strSQL);
        }

        /// <summary>
        /// Gets the bending data list.
        /// </summary>
        /// <param name="rootCond">The root cond.</param>
        /// <param name="strIdList">The string id list.</param>
        /// <param name="CurrentOnlyFlg">if set to <c>true</c> [current only FLG].</param>
        /// <param name="disableProcessingStatus">The disable processing status.</param>
        /// <returns></returns>
        public VSDDDataReader GetBendingDataList(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            //---------------
            // main-query
            //---------------
            var strSQL = GetBendingSqlStr(rootCond, strIdList, CurrentOnlyFlg, disableProcessingStatus, false);

            // Same filters as the temp-table mode but returns the full CZ columns, with OpenX and
            // OpenY renamed to bracketed names containing spaces.
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// Gets the by find condition help.
        /// </summary>
        /// <param name="stringIdList">The string id list.</param>
        /// <returns>VSDDDataReader.</returns>
        public VSDDDataReader PIListComponentSearchNoAttr(string stringIdList)
        {
            var sb = new StringBuilder();

            // The id list fills {0} four times, restricting every joined table before the joins.
            // The left join adds program documents of the listed types whose names end in NCD. A
            // tool setup with several such documents yields several rows, ordered by descending
            // document type.
            sb.Append(@"
                     SELECT
                     CP.ComponentID
                     ,CP.Name
                     ,CP.Type
                     ,CP.ParentID
					 ,CP.Comment AS Comment
					 ,CP.CreationTime AS CreationTime_CX
					 ,CP.LastWriteTime AS LastWriteTime_CX
					 ,CP.MaterialName AS MaterialName
                     ,PI.ProcessID
                     ,PI.InstanceName
                     ,PP.SequenceID
                     ,PP.Category
                     ,PP.MachineName
                     ,PP.ProcessType
                     ,PP.ProcessName
                     ,TS.NodeName
                     ,TS.ProcessTimeInSeconds
                     ,TS.LayoutName
                     ,TS.ProgramName
                     ,TS.ProgramID
                     ,TS.AssignmentAngle
                     ,CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName
                     ,TS.Line
                     ,PD.Type AS ProgDocType
                     ,TS.Obverse
                     ,TS.RotationAngle
                     ,TS.ProgramDisabled
                     ,TS.ProgramStatus
                     FROM
                     ( ( ( (
                     (SELECT * FROM Components WHERE ComponentID IN ({0}) ) AS CP
                     INNER JOIN (SELECT * FROM ProcessInstance WHERE ComponentID IN ({0})) AS PI ON CP.ComponentID=PI.ComponentID )
                     INNER JOIN (SELECT * FROM PartProcessing WHERE ComponentID IN ({0})) AS PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
                     INNER JOIN (SELECT * FROM ToolSetup WHERE ComponentID IN ({0}))      AS TS  ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )
                     LEFT  JOIN (SELECT * FROM Documents WHERE Type IN ('21000','22000','23000') AND Name LIKE '%NCD') AS PD ON TS.ProgramID=PD.OwnerID )
                     ORDER By PI.ProcessID, PP.SequenceID, TS.NodeName, PD.Type DESC
                     ");

            // Every {0} receives the same list, so it must be valid inside each of the four IN
            // clauses.
            var strSQL = string.Format(sb.ToString(), stringIdList);
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// Gets the by find condition help.
        /// </summary>
        /// <param name="stringIdList">The string id list.</param>
        /// <returns>VSDDDataReader.</returns>
        public VSDDDataReader PIListForExportEstimateInfo(string stringIdList)
        {
            var sb = new StringBuilder();

            // AssignmentName is the node name only for Blanking steps whose node is not '000',
            // otherwise NULL. Because the document type and name tests sit in the WHERE, tool
            // setups without a matching UTLX or BES document are dropped, so the left join behaves
            // like an inner join.
            sb.Append(@"
                           SELECT
                           CP.ComponentID
                           ,CP.Name
                           ,CP.Type
                           ,CP.ParentID
                           ,PI.ProcessID
                           ,PI.InstanceName
                           ,PP.SequenceID
                           ,PP.Category
                           ,PP.MachineName
                           ,PP.ProcessType
                           ,PP.ProcessName
                           ,TS.NodeName
                           ,TS.ProcessTimeInSeconds
                           ,TS.LayoutName
                           ,TS.ProgramName
                           ,TS.ProgramID
                           ,TS.AssignmentAngle
                           ,CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName
                           ,TS.Line
                           ,PD.Name AS DocumentName
                           ,PD.Type AS ProgDocType
                           ,TS.Obverse
                           ,TS.RotationAngle
                           ,TS.ProgramDisabled
                           ,TS.ProgramStatus
                           FROM
                           ( ( ( (
                           Components AS CP
                           INNER JOIN ProcessInstance AS PI ON CP.ComponentID=PI.ComponentID )
                           INNER JOIN PartProcessing AS PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
                           INNER JOIN ToolSetup AS TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )
                           LEFT  JOIN Documents AS PD ON TS.ProgramID=PD.OwnerID )
                           WHERE CP.ComponentID IN ({0})
                           AND
                           PD.Type IN ('21000','22000','23000','24060') AND (PD.Name LIKE '%UTLX' OR PD.Name LIKE '%BES') 
                           ORDER By PI.ProcessID, TS.NodeName, PD.Type DESC
                           "
                          );

            // The list is used once, in the outer WHERE on CP.ComponentID; rows are ordered by
            // process, then node name, then descending document type.
            var strSQL = string.Format(sb.ToString(), stringIdList);
            return _accessor.Select(strSQL);
        }

    }
}
