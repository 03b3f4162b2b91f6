/*
 * Finds the paths of components that use a given SDD parts name, taken from the rows returned by
 * SelectTargetPartsIntegratedSDD. Subcomponent rows are skipped unless withSubComponent is set.
 * Each path appears once, in the order first seen.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// 部品表からSDD部品名を使用しているコンポーネントを探します。
	/// </summary>
	public class FuncGetTargetPartsIntegratedSDD : BaseFunction
	{
#region メンバー変数

		/// <summary>
		/// Log4net用
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

#endregion

#region コンストラクタ/デストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="funcData">データストア</param>
		public FuncGetTargetPartsIntegratedSDD(FuncData funcData) : base(funcData)
		{
		}

		/// <summary>
		/// 対象コンポーネントに使われているか調べます。
		/// TranMain.exeインスタンスからの呼出しが対象
		/// </summary>
		/// <param name="commandContext">ダミー引数</param>
		/// <param name="sddPartsName">対象SDD部品名</param>
		/// <param name="withSubComponent">サブコンポーネントを含めるかどうか</param>
		public List<string> GetTargetPartsIntegratedSDD(CommandContext commandContext, string sddPartsName, bool withSubComponent)
		{
			// Returned empty, never null, when no row matches.
			List<string> res = new List<string>();

			// DBManager comes from BaseFunction.
			Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.IDbComponent db = this.DBManager.GetServerHandlingComponent();	
			
			using (VSDDDataReader reader = db.SelectTargetPartsIntegratedSDD(sddPartsName, true)) {
				while (reader.Read()) {
					string componentID = reader.GetString("ComponentID");
					string parentID = reader.GetString("ParentID");

					// A row counts as a subcomponent when its ParentID ends with 'c'; a ParentID
					// of "P01c" is one, while "P01" is not.
					bool isSubcomponent = (parentID[parentID.Length - 1]=='c');
					// With withSubComponent false, subcomponent rows are dropped, and only
					// top-level components contribute paths.
					if (withSubComponent || !isSubcomponent) {
						// Rows with an empty or null ComponentID are ignored, so no path lookup
						// runs for them.
						if (!string.IsNullOrEmpty(componentID)) {
							string path = db.FindComponentPath(componentID);
							// List.Contains keeps the result free of duplicate paths, keeping the
							// first occurrence's position.
							if (!res.Contains(path)) {
								res.Add(path);
							}
						}
					}
				}
			}

			return res;
		}
#endregion
	}
}
