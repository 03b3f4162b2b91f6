/*
 * Builds SQL Server query text that lists the components found under given parent IDs, counts
 * those components, and produces a sheet-focused listing. Each statement runs through the single
 * accessor held in _accessor and comes back as a VSDDDataReader. Every listing method appends, in
 * order, a select list, a join chain, a WHERE on the parent IDs, the caller's raw predicate,
 * optional disable-processing, assembly-type and component-ID filters, and an ORDER BY.
 * GetOrderSQL builds that ORDER BY for both ExtendSearch overloads, while SheetSearch uses a fixed
 * one. The public ExtendSearchCount picks one of two counting queries by hasPIMachineName. The
 * accessor, supplied through the constructor or the Accessor property, is the only state the
 * methods share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Shell.SearchCondition;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// 各検索処理実装クラス(SqlServer)。
    /// </summary>
    public class SqlServerSearch : IDbSearch, IDbHandling
    {
        #region プロパティ
        /// <summary>
        /// Accessor used by every query method. It is kept as the concrete SqlServerAccessor type,
        /// so the Accessor setter has to cast whatever it receives.
        /// </summary>
        private CommandServer.MDB.Accessor.SqlServerAccessor _accessor;
        /// <summary>
        /// データベースアクセサを取得・設定します。
        /// </summary>
        public CommandServer.MDB.Accessor.IDbAccessor Accessor
        {
            get
            {
                return this._accessor;
            }
            set
            {
                // The cast throws InvalidCastException for an IDbAccessor that is not a
                // SqlServerAccessor, while a null value passes the cast and is stored as null.
                this._accessor = (SqlServerAccessor)value;
            }
        }
        #endregion

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="acces">データベースアクセサ</param>
        public SqlServerSearch(SqlServerAccessor acces)
        {
            // Stores the accessor as given, with no check here; a null accessor leads to a
            // NullReferenceException when a query method calls Select on it.
            this._accessor = acces;
        }

        #region 一般ドキュメントID一覧で使用する検索処理
        /// <summary>
        /// 「一般ドキュメントID一覧」で使用する検索リストを返します。
        /// </summary>
        /// <param name="idList">取得条件。取得するデータに含める管理IDの一覧を指定</param>
        /// <param name="hasDocuments">取得条件取得するドキュメント情報が必要かどうか</param>
        /// <param name="hasPIMachineName">オプションユーザー設定により、PARTPROCESSING に対する条件付きソートかどうか</param>
        /// <param name="whereString">取得条件。条件指定文を指定。条件なしの場合は空文字</param>
        /// <returns>検索結果リスト</returns>
        public VSDDDataReader ExtendSearch(string idList
                                            , bool hasDocuments
                                            , bool hasPIMachineName
                                            , string whereString
                                            , List<WcfSortOrder> sorters
                                            , ComDisableProcessing.DisableProcessingStatus disableProcessingStatus
                                            , DXDisplayTarget mode
                                            , List<string> componentPartsIDs)
        {
            // 引数チェック
            if (whereString == null)
            {
                // A null predicate is rejected up front, while an empty string means no extra
                // condition; the other arguments are not checked here.
                throw new ArgumentNullException("whereString");
            }

            // sqlbuff collects the complete statement. selectString holds only the core join
            // chain, so the same chain can be embedded in whichever of the four wrappers the flags
            // pick below.
            StringBuilder sqlbuff = new StringBuilder();
            StringBuilder selectString = new StringBuilder();

            sqlbuff.AppendLine();
            sqlbuff.AppendLine("SELECT ");
            // Ranks the top component's type for sorting: SEM 1, SM 2, SDD 3, SDD-B 4, BEND or a
            // type beginning with "BEND$" 5, SDDBEND or a type beginning with "SDDBEND$" 6,
            // anything else 99. In SQL Server LIKE the dollar sign is an ordinary character, so
            // "BEND$X" ranks 5 while "BENDX" falls to 99. This column is ordinal 1 of the select
            // list, which the default ORDER BY sorts on.
            sqlbuff.AppendLine("    CASE WHEN PT.Type = 'SEM' THEN 1");
            sqlbuff.AppendLine("           WHEN PT.Type = 'SM' THEN 2 ");
            sqlbuff.AppendLine("           WHEN PT.Type = 'SDD' THEN 3 ");
            sqlbuff.AppendLine("           WHEN PT.Type = 'SDD-B' THEN 4 ");
            sqlbuff.AppendLine("           WHEN PT.Type = 'BEND' THEN 5 ");
            sqlbuff.AppendLine("           WHEN PT.Type like 'BEND$%' THEN 5 ");
            sqlbuff.AppendLine("           WHEN PT.Type = 'SDDBEND' THEN 6 ");
            sqlbuff.AppendLine("           WHEN PT.Type like 'SDDBEND$%' THEN 6 ");
            sqlbuff.AppendLine("           ELSE 99 END AS TopTypePriority, ");

            // Same ranking applied to the listed component's own type. At ordinal 2 it is the last
            // key of the default ORDER BY.
            sqlbuff.AppendLine("    CASE WHEN CC.Type = 'SEM' THEN 1");
            sqlbuff.AppendLine("           WHEN CC.Type = 'SM' THEN 2 ");
            sqlbuff.AppendLine("           WHEN CC.Type = 'SDD' THEN 3 ");
            sqlbuff.AppendLine("           WHEN CC.Type = 'SDD-B' THEN 4 ");
            sqlbuff.AppendLine("           WHEN CC.Type = 'BEND' THEN 5 ");
            sqlbuff.AppendLine("           WHEN CC.Type like 'BEND$%' THEN 5 ");
            sqlbuff.AppendLine("           WHEN CC.Type = 'SDDBEND' THEN 6 ");
            sqlbuff.AppendLine("           WHEN CC.Type like 'SDDBEND$%' THEN 6 ");
            sqlbuff.AppendLine("           ELSE 99 END AS TypePriority, ");

            // ComponentID sits at ordinal 3, which the default ORDER BY also uses, so inserting or
            // moving any of the first three columns silently changes the default order.
            sqlbuff.AppendLine("    CC.ComponentID AS ComponentID, ");
            sqlbuff.AppendLine("    PT.ParentID AS ParentParentID, ");
            sqlbuff.AppendLine("    CC.ParentID AS ParentID, ");
            sqlbuff.AppendLine("    PT.Name AS TopComponentName, ");
            sqlbuff.AppendLine("    PT.Type AS TopComponentType, ");
            sqlbuff.AppendLine("    CC.Name AS Name, ");
            sqlbuff.AppendLine("    CC.Type AS Type, ");
            sqlbuff.AppendLine("    CC.Uses AS Uses, ");
            sqlbuff.AppendLine("    CC.Comment AS Comment, ");
            sqlbuff.AppendLine("    CC.CreationTime AS CreationTime, ");
            sqlbuff.AppendLine("    CC.LastWriteTime AS LastWriteTime, ");
            sqlbuff.AppendLine("    CC.withSEM, ");
            sqlbuff.AppendLine("    CC.withBlankLaser, ");
            sqlbuff.AppendLine("    CC.withBlankPunch, ");
            sqlbuff.AppendLine("    CC.withBlankPunchLaser, ");
            sqlbuff.AppendLine("    CC.withBend, ");
            sqlbuff.AppendLine("    CC.withWeld, ");
            sqlbuff.AppendLine("    CC.withAttach, ");
            sqlbuff.AppendLine("    CC.withOrthographic, ");
            sqlbuff.AppendLine("    CC.withDrawing, ");
            sqlbuff.AppendLine("    CC.withAssembly, ");
            sqlbuff.AppendLine("    CC.FastenerTotal, ");
            sqlbuff.AppendLine("    CC.withBMF, ");
            sqlbuff.AppendLine("    CC.withIGA, ");
            sqlbuff.AppendLine("    CC.DisableProcessing, ");
            sqlbuff.AppendLine("    CP.Hop AS Hop, ");
            // Prefers a component whose RelatedID points at CC (CR1) and falls back to the
            // component that CC.RelatedID points at (CR2) only when no CR1 exists. If several
            // components point at CC, each one produces its own result row.
            sqlbuff.AppendLine("    CASE WHEN CR1.ComponentID Is Null THEN CR2.ComponentID ELSE CR1.ComponentID END RelatedID ");
            // CPARENT is a LEFT JOIN, so ParentName is NULL when CC.ParentID matches no component.
            sqlbuff.AppendLine("    , CPARENT.Name as ParentName ");
            // CCC holds the components whose parent is CC. FormatVersion is 1 for a component with
            // no children and 0 otherwise, and the CCC join repeats CC once per child.
            sqlbuff.AppendLine("    ,CASE WHEN CCC.ComponentID IS NULL THEN 1 ELSE 0 END AS FormatVersion  ");
            sqlbuff.AppendLine("    ,CC.NumberReferenced  ");
            sqlbuff.AppendLine("    ,CC.CustomerName  ");
            sqlbuff.AppendLine("    ,CC.AssySizeX  ");
            sqlbuff.AppendLine("    ,CC.AssySizeY  ");
            sqlbuff.AppendLine("    ,CC.AssySizeZ  ");
            sqlbuff.AppendLine("    ,CC.ApplicationVersion  ");
            // Gives 1 only when CC has no children and NumberReferenced is exactly 0; a NULL
            // NumberReferenced fails the comparison and gives 0.
            sqlbuff.AppendLine("    ,CASE WHEN CCC.ComponentID IS NULL AND CC.NumberReferenced = 0 THEN 1 ELSE 0 END AS IsTopComponent  ");
            // Counts ComponentReference rows whose ReferenceComponentID is CC. Referencing
            // components whose RecycleBinFlg is neither 0 nor NULL are not counted.
            sqlbuff.AppendLine("    ,(SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = CC.ComponentID AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount ");

            // The bracketed aliases keep spaces in the result column names, so readers of the
            // result see "Open X", "Material Size X" and so on rather than the table column names.
            sqlbuff.AppendLine("    , CC.Material, CC.Thickness, CC.MaterialName, CC.OpenX AS [Open X], CC.OpenY AS [Open Y], CC.MaterialSizeX AS [Material Size X], CC.MaterialSizeY AS [Material Size Y], CC.MachineName, CC.Status, CC.DueTime ");
            sqlbuff.AppendLine("    , CC.StartTime, CC.EndTime, CC.ProcessTimeInSeconds, CC.ProcessStatus, CC.LayoutName, CC.PunchName, CC.DieName, CC.SetupNumber, CC.DirectModeType ");
            sqlbuff.AppendLine("    , CC.Quantity, CC.SelsavikType, CC.ProcessType, CC.MaterialCode, CC.SetupFlg, CC.Rotation, CC.Line, CC.Obverse, CC.RotationAngle, CC.ExistSYPK ");

            sqlbuff.AppendLine("FROM ");

            // Seven opening parentheses, one for each join up to PT, each closed right after its
            // ON clause. The ToolSetup join sits outside them, so a new join inside the chain
            // needs its own matching parenthesis pair.
            selectString.AppendLine("( ( ( ( ( ( ( ");
            selectString.AppendLine("Components AS CC");
            selectString.AppendLine("LEFT JOIN");
            selectString.AppendLine("Components AS CCC ON CC.ComponentID = CCC.ParentID )");
            selectString.AppendLine("LEFT JOIN");
            selectString.AppendLine("TubeInfo TI ON CC.ComponentID = TI.ComponentID )");
            selectString.AppendLine("LEFT JOIN");
            selectString.AppendLine("Components AS CR1 ON CC.ComponentID = CR1.RelatedID )");
            selectString.AppendLine("LEFT JOIN");
            selectString.AppendLine("Components AS CR2 ON CC.RelatedID = CR2.ComponentID )");
            selectString.AppendLine("LEFT JOIN");
            selectString.AppendLine("Components AS CPARENT ON CC.ParentID = CPARENT.ComponentID )");
            selectString.AppendLine("INNER JOIN");
            // Both of these joins are inner joins. A component appears only if it is the leaf of
            // at least one ComponentPaths row whose node exists, and it appears once per such
            // path, with PT as that node and Hop taken from the path.
            selectString.AppendLine("ComponentPaths AS CP ON CC.ComponentID = CP.LeafID )");
            selectString.AppendLine("INNER JOIN");
            selectString.AppendLine("Components AS PT ON CP.NodeID = PT.ComponentID )");
            selectString.AppendLine("LEFT JOIN");
            // No ToolSetup or TubeInfo column is in the select list, so the TS and TI aliases are
            // reachable here only from whereString.
            selectString.AppendLine("ToolSetup AS TS ON TS.ComponentID = CC.ComponentID");

            #region 指定フォルダ配下のコンポーネント一覧を抽出するためのFROM句生成
            // The four branches cover every combination of the two flags. PrI and PP exist only
            // when hasPIMachineName is true, and DC only when hasDocuments is true, so whereString
            // may name them only under the matching flag. Each of these LEFT JOINs can repeat a
            // component once per matching process or document row.
            if (hasDocuments & hasPIMachineName)
            {
                // Documents付き＆IsPIMachineNameSortがONの場合
                sqlbuff.Append($@"
        (
            (
                (
{selectString}
                ) 
                LEFT JOIN
				    ProcessInstance AS PrI
			    ON CC.ComponentID = PrI.ComponentID
		    )
		    LEFT JOIN
			    PartProcessing AS PP
		    ON (
				    PrI.ProcessID = PP.ProcessID
			    )
			    AND
			    (
				    PrI.ComponentID = PP.ComponentID
			    )
	    )
	    LEFT JOIN
		    (SELECT 
				OwnerID
			    ,DocumentID
			    ,Name       AS DocumentName
			    ,Type       AS DocumentType
		    FROM  
	    	    Documents ) AS DC
	    ON CC.ComponentID = DC.OwnerID
");
            }
            else if (hasDocuments && !hasPIMachineName)
            {
                // Documents付きで、オプションユーザー設定によるソート指定がなしの場合
                sqlbuff.Append($@"
                (
{selectString}
                )
			    LEFT JOIN
			    (SELECT 
				     OwnerID
				    ,DocumentID
				    ,Name       AS DocumentName
				    ,Type       AS DocumentType
				FROM  
	    			Documents ) AS DC
			    ON CC.ComponentID = DC.OwnerID
    ");
            }
            else if (!hasDocuments && hasPIMachineName)
            {
                // Documentsなしで、IsPIMachineNameSortがONの場合
                sqlbuff.Append($@"
            (
                (
{selectString}
                )
			    LEFT JOIN
				    ProcessInstance AS PrI
			    ON CC.ComponentID = PrI.ComponentID
		    )
		    LEFT JOIN
			    PartProcessing AS PP
		    ON (
			    	PrI.ProcessID = PP.ProcessID
			    )
			AND
			    (
			    	PrI.ComponentID = PP.ComponentID
			    )
");
            }
            else
            {
                // Documentsなしで、オプションユーザー設定によるソート指定がなしの場合
                sqlbuff.Append($@"{selectString}");
            }
            #endregion

            // Keeps only components under a path node whose ParentID is in idList. idList is
            // inserted verbatim, so it must be a non-empty, comma-separated list of SQL literals;
            // for example "'F1','F2'" yields PT.ParentID IN ('F1','F2').
            sqlbuff.AppendLine("WHERE");
            sqlbuff.AppendLine($"PT.ParentID IN ({idList})");

            // whereString is placed after an AND, so it must be a bare predicate; an empty string
            // adds nothing.
            if (whereString.Length > 0)
            {
                sqlbuff.AppendLine("AND");
                sqlbuff.Append(whereString);
            }

            Dictionary<string, object> parameters = null;
            // Component IDs go in as numbered parameters rather than literals. For ["x","y"] the
            // text becomes " AND CC.ComponentID IN (@componentID0,@componentID1)" and the
            // dictionary maps those names to "x" and "y". With a null or empty list no filter is
            // added and parameters stays null.
            if(componentPartsIDs != null && componentPartsIDs.Count > 0)
            {
                // The lambda captures count, which both decides where commas go and numbers the
                // parameter names in list order.
                int count = 0;

                parameters = new Dictionary<string, object>();

                sqlbuff.Append(" AND CC.ComponentID IN (");
                componentPartsIDs.ForEach(x => {
                    if(count != 0)
                    {
                        sqlbuff.Append(",");
                    }

                    sqlbuff.Append("@componentID");
                    sqlbuff.Append(count);
                    parameters.Add($"@componentID{count}", x);
                    count++;
                });
                sqlbuff.Append(")");
            }

            // When IsRemoveDisableProcessing returns true, only components whose DisableProcessing
            // is NULL or 0 are kept.
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sqlbuff.Append(" AND (CC.DisableProcessing IS NULL OR CC.DisableProcessing = 0) ");
            }

            // ASSY keeps both ASSY and TUBEASSY rows, NOT_ASSY keeps all other types, and any
            // other mode adds no type condition. Under NOT_ASSY a NULL type is also dropped,
            // because comparisons with NULL are never true.
            if (mode.Equals(DXDisplayTarget.ASSY))
            {
                sqlbuff.Append(" AND (CC.Type = 'ASSY' OR CC.Type = 'TUBEASSY') ");
            }

            if (mode.Equals(DXDisplayTarget.NOT_ASSY))
            {
                sqlbuff.Append(" AND (CC.Type <> 'ASSY' AND CC.Type <> 'TUBEASSY') ");
            }

            // GetOrderSQL always returns a clause that starts with ORDER BY. Its default form
            // sorts by ordinals 1, 3 and 2 of this select list.
            sqlbuff.AppendLine(GetOrderSQL(sorters));

            string sql = sqlbuff.ToString();
            // parameters is null when no component IDs were given.
            return this._accessor.Select(sql, parameters);
        }
        #endregion

        #region 一般ドキュメントID一覧(板金)で使用する検索処理
        /// <summary>
        /// 「一般ドキュメントID一覧(板金)」で使用する検索リストを返します。
        /// </summary>
        /// <param name="idList">取得条件。取得するデータに含める管理IDの一覧を指定</param>
        /// <param name="hasDocuments">取得条件取得するドキュメント情報が必要かどうか</param>
        /// <param name="hasPIMachineName">オプションユーザー設定により、PARTPROCESSING に対する条件付きソートかどうか</param>
        /// <param name="whereString">取得条件。条件指定文を指定。条件なしの場合は空文字</param>
        /// <returns>検索結果リスト</returns>
        public VSDDDataReader SheetSearch(string idList
                                            , bool hasDocuments
                                            , bool hasPIMachineName
                                            , string whereString
                                            , ComDisableProcessing.DisableProcessingStatus disableProcessingStatus
                                            , DXDisplayTarget mode)
        {
            // 引数チェック
            if (whereString == null)
            {
                // Same check as in ExtendSearch: null is rejected, and an empty string means no
                // extra predicate.
                throw new ArgumentNullException("whereString");
            }

            StringBuilder sqlbuff = new StringBuilder();
            StringBuilder selectString = new StringBuilder();

            // The columns from here to the FROM must match the second SELECT of the UNION below in
            // count and order, because UNION pairs columns by position.
            sqlbuff.AppendLine("SELECT ");
            sqlbuff.AppendLine("    CC.ComponentID AS ComponentID, ");
            sqlbuff.AppendLine("    PT.ParentID AS ParentParentID, ");
            sqlbuff.AppendLine("    CC.ParentID AS ParentID, ");
            sqlbuff.AppendLine("    PT.Name AS TopComponentName, ");
            sqlbuff.AppendLine("    PT.Type AS TopComponentType, ");
            sqlbuff.AppendLine("    CC.Name AS Name, ");
            sqlbuff.AppendLine("    CC.Type AS Type, ");
            sqlbuff.AppendLine("    CC.Uses AS Uses, ");
            sqlbuff.AppendLine("    CC.Comment AS Comment, ");
            sqlbuff.AppendLine("    CC.CreationTime AS CreationTime, ");
            sqlbuff.AppendLine("    CC.LastWriteTime AS LastWriteTime, ");
            sqlbuff.AppendLine("    CC.withSEM, ");
            sqlbuff.AppendLine("    CC.withBlankLaser, ");
            sqlbuff.AppendLine("    CC.withBlankPunch, ");
            sqlbuff.AppendLine("    CC.withBlankPunchLaser, ");
            sqlbuff.AppendLine("    CC.withBend, ");
            sqlbuff.AppendLine("    CC.withWeld, ");
            sqlbuff.AppendLine("    CC.withAttach, ");
            sqlbuff.AppendLine("    CC.withOrthographic, ");
            sqlbuff.AppendLine("    CC.withDrawing, ");
            sqlbuff.AppendLine("    CC.withAssembly, ");
            sqlbuff.AppendLine("    CC.FastenerTotal, ");
            sqlbuff.AppendLine("    CC.withBMF, ");
            sqlbuff.AppendLine("    CC.withIGA, ");
            sqlbuff.AppendLine("    CC.DisableProcessing, ");
            sqlbuff.AppendLine("    CC.ApplicationVersion, ");
            sqlbuff.AppendLine("    CP.Hop AS Hop, ");
            // Same CR1-before-CR2 choice as in ExtendSearch.
            sqlbuff.AppendLine("    CASE WHEN CR1.ComponentID Is Null THEN CR2.ComponentID ELSE CR1.ComponentID END RelatedID, ");
            // Rows from this SELECT carry '1' here and NULL in the two vCam columns. Rows from the
            // UNION half carry NULL here and fill SheetvCamName and SheetvCamType, so a reader can
            // tell the two kinds apart.
            sqlbuff.AppendLine("    '1' AS ThisIsConditionHit, ");
            sqlbuff.AppendLine("    NULL AS SheetvCamName, ");
            sqlbuff.AppendLine("    NULL AS SheetvCamType ");
            sqlbuff.AppendLine("    ,CC.NumberReferenced ");
            sqlbuff.AppendLine("    ,CC.CustomerName ");
            sqlbuff.AppendLine("    ,CC.AssySizeX ");
            sqlbuff.AppendLine("    ,CC.AssySizeY ");
            sqlbuff.AppendLine("    ,CC.AssySizeZ ");
            sqlbuff.AppendLine("    ,(SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = CC.ComponentID  AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount");

            sqlbuff.AppendLine("    , CC.Material, CC.Thickness, CC.MaterialName, CC.OpenX AS [Open X], CC.OpenY AS [Open Y], CC.MaterialSizeX AS [Material Size X], CC.MaterialSizeY AS [Material Size Y], CC.MachineName, CC.Status, CC.DueTime ");
            sqlbuff.AppendLine("    , CC.StartTime, CC.EndTime, CC.ProcessTimeInSeconds, CC.ProcessStatus, CC.LayoutName, CC.PunchName, CC.DieName, CC.SetupNumber, CC.DirectModeType ");
            sqlbuff.AppendLine("    , CC.Quantity, CC.SelsavikType, CC.ProcessType, CC.MaterialCode, CC.SetupFlg, CC.Rotation, CC.Line, CC.Obverse, CC.RotationAngle, CC.ExistSYPK ");

            sqlbuff.AppendLine("FROM ");

            // This join chain is shorter than the one in ExtendSearch. CCC, TubeInfo, CPARENT and
            // ToolSetup are absent, so whereString here cannot name those aliases.
            selectString.Append(@" 
	            (
		            (
			            (
				            Components AS CC
				            LEFT JOIN
					            Components AS CR1
				            ON CC.ComponentID = CR1.RelatedID
			            )
			            LEFT JOIN
				            Components AS CR2
			            ON CC.RelatedID = CR2.ComponentID
		            )
		            INNER JOIN
			            ComponentPaths AS CP
		            ON CC.ComponentID = CP.LeafID
	            )
	            INNER JOIN
		            Components AS PT
	            ON CP.NodeID = PT.ComponentID
");

            #region 指定フォルダ配下のコンポーネント一覧を抽出するためのFROM句生成
            // Same four-way wrapping as in ExtendSearch: PrI and PP exist only with
            // hasPIMachineName, and DC only with hasDocuments.
            if (hasDocuments & hasPIMachineName)
            {
                // Documents付き＆IsPIMachineNameSortがONの場合
                sqlbuff.Append($@"
        (
            (
                (
{selectString}
                ) 
                LEFT JOIN
				    ProcessInstance AS PrI
			    ON CC.ComponentID = PrI.ComponentID
		    )
		    LEFT JOIN
			    PartProcessing AS PP
		    ON (
				    PrI.ProcessID = PP.ProcessID
			    )
			    AND
			    (
				    PrI.ComponentID = PP.ComponentID
			    )
	    )
	    LEFT JOIN
		    (SELECT 
				OwnerID
			    ,DocumentID
			    ,Name       AS DocumentName
			    ,Type       AS DocumentType
		    FROM  
	    	    Documents ) AS DC
	    ON CC.ComponentID = DC.OwnerID
");
            }
            else if (hasDocuments && !hasPIMachineName)
            {
                // Documents付きで、オプションユーザー設定によるソート指定がなしの場合
                sqlbuff.Append($@"
                (
{selectString}
                )
			    LEFT JOIN
			    (SELECT 
				     OwnerID
				    ,DocumentID
				    ,Name       AS DocumentName
				    ,Type       AS DocumentType
				FROM  
	    			Documents ) AS DC
			    ON CC.ComponentID = DC.OwnerID
    ");
            }
            else if (!hasDocuments && hasPIMachineName)
            {
                // Documentsなしで、IsPIMachineNameSortがONの場合
                sqlbuff.Append($@"
            (
                (
{selectString}
                )
			    LEFT JOIN
				    ProcessInstance AS PrI
			    ON CC.ComponentID = PrI.ComponentID
		    )
		    LEFT JOIN
			    PartProcessing AS PP
		    ON (
			    	PrI.ProcessID = PP.ProcessID
			    )
			AND
			    (
			    	PrI.ComponentID = PP.ComponentID
			    )
");
            }
            else
            {
                // Documentsなしで、オプションユーザー設定によるソート指定がなしの場合
                sqlbuff.Append($@"{selectString}");
            }
            #endregion

            sqlbuff.Append(@"
WHERE 
");

            // idList goes in verbatim and must be a non-empty list of SQL literals. It is inserted
            // again inside the UNION half.
            sqlbuff.Append($"PT.ParentID IN ({idList})");

            // whereString is joined with AND and must be a bare predicate.
            if (whereString.Length > 0)
            {
                sqlbuff.Append(@" 
    AND ");
                sqlbuff.Append(whereString);
            }

            // This filter and the type filters below apply to the first SELECT only; the UNION
            // half sees none of them and does not see whereString either.
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sqlbuff.Append(" AND (CC.DisableProcessing IS NULL OR CC.DisableProcessing = 0) ");
            }

            // Unlike ExtendSearch, ASSY here matches only the type 'ASSY', and NOT_ASSY excludes
            // only 'ASSY', so TUBEASSY rows stay in.
            if (mode.Equals(DXDisplayTarget.ASSY))
            {
                sqlbuff.Append(" AND CC.Type = 'ASSY' ");
            }

            if (mode.Equals(DXDisplayTarget.NOT_ASSY))
            {
                sqlbuff.Append(" AND CC.Type <> 'ASSY' ");
            }

            // For ASSY the result is the first SELECT alone. For every other mode, rows for sheet
            // documents are added.
            if (!mode.Equals(DXDisplayTarget.ASSY))
            {
                // UNION, unlike UNION ALL, drops duplicate rows across the whole result, including
                // repeats that the first SELECT's joins produce.
                sqlbuff.AppendLine("union ");
                sqlbuff.AppendLine("SELECT ");
                sqlbuff.AppendLine(" CS.ComponentID    AS ComponentID, ");
                sqlbuff.AppendLine(" PS.ParentID       AS ParentParentID, ");
                sqlbuff.AppendLine(" CS.ParentID       AS ParentID, ");
                sqlbuff.AppendLine(" PS.Name           AS TopComponentName, ");
                sqlbuff.AppendLine(" PS.Type           AS TopComponentType, ");
                sqlbuff.AppendLine(" CS.Name           AS Name, ");
                sqlbuff.AppendLine(" CS.Type           AS Type, ");
                sqlbuff.AppendLine(" CS.Uses           AS Uses, ");
                sqlbuff.AppendLine(" CS.Comment        AS Comment, ");
                sqlbuff.AppendLine(" CS.CreationTime   AS CreationTime, ");
                sqlbuff.AppendLine(" CS.LastWriteTime  AS LastWriteTime, ");
                sqlbuff.AppendLine(" CS.withSEM        AS withSEM, ");
                sqlbuff.AppendLine(" CS.withBlankLaser AS withBlankLaser, ");
                sqlbuff.AppendLine(" CS.withBlankPunch AS withBlankPunch, ");
                sqlbuff.AppendLine(" CS.withBlankPunchLaser AS withBlankPunchLaser, ");
                sqlbuff.AppendLine(" CS.withBend       AS withBend, ");
                sqlbuff.AppendLine(" CS.withWeld       AS withWeld, ");
                sqlbuff.AppendLine(" CS.withAttach     AS withAttach, ");
                sqlbuff.AppendLine(" CS.withOrthographic AS withOrthographic, ");
                sqlbuff.AppendLine(" CS.withDrawing    AS withDrawing, ");
                sqlbuff.AppendLine(" CS.withAssembly   AS withAssembly, ");
                sqlbuff.AppendLine(" CS.FastenerTotal  AS FastenerTotal, ");
                sqlbuff.AppendLine(" CS.withBMF        AS withBMF, ");
                sqlbuff.AppendLine(" CS.withIGA        AS withIGA, ");
                sqlbuff.AppendLine(" CS.DisableProcessing AS DisableProcessing, ");
                sqlbuff.AppendLine(" CS.ApplicationVersion AS ApplicationVersion, ");
                sqlbuff.AppendLine(" CPS.Hop           AS Hop, ");
                // NULL RelatedID and ThisIsConditionHit mark these rows as ones added for sheet
                // documents rather than rows that passed the caller's condition.
                sqlbuff.AppendLine(" NULL              AS RelatedID, ");
                sqlbuff.AppendLine(" NULL              AS ThisIsConditionHit, ");
                // Yields one row per matching document, holding that document's name and type.
                sqlbuff.AppendLine(" DS.Name           AS SheetvCamName, ");
                sqlbuff.AppendLine(" DS.Type           AS SheetvCamType ");
                sqlbuff.AppendLine("    ,CS.NumberReferenced ");
                sqlbuff.AppendLine("    ,CS.CustomerName ");
                sqlbuff.AppendLine("    ,CS.AssySizeX ");
                sqlbuff.AppendLine("    ,CS.AssySizeY ");
                sqlbuff.AppendLine("    ,CS.AssySizeZ ");
                sqlbuff.AppendLine("    ,(SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = CS.ComponentID  AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount");
                sqlbuff.AppendLine("    , CS.Material, CS.Thickness, CS.MaterialName, CS.OpenX AS [Open X], CS.OpenY AS [Open Y], CS.MaterialSizeX AS [Material Size X], CS.MaterialSizeY AS [Material Size Y], CS.MachineName, CS.Status, CS.DueTime ");
                sqlbuff.AppendLine("    , CS.StartTime, CS.EndTime, CS.ProcessTimeInSeconds, CS.ProcessStatus, CS.LayoutName, CS.PunchName, CS.DieName, CS.SetupNumber, CS.DirectModeType ");
                sqlbuff.AppendLine("    , CS.Quantity, CS.SelsavikType, CS.ProcessType, CS.MaterialCode, CS.SetupFlg, CS.Rotation, CS.Line, CS.Obverse, CS.RotationAngle, CS.ExistSYPK ");

                sqlbuff.AppendLine("FROM ");
                // Comma-separated sources with equalities in the WHERE behave as inner joins: a
                // component appears only when every condition below holds.
                sqlbuff.AppendLine("Components CS, ");
                sqlbuff.AppendLine("ComponentPaths CPS, ");
                // DS keeps only documents whose name ends in ".vcam".
                sqlbuff.AppendLine("( SELECT Name, Type, OwnerID FROM Documents WHERE Name LIKE '%.vcam' ) AS DS, ");
                // PS plays the role that PT plays in the first SELECT: components whose ParentID
                // is in idList, reached as path nodes.
                sqlbuff.AppendLine("( SELECT ComponentID,Name,Type,ParentID FROM Components WHERE ParentID IN (" + idList + ") ) AS PS ");
                sqlbuff.AppendLine("WHERE ");
                sqlbuff.AppendLine("CS.ComponentID=CPS.LeafID   ");
                sqlbuff.AppendLine("AND ");
                sqlbuff.AppendLine("CPS.NodeID=PS.ComponentID ");
                sqlbuff.AppendLine("AND ");
                // Only SHEET components that own at least one ".vcam" document are added, one row
                // per such document and path.
                sqlbuff.AppendLine("CS.Type='SHEET' ");
                sqlbuff.AppendLine("AND ");
                sqlbuff.AppendLine("CS.ComponentID=DS.OwnerID ");
            }

            // With a UNION, ORDER BY items must come from the select list, so this fixed ordering
            // uses output aliases instead of CC or PT columns, and GetOrderSQL is not used.
            sqlbuff.Append(@"
ORDER BY
ParentParentID   ASC,
TopComponentName ASC,
TopComponentType ASC,
Hop ASC,
Name ASC,
Type ASC
");
            string sql = sqlbuff.ToString();
            // No parameters are passed, because every value in this statement is inline text.
            return this._accessor.Select(sql);
        }
        #endregion

        #region 一般ドキュメントID一覧 検索結果件数取得処理
        /// <summary>
        /// 機能：一般ドキュメントID一覧の検索結果件数を取得します。
        /// 引数：idList：取得条件。取得するデータに含める管理IDの一覧を指定
        ///       hasDocuments：取得条件　取得するドキュメント情報が必要かどうか
        ///       whereString：取得条件。条件指定文を指定。条件なしの場合は空文字
        /// 戻値：検索結果リスト
        /// </summary>
        public VSDDDataReader ExtendSearchCount(string idList, bool hasDocuments, bool hasPIMachineName, string whereString)
        {
            // hasDocuments matters only on the first path. The PartProcessing path always joins
            // documents and does not receive the flag.
            if (!hasPIMachineName)
            {
                // PARTPROCESSINGテーブルのマシン名を条件とした検索を行っていない場合。
                return this.ExtendSearchCount(idList, hasDocuments, whereString);
            }
            else
            {
                // PARTPROCESSINGテーブルのマシン名を条件とした検索を行っている場合。
                return this.ExtendSearchCountWithPI(idList, whereString);
            }
        }

        /// <summary>
        /// 機能：一般ドキュメントID一覧の検索結果件数を取得します。
        ///       PARTPROCESSINGを取得していない場合。
        /// 引数：idList：取得条件。取得するデータに含める管理IDの一覧を指定
        ///       hasDocuments：取得条件　取得するドキュメント情報が必要かどうか
        ///       whereString：取得条件。条件指定文を指定。条件なしの場合は空文字
        /// 戻値：検索結果リスト
        /// </summary>
        private VSDDDataReader ExtendSearchCount(string idList, bool hasDocuments, string whereString)
        {
            // 引数チェック
            if (whereString == null)
            {
                // Rejects a null predicate; an empty one adds nothing.
                throw new ArgumentNullException("whereString");
            }

            StringBuilder sbuff = new StringBuilder();
            // The outer query wraps an inner SELECT DISTINCT, so CNT counts distinct component IDs
            // rather than joined rows. For example, a component on two paths with three documents
            // gives six joined rows but adds one to CNT.
            sbuff.Append(@"
SELECT 
COUNT(*) AS CNT
FROM 
(");

            // PT is a derived table of the components whose ParentID is in idList, joined by path
            // node below. This gives the same parent scope as ExtendSearch. idList is inserted
            // verbatim.
            sbuff.Append(@"
  SELECT DISTINCT
  CC.ComponentID
  FROM
  Components CC, 
  ComponentPaths CP,
  (SELECT ComponentID,Name,Type,ParentID FROM Components WHERE ParentID IN (" + idList + ") ) PT");

            // With hasDocuments, Documents is joined through an equality in the WHERE, so
            // components that own no document are not counted.
            if (hasDocuments)
            {
                sbuff.Append(@",
  (SELECT OwnerID,DocumentID,Name as DocumentName,Type as DocumentType FROM Documents) as DC ");
            }

            //検出条件
            sbuff.Append(@"
  WHERE");

            if (hasDocuments)
            {
                sbuff.Append(@"
  CC.ComponentID = DC.OwnerID
  AND ");
            }

            // Components are always tied to their paths and path nodes. This clause follows the
            // document equality when that equality is present.
            sbuff.Append(@"
  CC.ComponentID = CP.LeafID
  AND
  CP.NodeID=PT.ComponentID
");

            // whereString can name CC, CP, PT and, with hasDocuments, DC; PrI and PP do not exist
            // on this path. No disable-processing, type or component-ID filter is applied here.
            if (whereString.Length > 0)
            {
                sbuff.Append(@" 
  AND ");
                sbuff.Append(whereString);
            }

            // SQL Server requires an alias on a derived table in FROM, which is why SRCH is here.
            sbuff.Append(@"
) AS SRCH");

            string sql = sbuff.ToString();
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 機能：一般ドキュメントID一覧の検索結果件数を取得します。
        ///       PARTPROCESSINGを取得している場合。
        /// 引数：idList：取得条件。取得するデータに含める管理IDの一覧を指定
        ///       whereString：取得条件。条件指定文を指定。条件なしの場合は空文字
        /// 戻値：検索結果リスト
        /// </summary>
        public VSDDDataReader ExtendSearchCountWithPI(string idList, string whereString)
        {
            // 引数チェック
            if (whereString == null)
            {
                // Same null check as on the other count path.
                throw new ArgumentNullException("whereString");
            }

            StringBuilder sbuff = new StringBuilder();
            sbuff.Append(@"
SELECT 
COUNT(*) AS CNT
FROM 
(");

            // PrI, PP and DC are all LEFT JOINs here, so a component is counted whether or not it
            // has process or document rows, and whereString can name all three aliases. CP and PT
            // stay inner joins, as in the listing query.
            sbuff.Append(@"
SELECT DISTINCT
    CC.ComponentID AS ComponentID
FROM
    (
        (
            (
                (
                    Components AS CC
                    LEFT JOIN
                        ProcessInstance AS PrI
                    ON  CC.ComponentID = PrI.ComponentID
                )
                LEFT JOIN
                    PartProcessing AS PP
                ON  (
                        PrI.ProcessID = PP.ProcessID
                    )
                AND (
                        PrI.ComponentID = PP.ComponentID
                    )
            )
            LEFT JOIN
                (SELECT OwnerID,DocumentID,Name AS DocumentName,Type AS DocumentType FROM Documents) AS DC
            ON  CC.ComponentID = DC.OwnerID
        )
        INNER JOIN
            ComponentPaths AS CP
        ON  CC.ComponentID = CP.LeafID
    )
    INNER JOIN
        Components AS PT
    ON  CP.NodeID = PT.ComponentID ");

            //検出条件
            sbuff.Append(@"WHERE ");

            // idList is inserted verbatim and must be a non-empty list of SQL literals.
            sbuff.Append("PT.ParentID IN (" + idList + ") ");

            // whereString is a bare predicate after AND; an empty one adds nothing.
            if (whereString.Length > 0)
            {
                sbuff.Append(@" 
AND ");
                sbuff.Append(whereString);
            }

            // Closes the derived table that the outer COUNT(*) counts.
            sbuff.Append(@"
) AS SRCH");

            string sql = sbuff.ToString();
            return this._accessor.Select(sql);
        }
        #endregion

        #region 一般ドキュメントID一覧で使用する検索処理
        /// <summary>
        /// 機能：「一般ドキュメントID一覧」で使用する検索リストを返します。
        /// 引数：folderIds：取得条件。
        ///       whereString：取得条件。条件指定文を指定。条件なしの場合は空文字
        /// 戻値：検索結果リスト
        /// </summary>
        public VSDDDataReader ExtendSearch(Dictionary<string, object> folderIds
                                            , string whereString
                                            , List<WcfSortOrder> sorters
                                            , ComDisableProcessing.DisableProcessingStatus disableProcessingStatus
                                            , DXDisplayTarget mode
                                            , List<string> componentPartsIDs)
        {
            // One buffer holds the whole statement. Placeholders such as $PROCESS_TYPE_LASER$ are
            // written into it first and replaced at the end. whereString may be null here, and is
            // then treated like an empty string.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("");
            sb.AppendLine("SELECT ");
            // Same type ranking as in the other overload, SEM 1 through SDDBEND 6 and anything
            // else 99. It is ordinal 1 in the default ORDER BY.
            sb.AppendLine("    CASE WHEN PT.Type = 'SEM' THEN 1");
            sb.AppendLine("           WHEN PT.Type = 'SM' THEN 2 ");
            sb.AppendLine("           WHEN PT.Type = 'SDD' THEN 3 ");
            sb.AppendLine("           WHEN PT.Type = 'SDD-B' THEN 4 ");
            sb.AppendLine("           WHEN PT.Type = 'BEND' THEN 5 ");
            sb.AppendLine("           WHEN PT.Type like 'BEND$%' THEN 5 ");
            sb.AppendLine("           WHEN PT.Type = 'SDDBEND' THEN 6 ");
            sb.AppendLine("           WHEN PT.Type like 'SDDBEND$%' THEN 6 ");
            sb.AppendLine("           ELSE 99 END AS TopTypePriority ");

            // The component's own type rank, ordinal 2 and the last key of the default sort.
            sb.AppendLine("    , CASE WHEN CC.Type = 'SEM' THEN 1");
            sb.AppendLine("           WHEN CC.Type = 'SM' THEN 2 ");
            sb.AppendLine("           WHEN CC.Type = 'SDD' THEN 3 ");
            sb.AppendLine("           WHEN CC.Type = 'SDD-B' THEN 4 ");
            sb.AppendLine("           WHEN CC.Type = 'BEND' THEN 5 ");
            sb.AppendLine("           WHEN CC.Type like 'BEND$%' THEN 5 ");
            sb.AppendLine("           WHEN CC.Type = 'SDDBEND' THEN 6 ");
            sb.AppendLine("           WHEN CC.Type like 'SDDBEND$%' THEN 6 ");
            sb.AppendLine("           ELSE 99 END AS TypePriority ");

            // Hop is 1 when CC.ParentID ends in 'c' and 0 otherwise. It sits at ordinal 3, so the
            // default sort orders by Hop right after TopTypePriority, where the other overload
            // uses ComponentID.
            sb.AppendLine("    , CASE WHEN RIGHT(CC.ParentID, 1) = 'c' THEN 1 ELSE 0 END AS Hop ");

            sb.AppendLine("    , CC.ComponentID AS ComponentID ");
            sb.AppendLine("    , PT.ParentID AS ParentParentID ");
            sb.AppendLine("    , CC.ParentID AS ParentID ");
            sb.AppendLine("    , PT.Name AS TopComponentName ");
            sb.AppendLine("    , PT.TYPE AS TopComponentType ");
            sb.AppendLine("    , CC.Name AS Name ");
            sb.AppendLine("    , CC.TYPE AS TYPE ");
            sb.AppendLine("    , CC.Uses AS Uses ");
            sb.AppendLine("    , CC.Comment AS Comment ");
            sb.AppendLine("    , CC.CreationTime AS CreationTime ");
            sb.AppendLine("    , CC.LastWriteTime AS LastWriteTime ");
            sb.AppendLine("    , CC.withSEM ");
            sb.AppendLine("    , CC.withBlankLaser ");
            sb.AppendLine("    , CC.withBlankPunch ");
            sb.AppendLine("    , CC.withBlankPunchLaser ");
            sb.AppendLine("    , CC.withBend ");
            sb.AppendLine("    , CC.withWeld ");
            sb.AppendLine("    , CC.withAttach ");
            sb.AppendLine("    , CC.withOrthographic ");
            sb.AppendLine("    , CC.withDrawing ");
            sb.AppendLine("    , CC.withAssembly ");
            sb.AppendLine("    , CC.FastenerTotal ");
            sb.AppendLine("    , CC.withBMF ");
            sb.AppendLine("    , CC.withIGA ");
            sb.AppendLine("    , CC.DisableProcessing ");
            // Same CR1-before-CR2 choice, here also returning the related component's name and
            // type.
            sb.AppendLine("    , CASE WHEN CR1.ComponentID IS NULL THEN CR2.ComponentID ELSE CR1.ComponentID END RelatedID ");
            sb.AppendLine("    , CASE WHEN CR1.ComponentID IS NULL THEN CR2.Name ELSE CR1.Name END RelatedName ");
            sb.AppendLine("    , CASE WHEN CR1.ComponentID IS NULL THEN CR2.Type ELSE CR1.Type END RelatedType ");
            // These come from PT only when CC.ParentID ends in 'c', because only then is PT a
            // different component from CC; otherwise they are empty strings.
            sb.AppendLine("    , CASE WHEN RIGHT(CC.ParentID, 1) = 'c' THEN PT.Name ELSE '' END AS ParentName ");
            sb.AppendLine("    , CASE WHEN RIGHT(CC.ParentID, 1) = 'c' THEN PT.Type ELSE '' END AS ParentType ");
            // CRP is the parent of CR1 only, so these columns are NULL whenever the related
            // component came from CR2.
            sb.AppendLine("    , CRP.Name AS RelatedParentName ");
            sb.AppendLine("    , CRP.Type AS RelatedParentType ");
            // Same child and NumberReferenced tests as in the other overload; CCC repeats CC once
            // per child.
            sb.AppendLine("    , CASE WHEN CCC.ComponentID IS NULL THEN 1 ELSE 0 END AS FormatVersion ");
            sb.AppendLine("    , CC.NumberReferenced ");
            sb.AppendLine("    , CC.CustomerName ");
            sb.AppendLine("    , CC.AssySizeX ");
            sb.AppendLine("    , CC.AssySizeY ");
            sb.AppendLine("    , CC.AssySizeZ ");
            sb.AppendLine("    , CC.ApplicationVersion ");
            sb.AppendLine("    , CASE WHEN CCC.ComponentID IS NULL AND CC.NumberReferenced = 0 THEN 1 ELSE 0 END AS IsTopComponent ");
            // Counts referencing components except those whose RecycleBinFlg is neither 0 nor
            // NULL.
            sb.AppendLine("    , ( ");
            sb.AppendLine("        SELECT ");
            sb.AppendLine("            COUNT(*) ");
            sb.AppendLine("        FROM ");
            sb.AppendLine("            ComponentReference cref ");
            sb.AppendLine("            INNER JOIN ");
            sb.AppendLine("                Components AS CR ");
            sb.AppendLine("            ON  cref.ComponentID = CR.ComponentID ");
            sb.AppendLine("        WHERE ");
            sb.AppendLine("            cref.ReferenceComponentID = CC.ComponentID ");
            sb.AppendLine("        AND ( ");
            sb.AppendLine("                CR.RecycleBinFlg = 0 ");
            sb.AppendLine("            OR  CR.RecycleBinFlg IS NULL ");
            sb.AppendLine("            ) ");
            sb.AppendLine("    ) AS ReferenceCount ");

            sb.AppendLine("    , CC.Material ");
            sb.AppendLine("    , CC.Thickness ");
            sb.AppendLine("    , CC.MaterialName ");
            sb.AppendLine("    , CC.OpenX AS [Open X] ");
            sb.AppendLine("    , CC.OpenY AS [Open Y] ");
            sb.AppendLine("    , CC.MaterialSizeX AS [Material Size X] ");
            sb.AppendLine("    , CC.MaterialSizeY AS [Material Size Y] ");
            sb.AppendLine("    , CC.MachineName ");
            sb.AppendLine("    , CC.Status ");
            sb.AppendLine("    , CC.DueTime ");
            sb.AppendLine("    , CC.StartTime ");
            sb.AppendLine("    , CC.EndTime ");
            sb.AppendLine("    , CC.ProcessTimeInSeconds ");
            sb.AppendLine("    , CC.ProcessStatus ");
            sb.AppendLine("    , CC.LayoutName ");
            sb.AppendLine("    , CC.PunchName ");
            sb.AppendLine("    , CC.DieName ");
            sb.AppendLine("    , CC.SetupNumber ");
            sb.AppendLine("    , CC.DirectModeType ");
            sb.AppendLine("    , CC.Quantity ");
            sb.AppendLine("    , CC.SelsavikType ");
            sb.AppendLine("    , CC.ProcessType ");
            sb.AppendLine("    , CC.MaterialCode ");
            sb.AppendLine("    , CC.SetupFlg ");
            sb.AppendLine("    , CC.Rotation ");
            sb.AppendLine("    , CC.Line ");
            sb.AppendLine("    , CC.Obverse ");
            sb.AppendLine("    , CC.RotationAngle ");
            sb.AppendLine("    , CC.ExistSYPK ");
            // These empty-string columns keep the result names present without reading
            // PartProcessing values.
            sb.AppendLine("    , '' AS PPCategory ");
            sb.AppendLine("    , '' AS PPMachineName ");
            sb.AppendLine("    , '' AS PPProcessType ");
            // TubeInfo columns are NULL for a component that has no TubeInfo row.
            sb.AppendLine("    , TI.PipeType ");
            sb.AppendLine("    , TI.PipeLength ");
            sb.AppendLine("    , TI.PipeWidth ");
            sb.AppendLine("    , TI.PipeHeight ");
            sb.AppendLine("    , TI.PipeR1 ");
            sb.AppendLine("    , TI.PipeR2 ");
            sb.AppendLine("    , TI.CadType ");
            sb.AppendLine("    , TI.IsInner ");
            sb.AppendLine("    , TI.IsAttribute ");
            sb.AppendLine("    , TI.UseAttribute ");
            sb.AppendLine("    , TI.EnableRotate ");
            sb.AppendLine("    , TI.EnableFlip ");
            sb.AppendLine("    , TI.IsSeamLine ");
            // The TS and DC joins below supply no selected values, so these names are filled with
            // empty strings.
            sb.AppendLine("    , '' AS TSLayoutName ");
            sb.AppendLine("    , '' AS DCName ");
            sb.AppendLine("    , '' AS DCType ");
            sb.AppendLine("    , '' AS DCComment ");
            // There is one row per ProcessInstance of the component; for a component without one,
            // these columns are NULL.
            sb.AppendLine("    , PI.InstanceName AS InstanceName");
            sb.AppendLine("    , PI.LineCount AS LineCount");
            sb.AppendLine("    , PI.FormingUp AS FormingUp");
            sb.AppendLine("    , PI.FormingDown AS FormingDown");
            // A sum is NULL if either side is NULL; for example, FormingUp 2 and FormingDown 3
            // give 5.
            sb.AppendLine("    , PI.FormingUp + PI.FormingDown AS FormingUpDown");
            sb.AppendLine("    , PI.ExtUp AS ExtUp");
            sb.AppendLine("    , PI.ExtDown AS ExtDown");
            sb.AppendLine("    , PI.ExtUp + PI.ExtDown AS ExtUpDown");
            sb.AppendLine("    , PI.CurrentInstanceFlg AS CurrentInstanceFlg");
            // Gives '1' when the process has any Welding row, whatever its machine name. IsWelding
            // below also requires a non-empty machine name.
            sb.AppendLine("    , CASE WHEN PPWeldingLine.ComponentID IS NOT NULL THEN '1' ELSE '' END AS Welding");
            // Gives 1 when the process has a Blanking row with a machine name and a laser process
            // type, or when a SHEET or TUBEPROC component owns a document of the types in
            // DCBlankLaser. The punch and punch-laser columns follow the same rule with their own
            // sources.
            sb.AppendLine("    , CASE WHEN PPBlankLaser.ComponentID IS NOT NULL OR (DCBlankLaser.OwnerID IS NOT NULL AND CC.Type IN ('SHEET', 'TUBEPROC')) THEN 1 ELSE 0 END AS IsBlankLaser");
            sb.AppendLine("    , CASE WHEN PPBlankPunch.ComponentID IS NOT NULL OR (DCBlankPunch.OwnerID IS NOT NULL AND CC.Type IN ('SHEET', 'TUBEPROC')) THEN 1 ELSE 0 END AS IsBlankPunch");
            sb.AppendLine("    , CASE WHEN PPBlankPunchLaser.ComponentID IS NOT NULL OR (DCBlankPunchLaser.OwnerID IS NOT NULL AND CC.Type IN ('SHEET', 'TUBEPROC')) THEN 1 ELSE 0 END AS IsBlankPunchLaser");
            // RobotBending and PressBrakeRobot count here and are excluded from PPBending, so a
            // single bending row sets at most one of these two flags.
            sb.AppendLine("    , CASE WHEN PPRobotBending.ComponentID IS NOT NULL THEN 1 ELSE 0 END AS IsRobotBending");
            // Bending is also inferred from the type alone: PANEL-B, or any type beginning with
            // BEND or SDDBEND. LIKE 'BEND%' here matches more types than the 'BEND$%' used in the
            // ranking.
            sb.AppendLine("    , CASE WHEN PPBending.ComponentID IS NOT NULL OR CC.Type = 'PANEL-B' OR CC.Type LIKE 'BEND%' OR CC.Type LIKE 'SDDBEND%' THEN 1 ELSE 0 END AS IsBending");
            sb.AppendLine("    , CASE WHEN PPWelding.ComponentID IS NOT NULL THEN 1 ELSE 0 END AS IsWelding");
            // A flat LEFT JOIN chain without the nested parentheses of the other overload, so PT
            // and every PartProcessing subset are optional joins.
            sb.AppendLine("FROM ");
            sb.AppendLine("    Components AS CC ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CCC ");
            sb.AppendLine("    ON  CC.ComponentID = CCC.ParentID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        TubeInfo TI ");
            sb.AppendLine("    ON  CC.ComponentID = TI.ComponentID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CR1 ");
            sb.AppendLine("    ON  CC.ComponentID = CR1.RelatedID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CR2 ");
            sb.AppendLine("    ON  CC.RelatedID = CR2.ComponentID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CRP ");
            sb.AppendLine("    ON  CR1.ParentID = CRP.ComponentID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS PT ");
            // PT is the parent when CC.ParentID ends in 'c', and CC itself otherwise. For ParentID
            // "P1c" the folder filter tests P1c's ParentID; for ParentID "F1" it tests F1
            // directly. Although this is a LEFT JOIN, the WHERE on PT.ParentID removes rows that
            // have no PT.
            sb.AppendLine("    ON  CASE WHEN RIGHT(CC.ParentID, 1) = 'c' THEN CC.ParentID ELSE CC.ComponentID END = PT.ComponentID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        ProcessInstance AS PI");
            sb.AppendLine("    ON  CC.ComponentID = PI.ComponentID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        PartProcessing AS PP ");
            // PP pairs each process instance with its PartProcessing rows, one result row per
            // match; ToolSetup is then keyed from PP.
            sb.AppendLine("    ON  PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            // $PROCESS_TYPE_LASER$ is replaced near the end with a quoted list. The subset also
            // needs a non-empty MachineName and the Blanking category.
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Blanking' AND ProcessType IN ($PROCESS_TYPE_LASER$)) AS PPBlankLaser ");
            sb.AppendLine("    ON  PI.ComponentID = PPBlankLaser.ComponentID AND PI.ProcessID = PPBlankLaser.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Blanking' AND ProcessType IN ($PROCESS_TYPE_PUNCH$)) AS PPBlankPunch ");
            sb.AppendLine("    ON  PI.ComponentID = PPBlankPunch.ComponentID AND PI.ProcessID = PPBlankPunch.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Blanking' AND ProcessType IN ($PROCESS_TYPE_PUNCHLASER$)) AS PPBlankPunchLaser ");
            sb.AppendLine("    ON  PI.ComponentID = PPBlankPunchLaser.ComponentID AND PI.ProcessID = PPBlankPunchLaser.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Bending' AND ( ProcessType = 'RobotBending' OR ProcessType = 'PressBrakeRobot' )) AS PPRobotBending ");
            sb.AppendLine("    ON  PI.ComponentID = PPRobotBending.ComponentID AND PI.ProcessID = PPRobotBending.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            // Takes bending rows of every other process type, including a NULL ProcessType, which
            // the <> comparisons alone would not match.
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Bending' AND ( (ProcessType <> 'RobotBending' AND ProcessType <> 'PressBrakeRobot') OR ProcessType IS NULL) ) AS PPBending ");
            sb.AppendLine("    ON  PI.ComponentID = PPBending.ComponentID AND PI.ProcessID = PPBending.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Welding') AS PPWelding ");
            sb.AppendLine("    ON  PI.ComponentID = PPWelding.ComponentID AND PI.ProcessID = PPWelding.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            // Takes any Welding row, with no machine-name condition.
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE Category = 'Welding') AS PPWeldingLine ");
            sb.AppendLine("    ON  PI.ComponentID = PPWeldingLine.ComponentID AND PI.ProcessID = PPWeldingLine.ProcessID ");
            sb.AppendLine("    LEFT JOIN ");
            // GROUP BY OwnerID gives at most one row per owner, so the three document checks never
            // multiply result rows.
            sb.AppendLine("        (SELECT OwnerID FROM Documents WHERE Type IN ('21000', '21020') GROUP BY OwnerID) AS DCBlankLaser ");
            sb.AppendLine("    ON  CC.ComponentID = DCBlankLaser.OwnerID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT OwnerID FROM Documents WHERE Type = ('22000') GROUP BY OwnerID) AS DCBlankPunch ");
            sb.AppendLine("    ON  CC.ComponentID = DCBlankPunch.OwnerID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT OwnerID FROM Documents WHERE Type = ('23000') GROUP BY OwnerID) AS DCBlankPunchLaser ");
            sb.AppendLine("    ON  CC.ComponentID = DCBlankPunchLaser.OwnerID ");
            sb.AppendLine("    LEFT JOIN ");
            // DC and TS supply no selected columns. They repeat rows per document and per tool
            // setup and make the DC and TS aliases available to whereString.
            sb.AppendLine("        (SELECT OwnerID, DocumentID, Name AS DocumentName, Type AS DocumentType FROM Documents) AS DC ");
            sb.AppendLine("    ON  CC.ComponentID = DC.OwnerID ");
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        ToolSetup AS TS ");
            sb.AppendLine("    ON  PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID ");
            sb.AppendLine("WHERE");

            // Unlike the other overload, parameters is always created here, because the folder IDs
            // are always passed as parameters.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            sb.AppendLine("PT.ParentID IN (");

            // 指定フォルダIDのデータ条件を設定する
            int folderIdCount = 0;
            // Only the keys are used; the values are ignored. For keys "F1" and "F2" the text
            // becomes "PT.ParentID IN (@folderID0, @folderID1 )" with matching parameters. An
            // empty dictionary leaves the IN list empty, so at least one key is needed.
            foreach (string folderId in folderIds.Keys)
            {
                if (folderIdCount > 0)
                {
                    sb.Append(", ");
                }
                sb.Append("@folderID");
                sb.Append(folderIdCount);
                parameters.Add($"@folderID{folderIdCount}", folderId);
                folderIdCount++;
            }
            sb.Append(" ) ");

            //検出条件
            if (whereString != null && whereString.Length > 0)
            {
                // whereString follows AND and must be a bare predicate.
                sb.AppendLine("AND");
                sb.Append(whereString);
            }

            // Uses numbered @componentID parameters as in the other overload, added to the same
            // dictionary as the folder IDs; the prefixes differ, so the names cannot collide.
            if (componentPartsIDs != null && componentPartsIDs.Count > 0)
            {
                int count = 0;
                sb.Append(" AND CC.ComponentID IN (");
                componentPartsIDs.ForEach(x => {
                    if (count != 0)
                    {
                        sb.Append(",");
                    }

                    sb.Append("@componentID");
                    sb.Append(count);
                    parameters.Add($"@componentID{count}", x);
                    count++;
                });
                sb.Append(")");
            }

            // 追加条件式を作成する。
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                // Keeps components whose DisableProcessing is NULL or 0.
                sb.Append(" AND (CC.DisableProcessing IS NULL OR CC.DisableProcessing = 0) ");
            }

            // ASSY keeps ASSY and TUBEASSY, NOT_ASSY drops both along with NULL types, and other
            // modes add nothing.
            if (mode.Equals(DXDisplayTarget.ASSY))
            {
                sb.AppendLine(" AND (CC.Type = 'ASSY' OR CC.Type = 'TUBEASSY') ");
            }

            if (mode.Equals(DXDisplayTarget.NOT_ASSY))
            {
                sb.AppendLine(" AND (CC.Type <> 'ASSY' AND CC.Type <> 'TUBEASSY') ");
            }

            // GetOrderSQL always returns a clause that starts with ORDER BY, which the next line
            // relies on when it appends one more key after a comma.
            sb.AppendLine(GetOrderSQL(sorters));
            // Final tie-breaker: a NULL or empty CurrentInstanceFlg counts as '0', and descending
            // order puts, for example, '1' before '0' among rows that are otherwise equal.
            sb.AppendLine(", CASE WHEN PI.CurrentInstanceFlg IS NULL OR PI.CurrentInstanceFlg = '' THEN '0' ELSE PI.CurrentInstanceFlg END DESC");

            // Builds the replacement text: 'Laser' followed by each laser machine type, so types X
            // and Y give 'Laser','X','Y'.
            var blankLaserType = new StringBuilder();
            blankLaserType.Append("'").Append("Laser").Append("'");
            foreach (string type in SddjMachineType.GetMachineTypeLaser)
            {
                blankLaserType.Append(",'" + type + "'");
            }
            // Replace runs over the whole buffer, so it also covers whereString and the sort text
            // appended earlier.
            sb.Replace("$PROCESS_TYPE_LASER$", blankLaserType.ToString());

            // Same construction, starting with 'Punching' and using the punch machine types.
            var blankPunchType = new StringBuilder();
            blankPunchType.Append("'").Append("Punching").Append("'");
            foreach (string type in SddjMachineType.GetMachineTypePunch)
            {
                blankPunchType.Append(",'" + type + "'");
            }
            sb.Replace("$PROCESS_TYPE_PUNCH$", blankPunchType.ToString());

            // Same construction, starting with 'PunchLaser' and using the combined machine types.
            var blankPunchLaserType = new StringBuilder();
            blankPunchLaserType.Append("'").Append("PunchLaser").Append("'");
            foreach (string type in SddjMachineType.GetMachineTypeCombi)
            {
                blankPunchLaserType.Append(",'" + type + "'");
            }
            sb.Replace("$PROCESS_TYPE_PUNCHLASER$", blankPunchLaserType.ToString());

            // Sends the statement together with the folder and component parameters.
            return this._accessor.Select(sb.ToString(), parameters);
        }

        /// <summary>
        /// ソート設定を格納したSQLを取得する
        /// </summary>
        /// <param name="sorters"></param>
        /// <returns></returns>
        private string GetOrderSQL(List<WcfSortOrder> sorters)
        {
            // buff collects the sort columns. Any invalid entry clears it, so the default order is
            // used instead of a partial one.
            StringBuilder buff = new StringBuilder();
            // Null or empty sorters skip straight to the default ORDER BY.
            if (sorters != null && sorters.Count > 0)
            {
                // Keys already used, upper-cased so that "Type" and "TYPE" count as the same key.
                var upperKeys = new List<string>();
                bool isFirst = true;

                foreach (var sorter in sorters)
                {
                    // Upper-casing makes key matching case-insensitive, both in the duplicate
                    // check and in the switch.
                    var key = sorter.SortKey.ToUpper();

                    // 正しくないキーだったら、デフォルトソート
                    if (!sorter.IsValidKey())
                    {
                        // Clearing buff before break also discards columns already written, so one
                        // bad entry anywhere reverts the whole sort to the default.
                        buff.Length = 0;
                        break;
                    }

                    // 同じキーがあったらデフォルトソート
                    if (upperKeys.Contains(key))
                    {
                        // For example, sorters Type then type produce the same key twice, and the
                        // default order results.
                        buff.Length = 0;
                        break;
                    }

                    // SQLを書いていく
                    if (!isFirst)
                    {
                        // A comma and a newline go before every entry except the first.
                        buff.Append(",");
                        buff.AppendLine();
                    }

                    var colomnName = string.Empty;
                    // Only these four keys map to columns. A key that passes IsValidKey but is not
                    // listed here also clears buff.
                    switch (key)
                    {
                        case "DATANAME":
                            colomnName = "Name";
                            break;
                        case "TYPE":
                            colomnName = "Type";
                            break;
                        case "CREATEDATE":
                            colomnName = "CreationTime";
                            break;
                        case "LASTWRITEDATE":
                            colomnName = "LastWriteTime";
                            break;
                    }

                    if (string.IsNullOrEmpty(colomnName))
                    {
                        buff.Length = 0;
                        break;
                    }
                    else
                    {
                        // Columns carry the CC. prefix, so any query that uses this clause must
                        // alias the listed component as CC.
                        buff.Append("CC.").Append(colomnName);
                    }

                    // Any order other than Ascending or Descending adds no keyword, which leaves
                    // SQL Server's ascending default.
                    if (sorter.SortOrder == SortOrder.Ascending)
                    {
                        buff.Append(" ASC");
                    }
                    else if (sorter.SortOrder == SortOrder.Descending)
                    {
                        buff.Append(" DESC");
                    }

                    // The key is recorded only after its column is written; a later repeat of it
                    // triggers the default.
                    upperKeys.Add(key);
                    isFirst = false;
                }
            }

            // foreach内で空欄を埋めた場合でも下記条件に含める
            if (buff.Length == 0)
            {
                // 何しても出来なかったり、設定がなかったら、デフォルトソート。
                buff.Length = 0;
                // Default order: parent folder ID, top component name, select-list ordinal 1,
                // ordinal 3, CC.Name, then ordinal 2. Ordinals are positional, so ordinal 3 means
                // ComponentID in the first ExtendSearch overload and Hop in the folder overload.
                buff.AppendLine("ORDER BY ");
                buff.AppendLine("PT.ParentID ");
                buff.AppendLine(", PT.Name ");
                buff.AppendLine(", 1");
                buff.AppendLine(", 3");
                buff.AppendLine(", CC.Name ");
                buff.AppendLine(", 2 ");
            }
            else
            {
                // For example, DataName ascending then LastWriteDate descending give "ORDER BY"
                // followed by "CC.Name ASC," and "CC.LastWriteTime DESC" on the next lines.
                string setOrderString = "ORDER BY" + Environment.NewLine;
                buff.Insert(0, setOrderString);
            }

            // Either branch leaves text that starts with ORDER BY.
            return buff.ToString();
        }
        #endregion
    }
}
