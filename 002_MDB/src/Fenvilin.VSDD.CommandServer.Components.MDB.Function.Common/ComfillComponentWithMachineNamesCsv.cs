/*
 * Collects machine names for components into a CsvFoundEntity from two sources. The first is the
 * machines set in tool setup, read through the part-processing handler. The second is machine
 * names stored as file attribute values, read through the common handler. Both passes use the same
 * id batches and run in that order, tool setup first. Each row's ComponentID must have a path in
 * mapIDtoPath.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Collections;

	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// [VSDDサーバーMDB]コンポーネント機械名検索クラス
	/// </summary>
	///
	/// <remarks>
	/// <para>ツール設定機械名とファイル属性値の機械名を検索し、CSV用コンポーネントのマップ型を返します。</para>
	/// <para>作成日:  2013/01/18</para>
	/// </remarks>
	///
	internal class ComfillComponentWithMachineNamesCsv : BaseFunction
	{
		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComfillComponentWithMachineNamesCsv(FuncData funcData)
			: base(funcData)
		{
		}
		/// <summary>
		/// CSVファイルからツール設定機械名を検索します。
		/// </summary>
		/// <param name="csvFoundEntity"> 検索結果エンティティ</param>
		/// <param name="IDs">検索しようとするコンポーネント構造一覧</param>
		/// <param name="mapIDtoPath">パスマップ</param>
		internal void fillComponentWithMachineNamesCsv(CsvFoundEntity csvFoundEntity, IList<string> IDs, ref IDictionary<string, string> mapIDtoPath)
		{
			// Null or empty ids raise ArgumentException before either pass.
			if (IDs == null || IDs.Count == 0)
				throw new ArgumentException("Id List is NULLorZERO.");

			// The batches are built once and shared by both passes.
			List<string> strs = DBHandlingUtil.makeIDListStrSeparate(IDs);

			{ // ツール名の機械検索処理 //
				IDbPartProcessing dbpp = this.DBManager.GetServerHandlingPartProcessing();
				// Only the part-processing handler is checked for null, with a bare Exception.
				if (dbpp == null)
					throw new Exception();
				// Each pass has its own Hashtable within its block, cleared before every batch so
				// only the current "[@strIds]" value is sent.
				System.Collections.Hashtable dics = new System.Collections.Hashtable();
				foreach (string strIds in strs)
				{
					dics.Clear();
					dics.Add("[@strIds]", strIds);
					using (VSDDDataReader sdr = dbpp.fillComponentWithMachineNamesCsv(dics))
					{
						while (sdr.Read())
						{
							string strID = sdr.GetString("ComponentID");
							string category = sdr.GetString("Category");
							string processType = sdr.GetString("ProcessType");
							string machineName = sdr.GetString("MachineName");
							// Each tool-setup row supplies category, process type and machine
							// name, passed along with the component's id and path.
							csvFoundEntity.AddMachineNamesByToolSetup(strID, mapIDtoPath[strID], sdr, category, processType, machineName);
						}
					}
				}
			}

			{ // ファイル属性の機械名検索処理 //
				IDbCommon dbCommon = this.DBManager.GetServerHandlingCommon();
				System.Collections.Hashtable dics = new System.Collections.Hashtable();
				foreach (string strIds in strs)
				{
					dics.Clear();
					dics.Add("[@strIds]", strIds);
					using (VSDDDataReader sdr = dbCommon.fillComponentWithMachineNamesCsv(dics))
					{
						while (sdr.Read())
						{
							string strID = sdr.GetString("ComponentID");
							string componentsType = sdr.GetString("ComponentsType");
							string documentsType = sdr.GetString("DocumentsType");
							string attributeValue = sdr.GetString("AttributeValue");
							// Each file-attribute row supplies component type, document type and
							// the attribute value holding the machine name.
							csvFoundEntity.AddMachineNamesByFileType(strID, mapIDtoPath[strID], sdr, componentsType, documentsType, attributeValue);
						}
					}
				}
			}
		}
	}
}
