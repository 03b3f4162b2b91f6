/*
 * Reads the contents of a named recycle bin. It fills a parameter table, runs the `LoadRecycler`
 * accessor and copies each result row into a dictionary keyed by column name. The rows come back
 * as a list in the order the reader yields them.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.Components;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// ごみ箱情報の取得処理です。
    /// </summary>
    public class FuncLoadRecycler : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ごみ箱情報の取得処理クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="funcData">ファンクションデータ。</param>
        public FuncLoadRecycler(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 指定したごみ箱のコンポーネントを取得します。
        /// </summary>
        /// <param name="commandContext">コマンド コンテキスト。</param>
        /// <param name="recyclerName">ごみ箱名。</param>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public System.Collections.Generic.IList<System.Collections.Generic.IDictionary<string, object>> LoadRecycler(CommandContext commandContext, string recyclerName)
        {
            try
            {
                log.Debug("Before LoadRecycler();");

                System.Collections.Generic.IList<System.Collections.Generic.IDictionary<string, object>> results = new List<System.Collections.Generic.IDictionary<string, object>>();

                // The schema name is the full type name of `Folder` and the attribute is
                // `deletePath`; an empty `@ORDERBYKEY` is passed along as is.
                Hashtable parameters = new Hashtable();
                parameters.Add("@recyclerName", recyclerName);
                parameters.Add("@schemaName", typeof(Folder).FullName);
                parameters.Add("@attributeName", "deletePath");
                parameters.Add("@ORDERBYKEY", "");

                // The accessor is fetched by its handling name and cast to the recycler interface.
                IDbLoadRecycler accessor = DBManager.GetServerHandling("LoadRecycler") as IDbLoadRecycler;

                using (VSDDDataReader reader = accessor.LoadRecycler(parameters))
                {
                    while (reader.Read())
                    {
                        int length = reader.FieldCount;

                        // Sized to the column count. `Add` throws if the reader reports the same
                        // column name twice.
                        IDictionary<string, object> data = new Dictionary<string, object>(length);

                        for (int i = 0; i < length; i++)
                        {
                            data.Add(reader.GetName(i), reader.GetValue(i));
                        }

                        // Assumes each row has `Name` and `Type` columns; those values are written
                        // to the debug log.
                        log.DebugFormat("LoadRecycler {0}.{1}", reader.GetString("Name"), reader.GetString("Type"));

                        results.Add(data);
                    }
                }

                // An empty list, not null, when the bin has no rows.
                return results;
            }
            finally
            {
                log.Debug("After LoadRecycler();");
            }
        }
    }
}
