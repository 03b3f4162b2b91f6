/*
 * Passes a component id and a count straight to the component handler's UpdateFastenerToltal and
 * returns its boolean result. The commandContext argument is not used.
 */
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComUpdateFastenerToltal : BaseFunction
    {
        /// <summary>
        /// ログ出力用
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        internal ComUpdateFastenerToltal(FuncData funcData) : base(funcData)
        {
        }

        public bool UpdateFastenerToltal(CommandContext commandContext, string compid, int ftCnt)
        {
            // The handler from FuncData.DBManager is called directly, without the null check the
            // sibling classes perform.
            return FuncData.DBManager.GetServerHandlingComponent().UpdateFastenerToltal(compid, ftCnt);
        }
    }
}
