/*
 * Returns the service's single-line display setting for use with the linked SDD, as an integer
 * read from the system configuration through vSDDSystem.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncLoadDisplaySingleLineWithSDDSetting : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncLoadDisplaySingleLineWithSDDSetting(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public int LoadDisplaySingleLineWithSDDSetting(CommandContext commandContext)
        /// <summary>
        /// Nothing is cached on this object. Each call creates a new vSDDSystem and returns its
        /// value unchanged.
        /// </summary>
        public int LoadDisplaySingleLineWithSDDSetting(CommandContext commandContext)
        {
            return new vSDDSystem().LoadServiceSettingDisplaySingleLineWithSDD();
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
