/*
 * Builds Access SQL text that lists bending process data for components, joining Components,
 * ProcessInstance, PartProcessing and ToolSetup, runs it through _accessor.Select and hands back
 * the resulting VSDDDataReader. Search conditions from a PISearchConditionRoot are rendered per
 * table by PIOperatorUtil.GetWhereFromPIConditions, using a dictionary that maps each table name
 * to the alias the fragment should use. The fragments are then reshaped, by stripping or renaming
 * qualifiers, and spliced into a String.Format template. A DisableProcessingStatus decides whether
 * disabled programs or disabled components are filtered out, and the shorter overloads pass
 * AvailabilitySettingOff. The only shared state the methods touch is _accessor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// MDBの処理模様I/Oコンポーネント
    /// </summary>
    public partial class MdbPIOperator : IDbPIOperator, IDbHandling
    {
        /// <summary>
        /// 処理模様データリストを返す
        /// </summary>
        /// <param name="rootCond"></param>
        /// <param name="compIDs"></param>
        /// <param name="bCurrentOnly"></param>
        /// <param name="bendingFlg"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIList(
              PISearchConditionRoot rootCond,
              string compIDs,
              bool bCurrentOnly,
              Fenvilin.VSDD.Components.ProcessInformation.BendingFlg bendingFlg,
              Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // Each fragment stays empty when the conditions hold nothing for its table, and every
            // later branch tests Length to choose between a bare table name and a filtered
            // subquery.
            string wComp = "";
            string wAttr = "";
            string wPI = "";
            string wPP = "";
            string wTS = "";

            // One alias map is reused for every table section, so each section clears it and sets
            // only its own keys before calling the condition builder.
            Dictionary<string, string> reps = new Dictionary<string, string>();

            ////////////////////////////
            //Komponent
            ////////////////////////////
            string SQL_Component_IDList = compIDs;
            reps.Clear();
            // Both the plain and the _forBEND component keys map to CZ, so conditions of either
            // kind come out qualified as CZ. and can be stripped in a single pass.
            reps["Components"] = "CZ"; reps["Components_forBEND"] = "CZ";
            wComp = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps);
            if (wComp.Length > 0)
            {
                // The fragment lands in {1}, inside "SELECT ... From Components where ...", which
                // has no alias, so CZ. must go; that select reads the raw table, whose column is
                // LastWriteTime (the other query aliases it as UpdateTime), hence the rename; e.g.
                // CZ.UpdateTime becomes LastWriteTime.
                wComp = wComp.Replace("CZ.", " ")
                    .Replace("UpdateTime", "LastWriteTime");
                // The leading AND is needed because {1} directly follows "ComponentID IN ({0})" in
                // the innermost component select.
                wComp = " AND " + wComp;
            }

            ////////////////////////////
            //Mittel
            ////////////////////////////
            reps.Clear();
            reps["Attributes"] = "CX";
            wAttr = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps);
            if (wAttr.Length > 0)
            {
                // Attribute conditions are kept as bare column names and are only used later, when
                // they are appended to the outer WHERE clause of the joined query.
                wAttr = wAttr.Replace("CX.", " ");
            }

            ////////////////////////////
            //Prozess
            ////////////////////////////
            reps.Clear();
            reps["ProcessInstance"] = "PI";
            // By default the plain table name is spliced into {3}; the template aliases it as PI
            // in either case, so a derived table can replace it without changing the join.
            string SQL_PI = "ProcessInstance";
            wPI = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps);
            if (wPI.Length > 0)
            {
                // The PI. qualifier is stripped because inside this subquery the alias PI does not
                // exist yet; with bCurrentOnly the row must also have CurrentInstanceFlg '1'.
                if (bCurrentOnly)
                {
                    SQL_PI = @"(
SELECT * FROM ProcessInstance WHERE " + wPI.Replace("PI.", " ") + @" AND CurrentInstanceFlg='1'
)";
                }
                else
                {
                    SQL_PI = @"(
SELECT * FROM ProcessInstance WHERE " + wPI.Replace("PI.", " ") + @"
)";
                }
            }
            else if (bCurrentOnly)
            {
                // With no process instance conditions, bCurrentOnly still needs a derived table,
                // because the flag filter has nowhere else to go.
                SQL_PI = @"(
SELECT * FROM ProcessInstance WHERE CurrentInstanceFlg='1'
)";
            }

            ////////////////////////////
            //Verfahren
            ////////////////////////////
            reps.Clear();
            reps["PartProcessing"] = "PP";
            // Defaults to the bare table for {4}; the ProcessType narrowing below is only built
            // when the conditions yield a PartProcessing fragment.
            string SQL_PP = "PartProcessing";
            wPP = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps, 0);
            if (wPP.Length > 0)
            {
                // Off drops rows whose ProcessType is RobotBending, NC keeps only those rows, and
                // any other flag value adds no ProcessType test.
                if (bendingFlg == BendingFlg.Off)
                {
                    SQL_PP = @"(
SELECT * FROM PartProcessing WHERE " + wPP.Replace("PP.", " ") + @" AND NOT (ProcessType = 'RobotBending')
)";
                }
                else if (bendingFlg == BendingFlg.NC)
                {
                    SQL_PP = @"(
SELECT * FROM PartProcessing WHERE " + wPP.Replace("PP.", " ") + @" AND ProcessType = 'RobotBending'
)";
                }
                else
                {
                    SQL_PP = @"(
SELECT * FROM PartProcessing WHERE " + wPP.Replace("PP.", " ") + @"
)";
                }
            }

            ////////////////////////////
            //Inhalt
            ////////////////////////////
            reps.Clear();
            reps["ToolSetup"] = "TS";
            // Same pattern as PartProcessing: a bare ToolSetup table in {5} unless the conditions
            // produce a fragment, which becomes a WHERE on an unaliased subquery.
            string SQL_TS = "ToolSetup";
            wTS = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps, 0);
            if (wTS.Length > 0)
            {
                SQL_TS = @"(
SELECT * FROM ToolSetup WHERE " + wTS.Replace("TS.", " ") + @"
)";
            }

            ////////////////////////////
            //gesamt
            ////////////////////////////

            StringBuilder sbSQL = new StringBuilder();
            // Placeholders: {0} component ID list, {1} extra component filter, {2} final WHERE,
            // {3}-{5} process instance, part processing and tool setup sources. The nested
            // parentheses around each JOIN follow Access SQL rules for several joins, and since
            // the text goes through String.Format, any literal brace added here must be doubled.
            sbSQL.Append(@"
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
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 4) AS MaterialName
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 3) AS Thickness
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 2) AS Material
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 5) AS [Open X]
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 6) AS [Open Y]
FROM
(
    ( ( (
    (
    SELECT
         CA.ComponentID AS ComponentID
        ,CA.Name AS Name
        ,CA.Type AS Type
        ,CA.Comment AS Comment
        ,CA.ParentID AS ParentID
        ,CA.DisableProcessing AS DisableProcessing
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 4) AS MaterialName
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 3) AS Thickness
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 2) AS Material
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 5) AS OpenX
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 6) AS OpenY
    FROM
        (SELECT ComponentID,Name,Type,Comment,ParentID,DisableProcessing From Components where ComponentID IN ({0}) {1}) AS CA
    )  AS CX 
    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN {4} AS PP ON CX.ComponentID = PP.ComponentID AND PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN {5} AS TS ON CX.ComponentID = TS.ComponentID AND PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
)
{2}
");

            // Stays empty unless the condition tree contains an OR; either way the code below
            // turns it into a WHERE clause that is never empty.
            string strComponentWhere = string.Empty;

            // 検索条件にORが含まれるかポイント
            if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
            {
                // With an OR present, the whole tree is also rendered once against the outer
                // aliases and applied to the joined rows. Components and Attributes both map to CX
                // because CX exposes the component columns and the attribute subquery columns.
                reps.Clear();
                reps["ToolSetup"] = "TS";
                reps["PartProcessing"] = "PP";
                reps["ProcessInstance"] = "PI";
                reps["Components"] = "CX";
                reps["Attributes"] = "CX";
                strComponentWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps);
            }

            if (strComponentWhere.Length > 0)
            {
                strComponentWhere = "WHERE " + strComponentWhere;

                // The attribute fragment is always ANDed onto the OR-aware clause when present,
                // since its columns live on CX at the outer level.
                if (wAttr.Length > 0)
                {
                    strComponentWhere += " AND " + wAttr;
                }

                // Keeps only Bending part processing, and drops SDD components unless SelsavikType
                // is 1; e.g. a Type of SDD with SelsavikType 0 is dropped, and an SDD-B row never
                // passes here, because the second branch tests SDD only.
                strComponentWhere += @" AND PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))";
            }
            else
            {
                // Without an OR clause the WHERE keyword is still emitted, because the bending
                // filter is always added; this guarantees the disable filter below can start with
                // AND.
                strComponentWhere = "WHERE ";

                if (wAttr.Length > 0)
                {
                    strComponentWhere += wAttr;
                    strComponentWhere += @" AND
PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))";
                }
                else
                {
                    strComponentWhere += @"
PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))";
                }
            }

            //ディスエーブル時、無効な処理模様を外す
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Appended after the template, which ends with {2}; it relies on {2} always
                // holding a WHERE clause, so it extends that clause.
                sbSQL.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }
            // Argument order must match the placeholders: compIDs is inserted into IN(...) as
            // given, so the caller supplies a list already in SQL literal form.
            string strSQL = String.Format(sbSQL.ToString(), SQL_Component_IDList, wComp,
                                          strComponentWhere, SQL_PI, SQL_PP, SQL_TS);
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// 指定のコンポーネントIDの処理模様リストを返す
        /// </summary>
        /// <param name="compIDs"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIListByComponentID(
              string compIDs
            )
        {
            // Passes AvailabilitySettingOff as the status; whether that removes disabled programs
            // is decided by ComDisableProcessing.IsRemoveDisableProcessing.
            return GetPIListByComponentID(compIDs, Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// 指定のコンポーネントIDの処理模様リストを返す
        /// </summary>
        /// <param name="compIDs"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIListByComponentID(
            string compIDs,
            Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus disableProcessingStatus
            )
        {

            StringBuilder sbSQL = new StringBuilder();
            // Same joined shape as GetPIList, with no search conditions and fixed tables. Unlike
            // GetPIList, the filter here also admits SDD-B components whose SelsavikType is 1.
            sbSQL.Append(@"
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
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 4) AS MaterialName
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 3) AS Thickness
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 2) AS Material
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 5) AS [Open X]
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 6) AS [Open Y]
FROM
(
    ( ( (
    (
    SELECT
         CA.ComponentID AS ComponentID
        ,CA.Name AS Name
        ,CA.Type AS Type
        ,CA.Comment AS Comment
        ,CA.ParentID AS ParentID
        ,CA.DisableProcessing AS DisableProcessing
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 4) AS MaterialName
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 3) AS Thickness
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 2) AS Material
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 5) AS OpenX
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 6) AS OpenY
    FROM
        (SELECT ComponentID,Name,Type,Comment,ParentID,DisableProcessing From Components where ComponentID IN ({0})) AS CA
    )  AS CX 
    INNER JOIN ProcessInstance AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN PartProcessing AS PP ON CX.ComponentID = PP.ComponentID AND PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN ToolSetup AS TS ON CX.ComponentID = TS.ComponentID AND PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
)
WHERE
PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR ((CX.Type = 'SDD' OR CX.Type = 'SDD-B') AND PP.SelsavikType = 1))
");

            //ディスエーブル時、無効な処理模様を外す
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sbSQL.Append(" AND (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled=0) ");
            }

            // Only {0} exists in this template, and compIDs is inserted verbatim into the IN list.
            string strSQL = String.Format(sbSQL.ToString(), compIDs);
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// 指定のプログラムIDの処理模様リストを返す
        /// </summary>
        /// <param name="programID"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIListByProgramID(
              string componentID,
              string programID
            )
        {
            // Passes AvailabilitySettingOff as the status, as the component ID overload does.
            return GetPIListByProgramID(componentID, programID, Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }
        /// <summary>
        /// 指定のプログラムIDの処理模様リストを返す
        /// </summary>
        /// <param name="programID"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIListByProgramID(
              string componentID,
              string programID,
              Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus disableProcessingStatus
            )
        {
            StringBuilder sbSQL = new StringBuilder();
            // Restricts to one component by equality ('{0}') and one ToolSetup program ('{1}');
            // this select list has no DisableProcessing column, unlike the other two bending
            // queries.
            sbSQL.Append(@"
SELECT
 CX.ComponentID
,CX.Name
,CX.Type
,CX.Comment
,CX.ParentID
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
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 4) AS MaterialName
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 3) AS Thickness
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 2) AS Material
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 5) AS [Open X]
,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CX.ComponentID AND SchemaAttributeNo = 6) AS [Open Y]
FROM
(
    ( ( (
    (
    SELECT
         CA.ComponentID AS ComponentID
        ,CA.Name AS Name
        ,CA.Type AS Type
        ,CA.Comment AS Comment
        ,CA.ParentID AS ParentID
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 4) AS MaterialName
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 3) AS Thickness
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 2) AS Material
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 5) AS OpenX
        ,(SELECT AttributeValue FROM Attributes WHERE OwnerID = CA.ComponentID AND SchemaAttributeNo = 6) AS OpenY
    FROM
        (SELECT ComponentID,Name,Type,Comment,ParentID From Components where ComponentID ='{0}') AS CA
    )  AS CX 
    INNER JOIN ProcessInstance AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN PartProcessing AS PP ON CX.ComponentID = PP.ComponentID AND PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN ToolSetup AS TS ON CX.ComponentID = TS.ComponentID AND PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
)
WHERE
PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR ((CX.Type = 'SDD' OR CX.Type = 'SDD-B') AND PP.SelsavikType = 1)) AND
TS.ProgramID='{1}'
");

            //ディスエーブル時、無効な処理模様を外す
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Appended after the fixed WHERE, so it ANDs onto the ProgramID test.
                sbSQL.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }
            // Single quotes are doubled because both values sit inside quoted literals; a null
            // argument is formatted by String.Format as an empty string, so it compares against
            // ''.
            string strSQL = String.Format(sbSQL.ToString(),
                componentID == null ? null : componentID.Replace("'", "''"),
                programID == null ? null : programID.Replace("'", "''"));
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// Lists the leaf components found under the given parents through ComponentPaths, one row
        /// per component and process instance (DISTINCT), with values read from Attributes by
        /// schema number. Process instance conditions and the current-only flag go into the LEFT
        /// JOIN's ON clause, component conditions go into an outer WHERE, and a non-Off status
        /// drops disabled BEND and SDDBEND components.
        /// </summary>
        public VSDDDataReader GetPIList_CompAndProcInstance(
            PISearchConditionRoot rootCond,
            string strIdList,
            bool CurrentOnlyFlg,
            Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus disableProcessingStatus
            )
        {

            StringBuilder sbSQL = new StringBuilder();

            // Placeholders: {0} parent filter, {1}/{2} process instance join extras, {3} outer
            // WHERE, {4}/{5} BEND and SDDBEND type tests. Because {1} and {2} sit in the ON clause
            // of a LEFT JOIN, a component with no matching instance still yields a row with null
            // PI columns, whereas a WHERE placement would drop it.
            sbSQL.Append(@"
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
MaterialCode,
SetupFlg,
OpenX AS [Open X],
OpenY AS [Open Y],
SelsavikType,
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
            LEFT  JOIN ProcessInstance PI ON ( CC.ComponentID = PI.ComponentID {1} {2}) )
            LEFT  JOIN PartProcessing PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID )
          WHERE  {0}
          AND    
            (
                ( CC.Type IN ('SM', 'SEM') AND PP.Category = 'Bending' )
                OR
                CC.Type = 'SDD'
                OR 
                {4} 
                OR 
                {5}
            ) 
        ) AS CZ
)
{3}
");

            //結合されたSQL条件文作成
            string strComponent = null;

            //コンポーネントの条件でフィルターする。
            strComponent = string.Format(" CP.ParentID IN ( {0} ) ", strIdList);

            // 最新のみに絞る
            string strProcessInstanceCurrent = string.Empty;
            // Goes into the ON clause as {2}, so non-current instances become null PI columns
            // rather than removing the component.
            if (CurrentOnlyFlg)
            {
                strProcessInstanceCurrent = " AND CurrentInstanceFlg = '1' ";
            }

            Dictionary<string, string> reps = new Dictionary<string, string>();

            //処理模様上の検索条件でフィルターする。
            reps.Clear();
            // The fragment is placed inside the join's ON clause, so its PI. qualifier is stripped
            // and it is prefixed with AND to follow the ComponentID equality.
            reps["ProcessInstance"] = "PI";
            string strProcessInstanceCondition = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps, 0);
            if (strProcessInstanceCondition.Length > 0)
            {
                strProcessInstanceCondition = " AND " + strProcessInstanceCondition.Replace("PI.", " ");
            }

            //コンポーネント上の検索条件でフィルターする。
            reps = new Dictionary<string, string>();
            reps.Clear();
            // Attribute conditions are aliased Zn and component conditions CC, and both qualifiers
            // are stripped. The outer WHERE runs over the CZ derived table, whose columns include
            // the attribute values under names such as MaterialName and Thickness.
            reps["Components"] = "CC"; reps["Attributes"] = "Zn"; reps["Attributes_forBEND"] = "Zn"; reps["Components_forBEND"] = "CC";
            string strComponentCondition = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref reps, 0);
            if (strComponentCondition.Length > 0)
            {
                strComponentCondition = " WHERE " + strComponentCondition.Replace("Zn.", " ").Replace("CC.", " ");
                // Mid(Type, 1, 7) takes the first seven characters, so a type starting with
                // SDDBEND survives only when its SelsavikType attribute is the text '1'; other
                // types pass unchanged.
                strComponentCondition += " AND (NOT(Mid(Type, 1, 7) = 'SDDBEND')  OR  (SelsavikType = '1' AND Mid(Type, 1, 7) = 'SDDBEND'))";
            }
            else
            {
                // With no component conditions the WHERE holds only the SDDBEND test, so an OR
                // without parentheses is enough here.
                strComponentCondition = " WHERE NOT(Mid(Type, 1, 7) = 'SDDBEND')  OR  (SelsavikType = '1' AND Mid(Type, 1, 7) = 'SDDBEND')";
            }

            //ディスエーブルで機能検索条件を構築します。
            string strBendDisableProcessing = " Mid(CC.Type, 1, 4) = 'BEND' ";
            // By default any type starting with BEND or SDDBEND passes the inner type filter,
            // disabled or not.
            string strSddBendDisableProcessing = " Mid(CC.Type, 1, 7) = 'SDDBEND' ";
            // This test compares the status with AvailabilitySettingOff directly instead of
            // calling IsRemoveDisableProcessing. Any other status keeps BEND and SDDBEND
            // components only when DisableProcessing is 0 or null.
            if (Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff != disableProcessingStatus)
            {
                //ディスエーブルコンポーネントを外す
                strBendDisableProcessing = @"(Mid(CC.Type, 1, 4) = 'BEND' AND (CC.DisableProcessing=0 OR CC.DisableProcessing IS NULL))";

                //ディスエーブルコンポーネントは外す
                strSddBendDisableProcessing = @"( Mid(CC.Type, 1, 7) = 'SDDBEND' AND (CC.DisableProcessing=0 OR CC.DisableProcessing IS NULL))";
            }


            // The argument order must match placeholders {0} to {5} in the template above.
            string strSQL = string.Format(sbSQL.ToString(), 
                strComponent, 
                strProcessInstanceCondition, 
                strProcessInstanceCurrent, 
                strComponentCondition, 
                strBendDisableProcessing,
                strSddBendDisableProcessing
                );

            return _accessor.Select(strSQL);
        }
    }
}
