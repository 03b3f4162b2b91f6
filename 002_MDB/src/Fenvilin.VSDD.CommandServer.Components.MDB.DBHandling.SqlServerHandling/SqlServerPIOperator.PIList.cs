/*
 * Builds SQL Server SELECT statements as text, runs each through _accessor.Select and returns the
 * VSDDDataReader. The result rows combine components with their process instances, part processing
 * and tool setups, plus component values from the Attributes table. GetPIList turns a
 * PISearchConditionRoot into one WHERE fragment per table, each made by
 * PIOperatorUtil.GetWhereFromPIConditions from a table-to-alias map, and fills them into a
 * String.Format template. The by-component and by-program queries use fixed templates that take
 * only IDs. GetPIList_CompAndProcInstance selects components through ComponentPaths. A
 * DisableProcessingStatus argument decides whether rows marked as disabled are filtered out, and
 * each overload without one passes AvailabilitySettingOff.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Exceptions;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// PI群操作クラス（SQL Server）
    /// </summary>
    public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
    {
        #region インターフェイス実装

        /// <summary>
        /// 条件を指定してPIを取得する
        /// </summary>
        /// <param name="rootCond">検索条件(データベースに対する条件(AND/OR/NOTのみ))</param>
        /// <param name="compIDs"></param>
        /// <param name="bCurrentOnly"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIList(PISearchConditionRoot rootCond, string compIDs, bool bCurrentOnly, BendingFlg bendingFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // One map is shared by every fragment step below and is cleared before each one, so
            // each GetWhereFromPIConditions call receives only the table keys for that step; it is
            // passed by ref, so the callee may also change it.
            Dictionary<String, String> dctCond = new Dictionary<string, string>();

            // B-1-1

            // 引数で渡されたコンポーネントIDを指定する
            string targetComponentIds = compIDs;

            // B-1-2

            // 引数で渡された検索条件(データベースに対する条件(AND/OR/NOTのみ))より、条件文字列を組み立てる
            // 引数の検索条件にてComponentsテーブル内の項目を用いている場合には、対象テーブルの別名と条件を組み立てる
            dctCond.Clear();
            // 検索条件
            dctCond["Components"] = "CZ";

            // Both Components keys share alias CZ, so every condition they yield carries the same
            // "CZ." prefix, which the next step strips in one Replace.
            dctCond["Components_forBEND"] = "CZ";

            string wherePICond = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, ComponentsConst.ServerType.SqlServer);
            if (wherePICond.Length > 0)
            {
                // The fragment is placed at {1}, inside the inner "FROM Components where
                // ComponentID IN ({0})" subquery, which has no alias, so "CZ." becomes a space and
                // column names stay unqualified.
                wherePICond = wherePICond.Replace("CZ.", " ");
                // The Components table names this column LastWriteTime
                // (GetPIList_CompAndProcInstance selects CC.LastWriteTime AS UpdateTime), so a
                // condition on UpdateTime is renamed before it reaches the raw table.
                wherePICond = wherePICond.Replace("UpdateTime", "LastWriteTime");//add2018.03.16
                // The leading AND joins this condition to the ComponentID IN list already in that
                // WHERE; when the fragment is empty, {1} stays empty and only the ID list applies.
                wherePICond = " AND " + wherePICond;
            }

            // B-1-3

            // 追加属性の有無による絞り込み条件を組み立てる
            dctCond.Clear();
            // 検索条件
            dctCond["Attributes"] = "CX"; // 属性

            // Attribute conditions are rendered with alias CX and filter the inner SELECT that
            // joins Components to its X2–X6 attribute rows.
            string whereAttrCond = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, ComponentsConst.ServerType.SqlServer);
            if (whereAttrCond.Length > 0)
            {
                whereAttrCond = whereAttrCond.Replace("CX.", " ");
                // This becomes the whole WHERE at {2}, after the LEFT JOIN chain; an empty
                // fragment leaves that subquery unfiltered.
                whereAttrCond = " WHERE " + whereAttrCond;
            }

            // B-1-4

            //引数の検索条件にてProcessInstanceを参照する場合には、それ専用のテーブルを作成しサブクエリの対象とする。
            //引数の検索条件にてProcessInstanceを参照しない場合には、単体テーブルとしてProcessInstanceを使用する。
            //引数で与えられたフラグが、現行のみの場合には、プロセスインスタンステーブルの現行フラグも必ず条件に入れる。
            // 引数の検索条件にてProcessInstanceテーブル内の項目を用いている場合には、サブクエリを作成する
            dctCond.Clear();
            // 検索条件
            dctCond["ProcessInstance"] = "PI";

            // By default {3} is the bare ProcessInstance table; the branches below swap in a
            // parenthesised subquery, which the template then aliases as PI.
            string processInstanceTable = "ProcessInstance";
            string whereProcessInstance = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, ComponentsConst.ServerType.SqlServer);
            if (whereProcessInstance.Length > 0)
            {
                // With current-only set, the flag test is ANDed onto the caller's ProcessInstance
                // conditions inside the same subquery.
                if (bCurrentOnly)
                {
                    processInstanceTable = "(\r\n"
                                            + "SELECT * FROM ProcessInstance"
                                            + " WHERE "
                                            + whereProcessInstance.Replace("PI.", " ")
                                            + " AND CurrentInstanceFlg='1'\r\n"
                                            + ")";
                }
                else
                {
                    processInstanceTable = "(\r\n"
                                            + "SELECT * FROM ProcessInstance"
                                            + " WHERE "
                                            + whereProcessInstance.Replace("PI.", " ")
                                            + "\r\n)";
                }
            }
            else
            {
                // 現行のみが指定されていた場合
                if (bCurrentOnly)
                {
                    // With no ProcessInstance conditions, current-only still needs a subquery that
                    // filters only on the flag; when neither applies, the bare table name is kept.
                    processInstanceTable = "(\r\n"
                                            + "SELECT * FROM ProcessInstance"
                                            + " WHERE CurrentInstanceFlg='1'\r\n"
                                            + ")";
                }
            }

            // B-1-5

            //引数の検索条件にてPartProcessingを参照する場合には、それ専用のテーブルを作成しサブクエリの対象とする。
            //引数の検索条件にてPartProcessingを参照しない場合には、単体テーブルとしてPartProcessingを使用する
            // 引数の検索条件にてPartProcessingテーブル内の項目を用いている場合には、サブクエリを作成する
            dctCond.Clear();
            // 検索条件
            dctCond["PartProcessing"] = "PP";

            // PartProcessing becomes {4}; unlike ProcessInstance it has no current-only rule, so
            // it becomes a subquery only when conditions name it.
            string partProcessingTable = "PartProcessing";
            string wherePartProcessing = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, 0, ComponentsConst.ServerType.SqlServer);
            if (wherePartProcessing.Length > 0)
            {
                partProcessingTable = "(\r\n"
                                        + "SELECT * FROM PartProcessing"
                                        + " WHERE "
                                        + wherePartProcessing.Replace("PP.", " ")
                                        + "\r\n)";
            }

            // B-1-6
            //引数の検索条件にてToolSetupを参照する場合には、それ専用のテーブルを作成しサブクエリの対象とする。
            //引数の検索条件にてToolSetupを参照しない場合には、単体テーブルとしてToolSetupを使用する
            //引数の検索条件にてToolSetupテーブル内の項目を用いている場合には、サブクエリを作成する
            //ここでは、マテリアルコードの条件は付与しない。
            dctCond.Clear();

            //検索条件
            dctCond["ToolSetup"] = "TS";

            // ToolSetup becomes {5}, following the same rule: a bare table without conditions and
            // a filtered subquery with them.
            string toolSetupTable = "ToolSetup";
            string whereToolSetup = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, 0, ComponentsConst.ServerType.SqlServer);
            if (whereToolSetup.Length > 0)
            {
                toolSetupTable = "(\r\n"
                                + "SELECT * FROM ToolSetup"
                                + " WHERE "
                                + whereToolSetup.Replace("TS.", " ")
                                + "\r\n)";
            }

            // B-2.
            // SQLを組み立てて取得
            // コンポーネントIDに紐づくPI情報を取得するSQL組み立て処理 
            StringBuilder sqlPiList = new StringBuilder();

            // Components                         CX    単体コンポーネント情報
            //   AND
            // ( ProcessInstance                   PI    処理インスタンス(単体処理インスタンスまたはサブクエリ)  
            //       AND      
            //   PartProcessing                    PP    パーツ処理
            //       AND    
            //   ToolSetup                         TS    金型セットアップ
            // )

            // コンポーネント条件に合致するPI情報を取得するSQLを組み立てる
            sqlPiList.Append(@"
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
FROM
    ( ( (
    (
    SELECT
         CA.ComponentID AS ComponentID
        ,CA.Name AS Name
        ,CA.Type AS Type
        ,CA.Comment AS Comment
        ,CA.ParentID AS ParentID
        ,CA.DisableProcessing AS DisableProcessing
        ,X4.MaterialName AS MaterialName
        ,X3.Thickness AS Thickness
        ,X2.Material AS Material
        ,X5.OpenX AS OpenX
        ,X6.OpenY AS OpenY
    FROM
        ( ( ( ( (
        (SELECT ComponentID,Name,Type,Comment,ParentID,DisableProcessing From Components where ComponentID IN ({0}) {1}) AS CA
        LEFT JOIN ( SELECT OwnerID, AttributeValue AS Material     FROM Attributes WHERE SchemaAttributeNo = 2 ) AS X2 ON CA.ComponentID = X2.OwnerID )
        LEFT JOIN ( SELECT OwnerID, AttributeValue AS Thickness    FROM Attributes WHERE SchemaAttributeNo = 3 ) AS X3 ON CA.ComponentID = X3.OwnerID )
        LEFT JOIN ( SELECT OwnerID, AttributeValue AS MaterialName FROM Attributes WHERE SchemaAttributeNo = 4 ) AS X4 ON CA.ComponentID = X4.OwnerID )
        LEFT JOIN ( SELECT OwnerID, AttributeValue AS OpenX        FROM Attributes WHERE SchemaAttributeNo = 5 ) AS X5 ON CA.ComponentID = X5.OwnerID )
        LEFT JOIN ( SELECT OwnerID, AttributeValue AS OpenY        FROM Attributes WHERE SchemaAttributeNo = 6 ) AS X6 ON CA.ComponentID = X6.OwnerID )
        {2}
    )  AS CX 
    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN {4} AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN {5} AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
");

            // Stays empty unless the condition tree holds an OR, in which case the whole tree is
            // rendered a second time for an outer WHERE.
            String whereSpecificCondition = String.Empty;

            // When there is an OR, the whole tree is rendered again over the joined result, with
            // every table mapped to the alias the outer query uses. Components and Attributes both
            // map to CX because the component columns and pivoted attribute columns are exposed
            // through CX.
            if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
            {
                dctCond.Clear();
                dctCond["ToolSetup"] = "TS";
                dctCond["PartProcessing"] = "PP";
                dctCond["ProcessInstance"] = "PI";
                dctCond["Components"] = "CX";
                dctCond["Attributes"] = "CX";
                // No alias prefixes are stripped here, since the outer WHERE runs where TS, PP, PI
                // and CX are all in scope.
                whereSpecificCondition = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, ComponentsConst.ServerType.SqlServer);
            }

            if (whereSpecificCondition.Length > 0)
            {
                sqlPiList.Append("WHERE ");
                // The whole builder later goes through String.Format, with {0} as the ID list, {1}
                // the component condition, {2} the attribute WHERE and {3}–{5} the PI, PP and TS
                // sources. Doubling braces keeps any brace in the condition text literal instead
                // of being read as a placeholder.
                sqlPiList.Append(whereSpecificCondition.Replace("{", "{{").Replace("}", "}}"));
                // Only Bending part processing is kept, and rows of type SDD or SDD-B also need
                // PP.SelsavikType = 1: type 'SDD' with SelsavikType 0 is dropped, while type 'SM'
                // with SelsavikType 0 is kept.
                sqlPiList.Append(" AND PP.Category='Bending' AND " +
                "(NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR ((CX.Type = 'SDD' OR CX.Type = 'SDD-B') AND PP.SelsavikType = 1))");
            }
            else
            {
                // Without the OR-derived condition, the same Bending and SDD/SDD-B rule alone
                // forms the outer WHERE.
                sqlPiList.Append("WHERE ");
                sqlPiList.Append("PP.Category='Bending' AND " +
                "(NOT(CX.Type = 'SDD' OR CX.Type = 'SDD-B') OR ((CX.Type = 'SDD' OR CX.Type = 'SDD-B') AND PP.SelsavikType = 1))");
            }

            // AND TS.ProgramDisabled が 1 (かつ機能が有効だった場合) の場合は無効扱い
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // A NULL ProgramDisabled counts as enabled, so only tool setups with a non-zero
                // flag are removed.
                sqlPiList.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }

            // パラメタを設定
            String sql = String.Format(sqlPiList.ToString(), targetComponentIds, wherePICond, whereAttrCond, processInstanceTable, partProcessingTable, toolSetupTable);



            // B-3.

            // SELECT実行
            return _accessor.Select(sql);
        }

        /// <summary>
        /// 指定したコンポーネントに関わるの属性を取得
        /// </summary>
        /// <param name="compIDs">コンポーネントIDの一覧</param>
        /// <returns></returns>
        public VSDDDataReader GetPIListByComponentID(string compIDs)
        {
            // Delegates to the overload below, passing AvailabilitySettingOff as the status.
            return GetPIListByComponentID(compIDs, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// compIDs goes into "IN ({0})" exactly as given, so the caller must pass a list already
        /// written in SQL syntax. Attribute values come from scalar subqueries, each of which must
        /// find at most one Attributes row per owner and number, or SQL Server raises an error when
        /// the query runs.
        /// </summary>
        public VSDDDataReader GetPIListByComponentID(string compIDs, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // SqlServerではWith句は非再帰ならサブクエリの記載となり、変数は浸透しない
            StringBuilder sqlPiList = new StringBuilder();
            // The joins repeat the ComponentID match at each level, and the outer SELECT reads the
            // five attribute values again through CX.ComponentID. The inner attribute columns are
            // not used in the output.
            sqlPiList.Append(@"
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

            // AND TS.ProgramDisabled が 1 の場合は無効扱い
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Applied only when IsRemoveDisableProcessing accepts the status; NULL and 0 both
                // count as enabled.
                sqlPiList.Append(" AND (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled=0) ");
            }

            // パラメタを設定
            String sql = String.Format(sqlPiList.ToString(), compIDs);

            // Runs the finished text; the template has no braces besides {0}, so Format leaves the
            // rest as written.
            return _accessor.Select(sql);
        }

        /// <summary>
        /// 選択したコンポーネントに関わる属性を取得
        /// </summary>
        /// <param name="componentID"></param>
        /// <param name="programID"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIListByProgramID(string componentID, string programID)
        {
            // Delegates to the overload below, passing AvailabilitySettingOff as the status.
            return GetPIListByProgramID(componentID, programID, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// Returns the Bending rows of one component limited to one ToolSetup.ProgramID. Both IDs
        /// go inside single-quoted literals and pass through EscapeSqlLiteral first. Unlike the
        /// other queries, this SELECT has no DisableProcessing column, so readers of its result
        /// must not expect one.
        /// </summary>
        public VSDDDataReader GetPIListByProgramID(
            string componentID, string programID, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // SqlServerではWith句は非再帰ならサブクエリの記載となり、変数は浸透しない
            StringBuilder sqlPiList = new StringBuilder();
            sqlPiList.Append(@"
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

            // AND TS.ProgramDisabled が 1 の場合は無効扱い
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Same disabled-program filter as GetPIList, appended after the ProgramID test.
                sqlPiList.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }

            // パラメタを設定
            String sql = String.Format(sqlPiList.ToString(), EscapeSqlLiteral(componentID), EscapeSqlLiteral(programID));

            // {0} is the escaped component ID and {1} the escaped program ID.
            return _accessor.Select(sql);
        }

        /// <summary>
        /// 選択したコンポーネントに関わる属性を取得
        /// </summary>
        /// <param name="compIDs"></param>
        /// <returns></returns>
        public VSDDDataReader GetPIList_CompAndProcInstance(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            //絞り込んだ修正対象コンポーネントのすべての下位の属性を取得。

            StringBuilder sqlPiList = new StringBuilder();
            // {0} keeps each component CC whose ComponentPaths row names, as NodeID, a component
            // whose ParentID is in strIdList. {1} and {2} sit in the ProcessInstance ON clause, so
            // components with no matching instance still appear, with NULL PI columns. SM and SEM
            // types then need a Bending PartProcessing row. No PartProcessing column is selected,
            // so DISTINCT folds repeats caused by several PartProcessing rows or several path
            // rows. {3} filters the outer join result.
            sqlPiList.Append(@"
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
    Z9.MachineName AS MachineName,
    ZE.ProcessTimeInSeconds AS ProcessTimeInSeconds,
    ZF.ProcessStatus AS ProcessStatus,
    ZG.LayoutName AS LayoutName,
    ZH.PunchName AS PunchName,
    ZI.DieName AS DieName,
    ZJ.SetupNumber AS SetupNumber,
    ZK.DirectModeType AS DirectModeType,
    Z4.MaterialName AS MaterialName,
    Z3.Thickness AS Thickness,
    Z2.Material AS Material,
	ZO.MaterialCode AS MaterialCode,
	ZP.SetupFlg AS SetupFlg,
    Z5.OpenX AS [Open X],
    Z6.OpenY AS [Open Y],
    ZM.SelsavikType AS SelsavikType,
    CZ.ProcessID,
    CZ.InstanceName,
    CZ.CurrentInstanceFlg
FROM
    ( ( ( ( ( ( ( ( ( ( ( ( ( ( ( (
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
            ( ( CC.Type = 'SM' OR CC.Type = 'SEM' ) AND PP.Category = 'Bending' )
        OR 
            CC.Type = 'SDD'
        OR 
            {4} 
        OR 
            {5}
        ) 
    ) AS CZ
    LEFT JOIN (SELECT OwnerID,AttributeValue AS Material       FROM Attributes WHERE SchemaAttributeNo = 2 ) AS Z2 ON CZ.ComponentID = Z2.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS Thickness      FROM Attributes WHERE SchemaAttributeNo = 3 ) AS Z3 ON CZ.ComponentID = Z3.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS MaterialName   FROM Attributes WHERE SchemaAttributeNo = 4 ) AS Z4 ON CZ.ComponentID = Z4.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS OpenX          FROM Attributes WHERE SchemaAttributeNo = 5 ) AS Z5 ON CZ.ComponentID = Z5.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS OpenY          FROM Attributes WHERE SchemaAttributeNo = 6 ) AS Z6 ON CZ.ComponentID = Z6.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS MachineName    FROM Attributes WHERE SchemaAttributeNo = 9 ) AS Z9 ON CZ.ComponentID = Z9.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS ProcessTimeInSeconds FROM Attributes WHERE SchemaAttributeNo = 14 ) AS ZE ON CZ.ComponentID = ZE.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS ProcessStatus  FROM Attributes WHERE SchemaAttributeNo = 15 ) AS ZF ON CZ.ComponentID = ZF.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS LayoutName     FROM Attributes WHERE SchemaAttributeNo = 16 ) AS ZG ON CZ.ComponentID = ZG.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS PunchName      FROM Attributes WHERE SchemaAttributeNo = 17 ) AS ZH ON CZ.ComponentID = ZH.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS DieName        FROM Attributes WHERE SchemaAttributeNo = 18 ) AS ZI ON CZ.ComponentID = ZI.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS SetupNumber    FROM Attributes WHERE SchemaAttributeNo = 19 ) AS ZJ ON CZ.ComponentID = ZJ.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS DirectModeType FROM Attributes WHERE SchemaAttributeNo = 20 ) AS ZK ON CZ.ComponentID = ZK.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS SelsavikType       FROM Attributes WHERE SchemaAttributeNo = 22 ) AS ZM ON CZ.ComponentID = ZM.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS MaterialCode   FROM Attributes WHERE SchemaAttributeNo = 24 ) AS ZO ON CZ.ComponentID = ZO.OwnerID )
    LEFT JOIN (SELECT OwnerID,AttributeValue AS SetupFlg       FROM Attributes WHERE SchemaAttributeNo = 25 ) AS ZP ON CZ.ComponentID = ZP.OwnerID )    
{3}
");
            //
            // コンポーネントIDを条件文字列に含む
            string whereComp = string.Format(" CP.ParentID IN ( {0} ) ", strIdList);
            // Goes into the ON clause, not the WHERE, so non-current instances drop out of the
            // join while their components remain.
            string whereCurrent = string.Empty;
            if (CurrentOnlyFlg)
            {
                whereCurrent = " AND CurrentInstanceFlg = '1' ";
            }

            // Reused for two fragments; each gets only its own table keys.
            Dictionary<String, String> dctCond = new Dictionary<string, string>();

            // Processインスタンスの検索条件
            dctCond.Clear();
            // 検索条件
            dctCond["ProcessInstance"] = "PI"; // processInstance
            // Stripped of "PI." and prefixed with AND, this text follows the CC-to-PI key match
            // inside the ON clause at {1}.
            string whereProcessInstance = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, 0, ComponentsConst.ServerType.SqlServer);
            if (whereProcessInstance.Length > 0)
            {
                whereProcessInstance = " AND " + whereProcessInstance.Replace("PI.", " ");
            }

            // Compベースの属性絞り込み条件
            dctCond = new Dictionary<string, string>();
            dctCond.Clear();
            // 検索条件
            dctCond["Components"] = "CC";
            // Components and Attributes conditions are rendered together and placed at {3}, the
            // outer WHERE over CZ and the Z-joined attribute rows. That is why both the "Zn." and
            // "CC." prefixes are removed, leaving bare column names.
            dctCond["Attributes"] = "Zn"; // 属性 
            dctCond["Attributes_forBEND"] = "Zn";
            dctCond["Components_forBEND"] = "CC";// 属性
            string whereAttrCond = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref dctCond, 0, ComponentsConst.ServerType.SqlServer);
            if (whereAttrCond.Length > 0)
            {
                whereAttrCond = " WHERE " + whereAttrCond.Replace("Zn.", " ");
                whereAttrCond = whereAttrCond.Replace("CC.", " ");
                // SelsavikType here is the ZM attribute column, compared as the text '1'. A
                // component whose type starts with SDDBEND and has SelsavikType '0' is dropped,
                // while every other type passes this test.
                whereAttrCond += " AND (NOT(CZ.Type LIKE 'SDDBEND%')  OR  (SelsavikType = '1' AND CZ.Type LIKE 'SDDBEND%'))";
            }
            else
            {
                // This test alone forms the WHERE, so it needs no enclosing parentheses.
                whereAttrCond = " WHERE NOT(CZ.Type LIKE 'SDDBEND%')  OR  (SelsavikType = '1' AND CZ.Type LIKE 'SDDBEND%')";
            }

            //B-1. PIを探すコンポーネント条件設定
            //無効要素処理の設定が有効な場合は、DisableProcessingが0またはNULLのものに限る

            //パラメタを設定
            string DirtyFlagCond = " CC.Type LIKE 'BEND%' ";
            // {4} and {5} are two of the four type alternatives in CZ's WHERE, next to the SM/SEM
            // Bending test and the SDD test.
            string bmfTypeCond = " CC.Type LIKE 'SDDBEND%'";
            // Any status other than AvailabilitySettingOff makes BEND% and SDDBEND% components
            // also require DisableProcessing to be 0 or NULL. The SM, SEM and SDD alternatives are
            // not affected.
            if (ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff != disableProcessingStatus)
            {
                DirtyFlagCond = " (CC.Type LIKE 'BEND%' AND (CC.DisableProcessing=0 OR cc.DisableProcessing IS NULL)) ";
                bmfTypeCond = " (CC.Type LIKE 'SDDBEND%' AND (CC.DisableProcessing=0 OR cc.DisableProcessing IS NULL)) ";
            }

            // パラメタを設定                                 
            string sql = string.Format(sqlPiList.ToString(),
                                       whereComp,         //{0}
                                       whereProcessInstance, //{1}
                                       whereCurrent,       //{2}
                                       whereAttrCond,      //{3}
                                       DirtyFlagCond,      //{4}
                                       bmfTypeCond);      //{5}

            // B-2.
            return _accessor.Select(sql);
        }
        #endregion // インターフェイス実装
    }
}
