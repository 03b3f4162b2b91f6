/*
 * Builds SQL text for process-information lookups over the Components, ProcessInstance,
 * PartProcessing, ToolSetup, Attributes and Documents tables, and runs each query through the one
 * accessor held in _accessor. The constructor or the Accessor setter must supply that accessor
 * before any query runs. The simple lookups fill fixed templates, while PISearch assembles its
 * statement in pieces. PISearch writes placeholder tokens such as ProcessInstance_AS_PI and
 * rewrites them at the end, either into subqueries narrowed to one component or into plain table
 * references. Every query method except GetComponentIDByProgramID hands its open VSDDDataReader to
 * the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components;
using System.Text;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// PIに対するデータベース操作
    /// </summary>
    public partial class MdbPIOperator : IDbPIOperator, IDbHandling
    {        
        /// <summary>
        /// DB参照オブジェクト.
        /// </summary>
        private MdbAccessor _accessor = null;
        

        /// <summary>
        /// DB参照オブジェクトを取得・設定する
        /// </summary>
        public IDbAccessor Accessor
        {
            // Exposes the concrete MdbAccessor through the IDbAccessor interface, so callers need
            // not know which database kind backs the operator.
            get { return _accessor; }
            set
            {
                // The cast requires an MdbAccessor: any other IDbAccessor implementation throws
                // InvalidCastException here, while null passes the cast and is stored as is.
                _accessor = (MdbAccessor)value;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="MdbPIOperator"/> class.
        /// </summary>
        /// <param name="acces">The acces.</param>
        public MdbPIOperator(MdbAccessor acces)
        {
            // Every query method in this class sends its SQL through this accessor.
            _accessor = acces;
        }


        /// <summary>
        /// SQL文字列リテラル用に単一引用符をエスケープする
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ後の値</returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example A'B becomes A''B. A null input stays null, and string.Format then renders it
            // as empty text.
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// プログラムIDから検索キー1つに対するPIを取得する
        /// </summary>
        /// <param name="selKey">検索キー > キー=値 のマップを渡す</param>
        /// <returns></returns>
        public VSDDDataReader PISearch_ProgramID(Hashtable selKey)
        {
            // Uses AvailabilitySettingOff as the status; the overload below asks
            // ComDisableProcessing.IsRemoveDisableProcessing whether that status adds the
            // disabled-program filter.
            return PISearch_ProgramID(selKey, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// プログラムIDから検索キー1つに対するPIを取得する
        /// </summary>
        /// <param name="selKey">検索キー > キー=値 のマップを渡す</param>
        /// <returns></returns>
        public VSDDDataReader PISearch_ProgramID(Hashtable selKey,ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            // デフォルト検索SQL
            const string STDEFSQL = @"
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

            // The template starts from the ToolSetup rows with the given ProgramID and inner-joins
            // the matching component, so no row comes back unless both exist. PartProcessing,
            // ProcessInstance and Attributes are left joins, so their columns are null when they
            // are absent. Attributes join on the owner alone with SchemaAttributeNo 2 to 8, so one
            // tool setup yields one row per matching attribute row. The text, with its quoted
            // @ProgramID and @ComponentID tokens, goes with selKey through DBHandlingUtil.SqlMake
            // before it runs.
            string strSql = STDEFSQL;

            // 無効フラグ確認あり
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // The template has no WHERE of its own, so this clause follows the closing
                // parenthesis of the FROM part. A null ProgramDisabled counts as enabled, the same
                // as 0.
                strSql += @" WHERE (TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0)";
            }

            // SQL文のできあがり
            strSql = DBHandlingUtil.SqlMake(strSql, selKey);

            // The reader is returned open, and the caller owns it; GetComponentIDByProgramID shows
            // the pattern by disposing its own reader in a using block.
            return _accessor.Select(strSql);
        }



        /// <summary>
        /// コンポーネントIDから検索キー1つに対するPIを属性情報を取得しないで取得する
        /// </summary>
        /// <param name="selKey">検索キー > キー=値 のマップを渡す</param>
        /// <returns></returns>
        public VSDDDataReader PIComponentSearchNoAttr(Hashtable selKey)
        {
            // デフォルト検索SQL
            const string STDEFSQL = @"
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
,IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName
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

            // SQL文のできあがり
            string strSql = DBHandlingUtil.SqlMake(STDEFSQL, selKey);

            // Every join except Documents is inner, so a component without any ToolSetup row
            // yields nothing. Documents are limited to types 21000, 22000 and 23000 with names
            // ending in NCD, and a tool setup with several such documents appears once per
            // document, highest type first. AssignmentName carries NodeName only for Blanking rows
            // whose node is not '000'. This query has no disabled-program filter.
            return _accessor.Select(strSql);
        }

        /// <summary>
        /// PI情報検索
        /// </summary>
        /// <param name="rootCond">PI情報検索条件（ルート）.</param>
        /// <param name="componentIds">対象コンポーネントIDリスト</param>
        /// <param name="blFlg">左外部結合するかのフラグ.</param>
        /// <param name="condIsComponentIDOnly">検索条件にコンポーネントのみが設定されている場合true</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="angleType">検索角度条件.</param>
        /// <returns>PI取得結果</returns>
        public VSDDDataReader PISearch(
            PISearchConditionRoot rootCond, bool blFlg, string componentIds,
            bool condIsComponentIDOnly, string componentId,
            BlankSearchAngleType angleType)
        {
            // Forwards with AvailabilitySettingOff, in the same way as the one-key ProgramID
            // search.
            return PISearch(rootCond, blFlg, componentIds,
                    condIsComponentIDOnly, componentId,
                    angleType, ComDisableProcessing.DisableProcessingStatus.AvailabilitySettingOff);
        }

        /// <summary>
        /// PI情報検索
        /// </summary>
        /// <param name="rootCond">PI情報検索条件（ルート）.</param>
        /// <param name="blFlg">左外部結合するかのフラグ.</param>
        /// <param name="componentIds">対象コンポーネントIDリスト</param>
        /// <param name="condIsComponentIDOnly">検索条件にコンポーネントのみが設定されている場合true</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="angleType">検索角度条件.</param>
        /// <param name="disableProcessingStatus">無効フラグ．DB検索値が入っているので注意．</param>
        /// <returns>PI取得結果</returns>
        public VSDDDataReader PISearch(
            PISearchConditionRoot rootCond, bool blFlg, string componentIds,
            bool condIsComponentIDOnly, string componentId,
            BlankSearchAngleType angleType, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            /////////////////////////////////////////////////////
            // PIの取得SELECT文
            /////////////////////////////////////////////////////
            #region SELECT文

            Dictionary<string, string> alias = new Dictionary<string, string>();
            // Filled only in the multi-component branch; the single-component query ignores the
            // other conditions.
            string programInfoWhere = null;

            // 検索テーブルのエイリアス
            alias.Clear();
            // The first pass over the conditions maps only the Documents_forProg key, so the text
            // it returns is used as the Documents condition.
            alias["Documents_forProg"] = "PD"; // for PROGRAM情報

            // Stays false, with subProgramInfo empty, unless conditions produce Documents text;
            // the extra parenthesis, the Documents join and its later substitution all depend on
            // it.
            bool isProgramInfo = false;
            string subProgramInfo = string.Empty;

            // まず、PROGRAM(DOCUMENTS)の検索条件を取得する
            string subInfoWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref alias, 0);
            // Any non-empty text from the call with level 0 is treated as a Documents condition.
            if (subInfoWhere.Length > 0)
            {
                isProgramInfo = true;

                // Each "PD." prefix becomes a space so the condition runs against the bare
                // Documents table inside the subquery, which is then aliased PD; for example
                // PD.Name = 'X' becomes Name = 'X'.
                subProgramInfo = "(SELECT * FROM Documents WHERE " +
                    subInfoWhere.Replace("PD.", " ") + ") AS PD";
            }

            // For components whose Type starts with BEND or SDDBEND, many columns come from that
            // component's Attributes rows through correlated subqueries in place of the ToolSetup
            // or PartProcessing values. MaterialName and the material sizes fall back to
            // attributes when the ToolSetup value is null or empty. ComponentAdditionalID is
            // always empty text. FROM opens three parentheses, and each of the three inner joins
            // closes one.
            StringBuilder sbSQL = new StringBuilder()
                .AppendLine("SELECT")
                    .AppendLine(" CP.ComponentID")
                    .AppendLine(",CP.Name")
                    .AppendLine(",CP.Type")
                    .AppendLine(",CP.ParentID")
                    .AppendLine(",CP.Comment")
                    .AppendLine(",CP.ApplicationVersion")

                    //--------
                    // プログラミング情報
                    .AppendLine(",PI.ProcessID")
                    .AppendLine(",PI.InstanceName")
                    .AppendLine(",PI.InstanceComment")
                    .AppendLine(",PP.SequenceID")
                    .AppendLine(",PP.Category")
                    .AppendLine(",PP.ProcessComment")

                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 9 ), PP.MachineName) AS MachineName")

                    .AppendLine(",PP.ProcessType")
                    .AppendLine(",PP.ProcessName")
                    .AppendLine(",PP.DataType")                    // BENDING
                    .AppendLine(",PP.LaserMaterialName")           // BENDING
                    .AppendLine(",PP.AssySetupName")               // BENDING
                    .AppendLine(",PP.SelsavikType")                    // BENDING

                    //--------
                    // 素形情報
                    .AppendLine(",TS.NodeName")

                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 14 ), TS.ProcessTimeInSeconds) AS ProcessTimeInSeconds")

                 .AppendLine(",TS.Generator")
                 .AppendLine(",TS.IsMultiToolSetups")

            .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 16 ), TS.LayoutName) AS LayoutName")

                 .AppendLine(",TS.ProgramName")

                 //検索条件に[角度]項目を追加
                 .AppendLine(",TS.AssignmentAngle")
                 .AppendLine(",IIF((PP.Category = 'Blanking' AND TS.NodeName <> '000'), TS.NodeName, NULL) AS AssignmentName")
                 .AppendLine(",TS.Line")

                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.CreationTime, TS.CreationTime) AS CreationTime")
                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), CP.UpdateTime, TS.UpdateTime) AS UpdateTime")

                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 15 ), TS.ProcessStatus) AS ProcessStatus")

            .AppendLine(",TS.ProgramID")

                    .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 17 ), TS.PunchName) AS PunchName")

            .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 18 ), TS.DieName) AS DieName")

            .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 19 ), TS.SetupNumber) AS SetupNumber")

            .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 20 ), '') AS DirectModeType")

            .AppendLine(",'' AS ComponentAdditionalID")

            .AppendLine(",IIF((TS.MaterialName Is Null OR TS.MaterialName = ''), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 4 ), TS.MaterialName) AS MaterialName")

            .AppendLine(",(SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness")

            .AppendLine(",(SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material")

            .AppendLine(",(SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS [Open X]")

            .AppendLine(",(SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS [Open Y]")

            .AppendLine(",IIF((TS.MaterialSizeX Is Null OR TS.MaterialSizeX = ''), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 7 ), TS.MaterialSizeX) AS [Material Size X]")

            .AppendLine(",IIF((TS.MaterialSizeY Is Null OR TS.MaterialSizeY = ''), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 8 ), TS.MaterialSizeY) AS [Material Size Y]")

            .AppendLine(",TS.ProgramComment")

            .AppendLine(",(SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 21 ) AS Quantity")

                //コンポーネント属性情報
                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 22 ), PP.SelsavikType) AS SelsavikType")
                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 23 ), PP.ProcessType) AS ProcessType")
                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 24 ), TS.MaterialCode) AS MaterialCode")
                .AppendLine(",IIF(((CP.Type LIKE 'BEND%') OR (CP.Type LIKE 'SDDBEND%')), (SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 25 ), TS.SetupFlg) AS SetupFlg")
                .AppendLine(",(SELECT AttributeValue FROM Attributes WHERE CP.ComponentID = OwnerID AND SchemaAttributeNo = 26 ) AS Rotation")

                .AppendLine(",TS.Line")

                .AppendLine(",TS.Obverse")
                .AppendLine(",TS.RotationAngle")
               .AppendLine(",TS.ProgramStatus")
               .AppendLine(",TS.ProgramDisabled")

            .AppendLine("FROM")
            .AppendLine("( ( (");

            // オレオレな感じになっているが、存在チェックしないでInnerjoinすると
            // 処理時間が遅くなるので行っている。
            // プログラム情報(Documents)の条件指定されているとき
            if (isProgramInfo)
            {
                // Each join here sits inside its own parenthesis pair, so the fourth join on
                // Documents needs one more opening parenthesis, which the Documents join closes.
                sbSQL.Append("(");
            }

            // CP is a derived table that copies the component columns, renaming LastWriteTime to
            // UpdateTime, and adds one attribute value per SchemaAttributeNo as a column. The
            // outer IIF expressions read CP.CreationTime and CP.UpdateTime from it. Tokens such as
            // Components_AS_AC and ProcessInstance_AS_PI are not table references; they are
            // replaced once the whole text is built.
            sbSQL.Append(@"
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
          ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 26 ) AS Rotation
  FROM
          Components_AS_AC
) AS CP
INNER JOIN ProcessInstance_AS_PI ON CP.ComponentID=PI.ComponentID )
INNER JOIN PartProcessing_AS_PP  ON PI.ComponentID=PP.ComponentID AND PI.ProcessID=PP.ProcessID )
INNER JOIN ToolSetup_AS_TS       ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID )
");

            // プログラム情報(Documents)の条件指定されているとき、Documentsテーブルも結合する
            if (isProgramInfo)
            {
                // Closes the extra parenthesis opened for this case. Documents_AS_PD is swapped
                // further down for the filtered Documents subquery.
                sbSQL.Append(@"
INNER JOIN Documents_AS_PD       ON TS.ProgramID = PD.OwnerID)
");
            }

            ////1成分か、複数かチェック
            if (condIsComponentIDOnly)
            {
                // 1成分
                sbSQL.Append(string.Format("WHERE CP.ComponentID = '{0}' ", EscapeSqlLiteral(Component.GetRealId(componentId))));
            }
            else
            {
                
                // 複数成分
                sbSQL.Append(@"WHERE CP.ComponentID IN
(
").Append(componentIds).Append(@"
)
");
                ///////////////////////////////////////////////
                // PartProcessingの折曲専用角度
                ///////////////////////////////////////////////
                if (angleType == BlankSearchAngleType.All)
                {
                    // With All, a Blanking row is kept only when its AssignmentAngle is null,
                    // empty or '0'; rows of any other category are always kept.
                    sbSQL.Append("AND ((PP.Category = 'Blanking' AND (TS.AssignmentAngle IS NULL OR TS.AssignmentAngle = '' OR TS.AssignmentAngle = '0')) OR (PP.Category <> 'Blanking'))");
                }
                else if (angleType == BlankSearchAngleType.LatestUpdate)
                {
                    // With LatestUpdate, a row is kept if it is unangled or not Blanking, or if no
                    // enabled sibling ToolSetup row (same component, process and sequence) is
                    // unangled or newer. Example: a Blanking sequence with '90' updated first and
                    // '180' later: the '180' row has no newer sibling and is kept, and '90' is
                    // dropped. Add an enabled '0' row and both angled rows drop. A row never
                    // excludes itself, since its own UpdateTime is not less than itself.
                    sbSQL.Append(@"AND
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

                // 検索テーブルのエイリアス
                alias.Clear();
                // The second pass maps every table key to its alias in this query.
                alias["Components"] = "CP";
                alias["ProcessInstance"] = "PI";
                alias["PartProcessing"] = "PP";
                alias["ToolSetup"] = "TS";
                // Both attribute keys map to CP because attribute values are columns of the
                // derived CP table.
                alias["Attributes"] = "CP";            // 属性情報
                alias["Attributes_forBEND"] = "CP";    // 属性情報 BENDプロジェクトで使用する
                alias["Documents_forProg"] = "PD"; // for PROGRAM情報

                // SQLの設定
                programInfoWhere = PIOperatorUtil.GetWhereFromPIConditions(rootCond, ref alias);
                // Condition text follows the IN list and any angle clause with AND, so all of them
                // must hold.
                if (programInfoWhere.Length > 0)
                {
                    sbSQL.Append("AND \r\n    ");
                    sbSQL.Append(programInfoWhere);
                }
            }

            // 無効フラグを使用している場合は条件に加える
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Both branches have already written a WHERE, so AND is always valid here.
                sbSQL.Append(" AND ( TS.ProgramDisabled IS NULL OR TS.ProgramDisabled = 0 ) ");
            }

            // Swapping INNER JOIN for LEFT JOIN works on the finished text, so with blFlg set it
            // also covers the Documents join; the pattern ends in a space to match how each join
            // is written.
            string strSql = sbSQL.ToString();

            // 左外部結合の条件があったとき
            if (blFlg)
            {
                // innerになっているところを
                // leftouterに変更する
                strSql = strSql.Replace("INNER JOIN ", "LEFT JOIN ");
            }

            // For one component the tables are narrowed by id inside each subquery. The id comes
            // from the first condition of rootCond, which must be a PIComponentIDCondition or the
            // cast throws. It passes through Component.GetRealId and quote escaping, as the WHERE
            // value did.
            if (condIsComponentIDOnly)
            {
                // SQLのメモリ読み込みを行うため、
                // WHERE句からのみSQLに条件を追加する。
                string realComponentID = EscapeSqlLiteral(Component.GetRealId(((PIComponentIDCondition)rootCond.Conditions[0]).Value));

                strSql = strSql.Replace("ProcessInstance_AS_PI", "(SELECT * FROM ProcessInstance WHERE ComponentID='" + realComponentID + "') AS PI");
                strSql = strSql.Replace("PartProcessing_AS_PP", "(SELECT * FROM PartProcessing WHERE ComponentID='" + realComponentID + "') AS PP");
                strSql = strSql.Replace("ToolSetup_AS_TS", "(SELECT * FROM ToolSetup WHERE ComponentID='" + realComponentID + "') AS TS");
                strSql = strSql.Replace("Components_AS_AC", "(SELECT * FROM Components WHERE ComponentID='" + realComponentID + "' ) AS AC");
                strSql = strSql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE OwnerID='" + realComponentID + "' AND");
                strSql = strSql.Replace("Components_AS_CB", "(SELECT * FROM Components WHERE ComponentID='" + realComponentID + "' ) AS CB");

            }
            else
            {
                // With several components the tokens become plain table references, and the IN
                // list in the WHERE clause does the narrowing.
                strSql = strSql.Replace("ProcessInstance_AS_PI", "ProcessInstance AS PI");
                strSql = strSql.Replace("PartProcessing_AS_PP", "PartProcessing AS PP");
                strSql = strSql.Replace("ToolSetup_AS_TS", "ToolSetup AS TS");
                strSql = strSql.Replace("Components_AS_AC", "Components AS AC");
                strSql = strSql.Replace("FROM_Attributes_WHERE", "FROM Attributes WHERE");
                strSql = strSql.Replace("Components_AS_CB", "Components AS CB");

                // プログラム情報(Documents)の条件指定されているとき
                if (isProgramInfo)
                {
                    // Only reached when Documents text exists; subProgramInfo is the parenthesised
                    // Documents subquery aliased PD.
                    strSql = strSql.Replace("Documents_AS_PD", subProgramInfo);
                }
            }

            // All tokens are resolved at this point, and the open reader goes to the caller.
            return _accessor.Select(strSql);

            #endregion SELECT文
        }

        /// <summary>
        /// 検索対象フォルダIDの配下のコンポーネント一覧を取得する
        /// </summary>
        /// <param name="folderId">フォルダID</param>
        /// <param name="isBlanking">ブランキング技術からの呼び出しかどうか</param>
        /// <returns>コンポーネントID</returns>
        public VSDDDataReader GetComponentIDs(string folderId, bool isBlanking)
        {
            // folderId is placed verbatim inside IN ( ... ), so it must already be a
            // comma-separated list of quoted ids, for example 'F1','F2'.
            StringBuilder sbSql = new StringBuilder();
            if (isBlanking)
            {
                // Returns each leaf of type SEM or MOL that has a path node whose parent is one of
                // the folders. There is no DISTINCT, so a leaf with several such path nodes is
                // returned more than once.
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
                // Joins ComponentPaths to Components by NodeID without a type filter, so leaves of
                // every type are returned.
                sbSql.Append(@"
        SELECT LeafID From ComponentPaths, Components 
            WHERE ComponentID = NodeID
            AND ParentID IN ( {0} )
");
            }

            // The only braces in either template are the {0} placeholder, so string.Format fills
            // it and changes nothing else.
            string sql = string.Format(sbSql.ToString(), folderId);

            return _accessor.Select(sql);
        }


        /// <summary>
        /// プログラムIDからコンポーネントIDを取得する
        /// 無ければnull
        /// </summary>
        /// <param name="programID">プログラムID</param>
        /// <returns>コンポーネントID(無ければnull)</returns>
        public string GetComponentIDByProgramID(string programID)
        {
            string sql = "SELECT ComponentID FROM ToolSetup WHERE ProgramID='{0}'";
            // The id is escaped because it sits inside a quoted literal.
            sql = string.Format(sql, EscapeSqlLiteral(programID));

            // Stays null when no ToolSetup row has this ProgramID.
            string result = null;

            // Disposing the reader ends it even on the early return inside the loop.
            using (VSDDDataReader dr = _accessor.Select(sql))
            {
                int count = 0;
                while (dr.Read())
                {
                    // A second row returns null at once. Two ToolSetup rows with this ProgramID
                    // give null even when both hold the same ComponentID, so null means either no
                    // match or more than one.
                    if (count > 0)
                    {
                        return null;
                    }

                    // Only the first row's ComponentID is kept; a second row leads to the null
                    // return above.
                    result = dr.GetString("ComponentID");
                    ++count;
                }
            }

            // Holds the ComponentID only when exactly one row matched.
            return result;
        }
    }
}
