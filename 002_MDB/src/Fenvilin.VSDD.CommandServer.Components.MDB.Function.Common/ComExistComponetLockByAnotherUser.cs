/*
 * Collects the "ComponentID" entry of every component into one quoted, comma-separated list. The
 * list and the computer, user and application names go into a Hashtable for the component lock
 * handler's ExistComponetLockByAnotherUserMulti. That call's boolean result is returned unchanged.
 * Unlike the other lock check, no debug logging or null check wraps the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// vSDD Command Server DB処理(説明：ExistComponetLockByAnotherUser(他のユーザでコンポーネントのロック状態テーブルを持っているかどうか))クラス<br/>
    /// </summary>
    /// <remarks>
    /// <table border="1">
    ///   <tr>
    ///     <th>No</th>
    ///     <th>Method Name</th>
    ///     <th>Description</th>
    ///     <th>Name</th>
    ///     <th>Date</th>
    ///     <th>Comment</th>
    ///   </tr>
    ///   <tr>
    ///     <td>1</td>
    ///     <td>existComponetLockByAnotherUser</td>
    ///     <td>説明</td>
    ///     <td>X.X.X</td>
    ///     <td>20XX/XX/XX</td>
    ///     <td>新規作成</td>
    ///   </tr>
    /// </table>
    /// </remarks>
    class ComExistComponetLockByAnotherUser : BaseFunction
    {
        private bool isDebug;
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>DBアクセスのメソッド等を保有クラス</summary>
        /// <param name="funcData">Functionクラスを呼び出す為の変数が大量に格納されている保有クラス</param>
        internal ComExistComponetLockByAnotherUser(FuncData funcData) : base(funcData)
        {
        }

        internal bool existComponetLockByAnotherUser(List<Dictionary<string, string>> components
            , string computerName
            , string userName
            , string applicationName)
        {
            // Three keys hold single parameter values; the bracketed "[@ComponentID]" key holds
            // ready-made list text instead.
            Hashtable hashKey = new Hashtable();

            //---------------
            // コンポーネントIDをカンマ区切りで連結
            //---------------
            StringBuilder componentIdAll = new StringBuilder();
            // Reading "ComponentID" throws KeyNotFoundException if a dictionary lacks that key,
            // while a null value becomes an empty quoted entry ''.
            foreach (Dictionary<string, string> component in components)
            {
                componentIdAll.Append("'");
                // Doubling every single quote keeps an ID that contains one from ending its quoted
                // item early. For IDs A and O'B the list becomes 'A','O''B'.
                componentIdAll.Append((component["ComponentID"] ?? string.Empty).Replace("'", "''"));
                componentIdAll.Append("',");
            }
            // This drops the trailing comma. With an empty list the length is 0, so Remove(-1, 1)
            // throws ArgumentOutOfRangeException; callers must pass at least one component.
            componentIdAll.Remove(componentIdAll.Length - 1, 1);

            //---------------
            // Hashtableに格納
            //---------------
            hashKey.Clear();
            // Each key is added only once, because Hashtable.Add throws on a duplicate key.
            hashKey.Add("[@ComponentID]", componentIdAll.ToString());
            hashKey.Add("@ComputerName", computerName);
            hashKey.Add("@UserName", userName);
            hashKey.Add("@ApplicationName", applicationName);

            return DBManager.GetServerHandlingComponentLock().ExistComponetLockByAnotherUserMulti(hashKey);
        }
    }
}
