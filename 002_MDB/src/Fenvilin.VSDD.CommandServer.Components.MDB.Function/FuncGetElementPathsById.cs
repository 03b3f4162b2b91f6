/*
 * Maps element IDs to component paths one for one. Each ID is normalised with Component.GetRealId,
 * and any path not found is replaced by an empty string. The result therefore always has the
 * input's length and contains no nulls.
 */
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
          * @brief 機能インスタンスです。
          * <br>概要 ： エレメントIdのリストからエレメントパスのリストを帰します。
          */
    public class FuncGetElementPathsById : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetElementPathsById(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elementIds"></param>
        /// <returns>
        /// result[0] エレメントIdのリストに対応するエレメントパスのリスト
        /// 対応するパスが見つからない場合、戻り値のパスは空文字列になる。
        /// </returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public IList<string> GetElementPathsById(CommandContext ctx, IList<string> elementIds) {

            //#### ver.2.2.3.3 Add ###
            if (elementIds == null) {
                // A null list raises ArgumentException rather than ArgumentNullException; an empty
                // list yields an empty result.
                throw new ArgumentException("elementIds Is Null.");
            }


            IDbComponent objCH = FuncData.DBManager.GetServerHandlingComponent();
            List<string> result = new List<String>();

            foreach (string elementId in elementIds) {

                string path = null;
                // Each ID is normalised before lookup, so the input may use either ID form that
                // GetRealId accepts.
                string realId = Component.GetRealId(elementId);

                //#### ver.2.2.3.3 Changed ###
                //3原則対応
                path = objCH.FindComponentPath(realId);

                // Both null and empty lookups become "". For example, ["x", "y"] with "y" unknown
                // gives [path of x, ""].
                if (String.IsNullOrEmpty(path)) {

                    // ver.2.2.4.3 Changed ###
                    path = string.Empty;
                }
                result.Add(path);
            }

            // Synchronized on the instance, so concurrent callers sharing one instance run this
            // loop one at a time.
            return result;
        }
    }
}
