/*
 * Looks up component IDs and process, sequence, program and node data in the MDB through an
 * MdbAccessor. Each query method fills a SQL template by passing a copy of the conditions, with
 * single quotes doubled, to DBHandlingUtil.SqlMake. It then runs the SQL with the accessor's
 * Select and copies the first row into its ref parameters. When no row comes back, the ref
 * parameters keep the values the caller passed in.
 */
using System.Collections;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using log4net;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// SDDの部品を取得クラス
    /// </summary>
    public class MdbSearchSdd: IDbSearchSdd
    {
        private  MdbAccessor _accessor;
        public IDbAccessor Accessor
        {
            // The cast means only an MdbAccessor can be assigned; assigning any other IDbAccessor
            // throws InvalidCastException.
            set { _accessor = (MdbAccessor)value; }
            get{ return _accessor; }
        }

        /// <summary>
        /// DBをアクセスする、コントローラのコンストラクタ
        /// </summary>
        /// <param name="accessor">DBアクセスクラス</param>
        public MdbSearchSdd(MdbAccessor accessor)
        {
            this._accessor = accessor;
            return;
        }

        /// <summary>
        /// コンポーネント情報をコンポーネントIDから取得する。
        /// </summary>
        /// <remarks>(テーブル：COMPONENTS)</remarks>
        /// <param name="selectKeys">Selectを作成する条件(パーツ名、部品タイプなど)</param>
        /// <param name="componentId">コンポーネントID(OUT)</param>
        public void GetComponentIdFromSDD(Hashtable selectKeys, ref string componentId)
        {
            // パーツ分類(type)、コンポーネントID
            string sql =
@"
SELECT
	C.ComponentID 
FROM 
	COMPONENTS AS C
	INNER JOIN FOLDERS AS F ON (F.FOLDERID = C.PARENTID)
WHERE
	C.TYPE='@TYPE'
	AND C.NAME = '@PARTNAME'
	AND F.FOLDERID = '@FOLDERID'
";

            // SQL文のパラメータを置き換え
            sql = DBHandlingUtil.SqlMake(sql, QuoteLiteralValues(selectKeys));

            // SQLを実行
            using (VSDDDataReader datareader = _accessor.Select(sql))
            {
                // The return inside the loop means at most the first row is read; with no ORDER
                // BY, the database decides which of several matching rows comes first.
                while (datareader.Read())
                {
                    componentId = datareader.GetString("ComponentID");
                    return;
                }
            } // using

        }

        /// <summary>
        /// 母材情報をコンポーネントIDから取得する。
        /// </summary>
        /// <remarks>(テーブル：COMPONENTS,FOLDERS)</remarks>
        /// <param name="selectKeys">Selectを作成する条件(パーツ名、部品タイプなど)</param>
        /// <param name="componentId">コンポーネントID(OUT)</param>
        public void GetComponentIdFromSDDBEND(Hashtable selectKeys, ref string componentId)
        {
            // Same lookup as GetComponentIdFromSDD, but the type comes from the @SDDBEND
            // placeholder. Although FOLDERS is LEFT JOINed, the WHERE test on F.FOLDERID keeps
            // only components that have a matching folder.
            string sql =
@"
SELECT
	ComponentID 
FROM 
	COMPONENTS C
	LEFT JOIN FOLDERS F ON (F.FOLDERID = C.PARENTID)
WHERE
	
	C.TYPE='@SDDBEND'
	AND C.NAME = '@PARTNAME'
	AND F.FOLDERID = '@FOLDERID'
";

            // SQL文のパラメータを置き換え
            sql = DBHandlingUtil.SqlMake(sql, QuoteLiteralValues(selectKeys));

            // SQLを実行
            using (VSDDDataReader datareader = _accessor.Select(sql))
            {                
                while (datareader.Read())
                {
                    componentId = datareader.GetString("ComponentID");
                    return;
                }
            } // using

        }

        public void GetProgramInfo(Hashtable selectKeys, ref string processId, ref string sequenceId, ref string programId, ref string nodeName)
        {

            // PROCESSINSTANCE rows for the component are kept even when no PARTPROCESSING row
            // matches the machine name or no TOOLSETUP row matches the layout name, because those
            // tests sit in the LEFT JOIN ON clauses; the joined columns are then NULL.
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
            sql = DBHandlingUtil.SqlMake(sql, QuoteLiteralValues(selectKeys));

            using (VSDDDataReader datareader = _accessor.Select(sql))
            {
                while (datareader.Read())
                {
                    // As in the other lookups, only the first row is copied out, and the method
                    // returns without reading further.
                    processId = datareader.GetString("PROCESSID");
                    sequenceId = datareader.GetString("SEQUENCEID");
                    programId = datareader.GetString("PROGRAMID");
                    nodeName = datareader.GetString("NODENAME");
                    return;
                }
            } // using

        }

        /// <summary>
        /// 文字列リテラルに埋め込む値のシングルクォートを二重化した条件を返す。
        /// </summary>
        private static Hashtable QuoteLiteralValues(Hashtable selectKeys)
        {
            // A null condition table is passed through as null rather than copied.
            if (selectKeys == null)
            {
                return null;
            }
            // The clone is written to while the original is enumerated, because changing a
            // Hashtable during its own enumeration throws.
            Hashtable quoted = (Hashtable)selectKeys.Clone();
            foreach (DictionaryEntry entry in selectKeys)
            {
                // Non-string values are copied unchanged; a value such as O'Brien becomes O''Brien
                // so it stays inside its quoted SQL literal.
                string text = entry.Value as string;
                if (text != null)
                {
                    quoted[entry.Key] = text.Replace("'", "''");
                }
            }
            return quoted;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
    }
}
