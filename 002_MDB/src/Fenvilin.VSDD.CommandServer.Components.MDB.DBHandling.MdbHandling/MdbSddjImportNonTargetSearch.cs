/*
 * Runs three read-only searches over Folders and Components, each limited to folders of type
 * FOLDER with an empty ParentID. Every query is a verbatim template whose {0} slot receives the
 * caller's searchConditions through string.Format, wrapped in parentheses and ANDed with the fixed
 * filters. All three go through one shared MdbAccessor, and each returned reader is left open for
 * the caller to read and dispose.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Data.OleDb;
using System.Linq;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// 取込対象外フォルダ検索処理クラス
    /// </summary>
    public class MdbSddjImportNonTargetSearch : IDbSddjImportNonTargetSearch
    {

        #region メンバ変数

        private global::Fenvilin.VSDD.CommandServer.MDB.Accessor.MdbAccessor _accessor;

        #endregion

        #region プロパティ

        /// <summary>
        /// MBDアクセスクラス
        /// </summary>
        public global::Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor
        {
            get { return _accessor; }
            // Only an MdbAccessor survives this cast; any other IDbAccessor throws
            // InvalidCastException.
            set { _accessor = (MdbAccessor)value; }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="acces">MDBオブジェクト</param>
        public MdbSddjImportNonTargetSearch(MdbAccessor acces)
        {
            _accessor = acces;
        }

        #endregion

        #region 取込対象外フォルダ検索(曲げプログラム付きSEM)

        /// <summary>
        /// 曲げプログラム付きSEM情報を取得します。
        /// </summary>
        /// <param name="searchConditions">検索条件</param>
        /// <returns></returns>
        public VSDDDataReader SearchSem(string searchConditions)
        {
            // Despite the LEFT JOIN, folders with no matching component drop out, because the
            // WHERE tests C.TYPE and C.withSEM, which are null on such rows.
            string sql = @"
SELECT 
	F.Name AS FolderName,
	C.Name AS PartName,
	C.Type AS PartType
	 
FROM
	FOLDERS F
		LEFT JOIN 
	COMPONENTS C 
		ON F.FOLDERID = C.PARENTID
WHERE
	C.TYPE='SEM'
	AND C.withSEM='1'
	AND F.TYPE='FOLDER'
	AND F.ParentID=''
	AND
	(
{0}
	)
ORDER BY F.Name, C.Name
            ";
            // searchConditions must be a non-empty boolean expression. The parentheses around {0}
            // keep an OR chain such as "F.Name='A' OR F.Name='B'" from escaping the fixed AND
            // filters.
            sql = string.Format(sql, searchConditions);
            return _accessor.Select(sql);
        }

        #endregion

        #region 取込対象外フォルダ検索(曲げプログラム付き板金図型デーモン)

        /// <summary>
        /// 曲げプログラム付き板金図型デーモン情報を取得します。
        /// </summary>
        /// <param name="searchConditions">検索条件</param>
        /// <returns></returns>
        public VSDDDataReader SearchBendProgram(string searchConditions)
        {
            // The first join is parenthesized because Access SQL requires nested parentheses when
            // more than two tables are joined. A component yields one row per Bending
            // PartProcessing row, so two bending machines give two rows, ordered by machine name.
            string sql = @"
SELECT 
	F.Name AS FolderName,
	C.Name AS PartName,
	PP.MachineName AS MachineName,
	C.Type AS PartType
FROM
	(
		FOLDERS F
			LEFT JOIN 
		COMPONENTS C 
			ON F.FOLDERID = C.PARENTID
	)
		LEFT JOIN
	PartProcessing PP
		ON C.COMPONENTID=PP.COMPONENTID
WHERE
	(C.TYPE='SEM' OR C.TYPE='SM')
	AND C.withSEM='1'
	AND F.TYPE='FOLDER'
	AND F.ParentID=''
	AND PP.Category='Bending'
	AND
	(
{0}
	)
ORDER BY F.Name, C.Name, PP.MachineName
";
            sql = string.Format(sql, searchConditions);
            return _accessor.Select(sql);
        }

        #endregion

        #region 取込対象外フォルダ検索(NC制御形状)

        /// <summary>
        /// NC制御形状設定済みの板金図型デーモン情報を取得します。
        /// </summary>
        /// <param name="searchConditions">検索条件</param>
        /// <returns></returns>
        public VSDDDataReader SearchBendNC(string searchConditions)
        {
            // MachineName comes from a correlated subquery that reads the same component's
            // attribute row with SchemaAttributeNo 9. The main join keeps only attribute rows
            // numbered 20 whose value is '2' or '3'.
            string sql = @"
SELECT
	F.Name AS FolderName,
	C.Name AS ComponentName,
	(SELECT AttributeValue FROM Attributes WHERE OwnerID = C.ComponentID AND SchemaAttributeNo = 9) AS MachineName,
	A.AttributeValue AS DirectModeType,
	C.Type AS ComponentType
FROM 
	(
		Folders F
		LEFT JOIN Components C
		ON F.FolderID = C.ParentID
	)
	LEFT JOIN Attributes A
	ON C.ComponentID=A.OwnerID
WHERE
	F.TYPE='FOLDER'
	AND F.ParentID=''
	AND 
		(
			A.SchemaAttributeNo=20 
			AND 
			(
				A.AttributeValue='2' OR A.AttributeValue='3'
			)
		)
	AND
	(
{0}
	)
ORDER BY F.Name, C.Name
";
            // The caller's condition lands inside the parentheses just before ORDER BY, as in the
            // other two searches.
            sql = string.Format(sql, searchConditions);
            return _accessor.Select(sql);
        }
        #endregion
    }
}
