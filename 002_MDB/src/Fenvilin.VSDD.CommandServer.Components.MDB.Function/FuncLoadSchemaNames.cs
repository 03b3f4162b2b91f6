/*
 * Returns the schema names that match a given type name by passing it to the schema accessor's
 * `LoadSchemaNames` query.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using System.Collections;
    using System.Collections.Generic;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// <para>スキーマ名一覧の取得処理クラスです。</para>
    /// </summary>
    public class FuncLoadSchemaNames : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// <para>スキーマ名一覧の取得処理クラスのインスタンスを初期化します。</para>
        /// </summary>
        /// <param name="funcData">ファンクションデータ。</param>
        public FuncLoadSchemaNames(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// <para>スキーマ名の一覧を取得します。</para>
        /// </summary>
        /// <param name="commandContext">コマンド コンテキスト。</param>
        /// <param name="type">型名。</param>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public IList<string> LoadSchemaNames(CommandContext commandContext, string type)
        {
            IList<string> results = null;

            try
            {
                log.Debug("Before LoadSchemaNames();");

                Hashtable parameters = new Hashtable();

                // The caller's `type` string becomes the only query parameter, `@schemaName`.
                parameters.Add("@schemaName", type);

                results = (this.DBManager.GetServerHandling("Schemas") as IDbSchemas).LoadSchemaNames(parameters);
            }
            finally
            {
                log.Debug("After LoadSchemaNames();");
            }

            // Returns the accessor's list directly. An exception thrown by the accessor propagates
            // after the exit log, and nothing is returned.
            return results;
        }
    }
}
