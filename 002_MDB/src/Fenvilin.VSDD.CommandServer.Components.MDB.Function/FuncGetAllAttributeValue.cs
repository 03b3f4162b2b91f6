/*
 * Returns every value stored for one attribute of one object type. Both arguments are passed
 * straight to the server attribute handler, and its list is returned as is.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

//全属性値取得
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 全属性値の取得を行います。
    * ver.2.2.3.2
    */
    public class FuncGetAllAttributeValue : BaseFunction {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetAllAttributeValue(FuncData funcData) : base(funcData) { }

        /**
        * @brief 属性方法を直接呼び出します。
        * @param ctx コマンドコンテキスト
        * @param objectType
        * @param attibuteName 属性方法名
        * @return リスト
        * ver.2.2.3.2
        */
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public IList<string> GetAllAttributeValue(CommandContext ctx, string objectType, string attibuteName) {
            IList<string> list = new List<string>();
            // MethodImplOptions.Synchronized locks this instance for the whole call, so concurrent
            // callers sharing one instance wait here. The context argument is not used.
            IDbAttribute idbAttribute = DBManager.GetServerHandlingAttribute();
            return idbAttribute.GetAllAttributeValue(objectType, attibuteName);
        }

    }
}
