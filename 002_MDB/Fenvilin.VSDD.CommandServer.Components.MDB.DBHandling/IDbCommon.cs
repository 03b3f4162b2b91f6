using System.Collections;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// 共通情報に対するデータベース操作
    /// </summary>
    public interface IDbCommon : IDbHandling
    {
        /// <summary>コンポーネントのマシン名をCSV用に取得します。</summary>
        VSDDDataReader fillComponentWithMachineNamesCsv(Hashtable selKey);
        /// <summary>フォルダツリーのロック状態を取得します。</summary>
        int LoadLockStatusInFolderTree(IEntityKey folderKey, string computerName, string userName, string applicationName);
        /// <summary>全スケジュールを取得します。</summary>
        VSDDDataReader GetAllSchedules();
        /// <summary>2つの文字列をデータベースの照合順序で比較します。</summary>
        VSDDDataReader CompareValue(string strA, string strB);
    }
}
