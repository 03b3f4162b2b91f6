/*
 * Builds SQL text from process-instance search conditions and runs it through `_accessor.Select`,
 * either to count matching rows or to list spot-welding rows. Each method asks
 * `PIOperatorUtil.GetWhereFromPIConditions` for a condition fragment once per table. It refills
 * the shared `tblNmAlias` map before each call so that only the wanted table's conditions come
 * back. Those fragments become filtered subqueries, or placeholder tokens that are swapped for
 * subqueries at the end. The parts are joined Components → ProcessInstance → PartProcessing →
 * ToolSetup on their shared keys. `GetPIList` here only forwards to a wider overload with the
 * disable-processing filter set to `AvailabilitySettingOff`.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.Components.ProcessInformation;
    using Fenvilin.VSDD.Components.Utilities;
    using Fenvilin.VSDD.Shell.PISearchConditions;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    /// <summary>
    /// This is MDB PIDB Operation class.<br></br>
    /// Manager and operate the connected database.<br></br>
    /// </summary>
    public partial class MdbPIOperator : IDbPIOperator, IDbHandling
    {
        #region IDbPIOperator メンバ

        /// <summary>
        /// This method is count PI by conditions.<br></br>
        /// Scope processing details :<br></br>
        /// ・Convert original class into SQL-Query.<br></br>
        /// ・Execute a function.<br></br>
        /// </summary>
        /// <param name="rootCond">PISearchConditionRoot</param>
        /// <param name="category"></param>
        /// <param name="folderIds"></param>
        /// <param name="typeVal"></param>
        /// <param name="HasComponentTypeCond"></param>
        /// <returns>I return search reader interface.If this method is error, return null.</returns>
        public VSDDDataReader PICount(PISearchConditionRoot rootCond, Category category, string folderIds, bool HasComponentTypeCond, string typeVal, BlankSearchAngleType angleType, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // Holds a fixed restriction on `PartProcessing.Category`, filled by the switch below.
            // An empty value means no category restriction is added.
            string categoryWhereStr;

            switch (category)
            {
                case Category.BEND:
                    categoryWhereStr = "(Category='Bending')";
                    break;
                case Category.BLANK:
                    categoryWhereStr = "(Category='Blanking')";
                    break;
                case Category.WELD:
                    categoryWhereStr = "(Category='Welding')";
                    break;
                // Any other category, `ALL` included, adds no category restriction.
                default:
                    categoryWhereStr = string.Empty;
                    break;
            }


            // This one map is reused for every `GetWhereFromPIConditions` call below. Each call
            // clears it and maps only the tables whose conditions it should return, so the map's
            // contents decide which fragment comes back.
            Dictionary<string, string> tblNmAlias = new Dictionary<string, string>();
            bool isNeedProgJoin = false;

            // 2010/06/08 チップ図形保持対応 Start
            string sqlFolderIds = null;
            // The comparison ignores case, so "sem" also takes this branch. This branch keeps leaf
            // components under the top components of the given folders. It drops every leaf that
            // shares a top component with any component of `Type` 'SM'.
            if (HasComponentTypeCond && string.Compare(typeVal, "SEM", true) == 0)
            {
                // チップ検索機能は無効にしているが、ソースのロジックの統一性のためにこのように分岐にしておく。
                sqlFolderIds = string.Format(
                    @"(ComponentID IN 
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
          INNER JOIN ComponentPaths AS FamilyX      ON FamilyX.NodeID=Tops.ComponentID) 
          INNER JOIN Components     AS Bros         ON FamilyX.LeafID=Bros.ComponentID) 
          INNER JOIN ComponentPaths AS resultFamily ON resultFamily.NodeID=Tops.ComponentID
        WHERE  Tops.ParentID IN ({0})
        AND    Bros.Type='SM'
	)
)
)",
                    folderIds);
            }
            else
            {
                // This is the default folder filter: every leaf in `ComponentPaths` whose node's
                // parent is one of the comma-separated `folderIds`. The IDs are put into the SQL
                // text unchanged, so they must already be valid SQL values.
                sqlFolderIds = string.Format(
                    @"(ComponentID IN 
(SELECT LeafID From ComponentPaths, Components 
WHERE ComponentID = NodeID 
AND ParentID IN ({0})
))",
                    folderIds);
            }
            // 2010/06/08 チップ図形保持対応 End


            tblNmAlias.Clear();
            // Only Components conditions are requested here, under alias `CZ`. The prefix is then
            // stripped so the fragment can run unqualified inside the `SELECT * FROM Components`
            // subquery built at the end.
            tblNmAlias.Add("Components", "CZ");
            string whereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
            if (whereSql.Length > 0)
            {
                whereSql = whereSql.Replace("CZ.", " ");
            }


            // The same pattern for ProcessInstance. The fragment, without its `PI.` prefix,
            // becomes a filtered subquery that is still aliased PI, so the join text needs no
            // change.
            tblNmAlias.Clear();
            tblNmAlias.Add("ProcessInstance", "PI");
            string piTableSql = "ProcessInstance AS PI";
            string piTableWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
            if (piTableWhereSql.Length > 0)
            {
                piTableSql = "(\r\nSELECT * FROM ProcessInstance \r\nWHERE \r\n" + piTableWhereSql.Replace("PI.", " ") + "\r\n) AS PI";
            }


            tblNmAlias.Clear();
            tblNmAlias.Add("PartProcessing", "PP");
            string ppTableSql = "PartProcessing AS PP";
            // The PartProcessing fragment is fetched with an extra argument of 0. The category
            // restriction is then merged in before the subquery is built.
            string ppTableWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias, 0);

            //■ 画面上のPI検索条件「区分」の状態に依らず、
            //   対象が曲げ製品であることを明記したいので、制限条件を付加する(2008.08.07)
            if(!string.IsNullOrEmpty(categoryWhereStr))
            {
                // For example, with `BEND` and a fragment "PP.X=1", the result is
                // "(Category='Bending') AND PP.X=1". Without a fragment, only the category
                // restriction remains.
                if (ppTableWhereSql.Length > 0)
                {
                    ppTableWhereSql = categoryWhereStr + " AND " + ppTableWhereSql;
                }
                else
                {
                    ppTableWhereSql = categoryWhereStr;
                }
            }
            if (ppTableWhereSql.Length > 0)
            {
                // A subquery is used only when there is something to filter; otherwise the plain
                // table alias from above stays in place.
                ppTableSql = "(\r\nSELECT * FROM PartProcessing \r\nWHERE \r\n" + ppTableWhereSql.Replace("PP.", " ") + "\r\n) AS PP";
            }


            tblNmAlias.Clear();
            tblNmAlias.Add("ToolSetup", "TS");
            string tsTableSql = "ToolSetup AS TS";
            string tsTableWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias, 0);
            if (tsTableWhereSql.Length > 0)
            {
                // Same subquery-or-table choice for ToolSetup, again aliased TS.
                tsTableSql = "(\r\nSELECT * FROM ToolSetup \r\nWHERE \r\n" + tsTableWhereSql.Replace("TS.", " ") + "\r\n) AS TS";
            }


            tblNmAlias.Clear();
            tblNmAlias.Add("Documents_forProg", "PD");
            string pdTableSql = string.Empty;
            string pdTableWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias, 0);
            // The Documents join is added only when there are program-document conditions. In that
            // case the SQL needs one more opening parenthesis and one more join, added further
            // below.
            if (pdTableWhereSql.Length > 0)
            {
                isNeedProgJoin = true;
                pdTableSql = "(SELECT * FROM Documents WHERE " + pdTableWhereSql.Replace("PD.", " ") + ") AS PD";
            }


            StringBuilder sql = new StringBuilder();
            // Each of the three outer INNER JOINs closes one of these parentheses. With the
            // Documents join there are four joins and four parentheses, so the counts must stay
            // equal.
            sql.Append("\r\nSELECT count(*) AS num\r\nFROM\r\n( ( ( ");
            if (isNeedProgJoin) sql.Append("  ( ");

            // The attribute values are flattened into named columns of the derived table CP. This
            // lets the final WHERE refer to them through alias CP.
            sql.Append(
@"
(
  SELECT
           AC.ComponentID AS ComponentID
          ,AC.Name AS Name
          ,AC.Type AS Type
          ,AC.ParentID AS ParentID
          ,AC.Comment AS Comment
          ,AC.CreationTime AS CreationTime
          ,AC.LastWriteTime AS UpdateTime
          ,AC.DisableProcessing
          ,A2.AttributeValue AS Material
          ,A3.AttributeValue AS Thickness
          ,A4.AttributeValue AS MaterialName
          ,A5.AttributeValue AS OpenX
          ,A6.AttributeValue AS OpenY
          ,A7.AttributeValue AS MaterialSizeX
          ,A8.AttributeValue AS MaterialSizeY
          ,A9.AttributeValue AS MachineName");
            // The bending-only columns are added for `BEND` and `ALL` only. They need the seven
            // extra joins added below, so these two blocks must change together.
            if (category == Category.BEND || category == Category.ALL)
            {
                sql.Append(
@"
          ,AE.AttributeValue AS ProcessTimeInSeconds
          ,AF.AttributeValue AS ProcessStatus
          ,AG.AttributeValue AS LayoutName
          ,AH.AttributeValue AS PunchName
          ,AI.AttributeValue AS DieName
          ,AJ.AttributeValue AS SetupNumber
          ,AK.AttributeValue AS DirectModeType");
            }
            // Eight opening parentheses, one for each LEFT JOIN from A2 to A9, each of which ends
            // with a closing parenthesis.
            sql.Append(
@"
  FROM
          ( ( ( ( ( ( ( (");
            // Seven more parentheses, one for each bending join from AE to AK.
            if (category == Category.BEND || category == Category.ALL)
            {
                sql.Append(
@"
          ( ( ( ( ( ( (");
            }
            // `Components_AS_AC` is a placeholder token, not a table. It is replaced by the
            // folder-filtered Components subquery once the whole SQL string is built. Each LEFT
            // JOIN reads one `SchemaAttributeNo` from Attributes for the component; a missing
            // attribute gives NULL instead of dropping the component.
            sql.Append(
@"
          Components_AS_AC
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 2 ) A2 ON AC.ComponentID=A2.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 3 ) A3 ON AC.ComponentID=A3.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 4 ) A4 ON AC.ComponentID=A4.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 5 ) A5 ON AC.ComponentID=A5.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 6 ) A6 ON AC.ComponentID=A6.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 7 ) A7 ON AC.ComponentID=A7.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 8 ) A8 ON AC.ComponentID=A8.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo= 9 ) A9 ON AC.ComponentID=A9.OwnerID)");
            if (category == Category.BEND || category == Category.ALL)
            {
                sql.Append(
@"
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=14 ) AE ON AC.ComponentID=AE.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=15 ) AF ON AC.ComponentID=AF.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=16 ) AG ON AC.ComponentID=AG.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=17 ) AH ON AC.ComponentID=AH.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=18 ) AI ON AC.ComponentID=AI.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=19 ) AJ ON AC.ComponentID=AJ.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM Attributes WHERE SchemaAttributeNo=20 ) AK ON AC.ComponentID=AK.OwnerID)");
            }
            // These placeholder tokens are later replaced by either the plain table with its alias
            // or the filtered subquery built above. Each join key adds one more column of the
            // composite key: component, then process, then sequence.
            sql.Append(
@"
) AS CP
INNER JOIN ProcessInstance_AS_PI ON CP.ComponentID=PI.ComponentID )
INNER JOIN PartProcessing_AS_PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
INNER JOIN ToolSetup_AS_TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )
");
            // Closes the fourth parenthesis that was opened only when `isNeedProgJoin` is true.
            if (isNeedProgJoin) sql.Append("INNER JOIN Documents_AS_PD ON TS.ProgramID=PD.OwnerID )");


            // The final map sends Components and attribute conditions to CP, because the attribute
            // values now live as CP columns. This fragment filters the joined result as a whole.
            tblNmAlias.Clear();
            tblNmAlias.Add("Components", "CP");

            tblNmAlias.Add("ProcessInstance", "PI");
            tblNmAlias.Add("PartProcessing", "PP");
            tblNmAlias.Add("ToolSetup", "TS");

            tblNmAlias.Add("Attributes", "CP"); // to Where clause

            //塑性加工(曲げ)条件追加 Start
            if (category == Category.BEND || category == Category.ALL)
            {
                // These extra keys are added only when the bending columns and joins were emitted,
                // so bending conditions have columns to refer to.
                tblNmAlias.Add("Attributes_forBEND", "CP");      // for join as Atrributes sql 

                //塑性加工(曲げ)条件追加 Start
                tblNmAlias.Add("Components_forBEND", "CP");      // Components sql 
            }
            //塑性加工(曲げ)条件追加 End

            // 2007/10/02 BS対応 [数値対応]
            if (isNeedProgJoin) tblNmAlias.Add("Documents_forProg", "PD");


            // If this fragment is empty, no WHERE has been written yet. Later clauses must then
            // open with WHERE instead of AND.
            string wheresql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
            if (wheresql.Length > 0)
            {
                sql.Append("WHERE \r\n");
                sql.Append(wheresql);

                // The angle filters apply only to `BLANK`; any other `angleType` value adds
                // nothing.
                if (category == Category.BLANK)
                {
                    switch (angleType)
                    {
                        // An angle counts as unset when it is NULL, empty or '0'.
                        case BlankSearchAngleType.NonAngle:
                            // 「未設定」の検索
                            sql.Append("\r\nAND\t(TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')\r\n");
                            break;

                        // Keeps a row whose own angle is unset. It also keeps a row when no
                        // ToolSetup row with the same component, process and sequence has an unset
                        // angle or an `UpdateTime` later than this row's.
                        case BlankSearchAngleType.UnReflectedAngle:
                            // 「未反映」の検索
                            sql.Append(
@"
AND
(	NOT EXISTS(
		SELECT 1 FROM ToolSetup AS TS2
		WHERE
			TS.ComponentID=TS2.ComponentID
			AND TS.ProcessID=TS2.ProcessID
			AND TS.SequenceID=TS2.SequenceID
			AND ( TS2.AssignmentAngle IS NULL OR TS2.AssignmentAngle = '' OR TS2.AssignmentAngle='0' OR TS.UpdateTime < TS2.UpdateTime )
		)
	OR (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')
)
");
                            break;
                    }
                }
            }
            else
            {
                // Same angle filters as above, but they must open the WHERE clause because the
                // condition fragment was empty.
                if (category == Category.BLANK)
                {
                    switch (angleType)
                    {
                        case BlankSearchAngleType.NonAngle:
                            // 「未設定」の検索
                            sql.Append("\r\nWHERE\r\n\t(TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')\r\n");
                            break;

                        case BlankSearchAngleType.UnReflectedAngle:
                            // 「未反映」の検索
                            sql.Append(
@"
WHERE
(	NOT EXISTS(
		SELECT 1 FROM ToolSetup AS TS2
		WHERE
			TS.ComponentID=TS2.ComponentID
			AND TS.ProcessID=TS2.ProcessID
			AND TS.SequenceID=TS2.SequenceID
			AND ( TS2.AssignmentAngle IS NULL OR TS2.AssignmentAngle = '' OR TS2.AssignmentAngle='0' OR TS.UpdateTime < TS2.UpdateTime )
		)
	OR (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')
)
");
                            break;
                    }
                }
            }

            // `hasWhere` repeats the exact cases above that wrote a WHERE, so the disable filter
            // joins with AND or starts its own WHERE. A NULL `DisableProcessing` counts as
            // enabled.
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // フィルターがONの場合加工無効作業出力フラグがオフ
                bool hasWhere = wheresql.Length > 0 || (category == Category.BLANK && (angleType == BlankSearchAngleType.NonAngle || angleType == BlankSearchAngleType.UnReflectedAngle));
                sql.Append(hasWhere ? " AND " : "\r\nWHERE ");
                sql.Append("(CP.DisableProcessing IS NULL OR CP.DisableProcessing=0) ");
            }


            // All token replacements come after the text is complete, because the tokens sit
            // inside several separate appends.
            string countSql = sql.ToString();

            string compSql2 = null;
            // The component condition fragment, with the `CZ` alias removed, is ANDed onto the
            // folder filter inside the AC subquery.
            if (whereSql.Length > 0)
                compSql2 = "(SELECT * FROM Components WHERE " + sqlFolderIds + " AND " + whereSql + ") AS AC";
            else
                compSql2 = "(SELECT * FROM Components WHERE " + sqlFolderIds + ") AS AC";
            // Each token appears once, so every Replace changes exactly one spot. When there are
            // no conditions, the PI, PP and TS tokens become plain aliased tables.
            countSql = countSql.Replace("Components_AS_AC", compSql2);

            countSql = countSql.Replace("ProcessInstance_AS_PI", piTableSql);
            countSql = countSql.Replace("PartProcessing_AS_PP", ppTableSql);
            countSql = countSql.Replace("ToolSetup_AS_TS", tsTableSql);
            if (isNeedProgJoin)
                countSql = countSql.Replace("Documents_AS_PD", pdTableSql);

            // The reader returns a single row with the column `num`.
            return _accessor.Select(countSql);
        }

        /// <summary>
        /// This method is get spot welding data list method.<br></br>
        /// </summary>
        /// <param name="rootCond">PISearchConditionRoot</param>
        /// <returns>I return search reader interface.If this method is error, return null.</returns>
        public VSDDDataReader GetWeldingDataList(PISearchConditionRoot rootCond, string FolderIds, bool withMultiToolSetups)
        {
            // `rootCond` is used directly below (`rootCond.Conditions`), so null is rejected up
            // front.
            if (null == rootCond)
            {
                throw new ArgumentNullException("rootCond");
            }

            // As in `PICount`, this map is cleared and refilled before each fragment request, so
            // that only the mapped tables' conditions are returned.
            Dictionary<string, string> tblNmAlias = new Dictionary<string, string>();

            // 2010/06/04 チップ図形保持対応 Start
            string sqlFolderIds = string.Format(
@"
    SELECT CC.ComponentID
    FROM ((Components CC LEFT JOIN ComponentPaths PC ON CC.ParentID=PC.LeafID) LEFT JOIN Components CP ON PC.NodeID=CP.ComponentID)
    WHERE CC.ParentID IN ({0}) OR CP.ParentID IN ({0})",
                    FolderIds);
            // 2010/06/04 チップ図形保持対応 End

            tblNmAlias.Clear();
            // Components conditions are requested under `CZ`, and the prefix is removed for use
            // inside the unqualified Components subquery.
            tblNmAlias.Add("Components", "CZ");
            string CompWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
            if (CompWhereSql.Length > 0)
            {
                CompWhereSql = CompWhereSql.Replace("CZ.", " ");
                // This fragment fills `{1}` right after `ComponentID IN ({0})`, so it needs a
                // leading AND. The leaf-exclusion clause appended next also starts with AND. That
                // clause always runs, so components sharing a top component with a 'SM'-type
                // component are always left out.
                CompWhereSql = " AND " + CompWhereSql;
            }

            // 2010/06/02 検査ビューの作成対応
            // 2010/06/17 チップ作成機能を無効化
            // ○作成者のオリジナルのデータをそのまま流用する場合は、最終パーツのみなので、List化は不要である。
            // 2010/06/30 作成機能を表示はしないが、データの存在は考慮する。
            // 検査ビュー内で最終パーツのみ表示するならば、この修正は不要。
                // チップ図形は子供がいないパーツとする。
            CompWhereSql += string.Format(
@"
    AND ComponentID NOT IN
	    (
        SELECT
        resultFamily.LeafID
        FROM
         ((Components AS Tops INNER JOIN ComponentPaths AS Family ON Family.NodeID=Tops.ComponentID ) 
         INNER JOIN Components AS Bros ON Family.LeafID=Bros.ComponentID) 
         INNER JOIN ComponentPaths AS resultFamily ON resultFamily.NodeID=Tops.ComponentID
        WHERE Tops.ParentID IN ({0})
        AND Bros.Type='SM'
	    )
",
                FolderIds);

            // This empty string fills `{2}` in the template, so that spot adds nothing to the SQL.
            string CompSql = String.Empty;

            tblNmAlias.Clear();
            tblNmAlias.Add("ProcessInstance", "PI");
            // With no conditions, this bare table name fills `{3}` and the template adds `AS PI`.
            // Otherwise a subquery with only the needed columns fills the same spot.
            string PISql = "ProcessInstance";
            string PIWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
            if (PIWhereSql.Length > 0)
            {
                // 不要なフィールドは取得しないように修正
                PISql = "(\r\nSELECT \r\n     ComponentID\r\n    ,ProcessID\r\n    ,InstanceName\r\n    ,InstanceComment\r\nFROM \r\n    ProcessInstance \r\nWHERE " + PIWhereSql.Replace("PI.", " ") + ")";
            }


            tblNmAlias.Clear();
            tblNmAlias.Add("PartProcessing", "PP");
            // The PartProcessing subquery must keep every column the template reads from PP, and
            // the join keys as well.
            string PPSql = "PartProcessing";
            string PPWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
            if (PPWhereSql.Length > 0)
            {
                // 不要なフィールドは取得しないように修正
                PPSql = "(\r\nSELECT \r\n     ComponentID\r\n    ,ProcessID\r\n    ,SequenceID\r\n    ,Category\r\n    ,ProcessComment\r\n    ,MachineName\r\n    ,ProcessType\r\n    ,ProcessName\r\n    ,AssySetupName\r\nFROM \r\n    PartProcessing \r\nWHERE " + PPWhereSql.Replace("PP.", " ") + ")";
            }

            tblNmAlias.Clear();
            tblNmAlias.Add("ToolSetup", "TS");
            // The ToolSetup column list must keep every TS column used by both templates,
            // `ProgramComment` included, which only the grouped form reads.
            string TSSql = "ToolSetup";
            string TSWhereSql = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
            if (TSWhereSql.Length > 0)
            {
                // 不要なフィールドは取得しないように修正
                TSSql = "(\r\nSELECT \r\n     ComponentID\r\n    ,ProcessID\r\n    ,SequenceID\r\n    ,NodeName\r\n    ,ProcessTimeInSeconds\r\n    ,Generator\r\n    ,IsMultiToolSetups\r\n    ,LayoutName\r\n    ,ProgramName\r\n    ,CreationTime\r\n    ,UpdateTime\r\n    ,ProcessStatus\r\n    ,ProgramID\r\n    ,PunchName\r\n    ,DieName\r\n    ,SetupNumber\r\n    ,ProgramComment\r\n    ,ProgramStatus\r\nFROM \r\n    ToolSetup \r\nWHERE " + TSWhereSql.Replace("TS.", " ") + ")";
            }


            //-------------------------//
            StringBuilder CompSql2 = new StringBuilder();
            // When true, each matching ToolSetup row gives its own result row. Otherwise rows are
            // grouped per component, process and sequence.
            if (withMultiToolSetups)
            {
                // 2010/06/04 チップ図形保持対応
                // 2010/06/04 検査ビューの作成対応
                // フィールド名はWeldListManager.CURSOR_FIELD_NAMESの定義に合せる。
                // 既存インタフェースに出力する場合は修正すること。
                CompSql2.Append(
@"
SELECT
 CX.ComponentID
,CX.Name
,CX.Type
,CX.ParentID
,CX.ParentName
,PI.ProcessID
,PI.InstanceName
,PP.SequenceID
,PP.Category
,PP.MachineName
,PP.ProcessName
,PP.AssySetupName
,TS.NodeName
,TS.ProcessTimeInSeconds
,TS.ProgramName
,TS.CreationTime
,TS.UpdateTime
,TS.ProgramID
,TS.ProgramStatus
FROM
    ( ( (
    (
    SELECT
         CA.ComponentID AS ComponentID
        ,CA.Name AS Name
        ,CA.Type AS Type
        ,CA.ParentID AS ParentID
        ,CB.Name AS ParentName
    FROM
        (SELECT ComponentID,Name,Type,ParentID From Components where ComponentID IN ({0}) {1}) AS CA
        LEFT JOIN Components AS CB ON CA.ParentID=CB.ComponentID
    {2}
    )  AS CX 
    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN {4} AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN {5} AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
");
                // The combined WHERE over all aliases is added only when the conditions contain an
                // OR. Without an OR, the per-table subqueries are the only filtering. The fragment
                // is appended to the format template, so `string.Format` still processes it.
                if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
                {
                    tblNmAlias.Clear();
                    tblNmAlias.Add("ToolSetup", "TS");
                    tblNmAlias.Add("PartProcessing", "PP");
                    tblNmAlias.Add("ProcessInstance", "PI");
                    tblNmAlias.Add("Components", "CX");
                    String sWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
                    if (sWhere.Length > 0)
                    {
                        CompSql2.Append("WHERE");
                        CompSql2.Append(sWhere);
                    }
                }
            }
            else
            {
                // In the grouped form, `FIRST` takes one ToolSetup row's value for each group, and
                // `MAX` takes the highest `ProgramStatus`. The selected columns outside these
                // aggregates must match the GROUP BY list below exactly.
                CompSql2.Append(
@"
SELECT
 CX.ComponentID
,CX.Name
,CX.Type
,CX.ParentID
,CX.ParentName
,PI.ProcessID
,PI.InstanceName
,PP.SequenceID
,PP.Category
,PP.MachineName
,PP.ProcessName
,PP.AssySetupName
,FIRST(TS.NodeName) AS NodeName
,FIRST(TS.ProcessTimeInSeconds) AS ProcessTimeInSeconds
,FIRST(TS.ProgramName) AS ProgramName
,FIRST(TS.CreationTime) AS CreationTime
,FIRST(TS.UpdateTime) AS UpdateTime
,FIRST(TS.ProgramID) AS ProgramID
,FIRST(TS.ProgramComment) AS ProgramComment
,MAX(TS.ProgramStatus) AS ProgramStatus
FROM
    ( ( (
    (
    SELECT
         CA.ComponentID AS ComponentID
        ,CA.Name AS Name
        ,CA.Type AS Type
        ,CA.ParentID AS ParentID
        ,CB.Name AS ParentName
    FROM
        (SELECT ComponentID,Name,Type,ParentID From Components where ComponentID IN ({0}) {1}) AS CA
        LEFT JOIN Components AS CB ON CA.ParentID=CB.ComponentID
    {2}
    )  AS CX 
    INNER JOIN {3} AS PI ON CX.ComponentID = PI.ComponentID )
    INNER JOIN {4} AS PP ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID)
    INNER JOIN {5} AS TS ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID)
");
                // The same OR-only combined WHERE as in the ungrouped branch. It must come before
                // GROUP BY so that it filters rows before they are grouped.
                if (PIOperatorUtil.hasOrCondition(rootCond.Conditions))
                {

                    tblNmAlias.Clear();
                    tblNmAlias.Add("ToolSetup", "TS");
                    tblNmAlias.Add("PartProcessing", "PP");
                    tblNmAlias.Add("ProcessInstance", "PI");
                    tblNmAlias.Add("Components", "CX");
                    String sWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref tblNmAlias);
                    if (sWhere.Length > 0)
                    {
                        CompSql2.Append("WHERE");
                        CompSql2.Append(sWhere);
                    }
                }
                // This list must hold every column selected without an aggregate above. Adding a
                // plain column to one list needs the same change in the other.
                CompSql2.Append(
@"
GROUP BY
 CX.ComponentID
,CX.Name
,CX.Type
,CX.ParentID
,CX.ParentName
,PI.ProcessID
,PI.InstanceName
,PP.SequenceID
,PP.Category
,PP.MachineName
,PP.ProcessName
,PP.AssySetupName
");
            }
            // The placeholders `{0}` to `{5}` are filled with the folder ID subquery, the
            // component conditions, the empty extra text, and the PI, PP and TS sources, in that
            // order.
            string strCusor = string.Format(CompSql2.ToString(),
                sqlFolderIds, CompWhereSql, CompSql, PISql, PPSql, TSSql);

            // Returns the reader from the accessor without changing it.
            return this._accessor.Select(strCusor);
        }

        /// <summary>
        /// This method is get PI Comlete package data method.<br></br>
        /// 塑性加工(曲げ)条件追加
        /// </summary>
        /// <param name="rootCond">PISearchConditionRoot</param>
        /// <param name="bCurrentOnly">default is true . true is instance is Latest data else , is all instace</param>
        /// <returns>I return search reader interface.If this method is error, return null.</returns>
        public VSDDDataReader GetPIList(PISearchConditionRoot rootCond,
                                        string compIDs,
                                        bool bCurrentOnly,
                                        BendingFlg bendingFlg)
        {
            // Fills in `AvailabilitySettingOff` as the disable-processing status, so callers of
            // this overload never pass one themselves.
            return this.GetPIList(rootCond, compIDs, bCurrentOnly, bendingFlg, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }
        #endregion
    }
}
