/*
 * Adds process-instance rows for a set of components to a CsvFoundEntity. The process-instance
 * handler is queried batch by batch, and each row is passed to AddProcessInstance with its
 * component's path from mapIDtoPath.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Data;
	using log4net;

	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// [VSDDサーバーMDB]CSV用コンポーネント配下 工程接続検索クラス
	/// </summary>
	///
	/// <remarks>
	/// <para>子コンポーネントの工程接続を検索します。</para>
	/// <para>指定したコンポーネント配下の工程接続を該当コンポーネントの情報(マップ型)に格納します。</para>
	/// <para>作成日:2013/01/15</para>
	/// </remarks>
	///
	internal class ComfillComponentWithProcessInstancesCsv : BaseFunction
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComfillComponentWithProcessInstancesCsv(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// 工程接続情報を取得します。
		/// </summary>
		/// <param name="foundEntities">Entity収集オブジェクト</param>
		/// <param name="IDs">ID集</param>
		/// <param name="mapIDtoPath">パスマップ</param>
		internal void fillComponentWithProcessInstancesCsv(
			CsvFoundEntity foundEntities,
			IList<string> IDs, ref IDictionary<string, string> mapIDtoPath)
		{
			// Null or empty ids raise ArgumentException before any query.
			if (IDs == null || IDs.Count == 0)
				throw new ArgumentException("Id List is NULLorZERO.");

			// One parameter table is reused, and its "[@ComponentID]" entry carries a whole batch
			// string from makeIDListStrSeparate rather than a single id.
			System.Collections.Hashtable dicsPI = new System.Collections.Hashtable();
			List<string> strIdList = DBHandlingUtil.makeIDListStrSeparate(IDs);
			IDbProcessInstance dbPI = this.DBManager.GetServerHandlingProcessInstance();
			foreach (string strId in strIdList)
			{
				dicsPI.Clear();
				dicsPI.Add("[@ComponentID]", strId);

				using (VSDDDataReader sdr = dbPI.fillComponentWithProcessInstancesCsv(dicsPI))
				{
					while (sdr.Read())
					{
						string componentId = sdr.GetString("ComponentID");
						// Every ComponentID the query returns must already have a path in
						// mapIDtoPath; the map is only read here, although it is passed by ref.
						string pathParent = mapIDtoPath[componentId];
						foundEntities.AddProcessInstance(componentId, sdr, pathParent);
					}
				}
			}
		}
	}
}
