/*
 * Returns component names for a list of IDs, in input order, with an empty string where no name is
 * found. The IDs are quoted and joined into one comma-separated list, and a single
 * GetComponentTitles query runs on it. Rows whose ParentID is "1f" are skipped, and the rest fill
 * an ID-to-name map. The input list is then walked to pick each name.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief IDリストに合致する同名コンポーネントの名称リストを返却します。
    *  id_ IDリスト<br>
    * 戻り値：コンポーネント名称リスト
    */
    public class FuncGetComponentTitles : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //==================================================================================
        // [EXTERNAL]
        //==================================================================================

        /**
        *  IDリストに合致する同名コンポーネントの名称リストを取得するインスタンスを生成します。
        * @param funcData 機能情報を格納するDataStore
        */
        public FuncGetComponentTitles(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// IDリストに合致するコンポーネントの名称リストを取得します。
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="id_">IDリスト</param>
        /// <returns>コンポーネント名称リスト</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<string> GetComponentTitles(CommandContext commandContext, IList<string> id_) {
            logger.Debug("Before GetComponentTitles();");

            //#### ver.2.2.4.3 Add ###
            if (id_ == null) {
                // A null list is rejected here, before the handler is fetched.
                throw new ArgumentNullException("id_");
            }

            IDbComponent objHDBComponent = FuncData.DBManager.GetServerHandlingComponent();
            if (objHDBComponent == null) {
                throw new Exception();
            }

            // An empty list returns an empty result without a query, after the handler has been
            // confirmed present.
            if (id_.Count == 0) {
                return new List<string>();
            }

            //########  Start ３原則対応 ########  [2013/05/21]
            StringBuilder strIDInformation = new StringBuilder();
            foreach (string i in id_) {
                // Each ID is wrapped in single quotes with any inner quote doubled, and null
                // becomes ''. For example, ["a", "o'k"] builds ",'a','o''k'".
                strIDInformation.Append(",'" + (i ?? string.Empty).Replace("'", "''") + "'");
            }

            // Dropping the first character removes the leading comma, giving "'a','o''k'". At
            // least one ID is present at this point, so the string is never empty.
            string strIDList = strIDInformation.ToString().Substring(1);

            try {
                IDictionary<string, string> kyeNameMap = new Dictionary<string, string>();
                using (VSDDDataReader dataReader = objHDBComponent.GetComponentTitles(strIDList)) {
                    while (dataReader.Read()) {
                        // Rows with ParentID exactly "1f" never enter the map, so their IDs come
                        // back as empty strings.
                        if (dataReader.GetString("ParentID").Equals("1f")) {
                            continue;
                        }


                        var key = dataReader.GetString("ComponentID");
                        var name = dataReader.GetString("Name");
                        // Add throws ArgumentException if the query returns the same ComponentID
                        // twice.
                        kyeNameMap.Add(key, name);
                    }

                    IList<string> names = new List<string>();

					// A repeated input ID gets the same name at each position, and a null ID gets
					// "". The result therefore has one entry per input.
					foreach (var key in id_)
					{
                        if (key != null && kyeNameMap.ContainsKey(key))
                        {
                            names.Add(kyeNameMap[key]);
                        }
                        else
                        {
                            names.Add("");
                        }
					}

                    return names;
                }
            }
            finally {
                // The closing debug line is logged even when the query or the map building throws.
                logger.Debug("After GetComponentTitles();");
            }
        }
    }
}
