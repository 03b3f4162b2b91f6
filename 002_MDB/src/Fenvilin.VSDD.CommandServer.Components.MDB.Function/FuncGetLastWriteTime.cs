/*
 * Returns a component's last write time as the string produced by the component handler. It takes
 * an EntityKey that carries a handle, a path, or both. When the handle is missing, it is looked up
 * from the path and stored back into the caller's key. The query then runs with the handle bound
 * to @ComponentID.
 */
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief Entityのlastwritetimeを取得する機能を提供します。
    */
    public class FuncGetLastWriteTime : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

        //==================================================================================
        // [EXTERNAL]
        //==================================================================================
        /**
        *  指定Elementオブジェクトの最終更新日時を取得する機能インスタンスを生成します。
        * @param funcData 機能情報を格納するDataStore
        * @version   ver2.2.3.2
        */
        public FuncGetLastWriteTime(FuncData funcData) : base(funcData) { }


        /// <summary>
        /// 指定Elementオブジェクトの最終更新日時を取得します。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public String GetLastWriteTime(CommandContext ctx, EntityKey key) {

            if (key == null) {
                // A null key is rejected before the handler is fetched.
                throw new ArgumentNullException("key");
            }

            IDbComponent objHDBComponent = FuncData.DBManager.GetServerHandlingComponent();
            DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

            //// Ver2.1.3.0 2014-02-05 ComponentIDのパフォーマンス変更(追加)
            if (key.Handle == null) {
                // Only a null handle triggers the lookup; an empty-string handle is used as is.
                // The found ID is written into the caller's key, so later calls with the same key
                // skip the lookup.
                key.Handle = objHDBComponent.FindComponentId(EntityKey.Empty, key.Path, false);
                if (key.Handle == null) {
                    // Only a null result raises the exception; an empty string returned by the
                    // lookup goes on to the query.
                    throw new NotFoundIdFromPathException(key.ToString(), "Path not found.");
                }
            }

            // パラメーター設定
            Hashtable param = new Hashtable();
            // The handle is bound to the @ComponentID parameter that the handler's
            // GetLastWriteTime query takes.
            param.Add("@ComponentID", key.Handle);

            // Ver2.1.3.0 2014-02-05 ComponentIDのパフォーマンス変更(変更)
            return objHDBComponent.GetLastWriteTime(param);
        }

    }
}
