/*
 * Declares a BaseFunction subclass that only forwards FuncData to the base constructor and holds a
 * static logger. It defines no operation of its own, so all of its behaviour comes from
 * BaseFunction.
 */
using System.Data.SqlClient;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System.Reflection;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.Explorer;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Entities;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Com = Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 形状が変わったかどうか確認する
    /// </summary>
    public class FuncLoadUnfoldChangeIntegratedDb : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncLoadUnfoldChangeIntegratedDb(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        /// <summary>
        /// The logger is resolved once for the type from the declaring type of this field's
        /// initializer.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
