/*
 * Adds or removes a SQL Server linked server for the Sdd server name. The constructor first closes
 * the FuncData database connection. Each call then opens its own SqlServerAccessor without a
 * transaction, hands it to SqlServerLinkServer, and closes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    public class ComLinkServer : BaseFunction
    {
        /// <summary>
        /// The Log Object
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal ComLinkServer(FuncData funcData)
            : base(funcData)
        { 
            // NOTE: 必ず一度FuncDataのDB接続を切ってから処理開始
            funcData.DBManager.DisConnection();
        }
        public void Remove(string sddServerName)
        {
            SqlServerAccessor accessor = null;
            // Any exception is logged and swallowed, so the caller gets no sign of failure. The
            // accessor is disconnected only if its construction succeeded.
            try
            {
                accessor = new SqlServerAccessor();
                accessor.ConnectionWithoutTransaction();
                SqlServerLinkServer linkServer = new SqlServerLinkServer(accessor);

                linkServer.Remove(sddServerName);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
            finally
            {
                if (null != accessor)
                {
                    accessor.DisConnection();
                }
            }
        }
        internal void Add(string sddServerName, string sddSqlUserPassword)
        {
            SqlServerAccessor accessor = null;
            // Same pattern as Remove: errors are logged and not rethrown, and the password is
            // passed straight to SqlServerLinkServer.Add.
            try
            {
                accessor = new SqlServerAccessor();
                accessor.ConnectionWithoutTransaction();
                SqlServerLinkServer linkServer = new SqlServerLinkServer(accessor);

                linkServer.Add(sddServerName, sddSqlUserPassword);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
            finally
            {
                if (null != accessor)
                {
                    accessor.DisConnection();
                }
            }
        }
    }
}
