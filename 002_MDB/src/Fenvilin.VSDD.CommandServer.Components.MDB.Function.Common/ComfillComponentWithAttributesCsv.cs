/*
 * Loads component attributes into a CsvFoundEntity for CSV output in two steps. The first overload
 * queries attributes batch by batch. It creates each component's CSV entry the first time its path
 * is seen and then adds every attribute row to that entry. The second overload goes over the
 * components already collected and passes each non-empty attribute whose key is in the
 * extended-search schema to addAttribute. mapIDtoPath must hold a path for every component id the
 * query returns.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;



	/// <summary>
	/// [VSDDサーバーMDB]CSV用コンポーネント配下 属性検索クラス
	/// </summary>
	///
	/// <remarks>
	/// <para>子コンポーネントの属性を検索します。</para>
	/// <para>指定したコンポーネント配下の属性を該当コンポーネントの情報(マップ型)に格納します。</para>
	/// <para>作成日:  2009/06/18</para>
	/// </remarks>
	///
	internal class ComfillComponentWithAttributesCsv : BaseFunction
	{

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComfillComponentWithAttributesCsv(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// 属性情報を取得します。
		/// </summary>
		/// <param name="csvFoundEntity">Entity収集オブジェクト</param>
		/// <param name="IDs">ID集</param>
		/// <param name="mapIDtoPath">パスマップ</param>
		internal void fillComponentWithAttributesCsv(CsvFoundEntity csvFoundEntity, IList<string> IDs, ref IDictionary<string, string> mapIDtoPath)
		{
			// Null or empty ids raise ArgumentException here, whereas ComGetChildrenByIDs returns
			// an empty result for the same input.
			if (IDs == null || IDs.Count == 0)
			{
				throw new ArgumentException("Id List is NULLorZERO.");
			}

			List<string> strs = DBHandlingUtil.makeIDListStrSeparate(IDs);
			IDbAttribute dba = this.DBManager.GetServerHandlingAttribute();
			if (dba == null)
				throw new Exception();

			// One Hashtable serves all batches; clearing it before each Add keeps the single
			// "[@strIds]" entry from colliding with the previous batch.
			System.Collections.Hashtable dics = new System.Collections.Hashtable();
			foreach (string strIds in strs)
			{
				dics.Clear();
				dics.Add("[@strIds]", strIds);
				using (VSDDDataReader sdr = dba.fillComponentWithAttributesCsv(dics))
				{
					string preId = null;
					string preStrPath = null;
					while (sdr.Read())
					{
						string id = sdr.GetString("ComponentID");
						// The path is looked up only when ComponentID differs from the previous
						// row, so consecutive rows for one component reuse it; the cache starts
						// over for each batch.
						if (preId != id)
						{
							preStrPath = mapIDtoPath[id];
							preId = id;
						}

						// The first row seen for a path creates the component entry from that row,
						// and AddAttribute then runs for every row, including that first one.
						if (!csvFoundEntity.IsInitializedCsv(preStrPath))
						{
							csvFoundEntity.SetCsvComponent(id, sdr, preStrPath);
						}

						csvFoundEntity.AddAttribute(id, sdr, preStrPath);
					}
				}
			}
		}

		/// <summary>
		/// Csv属性取得
		/// </summary>
		internal void fillComponentWithAttributesCsv(CsvFoundEntity csvFoundEntity)
		{
			Function.Common.ComExtendSearch comExtendSearch = new Function.Common.ComExtendSearch(this.FuncData);
			// The schema keys are read once from ComExtendSearch.createSchemaDic before the loop.
			List<string> schemaKeyList = new List<string>(comExtendSearch.createSchemaDic().Keys);
			foreach (KeyValuePair<string, CsvComponent> csvComponentInstanceKeyValue in csvFoundEntity)
			{
				string csvComponentInstanceKey = csvComponentInstanceKeyValue.Key;
				CsvComponent csvComponentInstance = csvComponentInstanceKeyValue.Value;
				foreach (KeyValuePair<string, string> AttributeKeyValue in csvComponentInstance)
				{
					var AttributeKey = AttributeKeyValue.Key;
					var AttributeValue = AttributeKeyValue.Value;
					// Only attributes whose key is in the schema and whose value is non-empty are
					// passed on.
					if (schemaKeyList.Contains(AttributeKey) && !String.IsNullOrEmpty(AttributeValue))
						csvComponentInstance.addAttribute(AttributeKey, AttributeValue);
				}
			}
		}
	}
}
