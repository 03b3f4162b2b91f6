/*
 * Runs SQL Server queries against Components that find the newest usable version of a part by
 * name, each through the accessor's Select with named parameters. Every query skips rows whose
 * RecycleBinFlg is set; only 0 or NULL pass. The window queries compare a candidate's timestamp
 * with the base component's timestamp moved forward by @Second seconds, and return at most one
 * row, newest first. SEM rows count only with a ProcessInstance row whose CurrentInstanceFlg and
 * MergedUnfold are both '1'. SemModelUpdateTime supplies MergedUnfold and FlatLayout times that
 * replace LastWriteTime where present.
 */
using System;
using System.Collections.Generic;
using log4net;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SQLサーバー版のLastestPartクラス
    /// </summary>
    public class SqlServerSearchLatestPart : IDbSearchLatestPart, IDbHandling
    {
        /// <summary>
        /// アクセサ
        /// </summary>
        private SqlServerAccessor _accessor;

        /// <summary>
        /// アクセッサのプロパティ
        /// </summary>
        public IDbAccessor Accessor
        {
            get
            {
                return this._accessor;
            }
            set
            {
                // The cast throws InvalidCastException when the assigned accessor is not a
                // SqlServerAccessor.
                this._accessor = (SqlServerAccessor)value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="accessor">SQLサーバーアクセスクラス</param>
        public SqlServerSearchLatestPart(SqlServerAccessor accessor)
        {
            _accessor = accessor;
        }

        #region IDbSearchLatestPart メンバ

        /// <summary>
        /// 最新部品情報テーブルの取得メソッド
        /// 最新履歴部品情報を返します
        /// </summary>
        /// <param name="name">部品名</param>
        /// <param name="type">部品タイプ</param>
        /// <param name="second">時間差(秒)</param>
        /// <param name="baseComponentId">部品ID</param>
        /// <exception cref="DbException">データベースエラー</exception>
        /// <exception cref="NoDataFoundException">データ無し</exception>
        public VSDDDataReader SelectLatestLastWriteTimeWithMergedUnfold(string name, string type, string baseComponentId, double second)
        {
            // The subquery yields the base component's LastWriteTime plus @Second. With a base
            // time of 10:00:00 and second 5, only rows written after 10:00:05 qualify. If
            // @ComponentId matches no row, the subquery is NULL and nothing is returned. The
            // SEM/MOL condition is ANDed with C2.Type=@Type, so any other type yields no row. A
            // MOL row passes even without a ProcessInstance row, because only the SEM branch tests
            // the PI columns that the LEFT JOIN leaves NULL.
            string sql =
            "\r\n" +
            "SELECT TOP 1 C2.ComponentID\r\n" +
            "FROM\r\n" +
            "	COMPONENTS C2 LEFT JOIN PROCESSINSTANCE AS PI \r\n" +
            "	ON C2.ComponentID = PI.ComponentID\r\n" +
            "WHERE\r\n" +
            "	C2.NAME=@Name\r\n" +
            "	AND C2.Type=@Type\r\n" +
            "	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)\r\n" +
            "	AND C2.LastWriteTime > \r\n" +
            "	(\r\n" +
            "		SELECT DATEADD(SECOND, @Second, C1.LastWriteTime)\r\n" +
            "		FROM Components C1\r\n" +
            "		WHERE C1.ComponentID=@ComponentId\r\n" +
            "	)	\r\n" +
            "	AND\r\n" +
            "	(\r\n" +
            "		(C2.Type='SEM' AND PI.CurrentInstanceFlg='1' AND PI.MergedUnfold='1' ) OR (C2.Type='MOL')\r\n" +
            "	)\r\n" +
            "ORDER BY C2.LastWriteTime DESC\r\n";

            // second travels as a double. DATEADD truncates a fractional number, so 2.7 behaves as
            // 2.
            Dictionary<string, object> dicParameter = new Dictionary<string,object>()
                    {{"@Name",name},{"@Type",type},{"@Second",second},{"@ComponentId",baseComponentId}};
            return _accessor.Select(sql, dicParameter);
        }

        /// <summary>
        /// 最新部品情報テーブルの取得メソッド
        /// 最新履歴部品情報を返します
        /// </summary>
        /// <param name="name">部品名</param>
        /// <param name="type">部品タイプ</param>
        /// <param name="second">時間差(秒)</param>
        /// <param name="baseComponentId">部品ID</param>
        /// <exception cref="DbException">データベースエラー</exception>
        /// <exception cref="NoDataFoundException">データ無し</exception>
        public VSDDDataReader SelectLatestLastWriteTime(string name, string type, string baseComponentId, double second)
        {
            // Uses the same window as SelectLatestLastWriteTimeWithMergedUnfold but has no
            // ProcessInstance join, so rows of any type and any process state qualify.
            string sql =
            "\r\n" +
            "SELECT TOP 1 C2.ComponentID\r\n" +
            "FROM\r\n" +
            "	COMPONENTS C2\r\n" +
            "WHERE\r\n" +
            "	C2.NAME=@Name\r\n" +
            "	AND C2.Type=@Type\r\n" +
            "	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)\r\n" +
            "	AND C2.LastWriteTime > \r\n" +
            "	(\r\n"+
            "		SELECT DATEADD(SECOND, @Second, C1.LastWriteTime)\r\n"+
            "		FROM Components C1\r\n"+
            "		WHERE C1.ComponentID=@ComponentId\r\n"+
            "	)\r\n" +
            "ORDER BY C2.LastWriteTime DESC\r\n";

            Dictionary<string, object> dicParameter = new Dictionary<string, object>()
                    { { "@Name", name }, { "@Type", type }, { "@Second", second }, { "@ComponentId", baseComponentId } };
            return _accessor.Select(sql, dicParameter);
        }

        /// <summary>
        /// SEM部品の最後に展開した情報を取得する
        /// </summary>
        /// <param name="name">部品名</param>
        /// <returns>SEM部品の最後に展開した情報</returns>
        /// <exception cref="DbException">データベースエラー</exception>
        /// <exception cref="NoDataFoundException">データ無し</exception>
        public VSDDDataReader SelectLatestMergedUnfold(string name)
        {
            // Returns every matching row rather than TOP 1, newest first. LatestLastWriteTime is
            // MergedUnfold when SemModelUpdateTime has one and LastWriteTime otherwise. A SEM row
            // with MergedUnfold 12:00 and LastWriteTime 11:00 therefore sorts as 12:00. Title
            // joins name and type, giving A.SEM for a SEM part named A.
            string sql =
                    "\r\n" +
                    "SELECT\r\n" +
                    "	C2.ComponentID\r\n" +
                    "	,C2.Name + '.' + C2.Type AS Title\r\n" +
                    "	,C2.LastWriteTime\r\n" +
                    "	,SU.FlatLayout\r\n" +
                    "	,SU.MergedUnfold\r\n" +
                    "	,CASE WHEN (SU.MergedUnfold IS NULL) THEN C2.LastWriteTime ELSE SU.MergedUnfold END\r\n" +
                    "        AS LatestLastWriteTime\r\n" +
                    "FROM\r\n" +
                    "	(\r\n" +
                    "		Components AS C2 LEFT JOIN ProcessInstance PI\r\n" +
                    "		ON C2.ComponentID=PI.ComponentID\r\n" +
                    "	) LEFT JOIN SemModelUpdateTime SU\r\n" +
                    "  ON C2.ComponentID=su.ComponentID\r\n" +
                    " WHERE\r\n" +
                    "	Name=@Name\r\n" +
                    "	AND Type IN ('SEM','MOL')\r\n" +
                    "	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)\r\n" +
                    "	AND ((C2.Type='SEM' AND PI.CurrentInstanceFlg='1' AND PI.MergedUnfold = '1' ) OR (C2.Type='MOL'))\r\n" +
                    "ORDER BY LatestLastWriteTime DESC\r\n";

            Dictionary<string, object> dicParameter = new Dictionary<string, object>()
                    { { "@Name", name } };
            return _accessor.Select(sql, dicParameter);
        }

        /// <summary>
        /// SEM部品情報テーブルの判定メソッド
        /// 履歴情報を返します
        /// </summary>
        /// <param name="name">部品名</param>
        /// <param name="type">部品タイプ</param>
        /// <returns>履歴部品情報</returns>
        /// <exception cref="DbException">データベースエラー</exception>
        /// <exception cref="NoDataFoundException">データ無し</exception>
        public VSDDDataReader IsExistPartWithMergedUnfold(string name, string type)
        {
            // The SU.MergedUnfold IS NOT NULL test drops rows the LEFT JOIN left unmatched, so
            // only components with a recorded MergedUnfold qualify. Rows with equal MergedUnfold
            // values are ordered by LastWriteTime, newest first.
            string sql =
            "\r\n" +
            "SELECT\r\n" +
            "	TOP 1 C2.ComponentID\r\n" +
            "FROM Components AS C2\r\n" +
            "	LEFT JOIN SemModelUpdateTime SU\r\n" +
            "		ON C2.ComponentID=su.ComponentID\r\n" +
            "WHERE\r\n" +
            "	Name=@Name\r\n" +
            "	AND Type=@Type\r\n" +
            "	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)\r\n" +
            "    AND SU.MergedUnfold IS NOT NULL\r\n" +
            "ORDER\r\n" +
            "	BY SU.MergedUnfold DESC, C2.LastWriteTime DESC\r\n";

            Dictionary<string, object> dicParameter = new Dictionary<string, object>()
                    { { "@Name", name }, { "@Type", type } };
            return _accessor.Select(sql, dicParameter);
        }

        /// <summary>
        /// 最新部品情報テーブルの取得メソッド
        /// 最後に展開した情報（最新履歴情報）を返します
        /// </summary>
        /// <param name="name">部品名</param>
        /// <param name="baseComponentId">部品ID</param>
        /// <param name="second">時間差(秒)</param>
        /// <exception cref="DbException">データベースエラー</exception>
        /// <exception cref="NoDataFoundException">データ無し</exception>
        public VSDDDataReader SelectLatestMergedUnfold(string name, string baseComponentId, double second)
        {
            // Because of the INNER JOIN, only SEM rows that have a SemModelUpdateTime row qualify.
            // The threshold is the base component's MergedUnfold plus @Second. When the base has
            // no MergedUnfold, the CASE substitutes 0, so the threshold does not become NULL. If
            // @ComponentId matches no Components row, the subquery is NULL and nothing is
            // returned.
            string sql =
            "\r\n" +
            "SELECT TOP 1 * FROM\r\n" +
            "(\r\n" +
            "	SELECT\r\n" +
            "        C2.ComponentID\r\n" +
            "        ,SU.MergedUnfold\r\n" +
            "	FROM\r\n" +
            "        Components AS C2 \r\n" +
            "        INNER JOIN SemModelUpdateTime SU \r\n" +
            "        ON C2.ComponentID=SU.ComponentID\r\n" +
            "	WHERE\r\n" +
            "        Name=@Name\r\n" +
            "        AND Type='SEM'\r\n" +
            "        AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)\r\n" +
            " ) AS CS\r\n" +
            "WHERE\r\n" +
            "	CS.MergedUnfold > \r\n" +
            "	(\r\n" +
            "		SELECT\r\n" +
            "			DATEADD(SECOND, @Second, CASE WHEN (S1.MergedUnfold Is Null) THEN 0 ELSE S1.MergedUnfold END)\r\n" +
            "		FROM\r\n" +
            "            Components C1 LEFT JOIN\r\n" +
            "            SemModelUpdateTime S1\r\n" +
            "            ON C1.ComponentID = S1.ComponentID\r\n" +
            "		WHERE\r\n" +
            "            C1.ComponentID=@ComponentId\r\n" +
            "	)\r\n" +
            "ORDER BY MergedUnfold DESC\r\n";

            // Unlike the other window queries, no @Type is passed, because the type is fixed to
            // SEM in the SQL.
            Dictionary<string, object> dicParameter = new Dictionary<string, object>()
                    { { "@Name", name }, { "@Second", second }, { "@ComponentId", baseComponentId } };
            return _accessor.Select(sql, dicParameter);
        }
        /// <summary>
        /// 最新の展開図形を表示する最後に展開した情報（最新履歴情報）を返します
        /// </summary>
        /// <param name="baseComponentId">部品ID</param>
        /// <param name="name">部品名</param>
        /// <param name="type">部品タイプ</param>
        /// <param name="second">時間差(秒)</param>
        /// <exception cref="DbException">データベースエラー</exception>
        /// <exception cref="NoDataFoundException">データ無し</exception>
        public VSDDDataReader SelectLatestUnfoldChange(string baseComponentId, string name, string type,  double second)
        {
            // Both sides of the comparison use the same effective time: MergedUnfold when present,
            // LastWriteTime otherwise. Example: a base with no MergedUnfold, LastWriteTime
            // 09:00:00 and second 60 gives a threshold of 09:01:00. A candidate at 09:00:30 then
            // fails, and one at 09:01:30 passes. The inner query applies the same SEM/MOL and
            // recycle-bin filters as SelectLatestMergedUnfold(name), plus the @Type match.
            string sql =
            "\r\n" +
            "SELECT TOP 1 * FROM\r\n" +
            "(\r\n" +
            "	SELECT\r\n" +
            "		C2.ComponentID\r\n" +
            "		,C2.Name + '.' + C2.Type AS Title\r\n" +
            "		,C2.LastWriteTime\r\n" +
            "		,SU.FlatLayout\r\n" +
            "		,SU.MergedUnfold\r\n" +
            "		,CASE WHEN (SU.MergedUnfold IS NULL) THEN C2.LastWriteTime ELSE SU.MergedUnfold END AS LatestLastWriteTime\r\n" +
            "	FROM\r\n" +
            "		(\r\n" +
            "			Components AS C2 LEFT JOIN ProcessInstance PI\r\n" +
            "			ON C2.ComponentID=PI.ComponentID\r\n" +
            "		) LEFT JOIN SemModelUpdateTime SU\r\n" +
            "	  ON C2.ComponentID=su.ComponentID\r\n" +
            "	 WHERE\r\n" +
            "		Name=@Name AND TYPE=@Type\r\n" +
            "		AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)\r\n" +
            "		AND ((C2.Type='SEM' AND PI.CurrentInstanceFlg='1' AND PI.MergedUnfold = '1' ) OR (C2.Type='MOL'))\r\n" +
            ") AS T\r\n" +
            "WHERE\r\n" +
            "	T.LatestLastWriteTime > \r\n" +
            "	(\r\n" +
            "		SELECT\r\n" +
            "			DATEADD(SECOND, @Second, CASE WHEN (S.MergedUnfold IS NULL) THEN C.LastWriteTime ELSE S.MergedUnfold END) AS SelectedLastWriteTime\r\n" +
            "		FROM\r\n" +
            "			Components AS C\r\n" +
            "			LEFT JOIN SemModelUpdateTime AS S\r\n" +
            "			ON C.ComponentID=S.ComponentID\r\n" +
            "		WHERE \r\n" +
            "			C.ComponentID=@ComponentID\r\n" +
            "	)\r\n" +
            "ORDER BY T.LatestLastWriteTime DESC\r\n";

            // The key @ComponentID is spelled the same way as the parameter in this query's
            // subquery.
            Dictionary<string, object> dicParameter = new Dictionary<string, object>()
                    { { "@Name", name }, { "@Type", type }, { "@Second", second }, { "@ComponentID", baseComponentId } };
            return _accessor.Select(sql, dicParameter);
        }
        /// <summary>
        /// ComponentieのFlatLayoutのあるなし分け
        /// </summary>
        /// <param name="name">部品名</param>
        /// <param name="type">部品タイプ</param>
        /// <returns>FlatLayoutのあるないを表示する部品情報</returns>
        /// <exception cref="DbException">データベースエラー</exception>
        /// <exception cref="NoDataFoundException">データ無し</exception>
        public VSDDDataReader IsExistPartWithFlatLayout(string name, string type)
        {
            // Works like IsExistPartWithMergedUnfold but keys on FlatLayout. Only components with
            // a recorded FlatLayout qualify, and the one with the latest FlatLayout is returned.
            string sql =
            "\r\n" +
            "SELECT\r\n" +
            "	TOP 1 C.ComponentID\r\n" +
            "FROM Components AS C\r\n" +
            "	LEFT JOIN SemModelUpdateTime AS SU\r\n" +
            "		ON C.ComponentID=SU.ComponentID\r\n" +
            "WHERE\r\n" +
            "	C.Name=@Name\r\n" +
            "	AND C.Type=@Type\r\n" +
            "	AND (C.RecycleBinFlg=0 OR C.RecycleBinFlg IS NULL)\r\n" +
            "    AND SU.FlatLayout IS NOT NULL\r\n" +
            "ORDER\r\n" +
            "	BY SU.FlatLayout DESC\r\n";

            Dictionary<string, object> dicParameter = new Dictionary<string, object>()
                    { { "@Name", name }, { "@Type", type } };
            return _accessor.Select(sql, dicParameter);
        }

        #endregion

    }
}
