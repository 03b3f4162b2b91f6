/*
 * Returns all schema type names from the database through the `Schemas` accessor. The query takes
 * no parameters.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using System.Collections.Generic;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// <para>スキーマ名の一覧取得処理クラスです。</para>
    /// </summary>
    public class FuncLoadSchemaTypes : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// <para>スキーマ名の一覧取得処理クラスのインスタンスを初期化します。</para>
        /// </summary>
        /// <param name="funcData">ファンクションデータ。</param>
        public FuncLoadSchemaTypes(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// <para>データベースにあるすべてのスキーマ名を取得します。</para>
        /// </summary>
        /// <param name="commandContext">コマンド コンテキスト。</param>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public IList<string> LoadSchemaTypes(CommandContext commandContext)
        {
            IList<string> results = null;

            try
            {
                log.Debug("Before LoadSchemaTypes();");

                // The same `Schemas` handling name as the schema-name query, cast to `IDbSchemas`.
                results = (this.DBManager.GetServerHandling("Schemas") as IDbSchemas).LoadSchemaTypes();
            }
            finally
            {
                log.Debug("After LoadSchemaTypes();");
            }

            // The accessor's list is handed back unchanged; errors propagate after the `finally`
            // has logged.
            return results;
        }
    }
}
