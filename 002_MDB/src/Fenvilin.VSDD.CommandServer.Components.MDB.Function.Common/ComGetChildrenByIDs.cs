/*
 * Collects the direct child components of a set of component ids and adds the children's paths to
 * a shared id-to-path map. The ids are split by DBHandlingUtil.makeIDListStrSeparate into batch
 * strings, and each batch is queried on its own. Each returned row names its parent through
 * NodeID, and the parent's path must already be in childMapIdToPath, since the child path is built
 * from it. The returned dictionary holds the child ids as keys with null values, so it works as a
 * set with no duplicates.
 */
using System.Collections.Specialized;
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Reflection;
	using System.Text;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;


	/// <summary>
	/// [VSDDサーバーMDB]子コンポーネント本体一覧取得
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2007/09/22</para>
	/// </remarks>
	///
	internal class ComGetChildrenByIDs : BaseFunction
	{
		/// <summary>
		/// ロガー
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComGetChildrenByIDs(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// 子コンポーネント本体一覧を取得します。
		/// </summary>
		/// <param name="IDs">検索しようとするコンポーネントのIDリスト</param>
		/// <param name="childMapIdToPath">コンポーネントIDとパスのマップ</param>
		/// <returns>指定したコンポーネントの子コンポーネントIDリスト</returns>
		///
		internal Dictionary<string, object> GetChildrenByIDs(IList<string> IDs, ref IOrderedDictionary childMapIdToPath)
		{
			Dictionary<string, object> childLists = new Dictionary<string, object>();
			// Null or empty input returns an empty dictionary without touching the database or the
			// map.
			if (IDs == null || IDs.Count == 0)
			{
				return childLists;
			}

			IDbComponentPaths dbcp = this.FuncData.DBManager.GetServerHandlingComponentPaths();
			List<string> strs = DBHandlingUtil.makeIDListStrSeparate(IDs);
			foreach (string str in strs)
			{
				using (VSDDDataReader sdr = dbcp.GetChildrenByIDs(str))
				{
					while (sdr.Read())
					{
						string id = sdr.GetString("LeafID");
						// Rows with an empty LeafID are skipped.
						if (String.IsNullOrEmpty(id) == false)
						{
							string nodeId = sdr.GetString("NodeID");
							// The parent path is read from the map, so every parent id should be
							// in it before this method is called.
							string nodePath = (string)childMapIdToPath[nodeId];
							string compName = sdr.GetString("Name");
							string compType = sdr.GetString("Type");

							// Example: parent path "P", Name "c" and Type "t" give
							// vSDDPath.Combine("P", "c" + TypeSeparatorChar + "t").
							string compPath = vSDDPath.Combine(nodePath, compName + vSDDPath.TypeSeparatorChar + compType);
							// An id already in the map keeps its first path, and an id seen in
							// several rows or batches is added to the result only once.
							if (!childMapIdToPath.Contains(id))
							{
								childMapIdToPath.Add(id, compPath);
							}
							if (!childLists.ContainsKey(id))
							{
								childLists.Add(id, null);
							}
						}
					}
				}
			}

			return childLists;
		}
	}
}
