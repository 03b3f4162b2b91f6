/*
 * Deletes and inserts single attribute rows of a component through the attribute accessor, and
 * refreshes the ExistSYPK attribute for the component linked to a program ID.
 * DeleteInsertExistSYPK finds that component in tool setup and asks whether it has a SYPK
 * document. It then deletes the old attribute before inserting the new value, and the delete
 * always comes first.
 */
using System;
using System.Collections;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Database;

using Fenvilin.VSDD.Components;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Command;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataHandler;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
    /// <summary>
    /// 属性更新クラス
    /// </summary>
    internal class ComUpdateAttribute : BaseFunction {
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ComUpdateAttribute(ファンクションデータ)コンストラクタです。
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        internal ComUpdateAttribute(FuncData funcData) : base(funcData) {
        }

        /// <summary>
        /// 属性の削除
        /// </summary>
        /// <param name="componentID"></param>
        public Boolean DeleteAttribute(string componentID, string schemaName, string attributeName) {
            // The accessor is fetched from DBManager on each call. The parameters identify the row
            // by owner ID, schema name and attribute name.
            IDbAttribute dbAttribute = base.FuncData.DBManager.GetServerHandlingAttribute();
            Hashtable screenInfoHash = new Hashtable() { 
                { "@ownerId", componentID }, 
                { "@schemaName", schemaName },
                { "@attributeName", attributeName } ,
            };
            dbAttribute.DeleteAttribute(screenInfoHash);

            return true;
        }

        /// <summary>
        /// 属性の登録
        /// </summary>
        /// <param name="componentID"></param>
        public Boolean InsertAttribute(string componentID, string schemaName, string attributeName,string value) {
            // Uses the same parameters as the delete, plus @value holding the value as a string.
            IDbAttribute dbAttribute = base.FuncData.DBManager.GetServerHandlingAttribute();

            Hashtable screenInfoHash = new Hashtable() { 
                { "@ownerId", componentID }, 
                { "@value", value },
                { "@schemaName", schemaName },
                { "@attributeName", attributeName } 
            };
            dbAttribute.CreateAttributeInternalInsert(screenInfoHash);

            return true;
        }

        /// <summary>
        /// NC編集受信後のNC編集済みの処理
        /// </summary>
        /// <param name="programID"></param>
        /// <returns></returns>
        public void DeleteInsertExistSYPK(string programID) {
            IDbToolSetup dbToolSetup = FuncData.DBManager.GetServerHandlingToolSetup();

            //ToolSetupのComponentIDを取得
            string ComponentId = dbToolSetup.FindProgramId(programID);
            // A null or empty component ID leaves all attributes unchanged.
            if (!string.IsNullOrEmpty(ComponentId)) {
                bool isExist = dbToolSetup.IsExistSYPKDocument(ComponentId);

                DeleteAttribute(ComponentId, typeof(Component).FullName, "ExistSYPK");
                // bool.ToString stores "True" or "False". The existence check runs before the
                // delete, so the delete does not affect the value it reads.
                InsertAttribute(ComponentId, typeof(Component).FullName, "ExistSYPK", isExist.ToString());
            }
        }
    }
}
