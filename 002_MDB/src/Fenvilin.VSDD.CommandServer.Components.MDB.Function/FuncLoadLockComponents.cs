/*
 * Returns lock information for a component and for the components that selectComponetTree returns
 * for it. The id is first normalized with Component.GetRealId. The tree's ComponentID values are
 * then turned into a quoted list, and that list is passed to the lock query.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
 
using System.Collections.Generic;
using System.Collections;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncLoadLockComponents : BaseFunction
	{

		/// <summary>
        /// logger.
        /// </summary>
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
        /// コンストラクタ
        /// </summary>
		public FuncLoadLockComponents(FuncData funcData)
			: base(funcData)
		{
			// JavaDoc does not exist.
		}

        /// <summary>
        /// 指定したコンポーネントIDの情報と紐づくコンポーネントのロック情報を返す
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public List<IDictionary<string, string>> LoadLockComponents(
			CommandContext commandContext, string componentId)
		{
			try
			{
				log.DebugFormat("Before LoadLockComponents();");

                string realId = Fenvilin.VSDD.Components.Component.GetRealId(componentId);

                List<Dictionary<string, string>> components = this.DBManager.GetServerHandlingComponentLock().selectComponetTree(realId);
                
                // A component that is not found is only logged at Info level, and the call still
                // returns an empty list.
                if(components.Count == 0) {
		    string message = "Component that is specified does not exist in the Components table.ComponetID:" + componentId;
	            log.Info(message);
		}

                return this.selectLockComponentsByComponents(components);
			}
			finally
			{
				log.Debug("After LoadLockComponents();");
			}
		}

        /// <summary>
        /// Empty input returns a new empty list without querying.
        /// </summary>
        private List<IDictionary<string, string>> selectLockComponentsByComponents(List<Dictionary<string, string>> components)
        {
            if (components.Count == 0)
            {
                return new List<IDictionary<string, string>>();
            }

            System.Text.StringBuilder componentIds = new System.Text.StringBuilder();
            foreach (Dictionary<string, string> component in components)
            {
                // Each id is quoted, with inner single quotes doubled, and a null id becomes '';
                // ids a and b'c give 'a','b''c' once the trailing comma is removed.
                componentIds.Append("'" + (component["ComponentID"] ?? string.Empty).Replace("'", "''") + "'");
                componentIds.Append(",");
            }
	        componentIds.Remove(componentIds.Length-1, 1);

            // パラメータ設定
            System.Collections.Hashtable queryParams = new System.Collections.Hashtable
            {
                {"[@ComponentID]", componentIds.ToString()} 
            };
	
            // ロック情報取得
            return this.DBManager.GetServerHandlingComponentLock().selectLockComponentsByComponents(queryParams);
        }

	}
}
