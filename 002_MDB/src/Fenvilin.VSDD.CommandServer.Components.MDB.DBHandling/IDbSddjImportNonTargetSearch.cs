/*
 * Declares three searches that each take one conditions string and return a VSDDDataReader; they
 * differ only in which data they search.
 */
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： SDD連携版を検索する
    /// </summary>
    public interface IDbSddjImportNonTargetSearch : IDbHandling
    {
        VSDDDataReader SearchSem(string searchConditions);
        VSDDDataReader SearchBendProgram(string searchConditions);
        VSDDDataReader SearchBendNC(string searchConditions);
    }
}
