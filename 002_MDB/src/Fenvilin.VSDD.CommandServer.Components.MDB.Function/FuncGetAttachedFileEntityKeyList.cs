/*
 * Lists a component's attached documents as entity keys. Each key pairs a document ID with a path
 * made by appending "name.type" to the component's element path. Two public entries first resolve
 * the half of the pair the caller lacks: the path from an ID, or the ID from a path. Both then
 * call the private method, which runs one document query keyed by owner ID.
 */
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief コンポーネントに添付されているファイル一覧を取得します。
    * ver.2.2.3.3
    */
    public class FuncGetAttachedFileEntityKeyList : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetAttachedFileEntityKeyList(FuncData funcData) : base(funcData) { }

        /**
        * @brief コンポーネントに添付されているファイル一覧（キー情報）を取得します。
        * @version ver.2.2.3.3
        */
        private IList<IEntityKey> GetAttachedFileEntityKeyList(CommandContext commandContext, string componentId, string componentElementPath) {
            // The document handler runs the attachment query. Without it the call fails with a
            // bare Exception before any list is built.
            IDbDocument objDBCC = FuncData.DBManager.GetServerHandlingDocument();
            if (objDBCC == null) {
                throw new Exception();
            }
            //===============================
            //1-1.Return値InitialSetting
            //===============================
            IList<IEntityKey> list = new List<IEntityKey>();
            //===============================
            //1-2.SelectQueryParam
            //===============================
            var param = new System.Collections.Hashtable { { "@ownerID", componentId } };
            //===============================
            //1-3.Execute
            //===============================
            using (VSDDDataReader dataReader = objDBCC.GetAttachedFileEntityKeyList(param)) {
                // Each row becomes exactly one key, in reader order. A component with no
                // attachments yields an empty list, not null.
                while (dataReader.Read()) {
                    //===============================
                    //2-1.EntityKey Setting
                    //===============================
                    var handle = dataReader.GetString("DocumentID");
                    var name = dataReader.GetString("Name");
                    var type = dataReader.GetString("Type");

                    // For example, element path "A\B" with a document named "spec" of type "pdf"
                    // gives "A\B\spec.pdf".
                    var path = componentElementPath + @"\" + name + "." + type;
                    //===============================
                    //2-2.EntityKey Create
                    //===============================
                    var key = new EntityKey(handle, path);
                    // The handle comes from the DocumentID column, so keys identify documents, not
                    // the owning component.
                    list.Add(key);
                }
            }
            // The caller receives a new list on every call; nothing is cached on the instance.
            return list;
        }

        /**
             * @brief コンポーネントに添付されているファイル一覧（キー情報）を取得します。
             * @version ver.2.2.3.3
             */
        public IList<IEntityKey> GetAttachedFileEntityKeyListByID(CommandContext commandContext, string componentId) {
            // The component handler is needed only to turn the ID into an element path.
            IDbComponent objDBCH = FuncData.DBManager.GetServerHandlingComponent();
            if (objDBCH == null) {
                throw new Exception();
            }
            string strComponentPath = "";

            // Any ID whose length is not exactly 33 gets "c" appended, so a 32-character ID
            // becomes 33 characters. The suffixed ID is used both for the path lookup and as the
            // owner ID in the document query.
            if (componentId.Length != 33) {
                componentId = componentId + "c";
            }

            // The path is not checked. When none is found, each key path starts with a backslash
            // followed directly by "name.type".
            strComponentPath = objDBCH.FindComponentPath(componentId);

            // The commandContext is passed through but the private method does not use it.
            return GetAttachedFileEntityKeyList(commandContext, componentId, strComponentPath);
        }

        public IList<IEntityKey> GetAttachedFileEntityKeyListByPath(CommandContext commandContext, string componentElementPath) {
            //===============================
            //0-1.ComponetrPathをIDに変換する
            //===============================
            string componentId = "";

            // The path is turned into an ID from an empty base key. The ID goes unchecked into the
            // document query, and the caller's path is reused as given when building key paths.
            componentId = FuncData.DBManager.GetServerHandlingComponent()
                .FindComponentId(EntityKey.Empty, componentElementPath, false);


            //===============================
            //0-2.一覧取得実行
            //===============================
            return GetAttachedFileEntityKeyList(commandContext, componentId, componentElementPath);
        }
    }
}
