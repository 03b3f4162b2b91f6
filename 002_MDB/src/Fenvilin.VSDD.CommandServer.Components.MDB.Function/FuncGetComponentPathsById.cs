/*
 * Converts a list of component IDs to component paths one at a time through the component handler.
 * The output stays aligned with the input, index for index.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 引数に指定されたコンポーネント情報(ID)のリストに対応したコンポーネントパスのリストを返します。
    */
    public class FuncGetComponentPathsById : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /**
        * @brief 引数に指定されたコンポーネント情報(ID)のリストに対応したコンポーネントパスのリストを返します。
        * @param funcData 機能情報を格納するDataStore
        */
        public FuncGetComponentPathsById(FuncData funcData) : base(funcData) { }

        
        /// <param name="ctx">コマンドコンテキスト</param>
        /// <param name="elemtentIds">コンポーネントIDリスト</param>
        /// <returns>コンポーネントパスのリスト　存在しない場合はnull</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public IList<string> GetComponentPathsById(CommandContext ctx, IList<string> elemtentIds) {

            // A null list returns null rather than throwing. An empty list passes through and
            // yields an empty list.
            if (elemtentIds == null) {
                return null;
            }

            // The handler is fetched only once the list is known to be non-null; a missing handler
            // raises a bare Exception.
            IDbComponent objDBHC = FuncData.DBManager.GetServerHandlingComponent();
            if (objDBHC == null) {
                throw new Exception();
            }

            IList<String> result = new List<string>();

            // Each input adds exactly one entry, so the output count equals the input count. For
            // example, ["a", "", "b"] with "b" unknown gives [path of a, null, null].
            foreach (string strId in elemtentIds) {
                if (!string.IsNullOrEmpty(strId)) {
                    // IDs are passed to FindComponentPath as given, with no GetRealId
                    // normalisation.
                    string strPath = objDBHC.FindComponentPath(strId);
                    if (!string.IsNullOrEmpty(strPath)) {
                        result.Add(strPath);
                        continue;
                    }
                }
                result.Add(null);       //  見つからなかった場合
            }

            return result;
        }

    }
}
