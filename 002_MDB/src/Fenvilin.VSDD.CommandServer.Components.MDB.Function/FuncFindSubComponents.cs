/*
 * Builds a dictionary from component ID to path for the direct children of one component, and can
 * also add the components it references. The caller gives a path, a handle, or both, and the
 * server component handler fills in whichever is missing. Leading backslashes are then stripped
 * from the path, and each row becomes "path\name.type" keyed by its ID. Child rows from
 * FindSubComponents are added first, then reference rows from the reference handler, all into the
 * same dictionary.
 */
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 指定したコンポーネントのサブコンポーネントのリストを取得する機能を提供します。
    */
    public class FuncFindSubComponents : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        bool isDebug = false;

        //==================================================================================
        // [EXTERNAL]
        //==================================================================================

        /**
        *  指定したコンポーネントのサブコンポーネントのリストを取得機能インスタンスのコンストラクタです。
        * @param funcData 機能情報を格納するDataStoreです。
        */
        public FuncFindSubComponents(FuncData funcData) : base(funcData) { }

        /**
        * @brief 指定したコンポーネントのサブコンポーネントのリストを取得します。
        *  [引数]
        *  strPath : パス<br>
        *  strHandle : ハンドル値<br>
        * \n [戻り値]
        * \n サブコンポーネントリスト<br>
        * \n [例外]
        * \n なし<br>
        *  指定したコンポーネントのサブコンポーネントを取得します。
        */
        public Dictionary<string, string> FindSubComponents(CommandContext ctx, string strPath, string strHandle) {
            // Passes withReference as false, so only the direct-child query runs and no reference
            // rows are read.
            return this.FindSubComponents(ctx, strPath, strHandle, false);
        }

        /**
        * @brief 指定したコンポーネントのサブコンポーネントのリストと参照コンポーネントリストを取得します。
        *  [引数]
        *  strPath : パス<br>
        *  strHandle : ハンドル値<br>
        *  withReference : 参照コンポーネント取得フラグ<br>
        * \n [戻り値]
        * \n サブコンポーネントリスト<br>
        * \n [例外]
        * \n なし<br>
        *  指定したコンポーネントのリストを取得します。
        */
        public Dictionary<string, string> FindSubComponents(CommandContext ctx, string strPath, string strHandle, bool withReference) {
            logger.Debug("Before FindSubComponents");

            // One component handler serves the ID lookup, the path lookup and the child query that
            // follow. A missing handler stops the call with a bare Exception before any argument
            // is examined.
            IDbComponent objDBHC = FuncData.DBManager.GetServerHandlingComponent();
            if (objDBHC == null) {
                throw new Exception();
            }

            Hashtable param = new Hashtable();
            Dictionary<String, String> strKeyMapFilePath = new Dictionary<String, String>();
            List<string> arrKeys = new List<String>();
            Dictionary<string, string> list = new Dictionary<string, string>();

            //=================================================================
            // 引数チェック
            //=================================================================

            if (string.IsNullOrEmpty(strHandle) && string.IsNullOrEmpty(strPath)) {
                // At least one of handle or path must be non-empty, because each lookup below
                // needs the other value as input.
                throw new ArgumentException("componentKey Is Null.");
            }

            // パスの指定の場合は、IDを調べる
            if (string.IsNullOrEmpty(strHandle)) {
                // ルートパスのみ[\\(csv_name)\Components]指定の場合
                strHandle = objDBHC.FindComponentId(EntityKey.Empty, strPath, false);
                // Path-only input: the ID is found from EntityKey.Empty plus the path. An empty
                // result means the path names no component, and the path is put in the exception.
                if (string.IsNullOrEmpty(strHandle)) {
                    throw new NotFoundIdFromPathException(strPath, "component Path is not found.");
                }
            }

            // IDの指定の場合は、パスを調べる
            if (string.IsNullOrEmpty(strPath)) {
                // Handle-only input: the handle is normalised with Component.GetRealId, and that
                // normalised value is also what @componentId is bound to later. When both handle
                // and path are supplied, neither lookup runs and both are used exactly as given.
                strHandle = Component.GetRealId(strHandle);

                strPath = objDBHC.FindComponentPath(strHandle);
                if (string.IsNullOrEmpty(strPath)) {
                    // An empty path for the handle raises the same exception type, but it carries
                    // the handle instead of a path.
                    throw new NotFoundIdFromPathException(strHandle, "component ID is not found.");
                }
            }

            // Every leading backslash is removed, not just one. For example, "\\srv\Components\A"
            // becomes "srv\Components\A", so a child "p" of type "x" gets the path
            // "srv\Components\A\p.x".
            while (strPath.StartsWith("\\")) {
                strPath = strPath.Substring(1);
            }

            StringBuilder sbKeyMapFilePath = new StringBuilder();

            //=================================================================
            // サブコンポーネントの取得
            //=================================================================
            param.Add("@componentId", strHandle);

            // The reader is disposed by the using block even if a row throws. Dictionary.Add
            // throws ArgumentException on a repeated ComponentID, so the query must return each
            // child once.
            using (VSDDDataReader dataReader = objDBHC.FindSubComponents(param)) {
                while (dataReader.Read()) {
                    // Each child's map entry combines its ComponentID, Name and Type columns, with
                    // the stripped parent path as prefix.
                    String compId = dataReader.GetString("ComponentID");
                    String name = dataReader.GetString("Name");
                    String type = dataReader.GetString("Type");

                    // マップへ追加
                    list.Add(compId, strPath + "\\" + name + "." + type);
                }
            }

            //=================================================================
            // 参照コンポーネントの取得
            //=================================================================
            if (withReference) {
                // Reference rows come from a separate handler queried by the same handle. They
                // share the dictionary, so a reference ID that equals a child ID makes Add throw.
                // Their paths are also built under the parent's path, not the referenced
                // component's own location.
                using (VSDDDataReader reader2 = FuncData.DBManager.GetServerHandlingComponentReference().Select(strHandle)) {
                    while (reader2.Read()) {
                        string referenceComponentId = reader2.GetString("ReferenceComponentID");
                        string referenceComponentName = reader2.GetString("ReferenceComponentName");
                        string referenceComponentType = reader2.GetString("ReferenceComponentType");
                        list.Add(referenceComponentId, strPath + @"\" + referenceComponentName + "." + referenceComponentType);
                    }
                }
            }

            logger.Debug("After FindSubComponents");
            // A component with no children and no references yields an empty dictionary, not null.
            return list;
        }
    }
}
