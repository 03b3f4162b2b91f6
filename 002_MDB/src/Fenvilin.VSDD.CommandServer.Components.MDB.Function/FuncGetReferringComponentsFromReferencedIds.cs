/*
 * Maps each referenced component ID to the components that refer to it. For each input ID it
 * queries the component-reference table through IDbComponentReference and gathers the referring
 * ComponentID values. When withOutRecycleFlg is true it uses the query variant without the recycle
 * bin. It loads the gathered IDs with FuncLoadComponentsById and stores the result under the
 * public form of the referenced ID. Overloads with a CommandContext ignore it, and those without
 * the flag pass false.
 */
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// 参照先コンポーネント一覧からコンポーネント一覧（参照元）取得（ServiceContext）
	/// </summary>
	public class FuncGetReferringComponentsFromReferencedIds : BaseFunction
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="funcData">データストア</param>
		public FuncGetReferringComponentsFromReferencedIds(FuncData funcData) : base(funcData)
		{
		}

		/// <summary>
		/// 参照先コンポーネント一覧からコンポーネント一覧（参照元）を取得（TranMain.exeインスタンスからの呼出しが対象）
		/// </summary>
		/// <param name="dmy">FormManipulate.exeの実行を判別するためのダミー引数</param>
		/// <param name="referencedComponentIds">参照先コンポーネント一覧</param>
		/// <returns>List of referring component</returns>
		public IDictionary<string,IList<Component>> GetReferringComponentsFromReferencedIds(CommandContext dmy, IList<string> referencedComponentIds)
		{
            // dmy is not used; forwards with withOutRecycleFlg false.
            return GetReferringComponentsFromReferencedIds(referencedComponentIds, false);
        }

        /// <summary>
        /// 参照先コンポーネント一覧からコンポーネント一覧（参照元）を取得（TranMain.exeインスタンスからの呼出しが対象）
        /// </summary>
        /// <param name="dmy">FormManipulate.exeの実行を判別するためのダミー引数</param>
        /// <param name="referencedComponentIds">参照先コンポーネント一覧</param>
        /// <param name="withOutRecycleFlg">削除済みを結果から除外する場合はtrue</param>
        /// <returns>List of referring component</returns>
        public IDictionary<string, IList<Component>> GetReferringComponentsFromReferencedIds(CommandContext dmy, IList<string> referencedComponentIds, bool withOutRecycleFlg)
        {
            // dmy is not used; the flag is forwarded unchanged.
            return GetReferringComponentsFromReferencedIds(referencedComponentIds, withOutRecycleFlg);
        }

		/// <summary>
		/// 参照先コンポーネント一覧からコンポーネント一覧（参照元）を取得（FormManipulate.exe及びTranMain.exeインスタンスからの呼出しが対象）
		/// </summary>
		/// <param name="referencedComponentIds">参照先コンポーネント一覧（削除済みを含む）</param>
		/// <returns>List of referring component</returns>
		public IDictionary<string, IList<Component>> GetReferringComponentsFromReferencedIds(IList<string> referencedComponentIds)
		{
            // Forwards with withOutRecycleFlg false.
            return GetReferringComponentsFromReferencedIds(referencedComponentIds, false);
        }

        /// <summary>
        /// 参照先コンポーネント一覧からコンポーネント一覧（参照元）を取得（FormManipulate.exe及びTranMain.exeインスタンスからの呼出しが対象）
        /// </summary>
        /// <param name="referencedComponentIds">参照先コンポーネント一覧</param>
        /// <param name="withOutRecycleFlg">削除済みを結果から除外する場合はtrue</param>
        /// <returns>List of referring component</returns>
        public IDictionary<string, IList<Component>> GetReferringComponentsFromReferencedIds(IList<string> referencedComponentIds, bool withOutRecycleFlg)
        {
            // コンポーネント参照先ServerHandlingComponentReference取得
            IDbComponentReference idxComponentReference = FuncData.DBManager.GetServerHandlingComponentReference();

            // 参照先からコンポーネントを取得するのに使うメソッド
            FuncLoadComponentsById funcLoadComponentsById = new FuncLoadComponentsById(FuncData);

            // 参照先コンポーネント一覧のコンポーネントをすべて読み込む
            // 引数が複数の場合は、引数分のLOADを行い
            // 参照先のIDをKeyとしてそのIDを参照しているコンポーネント一覧を返す
            IDictionary<string, IList<Component>> resultComponentListContainer = null;
            // Each ID costs one query and one load. An empty input list leaves the container null,
            // so null is returned instead of an empty dictionary, and a null list throws when
            // enumerated.
            foreach (string referencedComponentId in referencedComponentIds)
            {
                // 参照元を検索
                IList<string> referringComponentIds = null;
                // The ID is normalised with GetRealId before querying, and the flag only chooses
                // which query runs. The using block disposes the reader before the load below
                // starts.
                using (VSDDDataReader reader = (withOutRecycleFlg.Equals(true)) ? idxComponentReference.SelectByReferenceComponentIDWithOutRecycleBin(Component.GetRealId(referencedComponentId)) : idxComponentReference.SelectByReferenceComponentID(Component.GetRealId(referencedComponentId)))
                {
                    while (reader.Read())
                    {
                        // コンポーネントIDを取得
                        string strComponentId = reader.GetString("ComponentID");
                        // Created on the first row only, so an ID with no referrers keeps a null
                        // list.
                        if (referringComponentIds == null)
                        {
                            referringComponentIds = new List<string>();
                        }
                        referringComponentIds.Add(strComponentId);
                    }
                }

                // 取得したコンポーネント一覧を容器に格納
                if (resultComponentListContainer == null)
                {
                    // Created on the first pass, so any non-empty input returns a dictionary even
                    // when nothing is referenced.
                    resultComponentListContainer = new Dictionary<string, IList<Component>>();
                }

                // 取り出し
                if (referringComponentIds != null)
                {
                    // 取り出し
                    IList<Component> resultComponentList = funcLoadComponentsById.LoadComponentsById(null, referringComponentIds);

                    // Keys are public IDs. Dictionary.Add throws ArgumentException if two inputs
                    // map to the same public ID, for example the same ID listed twice.
                    resultComponentListContainer.Add(Component.GetPublicId(referencedComponentId), resultComponentList);
                }
                else
                {
                    // A null value marks an ID with no referrers;
                    // FuncGetReferredComponentsInFolder skips such entries.
                    resultComponentListContainer.Add(Component.GetPublicId(referencedComponentId), null);
                }
            }
            // Holds one entry per input ID, in input order, or null for an empty input.
            return resultComponentListContainer;
        }
	}
}
