/*
 * Returns the child component types of one component by passing its id to the component handler
 * from the DBManager; when no id is given, it is first looked up from the element path.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Reflection;
	using System.Collections.Generic;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Engine;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

	/// <summary>
	/// [VSDDサーバーMDB]指定コンポーネントの子コンポーネントの種別を取得
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2009/01/16</para>
	/// </remarks>
	///
	internal class ComGetSubComponentTypes : BaseFunction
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
		internal ComGetSubComponentTypes(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// 指定コンポーネントの子コンポーネントの種別を取得
		/// </summary>
		/// <param name="ctx">コマンドのコンテキスト情報</param>
		/// <param name="strID">コンポーネントID</param>
		/// <param name="strElementPath">コンポーネントパス</param>
		/// <returns>子コンポーネントの種別リスト</returns>
		public System.Collections.Generic.List<String> GetSubComponentTypes(CommandContext ctx, string strID, string strElementPath)
		{
			// The id is looked up from strElementPath with EntityKey.Empty as the scope key and
			// false as the third argument.
			if (String.IsNullOrEmpty(strID))
			{
				strID = this.FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, strElementPath, false);
			}
			// Whatever id the lookup produced, including an empty one, is passed straight on to
			// GetSubComponentTypes.
			return this.DBManager.GetServerHandlingComponent().GetSubComponentTypes(strID);
		}
	}
}
