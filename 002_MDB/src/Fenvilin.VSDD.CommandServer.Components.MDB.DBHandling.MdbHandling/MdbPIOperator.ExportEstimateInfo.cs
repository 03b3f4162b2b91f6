/*
 * Builds Access SQL text for process-information searches and runs it through _accessor.Select,
 * returning the resulting VSDDDataReader to the caller. Each method fills a fixed query template
 * with String.Format, so any literal brace later added to a template must be doubled. Search
 * conditions become SQL fragments through PIOperatorUtil.GetWhereFromPIConditions, driven by a
 * dictionary that maps a table key to an alias; the dictionary is cleared and refilled before each
 * call. Alias prefixes are then stripped wherever a fragment lands inside an unaliased subquery.
 * The bending searches filter by a given ID list or by descendants found through ComponentPaths,
 * and the two list queries join tool setups to program documents.
 */
using System;
using System.Text;
using System.Collections.Generic;

#region using for log4net
using System.Reflection;
using log4net;
using log4net.Config;
#endregion using for log4net

using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.ComponentInformation;
using Fenvilin.VSDD.CommandServer.MDB;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// Operation on Access
    /// </summary>
    public partial class MdbPIOperator : IDbPIOperator, IDbHandling
    {
        #region private

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Properties


        #endregion Properties

        #region // Public Method //

        #region ProcessManagerタブ検索時に使用する処理情報検索方法

        /// <summary>
        /// get bending list
        /// </summary>
        /// <param name="rootCond"></param>
        /// <param name="compIDs"></param>
        /// <param name="bCurrentOnly"></param>
        /// <param name="bendingFlg"></param>
        /// <param name="disableProcessingStatus"></param>
        /// <param name="isLargeData"></param>
        /// <returns></returns>
        public VSDDDataReader GetBendingDataList(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, BendingFlg bendingFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus, bool isLargeData)
        {
            // Reused for every condition extraction below; each block clears it first, so only the
            // aliases set for that block reach GetWhereFromPIConditions.
            Dictionary<string, string> TblInfo = new Dictionary<string, string>();

            // Inserted verbatim into "ComponentID IN ({0})", so the caller must pass a
            // ready-to-use comma-separated ID list; no quoting or escaping is added here.
            string CompIDs = compIDs;

            // コンポーネントのKeyを"CZ"とする部分条件式
            TblInfo.Clear();
            // Both Components keys map to "CZ" so the returned fragment carries one known prefix
            // that the next lines can strip.
            TblInfo["Components"] = "CZ";
            TblInfo["Components_forBEND"] = "CZ";
            // An empty result means no component condition applies; the template slot {1} then
            // stays empty.
            string CompsWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo);
            if (CompsWhere.Length > 0)
            {
                // The prefix is replaced by a space because this fragment goes into the unaliased
                // "Components where ..." subquery, where "CZ." would not resolve.
                CompsWhere = CompsWhere.Replace("CZ.", " ").Replace("UpdateTime", "LastWriteTime");    // VbModelの検索条件のLastWriteTime対応
                // The leading AND lets the fragment follow "ComponentID IN (...)" directly in slot
                // {1}.
                CompsWhere = " AND " + CompsWhere;
            }

            // 属性のKeyを"CX"とする部分条件式
            TblInfo.Clear();
            TblInfo["Attributes"] = "CX";
            // Attribute conditions are not placed in a subquery; they are added later to the outer
            // WHERE, with the "CX." prefix removed.
            string AttrsWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo);
            if (AttrsWhere.Length > 0)
            {
                // Only the attribute fragment is rewritten here; its AND joining is decided when
                // the outer WHERE is assembled.
                AttrsWhere = AttrsWhere.Replace("CX.", " ");
            }

            // 処理情報のKeyを"PI"とする部分条件式
            TblInfo.Clear();
            // The ProcessInstance fragment is pushed into a derived table so it filters instances
            // before the join rather than after.
            TblInfo["ProcessInstance"] = "PI";

            // Stays the bare table name only when there are no instance conditions and
            // bCurrentOnly is false.
            string PIsTbl = "ProcessInstance";
            string PIsWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo);
            if (PIsWhere.Length > 0)
            {
                // With bCurrentOnly, the current-instance test is added to the same subquery so
                // the instance conditions and the flag both have to hold.
                if (bCurrentOnly)
                {
                    // For a fragment "PI.ProcessID = 3" this gives "SELECT * FROM ProcessInstance
                    // WHERE  ProcessID = 3 AND CurrentInstanceFlg='1'", wrapped in parentheses for
                    // slot {3}.
                    PIsTbl = "(\r\n" +
                             "SELECT * FROM ProcessInstance WHERE " + PIsWhere.Replace("PI.", " ") + " AND CurrentInstanceFlg='1'\r\n" +
                             ")";
                }
                else
                {
                    // Same derived table without the current-instance restriction.
                    PIsTbl = "(\r\n" +
                             "SELECT * FROM ProcessInstance WHERE " + PIsWhere.Replace("PI.", " ") + "\r\n" +
                             ")";
                }
            }
            else
            {
                // No instance conditions, but the current-only restriction still needs a derived
                // table.
                if (bCurrentOnly)
                {
                    PIsTbl = "(\r\n" +
                             "SELECT * FROM ProcessInstance WHERE CurrentInstanceFlg='1'\r\n" +
                             ")";
                }
            }

            // 加工情報Keyを"PP"とする部分条件式
            TblInfo.Clear();
            // PartProcessing conditions and the robot-bending choice are combined into one derived
            // table for slot {4}.
            TblInfo["PartProcessing"] = "PP";

            // Stays the bare table name only when there are no PP conditions and bendingFlg is
            // neither Normal nor OnlyRobot.
            string PPsTbl = "PartProcessing";
            // Unlike the component, attribute and instance extractions, this call passes an extra
            // 0, as does the ToolSetup one below.
            string PPsWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo, 0);
            if (PPsWhere.Length > 0)
            {
                // Normal drops rows whose ProcessType is 'RobotBending'; OnlyRobot keeps only
                // those; any other flag value applies no ProcessType filter.
                if (bendingFlg == BendingFlg.Normal)
                {
                    // The PP conditions and the robot exclusion both go inside the derived table,
                    // joined by AND.
                    PPsTbl = "(\r\n" +
                             "SELECT * FROM PartProcessing WHERE " + PPsWhere.Replace("PP.", " ") + " AND NOT (ProcessType = 'RobotBending')\r\n" +
                             ")";
                }
                else if (bendingFlg == BendingFlg.OnlyRobot)
                {
                    // Keeps only robot bending rows that also meet the PP conditions.
                    PPsTbl = "(\r\n" +
                             "SELECT * FROM PartProcessing WHERE " + PPsWhere.Replace("PP.", " ") + " AND ProcessType = 'RobotBending'\r\n" +
                             ")";
                }
                else
                {
                    // Any other bendingFlg value applies the PP conditions alone.
                    PPsTbl = "(\r\n" +
                             "SELECT * FROM PartProcessing WHERE " + PPsWhere.Replace("PP.", " ") + "\r\n" +
                             ")";
                }
            }
            else if (bendingFlg == BendingFlg.Normal)
            {
                // With no PP conditions, Normal still needs a derived table to exclude robot
                // bending.
                PPsTbl = "(\r\n" +
                         "SELECT * FROM PartProcessing WHERE NOT (ProcessType = 'RobotBending')\r\n" +
                         ")";
            }
            else if (bendingFlg == BendingFlg.OnlyRobot)
            {
                // With no PP conditions, OnlyRobot still needs a derived table to keep only robot
                // bending.
                PPsTbl = "(\r\n" +
                         "SELECT * FROM PartProcessing WHERE ProcessType = 'RobotBending'\r\n" +
                         ")";
            }

            // 工具段取りKeyを"TS"とする部分条件式
            TblInfo.Clear();
            // ToolSetup conditions are applied the same way, in a derived table used in slot {5}.
            TblInfo["ToolSetup"] = "TS";

            // Remains the plain table when no ToolSetup condition exists.
            string TSsTbl = "ToolSetup";
            string TSsWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo, 0);
            if (TSsWhere.Length > 0)
            {
                // "TS." is replaced by a space because inside the derived table the columns are
                // unprefixed.
                TSsTbl = "(\r\n" +
                         "SELECT * FROM ToolSetup WHERE " + TSsWhere.Replace("TS.", " ") + "\r\n" +
                         ")";
            }

            // SQL文
            StringBuilder sbSQL = new StringBuilder();
            // Slots: {0} ID list, {1} component fragment, {2} outer WHERE, {3}-{5} instance,
            // processing and tool-setup sources. Access needs the nested parentheses around
            // chained INNER JOINs. DirectModeType and ComponentAdditionalID are returned as empty
            // strings, and IIF turns a NULL ProgramDisabled into 0.
            sbSQL.Append("\r\n" +
                         "SELECT\r\n" +
                         " CX.ComponentID\r\n" +
                         ",CX.Name\r\n" +
                         ",CX.Type\r\n" +
                         ",CX.Comment\r\n" +
                         ",CX.ParentID\r\n" +
                         ",CX.DisableProcessing\r\n" +
                         ",PI.ProcessID\r\n" +
                         ",PI.InstanceName\r\n" +
                         ",PI.InstanceComment\r\n" +
                         ",PI.CurrentInstanceFlg\r\n" +
                         ",PP.SequenceID\r\n" +
                         ",PP.Category\r\n" +
                         ",PP.ProcessComment\r\n" +
                         ",PP.MachineName\r\n" +
                         ",PP.ProcessType\r\n" +
                         ",PP.ProcessName\r\n" +
                         ",PP.SelsavikType\r\n" +
                         ",TS.NodeName\r\n" +
                         ",TS.ProcessTimeInSeconds\r\n" +
                         ",TS.Generator\r\n" +
                         ",TS.IsMultiToolSetups\r\n" +
                         ",TS.LayoutName\r\n" +
                         ",TS.ProgramName\r\n" +
                         ",TS.CreationTime\r\n" +
                         ",TS.UpdateTime\r\n" +
                         ",TS.ProcessStatus\r\n" +
                         ",TS.ProgramID\r\n" +
                         ",TS.PunchName\r\n" +
                         ",TS.DieName\r\n" +
                         ",TS.SetupNumber\r\n" +
                         ",TS.ProgramComment\r\n" +
                         ",TS.MaterialCode\r\n" +
                         ",TS.SetupFlg\r\n" +
                         ",TS.Line\r\n" +
                         ",TS.Obverse\r\n" +
                         ",TS.RotationAngle\r\n" +
                         ",'' AS DirectModeType\r\n" +
                         ",'' AS ComponentAdditionalID\r\n" +
                         ",CX.MaterialName AS MaterialName\r\n" +
                         ",CX.Thickness AS Thickness\r\n" +
                         ",CX.Material AS Material\r\n" +
                         ",CX.OpenX AS [Open X]\r\n" +
                         ",CX.OpenY AS [Open Y]\r\n" +
                         ",IIF (TS.ProgramDisabled IS NULL, 0, TS.ProgramDisabled) AS ProgramDisabled\r\n" +
                         ",CX.NumberReferenced AS NumberOfReference\r\n" +
                         ",CX.Type AS TypeDetail\r\n" +
                         "FROM\r\n" +
                         "(\r\n" +
                         "    ( ( (\r\n" +
                         "    (\r\n" +
                         "    SELECT\r\n" +
                         "        *\r\n" +
                         "    FROM\r\n" +
                         "        Components where ComponentID IN ({0}) {1}\r\n" +
                         "    )  AS CX \r\n" +
                         "    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )\r\n" +
                         "    INNER JOIN {4} AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)\r\n" +
                         "    INNER JOIN {5} AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)\r\n" +
                         ")\r\n" +
                         "{2}\r\n");

            // Holds the combined condition only when the condition tree contains an OR; otherwise
            // it remains empty and the else branch below builds the WHERE.
            string sWhere = string.Empty;
            // When an OR is present, the whole condition is rebuilt over all five aliases and
            // applied to the joined rows, in addition to the per-table fragments already placed in
            // the subqueries.
            if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
            {
                TblInfo.Clear();
                TblInfo["ToolSetup"] = "TS";
                TblInfo["PartProcessing"] = "PP";
                TblInfo["ProcessInstance"] = "PI";
                TblInfo["Components"] = "CX";
                // Attributes map to "CX" as well, because attribute columns are read from the
                // Components subquery aliased CX.
                TblInfo["Attributes"] = "CX";
                sWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo);
            }

            // In every branch sWhere starts with "WHERE" and ends with the bending filter, so the
            // disable-processing clause appended later can always start with AND.
            if (sWhere.Length > 0)
            {
                sWhere = "WHERE " + sWhere;
                if (AttrsWhere.Length > 0)
                {
                    // Attribute fragments are still added here because the OR-built condition is
                    // combined with, not substituted for, the separate attribute fragment.
                    sWhere += " AND " + AttrsWhere;
                }
                // Keeps Bending processing only, drops every 'SDD-B' row, and keeps 'SDD' rows
                // only when PP.SelsavikType is 1; all other component types pass.
                sWhere += " AND PP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))";
            }
            else
            {
                // Chooses between attribute fragment plus AND and the bending filter alone, so no
                // AND directly follows WHERE.
                sWhere = "WHERE ";
                if (AttrsWhere.Length > 0)
                {
                    sWhere += AttrsWhere;
                    // Example: attribute fragment " Thickness > 1" yields "WHERE  Thickness > 1
                    // AND PP.Category='Bending' AND ...".
                    sWhere += " AND\r\nPP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))";
                }
                else
                {
                    // No attribute or OR condition: the bending filter is the whole WHERE clause.
                    sWhere += "\r\nPP.Category='Bending' AND (NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR (CX.Type = 'SDD' AND PP.SelsavikType = 1))";
                }
            }

            //プロジェクト複製を除いて配置設定が無効に設定されていたら
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Appended after the {2} slot, so it extends the outer WHERE; rows whose
                // ProgramDisabled is NULL still pass.
                sbSQL.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }

            // The condition fragments are substituted as arguments, so braces inside them do not
            // disturb the formatting; only the template text is parsed for placeholders.
            string strSQL = String.Format(sbSQL.ToString(), CompIDs, CompsWhere, sWhere, PIsTbl, PPsTbl, TSsTbl);

            // The reader is returned as is; this method does not read or close it.
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// get bending list
        /// </summary>
        /// <param name="rootCond"></param>
        /// <param name="strIdList"></param>
        /// <param name="CurrentOnlyFlg"></param>
        /// <param name="disableProcessingStatus"></param>
        /// <returns></returns>
        public VSDDDataReader GetBendingDataList(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // SQL文
            StringBuilder sbSQL = new StringBuilder();
            // The inner query walks ComponentPaths from the nodes in slot {0} to their leaf
            // components and LEFT JOINs instances and processing. Instance filters go into the
            // join condition ({1}, {2}), so components without a matching instance still appear
            // with NULL instance columns. Slot {3} filters the outer rows; {4} and {5} are the
            // BEND and SDDBEND type tests.
            sbSQL.Append("\r\n" +
                         "SELECT \r\n" +
                         "ComponentID,\r\n" +
                         "Name,\r\n" +
                         "Type,\r\n" +
                         "ParentID,\r\n" +
                         "CreationTime,\r\n" +
                         "UpdateTime,\r\n" +
                         "Comment,\r\n" +
                         "withBMF,\r\n" +
                         "RelatedID,\r\n" +
                         "DisableProcessing,\r\n" +
                         "MachineName,\r\n" +
                         "ProcessTimeInSeconds,\r\n" +
                         "ProcessStatus,\r\n" +
                         "LayoutName,\r\n" +
                         "PunchName,\r\n" +
                         "DieName,\r\n" +
                         "SetupNumber,\r\n" +
                         "DirectModeType,\r\n" +
                         "MaterialName,\r\n" +
                         "Thickness,\r\n" +
                         "Material,\r\n" +
                         "MaterialCode,\r\n" +
                         "SetupFlg,\r\n" +
                         "OpenX AS [Open X],\r\n" +
                         "OpenY AS [Open Y],\r\n" +
                         "SelsavikType,\r\n" +
                         "ProcessID,\r\n" +
                         "InstanceName,\r\n" +
                         "CurrentInstanceFlg\r\n" +
                         ",NumberReferenced AS NumberOfReference\r\n" +
                         ",Type AS TypeDetail\r\n" +
                         ",ProcessName\r\n" +
                         ",Category\r\n" +
                         "FROM\r\n" +
                         "(\r\n" +
                         "    SELECT DISTINCT\r\n" +
                         "        CZ.ComponentID,\r\n" +
                         "        CZ.Name,\r\n" +
                         "        CZ.Type,\r\n" +
                         "        CZ.ParentID,\r\n" +
                         "        CZ.CreationTime,\r\n" +
                         "        CZ.UpdateTime,\r\n" +
                         "        CZ.Comment,\r\n" +
                         "        CZ.withBMF,\r\n" +
                         "        CZ.RelatedID,\r\n" +
                         "        CZ.DisableProcessing,\r\n" +
                         "        CZ.MachineName AS MachineName,\r\n" +
                         "        CZ.ProcessTimeInSeconds AS ProcessTimeInSeconds,\r\n" +
                         "        CZ.ProcessStatus AS ProcessStatus,\r\n" +
                         "        CZ.LayoutName AS LayoutName,\r\n" +
                         "        CZ.PunchName AS PunchName,\r\n" +
                         "        CZ.DieName AS DieName,\r\n" +
                         "        CZ.SetupNumber AS SetupNumber,\r\n" +
                         "        CZ.DirectModeType AS DirectModeType,\r\n" +
                         "        CZ.MaterialName AS MaterialName,\r\n" +
                         "        CZ.Thickness AS Thickness,\r\n" +
                         "        CZ.Material AS Material,\r\n" +
                         "        CZ.OpenX AS OpenX,\r\n" +
                         "        CZ.OpenY AS OpenY,\r\n" +
                         "        CZ.SelsavikType AS SelsavikType,\r\n" +
                         "        CZ.MaterialCode AS MaterialCode,\r\n" +
                         "        CZ.SetupFlg AS SetupFlg,\r\n" +
                         "        CZ.ProcessID,\r\n" +
                         "        CZ.InstanceName,\r\n" +
                         "        CZ.CurrentInstanceFlg\r\n" +
                         "        ,CZ.NumberReferenced\r\n" +
        //<-VBからの移植
                         "        ,CZ.ProcessName\r\n" +
                         "        ,CZ.Category\r\n" +
        //VBからの移植->
                         "    FROM\r\n" +
                         "        ( SELECT\r\n" +
                         "            CC.ComponentID,\r\n" +
                         "            CC.Name,\r\n" +
                         "            CC.Type,\r\n" +
                         "            CC.ParentID,\r\n" +
                         "            CC.CreationTime,\r\n" +
                         "            CC.LastWriteTime AS UpdateTime,\r\n" +
                         "            CC.Comment,\r\n" +
                         "            CC.withBMF,\r\n" +
                         "            CC.RelatedID,\r\n" +
                         "            CC.DisableProcessing,\r\n" +
                         "            PI.ProcessID,\r\n" +
                         "            PI.InstanceName,\r\n" +
                         "            PI.CurrentInstanceFlg,\r\n" +
                         "        CC.MachineName AS MachineName,\r\n" +
                         "        CC.ProcessTimeInSeconds AS ProcessTimeInSeconds,\r\n" +
                         "        CC.ProcessStatus AS ProcessStatus,\r\n" +
                         "        CC.LayoutName AS LayoutName,\r\n" +
                         "        CC.PunchName AS PunchName,\r\n" +
                         "        CC.DieName AS DieName,\r\n" +
                         "        CC.SetupNumber AS SetupNumber,\r\n" +
                         "        CC.DirectModeType AS DirectModeType,\r\n" +
                         "        CC.MaterialName AS MaterialName,\r\n" +
                         "        CC.Thickness AS Thickness,\r\n" +
                         "        CC.Material AS Material,\r\n" +
                         "        CC.OpenX AS OpenX,\r\n" +
                         "        Cc.OpenY AS OpenY,\r\n" +
                         "        CC.SelsavikType AS SelsavikType,\r\n" +
                         "        CC.MaterialCode AS MaterialCode,\r\n" +
                         "        CC.SetupFlg AS SetupFlg\r\n" +
                         "        ,CC.NumberReferenced\r\n" +
        //<-VBからの移植
                         "        ,PP.ProcessName\r\n" +
                         "        ,PP.Category\r\n" +
        //VBからの移植->
                         "          From\r\n" +
                         "            ((((\r\n" +
                         "            Components CC\r\n" +
                         "            INNER JOIN ComponentPaths PC ON CC.ComponentID=PC.LeafID )\r\n" +
                         "            INNER JOIN Components CP ON PC.NodeID = CP.ComponentID )\r\n" +
                         "            LEFT  JOIN ProcessInstance PI ON ( CC.ComponentID = PI.ComponentID {1} {2}) )\r\n" +
                         "            LEFT  JOIN PartProcessing PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID )\r\n" +
                         "          WHERE  {0}\r\n" +
                         "          AND    \r\n" +
                         "            (\r\n" +
                         "                ( CC.Type IN ('SM', 'SEM') AND PP.Category = 'Bending' )\r\n" +
                         "                OR\r\n" +
                         "                CC.Type = 'SDD'\r\n" +
                         "                OR \r\n" +
                         "                {4} \r\n" +
                         "                OR \r\n" +
                         "                {5}\r\n" +
                         "            ) \r\n" +
                         "        ) AS CZ\r\n" +
                         ")\r\n" +
                         "{3}\r\n");

            // Selects descendants: a leaf is included when a node on its ComponentPaths entry has
            // one of the given ParentIDs.
            string preSQL = null;

            // ID指定
            preSQL = String.Format(" CP.ParentID IN ( {0} ) ", strIdList);

            //　最新処理情報のみ指定
            string strCurrentOnlyWHERE = string.Empty;
            // This restriction is placed in the ProcessInstance LEFT JOIN condition, so it limits
            // which instances attach, not which components are returned.
            if (CurrentOnlyFlg)
                strCurrentOnlyWHERE = " AND CurrentInstanceFlg = '1' ";

            // 「処理情報」に対する条件を抽出する
            Dictionary<string, string> TblInfo = new Dictionary<string, string>();

            TblInfo.Clear();
            TblInfo["ProcessInstance"] = "PI";
            // Only ProcessInstance conditions are extracted here; they also go into the LEFT JOIN
            // condition through slot {1}.
            string PiWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo, 0);

            if (PiWhere.Length > 0)
            {
                // "PI." is replaced by a space so the fragment refers to unprefixed column names;
                // the leading AND appends it after the ComponentID match inside the ON clause.
                PiWhere = " AND " + PiWhere.Replace("PI.", " ");     // AND付
            }

            // 「属性」に対する条件を抽出する
            TblInfo = new Dictionary<string, string>();
            TblInfo.Clear();
            // Components and Attributes conditions get separate aliases, CC and Zn, and both
            // prefixes are stripped below because the outer query reads the flattened CZ columns
            // by bare name.
            TblInfo["Components"] = "CC";
            TblInfo["Attributes"] = "Zn";
            TblInfo["Attributes_forBEND"] = "Zn";
            TblInfo["Components_forBEND"] = "CC";
            string AttrsWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref TblInfo, 0);
            if (AttrsWhere.Length > 0)
            {
                // The attribute fragment becomes the outer WHERE; columns such as Type and
                // SelsavikType are resolved against the CZ result.
                AttrsWhere = " WHERE " + AttrsWhere.Replace("Zn.", " ").Replace("CC.", " ");
                // SDDBEND rows survive only when SelsavikType is '1'; Mid(Type, 1, 7) compares the
                // first seven characters, so "SDDBEND2" also counts as SDDBEND.
                AttrsWhere += " AND (NOT(Mid(Type, 1, 7) = 'SDDBEND')  OR  (SelsavikType = '1' AND Mid(Type, 1, 7) = 'SDDBEND'))";
            }
            else
            {
                // Without attribute conditions, the SDDBEND rule is still applied as the outer
                // WHERE.
                AttrsWhere = " WHERE NOT(Mid(Type, 1, 7) = 'SDDBEND')  OR  (SelsavikType = '1' AND Mid(Type, 1, 7) = 'SDDBEND')";
            }

            // Default type tests for slots {4} and {5}: any Type starting with "BEND" or "SDDBEND"
            // is included regardless of Bending processing.
            string bendingString = " Mid(CC.Type, 1, 4) = 'BEND' ";
            string sddString = " Mid(CC.Type, 1, 7) = 'SDDBEND' ";

            //プロジェクト複製を除いて配置設定が無効に設定されていたら
            //配置設定の有効無効を考慮した抽出条件を作成する
            if (ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff != disableProcessingStatus)
            {
                // A NULL DisableProcessing is treated as enabled, the same as 0.
                bendingString = "(Mid(CC.Type, 1, 4) = 'BEND' AND (CC.DisableProcessing=0 OR CC.DisableProcessing IS NULL))";
                sddString = "( Mid(CC.Type, 1, 7) = 'SDDBEND' AND (CC.DisableProcessing=0 OR CC.DisableProcessing IS NULL))";
            }

            // Slot order follows the template: ID filter, instance fragment, current-only clause,
            // outer WHERE, then the two type tests.
            string strSQL = String.Format(sbSQL.ToString(), preSQL, PiWhere, strCurrentOnlyWHERE, AttrsWhere, bendingString, sddString);

            // Returns the reader unread, as the other search methods do.
            return _accessor.Select(strSQL);
        }

        /// <summary>
        /// 子孫のコンポーネントを検索して検索条件に合致するデータをテンポラリテーブルに挿入する
        /// </summary>
        /// <param name="rootCond"></param>
        /// <param name="strIdList"></param>
        /// <param name="CurrentOnlyFlg"></param>
        /// <param name="disableProcessingStatus"></param>
        public void InsertIdToTmpTable(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
        }

        #endregion ProcessManagerタブ検索時に使用する処理情報検索方法

        #region 処理情報一覧取得

        /// <summary>
        /// 処理情報一覧 コンポーネント検索- 属性なし-
        /// </summary>
        /// <param name="stringIdList"></param>
        /// <returns></returns>
        public VSDDDataReader PIListComponentSearchNoAttr(string stringIdList)
        {
            #region SQL

            // The single ID list fills every {0}, so each joined table is cut down to those
            // components before the join. Documents is LEFT JOINed and limited to types 21000,
            // 22000, 23000 with names ending in NCD, so tool setups without such a document still
            // appear with NULL PD columns. AssignmentName is NodeName only for Blanking rows whose
            // NodeName is not '000'.
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("\r\n" +
                         "                     SELECT\r\n" +
                         "                     CP.ComponentID\r\n" +
                         "                     ,CP.Name\r\n" +
                         "                     ,CP.Type\r\n" +
                         "                     ,CP.ParentID\r\n" +
                         "\t\t\t\t\t ,CP.Comment AS Comment\r\n" +
                         "\t\t\t\t\t ,CP.CreationTime AS CreationTime_CX\r\n" +
                         "\t\t\t\t\t ,CP.LastWriteTime AS LastWriteTime_CX\r\n" +
                         "\t\t\t\t\t ,CP.MaterialName AS MaterialName\r\n" +
                         "                     ,PI.ProcessID\r\n" +
                         "                     ,PI.InstanceName\r\n" +
                         "                     ,PP.SequenceID\r\n" +
                         "                     ,PP.Category\r\n" +
                         "                     ,PP.MachineName\r\n" +
                         "                     ,PP.ProcessType\r\n" +
                         "                     ,PP.ProcessName\r\n" +
                         "                     ,TS.NodeName\r\n" +
                         "                     ,TS.ProcessTimeInSeconds\r\n" +
                         "                     ,TS.LayoutName\r\n" +
                         "                     ,TS.ProgramName\r\n" +
                         "                     ,TS.ProgramID\r\n" +
                         "                     ,TS.AssignmentAngle\r\n" +
                         "                     ,IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName\r\n" +
                         "                     ,TS.Line\r\n" +
                         "                     ,PD.Type AS ProgDocType\r\n" +
                         "                     ,TS.Obverse\r\n" +
                         "                     ,TS.RotationAngle\r\n" +
                         "                     ,TS.ProgramDisabled\r\n" +
                         "                     ,TS.ProgramStatus\r\n" +
                         "                     FROM\r\n" +
                         "                     ( ( ( (\r\n" +
                         "                     (SELECT * FROM Components WHERE ComponentID IN ({0}) ) AS CP\r\n" +
                         "                     INNER JOIN (SELECT * FROM ProcessInstance WHERE ComponentID IN ({0})) AS PI ON CP.ComponentID=PI.ComponentID )\r\n" +
                         "                     INNER JOIN (SELECT * FROM PartProcessing WHERE ComponentID IN ({0})) AS PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )\r\n" +
                         "                     INNER JOIN (SELECT * FROM ToolSetup WHERE ComponentID IN ({0}))      AS TS  ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )\r\n" +
                         "                     LEFT  JOIN (SELECT * FROM Documents WHERE Type IN ('21000','22000','23000') AND Name LIKE '%NCD') AS PD ON TS.ProgramID=PD.OwnerID )\r\n" +
                         "                     ORDER By PI.ProcessID, PP.SequenceID, TS.NodeName, PD.Type DESC\r\n" +
                         "                     ");
            // stringIdList is inserted without escaping and must be a valid SQL list for all four
            // IN clauses.
            string preSQL = string.Format(sbSQL.ToString(), stringIdList);

            #endregion

			// Rows come back sorted by ProcessID, SequenceID and NodeName, with a program's
			// documents in descending Type order.
			return _accessor.Select(preSQL);
		}

        /// <summary>
        /// 見積情報エクスポート用処理情報取得
        /// </summary>
        /// <param name="stringIdList"></param>
        /// <returns></returns>
        public VSDDDataReader PIListForExportEstimateInfo(string stringIdList)
        {
            #region SQL

            // Here the document type and name tests sit in the WHERE clause rather than in the
            // join, so a tool setup without a document of type 21000, 22000, 23000 or 24060 whose
            // name ends in UTLX or BES is left out, unlike in PIListComponentSearchNoAttr. The ID
            // filter is applied once, to Components, after the joins.
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("\r\n" +
                         "                     SELECT\r\n" +
                         "                     CP.ComponentID\r\n" +
                         "                     ,CP.Name\r\n" +
                         "                     ,CP.Type\r\n" +
                         "                     ,CP.ParentID\r\n" +
                         "                     ,PI.ProcessID\r\n" +
                         "                     ,PI.InstanceName\r\n" +
                         "                     ,PP.SequenceID\r\n" +
                         "                     ,PP.Category\r\n" +
                         "                     ,PP.MachineName\r\n" +
                         "                     ,PP.ProcessType\r\n" +
                         "                     ,PP.ProcessName\r\n" +
                         "                     ,TS.NodeName\r\n" +
                         "                     ,TS.ProcessTimeInSeconds\r\n" +
                         "                     ,TS.LayoutName\r\n" +
                         "                     ,TS.ProgramName\r\n" +
                         "                     ,TS.ProgramID\r\n" +
                         "                     ,TS.AssignmentAngle\r\n" +
                         "                     ,IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName\r\n" +
                         "                     ,TS.Line\r\n" +
                         "                     ,PD.Name AS DocumentName\r\n" +
                         "                     ,PD.Type AS ProgDocType\r\n" +
                         "                     ,TS.Obverse\r\n" +
                         "                     ,TS.RotationAngle\r\n" +
                         "                     ,TS.ProgramDisabled\r\n" +
                         "                     ,TS.ProgramStatus\r\n" +
                         "                     FROM\r\n" +
                         "                     ( ( ( (\r\n" +
                         "                     Components AS CP\r\n" +
                         "                     INNER JOIN ProcessInstance AS PI ON CP.ComponentID=PI.ComponentID )\r\n" +
                         "                     INNER JOIN PartProcessing AS PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )\r\n" +
                         "                     INNER JOIN ToolSetup AS TS ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )\r\n" +
                         "                     LEFT  JOIN Documents AS PD ON TS.ProgramID=PD.OwnerID )\r\n" +
                         "                     WHERE CP.ComponentID IN ({0})\r\n" +
                         "                     AND\r\n" +
                         "                     PD.Type IN ('21000','22000','23000','24060') AND (PD.Name LIKE '%UTLX' OR PD.Name LIKE '%BES') \r\n" +
                         "                     ORDER By PI.ProcessID, TS.NodeName, PD.Type DESC\r\n" +
                         "                     ");
            // Only one placeholder exists, so stringIdList is the sole format argument and must
            // already be a valid comma-separated list.
            string preSQL = string.Format(sbSQL.ToString(), stringIdList);

            #endregion

            // Ordered by ProcessID, NodeName and descending document Type; SequenceID is not part
            // of this ordering.
            return _accessor.Select(preSQL);
        }

        #endregion 処理情報一覧取得

        #endregion //Public Method//
    }
}
