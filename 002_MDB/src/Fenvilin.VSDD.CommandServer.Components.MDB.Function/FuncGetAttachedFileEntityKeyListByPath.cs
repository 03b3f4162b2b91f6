/*
 * Lists attached documents for a component given by element path. The path becomes a component ID
 * through the component handler, and both are handed to ComGetAttachedFileEntityKeyList.
 */
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief コンポーネントに添付されているファイル一覧をエレメントパス指定で取得を行います。
    * ver.2.2.3.3
    */
    public class FuncGetAttachedFileEntityKeyListByPath : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetAttachedFileEntityKeyListByPath(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// 添付ファイルのキー情報を取得を行います。
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentElementPath">コンポーネントのエレメントパス</param>
        /// <returns></returns>
        public IList<IEntityKey> GetAttachedFileEntityKeyListByPath(CommandContext commandContext, string componentElementPath) {
            //===============================
            //0-1.ComponetrPathをIDに変換する
            //===============================
            string componentId = "";

            // The ID is resolved from an empty base key and passed on without a not-found check.
            componentId = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, componentElementPath, false);

            //===============================
            //0-2.common実行
            //===============================
            ComGetAttachedFileEntityKeyList comGetAttachedFileEntityKeyList = new ComGetAttachedFileEntityKeyList(FuncData);
            // The caller's path is used unchanged as the prefix of every document key's path.
            return comGetAttachedFileEntityKeyList.GetAttachedFileEntityKeyList(componentId, componentElementPath);
        }

    }
}
