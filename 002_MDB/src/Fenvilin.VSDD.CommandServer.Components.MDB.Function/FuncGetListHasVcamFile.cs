/*
 * Reports, for each given component ID, whether a VCAM document is registered for it. Every ID is
 * first set to false, and the real IDs are split into ID strings. Each non-empty string is queried
 * through the document handler's SelectVcamInfo. Every OWNERID returned is converted back to a
 * public ID and set to true. The method is marked Synchronized, so calls on the same instance run
 * one at a time.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;

using log4net;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>VCAMファイルの有無を返す機能クラス</summary>
    public class FuncGetListHasVcamFile : BaseFunction
    {
        /// <summary>
        /// ロガーオブジェクトの取得
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>機能クラス コンストラクタ</summary>
        public FuncGetListHasVcamFile(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>コンポーネントが示す部品に対しVCAMファイルが登録されているかを調べ、結果を返す</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<string, object> GetListHasVcamFile(CommandContext ctx, IList<string> componentIDList)
        {
            IDbDocument dbDocument = this.FuncData.DBManager.GetServerHandlingDocument();

            Dictionary<string,object> results = new Dictionary<string, object>();

            List<string> componentsList = new List<string>();

            foreach(string componentID in componentIDList){
                // Seeding false means an ID with no VCAM row comes back false rather than missing.
                results[componentID] = false;
                componentsList.Add(Component.GetRealId(componentID));
            }

            //SQL文字数制限対策
            foreach (var theIdList in DBHandlingUtil.makeIDListStrSeparate(componentsList))
            {
                // An empty ID string is skipped, so no query is sent for it.
                if (string.IsNullOrEmpty(theIdList))
                {
                    continue;
                }

                using (VSDDDataReader reader = dbDocument.SelectVcamInfo(theIdList))
                {
                    while (reader.Read())
                    {
                        string componentId = Component.GetPublicId(reader.GetString("OWNERID"));
                        // Set through the indexer, so a returned owner that was not in the input
                        // is added as a new true entry instead of throwing.
                        results[componentId] = true;
                    }
                }
            }

            return results;
        }
    }
}
