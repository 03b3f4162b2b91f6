/*
 * Adds the documents owned by a set of components to a FoundEntityMap. It first makes sure every
 * id has a path in mapIDtoPath through CommakeMapIDtoPath. It then queries documents by owner id,
 * batch by batch. Each row goes to GetDocumentEntityOf under a path built from the owner's path
 * plus the document name and type.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;
	using Fenvilin.VSDD.CommandServer.Engine;


	/// <summary>
	/// [VSDDサーバーMDB]コンポーネント配下 ドキュメント検索クラス
	/// </summary>
	///
	/// <remarks>
	/// <para>子コンポーネントのドキュメントを検索します。</para>
	/// <para>指定したコンポーネント配下のドキュメントを該当コンポーネントの情報(マップ型)に格納します。</para>
	/// <para>作成日:  2007/02/06</para>
	/// </remarks>
	///
	internal class ComfillComponentWithDocuments : BaseFunction
	{

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComfillComponentWithDocuments(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// ドキュメント情報を取得します。
		/// </summary>
		/// <param name="commandContext">コマンドのコンテキスト情報</param>
		/// <param name="foundEntities">Entity収集オブジェクト</param>
		/// <param name="IDs">ID集</param>
		/// <param name="mapIDtoPath">パスマップ</param>
		internal void fillComponentWithDocuments(
			CommandContext commandContext,
			FoundEntityMap foundEntities,
			IList<string> IDs, ref IOrderedDictionary mapIDtoPath)
		{
			// Null or empty ids raise ArgumentException before any lookup.
			if (IDs == null || IDs.Count == 0)
			{
				throw new ArgumentException("Id List is NULLorZERO.");
			}

			Function.Common.CommakeMapIDtoPath commakeMapIDtoPath = new Function.Common.CommakeMapIDtoPath(this.FuncData);
			// This must come before the query loop, because owner paths are read from the map and
			// this call fills in ids missing from it; the map is passed by ref, so the additions
			// stay visible to the caller.
			commakeMapIDtoPath.makeMapIDtoPath(commandContext, IDs, ref mapIDtoPath);

			List<string> strs = DBHandlingUtil.makeIDListStrSeparate(IDs);
			IDbDocument dbd = this.DBManager.GetServerHandlingDocument();

			System.Collections.Hashtable dics = new System.Collections.Hashtable();
			foreach (string str in strs)
			{
				dics.Clear();
				// The "[@OwnerID]" parameter carries a whole batch string from
				// makeIDListStrSeparate, not a single id.
				dics.Add("[@OwnerID]", str);
				using (VSDDDataReader sdr = dbd.fillComponentWithDocuments(dics))
				{
					while (sdr.Read())
					{
						string key = sdr.GetString("OwnerID");

						// The as-cast yields null when the stored value is not a string.
						string pathStr = mapIDtoPath[key] as string;
						string docName = sdr.GetString("Name");
						string docType = sdr.GetString("Type");
						// Example: Name "doc" and Type "5" give "doc" + TypeSeparatorChar + "5",
						// which is then combined under the owner's path.
						string pathDoc = docName + vSDDPath.TypeSeparatorChar + docType;
						string path = vSDDPath.Combine(pathStr, pathDoc);
						string objId = sdr.GetString("ObjectID");
						foundEntities.GetDocumentEntityOf(key, objId, sdr, path);
					}
				}
			}
		}
	}
}
