/*
 * Deletes component lock rows for a list of components. Each overload builds a quoted,
 * comma-separated ID string, doubling any single quote, and passes it as the [@ComponentID]
 * parameter to the lock store. The parameter table also carries optional or required owner
 * filters. The delete count from the store is returned unchanged, and an empty component list
 * returns 0 without touching the database.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// ロック情報をコンポーネントで削除します。
    /// </summary>
    /// <created>2007/03/19</created>
    internal class ComDeleteLockTableByComponents : BaseFunction
    {
        //Logger定義
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <created>2007/03/19</created>
        /// <param name="funcData">FuncData</param>
        internal ComDeleteLockTableByComponents(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// 指定された部品情報からロック情報を削除する。
        /// </summary>
        /// <created>2007/03/19</created>
        /// <param name="components">検索対象コンポーネントリスト コンポーネントIDのみのKeyのディクショナリ</param>
        /// <returns>実行結果 0:IDリストサイズが0 / 1以上:実行成功で削除した件数 / -1:実行失敗</returns>
        internal int deleteLockTableByComponents(List<Dictionary<string, string>> components)
        {
            // Empty strings mean "no filter", so every lock on the listed components is removed
            // regardless of owner.
            return deleteLockTableByComponents(components, "", "", "");
        }

        /// <summary>
        /// 指定された部品情報からロック情報を削除する。<BR>
        /// ComputerName,UserName,ApplicationNameを指定した場合は指定された部品情報かつ<BR>
        /// ComputerName,UserName,ApplicationNameに一致するロック情報を削除する。
        /// </summary>
        /// <created>2007/03/19</created>
        /// <param name="components">検索対象コンポーネントリスト コンポーネントIDのみのKeyのディクショナリ</param>
        /// <param name="ComputerName">ロックを取得したコンピュータ名</param>
        /// <param name="UserName">ロックを取得したユーザ名</param>
        /// <param name="ApplicationName">ロックを取得したアプリケーション名</param>
        /// <returns>実行結果 0:IDリストサイズが0 / 1以上:実行成功で削除した件数 / -1:実行失敗</returns>
        internal int deleteLockTableByComponents(List<Dictionary<string, string>> components
          , string ComputerName, string UserName, string ApplicationName)
        {
            // This early return also keeps the trailing-comma removal at 370 from running on an
            // empty builder, where Remove(-1, 1) would throw.
            if (components.Count == 0)
            {
                return 0;
            }

            StringBuilder idList = new StringBuilder();
            foreach (Dictionary<string, string> comp in components)
            {
                // Each entry must have a "ComponentID" key, or the dictionary indexer throws. A
                // null value becomes ''. For example, O'K becomes 'O''K', so the list reads
                // 'O''K',.
                idList.Append("'" + (comp["ComponentID"] ?? "").Replace("'", "''") + "'");
                idList.Append(",");
            }
            // This drops the trailing comma: 'A','B', becomes 'A','B'.
            idList.Remove(idList.Length - 1, 1);
            IDbComponentLock serv = this.DBManager.GetServerHandlingComponentLock();
            Hashtable ht = new Hashtable();
            ht.Add("[@ComponentID]", idList.ToString());
            // Only the exact empty string skips a filter. A null name is not equal to "", so it is
            // still added as a parameter.
            if (!"".Equals(ComputerName))
            {
                ht.Add("@ComputerName", ComputerName);
            }
            if (!"".Equals(UserName))
            {
                ht.Add("@UserName", UserName);
            }
            if (!"".Equals(ApplicationName))
            {
                ht.Add("@ApplicationName", ApplicationName);
            }
            return serv.deleteLockTableByComponents(ht);
        }

        /// <summary>
        /// 指定された部品情報からロック情報を削除する。<BR>
        /// computerName,userName,applicationNameを指定した場合は指定された部品情報かつ<BR>
        /// computerName,userName,applicationNameに一致するロック情報を削除する。
        /// </summary>
        /// <created>2008/09/18</created>
        /// <param name="components">検索対象コンポーネントリスト コンポーネントIDのみのKeyのディクショナリ</param>
        /// <param name="computerName">ロックを取得したコンピュータ名</param>
        /// <param name="userName">ロックを取得したユーザ名</param>
        /// <param name="applicationName">ロックを取得したアプリケーション名</param>
        /// <returns>実行結果 0:IDリストサイズが0 / 1以上:実行成功で削除した件数 / -1:実行失敗</returns>
        internal int deleteLockTableByComponents(List<Dictionary<string, object>> components, string computerName
          , string userName, string applicationName, int lockType)
        {
            if (components.Count == 0)
            {
                return 0;
            }
            // Only lock types 1 and 2 are handled. Any other value returns 0 without building the
            // list or deleting anything.
            if (2 != lockType && 1 != lockType)
            {
                return 0;
            }
            StringBuilder idList = new StringBuilder();
            foreach (Dictionary<string, object> comp in components)
            {
                // The stored value must be a string, or the cast throws. GetRealId is applied
                // first, so the delete uses the real ID rather than the value as given.
                string componentID = Component.GetRealId((string)comp["ComponentID"]);
                idList.Append("'").Append((componentID ?? "").Replace("'", "''")).Append("'");
                idList.Append(",");
            }
            // カンマのけずりとり
            idList.Remove(idList.Length - 1, 1);
            IDbComponentLock serv = this.DBManager.GetServerHandlingComponentLock();

            Hashtable ht = new Hashtable();
            ht.Add("[@ComponentID]", idList.ToString());
            //強制ロック解除関連対応
            ht.Add("@ComputerName", computerName);
            ht.Add("@UserName", userName);
            ht.Add("@ApplicationName", applicationName);
            ht.Add("@LockType", lockType.ToString());
            //強制ロック解除関連対応
            return serv.deleteLockTableByComponents(ht);
        }
    }
}
