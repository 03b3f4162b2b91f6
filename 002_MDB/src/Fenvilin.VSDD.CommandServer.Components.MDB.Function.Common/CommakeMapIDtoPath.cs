/*
 * Fills an ordered id-to-path map with component paths, looking up only the ids not yet present,
 * so existing entries and their order stay as they are.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Reflection;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Engine;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// [VSDDサーバーMDB]コンポーネントIDとパス作成クラス
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2007/03/06</para>
	/// </remarks>
	///
	internal class CommakeMapIDtoPath : BaseFunction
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
		internal CommakeMapIDtoPath(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		///  マップに未登録のコンポーネントIDについて、パスを取得してマップに追加します。
		/// </summary>
		/// <param name="commandContext">Command Server で処理するコマンドのコンテキスト情報</param>
		/// <param name="IDs">ID集</param>
		/// <param name="mapIDtoPath">コンポーネントのIDとPathのマップ</param>
		///
		internal void makeMapIDtoPath(CommandContext commandContext, IList<string> IDs, ref IOrderedDictionary mapIDtoPath)
		{
			IDbComponent dbc = this.DBManager.GetServerHandlingComponent();

			// IDs must not be null; each id missing from the map costs one FindComponentPath call.
			foreach (string id in IDs)
			{
				// A duplicate id in the list is looked up only once, because the first Add makes
				// later Contains checks true.
				if (!mapIDtoPath.Contains(id))
				{
					string path = dbc.FindComponentPath(id);
					// The path is added exactly as returned, and because the map is passed by ref
					// and changed in place, the caller sees each new entry.
					mapIDtoPath.Add(id, path);
				}
			}
		}
	}
}
