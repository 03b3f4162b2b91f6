/*
 * Returns the component ids of every level under a top-level component id, read row by row from
 * the component handler's selectComponentIdsByTopId query. When keepGUID is true, each row's
 * related id is placed directly after its component id. A missing component handler throws before
 * the input is checked. A null or empty top id then yields an empty list without touching the
 * database. Debug log lines bracket the call.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    /// <summary>
    /// 最上位のコンポーネントIDを条件にコンポーネントの情報を取得する。(SP_SelectComponentIdsByTopId)
    /// </summary>
    internal class ComSelectComponentIdsByTopId : BaseFunction
    {
        /// <summary>
        /// ログ出力用
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// ログ出力
        /// </summary>
        private bool isDebug = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public ComSelectComponentIdsByTopId(FuncData funcData) : base(funcData)
        {
            
        }

        /// <summary>
        /// 最上位のコンポーネントIDを条件にコンポーネントの情報を取得する。<br>
        /// Select component(s) info by top level component id.
        /// </summary>
        /// <param name="topComponentId">最上位のコンポーネントID<br>
        /// Top level component id</param>
        /// <param name="keepGUID">コンポーネントIDとGUIDを保持するフラグ<br>
        /// Flag to keep component ids and guids ( true:keep guid, false:diff guid )</param>
        /// <returns>コンポーネント Id リスト(全階層)<br>
        /// Component ids list(all the hierarchy)
        /// </returns>
        internal List<string> SelectComponentIdsByTopId(string topComponentId, bool keepGUID)
        {
            logger.DebugFormat("Before selectComponentIdsByTopId();");

            // The handler comes from FuncData.DBManager, and the null check on it runs before the
            // top id is looked at.
            IDbComponent comDb = FuncData.DBManager.GetServerHandlingComponent();

            if (comDb == null)
            {
                throw new Exception();
            }

            // This early return happens before the try block, so the "After" debug line is not
            // logged for empty input.
            if (string.IsNullOrEmpty(topComponentId))
            {
                return new List<string>();
            }

            try
            {
                List<string> retComponentIds = new List<string>();

                Hashtable parameters = new Hashtable();
                // The key must match the parameter name the stored query expects.
                parameters.Add("@componentId", topComponentId);

                using (VSDDDataReader reader = comDb.selectComponentIdsByTopId(parameters))
                {

                    string componentID = "";
                    // Ids are added in the order the reader returns them; no duplicates are
                    // removed.
                    while (reader.Read())
                    {
                        componentID = reader.GetString("ComponentID");
                        retComponentIds.Add(componentID);

                        // Example: a row with ComponentID "A" and RelatedID "B" adds "A" then "B"
                        // when keepGUID is true, but only "A" when it is false or when RelatedID
                        // is empty.
                        if (keepGUID)
                        {
                            if (!string.IsNullOrEmpty(reader.GetString("RelatedID")))
                            {
                                retComponentIds.Add(reader.GetString("RelatedID"));
                            }
                        }
                    }
                }
                // The using block has already disposed the reader here, and the finally block logs
                // even when reading throws.
                return retComponentIds;
            }
            finally
            {
                logger.Debug("After selectComponentIdsByTopId();");
            }
        }
    }
}
