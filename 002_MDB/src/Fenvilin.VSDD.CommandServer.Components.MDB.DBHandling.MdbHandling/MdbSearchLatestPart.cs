/*
 * Builds read-only Access SQL queries that find, by component name and type, the newest component
 * record or the newest merged-unfold or flat-layout timestamp. Each query goes with its parameter
 * dictionary to the shared MdbAccessor, and the resulting VSDDDataReader is returned to the
 * caller. Every query skips rows whose RecycleBinFlg is set to a nonzero value. Several searches
 * compare candidates with a base component's time plus a number of seconds, so a candidate counts
 * as newer only when it is later by more than that margin. The accessor must be set, through the
 * constructor or the Accessor property, before any search runs.
 */
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// 最新形状検索操作クラス(MDB用)
    /// </summary>
    public class MdbSearchLatestPart : IDbSearchLatestPart, IDbHandling
    {
        #region アクセッサ
        /// <summary>
        /// アクセッサの設定を行います。
        /// </summary>
        public IDbAccessor Accessor
        {
            // The cast is explicit, so assigning an IDbAccessor that is not an MdbAccessor throws
            // InvalidCastException. The getter returns the same instance typed as IDbAccessor.
            set { _accessor = (MdbAccessor)value; }
            get { return _accessor; }
        }
        /// <summary>
        /// Every search method uses this field, and each one fails at its Select call if the field
        /// is null.
        /// </summary>
        private MdbAccessor _accessor;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="accessor">DBアクセッサ</param>
        public MdbSearchLatestPart(MdbAccessor accessor)
        {
            _accessor = accessor;
        }


        #region 今回生成されたコンポーネントマージ展開図情報を取得するSelect文を発行
        /// <summary>
        /// 今回生成されたコンポーネントマージ展開図情報を取得するSelect文を発行
        /// </summary>
        /// <param name="name">コンポーネント名称</param>
        /// <param name="type">コンポーネント種別</param>
        /// <param name="baseComponentId"></param>
        /// <param name="second"></param>
        public VSDDDataReader SelectLatestLastWriteTimeWithMergedUnfold(string name, string type, string baseComponentId, double second)
        {
            // Returns at most one ComponentID: the newest non-deleted component with this name and
            // type whose LastWriteTime is later than the base component's LastWriteTime plus
            // second seconds. A SEM row also needs a ProcessInstance row with CurrentInstanceFlg
            // and MergedUnfold both '1'; a MOL row needs no ProcessInstance match. Example: a base
            // written at 10:00:00 with second = 5 accepts only rows written after 10:00:05. If
            // baseComponentId matches no component, the subquery yields no value and the
            // comparison lets no row through.
            string sql = @"
SELECT TOP 1 C2.ComponentID
FROM
	COMPONENTS C2 LEFT JOIN PROCESSINSTANCE AS PI 
	ON C2.ComponentID = PI.ComponentID
WHERE
	C2.NAME=@Name
	AND C2.Type=@Type
	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)
	AND C2.LastWriteTime > 
	(
		SELECT DATEADD('s', @Second, C1.LastWriteTime)
		FROM Components C1
		WHERE C1.ComponentID=@ComponentId
	)	
	AND
	(
		(C2.Type='SEM' AND PI.CurrentInstanceFlg='1' AND PI.MergedUnfold='1' ) OR (C2.Type='MOL')
	)
ORDER BY C2.LastWriteTime DESC
";

            System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Second", second }
                    , { "@ComponentId", baseComponentId }
                    , { "@Name", name }
                    , { "@Type", type }
                };
         // The reader is returned open, and the caller owns it. SelectAll in MdbSemModelUpdateTime
         // shows such a reader disposed through a using block.
         return _accessor.Select(sql, dictionary);
        }

        #endregion

        #region 今回生成されたコンポーネント情報を取得するSelect文を発行
        /// <summary>
        /// 今回生成されたコンポーネント情報を取得するSelect文を発行
        /// </summary>
        /// <param name="name">コンポーネント名称</param>
        /// <param name="type">コンポーネント種別</param>
        /// <param name="baseComponentId"></param>
        /// <param name="second"></param>
        public VSDDDataReader SelectLatestLastWriteTime(string name, string type, string baseComponentId, double second)
        {
            // Runs the same time-window search as SelectLatestLastWriteTimeWithMergedUnfold but
            // without the ProcessInstance join. Any type therefore qualifies on LastWriteTime
            // alone.
            string sql = @"
SELECT TOP 1 C2.ComponentID
FROM
	COMPONENTS C2
WHERE
	C2.NAME=@Name
	AND C2.Type=@Type
	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)
	AND C2.LastWriteTime > 
	(
		SELECT DATEADD('s', @Second, C1.LastWriteTime)
		FROM Components C1
		WHERE C1.ComponentID=@ComponentId
	)
ORDER BY C2.LastWriteTime DESC
";

            System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Second", second }
                    , { "@ComponentId", baseComponentId }
                    , { "@Name", name }
                    , { "@Type", type }
                };
         return _accessor.Select(sql, dictionary);
        }

        #endregion

        #region 指定した形状名称のマージ展開図が設定されている形状の情報を取得するSelect文を発行
        /// <summary>
        /// 指定した形状名称のマージ展開図が設定されているSEM形状、またはMOL形状の情報を、最新の更新日時の降順で取得するSelect文を発行
        /// </summary>
        /// <param name="name">コンポーネント名称</param>
        public VSDDDataReader SelectLatestMergedUnfold(string name)
        {
            // Returns every non-deleted SEM or MOL component with this name, newest first by
            // column 6, LatestLastWriteTime; a SEM row is included only when its current process
            // instance has the merged-unfold flag. LatestLastWriteTime is MergedUnfold when that
            // is set and LastWriteTime otherwise. Example: a part with no MergedUnfold, written at
            // 09:00, sorts ahead of a part whose MergedUnfold is 08:00, even if the second part
            // was written at 11:00. FlatLayout and MergedUnfold are null for components without a
            // SemModelUpdateTime row.
            string sql = @"
SELECT
	C2.ComponentID
	,C2.Name + '.' + C2.Type AS Title
	,C2.LastWriteTime
	,SU.FlatLayout
	,SU.MergedUnfold
    ,IIF(SU.MergedUnfold Is Null, C2.LastWriteTime, SU.MergedUnfold) AS LatestLastWriteTime
FROM
	(
		Components AS C2 LEFT JOIN ProcessInstance PI
		ON C2.ComponentID=PI.ComponentID
	) LEFT JOIN SemModelUpdateTime SU
  ON C2.ComponentID=su.ComponentID
 WHERE
	Name=@Name
	AND Type IN ('SEM','MOL')
	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)
	AND ((C2.Type='SEM' AND PI.CurrentInstanceFlg='1' AND PI.MergedUnfold = '1' ) OR (C2.Type='MOL'))
ORDER BY 6 DESC
";

            System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Name", name }
                };
            return _accessor.Select(sql, dictionary);
        }

        #endregion

        #region 指定した名称のマージ展開図が設定された形状が存在するかどうか確認
        /// <summary>
        /// 指定した形状名称のマージ展開図更新日時が設定されているレコードを取得するSelect文を発行。
        /// </summary>
        /// <param name="name">コンポーネント名称</param>
        /// <param name="type">コンポーネント種別</param>
        public VSDDDataReader IsExistPartWithMergedUnfold(string name, string type)
        {
            // The WHERE test on SU.MergedUnfold drops components that have no SemModelUpdateTime
            // row, so the LEFT JOIN acts as an inner join. The reader holds at most one
            // ComponentID, the one with the latest MergedUnfold, with ties broken by the later
            // LastWriteTime. Callers learn whether such a part exists from whether Read succeeds.
            string sql = @"
SELECT
	TOP 1 C2.ComponentID
FROM Components AS C2
	LEFT JOIN SemModelUpdateTime SU
		ON C2.ComponentID=su.ComponentID
WHERE
	Name=@Name
	AND Type=@Type
	AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)
    AND SU.MergedUnfold IS NOT NULL
ORDER
	BY SU.MergedUnfold DESC, C2.LastWriteTime DESC
";
            System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Name", name }
                    , { "@Type", type }
                };
         return _accessor.Select(sql, dictionary);
        }

        #endregion

        #region 今回生成された形状を対象としたマージ展開図の検索
        /// <summary>
        /// 基準形状のマージ展開図更新日時より後に更新されたマージ展開図を持つ形状を検索するSelect文を発行。
        /// </summary>
        /// <param name="name">コンポーネント名称</param>
        /// <param name="baseComponentId"></param>
        /// <param name="second"></param>
        public VSDDDataReader SelectLatestMergedUnfold(string name, string baseComponentId, double second)
        {
            // Only SEM components with a SemModelUpdateTime row are candidates, because of the
            // inner join, and a candidate whose MergedUnfold is null fails the comparison. The
            // threshold is the base component's MergedUnfold plus second seconds. When the base
            // has no MergedUnfold, 0 is used, which Access reads as its zero date, so any set
            // MergedUnfold passes. Example: a base MergedUnfold of 10:00:00 with second = 2 keeps
            // only candidates after 10:00:02, and the newest of those is returned.
            string sql = @"
SELECT TOP 1 * FROM
(
	SELECT
        C2.ComponentID
        ,SU.MergedUnfold
	FROM
        Components AS C2 
        INNER JOIN SemModelUpdateTime SU 
        ON C2.ComponentID=SU.ComponentID
	WHERE
        Name=@Name
        AND Type='SEM'
        AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)
 ) AS CS
WHERE
	CS.MergedUnfold > 
	(
		SELECT
			DATEADD('s', @Second, IIF(S1.MergedUnfold IS NULL, 0, S1.MergedUnfold)) 
		FROM
            Components C1 LEFT JOIN
            SemModelUpdateTime S1
            ON C1.ComponentID = S1.ComponentID
		WHERE
            C1.ComponentID=@ComponentId
	)
ORDER BY MergedUnfold DESC
";
            System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Name", name }
                    ,{ "@Second", second }
                    ,{ "@ComponentId", baseComponentId }
                };
            return _accessor.Select(sql, dictionary);
        }

        #endregion

        #region マージ展開図の更新日時を基準に最新の形状を検索するSelect文を発行
        /// <summary>
        /// マージ展開図の更新日時を基準に最新の形状を検索するSelect文を発行
        /// </summary>
        /// <param name="name">コンポーネント名称</param>
        /// <param name="type">コンポーネント種別</param>
        /// <param name="baseComponentId"></param>
        /// <param name="second"></param>
        public VSDDDataReader SelectLatestUnfoldChange(string baseComponentId, string name, string type, double second)
        {
            // Here baseComponentId is the first argument. Candidates and the base are both
            // measured by their effective time: MergedUnfold when present, LastWriteTime
            // otherwise. A candidate must be later than the base's effective time plus second
            // seconds. Example: the base has no SemModelUpdateTime row and was written at 09:00,
            // and second = 0; a SEM candidate with MergedUnfold 09:30 qualifies even if its
            // LastWriteTime is 08:00. The SEM/MOL and recycle-bin filters of
            // SelectLatestMergedUnfold(name) apply, with the type fixed by @Type.
            string sql = @"
SELECT TOP 1 * FROM
(
	SELECT
		C2.ComponentID
		,C2.Name + '.' + C2.Type AS Title
		,C2.LastWriteTime
		,SU.FlatLayout
		,SU.MergedUnfold
        ,IIF(SU.MergedUnfold Is Null, C2.LastWriteTime, SU.MergedUnfold) AS LatestLastWriteTime
	FROM
		(
			Components AS C2 LEFT JOIN ProcessInstance PI
			ON C2.ComponentID=PI.ComponentID
		) LEFT JOIN SemModelUpdateTime SU
	  ON C2.ComponentID=SU.ComponentID
	 WHERE
		Name=@Name AND
        TYPE=@Type
		AND (C2.RecycleBinFlg = 0 OR C2.RecycleBinFlg IS NULL)
		AND ((C2.Type='SEM' AND PI.CurrentInstanceFlg='1' AND PI.MergedUnfold = '1' ) OR (C2.Type='MOL'))
) AS T
WHERE
	T.LatestLastWriteTime > 
	(
		SELECT
            DATEADD('s', @Second, IIF(S.MergedUnfold IS NULL, C.LastWriteTime, S.MergedUnfold )) AS SelectedLastWriteTime
		FROM
			Components AS C
			LEFT JOIN SemModelUpdateTime AS S
			ON C.ComponentID=S.ComponentID
		WHERE 
			C.ComponentID=@ComponentID
	)
ORDER BY T.LatestLastWriteTime DESC
";

            System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Name", name }
                    ,{ "@Type", type }
                    ,{ "@Second", second }
                    ,{ "@ComponentID", baseComponentId }
                };
            return _accessor.Select(sql, dictionary);
        }

        #endregion

        #region フラット化更新日時が設定されているレコードを取得するSelect文を発行
        /// <summary>
        /// フラット化更新日時が設定されているレコードを取得するSelect文を発行
        /// </summary>
        /// <param name="name">コンポーネント名称</param>
        /// <param name="type">コンポーネント種別</param>
        public VSDDDataReader IsExistPartWithFlatLayout(string name, string type)
        {
            // Works like IsExistPartWithMergedUnfold but keys on FlatLayout. It has no tie-breaker
            // when several rows share the latest FlatLayout.
            string sql = @"
SELECT
	TOP 1 C.ComponentID
FROM Components AS C
	LEFT JOIN SemModelUpdateTime AS SU
		ON C.ComponentID=SU.ComponentID
WHERE
	C.Name=@Name
	AND C.Type=@Type
	AND (C.RecycleBinFlg=0 OR C.RecycleBinFlg IS NULL)
    AND SU.FlatLayout IS NOT NULL
ORDER
	BY SU.FlatLayout DESC
";
            System.Collections.Generic.Dictionary<string, object> dictionary = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Name", name }
                    ,{ "@Type", type }
                };
         return _accessor.Select(sql, dictionary);
        }

        #endregion

    }
}
