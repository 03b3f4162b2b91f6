/*
 * Looks up component IDs and per-process tool data in a SQL Server database and returns them
 * through ref parameters. Each method fills a SQL template with values from a Hashtable via
 * DBHandlingUtil.SqlMake and runs it through the shared accessor. It then copies the first
 * returned row into the ref arguments. When no row matches, the ref arguments keep whatever the
 * caller passed in. The accessor must be set, by the constructor or the Accessor property, before
 * any lookup runs.
 */
using System.Text;
using System.Collections;
using System.Windows.Forms;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SQLServer用ツール情報検索クラス
    /// </summary>
    public class SqlServerSearchSdd : IDbSearchSdd
    {
        #region メンバー変数
        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The cast throws InvalidCastException for any accessor that is not a
            // SqlServerAccessor, so only SQL Server accessors can be assigned here.
            set { _accessor = (SqlServerAccessor)value; }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SqlServerSearchSdd(SqlServerAccessor accessor)
        {
            this._accessor = accessor;
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 指定条件からSDDの対象IDを取得する
        /// </summary>
        /// <param name="selectKeys">条件値</param>
        /// <param name="componentId">対象ID</param>
        public void GetComponentIdFromSDD(Hashtable selectKeys, ref string componentId)
        {
            //取得
            string sql = @"
SELECT
	C.ComponentID 
FROM 
	COMPONENTS AS C
	INNER JOIN FOLDERS AS F ON (F.FOLDERID = C.PARENTID)
WHERE
	C.TYPE='@TYPE'
	AND C.NAME = N'@PARTNAME'
	AND F.FOLDERID = '@FOLDERID'
";
            // selectKeys must supply values for the TYPE, PARTNAME and FOLDERID placeholders in
            // the template.
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                // This loop reads at most one row. With no rows, componentId is left as it was, so
                // callers can pre-set a default.
                while (reader.Read())
                {
                    componentId = reader.GetString("ComponentID");
                    // Stops after the first match. If several components share the same type, name
                    // and folder, only one ID is returned.
                    break;
                }
            }
        }

        /// <summary>
        /// 指定条件からSDD_BENDの対象IDを取得する
        /// </summary>
        /// <param name="selectKeys">条件値</param>
        /// <param name="componentId">対象ID</param>
        public void GetComponentIdFromSDDBEND(Hashtable selectKeys, ref string componentId)
        {
            //取得
            string sql = @"
SELECT
	ComponentID 
FROM 
	COMPONENTS C
	LEFT JOIN FOLDERS F ON (F.FOLDERID = C.PARENTID)
WHERE
	
	C.TYPE='@SDDBEND'
	AND C.NAME = N'@PARTNAME'
	AND F.FOLDERID = '@FOLDERID'
";
            // This template uses the SDDBEND placeholder instead of TYPE for the component type,
            // so selectKeys needs that key.
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    componentId = reader.GetString("ComponentID");
                    break;
                }
            }
        }

        /// <summary>
        /// ツール情報取得
        /// </summary>
        /// <param name="selectKeys">指定条件</param>
        /// <param name="processId">指定条件</param>
        /// <param name="sequenceId">指定条件</param>
        /// <param name="programId">指定条件</param>
        /// <param name="nodeName">指定条件</param>
        public void GetProgramInfo(Hashtable selectKeys, 
                                        ref string processId,
                                        ref string sequenceId, 
                                        ref string programId,
                                        ref string nodeName)
        {
            //取得
            string sql = @"
SELECT
    PI.PROCESSID
    ,PP.SEQUENCEID
    ,TS.PROGRAMID
    ,TS.NODENAME
FROM
    (
	    (
		    SELECT * FROM PROCESSINSTANCE WHERE COMPONENTID = '@ComponentId'
	    ) AS PI
	    LEFT JOIN
        PARTPROCESSING AS PP 
        ON
        (
        	PI.COMPONENTID = PP.COMPONENTID
        	AND PI.PROCESSID = PP.PROCESSID
        	AND PP.MACHINENAME = '@MachineName'
        )
    )
    LEFT JOIN 
        TOOLSETUP AS TS 
            ON
            (
            	PP.COMPONENTID = TS.COMPONENTID
            	AND PP.PROCESSID = TS.PROCESSID
            	AND PP.SEQUENCEID = TS.SEQUENCEID
    AND TS.LAYOUTNAME = '@LayoutName'
            )
";
            // Both joins are LEFT JOINs, so a process instance still comes back without
            // partprocessing or toolsetup rows for the given machine and layout. The columns from
            // those tables are then empty.
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                // Only the first row is read, even though a component usually has several process
                // instances. That row sets all four ref values together.
                while (reader.Read())
                {
                    processId = reader.GetString("PROCESSID");
                    sequenceId = reader.GetString("SEQUENCEID");
                    programId = reader.GetString("PROGRAMID");
                    nodeName = reader.GetString("NODENAME");
                    break;
                }
            }
        }
        #endregion
    }
}
