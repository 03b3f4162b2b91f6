/*
 * Returns the paths of the components that refer to a given component, using the reference query
 * that leaves out the recycle bin. It turns each referring ComponentID row into a path with
 * IDbComponent.FindComponentPath.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Sdd;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncGetReferringPathList : BaseFunction
	{
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="funcData">データストア</param>
		public FuncGetReferringPathList(FuncData funcData) : base(funcData)
		{
		}

		/// <summary>
		/// 参照先ComponentIdから参照元のパス一覧一覧を返す（pathの。server側にあるpath全体に対する、相対path）
		/// </summary>
		/// <param name="ctx">CommandContext</param>
		/// <param name="componentId">参照先コンポーネントID</param>
		/// <returns>List of referring component</returns>
		public IList<string> GetReferringPathList(CommandContext ctx, string componentId)
		{

			// A null ID is rejected with ArgumentException rather than ArgumentNullException.
			if (componentId == null) {
				throw new System.ArgumentException("elementIds Is Null.");
			}

			// The reference table is queried with the real form of the ID.
			string targetComponentId = Component.GetRealId(componentId);

			//参照元PATH格納用
			List<string> resList = new List<string>();

			//読み込みクラス生成 
			IDbComponent dbComp = FuncData.DBManager.GetServerHandlingComponent();
			IDbComponentReference dbComponentReference = FuncData.DBManager.GetServerHandlingComponentReference();

			// One path is added per row, in reader order. Duplicates are kept, and an ID with no
			// referrers yields an empty list, not null.
			using (VSDDDataReader reader = dbComponentReference.SelectByReferenceComponentIDWithOutRecycleBin(targetComponentId))
			{

				//読み込み
				while (reader.Read())
				{

					// Each referring component ID is resolved to its path individually.
					string path = dbComp.FindComponentPath(reader.GetString("ComponentID"));

					resList.Add(path);
				}
			}

			return resList;
		}
	}	
}
