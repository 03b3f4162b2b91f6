using System.Collections;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// バックアップ・リストアのデータベース操作
    /// </summary>
    public interface IDbBackupRestore : IDbHandling
    {
        /// <summary>全テーブル名を取得します。</summary>
        List<string> GetAllTableName();
        /// <summary>テーブルを空にします。</summary>
        int Truncate(Hashtable keys);
        /// <summary>ファイルからテーブルに一括登録します。</summary>
        int BulkInsert(Hashtable keys);
        /// <summary>NULLを空文字に更新します。</summary>
        int UpdateNullToEmpty();
        /// <summary>曲げフォルダを更新します。</summary>
        void UpdateBendingFolder();
    }
}
