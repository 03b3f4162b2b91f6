using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// This interface contains all methods related to generating a corrsponding handler.
    /// </summary>
    public interface IDbHandling
    {
        /// <summary>
        /// Gets or sets "DbAccessor".You can use it to open the connection.
        /// </summary>
        IDbAccessor Accessor { get; set; }
    }
}
