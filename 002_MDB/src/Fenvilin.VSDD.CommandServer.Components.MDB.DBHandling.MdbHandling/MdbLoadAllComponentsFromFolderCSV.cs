/*
 * Builds Access SQL that lists the components in a folder and one level below it, and runs it
 * through the shared MdbAccessor to return a VSDDDataReader. LoadAllComponentsFromFolderCSV picks
 * a builder by the DXDisplayTarget value: a hand-built query for allItem, the assembly query, the
 * parts query, or both joined by UNION for all. Every builder passes its text and the caller's
 * Hashtable to DBHandlingUtil.SqlMake before the select. The parts text also has its #PARENT_ID#
 * token replaced by an expression chosen by mode. The query strings are instance fields built once
 * per object and never changed.
 */
using System;
using System.Data.OleDb;
using System.Reflection;

using log4net;
using System.Collections;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    public class MdbLoadAllComponentsFromFolderCSV : IDbLoadAllComponentsFromFolderCSV
    {
        private MdbAccessor _accessor;
        /// <summary>
        /// The setter casts to MdbAccessor, so assigning any other IDbAccessor implementation
        /// throws InvalidCastException; null passes the cast and only fails when a query runs.
        /// </summary>
        public IDbAccessor Accessor
        {
            get
            {
                return _accessor;
            }
            set
            {
                _accessor = (MdbAccessor)value;
            }
        }
        /// <summary>
        /// Assembly rows are only components of type ASSY or TUBEASSY directly in the folder, with
        /// LAYER 0 and TypePriority 99. The LEFT JOIN to Cc gives one row per child component, and
        /// DISTINCT folds these back into one row. This works because no Cc column is selected
        /// except inside the IIF tests, which give the same value for every child. FormatVersion is
        /// 1 when the assembly has no child; IsTopComponent is 1 only when it also has
        /// NumberReferenced 0. ReferenceCount counts ComponentReference rows pointing at the
        /// component whose referring component has RecycleBinFlg 0 or null.
        /// </summary>
        private string sqlForAssy = new StringBuilder()
            .AppendLine("")
            .AppendLine("SELECT DISTINCT")
            .AppendLine("    0 AS LAYER ")
            .AppendLine("    , 99 AS TypePriority ")
            .AppendLine("    , Ca.ComponentID as ComponentID ")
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
            .AppendLine("    ,IIF( Cc.ComponentID IS NULL, 1, 0 ) AS FormatVersion ")
            .AppendLine("    ,Ca.NumberReferenced ")
            .AppendLine("    ,Ca.CustomerName ")
            .AppendLine("    ,Ca.AssySizeX ")
            .AppendLine("    ,Ca.AssySizeY ")
            .AppendLine("    ,Ca.AssySizeZ ")
            .AppendLine("    ,Ca.ApplicationVersion ")
            .AppendLine("    ,IIF( Cc.ComponentID IS NULL AND Ca.NumberReferenced = 0, 1, 0 ) AS IsTopComponent ")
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
            .AppendLine("    ( Ca.Type = 'ASSY' OR Ca.Type = 'TUBEASSY' ) ")
            .ToString();

        /// <summary>
        /// Non-assembly rows at LAYER 1 come from components directly in the folder or whose parent
        /// component CP is in the folder, so parts one level inside an assembly are included.
        /// SWITCH returns the value of the first true test: 'SEM' gives 1, 'BEND' or a type
        /// matching 'BEND$%' gives 5, 'SDDBEND' gives 6, and a type such as 'TUBE' reaches TRUE and
        /// gets 99. RelatedID is the component Ca points at through its own RelatedID, or else one
        /// whose RelatedID points back at Ca. FormatVersion is fixed at 0 and IsTopComponent at 1.
        /// </summary>
        private string sqlForParts = new StringBuilder()
            .AppendLine("")
            .AppendLine("SELECT ")
            .AppendLine("    1 AS LAYER ")
            .AppendLine("    , SWITCH ( Ca.Type = 'SEM', 1, ")
            .AppendLine("               Ca.Type = 'SM', 2, ")
            .AppendLine("               Ca.Type = 'SDD', 3, ")
            .AppendLine("               Ca.Type = 'SDD-B', 4, ")
            .AppendLine("               Ca.Type = 'BEND', 5, ")
            .AppendLine("               Ca.Type like 'BEND$%', 5, ")
            .AppendLine("               Ca.Type = 'SDDBEND', 6, ")
            .AppendLine("               Ca.Type like 'SDDBEND$%', 6, ")
            .AppendLine("               TRUE, 99) AS TypePriority ")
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
            .AppendLine("    ,IIF(CR1.ComponentID IS NULL, CR2.ComponentID, CR1.ComponentID) AS RelatedID ")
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
            .AppendLine("    ( Ca.Type <> 'ASSY' AND Ca.Type <> 'TUBEASSY' ) ")
            .ToString();

        /// <summary>
        /// Ca.Name and Ca.LastWriteTime are named through the table alias, which is in scope only
        /// for a single SELECT, so this tail serves the assembly or parts query run alone.
        /// </summary>
        private string sqlOrderPartOrAssy = new StringBuilder()
            .AppendLine("")
            .AppendLine("ORDER BY ")
            .AppendLine("    1, ")
            .AppendLine("    Ca.Name, ")
            .AppendLine("    2, ")
            .AppendLine("    Ca.LastWriteTime DESC")
            .ToString();

        /// <summary>
        /// After a UNION only the output column names can be sorted on, so this tail uses the
        /// aliases. Assemblies (LAYER 0) come before parts (LAYER 1), then rows sort by Name, then
        /// by TypePriority, and the newest LastWriteTime comes first among ties.
        /// </summary>
        private string sqlOrderAll = new StringBuilder()
            .AppendLine("")
            .AppendLine("ORDER BY ")
            .AppendLine("    LAYER, ")
            .AppendLine("    Name, ")
            .AppendLine("    TypePriority, ")
            .AppendLine("    LastWriteTime DESC")
            .ToString();


        /// <summary>
        /// Parts-mode value for #PARENT_ID#: when the parent is itself a row in Components, the
        /// part is reported under that component's parent, otherwise under its own ParentID. A part
        /// P in assembly A in folder F gets F; a part directly in F also gets F.
        /// </summary>
        private string selectParentIdForParts = "IIF(CP.ComponentID IS NULL, Ca.ParentID, CP.ParentID)";
        /// <summary>
        /// Union-mode value: every row keeps its real ParentID, so part P above is reported under
        /// A.
        /// </summary>
        private string selectParentIdForAll = "Ca.ParentID";


        //Loggerの取得
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //======================================================================
        // コンストラクタ
        //----------------------------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MdbLoadAllComponentsFromFolderCSV(MdbAccessor accessor)
        {
            // No null check is done here; a null accessor only shows up when a query runs.
            _accessor = accessor;
        }

        /// <summary>
        /// The allItem query is built at call time because its FormatVersion test depends on
        /// vSDDPath.CanReferTypeList. It returns every type from the folder and one level down in
        /// one SELECT, without the LAYER, TypePriority, Hop and IsTopComponent columns of the other
        /// modes.
        /// </summary>
        private VSDDDataReader LoadAllComponentsFromFolderCSVDefault(Hashtable selKey)
        {
            #region コード
            StringBuilder stBuil = new StringBuilder();
            // The inner SELECT is wrapped so the outer ORDER BY can sort the DISTINCT result by
            // its output column names.
            stBuil.AppendLine("SELECT * FROM ( ");

            stBuil.AppendLine("SELECT");
            // DISTINCT folds together rows that differ only in which child the CC join matched.
            stBuil.AppendLine("DISTINCT ");
            stBuil.AppendLine("    Ca.ComponentID as ComponentID,");
            stBuil.AppendLine("    Ca.ParentID as ParentID,");
            stBuil.AppendLine("    Ca.Name as Name,");
            stBuil.AppendLine("    Ca.Type as Type,");
            stBuil.AppendLine("    Ca.Uses as Uses,");
            stBuil.AppendLine("    Ca.Comment as Comment,");
            stBuil.AppendLine("    Ca.CreationTime as CreationTime,");
            stBuil.AppendLine("    Ca.LastWriteTime as LastWriteTime,");
            stBuil.AppendLine("    Ca.withSEM,");
            stBuil.AppendLine("    Ca.withBlankLaser,");
            stBuil.AppendLine("    Ca.withBlankPunch,");
            stBuil.AppendLine("    Ca.withBlankPunchLaser,");
            stBuil.AppendLine("    Ca.withBend,");
            stBuil.AppendLine("    Ca.withWeld,");
            stBuil.AppendLine("    Ca.withAttach,");
            stBuil.AppendLine("    Ca.withOrthographic,");
            stBuil.AppendLine("    Ca.withDrawing,");
            stBuil.AppendLine("    Ca.withAssembly,");
            stBuil.AppendLine("    Ca.FastenerTotal,");
            stBuil.AppendLine("    Ca.withBMF,");
            stBuil.AppendLine("    Ca.withIGA,");
            stBuil.AppendLine("    IIF(CR1.ComponentID IS NULL, CR2.ComponentID, CR1.ComponentID) AS RelatedID,");
            stBuil.AppendLine("    Ca.DisableProcessing");
            stBuil.AppendLine(", Ca.Material, Ca.Thickness, Ca.MaterialName, Ca.OpenX AS [Open X], Ca.OpenY AS [Open Y], Ca.MaterialSizeX AS [Material Size X], Ca.MaterialSizeY AS [Material Size Y], Ca.MachineName");
            stBuil.AppendLine(", Ca.Status, Ca.DueTime, Ca.StartTime, Ca.EndTime, Ca.ProcessTimeInSeconds, Ca.ProcessStatus, Ca.LayoutName");
            stBuil.AppendLine(", Ca.PunchName, Ca.DieName, Ca.SetupNumber, Ca.DirectModeType, Ca.Quantity, Ca.SelsavikType, Ca.ProcessType, Ca.MaterialCode");
            stBuil.AppendLine(", Ca.SetupFlg, Ca.Rotation, Ca.Line, Ca.Obverse, Ca.RotationAngle, Ca.ExistSYPK");

            stBuil.AppendLine(", CP.Name AS ParentName");
            stBuil.AppendLine(", CP.Type AS ParentType");

            stBuil.Append(", IIF( ( ");
            // Joins one equality test per CanReferTypeList entry with OR; for entries X and Y the
            // text reads " Ca.Type = 'X'  OR  Ca.Type = 'Y' ". The isFirst flag keeps OR off the
            // front of the first test.
            bool isFirst = true;
            foreach (string typeName in vSDDPath.CanReferTypeList)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    stBuil.Append(" OR ");
                }
                stBuil.AppendFormat(" Ca.Type = '{0}' ", typeName);
            }

            // FormatVersion is 1 only when the type is in that list and no component has this row
            // as its parent (CC is null).
            stBuil.AppendLine(" ) AND CC.ComponentID IS NULL, 1, 0 ) AS FormatVersion");
            stBuil.AppendLine("    , (SELECT COUNT(*) FROM ComponentReference cref INNER JOIN Components AS CR ON cref.ComponentID = CR.ComponentID WHERE cref.ReferenceComponentID = Ca.ComponentID AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL)) AS ReferenceCount");
            stBuil.AppendLine("    , Ca.ApplicationVersion AS ApplicationVersion ");
            stBuil.AppendLine("FROM");
            stBuil.AppendLine("    (");
            stBuil.AppendLine("        (");
            stBuil.AppendLine("           (");
            stBuil.AppendLine("               Components AS Ca");
            stBuil.AppendLine("               LEFT JOIN Components AS CP");
            stBuil.AppendLine("               ON  Ca.ParentID = CP.ComponentID");
            stBuil.AppendLine("           )");
            stBuil.AppendLine("           LEFT JOIN Components AS CC");
            stBuil.AppendLine("           ON  Ca.ComponentID = CC.ParentID");
            stBuil.AppendLine("        )");
            stBuil.AppendLine("        LEFT JOIN Components AS CR1");
            stBuil.AppendLine("        ON  Ca.RelatedID = CR1.ComponentID");
            stBuil.AppendLine("    )");
            stBuil.AppendLine("    LEFT JOIN Components AS CR2");
            stBuil.AppendLine("    ON  Ca.ComponentID = CR2.RelatedID");
            // Rows directly in the folder, plus rows whose parent component sits in the folder.
            stBuil.AppendLine("WHERE");
            stBuil.AppendLine("    Ca.ParentID IN( '[@ParentFolderId_a]' ) ");
            stBuil.AppendLine("OR");
            stBuil.AppendLine("    CP.ParentID IN( '[@ParentFolderId_a]' ) ");

            stBuil.AppendLine(") ");
            stBuil.AppendLine("ORDER BY");
            // ASSY rows sort first (0), every other type including TUBEASSY after (1), then by
            // ParentID and ComponentID.
            stBuil.AppendLine("    IIF(Type = 'ASSY', 0, 1),");
            stBuil.AppendLine("    ParentID,");
            stBuil.AppendLine("    ComponentID");
            #endregion

            // The finished text, still holding the '[@ParentFolderId_a]' markers, goes to SqlMake
            // with selKey before it runs.
            string sql = DBHandlingUtil.SqlMake(stBuil.ToString(), selKey);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Chooses the builder by mode: allItem uses the hand-built query, all joins assemblies and
        /// parts in one UNION, and assy or part runs each half alone. Any other value throws
        /// ArgumentException with no message.
        /// </summary>
        public VSDDDataReader LoadAllComponentsFromFolderCSV(Hashtable selKey,DXDisplayTarget mode)
        {
            if (DXDisplayTarget.allItem.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVDefault(selKey);
            }
            else if (DXDisplayTarget.all.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVAll(selKey);
            }
            else if (DXDisplayTarget.assy.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVAssy(selKey);
            }
            else if (DXDisplayTarget.part.Equals(mode))
            {
                return LoadAllComponentsFromFolderCSVParts(selKey);
            }
            else
            {
                throw new ArgumentException();
            }
        }
        /// <summary>
        /// The assembly text has no #PARENT_ID# token, so no Replace is needed here.
        /// </summary>
        private VSDDDataReader LoadAllComponentsFromFolderCSVAssy(Hashtable selKey)
        {
            string sql = DBHandlingUtil.SqlMake(
                String.Format("{0} {1}", sqlForAssy, sqlOrderPartOrAssy)
                , selKey);

            return _accessor.Select(sql);

        }
        private VSDDDataReader LoadAllComponentsFromFolderCSVParts(Hashtable selKey)
        {
            string sql = DBHandlingUtil.SqlMake(
                String.Format("{0} {1}", sqlForParts, sqlOrderPartOrAssy)
                , selKey);
            // The token is replaced after SqlMake has processed the text, using the parts form of
            // the parent expression.
            sql = sql.Replace("#PARENT_ID#", selectParentIdForParts);

            return _accessor.Select(sql);
        }
        private VSDDDataReader LoadAllComponentsFromFolderCSVAll(Hashtable selKey)
        {
            // UNION without ALL drops rows that match in every column. Both halves list their
            // columns in the same order so the union lines up, and the LAYER values let
            // sqlOrderAll put assemblies first.
            string sql = DBHandlingUtil.SqlMake(
                String.Format("{0} UNION {1} {2}", sqlForAssy, sqlForParts, sqlOrderAll)
                , selKey);
            sql = sql.Replace("#PARENT_ID#", selectParentIdForAll);

            return _accessor.Select(sql);


        }
    }
}
