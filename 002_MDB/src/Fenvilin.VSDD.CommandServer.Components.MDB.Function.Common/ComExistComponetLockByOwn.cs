/*
 * Asks the component lock handler for rows matching the given components and the computer, user
 * and application names. It then compares each row's "CNT" value with the number of components
 * passed in. The method returns true when any row's count equals that number, and false when the
 * reader returns no rows or no row matches. Debug entries mark entry and exit, and the exit entry
 * is written on return and on exception alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// vSDD Command Server DB処理(説明：ExistComponetLockByOwn(コンポーネントにロックしたユーザーが含まれているかチェック))クラス<br/>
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
    ///     <td>ExistComponetLockByOwn</td>
    ///     <td>説明</td>
    ///     <td>X.X.X</td>
    ///     <td>20XX/XX/XX</td>
    ///     <td>新規作成</td>
    ///   </tr>
    /// </table>
    /// </remarks>
    class ComExistComponetLockByOwn : BaseFunction
    {
        private bool isDebug;
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>DBアクセスのメソッド等を保有クラス</summary>
        /// <param name="funcData">Functionクラスを呼び出す為の変数が大量に格納されている保有クラス</param>
        internal ComExistComponetLockByOwn(FuncData funcData) : base(funcData)
        {
        }

        internal bool ExistComponetLockByOwn(List<Dictionary<string, string>> components
            , string computerName
            , string userName
            , string applicationName)
        {
            // Starts false, so an empty reader or a run with no matching row gives false.
            Boolean result = false;
            try
            {
                logger.Debug("Before ExistComponetLockByOwn();");

                //---------------
                // コンポーネントが1つも変更されていないかチェック
                //---------------
                IDbComponentLock dbComponet = DBManager.GetServerHandlingComponentLock();
                // A null handler raises a plain Exception with no message, which reaches the
                // caller after the finally block has logged.
                if (dbComponet == null)
                {
                    throw new Exception();
                }

                Hashtable hashKey = new Hashtable()
                {
                    {"@ComputerName", computerName},
                    {"@UserName", userName},
                    {"@ApplicationName", applicationName}
                };

                // The using block disposes the reader even if Read or GetInt32 throws.
                using (Fenvilin.VSDD.CommandServer.MDB.Accessor.VSDDDataReader dr = dbComponet.ExistComponetLockByOwn(components, hashKey))
                {
                    while (dr.Read())
                    {
                        // Any row whose count matches sets the result to true, and later rows
                        // cannot set it back to false. For example, with 3 components a CNT of 3
                        // returns true and a CNT of 2 leaves it false.
                        int count = dr.GetInt32("CNT");

                        //対象テーブル数=カウント数ならば変更されているコンポーネントが1つもないと判定
                        if (components.Count == count)
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
            finally
            {
                logger.Debug("After ExistComponetLockByOwn();");
            }
        }
    }
}
