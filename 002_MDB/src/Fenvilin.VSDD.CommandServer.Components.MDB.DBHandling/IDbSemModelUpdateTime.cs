/*
 * Declares storage of update times for components and programs, keyed by ID strings. Each
 * component entry has two timestamps, flat layout and merged unfold, and each has its own update
 * and select method. Programs have a single timestamp.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： パートの更新日時操作
    /// </summary>
    public interface IDbSemModelUpdateTime : IDbHandling
    {
        int Insert(string componentId, DateTime flatLayout, DateTime mergedUnfold);
        int Delete(string componentId);
        /// <summary>
        /// Overloaded to delete either one component ID or a list of them.
        /// </summary>
        int Delete(List<string> componentIds);
        int UpdateFlatLayout(string componentId, DateTime updatetime);
        int UpdateMergedUnfold(string componentId, DateTime updatetime);
        /// <summary>
        /// Returns a dictionary of named DateTimes rather than a reader.
        /// </summary>
        Dictionary<string, DateTime> SelectAll(string componentId);

        DateTime SelectFlatLayout(string componentId);
        DateTime SelectMergedUnfold(string componentId);
        bool IsExist(string componentId);

        /// <summary>
        /// 存在しないコンポーネトのデータを削除する
        /// </summary>
        int DeleteNotExistsComponent();

        /// <summary>
        /// パートをコピーする
        /// </summary>
        /// <param name="componentFrom">コピー元</param>
        /// <param name="componentIdTo">コピー先</param>
        int Copy(string componentFrom, string componentIdTo);

        int InsertProgram(string programId, DateTime program);
        int UpdateProgram(string programId, DateTime updatetime);
        Dictionary<string, DateTime> SelectProgram(string programId);
        /// <summary>
        /// 存在しないプログラムのデータを削除する
        /// </summary>
        int DeleteNotExistsProgram();
        VSDDDataReader SelectAlllPrograms(string componentId);
        
        /// <summary>
        /// Unlike the other members, takes an untyped object rather than an ID, and returns a
        /// DateTime.
        /// </summary>
        DateTime loadUpdateTime(object value);
    }
}
