/*
 * Runs three order-cancellation searches over Folders and Components and returns the accessor's
 * open reader, which the caller must dispose. Each search inserts a caller-supplied condition
 * fragment into fixed SQL text. Every query keeps only folders of type FOLDER with an empty
 * ParentID. The fragment is ANDed inside parentheses, so any OR terms it contains cannot escape
 * the fixed filters.
 */
using System;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// Sqlserver版のSddjImportNonTargetSearchテーブル用のハンドリングクラス
    /// </summary>
    public class SqlServerSddjImportNonTargetSearch : IDbSddjImportNonTargetSearch, IDbHandling
    {
            private Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor _accessor;
            /// <summary>
            /// Only a SqlServerAccessor can be assigned; any other IDbAccessor type fails the cast.
            /// </summary>
            public Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor { get => _accessor; set => _accessor = (SqlServerAccessor)value; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="acces"></param>
        public SqlServerSddjImportNonTargetSearch(Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor acces)
        {
            _accessor = acces;
        }
        /// <summary>
        /// SEM受注取消しに使用する、受注登録と同一条件の抽出を行います。SqlServer版
        /// </summary>
        /// <param name="searchConditions"></param>
        /// <returns></returns>
        public VSDDDataReader SearchSem(string searchConditions)
        {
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
            // string.Format puts searchConditions verbatim at {0}, so the fragment must be valid
            // SQL by itself. Any literal brace added to the template must be doubled, or Format
            // throws FormatException.
            sql = string.Format(sql, searchConditions);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// ベンドプログラム受注取消しに使用する、受注登録と同一条件の抽出を行います。SqlServer版
        /// </summary>
        /// <param name="searchConditions"></param>
        /// <returns></returns>
        public VSDDDataReader SearchBendProgram(string searchConditions)
        {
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
            // The WHERE tests on C and PP discard rows where either LEFT JOIN found no match. Only
            // components with a Bending PartProcessing row are returned, with one result row for
            // each such PartProcessing row.
            sql = string.Format(sql, searchConditions);

            return _accessor.Select(sql);
        }

        /// <summary>
        /// ベンドNC受注取消しに使用する、受注登録と同一条件の抽出を行います。SqlServer版
        /// </summary>
        /// <param name="searchConditions"></param>
        /// <returns></returns>
        public VSDDDataReader SearchBendNC(string searchConditions)
        {
            // MachineName comes from a scalar subquery, which gives NULL when no attribute row
            // matches and makes SQL Server raise an error if more than one row matches. Because
            // the WHERE clause tests A, only components that have a qualifying Attributes row are
            // returned.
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
ORDER BY F.Name, C.Name, MachineName
";
            sql = string.Format(sql, searchConditions);

            return _accessor.Select(sql);
        }
    }
}
