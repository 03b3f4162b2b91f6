/*
 * Lists the components that sit directly in a folder or one level further down, inside a component
 * held in that folder, and runs the query through the shared SqlServerAccessor.
 * LoadAllComponentsFromFolderCSV chooses the query by display mode: a separate query for DEFAULT,
 * the assembly query, the parts query, or both halves joined by UNION for ALL. The assembly, parts
 * and ordering texts are fields that are reused on every call. Each method joins those texts,
 * passes them with selKey to DBHandlingUtil.SqlMake, and in the parts and ALL modes replaces the
 * #PARENT_ID# marker with a parent-ID expression before the select runs.
 */
using System;
using System.Linq;
using System.Text;
using log4net ;
using Fenvilin.VSDD.CommandServer;
using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SQLServerに依存するシートファイル一覧取得処理
    /// </summary>
    public class SqlServerLoadAllComponentsFromFolderCSV : IDbLoadAllComponentsFromFolderCSV, IDbHandling
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private SqlServerAccessor _accessor;
        /// <summary>
        /// The setter casts to SqlServerAccessor, so assigning any other IDbAccessor throws
        /// InvalidCastException; every query method uses whatever accessor is held here.
        /// </summary>
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            set { _accessor = (SqlServerAccessor)value; }
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="accessor">接続オブジェクト</param>
        public SqlServerLoadAllComponentsFromFolderCSV(SqlServerAccessor accessor)
        {
            _accessor = accessor;
        }

        /// <summary>
        /// Selects ASSY and TUBEASSY components whose parent is the folder and tags them LAYER 0 so
        /// they sort ahead of parts. The LEFT JOIN to Cc yields one row per child component, and
        /// DISTINCT folds these back to one row per assembly. FormatVersion is 1 only when no
        /// component has this assembly as its parent, and IsTopComponent also needs
        /// NumberReferenced = 0, so an empty assembly with NumberReferenced 2 gets FormatVersion 1
        /// and IsTopComponent 0. The column order and count must match sqlForParts because ALL mode
        /// joins the two with UNION.
        /// </summary>
        private string sqlForAssy = new StringBuilder().AppendLine("")
            .AppendLine("SELECT DISTINCT")
            .AppendLine("    0 AS LAYER ")
            .AppendLine("    , 99 AS TypePriority ")
            .AppendLine("    ,Ca.ComponentID as ComponentID ")
            .AppendLine("    ,Ca.ParentID as ParentID ")
            .AppendLine("    ,Ca.Name as Name ")
            .AppendLine("    ,Ca.Type as Type ")
            .AppendLine("    ,0 as Hop ")
            .AppendLine("    ,Ca.Uses as Uses ")
            .AppendLine("    ,Ca.Comment as Comment ")
            .AppendLine("    ,Ca.CreationTime as CreationTime ")
            .AppendLine("    ,Ca.LastWriteTime as LastWriteTime ")
            .AppendLine("    ,Ca.withSEM ")
            .AppendLine("    ,Ca.withBlankLaser ")
            .AppendLine("    ,Ca.withBlankPunch ")
            .AppendLine("    ,Ca.withBlankPunchLaser ")
            .AppendLine("    ,Ca.withBend ")
            .AppendLine("    ,Ca.withWeld ")
            .AppendLine("    ,Ca.withAttach ")
            .AppendLine("    ,Ca.withOrthographic ")
            .AppendLine("    ,Ca.withDrawing ")
            .AppendLine("    ,Ca.withAssembly ")
            .AppendLine("    ,Ca.FastenerTotal ")
            .AppendLine("    ,Ca.withBMF ")
            .AppendLine("    ,Ca.withIGA ")
            .AppendLine("    ,NULL AS RelatedID ")
            .AppendLine("    ,Ca.DisableProcessing ")
            .AppendLine("    ,CASE WHEN Cc.ComponentID IS NULL THEN 1 ELSE 0 END AS FormatVersion ")
            .AppendLine("    ,Ca.NumberReferenced ")
            .AppendLine("    ,Ca.CustomerName ")
            .AppendLine("    ,Ca.AssySizeX ")
            .AppendLine("    ,Ca.AssySizeY ")
            .AppendLine("    ,Ca.AssySizeZ ")
            .AppendLine("    ,Ca.ApplicationVersion ")
            .AppendLine("    ,CASE WHEN Cc.ComponentID IS NULL AND Ca.NumberReferenced = 0 THEN 1 ELSE 0 END AS IsTopComponent ")
            .AppendLine("    , Ca.Material, Ca.Thickness, Ca.MaterialName, Ca.OpenX AS [Open X], Ca.OpenY AS [Open Y], Ca.MaterialSizeX AS [Material Size X], Ca.MaterialSizeY AS [Material Size Y], Ca.MachineName ")
            .AppendLine("    , Ca.Status, Ca.DueTime, Ca.StartTime, Ca.EndTime, Ca.ProcessTimeInSeconds, Ca.ProcessStatus, Ca.LayoutName ")
            .AppendLine("    , Ca.PunchName, Ca.DieName, Ca.SetupNumber, Ca.DirectModeType, Ca.Quantity, Ca.SelsavikType, Ca.ProcessType, Ca.MaterialCode ")
            .AppendLine("    , Ca.SetupFlg, Ca.Rotation, Ca.Line, Ca.Obverse, Ca.RotationAngle, Ca.ExistSYPK ")
            .AppendLine("    ,NULL AS ParentName, NULL AS ParentType")
            .AppendLine("    , (SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = Ca.ComponentID AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount")
            .AppendLine("FROM ")
            .AppendLine("    Components AS Ca ")
            .AppendLine("    LEFT JOIN Components AS Cc ")
            .AppendLine("    ON Ca.ComponentID = Cc.ParentID ")
            .AppendLine("WHERE ")
            .AppendLine("    Ca.ParentID IN( '[@ParentFolderId_a]' )  ")
            .AppendLine("AND")
            .AppendLine("    ( Ca.Type = 'ASSY' OR Ca.Type = 'TUBEASSY' ) ").ToString();

        /// <summary>
        /// Selects every non-assembly component whose parent is the folder, or whose parent's
        /// parent (CP) is the folder, so parts held inside an assembly in the folder are included
        /// as LAYER 1. TypePriority ranks types for sorting: SEM 1, SM 2, SDD 3, SDD-B 4, BEND or
        /// any type starting with 'BEND$' 5, SDDBEND or 'SDDBEND$…' 6, and anything else 99. For
        /// example, 'BEND$2' gets 5. #PARENT_ID# is a marker that the calling method replaces with
        /// an expression before the query is run.
        /// </summary>
        private string sqlForParts = new StringBuilder().AppendLine("")
            .AppendLine("SELECT ")
            .AppendLine("    1 AS LAYER ")
            .AppendLine("    , CASE WHEN Ca.Type = 'SEM' THEN 1")
            .AppendLine("           WHEN Ca.Type = 'SM' THEN 2 ")
            .AppendLine("           WHEN Ca.Type = 'SDD' THEN 3 ")
            .AppendLine("           WHEN Ca.Type = 'SDD-B' THEN 4 ")
            .AppendLine("           WHEN Ca.Type = 'BEND' THEN 5 ")
            .AppendLine("           WHEN Ca.Type like 'BEND$%' THEN 5 ")
            .AppendLine("           WHEN Ca.Type = 'SDDBEND' THEN 6 ")
            .AppendLine("           WHEN Ca.Type like 'SDDBEND$%' THEN 6 ")
            .AppendLine("           ELSE 99 END AS TypePriority ")
            .AppendLine("    ,Ca.ComponentID as ComponentID ")
            .AppendLine("    ,#PARENT_ID# as ParentID ")
            .AppendLine("    ,Ca.Name as Name ")
            .AppendLine("    ,Ca.Type as Type ")
            .AppendLine("    ,0 as Hop ")
            .AppendLine("    ,Ca.Uses as Uses ")
            .AppendLine("    ,Ca.Comment as Comment ")
            .AppendLine("    ,Ca.CreationTime as CreationTime ")
            .AppendLine("    ,Ca.LastWriteTime as LastWriteTime ")
            .AppendLine("    ,Ca.withSEM ")
            .AppendLine("    ,Ca.withBlankLaser ")
            .AppendLine("    ,Ca.withBlankPunch ")
            .AppendLine("    ,Ca.withBlankPunchLaser ")
            .AppendLine("    ,Ca.withBend ")
            .AppendLine("    ,Ca.withWeld ")
            .AppendLine("    ,Ca.withAttach ")
            .AppendLine("    ,Ca.withOrthographic ")
            .AppendLine("    ,Ca.withDrawing ")
            .AppendLine("    ,Ca.withAssembly ")
            .AppendLine("    ,Ca.FastenerTotal ")
            .AppendLine("    ,Ca.withBMF ")
            .AppendLine("    ,Ca.withIGA ")
            .AppendLine("    ,CASE WHEN CR1.ComponentID IS NULL THEN CR2.ComponentID ELSE CR1.ComponentID END AS RelatedID ")
            .AppendLine("    ,Ca.DisableProcessing ")
            .AppendLine("    ,0 AS FormatVersion ")
            .AppendLine("    ,Ca.NumberReferenced ")
            .AppendLine("    ,Ca.CustomerName ")
            .AppendLine("    ,Ca.AssySizeX ")
            .AppendLine("    ,Ca.AssySizeY ")
            .AppendLine("    ,Ca.AssySizeZ ")
            .AppendLine("    ,Ca.ApplicationVersion ")
            .AppendLine("    ,1 AS IsTopComponent ")
            .AppendLine("    , Ca.Material, Ca.Thickness, Ca.MaterialName, Ca.OpenX AS [Open X], Ca.OpenY AS [Open Y], Ca.MaterialSizeX AS [Material Size X], Ca.MaterialSizeY AS [Material Size Y], Ca.MachineName ")
            .AppendLine("    , Ca.Status, Ca.DueTime, Ca.StartTime, Ca.EndTime, Ca.ProcessTimeInSeconds, Ca.ProcessStatus, Ca.LayoutName ")
            .AppendLine("    , Ca.PunchName, Ca.DieName, Ca.SetupNumber, Ca.DirectModeType, Ca.Quantity, Ca.SelsavikType, Ca.ProcessType, Ca.MaterialCode ")
            .AppendLine("    , Ca.SetupFlg, Ca.Rotation, Ca.Line, Ca.Obverse, Ca.RotationAngle, Ca.ExistSYPK ")
            .AppendLine("    , CP.Name as ParentName, CP.Type as ParentType ")
            .AppendLine("    , (SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = Ca.ComponentID AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount")
            .AppendLine("FROM ")
            .AppendLine("    ( ")
            .AppendLine("        ( ")
            .AppendLine("            Components AS Ca ")
            .AppendLine("            LEFT JOIN Components AS CP ")
            .AppendLine("            ON Ca.ParentID = CP.ComponentID ")
            .AppendLine("        ) ")
            .AppendLine("        LEFT JOIN Components AS CR1 ")
            .AppendLine("        ON  Ca.RelatedID = CR1.ComponentID ")
            .AppendLine("    ) ")
            .AppendLine("    LEFT JOIN Components AS CR2 ")
            .AppendLine("    ON  Ca.ComponentID = CR2.RelatedID ")
            .AppendLine("WHERE ")
            .AppendLine("    ( Ca.ParentID IN( '[@ParentFolderId_a]' ) OR CP.ParentID IN( '[@ParentFolderId_a]' ) ) ")
            .AppendLine("AND")
            .AppendLine("    ( Ca.Type <> 'ASSY' AND Ca.Type <> 'TUBEASSY' ) ").ToString();

        /// <summary>
        /// This clause is appended after a single query or after the whole UNION, so it sorts the
        /// combined rows. Assemblies (LAYER 0) come before parts, then rows sort by name, then
        /// TypePriority, and among ties the newest LastWriteTime comes first.
        /// </summary>
        private string sqlOrder = new StringBuilder().AppendLine("")
            .AppendLine("ORDER BY ")
            .AppendLine("    LAYER, ")
            .AppendLine("    Name, ")
            .AppendLine("    TypePriority, ")
            .AppendLine("    LastWriteTime DESC").ToString();

        /// <summary>
        /// Parts-mode parent: when Ca.ParentID matches no Components row, as for a part placed
        /// straight in the folder, that ID is kept. When the part sits inside an assembly, the
        /// assembly's own parent is reported, so nested parts appear under the folder.
        /// </summary>
        private String selectParentIdForParts = "CASE WHEN CP.ComponentID IS NULL THEN Ca.ParentID ELSE CP.ParentID END";
        /// <summary>
        /// ALL mode keeps each part's real ParentID, so parts inside an assembly stay tied to that
        /// assembly's ID rather than to the folder.
        /// </summary>
        private String selectParentIdForAll = "Ca.ParentID";

        /// <summary>
        /// DEFAULT mode builds its whole query here instead of using the shared fields. It returns
        /// every component type, assemblies included, that sits in the folder or one level inside a
        /// component there, along with the parent's name and type.
        /// </summary>
        private VSDDDataReader LoadAllComponentsFromFolderCSVDefault(Hashtable selKey)
        {
            StringBuilder sql = new StringBuilder();
            // The DISTINCT select is wrapped in the derived table X because SQL Server requires
            // ORDER BY items of a SELECT DISTINCT to appear in its select list. Wrapping it lets
            // the outer query order by a CASE on Type.
            sql.AppendLine("SELECT * FROM ( ");
            sql.AppendLine("SELECT");
            // The joins to CC (one row per child) and to CR2 can repeat a component, and DISTINCT
            // collapses those repeats.
            sql.AppendLine("DISTINCT ");

            sql.AppendLine("    Ca.ComponentID as ComponentID,");
            sql.AppendLine("    Ca.ParentID as ParentID,");
            sql.AppendLine("    Ca.Name as Name,");
            sql.AppendLine("    Ca.Type as Type,");
            sql.AppendLine("    Ca.Uses as Uses,");
            sql.AppendLine("    Ca.Comment as Comment,");
            sql.AppendLine("    Ca.CreationTime as CreationTime,");
            sql.AppendLine("    Ca.LastWriteTime as LastWriteTime,");
            sql.AppendLine("    Ca.withSEM,");
            sql.AppendLine("    Ca.withBlankLaser,");
            sql.AppendLine("    Ca.withBlankPunch,");
            sql.AppendLine("    Ca.withBlankPunchLaser,");
            sql.AppendLine("    Ca.withBend,");
            sql.AppendLine("    Ca.withWeld,");
            sql.AppendLine("    Ca.withAttach,");
            sql.AppendLine("    Ca.withOrthographic,");
            sql.AppendLine("    Ca.withDrawing,");
            sql.AppendLine("    Ca.withAssembly,");
            sql.AppendLine("    Ca.FastenerTotal,");
            sql.AppendLine("    Ca.withBMF,");
            sql.AppendLine("    Ca.withIGA,");
            // Uses the component that Ca.RelatedID points at if one exists (CR1); otherwise it
            // uses a component whose RelatedID points back at Ca (CR2), so the link is found in
            // either direction.
            sql.AppendLine("    CASE WHEN CR1.ComponentID Is Null THEN CR2.ComponentID ELSE CR1.ComponentID END RelatedID,");
            sql.AppendLine("	Ca.DisableProcessing");
            sql.AppendLine(", Ca.Material, Ca.Thickness, Ca.MaterialName, Ca.OpenX AS [Open X], Ca.OpenY AS [Open Y], Ca.MaterialSizeX AS [Material Size X], Ca.MaterialSizeY AS [Material Size Y], Ca.MachineName");
            sql.AppendLine(", Ca.Status, Ca.DueTime, Ca.StartTime, Ca.EndTime, Ca.ProcessTimeInSeconds, Ca.ProcessStatus, Ca.LayoutName");
            sql.AppendLine(", Ca.PunchName, Ca.DieName, Ca.SetupNumber, Ca.DirectModeType, Ca.Quantity, Ca.SelsavikType, Ca.ProcessType, Ca.MaterialCode");
            sql.AppendLine(", Ca.SetupFlg, Ca.Rotation, Ca.Line, Ca.Obverse, Ca.RotationAngle, Ca.ExistSYPK");
            sql.AppendLine(", CP.Name AS ParentName");
            sql.AppendLine(", CP.Type AS ParentType");

            // FormatVersion is 1 when Ca.Type is in vSDDPath.CanReferTypeList and no component has
            // Ca as its parent. The loop joins the type tests with OR, so a list {ASSY, TUBEASSY}
            // gives ( Ca.Type = 'ASSY'  OR  Ca.Type = 'TUBEASSY' ). The list must hold at least
            // one type, or the parentheses hold no condition.
            sql.Append(", CASE WHEN ( ");
            bool isFirst = true;
            foreach(string cmpType in vSDDPath.CanReferTypeList)
            {
                // isFirst keeps OR off the first term, so n types produce n-1 ORs.
                if(isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sql.Append(" OR ");
                }

                sql.AppendFormat(" Ca.Type = '{0}' ", cmpType);
            }
            sql.AppendLine(" ) AND CC.ComponentID IS NULL THEN 1 ELSE 0 END AS FormatVersion");

            // このCOMPONENTが他のCOMPONENTから何回参照されているかを数える
            sql.AppendLine(", (SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = Ca.ComponentID AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount");
            sql.AppendLine("    , Ca.ApplicationVersion AS ApplicationVersion ");
            sql.AppendLine("FROM");
            sql.AppendLine("    (");
            sql.AppendLine("        (");
            sql.AppendLine("           (");
            sql.AppendLine("               Components AS Ca");
            sql.AppendLine("               LEFT JOIN Components AS CP");
            sql.AppendLine("               ON  Ca.ParentID = CP.ComponentID");
            sql.AppendLine("           )");
            sql.AppendLine("           LEFT JOIN Components AS CC");
            sql.AppendLine("           ON  Ca.ComponentID = CC.ParentID");
            sql.AppendLine("        )");
            sql.AppendLine("        LEFT JOIN Components AS CR1");
            sql.AppendLine("        ON  Ca.RelatedID = CR1.ComponentID");
            sql.AppendLine("    )");
            sql.AppendLine("    LEFT JOIN Components AS CR2");
            sql.AppendLine("    ON  Ca.ComponentID = CR2.RelatedID");
            sql.AppendLine("WHERE");
            // A component qualifies if its parent is the folder or its parent's parent, reached
            // through CP, is the folder.
            sql.AppendLine("    Ca.ParentID IN( '[@ParentFolderId_a]' ) ");
            sql.AppendLine("OR");
            sql.AppendLine("    CP.ParentID IN( '[@ParentFolderId_a]' ) ");
            sql.AppendLine(") X ");
            sql.AppendLine("ORDER BY");
            // ASSY rows come first, then rows are grouped by ParentID and then ComponentID.
            // TUBEASSY and every other type sort together with the non-ASSY rows.
            sql.AppendLine("    CASE WHEN Type = 'ASSY' THEN 0 ELSE 1 END,");
            sql.AppendLine("    ParentID,");
            sql.AppendLine("    ComponentID");

            // SQLに詰める
            String sqlStr = sql.ToString();
            // SqlMake is given selKey to fill the [@ParentFolderId_a] tokens before the text is
            // run.
            sqlStr = DBHandlingUtil.SqlMake(sqlStr, selKey);

            return _accessor.Select(sqlStr);

        }

        /// <summary>
        /// Chooses the query by mode. A mode other than DEFAULT, ALL, ASSY or PARTS reaches the
        /// ArgumentException, which carries no message.
        /// </summary>
        public VSDDDataReader LoadAllComponentsFromFolderCSV(Hashtable selKey, DXDisplayTarget mode)
        {
            if (DXDisplayTarget.DEFAULT.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVDefault(selKey);
            }
            else if (DXDisplayTarget.ALL.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVAll(selKey);
            }
            else if (DXDisplayTarget.ASSY.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVAssy(selKey);
            }
            else if (DXDisplayTarget.PARTS.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVParts(selKey);
            }
            throw new ArgumentException();
        }

        private VSDDDataReader LoadAllComponentsFromFolderCSVAssy(Hashtable selKey)
        {
            // The assembly text has no #PARENT_ID# marker, so no replacement is needed after
            // SqlMake.
            String sqlStr = String.Format("{0} {1}", sqlForAssy, sqlOrder);
            sqlStr = DBHandlingUtil.SqlMake(sqlStr, selKey);

            return _accessor.Select(sqlStr);
        }

        private VSDDDataReader LoadAllComponentsFromFolderCSVParts(Hashtable selKey)
        {
            String sqlStr = String.Format("{0} {1}", sqlForParts, sqlOrder);
            sqlStr = DBHandlingUtil.SqlMake(sqlStr, selKey);
            // The marker is swapped only after SqlMake has run, which folds nested parts under the
            // folder's ID.
            sqlStr = sqlStr.Replace("#PARENT_ID#", selectParentIdForParts);

            return _accessor.Select(sqlStr);
        }

        private VSDDDataReader LoadAllComponentsFromFolderCSVAll(Hashtable selKey)
        {
            // UNION removes duplicate rows. LAYER is 0 in the assembly half and 1 in the parts
            // half, so no assembly row can equal a part row. The removal therefore acts within
            // each half, which also drops exact duplicate part rows that the CR2 join can produce,
            // since the parts half has no DISTINCT.
            String sqlStr = String.Format("{0} UNION {1} {2}", sqlForAssy, sqlForParts, sqlOrder);
            sqlStr = DBHandlingUtil.SqlMake(sqlStr, selKey);
            // In ALL mode the marker becomes the plain Ca.ParentID, so parts inside an assembly
            // keep that assembly as their parent.
            sqlStr = sqlStr.Replace("#PARENT_ID#", selectParentIdForAll);
            return _accessor.Select(sqlStr);
        }
    }
}
