/*
 * Reads and writes the SemModelUpdateTime table, which keeps FlatLayout, MergedUnfold and Program
 * timestamps keyed by its ComponentID column; InsertProgram stores program IDs in that same
 * column. Writers pass each DateTime through loadUpdateValueOrNull, so DateTime.MinValue is stored
 * as NULL. Readers map NULL back to DateTime.MinValue through loadUpdateTime, which makes MinValue
 * the in-memory mark for an unset time. SelectFlatLayout and SelectMergedUnfold build on SelectAll
 * and fall back to the component's LastWriteTime when their own column is unset. Every statement
 * runs through the MdbAccessor set by the constructor or the Accessor property.
 */
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Collections.Generic;
using System.Data;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// Access implementation of IDbSemModelUpdateTime. It keeps no state besides the accessor, and
    /// each method issues its statements through that accessor.
    /// </summary>
    public class MdbSemModelUpdateTime : IDbSemModelUpdateTime, IDbHandling
    {
        #region アクセッサ
        /// <summary>
        /// アクセッサの設定を行います。
        /// </summary>
        public IDbAccessor Accessor
        {
            // The explicit cast makes assigning any other IDbAccessor implementation throw
            // InvalidCastException.
            set { _accessor = (MdbAccessor)value; }
            get { return _accessor; }
        }
        private MdbAccessor _accessor;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="accessor">DBアクセッサ</param>
        public MdbSemModelUpdateTime(MdbAccessor accessor)
        {
            _accessor = accessor;
        }

        #region コンポーネントモデル関連更新日時管理テーブルへ情報を追加するためのInsert文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルへ情報を追加するためのInsert文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="flatLayout">フラット化更新日時</param>
        /// <param name="mergedUnfold">マージ展開図更新日時</param>
        public int Insert(string componentId
            , DateTime flatLayout
            , DateTime mergedUnfold)
        {

            // The PARAMETERS clause declares p1 as Text and p2 and p3 as DateTime, while the
            // dictionary names its entries @componentId, @flatLayout and @mergedUnfold. The
            // entries are added in the same order as p1 to p3, so keep the two lists in step when
            // editing either one.
            string sql = @"
PARAMETERS p1 Text, p2 DateTime, p3 DateTime;
INSERT INTO SemModelUpdateTime
    (ComponentID
    ,FlatLayout
    ,MergedUnfold)
VALUES
    (p1
    ,p2
    ,p3)";


            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@componentId", componentId);
            // An unset time (DateTime.MinValue) is stored as NULL. For example, passing MinValue
            // for flatLayout inserts a row with FlatLayout left NULL.
            keys.Add("@flatLayout", loadUpdateValueOrNull(flatLayout));
            keys.Add("@mergedUnfold", loadUpdateValueOrNull(mergedUnfold));

            return _accessor.Insert(sql, keys);
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルから情報を削除するためのDelete文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルから情報を削除するためのDelete文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public int Delete(string componentId)
        {
            string sql = @"
DELETE FROM SemModelUpdateTime WHERE ComponentID=@componentId";

            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@componentId", componentId);

            // Returns whatever the accessor's Update returns for the DELETE. The row is removed
            // whether it holds component times or program times, since both kinds are keyed by
            // ComponentID.
            return _accessor.Update(sql, keys);
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルから情報を削除するためのDelete文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルから情報を削除
        /// </summary>
        /// <param name="componentIds">コンポーネントIDリスト</param>
        public int Delete(List<string> componentIds)
        {
            int ret = 0;

            string sql = @"
DELETE FROM SemModelUpdateTime WHERE ComponentID IN ({0})
";
            // makeIDListStrSeparate turns the IDs into one or more list strings. Each string is
            // formatted into the IN clause and run as its own DELETE, and the counts from every
            // run are added into ret.
            foreach (string sqlExecIdList in Common.DBHandlingUtil.makeIDListStrSeparate(componentIds))
            {
                string execSql = string.Format(sql, sqlExecIdList);
                int result = 0;
                result = _accessor.Update(execSql);
                ret = ret + result;
            }
            return ret;
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルのフラット化更新日時を上書きするためのUpdate文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルのフラット化更新日時を上書きするためのUpdate文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="updatetime">更新日時</param>
        public int UpdateFlatLayout(string componentId, DateTime updatetime)
        {
            // FlatLayout is p1 and the ID is p2, and the dictionary adds @flatLayout before
            // @componentId to follow that order. A MinValue updatetime clears FlatLayout to NULL.
            // An ID with no row updates nothing, because this method never inserts a row.
            string sql = @"
PARAMETERS p1 DateTime, p2 Text;
UPDATE SemModelUpdateTime
SET 
    FlatLayout = p1
WHERE
    ComponentID = p2
";

            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@flatLayout", loadUpdateValueOrNull(updatetime));
            keys.Add("@componentId", componentId);

            return _accessor.Update(sql, keys);
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルからマージ展開図更新日時を上書きするためのUpdate文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルからマージ展開図更新日時を上書きするためのUpdate文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="updatetime">更新日時</param>
        public int UpdateMergedUnfold(string componentId, DateTime updatetime)
        {
            // Follows the same pattern as UpdateFlatLayout, applied to the MergedUnfold column.
            string sql = @"
PARAMETERS p1 DateTime, p2 Text;
UPDATE SemModelUpdateTime
SET 
    MergedUnfold = p1
WHERE
    ComponentID = p2
";

            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@mergedUnfold", loadUpdateValueOrNull(updatetime));
            keys.Add("@componentId", componentId);

            return _accessor.Update(sql, keys);
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルから更新日時を全て検索するSelect文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルから更新日時を全て検索するSelect文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public Dictionary<string, DateTime> SelectAll(string componentId)
        {

            // The LEFT JOIN from Components yields a row for any existing component, even one
            // without a SemModelUpdateTime row. In that case FlatLayout and MergedUnfold read back
            // as DateTime.MinValue.
            string sql = @"
SELECT 
	LastWriteTime
    ,FlatLayout
    ,MergedUnfold
FROM
	Components C
	LEFT JOIN SemModelUpdateTime SU
	ON C.ComponentID=SU.ComponentID
WHERE 
	C.ComponentID=@ComponentId
";

            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@ComponentId", componentId);

            using (VSDDDataReader dr = _accessor.Select(sql, keys))
            {
                // Only the first row is read, and the return from inside the using block still
                // disposes the reader. When there is no row, meaning no component has this ID, the
                // method returns null.
                while (dr.Read())
                {
                    return new Dictionary<string, DateTime>(){
                            { "LastWriteTime", loadUpdateTime(dr.GetValue("LastWriteTime")) },
                            { "FlatLayout", loadUpdateTime(dr.GetValue("FlatLayout")) },
                            { "MergedUnfold", loadUpdateTime(dr.GetValue("MergedUnfold")) }
                        };
                }
            }

            return null;
        }

        #endregion

        #region 未設定の更新日時をDBNullに変換する
        /// <summary>
        /// 更新日時が未設定(DateTime.MinValue)の場合はDBNullに変換する
        /// </summary>
        /// <param name="updateTime">更新日時</param>
        private object loadUpdateValueOrNull(DateTime updateTime)
        {
            // Example: new DateTime() equals DateTime.MinValue and becomes DBNull.Value, so
            // callers pass MinValue to mean no time. Any other value is passed through boxed.
            if (DateTime.MinValue == updateTime)
            {
                return DBNull.Value;
            }
            return updateTime;
        }

        #endregion

        #region データベースから取得した「DateTime型のobject」を「DateTime型」に変換する
        /// <summary>
        /// データベースから取得した「DateTime型のobject」を「DateTime型」に変換する
        /// </summary>
        /// <param name="value">データベースから取得した更新日時</param>
        public DateTime loadUpdateTime(object value)
        {
            // Reverses loadUpdateValueOrNull: null or DBNull becomes DateTime.MinValue. Any other
            // value is unboxed directly, which throws InvalidCastException if it is not a
            // DateTime.
            if (value == null || value is DBNull)
            {
                return DateTime.MinValue;
            }
            return (DateTime)value;
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルからフラット化更新日時を検索するSelect文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルからフラット化更新日時を検索するSelect文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public DateTime SelectFlatLayout(string componentId)
        {
            // Null and empty IDs both raise ArgumentNullException.
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }

            // Returns MinValue when the component does not exist, LastWriteTime when FlatLayout is
            // unset, and FlatLayout otherwise. Example: with FlatLayout NULL and LastWriteTime
            // 10:00 the result is 10:00; if LastWriteTime is NULL as well, the result is MinValue.
            Dictionary<string, DateTime> dictionary = SelectAll(componentId);

            if (dictionary == null)
            {
                return DateTime.MinValue;
            }

            if (DateTime.MinValue == dictionary["FlatLayout"])
            {
                return dictionary["LastWriteTime"];
            }

            return dictionary["FlatLayout"];
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルからマージ展開図更新日時を検索するSelect文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルからマージ展開図更新日時を検索するSelect文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public DateTime SelectMergedUnfold(string componentId)
        {
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }
            // Uses the same three-way result as SelectFlatLayout, applied to MergedUnfold:
            // MinValue for a missing component, LastWriteTime when MergedUnfold is unset, and
            // MergedUnfold otherwise.
            Dictionary<string, DateTime> dictionary = SelectAll(componentId);

            if (dictionary == null)
            {
                return DateTime.MinValue;
            }

            if (DateTime.MinValue == dictionary["MergedUnfold"])
            {
                return dictionary["LastWriteTime"];
            }

            return dictionary["MergedUnfold"];
        }

        #endregion

        #region 該当コンポーネントIDのデータがコンポーネントモデル関連更新日時管理テーブルに登録されているかどうかを確認するSELECT文を発行
        /// <summary>
        /// 該当コンポーネントIDのデータがコンポーネントモデル関連更新日時管理テーブルに登録されているかどうかを確認するSELECT文を発行
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        public bool IsExist(string componentId)
        {

            string sql = @"
SELECT 
    ComponentID
	,FlatLayout
    ,MergedUnfold
FROM
    SemModelUpdateTime SU
WHERE 
	SU.ComponentID=@ComponentId
";

            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@ComponentId", componentId);

            // Unlike SelectAll, this query reads SemModelUpdateTime alone, so the result is true
            // only when the table itself has a row for the ID. The first successful Read returns
            // true and the using block disposes the reader.
            using (VSDDDataReader dr = _accessor.Select(sql, keys))
            {
                while (dr.Read())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region コンポーネント管理テーブルのレコードが存在しない場合、コンポーネントモデル関連更新日時管理テーブルのデータに削除用Delete文を発行
        /// <summary>
        /// コンポーネント管理テーブルのレコードが存在しない場合、コンポーネントモデル関連更新日時管理テーブルのデータに削除用Delete文を発行
        /// </summary>
        public int DeleteNotExistsComponent()
        {

            // Removes rows whose ID ends in 'c' and has no matching Components row. IDs ending in
            // 'p', which DeleteNotExistsProgram checks against ToolSetup, are not touched here.
            string sql = @"
DELETE 
    FROM SemModelUpdateTime
WHERE
	ComponentID IN
	(
        SELECT S.ComponentID
        FROM SemModelUpdateTime S
	        LEFT JOIN Components C
	        ON S.ComponentID=C.ComponentID
	    WHERE C.ComponentID IS NULL
            AND S.ComponentID LIKE '%c'
    )
";

            return _accessor.Update(sql);
        }

        #endregion

        #region コンポーネントモデル関連更新日時管理テーブルの、別のコンポーネントIDの情報をコピーするためのInsert文を発行
        /// <summary>
        /// コンポーネントモデル関連更新日時管理テーブルの、別のコンポーネントIDの情報をコピーするためのInsert文を発行
        /// </summary>
        /// <param name="componentIdFrom">データのコピー元のコンポーネントID</param>
        /// <param name="componentIdTo">データのコピー先のコンポーネントID</param>
        public int Copy(string componentIdFrom, string componentIdTo)
        {
            // INSERT…SELECT copies FlatLayout, MergedUnfold and Program from the source row into a
            // new row keyed by componentIdTo. If the source has no row, nothing is inserted. The
            // method returns whatever the accessor's Insert returns.
            string sql = @"
INSERT INTO SemModelUpdateTime
    (ComponentID
    ,FlatLayout
    ,MergedUnfold
    ,Program
)
SELECT
    @componentIdTo
    ,FlatLayout
    ,MergedUnfold
    ,Program
FROM
    SemModelUpdateTime
WHERE
    ComponentID=@componentIdFrom
";

            Dictionary<string, object> keys = new Dictionary<string, object>{
                { "@componentIdTo",  componentIdTo } ,
                { "@componentIdFrom",  componentIdFrom } ,
                                                        };

            return _accessor.Insert(sql, keys);

        }

        #endregion

        #region プログラム機械部品モデル関連更新日時管理テーブルへ情報を追加するためのInsert文を発行
        /// <summary>
        /// プログラム機械部品モデル関連更新日時管理テーブルへ情報を追加するためのInsert文を発行
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <param name="program">プログラムファイル更新日時</param>
        public int InsertProgram(string programId
            , DateTime program)
        {

            // A program row stores the program ID in ComponentID and fills only Program, which
            // leaves FlatLayout and MergedUnfold NULL. @programId and @program are added in the
            // order of p1 and p2.
            string sql = @"
PARAMETERS p1 Text, p2 DateTime;
INSERT INTO SemModelUpdateTime
    (ComponentID
    ,Program)
VALUES
    (p1
    ,p2)";


            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@programId", programId);
            keys.Add("@program", loadUpdateValueOrNull(program));

            return _accessor.Insert(sql, keys);
        }

        #endregion

        #region プログラム機械部品モデル関連更新日時管理テーブルのプログラムファイル更新日時を上書きする・Update文を発行
        /// <summary>
        /// プログラム機械部品モデル関連更新日時管理テーブルのプログラムファイル更新日時を上書きする
        /// </summary>
        /// <param name="programId">プログラムID</param>
        /// <param name="updatetime">更新日時</param>
        public int UpdateProgram(string programId, DateTime updatetime)
        {
            string sql = @"
PARAMETERS p1 DateTime, p2 Text;
UPDATE SemModelUpdateTime
SET 
    Program = p1
WHERE
    ComponentID = p2
";

            Dictionary<string, object> keys = new Dictionary<string, object>();
            // A MinValue updatetime clears Program to NULL. As with the other updates, no row is
            // created when programId has none.
            keys.Add("@updateTime", loadUpdateValueOrNull(updatetime));
            keys.Add("@programId", programId);

            return _accessor.Update(sql, keys);
        }

        #endregion

        #region プログラム機械部品モデル関連更新日時管理テーブルから更新日時を全て検索する・SELECT文を発行
        /// <summary>
        /// プログラム機械部品モデル関連更新日時管理テーブルから更新日時を全て検索する
        /// </summary>
        /// <param name="programId">プログラムID</param>
        public Dictionary<string, DateTime> SelectProgram(string programId)
        {

            string sql = @"
SELECT
	Program
FROM
	SemModelUpdateTime
WHERE 
	ComponentID=@programId
";

            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@programId", programId);

            using (VSDDDataReader dr = _accessor.Select(sql, keys))
            {
                // The result is a single-entry dictionary keyed "Program", built from the first
                // row, with MinValue standing for a NULL Program. The method returns null when the
                // table has no row for programId.
                while (dr.Read())
                {
                    return new Dictionary<string, DateTime>(){
                            { "Program", loadUpdateTime(dr.GetValue("Program")) },
                        };
                }
            }

            return null;
        }

        #endregion

        #region プログラム管理テーブルのレコードが存在しない場合、プログラム機械部品モデル関連更新日時管理テーブルのデータに削除用Delete文を発行
        /// <summary>
        /// プログラム管理テーブルのレコードが存在しない場合、プログラム機械部品モデル関連更新日時管理テーブルのデータに削除用Delete文を発行
        /// </summary>
        public int DeleteNotExistsProgram()
        {

            // Removes rows whose ID ends in 'p' and matches no ToolSetup.ProgramID. It is the
            // program counterpart of DeleteNotExistsComponent.
            string sql = @"
DELETE 
    FROM SemModelUpdateTime
WHERE
	ComponentID IN
	(
        SELECT S.ComponentID
        FROM SemModelUpdateTime S
	        LEFT JOIN ToolSetup TS
	        ON S.ComponentID=TS.ProgramID
	    WHERE TS.ProgramID IS NULL
            AND S.ComponentID LIKE '%p'
    )
";

            return _accessor.Update(sql);
        }

        #endregion

        #region 紐付いているプログラムファイルの更新日時検出用のselect
        /// <summary>
        /// 形状に紐付いているプログラムファイルの更新日時検出用のselect
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>処理結果</returns>
        public VSDDDataReader SelectAlllPrograms(string componentId)
        {
            //P1 コンポーネントID
            string sql = @"
SELECT
    SU.ComponentID AS ProgramID
    ,SU.Program
FROM
    ToolSetup AS TS INNER JOIN SemModelUpdateTime AS SU
    ON TS.ProgramID=SU.ComponentID
WHERE
    TS.ComponentID=@ComponentId
";

            // The query lists each ProgramID that ToolSetup links to this component, together with
            // its Program time. Programs without a SemModelUpdateTime row are left out by the
            // inner join.
            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@ComponentId", componentId);

            // The reader is returned open, and the caller must dispose it, as SelectAll does with
            // its own reader.
            return _accessor.Select(sql, keys);
        }
        #endregion

    }
}
