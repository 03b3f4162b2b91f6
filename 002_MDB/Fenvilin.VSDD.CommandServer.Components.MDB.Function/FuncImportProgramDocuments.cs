/*
 * Finds one component among those supplied from an import setting by exact ID match. The scan
 * stops at the first component whose ComponentId equals the given ID, so with duplicate IDs the
 * earliest in enumeration order wins. An empty sequence, or one with no match, returns null. The
 * class keeps no state beyond the FuncData handed to its base.
 */
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// インポートするプログラムドキュメントを扱うクラスです。
    /// </summary>
    public class FuncImportProgramDocuments : BaseFunction
    {
        #region Constructors

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能処理のデータストア</param>
        public FuncImportProgramDocuments(FuncData funcData) : base(funcData) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// インポート設定のコンポーネントから、IDが一致するコンポーネントを取得します。
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="components">インポート設定のコンポーネント</param>
        /// <returns>一致するコンポーネント(無い場合は null)</returns>
        public ComponentData GetComponentFromSetting(string componentId, IEnumerable<ComponentData> components)
        {
            foreach (ComponentData component in components)
            {
                // This is ordinal, case-sensitive string equality, so "ABC" does not match "abc";
                // a null componentId matches only a component whose ID is also null.
                if (component.ComponentId == componentId)
                {
                    return component;
                }
            }
            return null;
        }

        #endregion
    }
}
