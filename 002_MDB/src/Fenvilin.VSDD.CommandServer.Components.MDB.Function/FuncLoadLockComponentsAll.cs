/*
 * Returns lock information for all components, passing the lock handler a flag that depends on an
 * optional version string.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

using System.Collections.Generic;
using System.Collections;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncLoadLockComponentsAll : BaseFunction
    {

        /// <summary>
        /// logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FuncLoadLockComponentsAll(FuncData funcData)
            : base(funcData)
        {
            // JavaDoc does not exist.
        }

        /// <summary>
        /// 全コンポーネントのロック情報を返す
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public List<IDictionary<string, string>> LoadLockComponentsAll(
            CommandContext commandContext)
        {
            // Passing an empty version makes the flag true.
            return this.LoadLockComponentsAll(commandContext, string.Empty);
        }
        /// <summary>
        /// Not marked Synchronized, although the parameterless overload that calls it is.
        /// </summary>
        public List<IDictionary<string, string>> LoadLockComponentsAll(
            CommandContext commandContext, string version)
        {
            // No query parameters are added, so the map is passed empty.
            Hashtable queryParams = new Hashtable();


            try
            {
                log.DebugFormat("Before LoadLockComponents();");

                bool retValue = false;
                // The flag is true for an empty version or for one below 1.11.0; for example,
                // 1.10.5 gives true, while 1.11.0 and 2.0 give false. A string that System.Version
                // cannot parse throws an exception.
                if (string.IsNullOrEmpty(version))
                {
                    retValue = true;
                }
                else
                {
                    System.Version checkVersion = new System.Version("1.11.0");
                    System.Version inputVersion = new System.Version(version);
                    if (inputVersion < checkVersion)
                    {
                        retValue = true;
                    }
                }
                    
                // ロック情報取得
                return this.DBManager.GetServerHandlingComponentLock().LoadLockComponentsAll(queryParams, retValue);

            }
            finally
            {
                log.Debug("After LoadLockComponents();");
            }
        }

    }
}
