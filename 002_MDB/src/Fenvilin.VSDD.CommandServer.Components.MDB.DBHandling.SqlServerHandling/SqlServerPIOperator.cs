/*
 * Builds SQL Server query text for process-information lookups over the component, process
 * instance, part processing, tool setup, attribute and document tables, and runs each query
 * through the shared accessor, returning the reader it yields. PISearch_ProgramID and
 * PIComponentSearchNoAttr use fixed templates whose quoted '@key' placeholders
 * DBHandlingUtil.SqlMake fills from a Hashtable. PISearch assembles its text step by step from a
 * condition tree, a blank-angle mode, a join-widening flag and a disabled-program status, then
 * rewrites marker tokens into table names or per-component subqueries. GetComponentIDs and
 * GetComponentIDByProgramID are small lookups of leaf component IDs and of a program's owning
 * component. The accessor must be set, through the constructor or the Accessor property, before
 * any query runs.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using Fenvilin.VSDD.Components;
    using DBHandling;
    using Common;
    using Shell.PISearchConditions;

    /// <summary>
    /// ProcessInformationのオペレータ(SQL Server)
    /// </summary>
    public partial class SqlServerPIOperator : IDbPIOperator, IDbHandling
    {
        /// <summary>
        /// IDbHandling のプロパティ Accessor
        /// </summary>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor
        {
            // Returns the stored accessor through the interface type, so callers see only
            // IDbAccessor members.
            get { return this._accessor; }
            // The setter casts to SqlServerAccessor, so assigning an accessor of any other type
            // throws InvalidCastException, while null passes the cast and is stored.
            set { this._accessor = (SqlServerAccessor)value; }
        }

        /// <summary>
        /// SqlServerPIOperatorクラスのオブジェクトを生成します。
        /// </summary>
        /// <param name="acces">SqlServerAccessor</param>
        public SqlServerPIOperator(SqlServerAccessor acces)
        {
            // This accessor runs every query in the class; the constructor does not check it, so a
            // null accessor fails only when a query method calls Select.
            this._accessor = acces;
        }

        /// <summary>
        /// 工数情報を検索する(ProgramID指定)(ProcessInformation用)
        /// </summary>
        /// <param name="selKey">検索キー値</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader PISearch_ProgramID(System.Collections.Hashtable selKey)
        {
            // Passes AvailabilitySettingOff; ComDisableProcessing.IsRemoveDisableProcessing alone
            // decides whether that status adds the disabled-program filter.
            return this.PISearch_ProgramID(selKey, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// 工数情報を検索する(ProgramID指定)(ProcessInformation用)
        /// </summary>
        /// <param name="selKey">検索キー値</param>
        /// <param name="disableProcessingStatus">無効工程ステータス</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader PISearch_ProgramID(System.Collections.Hashtable selKey, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // ToolSetup rows for the program drive the query. The component must exist (inner
            // join), while part processing, process instance and attributes are left-joined, so a
            // tool setup without matching process rows still returns, with NULLs in those columns.
            // The attribute join matches on component only, so each tool setup row repeats once
            // per matching attribute row; one setup with five such attributes gives five rows that
            // differ only in SchemaAttributeNo and AttributeValue. The quoted '@ProgramID' and
            // '@ComponentID' tokens are SQL string literals, so only SqlMake's text replacement
            // gives them values.
            string strSql = @"
SELECT 
CP.ComponentID
,CP.Name
,CP.Type
,CP.ParentID
,PI.ProcessID
,PI.InstanceName
,PI.InstanceComment
,PP.SequenceID
,PP.Category
,PP.ProcessComment
,PP.MachineName
,PP.ProcessType
,PP.ProcessName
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
,TS.MaterialName
,TS.MaterialSizeX AS [Material Size X]
,TS.MaterialSizeY AS [Material Size Y]
,TS.ProgramComment
,CP.Comment
,CP.ApplicationVersion
,C.SchemaAttributeNo 
,C.AttributeValue
FROM 
( ( ( (  
                 (SELECT * FROM ToolSetup WHERE ProgramID='@ProgramID')         AS TS
      INNER JOIN (SELECT * FROM Components WHERE ComponentID='@ComponentID')      AS CP ON TS.ComponentID=CP.ComponentID)
    LEFT JOIN    (SELECT * FROM PartProcessing WHERE ComponentID='@ComponentID')  AS PP ON TS.ComponentID=PP.ComponentID AND TS.ProcessID=PP.ProcessID AND TS.SequenceID=PP.SequenceID)
  LEFT JOIN      (SELECT * FROM ProcessInstance WHERE ComponentID='@ComponentID') AS PI ON TS.ComponentID=PI.ComponentID AND TS.ProcessID=PI.ProcessID)
LEFT JOIN (SELECT * FROM Attributes WHERE OwnerID='@ComponentID' AND SchemaAttributeNo IN (2,3,4,5,6,7,8)) AS C ON TS.ComponentID=C.OwnerID)
";
            // The filter is appended after the closing parenthesis of the FROM clause, as the
            // query's only WHERE; a NULL ProgramDisabled counts as enabled.
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                strSql += " WHERE (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0)";
            }

            // Placeholders are filled after the optional WHERE is added, so SqlMake sees the
            // finished statement.
            strSql = DBHandlingUtil.SqlMake(strSql, selKey);

            // The reader is returned open; the caller owns it and must dispose it, as
            // GetComponentIDByProgramID does with a using block.
            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// 工数情報を検索する(ComponentID指定)(ComponentInformation用)
        /// </summary>
        /// <param name="selKey">検索キー値 (componentId)</param>
        /// <returns>VSDDDataReader (ComponentID,Name,Type,ParentID,ProcessID,InstanceName,SequenceID,Category,MachineName,ProcessType,ProcessName,NodeName,ProcessTimeInSeconds,LayoutName,ProgramName,ProgramID,AssignmentAngle,AssignmentName,Line,ProgDocType,Obverse,RotationAngle,ProgramDisabled,ProgramStatus)</returns>
        public VSDDDataReader PIComponentSearchNoAttr(System.Collections.Hashtable selKey)
        {
            // Every join except Documents is inner, so a component lacking a process instance,
            // part processing or tool setup returns no rows. AssignmentName carries the node name
            // only for Blanking rows whose node is not '000'. The Documents join keeps only
            // documents of the three listed types whose name ends in NCD; a program with several
            // such documents yields one row per document, and the ordering puts the highest
            // document type first within each node. The placeholder here is spelled
            // '@componentId', which differs in case from the ones in PISearch_ProgramID.
            string strSql = @"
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
,PD.Type AS ProgDocType
,TS.Obverse
,TS.RotationAngle
,TS.ProgramDisabled
,TS.ProgramStatus
FROM
( ( ( (
(SELECT * FROM Components WHERE ComponentID='@componentId' ) AS CP
INNER JOIN (SELECT * FROM ProcessInstance WHERE ComponentID='@componentId') AS PI ON CP.ComponentID=PI.ComponentID )
INNER JOIN (SELECT * FROM PartProcessing WHERE ComponentID='@componentId') AS PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
INNER JOIN (SELECT * FROM ToolSetup WHERE ComponentID='@componentId')      AS TS  ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )
LEFT  JOIN (SELECT * FROM Documents WHERE Type IN ('21000','22000','23000') AND Name LIKE '%NCD') AS PD ON TS.ProgramID=PD.OwnerID )
ORDER By PI.ProcessID, PP.SequenceID, TS.NodeName, PD.Type DESC
";

            // SqlMake replaces '@componentId' inside the subqueries from the selKey entry.
            strSql = DBHandlingUtil.SqlMake(strSql, selKey);

            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// ComponentInformation 工数検索
        /// </summary>
        /// <param name="rootCond">検索条件</param>
        /// <param name="blFlg">指定コンポーネント内のProgramID指定フラグ</param>
        /// <param name="componentIds">IN句用ComponentID文字列 (esql = ComponentIDの場合はList.ToString())</param>
        /// <param name="condIsComponentIDOnly">検索条件がComponentIDのみかどうか trueであれば検索条件がComponentIDのみ</param>
        /// <param name="componentId">ComponentIDのみ検索の場合のセットに使用するID (SQLのサブクエリ用)</param>
        /// <param name="angleType">ブランク検索角度指定</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader PISearch(PISearchConditionRoot rootCond, bool blFlg, string componentIds, bool condIsComponentIDOnly, string componentId, Fenvilin.VSDD.Components.ProcessInformation.BlankSearchAngleType angleType)
        {
            // Passes AvailabilitySettingOff so that IsRemoveDisableProcessing decides, as in the
            // other overload pair, whether disabled programs are filtered.
            return this.PISearch(rootCond, blFlg, componentIds, condIsComponentIDOnly, componentId, angleType, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// ComponentInformation 工数検索
        /// </summary>
        /// <param name="rootCond">検索条件</param>
        /// <param name="blFlg">指定コンポーネント内のProgramID指定フラグ</param>
        /// <param name="componentIds">IN句用ComponentID文字列 (esql = ComponentIDの場合はList.ToString())</param>
        /// <param name="condIsComponentIDOnly">検索条件がComponentIDのみかどうか trueであれば検索条件がComponentIDのみ</param>
        /// <param name="componentId">ComponentIDのみ検索の場合のセットに使用するID (SQLのサブクエリ用)</param>
        /// <param name="angleType">ブランク検索角度指定</param>
        /// <param name="disableProcessingStatus">無効工程ステータス</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader PISearch(PISearchConditionRoot rootCond, bool blFlg, string componentIds, bool condIsComponentIDOnly, string componentId, Fenvilin.VSDD.Components.ProcessInformation.BlankSearchAngleType angleType, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // aFromTable maps condition table keys to SQL aliases for
            // PIOperatorUtil.GetWhereFromPIConditions. It is first loaded with the document alias
            // alone to get the document conditions, then reloaded with every alias for the main
            // WHERE.
            Dictionary<string, string> aFromTable = new Dictionary<string, string>();
            string strWhere = null;

            // Documentsテーブル検索条件の部分を抜き出す。
            // それに応じてSQL文を生成する。
            aFromTable.Clear();
            aFromTable["Documents_forProg"] = "PD";
            bool isDocumentSearch = false;
            string docTableProg = string.Empty; ;
            // This call passes the extra 0 argument with only Documents_forProg mapped; a
            // non-empty result switches on the document join, and an empty one leaves the query
            // without it.
            string docWhereProg = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref aFromTable, 0, ComponentsConst.ServerType.SqlServer);
            if (docWhereProg.Length > 0)
            {
                isDocumentSearch = true;
                // Removing the "PD." prefixes lets the fragment run directly inside a subquery
                // over Documents; for example "PD.Name = 'x'" becomes " Name = 'x'". Re-aliasing
                // the subquery as PD keeps the later join on TS.ProgramID = PD.OwnerID valid.
                docTableProg = "(SELECT * FROM Documents WHERE " + docWhereProg.Replace("PD.", " ") + ") AS PD";
            }

            // SQL生成
            StringBuilder sbSql = new StringBuilder();
            // Many columns below use CASE on CP.Type beginning with BEND or SDDBEND to take the
            // component's pivoted attribute value instead of the tool setup or part processing
            // value.
            sbSql.AppendLine("SELECT");
            sbSql.AppendLine( " CP.ComponentID");
            sbSql.AppendLine(",CP.Name");
            sbSql.AppendLine(",CP.Type");
            sbSql.AppendLine(",CP.ParentID");
            sbSql.AppendLine(",CP.Comment");
            sbSql.AppendLine(",CP.ApplicationVersion");
            sbSql.AppendLine(",PI.ProcessID");
            sbSql.AppendLine(",PI.InstanceName");
            sbSql.AppendLine(",PI.InstanceComment");
            sbSql.AppendLine(",PP.SequenceID");
            sbSql.AppendLine(",PP.Category");
            sbSql.AppendLine(",PP.ProcessComment");

            // BEND工程は、Componentsの値をデフォルト値とする。
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.MachineName ELSE PP.MachineName END AS MachineName");
            sbSql.AppendLine(",PP.ProcessType");
            sbSql.AppendLine(",PP.ProcessName");
            sbSql.AppendLine(",PP.DataType");
            sbSql.AppendLine(",PP.LaserMaterialName");
            sbSql.AppendLine(",PP.AssySetupName");
            sbSql.AppendLine(",PP.SelsavikType");
            sbSql.AppendLine(",TS.NodeName");
            // For bend types the time comes from the component attribute, so every tool setup row
            // of a bend component reports the same value.
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.ProcessTimeInSeconds ELSE TS.ProcessTimeInSeconds END AS ProcessTimeInSeconds");
            sbSql.AppendLine(",TS.Generator");
            sbSql.AppendLine(",TS.IsMultiToolSetups");

            // BEND工程は、Componentsの値をデフォルト値とする。
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.LayoutName ELSE TS.LayoutName END AS LayoutName");
            sbSql.AppendLine(",TS.ProgramName");
            sbSql.AppendLine(",TS.AssignmentAngle");
            // This uses the same AssignmentName rule as PIComponentSearchNoAttr: node name for
            // non-'000' Blanking rows, NULL otherwise.
            sbSql.AppendLine(",CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName");
            sbSql.AppendLine(",TS.Line");
            // BEND工程は、Componentsの値をデフォルト値とする。
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.CreationTime ELSE TS.CreationTime END AS CreationTime");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.UpdateTime ELSE TS.UpdateTime END AS UpdateTime");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.ProcessStatus ELSE TS.ProcessStatus END AS ProcessStatus");
            sbSql.AppendLine(",TS.ProgramID");
            // BEND工程は、Componentsの値をデフォルト値とする。
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.PunchName ELSE TS.PunchName END AS PunchName");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.DieName ELSE TS.DieName END AS DieName");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.SetupNumber ELSE TS.SetupNumber END SetupNumber");
            // Non-bend rows get an empty string rather than NULL for DirectModeType, and
            // ComponentAdditionalID is always an empty-string column, so the result keeps a fixed
            // shape.
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.DirectModeType ELSE '' END DirectModeType");
            sbSql.AppendLine(",'' AS ComponentAdditionalID");
            // The tool setup's material name wins unless it is NULL or empty; with TS.MaterialName
            // '' and a component attribute 'X', the column returns 'X'.
            sbSql.AppendLine(",CASE WHEN (TS.MaterialName Is Null OR TS.MaterialName = '') THEN CP.MaterialName ELSE TS.MaterialName END AS MaterialName");
            sbSql.AppendLine(",CP.Thickness");
            sbSql.AppendLine(",CP.Material");
            sbSql.AppendLine(",CP.OpenX AS [Open X]");
            sbSql.AppendLine(",CP.OpenY AS [Open Y]");
            // Material sizes use the same fallback, tool setup value first and then the component
            // attribute when the setup's value is NULL or empty.
            sbSql.AppendLine(",CASE WHEN (TS.MaterialSizeX Is Null OR TS.MaterialSizeX = '') THEN CP.MaterialSizeX ELSE TS.MaterialSizeX END [Material Size X]");
            sbSql.AppendLine(",CASE WHEN (TS.MaterialSizeY Is Null OR TS.MaterialSizeY = '') THEN CP.MaterialSizeY ELSE TS.MaterialSizeY END [Material Size Y]");
            sbSql.AppendLine(",TS.ProgramComment");
            sbSql.AppendLine(",CP.Quantity");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.SelsavikType ELSE PP.SelsavikType END AS SelsavikType");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.ProcessType ELSE PP.ProcessType END AS ProcessType");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.MaterialCode ELSE TS.MaterialCode END AS MaterialCode");
            sbSql.AppendLine(",CASE WHEN (CP.Type LIKE 'BEND%' OR CP.Type LIKE 'SDDBEND%') THEN CP.SetupFlg ELSE TS.SetupFlg END AS SetupFlg");
            sbSql.AppendLine(",CP.Rotation");
            sbSql.AppendLine(",TS.Line");
            sbSql.AppendLine(",TS.Obverse");
            sbSql.AppendLine(",TS.RotationAngle");
            sbSql.AppendLine(",TS.ProgramStatus");
            sbSql.AppendLine(",TS.ProgramDisabled");
            sbSql.AppendLine("FROM");
            // Three opening parentheses pair with the closing ones after the PI, PP and TS joins;
            // one more is added for the document join when present.
            sbSql.AppendLine("( ( (");
            // The extra parenthesis is closed by the ")" at the end of the Documents join appended
            // below.
            if (isDocumentSearch) { sbSql.Append("("); }

            // Documentsのサブクエリを入れるのでカッコをつける
            sbSql.Append(@"
(
  SELECT
           AC.ComponentID AS ComponentID
          ,AC.Name AS Name
          ,AC.Type AS Type
          ,AC.ParentID AS ParentID
          ,AC.Comment AS Comment
          ,AC.ApplicationVersion AS ApplicationVersion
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
          ,AQ.AttributeValue AS Rotation
  FROM
          ( ( ( ( ( (  ( ( ( ( ( ( ( ( ( ( ( ( ( ( (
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
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=21 ) AL ON AC.ComponentID=AL.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=22 ) AM ON AC.ComponentID=AM.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=23 ) AN ON AC.ComponentID=AN.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=24 ) AO ON AC.ComponentID=AO.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=25 ) AP ON AC.ComponentID=AP.OwnerID)
          LEFT JOIN (SELECT OwnerID, AttributeValue FROM_Attributes_WHERE SchemaAttributeNo=26 ) AQ ON AC.ComponentID=AQ.OwnerID)
) AS CP
INNER JOIN ProcessInstance_AS_PI ON CP.ComponentID=PI.ComponentID )
INNER JOIN PartProcessing_AS_PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
INNER JOIN ToolSetup_AS_TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )
");

            // This inner join keeps only rows whose program has a document matching the document
            // conditions, unless blFlg later widens it to a left join.
            if (isDocumentSearch)
            {
                sbSql.Append(@"
INNER JOIN Documents_AS_PD       ON TS.ProgramID = PD.OwnerID)
");
            }

            // ComponentIDによる検索か
            if (condIsComponentIDOnly)
            {
                // The ID resolved by Component.GetRealId has its quotes doubled, then its braces
                // doubled so that the later string.Format restores them; "a{1}" becomes "a{{1}}"
                // here and "a{1}" after formatting. This WHERE uses the componentId argument,
                // while the subquery rewrites further down use the value of rootCond's first
                // condition.
                sbSql.Append(string.Format(@"WHERE CP.ComponentID = '{0}' ", EscapeSqlValue(Component.GetRealId(componentId))).Replace("{", "{{").Replace("}", "}}"));
            }
            else
            {
                // ComponentIDによる検索ではない
                // 指定したコンポーネントのみを参照した検索
                sbSql.Append(@"WHERE CP.ComponentID IN
(
{0}
)
");

                // In Assignment mode, Blanking rows are kept only when their assignment angle is
                // NULL, empty or '0'; non-Blanking rows are always kept.
                if (angleType == Fenvilin.VSDD.Components.ProcessInformation.BlankSearchAngleType.Assignment)
                {
                    sbSql.Append(@"AND ((PP.Category = 'Blanking' AND (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')) OR (PP.Category <> 'Blanking'))");
                }
                else if (angleType == Fenvilin.VSDD.Components.ProcessInformation.BlankSearchAngleType.FrequentlySelected)
                {
                    // In FrequentlySelected mode, a row is kept when it passes the Assignment
                    // test, or when no enabled tool setup for the same component, process and
                    // sequence passes that test or has a later UpdateTime. For example, for
                    // Blanking setups at 90 (newest) and 180 with no 0-degree setup, only the 90
                    // row remains; if an enabled 0-degree setup exists, only that row remains.
                    sbSql.Append(@"AND
(
	NOT EXISTS(
		SELECT 1 FROM ToolSetup AS TS2
		WHERE
			TS.ComponentID=TS2.ComponentID
			AND TS.ProcessID=TS2.ProcessID
			AND TS.SequenceID=TS2.SequenceID
			AND ( ((PP.Category = 'Blanking' AND (TS2.AssignmentAngle IS NULL OR TS2.AssignmentAngle = '' OR TS2.AssignmentAngle = '0')) OR (PP.Category <> 'Blanking')) OR TS.UpdateTime < TS2.UpdateTime )
			AND ( TS2.ProgramDisabled IS NULL OR TS2.ProgramDisabled = 0 )
	)
	OR ((PP.Category = 'Blanking' AND (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')) OR (PP.Category <> 'Blanking'))
)");
                }

                // Attributes and Attributes_forBEND both map to CP because attribute values are
                // columns of the pivoted CP table, not a separate join.
                aFromTable.Clear();
                aFromTable["Components"] = "CP";
                aFromTable["ProcessInstance"] = "PI";
                aFromTable["PartProcessing"] = "PP";
                aFromTable["ToolSetup"] = "TS";
                aFromTable["Attributes"] = "CP";
                aFromTable["Attributes_forBEND"] = "CP";
                aFromTable["Documents_forProg"] = "PD";
                // This overload omits the 0 argument. Its fragment is joined with AND after the IN
                // list and any angle filter, and its braces are doubled so string.Format leaves
                // them intact.
                strWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref aFromTable, ComponentsConst.ServerType.SqlServer);
                if (strWhere.Length > 0)
                {
                    sbSql.Append("AND \r\n    ");
                    sbSql.Append(strWhere.Replace("{", "{{").Replace("}", "}}"));
                }
            }

            // Both branches above have already written a WHERE, so this condition can always start
            // with AND.
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sbSql.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }

            // Format puts componentIds into the IN list's {0}, so it must already be IN-list text
            // such as "'A','B'". The ComponentID-only branch has no {0}, so there componentIds has
            // no effect.
            string strSql = string.Format(sbSql.ToString(), componentIds);

            if (blFlg)
            {
                // Turning every inner join into a left join keeps components that have no process
                // instance, part processing, tool setup or matching document; such rows carry
                // NULLs in the joined columns.
                strSql = strSql.Replace("INNER JOIN ", "LEFT JOIN ");
            }

            // ComponentIDによる検索か
            if (condIsComponentIDOnly)
            {
                // The cast requires rootCond's first condition to be a PIComponentIDCondition.
                // Each marker then becomes a subquery limited to this component, so every table is
                // narrowed before the joins. FROM_Attributes_WHERE gains an OwnerID test ending in
                // AND, which joins onto the SchemaAttributeNo test that follows the marker.
                string strComponentID = EscapeSqlValue(Component.GetRealId(((PIComponentIDCondition)rootCond.Conditions[0]).Value));
                strSql = strSql.Replace("ProcessInstance_AS_PI", "(SELECT * FROM ProcessInstance WHERE ComponentID='" + strComponentID + "') AS PI");
                strSql = strSql.Replace("PartProcessing_AS_PP", "(SELECT * FROM PartProcessing WHERE ComponentID='" + strComponentID + "') AS PP");
                strSql = strSql.Replace("ToolSetup_AS_TS", "(SELECT * FROM ToolSetup WHERE ComponentID='" + strComponentID + "') AS TS");
                strSql = strSql.Replace("Components_AS_AC", "(SELECT * FROM Components WHERE ComponentID='" + strComponentID + "' ) AS AC");
                strSql = strSql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE OwnerID='" + strComponentID + "' AND");
                strSql = strSql.Replace("Components_AS_CB", "(SELECT * FROM Components WHERE ComponentID='" + strComponentID + "' ) AS CB");
            }
            else
            {
                // Here the markers become plain table names, and the only component restriction is
                // the IN list.
                strSql = strSql.Replace("ProcessInstance_AS_PI", "ProcessInstance AS PI");
                strSql = strSql.Replace("PartProcessing_AS_PP", "PartProcessing AS PP");
                strSql = strSql.Replace("ToolSetup_AS_TS", "ToolSetup AS TS");
                strSql = strSql.Replace("Components_AS_AC", "Components AS AC");
                strSql = strSql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE");
                strSql = strSql.Replace("Components_AS_CB", "Components AS CB");
                if (isDocumentSearch)
                {
                    // The document marker is swapped for the filtered Documents subquery built at
                    // the start.
                    strSql = strSql.Replace("Documents_AS_PD", docTableProg);
                }
            }

            // The reader is returned open, and the caller must dispose it.
            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// フォルダID(理論的にはnull,は親Itemで, パートbom,また は”bom”文字の含まれているフォルダのID)から子ComponentのIDを取る
        /// </summary>
        /// <param name="folderId">フォルダID</param>
        /// <param name="isBlanking">ブランキング工数検索かどうか</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader GetComponentIDs(String folderId, Boolean isBlanking)
        {
            StringBuilder sbSql = new StringBuilder();

            // For blanking, the query returns only SEM or MOL leaves reached through
            // ComponentPaths from nodes whose parent is in the folder list. Otherwise it returns
            // every leaf of such nodes, with no type filter. Neither query uses DISTINCT, so a
            // leaf appears once per matching path row.
            if (isBlanking)
            {
                sbSql.Append(@"
SELECT 
	CZ.ComponentID AS LeafID
FROM 
        ( SELECT
            CC.ComponentID,
            CC.ParentID
          FROM
            ((
            Components CC
            INNER JOIN ComponentPaths PC ON CC.ComponentID=PC.LeafID )
            INNER JOIN Components CP ON PC.NodeID = CP.ComponentID )
          WHERE
            CP.ParentID IN ( {0} )
            AND ((CC.Type = 'SEM') OR (CC.Type = 'MOL'))
        ) AS CZ
");
            }
            else
            {
                sbSql.Append(@"
        SELECT LeafID From ComponentPaths, Components 
            WHERE ComponentID = NodeID
            AND ParentID IN ( {0} )
");
            }

            // folderId is inserted as-is inside IN ( ), so it must already be IN-list text such as
            // "'F1','F2'". Braces inside it are not parsed because it is a format argument, not
            // part of the format string.
            string strSql = string.Format(sbSql.ToString(), folderId);
            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// プログラムIDに該当するコンポーネントのIDを取得する
        /// </summary>
        /// <param name="programID">プログラムID</param>
        /// <returns>コンポーネントID</returns>
        public string GetComponentIDByProgramID(string programID)
        {
            string strSql = "SELECT ComponentID FROM ToolSetup WHERE ProgramID='{0}'";
            // The program ID has its single quotes doubled before it is placed inside the quoted
            // literal.
            strSql = string.Format(strSql, EscapeSqlValue(programID));

            string strComponentID = null;

            // The using block disposes the reader on both the early return and the normal exit.
            using (VSDDDataReader dr = this._accessor.Select(strSql))
            {
                // No row returns null, and one row returns its ComponentID. A second row returns
                // null at once, so two tool setups with the same program ID also give null, even
                // when both belong to the same component.
                int count = 0;
                while (dr.Read())
                {
                    // 複数ヒットは対象外
                    if (count > 0)
                    {
                        return null;
                    }
                    strComponentID = dr.GetString("ComponentID");
                    count++;
                }
            }
            return strComponentID;
        }

        #region deivate method

        /// <summary>
        /// SQL文字列リテラル用に値をエスケープする
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ後の値</returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote, so "a'b" becomes "a''b" inside a SQL literal; null is
            // returned as null, and string.Format then renders it as an empty value.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// SqlServerAccessor
        /// </summary>
        private SqlServerAccessor _accessor;

        #endregion
    }
}
