/*
 * Builds a map from each given component ID to the BMF file status-check result that
 * FuncGetBmfFileStatusCheck returns for it. The method is marked Synchronized, so calls on the
 * same instance run one at a time. One checker, created on the same FuncData, is reused for every
 * ID.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections;
using log4net;
using log4net.Core;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// BMFファイルのステータスチェック判定有無取得機能 機能クラス
    /// </summary>
    public class FuncGetBmfFileStatusCheckList : BaseFunction
    {
		/// <summary>
		/// ロガーオブジェクトの取得
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>機能クラス コンストラクタ</summary>
		public FuncGetBmfFileStatusCheckList(FuncData funcData)
			: base(funcData)
		{
		}

        /// <summary>
        /// BMFファイルのステータスチェック判定有無を一括取得(排他制御付き)
        /// </summary>
        /// <param name="ctx">現在のコンテキスト</param>
        /// <param name="componentIDList">Componentコンポーネントのパブリック ID のリスト</param>
        /// <returns>Componentコンポーネントの ID をキーに、Vectorデータのステータスチェックの有（True）/無（False）を値に持つコレクション</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<string, object> GetBmfFileStatusCheckList(CommandContext ctx, IList<string> componentIDList)
        {
            // 1. コンポーネントのリストを引数に持つ、FuncGetBmfFileStatusCheckの呼出し
            // 2. FuncGetBmfFileStatusCheckの戻り値を、コンポーネントIDをキーに格納し戻す

            Dictionary<string, object> bmffileCheckInfo = new Dictionary<string, object>();
            FuncGetBmfFileStatusCheck funcGetBmfFileStatusCheck = new FuncGetBmfFileStatusCheck(this.FuncData);

            // IDs are checked one by one in list order. Because the indexer is used, a duplicate
            // ID keeps its last result instead of throwing. An empty list gives an empty
            // dictionary, and a null list throws in the foreach.
            foreach (var componentID in componentIDList)
            {
                // The checker is called with a null context for each ID.
                bmffileCheckInfo[componentID] = funcGetBmfFileStatusCheck.GetBmfFileStatusCheck(null, componentID);
            }
            return bmffileCheckInfo;
        }
    }
}
