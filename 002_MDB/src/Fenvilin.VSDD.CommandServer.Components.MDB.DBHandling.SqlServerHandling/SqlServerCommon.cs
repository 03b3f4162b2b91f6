/*
 * Builds SQL Server query text for component, document and lock lookups and runs it through the
 * held SqlServerAccessor. Most methods hand the resulting VSDDDataReader back to the caller.
 * LoadLockStatusInFolderTree instead reads its own rows and reduces them to a lock status code.
 * The accessor comes from the constructor or the Accessor setter, and every method calls it, so it
 * must be set before any query. fillComponentWithMachineNamesCsv fills its ID list through
 * DBHandlingUtil.SqlMake, while the other queries pass named parameters in a dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

// 共通ライブラリ関連の参照
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Commons;

// アプリケーション層関連の参照

// DB アクセス層参照
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB.TargetAccessor;
using Fenvilin.VSDD.CommandServer.MDB.DBHandling;

// コンポーネント層関連の参照
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Data;

using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// Summary description for SqlServerCommon.
    /// </summary>
    public class SqlServerCommon : IDbCommon
    {
        /// <summary>
        /// DB アクセス層オブジェクト
        /// </summary>
        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            // The cast means only a SqlServerAccessor can be assigned; any other IDbAccessor
            // implementation throws InvalidCastException.
            set { this._accessor = (SqlServerAccessor)value; }
            get { return this._accessor; }
        }
        public SqlServerCommon(SqlServerAccessor accessor)
		{
            _accessor = accessor;
		}

        /// <summary>
        /// 製品モデルツリーの部品に対してのマシン名を CSV で取得する処理
        /// </summary>
        /// <param name="selKey"></param>
        /// <returns>取得した求めたい値</returns>
        public VSDDDataReader fillComponentWithMachineNamesCsv(Hashtable selKey)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT ");
            // DISTINCT collapses repeated rows when one component owns several documents of the
            // same type.
            sbSql.AppendLine("   DISTINCT Components.ComponentID AS ComponentID, Components.Type AS ComponentsType, ");
            sbSql.AppendLine("   Documents.Type AS DocumentsType, Components.MachineName AS AttributeValue ");
            sbSql.AppendLine("FROM Components, Documents ");
            sbSql.AppendLine("WHERE Documents.Type IN ('21000', '22000', '23000', '21020', '24020', '24030', '24050','25000')  ");
            sbSql.AppendLine("AND (Components.Type = 'SHEET' OR Components.Type LIKE 'BEND%' OR Components.Type LIKE 'SDDBEND%' OR Components.Type = 'PANEL-B' OR Components.Type = 'TUBEPROC') ");
            sbSql.AppendLine("AND Components.ComponentID = Documents.OwnerID ");
            // [@strIds] is a text token handed with selKey to DBHandlingUtil.SqlMake, not a named
            // parameter bound by Select.
            sbSql.AppendLine("AND Components.ComponentID IN ([@strIds]) ");

            string strSql = sbSql.ToString();
            strSql = DBHandlingUtil.SqlMake(strSql, selKey);

            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// ロック情報からフォルダツリーのロック状態を取得する
        /// </summary>
        /// <param name="folderKey"></param>
        /// <param name="computerName"></param>
        /// <param name="userName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public int LoadLockStatusInFolderTree(IEntityKey folderKey, string computerName, string userName, string applicationName)
        {
            bool isPJ = false;
            // With both Handle and Path empty, the folder filter is left out, so the query covers
            // locks under every FolderPaths row.
            if (string.IsNullOrEmpty(folderKey.Handle) && String.IsNullOrEmpty(folderKey.Path))
            {
                isPJ = true;
            }
            //ロック情報からフォルダツリーのロック状態を取得するクエリ
            Dictionary<string, object> selkey = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder();
            sb.Append(@"
SELECT
CL.ComponentID, CL.ComputerName, CL.UserName, CL.ApplicationName
FROM
FolderPaths fp, Components c, ComponentPaths cp, ComponentLock CL
WHERE");
            if (!isPJ)
            {
                // The WHERE text is split so the optional clause ends in "and", joining cleanly
                // with the fixed join conditions that follow.
                sb.Append(@"
fp.NodeID=@folderId
and");
            }
            sb.Append(@"
fp.LeafID=c.ParentID
and
c.ComponentID=cp.NodeID
and
cp.LeafID=CL.ComponentID
");
            if (!isPJ)
            {
                // The parameter is added only under the same condition as its clause, so the SQL
                // and the parameter set always match.
                selkey.Add("@folderId", Folder.GetRealId(folderKey.Handle));
            }

            string strSql = sb.ToString();

            // Result trace: no lock rows keeps LockParentAndChild; every row matching the caller
            // gives Unlock; the first row with another owner gives UnknownError and stops the
            // loop, even after earlier matches.
            Int32 nRet = ComponentLockStatus.LockParentAndChild;
            using (VSDDDataReader sqlRdr = this._accessor.Select(strSql, selkey))
            {
                while (sqlRdr.Read())
                {
                    // Direct string casts throw if any of these columns is DBNull.
                    string iCmpId = (string)sqlRdr.GetValue(0);
                    string iCompName = (string)sqlRdr.GetValue(1);
                    string iUser = (string)sqlRdr.GetValue(2);
                    string iApplication = (string)sqlRdr.GetValue(3);

                    // Matching ignores case, so "PC1" and "pc1" count as the same computer.
                    if (String.Compare(computerName, iCompName, true) == 0 &&
                        String.Compare(userName, iUser, true) == 0 &&
                        String.Compare(applicationName, iApplication, true) == 0)
                    {
                        nRet = ComponentLockStatus.Unlock;//正常終了;
                    }
                    else
                    {
                        nRet = ComponentLockStatus.UnknownError;
                        break;
                    }
                }
            }

            return nRet;
        }

        /// <summary>
        /// 製品モデルのすべてのスケジュールを取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader GetAllSchedules()
        {
            string strSql = @"SELECT Components.ComponentID AS ComponentID, Components.Type AS ComponentsType,
                    Documents.Name AS DocumentsName, Documents.Type AS DocumentsType 
                       FROM Components, Documents
                       WHERE Documents.Type IN ('21100', '22100', '23100') 
                       AND Components.Type = 'SCH'
                       AND Components.ComponentID = Documents.OwnerID";
            // The reader is returned open, and closing it is left to the caller.
            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// 引数同士の比較 同じ場合0 それ以外1を返す
        /// </summary>
        /// <param name="strA"></param>
        /// <param name="strB"></param>
        /// <returns>比較の結果</returns>
        public VSDDDataReader CompareValue(string strA, string strB)
        {
            // The comparison runs on the server, so the database collation decides matches; for
            // example, "abc" and "abc" give 0 and "abc" and "abd" give 1.
            string strSql = @"
SELECT CASE WHEN @strA=@strB THEN 0 ELSE 1 END AS Compare
";
            Dictionary<string, object> ht = new Dictionary<string, object>() { { "@strA", strA }, { "@strB", strB } };
            return _accessor.Select(strSql, ht);
        }
    }
}
