/*
 * Records that a component references a child component a given number of times, then refreshes
 * the child's referenced count. The row is inserted through the ComponentReference handling. The
 * new total is read back with GetReferencedCount and written onto the child with
 * UpdateNumberReferenced, so the count includes the row just added. OleDb and SqlClient errors are
 * logged, with both IDs when the error code marks a key conflict, and are always rethrown.
 */
using System;
using System.Reflection;
using System.Data.OleDb;
using System.Data.SqlClient;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// BC-①用 コンポーネント参照データ登録関数
    /// </summary>
    [CLSCompliant(false)]
    public class FuncRegistComponentReference : BaseFunction
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncRegistComponentReference(DataStore.FuncData funcData) : base(funcData) { }

        /// <summary>
        /// コンポーネント参照データを登録します。
        /// </summary>
        /// <remarks>
        /// （WCSl用）
        /// </remarks>
        /// <param name="commandContext"></param>
        /// <param name="componentId"></param>
        /// <param name="childComponentId"></param>
        /// <param name="numberOfChild"></param>
        public void RegistComponentReference(CommandContext commandContext, string componentId, string childComponentId, int numberOfChild)
        {
            try
            {
                IDbComponentReference dbComponentReference = FuncData.DBManager.GetServerHandlingComponentReference();
                // The insert must run before the count is read so that the new row is counted.
                dbComponentReference.Insert(componentId, childComponentId, numberOfChild);

                // ComponentIdの参照カウントを更新
                int referencedCount = dbComponentReference.GetReferencedCount(childComponentId);
                // The count is recomputed from the reference table rather than incremented, so it
                // reflects the rows stored at this moment.
                FuncData.DBManager.GetServerHandlingComponent().UpdateNumberReferenced(childComponentId, referencedCount);
            }
            catch (System.Data.OleDb.OleDbException exception)
            {
                // OleDb key conflicts are logged with both IDs and the exception; any other code
                // logs only the message.
                if (exception.ErrorCode == MDB.Common.ComponentsConst.OLE_ERROR_KEY_CONFLICT)
                {
                    var message = String.Format("Duplicate Key Error at table ComponentReference. ComponentID: {0} ChildComponentID: {1}", componentId, childComponentId);
                    log.Error(message, exception);
                }
                else
                {
                    log.Error(exception.Message);
                }
                // throw; rethrows the original exception with its stack trace, so callers still
                // see the failure.
                throw;
            }

            catch (System.Data.SqlClient.SqlException exception)
            {
                // SqlClient errors are compared against a separate key-conflict constant.
                if (exception.ErrorCode == MDB.Common.ComponentsConst.SQL_ERROR_KEY_CONFLICT2)
                {
                    var message = String.Format("Duplicate Key Error at table ComponentReference. ComponentID: {0} ChildComponentID: {1}", componentId, childComponentId);
                    log.Error(message, exception);
                }
                else
                {
                    log.Error(exception.Message);
                }
                // Exceptions of any other type pass through without being logged here.
                throw;
            }
        }

        #region Field
        private static readonly ILog log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Field


    }
}
