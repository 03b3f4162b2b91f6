/*
 * Reports whether a component exists and whether it sits under the recycler, using one
 * folder-handler query keyed by the component's real id. Both out flags start false and are
 * overwritten as each row is read.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Reflection;
	using System.Text;
	using System.Data;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using System.Collections;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// [VSDDサーバーMDB]指定したコンポーネントが存在及びごみ箱にあるかどうかの判定
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2007/02/23</para>
	/// </remarks>
	///
	internal class ComIsComponentUnderRecycler : BaseFunction
	{
		/// <summary>
		/// ロガー
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComIsComponentUnderRecycler(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// 指定したコンポーネントが存在するか、ごみ箱下にあるかを判定します。
		/// </summary>
		/// <param name="ComponentID">コンポーネントのID</param>
		/// <param name="IsExist">存在するかを返す</param>
		/// <param name="IsUnderRecycler">ごみ箱下であるかを返す</param>
		///
		internal void IsComponentUnderRecycler(string ComponentID, out bool IsExist, out bool IsUnderRecycler)
		{
			// Both flags stay false if the query returns no rows.
			IsExist = false;
			IsUnderRecycler = false;

			// Component.GetRealId converts the incoming id before it becomes the "@compID"
			// parameter.
			string compId = Component.GetRealId(ComponentID);

			System.Collections.Hashtable dics = new System.Collections.Hashtable();
			dics.Clear();
			dics.Add("@compID", compId);

			using (VSDDDataReader sdr = this.DBManager.GetServerHandlingFolder().SelectComponentUnderRecycler(dics))
			{
				// If several rows come back, the last row decides both flags.
				while (sdr.Read())
				{
					string NodeID = sdr.GetString("NodeID");
					// An empty NodeID clears IsExist but leaves IsUnderRecycler as an earlier row
					// set it.
					if (String.IsNullOrEmpty(NodeID))
					{
						IsExist = false;
					}
					else
					{
						IsExist = true;
						// A NodeID equal to "1f", compared without regard to case, sets
						// IsUnderRecycler; any other non-empty value clears it.
						if ("1f".Equals(NodeID, StringComparison.OrdinalIgnoreCase))
						{
							IsUnderRecycler = true;
						}
						else
						{
							IsUnderRecycler = false;
						}
					}
				}
			}
		}
	}
}
