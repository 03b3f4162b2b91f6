/*
 * Reads component, processing and tool-setup data from a database through an MdbAccessor, looked
 * up by program ID, by component ID or by lists of either. Each program-ID query embeds a quoted
 * '@ProgramId' placeholder, and BindParameters turns it into a real command parameter taken from
 * the caller's Hashtable before the accessor runs the SQL. Component attributes stored as rows in
 * the Attributes table become columns through one correlated subquery per SchemaAttributeNo. Some
 * methods hand the open reader back to the caller; the others read the first row or all rows and
 * dispose the reader themselves. The only state the methods share is the accessor, set by the
 * constructor or through Accessor.
 */
using log4net;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer;
using Fenvilin.VSDD.CommandServer.Components.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// 部品の作業予定情報テーブルクラス
    /// </summary>
    public class MdbComponentEstimate : IDbComponentEstimate, IDbHandling
    {
        /// <summary>ログを出力するためのLog4Netインスタンス</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region プロパティ

        /// <summary>
        /// MdbAccessor
        /// </summary>
        private MdbAccessor _accessor;

        /// <summary>
        /// MdbAccessor
        /// </summary>
        public IDbAccessor Accessor
        {
            // Returns the same instance the setter or constructor stored, typed as the interface.
            get { return _accessor; }
            // The cast means only an MdbAccessor (or a subclass) can be assigned; any other
            // IDbAccessor implementation throws InvalidCastException here.
            set { _accessor = (MdbAccessor)value; }
        }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="accessor">MdbAccessor</param>
        public MdbComponentEstimate(MdbAccessor accessor)
        {
            // The accessor is stored as given, so a null accessor is only detected when a query
            // method calls Select.
            _accessor = accessor;
        }

        /// <summary>
        /// プログラムIDをもとに部品情報テーブル、部品加工テーブル、段取テーブルから部品情報を取得する
        /// </summary>
        /// <param name="selKey">検索対象を絞る為の条件となるコレクション</param>
        /// <returns>検索結果データベースリーダー</returns>
        public VSDDDataReader SelectByProgramId(Hashtable selKey)
        {
            // SQL作成
            string sql = @"
SELECT
    CC.ComponentID
    ,CC.Name
    ,CC.Type
    ,CC.ParentID
    ,CC.Comment
    ,CC.CreationTime
    ,CC.UpdateTime
    ,CC.Material
    ,CC.Thickness
    ,CC.MaterialName
    ,CC.OpenX
    ,CC.OpenY
    ,CC.MaterialSizeX
    ,CC.MaterialSizeY
    ,TS.ProcessTimeInSeconds
    ,CC.ProcessStatus
    ,CC.LayoutName
    ,CC.PunchName
    ,CC.DieName
    ,CC.SetupNumber
    ,CC.DirectModeType
    ,CC.Quantity
    ,CC.SelsavikType
    ,CC.MaterialCode
    ,CC.SetupFlg
    ,CC.Rotation
    ,PP.MachineName
    ,PP.ProcessType
FROM 
(
    (
	    SELECT
		    AC.ComponentID AS ComponentID
		    ,AC.Name AS Name
		    ,AC.Type AS Type
		    ,AC.ParentID AS ParentID
		    ,AC.Comment AS Comment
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
		    Components as AC
    )
    AS CC
    INNER JOIN PartProcessing PP
    ON CC.ComponentID=PP.ComponentID
)
INNER JOIN ToolSetup TS
ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID
WHERE TS.ProgramID='@ProgramId'
";

            // SQL作成
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The SQL above joins each component's attribute columns to PartProcessing and then to
            // ToolSetup on component, process and sequence, so one row comes out per matching tool
            // setup. BindParameters rewrites the quoted '@ProgramId' into a real parameter when
            // selKey has a ProgramId entry; the reader is returned open and the caller must
            // dispose it.
            sql = BindParameters(sql, selKey, parameters);

            // データ取得
            return _accessor.Select(sql, parameters);
        }

        /// <summary>
        /// 条件コレクションの値をSQLのパラメータとして設定する
        /// </summary>
        /// <param name="sql">SQL</param>
        /// <param name="selKey">検索対象を絞る為の条件となるコレクション</param>
        /// <param name="parameters">設定先のパラメータ</param>
        /// <returns>パラメータを用いるSQL</returns>
        private static string BindParameters(string sql, Hashtable selKey, Dictionary<string, object> parameters)
        {
            // With no condition collection nothing is bound and the SQL comes back unchanged, so
            // the quoted placeholder stays in the text as an ordinary string literal.
            if (selKey == null)
            {
                return sql;
            }
            // Hashtable enumeration order is unspecified, which only matters when two keys map to
            // the same parameter name.
            foreach (DictionaryEntry entry in selKey)
            {
                // Any leading '@' characters are stripped and exactly one is added back, so the
                // keys "ProgramId" and "@ProgramId" both give "@ProgramId".
                string name = "@" + entry.Key.ToString().TrimStart('@');
                // The queries write the placeholder inside single quotes, so only the quoted form
                // is searched for.
                string quoted = "'" + name + "'";
                // Contains is an ordinal, case-sensitive match: a key "programid" yields
                // "'@programid'", which is not found in "'@ProgramId'", so it is skipped. Keys
                // with no placeholder in the SQL are ignored, and the ContainsKey check stops a
                // second key that maps to the same name from adding it twice.
                if (sql.Contains(quoted) && !parameters.ContainsKey(name))
                {
                    // Replace rewrites every occurrence of the quoted placeholder, so a query that
                    // used it twice would still need only one parameter entry.
                    sql = sql.Replace(quoted, name);
                    // Convert.ToString turns a null value into an empty string and any other value
                    // into its string form, so the parameter is always bound as text.
                    parameters.Add(name, System.Convert.ToString(entry.Value));
                }
            }
            // Returns the rewritten SQL; the parameters are returned through the dictionary the
            // caller passed in.
            return sql;
        }

        /// <summary>
        /// プログラムIDから板金NCデータが属する部品板金図IDを取得する
        /// </summary>
        /// <param name="selKey">検索対象を絞る為の条件となるコレクション</param>
        /// <returns>部品板金図ID</returns>
        public string GetSemComponentIdByProgramId(Hashtable selKey)
        {
            // Stays empty when no row matches, so callers get string.Empty rather than null.
            string result = string.Empty;

            // SQL作成
            string sql = @"
SELECT
	C.ComponentID
FROM
	Components C
	INNER JOIN ToolSetup TS
	ON C.ComponentID=TS.ComponentID
WHERE
	C.Type IN ('SEM','SM', 'MOL')
	AND TS.ProgramID='@ProgramId'
";

            // SQL作成
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The query above keeps only components of type SEM, SM or MOL that have a tool setup
            // for the program ID.
            sql = BindParameters(sql, selKey, parameters);

            // データ取得
            using (VSDDDataReader dr = _accessor.Select(sql, parameters))
            {
                // Only the first row is read; with no ORDER BY, which component comes first when
                // several match is up to the database.
                while (dr.Read())
                {
                    // Reads the value of the first row only; the break below leaves the loop at
                    // once.
                    result = dr.GetString("ComponentID");
                    // Leaving the loop inside the using block still disposes the reader.
                    break;
                }
            }

            // 値を返す
            return result;
        }

        /// <summary>
        /// プログラムIDから板金NCデータが属する板金展開図IDを取得する
        /// </summary>
        /// <param name="selKey">検索対象を絞る為の条件となるコレクション</param>
        /// <returns>板金展開図ID</returns>
        public string GetSddComponentIdByProgramId(Hashtable selKey)
        {
            // Stays empty when no row passes the filter.
            string result = string.Empty;

            // SQL作成
            string sql = @"
SELECT
	ComS.ComponentID
	,ComS.Name
	,ComS.Type
	,PPS.MachineName
FROM
(
	Components ComS
	INNER JOIN PartProcessing PPS
	ON
		ComS.ComponentID=PPS.ComponentID
)
    INNER JOIN ToolSetup TSS
	ON
		PPS.ComponentID=TSS.ComponentID
		AND PPS.ProcessID=TSS.ProcessID
		AND PPS.SequenceID=TSS.SequenceID
WHERE
	TSS.ProgramID='@ProgramId'
	AND ComS.Type IN ('SDD','SDD-B')
	AND NOT EXISTS
	(
		SELECT 1
		FROM Components ComV
			INNER JOIN PartProcessing PPV
			ON Comv.ComponentID=PPV.ComponentID
		WHERE ComV.Name=ComS.Name
			AND PPV.MachineName=PPs.MachineName
			AND 
			((ComV.Type='SEM' AND ComS.Type='SDD') OR (ComV.Type='SM' AND ComS.Type='SDD-B'))
	)
";

            // SQL作成
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The query above finds SDD or SDD-B components linked to the program through
            // PartProcessing and ToolSetup. The NOT EXISTS removes an SDD when a SEM component
            // with the same Name and MachineName exists, and removes an SDD-B when a matching SM
            // exists.
            sql = BindParameters(sql, selKey, parameters);

            // データ取得
            using (VSDDDataReader dr = _accessor.Select(sql, parameters))
            {
                // As in GetSemComponentIdByProgramId, only the first row is taken and the order is
                // not fixed.
                while (dr.Read())
                {
                    result = dr.GetString("ComponentID");
                    break;
                }
            }

            // 値を返す
            return result;
        }

        /// <summary>
        /// プログラムIDから部品情報を取得する
        /// </summary>
        /// <param name="selKey">プログラムID</param>
        /// <returns>部品情報（key：ComponentID、Name、Type、MachineName）</returns>
        public IDictionary GetSddComponentInfoByProgramId(Hashtable selKey)
        {
            // Stays null when nothing matches, so callers must check for null rather than for an
            // empty dictionary.
            Dictionary<string, string> result = null;

            // SQL作成
            StringBuilder sql = new StringBuilder();
            // Same three-table join on component, sequence and process as SelectByProgramId, but
            // without any type filter or attribute columns.
            sql.AppendLine("SELECT");
            sql.AppendLine("	C.ComponentID");
            sql.AppendLine("	,C.Name");
            sql.AppendLine("	,C.Type");
            sql.AppendLine("	,PP.MachineName");
            sql.AppendLine("FROM");
            sql.AppendLine("(");
            sql.AppendLine("	Components C");
            sql.AppendLine("	INNER JOIN PartProcessing PP");
            sql.AppendLine("	ON C.ComponentID=PP.ComponentID");
            sql.AppendLine(")");
            sql.AppendLine("    INNER JOIN ToolSetup TS");
            sql.AppendLine("	ON PP.ComponentID=TS.ComponentID");
            sql.AppendLine("		AND PP.SequenceID=TS.SequenceID");
            sql.AppendLine("		AND PP.ProcessID=TS.ProcessID");
            // The quoted placeholder is what BindParameters looks for; written without quotes it
            // would never be bound.
            sql.AppendLine("WHERE TS.ProgramID='@ProgramId'");

            // SQL作成
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The builder's text is bound into a separate string because BindParameters returns a
            // new string rather than changing the builder.
            string sqlReal = BindParameters(sql.ToString(), selKey, parameters);

            // データ取得
            using (VSDDDataReader dr = _accessor.Select(sqlReal, parameters))
            {
                // Only the first row is turned into a dictionary; later rows are never read.
                while (dr.Read())
                {
                    // The dictionary is created only when a row exists, which is what makes null
                    // mean "not found".
                    result = new Dictionary<string, string>();
                    result["ComponentID"] = dr.GetString("ComponentID");
                    result["Name"] = dr.GetString("Name");
                    result["Type"] = dr.GetString("Type");
                    result["MachineName"] = dr.GetString("MachineName");
                    // Leaves after one row, so if several tool setups match, the returned values
                    // come from whichever row the database returns first.
                    break;
                }
            }

            // 値を返す
            return result;
        }

        /// <summary>
        /// 部品情報テーブル、部品加工テーブル、段取テーブルから部品詳細情報を取得する
        /// </summary>
        /// <param name="componentId">排他制御を行う条件となる部品ID</param>
        /// <returns>データベースリーダー</returns>
        public VSDDDataReader SelectByComponentId(string componentId)
        {
            //SQL作成
            StringBuilder sql = new StringBuilder();
            // Unlike the program-ID queries, this one reads Components alone, with no join to
            // PartProcessing or ToolSetup, so it returns at most the rows with that exact
            // ComponentID.
            sql.AppendLine("SELECT");
            sql.AppendLine("    AC.ComponentID AS ComponentID");
            sql.AppendLine("    ,AC.Name AS Name");
            sql.AppendLine("    ,AC.Type AS Type");
            sql.AppendLine("    ,AC.ParentID AS ParentID");
            sql.AppendLine("    ,AC.Comment AS Comment");
            sql.AppendLine("    ,AC.CreationTime AS CreationTime");
            sql.AppendLine("    ,AC.LastWriteTime AS UpdateTime");
            // Each scalar subquery turns the Attributes row with the given SchemaAttributeNo into
            // a named column; with no such row the column is NULL.
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 4 ) AS MaterialName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS OpenX");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS OpenY");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 7 ) AS MaterialSizeX");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 8 ) AS MaterialSizeY");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 9 ) AS MachineName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 14 ) AS ProcessTimeInSeconds");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 15 ) AS ProcessStatus");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 16 ) AS LayoutName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 17 ) AS PunchName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 18 ) AS DieName");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 19 ) AS SetupNumber");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 20 ) AS DirectModeType");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 21 ) AS Quantity");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 22 ) AS SelsavikType");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 23 ) AS ProcessType");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 24 ) AS MaterialCode");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 25 ) AS SetupFlg");
            sql.AppendLine("    ,(SELECT AttributeValue FROM Attributes WHERE AC.ComponentID = OwnerID AND SchemaAttributeNo = 26 ) AS Rotation");
            sql.AppendLine("FROM");
            sql.AppendLine("    Components as AC");
            // Written as an unquoted parameter, so no BindParameters rewrite is needed here.
            sql.AppendLine("WHERE AC.ComponentID=@ComponentID");

            //パラメータ作成
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The component ID is bound directly as given; the reader is returned open and the
            // caller must dispose it.
            parameters.Add("@ComponentID", componentId);

            //データ取得
            return _accessor.Select(sql.ToString(), parameters);
        }

        /// <summary>
        /// 部品情報テーブル、部品加工テーブル、段取テーブルから部品詳細情報を取得する
        /// </summary>
        /// <param name="componentIDList">部品IDリスト</param>
        /// <returns>データベースリーダー</returns>
        public VSDDDataReader SelectByComponentIDList(List<string> componentIDList)
        {
            // One numbered parameter is added per list entry, and the same names are written into
            // the IN clause below.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT");
            sql.AppendLine("    ComponentID");
            sql.AppendLine("    ,Name");
            sql.AppendLine("    ,Type");
            sql.AppendLine("    ,ParentID");
            sql.AppendLine("    ,Comment");
            sql.AppendLine("    ,CreationTime");
            sql.AppendLine("    ,LastWriteTime AS UpdateTime");
            sql.AppendLine("    ,Material");
            sql.AppendLine("    ,Thickness");
            sql.AppendLine("    ,MaterialName");
            sql.AppendLine("    ,OpenX");
            sql.AppendLine("    ,OpenY");
            sql.AppendLine("    ,MaterialSizeX");
            sql.AppendLine("    ,MaterialSizeY");
            sql.AppendLine("    ,MachineName");
            sql.AppendLine("    ,ProcessTimeInSeconds");
            sql.AppendLine("    ,ProcessStatus");
            sql.AppendLine("    ,LayoutName");
            sql.AppendLine("    ,PunchName");
            sql.AppendLine("    ,DieName");
            sql.AppendLine("    ,SetupNumber");
            sql.AppendLine("    ,DirectModeType");
            sql.AppendLine("    ,Quantity");
            sql.AppendLine("    ,SelsavikType");
            sql.AppendLine("    ,ProcessType");
            sql.AppendLine("    ,MaterialCode");
            sql.AppendLine("    ,SetupFlg");
            sql.AppendLine("    ,Rotation");
            sql.AppendLine("FROM");
            sql.AppendLine("    Components");
            // The clause is left open here; the loop fills in the placeholders and the closing
            // parenthesis is added afterwards.
            sql.Append("WHERE ComponentID IN (");

            // The index both numbers each parameter and decides whether a separator is needed.
            int index = 0;
            foreach (string componentID in componentIDList)
            {
                // A comma goes before every placeholder except the first, so the list has no
                // trailing comma.
                if (index != 0)
                {
                    sql.Append(", ");
                }

                // For the list ["A", "B"] the SQL ends with "IN (@componentID0, @componentID1)".
                sql.Append("@componentID");
                sql.Append(index);
                // The name added here must match the text just appended; for index 1 both are
                // "@componentID1".
                parameters.Add(string.Format("@componentID{0}", index), componentID);

                index++;
            }

            // Closes the IN list opened before the loop.
            sql.Append(")");

            // The reader is returned open and the caller must dispose it.
            return _accessor.Select(sql.ToString(), parameters);
        }

        /// <summary>
        /// プログラムIDリストから部品情報テーブル、部品加工テーブル、段取テーブルから部品詳細情報を取得する
        /// </summary>
        /// <param name="programIDList">プログラムIDリスト</param>
        /// <returns>データベースリーダー</returns>
        public VSDDDataReader SelectByProgramIdList(List<string> programIDList)
        {
            // Filled with one parameter per program ID, named in step with the IN list below.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Joins Components, PartProcessing and ToolSetup and also returns TS.ProgramID, so
            // each row shows which program in the list it matched.
            string sql = @"
                           SELECT
                               TS.ProgramID
                               ,CC.ComponentID
                               ,CC.Name
                               ,CC.Type
                               ,CC.ParentID
                               ,CC.Comment
                               ,CC.CreationTime
                               ,CC.LastWriteTime
                               ,CC.Material
                               ,CC.Thickness
                               ,CC.MaterialName
                               ,CC.OpenX
                               ,CC.OpenY
                               ,CC.MaterialSizeX
                               ,CC.MaterialSizeY
                               ,TS.ProcessTimeInSeconds
                               ,CC.ProcessStatus
                               ,CC.LayoutName
                               ,CC.PunchName
                               ,CC.DieName
                               ,CC.SetupNumber
                               ,CC.DirectModeType
                               ,CC.Quantity
                               ,CC.SelsavikType
                               ,CC.MaterialCode
                               ,CC.SetupFlg
                               ,CC.Rotation
                               ,PP.MachineName
                               ,PP.ProcessType
                           FROM 
                           (
                               Components AS CC
                               INNER JOIN PartProcessing AS PP
                               ON CC.ComponentID=PP.ComponentID
                           )
                           INNER JOIN ToolSetup TS
                           ON PP.ComponentID=TS.ComponentID AND PP.ProcessID=TS.ProcessID AND PP.SequenceID=TS.SequenceID
                           WHERE TS.ProgramID IN(";

            // The fixed part of the query ends at "IN(" and the builder appends the placeholders
            // and the closing parenthesis.
            StringBuilder reqSql = new StringBuilder();
            reqSql.Append(sql);

            int index = 0;
            // Each program ID gets one placeholder, separated by a comma from the one before it.
            foreach (string programID in programIDList)
            {
                if (index != 0)
                {
                    reqSql.Append(", ");
                }

                // These parameters carry program IDs; their names come from the text appended here
                // and below, not from the column they filter.
                reqSql.Append("@componentID");
                reqSql.Append(index);
                // For ["P1", "P2"] this adds @componentID0 = "P1" and @componentID1 = "P2",
                // matching "IN(@componentID0, @componentID1)".
                parameters.Add(string.Format("@componentID{0}", index), programID);
                index++;
            }

            // Closes the IN list opened at the end of the fixed query text.
            reqSql.Append(")");

            // The reader is returned open and the caller must dispose it.
            return _accessor.Select(reqSql.ToString(), parameters);
        }

        /// <summary>
        /// 部品IDから部品に紐づくNCデータのプログラムIdを日付（更新日時）の降順で抽出する
        /// </summary>
        /// <param name="componentId">NCデータに紐づくComponentID</param>
        /// <param name="suffix">拡張子</param>
        /// <returns>プログラムIdのリスト</returns>
        public List<string> GetProgramIDByCompIdAndFileType(string componentId, string suffix)
        {
            // SQL作成
            StringBuilder sql = new StringBuilder();
            // Selects the program IDs of one component whose linked document name ends with the
            // given suffix.
            sql.AppendLine("SELECT");
            sql.AppendLine("    ProgramID");
            sql.AppendLine("FROM");
            sql.AppendLine("    ToolSetup AS TS");
            // Documents are linked to tool setups through OwnerID equal to the program ID.
            sql.AppendLine("    INNER JOIN Documents AS DC ON TS.ProgramID = DC.OwnerID");
            sql.AppendLine("WHERE");
            sql.AppendLine("    TS.ComponentID = @ComponentID");
            sql.AppendLine("AND");
            // Filtered with LIKE, so a '%' or '_' inside the suffix also acts as a wildcard.
            sql.AppendLine("    DC.Name LIKE @Name");
            // Newest document first, so the first entry of the result is the most recently written
            // one.
            sql.AppendLine("ORDER BY");
            sql.AppendLine("    DC.LastWriteTime DESC");

            // パラメータ作成
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);
            // Only a leading '%' is added, so the name must end with the suffix: ".nc" gives
            // "%.nc", which matches "part.nc" but not "part.nc.bak".
            parameters.Add("@Name", string.Format("%{0}", suffix));

            string realsql = sql.ToString();

            // SQL実行
            List<string> result = null;
            // Unlike the first-row lookups, every row is read here and the reader is disposed
            // before returning.
            using (VSDDDataReader dr = _accessor.Select(realsql, parameters))
            {
                while (dr.Read())
                {
                    // The list is created only on the first row, so no match gives null rather
                    // than an empty list.
                    if (result == null)
                    {
                        result = new List<string>();
                    }
                    // Rows are appended in query order, keeping the descending write-time order.
                    result.Add(dr.GetString("ProgramID"));
                }
            }
            // Returns null when no document matched, otherwise every matching program ID, newest
            // first.
            return result;
        }
    }
}
