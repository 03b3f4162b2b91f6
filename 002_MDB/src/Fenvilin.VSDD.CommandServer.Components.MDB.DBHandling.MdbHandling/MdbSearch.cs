/*
 * Builds Access-style SQL text (SWITCH, IIF and parenthesised join chains) that searches the
 * Components table for items under a set of parent IDs. It runs that text through the MdbAccessor
 * held in _accessor and returns the VSDDDataReader that its Select gives back. The two
 * ExtendSearch overloads and SheetSearch return component rows, while ExtendSearchCount picks one
 * of two COUNT queries depending on whether process tables are joined. Each query is assembled in
 * the same order: a SELECT column list, a FROM join tree whose parentheses grow when process or
 * document tables are requested, a WHERE on the parent IDs plus the caller's raw whereString
 * fragment and optional filters, and an ORDER BY. The ExtendSearch overloads get their sort from
 * GetOrderSQL, which relies on the CC and PT aliases and on the column positions of their SELECT
 * lists. The accessor must be set, through the constructor or the Accessor property, before any
 * search is called.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.SearchCondition;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using System.Linq;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Resources;

using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// Summary description for MdbSearch.
    /// </summary>
    public class MdbSearch : IDbSearch, IDbHandling
    {
        /// <summary>
        /// The only state of the class; every search hands its finished SQL text to this accessor's
        /// Select, and nothing else is kept between calls.
        /// </summary>
        private MdbAccessor _accessor;

        #region IDbSearch メンバ

        /// <summary>
        /// Exposes the accessor through the IDbAccessor interface while the field keeps the
        /// concrete MdbAccessor type.
        /// </summary>
        public IDbAccessor Accessor
        {
            get { return this._accessor; }
            // The cast lets null through, so the field becomes null and the next search fails when
            // it calls Select; any IDbAccessor that is not an MdbAccessor throws
            // InvalidCastException here instead.
            set { this._accessor = (MdbAccessor)value; }
        }


        #endregion

        /// <summary>
        /// Stores the given accessor as is; no null check is made, so a null argument only shows up
        /// when a search calls Select.
        /// </summary>
        public MdbSearch( MdbAccessor acces )
        {
            this._accessor  = acces;
        }

        #region IDbSearch メンバ

        /// <summary>
        /// Returns component rows whose path contains a node directly under one of the parents in
        /// idList. idList is pasted verbatim inside IN ( ), so it must already be a comma-separated
        /// list of SQL literals, e.g. 'F1','F2'. whereString must not be null but may be empty.
        /// hasDocuments and hasPIMachineName only decide which extra tables are joined; those
        /// tables add no output columns, only the aliases PrI, PP and DC that the appended
        /// whereString text can name.
        /// </summary>
        public VSDDDataReader ExtendSearch(string idList, bool hasDocuments, bool hasPIMachineName, string whereString, List<WcfSortOrder> sorters, DisableProcessingStatus disableProcessingStatus, DXDisplayTarget mode, List<string> componentPartsIDs)
        {
            if (whereString == null)
            {
                throw new ArgumentNullException("whereString");
            }
			// Counter shared with the lambda below that numbers the @componentID parameters; it is
			// reset to zero right before that lambda runs.
			int i = 0;

			var sqlbuff = new StringBuilder();
            // Holds the core join chain of CC with its child, tube, relation, parent, path, top
            // node and tool setup rows; it is later copied into sqlbuff, either bare or wrapped in
            // extra parentheses for the optional joins.
            var tableBuff = new StringBuilder();

            sqlbuff.AppendLine();
            // The first three output columns are TopTypePriority, TypePriority and ComponentID in
            // that order; GetOrderSQL's default clause sorts by positions 1, 3 and 2, so inserting
            // or moving columns before them changes the default sort.
            sqlbuff.AppendLine("SELECT");

            // ソート優先度
            sqlbuff.AppendLine("    SWITCH ( PT.Type = 'SEM', 1, ");
            // SWITCH returns the value paired with the first true condition, so the checks run top
            // to bottom: 'SEM' gives 1, 'SDD-B' gives 4, 'BEND' or a type matching LIKE 'BEND$%'
            // gives 5, and any unlisted type falls through to the TRUE pair and gets 99.
            sqlbuff.AppendLine("             PT.Type = 'SM', 2, ");
            sqlbuff.AppendLine("             PT.Type = 'SDD', 3, ");
            sqlbuff.AppendLine("             PT.Type = 'SDD-B', 4, ");
            sqlbuff.AppendLine("             PT.Type = 'BEND', 5, ");
            sqlbuff.AppendLine("             PT.Type like 'BEND$%', 5, ");
            sqlbuff.AppendLine("             PT.Type = 'SDDBEND', 6, ");
            sqlbuff.AppendLine("             PT.Type like 'SDDBEND$%', 6, ");
            sqlbuff.AppendLine("             TRUE, 99) AS TopTypePriority, ");

            // Same ranking applied to the component's own type, so a row's TypePriority can differ
            // from the TopTypePriority of the node it was found under.
            sqlbuff.AppendLine("    SWITCH ( CC.Type = 'SEM', 1, ");
            sqlbuff.AppendLine("             CC.Type = 'SM', 2, ");
            sqlbuff.AppendLine("             CC.Type = 'SDD', 3, ");
            sqlbuff.AppendLine("             CC.Type = 'SDD-B', 4, ");
            sqlbuff.AppendLine("             CC.Type = 'BEND', 5, ");
            sqlbuff.AppendLine("             CC.Type like 'BEND$%', 5, ");
            sqlbuff.AppendLine("             CC.Type = 'SDDBEND', 6, ");
            sqlbuff.AppendLine("             CC.Type like 'SDDBEND$%', 6, ");
            sqlbuff.AppendLine("             TRUE, 99) AS TypePriority, ");

            sqlbuff.AppendLine("    CC.ComponentID AS ComponentID,");

            // ParentParentID is the parent of the path node PT, which the WHERE clause limits to
            // the IDs in idList, so this column tells under which requested parent each row was
            // found.
            sqlbuff.AppendLine("    PT.ParentID AS ParentParentID,");
            sqlbuff.AppendLine("    CC.ParentID AS ParentID,");
            sqlbuff.AppendLine("    PT.Name AS TopComponentName,");
            sqlbuff.AppendLine("    PT.Type AS TopComponentType,");
            sqlbuff.AppendLine("    CC.Name AS Name,");
            sqlbuff.AppendLine("    CC.Type AS Type,");
            sqlbuff.AppendLine("    CC.Uses AS Uses,");
            sqlbuff.AppendLine("    CC.Comment AS Comment,");
            sqlbuff.AppendLine("    CC.CreationTime AS CreationTime,");
            sqlbuff.AppendLine("    CC.LastWriteTime AS LastWriteTime,");
            sqlbuff.AppendLine("    CC.withSEM,");
            sqlbuff.AppendLine("    CC.withBlankLaser,");
            sqlbuff.AppendLine("    CC.withBlankPunch,");
            sqlbuff.AppendLine("    CC.withBlankPunchLaser,");
            sqlbuff.AppendLine("    CC.withBend,");
            sqlbuff.AppendLine("    CC.withWeld,");
            sqlbuff.AppendLine("    CC.withAttach,");
            sqlbuff.AppendLine("    CC.withOrthographic,");
            sqlbuff.AppendLine("    CC.withDrawing,");
            sqlbuff.AppendLine("    CC.withAssembly,");
            sqlbuff.AppendLine("    CC.FastenerTotal,");
            sqlbuff.AppendLine("    CC.withBMF,");
            sqlbuff.AppendLine("    CC.withIGA,");
            sqlbuff.AppendLine("    CC.DisableProcessing,");
            sqlbuff.AppendLine("    CP.Hop AS Hop,");
            // CR1 is a component whose RelatedID points at CC, and CR2 is the component that CC's
            // own RelatedID points at; CR1 is preferred, and CR2 is used only when no CR1 row was
            // joined.
            sqlbuff.AppendLine("    IIF(CR1.ComponentID IS NULL, CR2.ComponentID, CR1.ComponentID) AS RelatedID");
            sqlbuff.AppendLine("    , CPARENT.Name as ParentName");
            // FormatVersion is 1 when the LEFT JOIN found no component whose ParentID is CC, and 0
            // when CC has at least one child.
            sqlbuff.AppendLine("    ,IIF( CCC.ComponentID IS NULL, 1, 0 ) AS FormatVersion ");
            sqlbuff.AppendLine("    ,CC.NumberReferenced ");
            sqlbuff.AppendLine("    ,CC.CustomerName ");
            sqlbuff.AppendLine("    ,CC.AssySizeX ");
            sqlbuff.AppendLine("    ,CC.AssySizeY ");
            sqlbuff.AppendLine("    ,CC.AssySizeZ ");
            sqlbuff.AppendLine("    ,CC.ApplicationVersion ");
            // IsTopComponent is 1 only when CC has no child rows and NumberReferenced is 0; both
            // conditions must hold.
            sqlbuff.AppendLine("    ,IIF( CCC.ComponentID IS NULL AND CC.NumberReferenced = 0, 1, 0 ) AS IsTopComponent ");
            // Correlated count of the ComponentReference rows that point at CC from a component
            // whose RecycleBinFlg is 0 or NULL, so references from components in the recycle bin
            // are not counted.
            sqlbuff.AppendLine("    ,(SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = CC.ComponentID  AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount");
            sqlbuff.AppendLine("    , CC.Material, CC.Thickness, CC.MaterialName, CC.OpenX AS [Open X], CC.OpenY AS [Open Y], CC.MaterialSizeX AS [Material Size X], CC.MaterialSizeY AS [Material Size Y], CC.MachineName, CC.Status, CC.DueTime ");
            sqlbuff.AppendLine("    , CC.StartTime, CC.EndTime, CC.ProcessTimeInSeconds, CC.ProcessStatus, CC.LayoutName, CC.PunchName, CC.DieName, CC.SetupNumber, CC.DirectModeType ");
            sqlbuff.AppendLine("    , CC.Quantity, CC.SelsavikType, CC.ProcessType, CC.MaterialCode, CC.SetupFlg, CC.Rotation, CC.Line, CC.Obverse, CC.RotationAngle, CC.ExistSYPK ");
            sqlbuff.AppendLine("FROM");

            // table tbuff
            tableBuff.AppendLine("( ( ( ( ( ( ( ");
            tableBuff.AppendLine("Components AS CC");
            tableBuff.AppendLine("LEFT JOIN");
            tableBuff.AppendLine("Components AS CCC ON CC.ComponentID = CCC.ParentID )");
            tableBuff.AppendLine("LEFT JOIN");
            tableBuff.AppendLine("TubeInfo TI ON CC.ComponentID = TI.ComponentID )");
            tableBuff.AppendLine("LEFT JOIN");
            tableBuff.AppendLine("Components AS CR1 ON CC.ComponentID = CR1.RelatedID )");
            tableBuff.AppendLine("LEFT JOIN");
            tableBuff.AppendLine("Components AS CR2 ON CC.RelatedID = CR2.ComponentID )");
            tableBuff.AppendLine("LEFT JOIN");
            tableBuff.AppendLine("Components AS CPARENT ON CC.ParentID = CPARENT.ComponentID )");
            tableBuff.AppendLine("INNER JOIN");
            // The two INNER JOINs keep only components that appear as LeafID in ComponentPaths and
            // pair each such path with its node PT; a component reachable through several nodes
            // yields one row per node, each with that path's Hop.
            tableBuff.AppendLine("ComponentPaths AS CP ON CC.ComponentID = CP.LeafID )");
            tableBuff.AppendLine("INNER JOIN");
            tableBuff.AppendLine("Components AS PT ON CP.NodeID = PT.ComponentID )");
            tableBuff.AppendLine("LEFT JOIN");
            tableBuff.AppendLine("ToolSetup AS TS ON TS.ComponentID = CC.ComponentID");
            // The four branches below wrap tableBuff in as many extra parentheses as they add
            // joins: three for ProcessInstance, PartProcessing and Documents, one for Documents
            // alone, two for the process tables alone, and none otherwise.
            if (hasDocuments & hasPIMachineName)
            {
                // ドキュメントＯＮ ＆ 現在の加工工程の装置名ＯＮ
                sqlbuff.Append(@"
        (
            (
                (
"); sqlbuff.Append(tableBuff);
                // PartProcessing is matched on both the process and the component of the
                // ProcessInstance row; all of these are LEFT JOINs, so they never drop a component
                // but can repeat it once per matching process or document row.
                sqlbuff.Append(@"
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
                // ドキュメントＯＮ ＆ 現在の加工工程の装置名ＯＦＦ
                sqlbuff.Append(@"
                (
");
                sqlbuff.Append(tableBuff);
                sqlbuff.Append(@"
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
            else if (!hasDocuments & hasPIMachineName)
            {
                // ドキュメントＯＦＦ ＆ 現在の加工工程の装置名ＯＮ
                sqlbuff.Append(@"
            (
                (
");
                sqlbuff.Append(tableBuff);
                sqlbuff.Append(@"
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
                // ドキュメントＯＦＦ ＆ 現在の加工工程の装置名ＯＦＦ
                sqlbuff.Append(tableBuff);
            }

            sqlbuff.AppendLine("WHERE");
            sqlbuff.AppendLine(String.Format("PT.ParentID IN ({0})", idList));

            // whereString is appended without surrounding parentheses, and the filters after it
            // are joined with AND, so the fragment must be a complete predicate on the aliases
            // joined above.
            if (whereString.Length > 0)
            {
                sqlbuff.AppendLine("AND");
                sqlbuff.Append(whereString);
            }

            Dictionary<string, object> parameters = null;
            // parameters stays null when no component IDs are given, and Select is then called
            // with a null dictionary.
            if (componentPartsIDs != null && componentPartsIDs.Count > 0)
            {
				i = 0;
				parameters = new Dictionary<string, object>();
				sqlbuff.Append(" AND CC.ComponentID IN (");					
				// Example: IDs ["A","B"] append " AND CC.ComponentID IN
				// (@componentID0,@componentID1)" and add @componentID0 = "A" and @componentID1 =
				// "B". The name format in the SQL and in the dictionary must match, and a repeated
				// ID gets its own parameter because names come from the counter, not from the
				// value.
				componentPartsIDs.ForEach(x =>
				{
					if (i != 0) sqlbuff.Append(",");
					sqlbuff.Append("@componentID");
					sqlbuff.Append(i);
					parameters.Add($"@componentID{i}", x);
					i++;
				});
				sqlbuff.Append(")");
            }

            // 非適格コンポーネント削除追加
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sqlbuff.Append(" AND (CC.DisableProcessing IS NULL OR CC.DisableProcessing = 0) ");
            }

            // At most one of these two mode checks applies to a given value:
            // ShowNoExsistComponentOnly keeps only ASSY and TUBEASSY rows, ShowExsistComponentOnly
            // keeps all others, and any other mode adds no type filter.
            if (mode.Equals(DXDisplayTarget.ShowNoExsistComponentOnly))  //S051
            {
                //含むアセンブリ部品なしでのリストは含むアセンブリ部品のみ
                sqlbuff.Append(" AND (CC.Type = 'ASSY' OR CC.Type = 'TUBEASSY') ");
            }
            if (mode.Equals(DXDisplayTarget.ShowExsistComponentOnly))  //S051
            {
                //含むアセンブリ部品のみでのリストは含まないアセンブリ部品のみ
                sqlbuff.Append(" AND (CC.Type <> 'ASSY' AND CC.Type <> 'TUBEASSY') ");
            }

            // GetOrderSQL returns a complete ORDER BY clause, falling back to its default when
            // sorters are missing or rejected.
            sqlbuff.AppendLine(GetOrderSQL(sorters));

            string sql = sqlbuff.ToString();

            return _accessor.Select(sql, parameters);
        }

        /// <summary>
        /// Returns the same kind of component rows as ExtendSearch, with fewer joins and a fixed
        /// sort. Unless mode is ShowNoExsistComponentOnly, it also adds through UNION the SHEET
        /// components under the same parents that own a document whose name matches LIKE '%.vcam'.
        /// The two SELECTs must list the same number of columns in the same order, so a column
        /// added to one needs a matching column or NULL in the other. No parameter dictionary is
        /// built here.
        /// </summary>
        public VSDDDataReader SheetSearch(string idList, bool hasDocuments, bool hasPIMachineName, string whereString, DisableProcessingStatus disableProcessingStatus, DXDisplayTarget mode)
        {
            if (whereString == null)
            {
                throw new ArgumentNullException("whereString");
            }

            StringBuilder sqlbuffer    = new StringBuilder();
            StringBuilder tablebuffer    = new StringBuilder();

            sqlbuffer.AppendLine("SELECT ");
            sqlbuffer.AppendLine("    CC.ComponentID AS ComponentID, ");

            sqlbuffer.AppendLine("    PT.ParentID AS ParentParentID, ");
            sqlbuffer.AppendLine("    CC.ParentID AS ParentID, ");
            sqlbuffer.AppendLine("    PT.Name AS TopComponentName, ");
            sqlbuffer.AppendLine("    PT.Type AS TopComponentType, ");
            sqlbuffer.AppendLine("    CC.Name AS Name, ");
            sqlbuffer.AppendLine("    CC.Type AS Type, ");
            sqlbuffer.AppendLine("    CC.Uses AS Uses, ");
            sqlbuffer.AppendLine("    CC.Comment AS Comment, ");
            sqlbuffer.AppendLine("    CC.CreationTime AS CreationTime, ");
            sqlbuffer.AppendLine("    CC.LastWriteTime AS LastWriteTime, ");
            sqlbuffer.AppendLine("    CC.withSEM, ");
            sqlbuffer.AppendLine("    CC.withBlankLaser, ");
            sqlbuffer.AppendLine("    CC.withBlankPunch, ");
            sqlbuffer.AppendLine("    CC.withBlankPunchLaser, ");
            sqlbuffer.AppendLine("    CC.withBend, ");
            sqlbuffer.AppendLine("    CC.withWeld, ");
            sqlbuffer.AppendLine("    CC.withAttach, ");
            sqlbuffer.AppendLine("    CC.withOrthographic, ");
            sqlbuffer.AppendLine("    CC.withDrawing, ");
            sqlbuffer.AppendLine("    CC.withAssembly, ");
            sqlbuffer.AppendLine("    CC.FastenerTotal, ");
            sqlbuffer.AppendLine("    CC.withBMF, ");
            sqlbuffer.AppendLine("    CC.withIGA, ");
            sqlbuffer.AppendLine("    CC.DisableProcessing, ");
            sqlbuffer.AppendLine("    CC.ApplicationVersion, ");
            sqlbuffer.AppendLine("    CP.Hop AS Hop, ");
            sqlbuffer.AppendLine("    IIF(CR1.ComponentID IS NULL, CR2.ComponentID, CR1.ComponentID) AS RelatedID, ");
            // Marks rows from the condition search with '1'; the sheet rows of the UNION carry
            // NULL here, and their document name and type fill the next two columns, which are
            // NULL on this side.
            sqlbuffer.AppendLine("    '1' AS ThisIsConditionHit, ");
            sqlbuffer.AppendLine("    NULL AS SheetvCamName, ");
            sqlbuffer.AppendLine("    NULL AS SheetvCamType ");
            sqlbuffer.AppendLine("    ,CC.NumberReferenced ");
            sqlbuffer.AppendLine("    ,CC.CustomerName ");
            sqlbuffer.AppendLine("    ,CC.AssySizeX ");
            sqlbuffer.AppendLine("    ,CC.AssySizeY ");
            sqlbuffer.AppendLine("    ,CC.AssySizeZ ");
            sqlbuffer.AppendLine("    ,(SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = CC.ComponentID  AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount");
            sqlbuffer.AppendLine("    , CC.Material, CC.Thickness, CC.MaterialName, CC.OpenX AS [Open X], CC.OpenY AS [Open Y], CC.MaterialSizeX AS [Material Size X], CC.MaterialSizeY AS [Material Size Y], CC.MachineName, CC.Status, CC.DueTime ");
            sqlbuffer.AppendLine("    , CC.StartTime, CC.EndTime, CC.ProcessTimeInSeconds, CC.ProcessStatus, CC.LayoutName, CC.PunchName, CC.DieName, CC.SetupNumber, CC.DirectModeType ");
            sqlbuffer.AppendLine("    , CC.Quantity, CC.SelsavikType, CC.ProcessType, CC.MaterialCode, CC.SetupFlg, CC.Rotation, CC.Line, CC.Obverse, CC.RotationAngle, CC.ExistSYPK ");
            sqlbuffer.AppendLine("FROM ");
            // Core join chain for this search: relation rows CR1 and CR2, then ComponentPaths and
            // the path node PT, nested in three parentheses for three joins. There are no child,
            // tube, parent-name or tool setup joins, so the output has no FormatVersion,
            // IsTopComponent or ParentName columns.
            tablebuffer.Append(@" 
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

            // Same four-way wrapping as in ExtendSearch, making PrI, PP and DC available to the
            // appended whereString when the flags ask for them.
            if (hasDocuments & hasPIMachineName)
            {
                // ドキュメントＯＮ ＆ 現在の加工工程の装置名ＯＮ
                sqlbuffer.Append(@"
        (
            (
                (
"); 
                sqlbuffer.Append(tablebuffer);
                sqlbuffer.Append(@"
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
                // ドキュメントＯＮ ＆ 現在の加工工程の装置名ＯＦＦ
                sqlbuffer.Append(@"
                (
");
                sqlbuffer.Append(tablebuffer);
                sqlbuffer.Append(@"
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
            else if (!hasDocuments & hasPIMachineName)
            {
                // ドキュメントＯＦＦ ＆ 現在の加工工程の装置名ＯＮ
                sqlbuffer.Append(@"
            (
                (
");
                sqlbuffer.Append(tablebuffer);
                sqlbuffer.Append(@"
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
                // ドキュメントＯＦＦ ＆ 現在の加工工程の装置名ＯＦＦ
                sqlbuffer.Append(tablebuffer);
            }

            sqlbuffer.Append(@"
WHERE 
");
            // idList is pasted verbatim here as well, so the same formatting rule as in
            // ExtendSearch applies.
            sqlbuffer.Append(String.Format("PT.ParentID IN ({0})", idList));

            if (whereString.Length > 0)
            {
                sqlbuffer.Append(" \r\n    AND ");
                sqlbuffer.Append(whereString);
            }

            //非適格コンポーネント削除追加
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sqlbuffer.Append(" AND (CC.DisableProcessing IS NULL OR CC.DisableProcessing = 0) ");
            }

            // Unlike ExtendSearch, these two mode filters test only the type 'ASSY'; 'TUBEASSY'
            // rows are not singled out.
            if (mode.Equals(DXDisplayTarget.ShowNoExsistComponentOnly))  //S051
            {
                //含むアセンブリ部品なしでのリストは含むアセンブリ部品のみ
                sqlbuffer.Append(" AND CC.Type = 'ASSY' ");
            }
            if (mode.Equals(DXDisplayTarget.ShowExsistComponentOnly))  //S051
            {
                //含むアセンブリ部品のみでのリストは含まないアセンブリ部品のみ
                sqlbuffer.Append(" AND CC.Type <> 'ASSY' ");
            }

            // 検索条件が含むアセンブリ部品なしでない場合、ソリッドモデリングシートを検索条件に含める。
            //S064判定を入力タイプを調べるに変更
            if (!mode.Equals(DXDisplayTarget.ShowNoExsistComponentOnly))  //S051
            {
                // UNION without ALL drops rows that are identical in every column. A sheet that
                // also matches the first SELECT is still listed twice, because ThisIsConditionHit
                // and the vcam columns differ between its two rows.
                sqlbuffer.AppendLine("union ");
                sqlbuffer.AppendLine("SELECT ");
                sqlbuffer.AppendLine(" CS.ComponentID    AS ComponentID, ");

                sqlbuffer.AppendLine(" PS.ParentID       AS ParentParentID, ");
                sqlbuffer.AppendLine(" CS.ParentID       AS ParentID, ");
                sqlbuffer.AppendLine(" PS.Name           AS TopComponentName, ");
                sqlbuffer.AppendLine(" PS.Type           AS TopComponentType, ");
                sqlbuffer.AppendLine(" CS.Name           AS Name, ");
                sqlbuffer.AppendLine(" CS.Type           AS Type, ");
                sqlbuffer.AppendLine(" CS.Uses           AS Uses, ");
                sqlbuffer.AppendLine(" CS.Comment        AS Comment, ");
                sqlbuffer.AppendLine(" CS.CreationTime   AS CreationTime, ");
                sqlbuffer.AppendLine(" CS.LastWriteTime  AS LastWriteTime, ");
                sqlbuffer.AppendLine(" CS.withSEM        AS withSEM, ");
                sqlbuffer.AppendLine(" CS.withBlankLaser AS withBlankLaser, ");
                sqlbuffer.AppendLine(" CS.withBlankPunch AS withBlankPunch, ");
                sqlbuffer.AppendLine(" CS.withBlankPunchLaser AS withBlankPunchLaser, ");
                sqlbuffer.AppendLine(" CS.withBend       AS withBend, ");
                sqlbuffer.AppendLine(" CS.withWeld       AS withWeld, ");
                sqlbuffer.AppendLine(" CS.withAttach     AS withAttach, ");
                sqlbuffer.AppendLine(" CS.withOrthographic AS withOrthographic, ");
                sqlbuffer.AppendLine(" CS.withDrawing    AS withDrawing, ");
                sqlbuffer.AppendLine(" CS.withAssembly   AS withAssembly, ");
                sqlbuffer.AppendLine(" CS.FastenerTotal  AS FastenerTotal, ");
                sqlbuffer.AppendLine(" CS.withBMF        AS withBMF, ");
                sqlbuffer.AppendLine(" CS.withIGA        AS withIGA, ");
                sqlbuffer.AppendLine(" CS.DisableProcessing AS DisableProcessing, ");
                sqlbuffer.AppendLine(" CS.ApplicationVersion AS ApplicationVersion, ");
                sqlbuffer.AppendLine(" CPS.Hop           AS Hop, ");
                sqlbuffer.AppendLine(" NULL              AS RelatedID, ");
                sqlbuffer.AppendLine(" NULL              AS ThisIsConditionHit, ");
                sqlbuffer.AppendLine(" DS.Name           AS SheetvCamName, ");
                sqlbuffer.AppendLine(" DS.Type           AS SheetvCamType ");
                sqlbuffer.AppendLine("    ,CS.NumberReferenced ");
                sqlbuffer.AppendLine("    ,CS.CustomerName ");
                sqlbuffer.AppendLine("    ,CS.AssySizeX ");
                sqlbuffer.AppendLine("    ,CS.AssySizeY ");
                sqlbuffer.AppendLine("    ,CS.AssySizeZ ");
                sqlbuffer.AppendLine("    ,(SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = CS.ComponentID  AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount");
                sqlbuffer.AppendLine("    , CS.Material, CS.Thickness, CS.MaterialName, CS.OpenX AS [Open X], CS.OpenY AS [Open Y], CS.MaterialSizeX AS [Material Size X], CS.MaterialSizeY AS [Material Size Y], CS.MachineName, CS.Status, CS.DueTime ");
                sqlbuffer.AppendLine("    , CS.StartTime, CS.EndTime, CS.ProcessTimeInSeconds, CS.ProcessStatus, CS.LayoutName, CS.PunchName, CS.DieName, CS.SetupNumber, CS.DirectModeType ");
                sqlbuffer.AppendLine("    , CS.Quantity, CS.SelsavikType, CS.ProcessType, CS.MaterialCode, CS.SetupFlg, CS.Rotation, CS.Line, CS.Obverse, CS.RotationAngle, CS.ExistSYPK ");
                sqlbuffer.AppendLine("FROM ");
                // The comma-listed tables with conditions in WHERE act as inner joins: PS holds
                // the components directly under the listed parents, CPS links them to the leaf CS,
                // and DS limits CS to owners of a .vcam document, so a sheet owning two such
                // documents yields two rows.
                sqlbuffer.AppendLine("Components CS, ");
                sqlbuffer.AppendLine("ComponentPaths CPS, ");
                sqlbuffer.AppendLine("( SELECT Name, Type, OwnerID FROM Documents WHERE Name LIKE '%.vcam' ) AS DS, ");
                sqlbuffer.AppendLine("( SELECT ComponentID,Name,Type,ParentID FROM Components WHERE ParentID IN (" + idList + ") ) AS PS ");
                sqlbuffer.AppendLine("WHERE ");
                sqlbuffer.AppendLine("CS.ComponentID=CPS.LeafID   ");
                sqlbuffer.AppendLine("AND ");
                sqlbuffer.AppendLine("CPS.NodeID=PS.ComponentID ");
                sqlbuffer.AppendLine("AND ");
                sqlbuffer.AppendLine("CS.Type='SHEET' ");
                sqlbuffer.AppendLine("AND ");
                sqlbuffer.AppendLine("CS.ComponentID=DS.OwnerID ");
            }

            // The ORDER BY names output aliases and applies to the whole UNION, so sheet rows are
            // interleaved with condition rows by parent, top component, hop, name and type.
            sqlbuffer.Append(@"
ORDER BY
ParentParentID   ASC,
TopComponentName ASC,
TopComponentType ASC,
Hop ASC,
Name ASC,
Type ASC
");

            string sql = sqlbuffer.ToString();

            // Called without a parameter dictionary because this SQL contains no placeholders.
            return _accessor.Select(sql);
        }

        /// <summary>
        /// With hasPIMachineName the process-joined count is used and hasDocuments is ignored,
        /// since that query always LEFT JOINs Documents; otherwise the plain count uses
        /// hasDocuments to decide whether Documents is joined.
        /// </summary>
        public VSDDDataReader ExtendSearchCount(string idList, bool hasDocuments, bool hasPIMachineName, string whereString)
        {
            if (!hasPIMachineName)
                return ExtendSearchCount(idList, hasDocuments, whereString);
            else
                return ExtendSearchCountWithPI(idList, whereString);
        }

        /// <summary>
        /// Returns one row whose CNT column holds the number of distinct matching component IDs.
        /// The joins are comma lists with conditions in WHERE, so with hasDocuments only components
        /// owning at least one document are counted, unlike the LEFT JOIN used by ExtendSearch.
        /// </summary>
        private VSDDDataReader ExtendSearchCount(string idList, bool hasDocuments, string whereString)
        {
            if (whereString == null)
            {
                throw new ArgumentNullException("whereString");
            }

            var sqlbuff = new StringBuilder();

            sqlbuff.Append(@"
SELECT 
COUNT(*) AS CNT
FROM 
(");

            // PT is a subquery limited to the direct children of the listed parents, so the idList
            // filter sits here rather than in WHERE. DISTINCT collapses repeats: a component with
            // two documents and one path gives two joined rows but is counted once.
            sqlbuff.Append(@"
  SELECT DISTINCT
  CC.ComponentID
  FROM
  Components CC, 
  ComponentPaths CP,
  (SELECT ComponentID,Name,Type,ParentID FROM Components WHERE ParentID IN (" + idList + @") ) PT");



            if (hasDocuments)
            {
                // The leading comma continues the FROM list only when the Documents subquery is
                // present.
                sqlbuff.Append(@",
  (SELECT OwnerID,DocumentID,Name as DocumentName,Type as DocumentType FROM Documents) as DC ");
            }

            sqlbuff.Append(@"
  WHERE");

            // The DC condition carries its own trailing AND, so the path conditions that always
            // follow stay correctly joined whether or not it is present.
            if (hasDocuments)
            {
                sqlbuff.Append(@"
  CC.ComponentID = DC.OwnerID
  AND ");
            }
            sqlbuff.Append(@"
  CC.ComponentID = CP.LeafID
  AND
  CP.NodeID=PT.ComponentID
");

            // The caller's fragment is joined by AND after the path conditions; it can refer to
            // CC, CP, PT and, with hasDocuments, DC.
            if (whereString.Length > 0)
            {
                sqlbuff.Append(" \r\n  AND ");
                sqlbuff.Append(whereString);
            }

            // The outer SELECT counts the rows of this derived table, named SRCH.
            sqlbuff.Append(@"
) AS SRCH");

            string sql = sqlbuff.ToString();

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Counts distinct matching component IDs like the private overload, but always LEFT JOINs
        /// ProcessInstance, PartProcessing and Documents so that whereString may test their
        /// columns. As LEFT JOINs they never remove a component, and DISTINCT keeps the repeated
        /// rows they cause from raising CNT. whereString must not be null.
        /// </summary>
        public VSDDDataReader ExtendSearchCountWithPI(string idList, string whereString)
        {
            if (whereString == null)
            {
                throw new ArgumentNullException("whereString");
            }

            var sqlbuff = new StringBuilder();

            sqlbuff.Append(@"
SELECT 
COUNT(*) AS CNT
FROM 
(");

            sqlbuff.Append(@"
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

            sqlbuff.Append("WHERE ");

            // Here idList filters the path node's parent in WHERE, which selects the same nodes as
            // the subquery form used in the other count.
            sqlbuff.Append("PT.ParentID IN (" + idList + ") ");

            if (whereString.Length > 0)
            {
                sqlbuff.Append(" \r\nAND ");
                sqlbuff.Append(whereString);
            }

            sqlbuff.Append(@"
) AS SRCH");


            string sql = sqlbuff.ToString();

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Searches components by direct parent instead of through ComponentPaths. The keys of
        /// folderIds are the parent IDs, quoted and escaped below, and the dictionary values are
        /// never read. PT is either CC's parent or CC itself, chosen by whether CC.ParentID ends in
        /// 'c'. Current-process information is joined into flag columns, and process-type lists are
        /// filled into $...$ placeholders just before the query runs.
        /// </summary>
        public VSDDDataReader ExtendSearch(Dictionary<string, object> folderIds, string whereString, List<WcfSortOrder> sorters, DisableProcessingStatus disableProcessingStatus, DXDisplayTarget mode, List<string> componentPartsIDs)
        {
            // Counter for the lambda that numbers the @componentID parameters; it is set to zero
            // before the lambda runs.
            int i;
            var sb = new StringBuilder();
            sb.AppendLine("");
            // In this overload output positions 1, 2 and 3 are TopTypePriority, TypePriority and
            // Hop, so GetOrderSQL's default ", 1, 3 ... , 2" sorts by these three.
            sb.AppendLine("SELECT ");
            // ソート優先度
            sb.AppendLine("    SWITCH ( PT.Type = 'SEM', 1, ");
            sb.AppendLine("             PT.Type = 'SM', 2, ");
            sb.AppendLine("             PT.Type = 'SDD', 3, ");
            sb.AppendLine("             PT.Type = 'SDD-B', 4, ");
            sb.AppendLine("             PT.Type = 'BEND', 5, ");
            sb.AppendLine("             PT.Type like 'BEND$%', 5, ");
            sb.AppendLine("             PT.Type = 'SDDBEND', 6, ");
            sb.AppendLine("             PT.Type like 'SDDBEND$%', 6, ");
            sb.AppendLine("             TRUE, 99) AS TopTypePriority ");

            sb.AppendLine("    , SWITCH ( CC.Type = 'SEM', 1, ");
            sb.AppendLine("             CC.Type = 'SM', 2, ");
            sb.AppendLine("             CC.Type = 'SDD', 3, ");
            sb.AppendLine("             CC.Type = 'SDD-B', 4, ");
            sb.AppendLine("             CC.Type = 'BEND', 5, ");
            sb.AppendLine("             CC.Type like 'BEND$%', 5, ");
            sb.AppendLine("             CC.Type = 'SDDBEND', 6, ");
            sb.AppendLine("             CC.Type like 'SDDBEND$%', 6, ");
            sb.AppendLine("             TRUE, 99) AS TypePriority ");
            // Hop is 1 when the last character of CC.ParentID is 'c' and 0 otherwise, the same
            // test the PT join uses. Example: ParentID "x1c" gives Hop 1 and PT is component
            // "x1c"; ParentID "x1" gives Hop 0 and PT is CC itself.
            sb.AppendLine("    , IIF(RIGHT(CC.ParentID, 1) = 'c', 1, 0 ) AS Hop ");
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
            sb.AppendLine("    , IIF(CR1.ComponentID IS NULL, CR2.ComponentID, CR1.ComponentID ) AS RelatedID ");
            // RelatedName and RelatedType follow the same preference as RelatedID, taking CR1's
            // values when a CR1 row exists and CR2's otherwise.
            sb.AppendLine("    , IIF(CR1.ComponentID IS NULL, CR2.Name, CR1.Name) AS RelatedName ");
            sb.AppendLine("    , IIF(CR1.ComponentID IS NULL, CR2.Type, CR1.Type) AS RelatedType ");
            // When CC.ParentID does not end in 'c', PT is CC itself, so ParentName and ParentType
            // become empty strings instead of repeating CC's own name and type.
            sb.AppendLine("    , IIF(RIGHT(CC.ParentID, 1) = 'c', PT.Name, '' ) AS ParentName ");
            sb.AppendLine("    , IIF(RIGHT(CC.ParentID, 1) = 'c', PT.Type, '' ) AS ParentType ");
            // CRP is joined from CR1's parent only, so these two columns are NULL whenever the
            // relation came through CR2.
            sb.AppendLine("    , CRP.Name AS RelatedParentName ");
            sb.AppendLine("    , CRP.Type AS RelatedParentType ");
            sb.AppendLine("    , IIF(CCC.ComponentID IS NULL, 1, 0 ) AS FormatVersion ");
            sb.AppendLine("    , CC.NumberReferenced ");
            sb.AppendLine("    , CC.CustomerName ");
            sb.AppendLine("    , CC.AssySizeX ");
            sb.AppendLine("    , CC.AssySizeY ");
            sb.AppendLine("    , CC.AssySizeZ ");
            sb.AppendLine("    , CC.ApplicationVersion ");
            sb.AppendLine("    , IIF(CCC.ComponentID IS NULL AND CC.NumberReferenced = 0, 1, 0) AS IsTopComponent ");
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
            // These process columns are constant empty strings in this query; PP is joined but
            // none of its columns is selected.
            sb.AppendLine("    , '' AS PPCategory ");
            sb.AppendLine("    , '' AS PPMachineName ");
            sb.AppendLine("    , '' AS PPProcessType ");
            // チューブ情報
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
            // The tool setup and document columns are empty-string constants as well; TS and DC
            // are joined but not read in the select list.
            sb.AppendLine("    , '' AS TSLayoutName ");
            sb.AppendLine("    , '' AS DCName ");
            sb.AppendLine("    , '' AS DCType ");
            sb.AppendLine("    , '' AS DCComment ");
            // Each sum is NULL when either part is NULL, following SQL null arithmetic, so
            // FormingUpDown and ExtUpDown hold a number only when both parts are present.
            sb.AppendLine("    , PI.InstanceName AS InstanceName");
            sb.AppendLine("    , PI.LineCount AS LineCount");
            sb.AppendLine("    , PI.FormingUp AS FormingUp");
            sb.AppendLine("    , PI.FormingDown AS FormingDown");
            sb.AppendLine("    , PI.FormingUp + PI.FormingDown AS FormingUpDown");
            sb.AppendLine("    , PI.ExtUp AS ExtUp");
            sb.AppendLine("    , PI.ExtDown AS ExtDown");
            sb.AppendLine("    , PI.ExtUp + PI.ExtDown AS ExtUpDown");
            sb.AppendLine("    , PI.CurrentInstanceFlg AS CurrentInstanceFlg");
            // Welding is the string '1' or empty and tests for any welding row of the current
            // process, whereas IsWelding below is numeric and also requires a non-empty machine
            // name.
            sb.AppendLine("    , IIF(PPWeldingLine.ComponentID IS NOT NULL, '1', '') AS Welding");
            // IsBlankLaser is 1 when the current process has a laser blanking row with a machine
            // name, or when CC is a SHEET or TUBEPROC component owning a document of a type
            // selected by DCBlankLaser; the punch and punch-laser flags follow the same pattern
            // with their own subqueries.
            sb.AppendLine("    , IIF(PPBlankLaser.ComponentID IS NOT NULL OR (DCBlankLaser.OwnerID IS NOT NULL AND CC.Type IN ('SHEET', 'TUBEPROC')), 1, 0 ) AS IsBlankLaser");
            sb.AppendLine("    , IIF(PPBlankPunch.ComponentID IS NOT NULL OR (DCBlankPunch.OwnerID IS NOT NULL AND CC.Type IN ('SHEET', 'TUBEPROC')), 1, 0 ) AS IsBlankPunch");
            sb.AppendLine("    , IIF(PPBlankPunchLaser.ComponentID IS NOT NULL OR (DCBlankPunchLaser.OwnerID IS NOT NULL AND CC.Type IN ('SHEET', 'TUBEPROC')), 1, 0 ) AS IsBlankPunchLaser");
            sb.AppendLine("    , IIF(PPRobotBending.ComponentID IS NOT NULL, 1, 0 ) AS IsRobotBending");
            // IsBending can also come from the type alone: 'PANEL-B', or any type matching LIKE
            // 'BEND%' or 'SDDBEND%', gives 1 even without a bending process row.
            sb.AppendLine("    , IIF(PPBending.ComponentID IS NOT NULL OR CC.Type = 'PANEL-B' OR CC.Type LIKE 'BEND%' OR CC.Type LIKE 'SDDBEND%', 1, 0 ) AS IsBending");
            sb.AppendLine("    , IIF(PPWelding.ComponentID IS NOT NULL, 1, 0 ) AS IsWelding");
        
            // FROM
            sb.AppendLine("FROM ");
            sb.AppendLine("(");
            // Together with the bracket on the line above, these opening parentheses must pair
            // with the closing parenthesis after each join condition below except ToolSetup's;
            // adding or removing a join means changing this run.
            sb.AppendLine("    ((((((((((((((((((  ");

            // 製品コンポーネント
            sb.AppendLine("    Components AS CC ");

            // バージョンアップ時に比較用のコンポーネント化のコンポーネントＩＤを取得する
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CCC ");
            sb.AppendLine("    ON  CC.ComponentID = CCC.ParentID) ");

            // チューブ情報
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        TubeInfo TI ");
            sb.AppendLine("    ON  CC.ComponentID = TI.ComponentID) ");

            // デザインモデリング用に使用する
            // 検索結果のリレーションを取得する為に製品とリレーションコンポーネントのＩＤを取得する
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CR1 ");
            sb.AppendLine("    ON  CC.ComponentID = CR1.RelatedID) ");

            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CR2 ");
            sb.AppendLine("    ON  CC.RelatedID = CR2.ComponentID) ");

            // リレーションの親とリレーションを取得
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS CRP ");
            sb.AppendLine("    ON  CR1.ParentID = CRP.ComponentID) ");

            // トップか親
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        Components AS PT ");
            // The IIF picks CC.ParentID when it ends in 'c' and CC.ComponentID otherwise. When no
            // Components row matches, this LEFT JOIN leaves PT NULL, and the PT.ParentID filter in
            // WHERE then drops the component.
            sb.AppendLine("    ON  IIF(RIGHT(CC.ParentID, 1) = 'c', CC.ParentID, CC.ComponentID) = PT.ComponentID) ");

            // 現在工程用　加工工程情報
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        ProcessInstance AS PI");
            // PI brings in every ProcessInstance row of CC, so a component with several instances
            // appears once per instance; the last sort key orders those rows by
            // CurrentInstanceFlg.
            sb.AppendLine("    ON  CC.ComponentID = PI.ComponentID) ");

            // 現在工程用　加工情報
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        PartProcessing AS PP ");
            // PP repeats the PI row once per PartProcessing row of the same component and process.
            sb.AppendLine("    ON  PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID) ");

            // 現在工程用　レーザブランキング加工情報
            sb.AppendLine("    LEFT JOIN ");
            // $PROCESS_TYPE_LASER$ is a text placeholder replaced with a quoted list near the end
            // of the method; it must stay spelled exactly as the Replace call expects, or it
            // reaches the database unreplaced.
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Blanking' AND ProcessType IN ($PROCESS_TYPE_LASER$)) AS PPBlankLaser ");
            sb.AppendLine("    ON  PI.ComponentID = PPBlankLaser.ComponentID AND PI.ProcessID = PPBlankLaser.ProcessID) ");

            // 現在工程用　パンチブランキング加工情報
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Blanking' AND ProcessType IN ($PROCESS_TYPE_PUNCH$)) AS PPBlankPunch ");
            sb.AppendLine("    ON  PI.ComponentID = PPBlankPunch.ComponentID AND PI.ProcessID = PPBlankPunch.ProcessID) ");

            // 現在工程用　複合ブランキング加工情報
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Blanking' AND ProcessType IN ($PROCESS_TYPE_PUNCHLASER$)) AS PPBlankPunchLaser ");
            sb.AppendLine("    ON  PI.ComponentID = PPBlankPunchLaser.ComponentID AND PI.ProcessID = PPBlankPunchLaser.ProcessID) ");

            // 現在工程用　ロボベンディング加工情報
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Bending' AND ( ProcessType = 'RobotBending' OR ProcessType = 'PressBrakeRobot' )) AS PPRobotBending ");
            sb.AppendLine("    ON  PI.ComponentID = PPRobotBending.ComponentID AND PI.ProcessID = PPRobotBending.ProcessID) ");

            // 現在工程用　ベンディング加工情報
            sb.AppendLine("    LEFT JOIN ");
            // A <> comparison is not true for NULL, so the explicit IS NULL check is what lets
            // bending rows without a process type count as ordinary bending; the robot types go to
            // PPRobotBending instead.
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Bending' AND ( (ProcessType <> 'RobotBending' AND ProcessType <> 'PressBrakeRobot') OR ProcessType IS NULL) ) AS PPBending ");
            sb.AppendLine("    ON  PI.ComponentID = PPBending.ComponentID AND PI.ProcessID = PPBending.ProcessID) ");

            // 現在工程用　溶接加工情報
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE MachineName IS NOT NULL AND MachineName <> '' AND Category = 'Welding') AS PPWelding ");
            sb.AppendLine("    ON  PI.ComponentID = PPWelding.ComponentID AND PI.ProcessID = PPWelding.ProcessID) ");

            // ユニットエレメント用 溶接加工を取得する為に必要
            sb.AppendLine("    LEFT JOIN ");
            // Unlike PPWelding, this subquery does not require a machine name, so it matches any
            // welding row of the current process.
            sb.AppendLine("        (SELECT ComponentID, ProcessID FROM PartProcessing WHERE Category = 'Welding') AS PPWeldingLine ");
            sb.AppendLine("    ON  PI.ComponentID = PPWeldingLine.ComponentID AND PI.ProcessID = PPWeldingLine.ProcessID) ");

            // 展開パターン　レーザブランキング
            sb.AppendLine("    LEFT JOIN ");
            // GROUP BY OwnerID leaves one row per owner, so this LEFT JOIN only marks whether CC
            // owns a matching document and never repeats CC rows; the same holds for the two
            // document subqueries that follow.
            sb.AppendLine("        (SELECT OwnerID FROM Documents WHERE Type IN ('21000', '21020') GROUP BY OwnerID) AS DCBlankLaser ");
            sb.AppendLine("    ON  CC.ComponentID = DCBlankLaser.OwnerID) ");

            // 展開パターン　パンチブランキング
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT OwnerID FROM Documents WHERE Type = ('22000') GROUP BY OwnerID) AS DCBlankPunch ");
            sb.AppendLine("    ON  CC.ComponentID = DCBlankPunch.OwnerID) ");

            // 展開パターン　複合ブランキング
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        (SELECT OwnerID FROM Documents WHERE Type = ('23000') GROUP BY OwnerID) AS DCBlankPunchLaser ");
            sb.AppendLine("    ON  CC.ComponentID = DCBlankPunchLaser.OwnerID) ");

            // 現在工程用 展開パターン
            sb.AppendLine("    LEFT JOIN ");
            // DC is not grouped, so CC appears once per document it owns; no DC column is
            // selected, and only the alias is available to whereString.
            sb.AppendLine("        (SELECT OwnerID, DocumentID, Name AS DocumentName, Type AS DocumentType FROM Documents) AS DC ");
            sb.AppendLine("    ON  CC.ComponentID = DC.OwnerID) ");

            // ツールセットアップ
            sb.AppendLine("    LEFT JOIN ");
            sb.AppendLine("        ToolSetup AS TS ");
            // Tool setup rows are matched through the PartProcessing row on component, process and
            // sequence, so TS stays NULL for components without PP rows.
            sb.AppendLine("    ON  PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID ");

            // WHERE
            sb.AppendLine("WHERE");
            // The dictionary is created even when no component IDs are given, so in that case
            // Select receives an empty dictionary rather than null.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            sb.AppendLine("PT.ParentID IN (");
            int k = 0;
            foreach (string keyID in folderIds.Keys)
            {
                if (k > 0)
                {
                    sb.Append(", ");
                }
                // Each key is wrapped in single quotes with any embedded quote doubled; e.g. keys
                // "A1" and "B'2" give PT.ParentID IN ('A1', 'B''2' ). An empty dictionary leaves
                // the list empty.
                sb.Append("'" + keyID.Replace("'", "''") + "'");
                k++;
            }
            sb.Append(" ) ");

            // A null or empty whereString adds nothing here, whereas the other searches throw on
            // null.
            if (whereString != null && whereString.Length > 0)
            {
                sb.AppendLine("AND");
                sb.Append(whereString);
            }
            // Same numbering as in the other overload: the n-th ID becomes @componentIDn in both
            // the SQL and the dictionary.
            if (componentPartsIDs != null && componentPartsIDs.Count > 0)
            {
                i = 0;
                sb.Append(" AND CC.ComponentID IN (");
                componentPartsIDs.ForEach(x =>
                {
                    if (i != 0) sb.Append(",");
					sb.Append("@componentID");
					sb.Append(i);
					parameters.Add($"@componentID{i}", x);
					i++;
                });
				sb.Append(")");
            }

            // 非適格コンポーネント削除追加
            if (ComDisableProcessing.IsRemoveDisableProcessing(disableProcessingStatus))
            {
                sb.Append(" AND (CC.DisableProcessing IS NULL OR CC.DisableProcessing = 0) ");
            }

            if (mode.Equals(DXDisplayTarget.ShowNoExsistComponentOnly))  //S051
            {
                //含むアセンブリ部品なしでのリストは含むアセンブリ部品のみ
                sb.AppendLine(" AND (CC.Type = 'ASSY' OR CC.Type = 'TUBEASSY') ");
            }
            if (mode.Equals(DXDisplayTarget.ShowExsistComponentOnly))  //S051
            {
                //含むアセンブリ部品のみでのリストは含まないアセンブリ部品のみ
                sb.AppendLine(" AND (CC.Type <> 'ASSY' AND CC.Type <> 'TUBEASSY') ");
            }

            // GetOrderSQL returns a full ORDER BY clause, so the next line can add one more key
            // after a comma.
            sb.AppendLine(GetOrderSQL(sorters));

            // Final sort key: rows of the same component are ordered by CurrentInstanceFlg
            // descending, with NULL or empty treated as '0'.
            sb.AppendLine(", IIF(PI.CurrentInstanceFlg IS NULL OR PI.CurrentInstanceFlg = '', '0', PI.CurrentInstanceFlg) DESC");

            // レーザのタイプ
            StringBuilder laserType = new StringBuilder();
            // Example: if GetMachineTypeLaser yields "A" and "B", the placeholder becomes
            // 'Laser','A','B'. StringBuilder.Replace swaps every occurrence, which here is the one
            // inside the PPBlankLaser subquery.
            laserType.Append("'Laser'");
            foreach (string tmpLaserType in SddjMachineType.GetMachineTypeLaser)
            {
                laserType.Append(",'" + tmpLaserType + "'");
            }
            sb.Replace("$PROCESS_TYPE_LASER$", laserType.ToString());

            // パンチのタイプ
            StringBuilder punchType = new StringBuilder();
            // Same construction for the punch blanking list, starting from 'Punching'.
            punchType.Append("'Punching'");
            foreach (string tmpPunchType in SddjMachineType.GetMachineTypePunch)
            {
                punchType.Append(",'" + tmpPunchType + "'");
            }
            sb.Replace("$PROCESS_TYPE_PUNCH$", punchType.ToString());

            // 複合のタイプ
            StringBuilder combiType = new StringBuilder();
            // Same construction for the combined list, starting from 'PunchLaser'; all three
            // replacements must run before the text goes to Select.
            combiType.Append("'PunchLaser'");
            foreach (string tmpCombiType in SddjMachineType.GetMachineTypeCombi)
            {
                combiType.Append(",'" + tmpCombiType + "'");
            }
            sb.Replace("$PROCESS_TYPE_PUNCHLASER$", combiType.ToString());

            return _accessor.Select(sb.ToString(), parameters);
        }

        /// <summary>
        /// ソート句を生成します
        /// </summary>
        /// <param name="sorters">ソートオブジェクトリスト</param>
        /// <returns>ソート句</returns>
        private string GetOrderSQL(List<WcfSortOrder> sorters)
        {
            // Turns each WcfSortOrder into a CC column with a direction. Any invalid, duplicate or
            // unmapped key discards the whole list, not just that entry, and the fixed default is
            // returned instead. The result starts with ORDER BY and refers to the CC and PT
            // aliases and to output positions 1, 2 and 3, so it only fits the ExtendSearch
            // queries.
            var newOrder = new StringBuilder();
            if (sorters != null && sorters.Count > 0)
            {
                var keyList = new List<string>();
                var isFirst = true;
                foreach (var sorter in sorters)
                {
                    // Keys are compared in upper case, so "DataName" and "dataname" map to the
                    // same column and count as duplicates; SortKey must not be null, since ToUpper
                    // runs before any check.
                    var sortKey = sorter.SortKey.ToUpper();
                    // 不正なソートキー判定
                    if (!sorter.IsValidKey())
                    {
                        // 不正なキーフィールドが含まれているので
                        // ソート順序は存在しないものとする
                        newOrder.Length = 0;
                        break;
                    }
                    // 重複ソートキー判定
                    if (keyList.Contains(sortKey))
                    {
                        // 重複があるので
                        // ソート順序は存在しないものとする
                        newOrder.Length = 0;
                        break;
                    }
                    // The separator is written before the key is mapped, but an unmapped key
                    // clears the buffer anyway, so no stray comma survives.
                    if (!isFirst)
                    {
                        newOrder.Append(",");
                        newOrder.AppendLine();
                    }
                    String valueName = String.Empty;
                    // Only these four keys are mapped; any other key that passed IsValidKey leaves
                    // valueName empty and triggers the reset below.
                    switch (sortKey)
                    {
                        case "DATANAME":
                            {
                                valueName = "Name";
                                break;
                            }
                        case "TYPE":
                            {
                                valueName = "Type";
                                break;
                            }
                        case "CREATEDATE":
                            {
                                valueName = "CreationTime";
                                break;
                            }
                        case "LASTWRITEDATE":
                            {
                                valueName = "LastWriteTime";
                                break;
                            }
                    }

                    // 不整合なソートキー判定
                    if (string.IsNullOrEmpty(valueName))
                    {
                        // 不正なキーフィールドが含まれているので
                        // ソート順序は存在しないものとする
                        newOrder.Length = 0;
                        break;
                    }

                    newOrder.Append("CC.").Append(valueName);

                    // A SortOrder that is neither ASC nor DESC adds no direction word, so the
                    // database's default ascending order applies to that column.
                    if (sorter.SortOrder == SortOrder.ASC)
                    {
                        newOrder.Append(" ASC");

                    }
                    else if (sorter.SortOrder == SortOrder.DESC)
                    {
                        newOrder.Append(" DESC");
                    }
                    keyList.Add(sortKey);
                    isFirst = false;
                }
            }

            // Length 0 here means either that no sorters were given or that the list was rejected.
            if (newOrder.Length == 0)
            {
                // ソート順序が存在しないので
                // デフォルトソートに切り替え
                newOrder.Length = 0;
                // Default order: parent of the top node, top node name, output column 1, output
                // column 3, component name, output column 2; which columns these positions name
                // depends on the caller's SELECT list.
                newOrder.AppendLine("ORDER BY ");
                newOrder.AppendLine("PT.ParentID ");
                newOrder.AppendLine(", PT.Name ");
                newOrder.AppendLine(", 1");
                newOrder.AppendLine(", 3");
                newOrder.AppendLine(", CC.Name ");
                newOrder.AppendLine(", 2 ");
            }
            else
            {
                // Example: [DataName ASC, Type DESC] gives "ORDER BY", then "CC.Name ASC," and
                // "CC.Type DESC" on the following lines.
                string ORDERBYLINE = "ORDER BY" + Environment.NewLine;
                newOrder.Insert(0, ORDERBYLINE);
            }

            return newOrder.ToString();
        }

        #endregion
    }
}
