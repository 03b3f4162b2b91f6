/*
 * Lets static code that has no caller FuncData run folder work on a database connection of its
 * own. ExecuteWithOwnConnection builds a new FuncData with a new DBManager, connects, runs the
 * supplied delegate and disconnects in finally, so the connection closes even when the delegate
 * throws. BuildComponentPathMap runs inside it to collect component IDs and their element paths
 * under a folder, then copies the ordered map into a plain dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.Persistences
{
    /// <summary>
    /// 呼び出し元の FuncData を持たない箇所から使うフォルダ操作。専用のデータベース接続で読み込む。
    /// </summary>
    public static class FolderFunctions
    {
        #region メソッド

        /// <summary>
        /// フォルダ (配下のフォルダを含む) にある最上位の部品の一覧を返す。
        /// </summary>
        /// <param name="computerName">呼び出し元のコンピュータ名 (パスは要素パスで返すため使わない)</param>
        /// <param name="folderPath">フォルダのパス</param>
        /// <param name="folderPathMap">フォルダID → フォルダパスの対応 (null の場合はデータベースから求める)</param>
        /// <returns>部品ID → 部品の要素パス</returns>
        public static IDictionary<string, string> BuildComponentPathMap(string computerName, string folderPath, IOrderedDictionary folderPathMap)
        {
            // computerName is not used: the folder is identified only by its path, with a null ID
            // in the EntityKey.
            return ExecuteWithOwnConnection(funcData =>
            {
                IOrderedDictionary map = new ComBuildComponentPathMap(funcData).BuildComponentPathMap(
                    null, true, false, new EntityKey(null, folderPath), true, true, folderPathMap);
                Dictionary<string, string> result = new Dictionary<string, string>();
                foreach (DictionaryEntry entry in map)
                {
                    // Add throws on a duplicate key, so the source map must not repeat a component
                    // ID. Copying into a Dictionary drops the insertion order that the ordered
                    // source map kept.
                    result.Add((string)entry.Key, (string)entry.Value);
                }
                return result;
            });
        }

        /// <summary>
        /// レジストリの設定で専用のデータベース接続を開き、処理後に切断する (読み込み専用)。
        /// </summary>
        internal static T ExecuteWithOwnConnection<T>(Func<FuncData, T> action)
        {
            FuncData funcData = new FuncData();
            // Connection is opened before the try, so if connecting fails the exception leaves
            // without DisConnection being called. Each call gets its own connection, so nothing is
            // shared between callers.
            funcData.DBManager = new DBManager(0, typeof(FolderFunctions).Assembly);
            funcData.DBManager.Connection();
            try
            {
                return action(funcData);
            }
            finally
            {
                funcData.DBManager.DisConnection();
            }
        }

        #endregion
    }
}
