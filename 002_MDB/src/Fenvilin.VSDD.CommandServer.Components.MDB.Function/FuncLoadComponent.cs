/*
 * Loads one component's database row as a column-name-to-value dictionary plus its path. A missing
 * handle is resolved from the path and written back into the key. Only the first row is read, with
 * columns taken by position and named from ComponentsConst.LoadComponentDataNames. When a row
 * exists, its path is looked up, stored in the key and added under Path; otherwise null is
 * returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// <para>指定されたコンポーネントデータを取得する</para>
    /// </summary>
    public class FuncLoadComponent : BaseFunction
    {
        #region コンストラクタ

        /// <summary>
        /// FuncLoadComponent
        /// </summary>
        /// <param name="funcData">The func data.</param>
        public FuncLoadComponent(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        #endregion コンストラクタ

        #region 関数

        #region LoadComponent -- コンポーネント情報を取得する
        /// <summary>
        /// LoadComponent
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="componentKey">格納アイテムパス</param>
        /// <returns>コンポーネント情報(見つからない場合はnull)</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IDictionary<string, object> LoadComponent(CommandContext commandContext, IEntityKey componentKey)
        {
            // A null key is rejected before the try, so no log lines are written for it.
            if (componentKey == null)
            {
                throw new ArgumentNullException("componentKey");
            }
            try
            {
                logger.Debug("Before LoadComponent()");

                IDbComponent model = this.FuncData.DBManager.GetServerHandlingComponent();
                // コンポーネント ID が null の場合、コンポーネント Path より取得
                if (string.IsNullOrEmpty(componentKey.Handle))
                {
                    // Uses the single-argument path lookup; an unresolved path raises
                    // NotFoundIdFromPathException.
                    componentKey.Handle = model.FindComponentId(componentKey.Path);
                    if (string.IsNullOrEmpty(componentKey.Handle))
                    {
                        throw new NotFoundIdFromPathException(componentKey.ToString(), "component is not found.");
                    }
                }

                // Column i is paired with LoadComponentDataNames[i], so the query's column order
                // must match that array, and its length sets how many columns are read.
                int len = ComponentsConst.LoadComponentDataNames.Length;
                bool hasData = false;
                IDictionary<string, object> results = new Dictionary<string, object>(len);

                // パラメタ作成
                Hashtable parameters = new Hashtable();
                // コンポーネントID
                parameters.Add("@componentId", componentKey.Handle);

                // データベースアクセス：コンポーネントの情報取得
                using (VSDDDataReader result = model.LoadComponent(parameters))
                {
                    // Only the first row is read; any further rows are ignored.
                    if (result.Read())
                    {
                        hasData = true;
                        for (int i = 0; i < len; i++)
                        {
                            results.Add(ComponentsConst.LoadComponentDataNames[i], result.GetValue(i));
                        }
                    }
                }

                if (hasData)
                {
                    // The path is looked up from the handle even when the caller supplied one, and
                    // the looked-up value replaces it in the key.
                    componentKey.Path = model.FindComponentPath(componentKey.Handle);
                    results.Add("Path", componentKey.Path);
                    return results;
                }

            }
            finally
            {
                logger.Debug("After LoadComponent()");
            }

            // Reached only when the query returned no row; the finally block has already logged by
            // then.
            return null;
        }
        #endregion LoadComponent -- コンポーネント情報を取得する

        #endregion 関数

        #region プロパティ
        #region logger -- ログ(静的フィールド)
        /// <summary>
        /// ログ(静的フィールド)
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion logger -- ログ(静的フィールド)
        #endregion プロパティ
    }
}
