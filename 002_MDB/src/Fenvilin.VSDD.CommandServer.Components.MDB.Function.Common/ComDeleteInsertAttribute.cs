/*
 * Rebuilds a component's Line, Obverse and RotationAngle attributes from the line information that
 * tool setup returns for it. All three attributes are deleted first. Each one is then inserted
 * again only when the line information holds a non-empty value for it, so a missing value leaves
 * that attribute absent. The private helpers pack the owner ID, schema name, attribute name and
 * value into parameter tables for the attribute accessor.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using log4net;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataHandler;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
    /// <summary>
    /// 属性削除追加クラス
    /// </summary>
    internal class ComDeleteInsertAttribute : BaseFunction {
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ComDeleteInsertAttribute(ファンクションデータ)コンストラクタです。
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        internal ComDeleteInsertAttribute(FuncData funcData) : base(funcData) {
        }

        /// <summary>
        /// DeleteInsertAttributeメソッド(属性削除追加)
        /// 
        /// </summary>
        /// <param name="componentID">部品ID</param>
        /// <returns></returns>
        internal Boolean DeleteInsertAttribute(string componentID) {
            IDictionary<string, string> lineInformation = FuncData.DBManager.GetServerHandlingToolSetup().GetLineInformationByComponentID(componentID);

            IDbAttribute cDbAttribute = FuncData.DBManager.GetServerHandlingAttribute();

            // The schema name is the full type name of Component. The deletes run before any
            // insert, so running the method again does not pile up rows.
            DeleteAttribute(cDbAttribute, componentID, typeof(Component).FullName, "Line");
            DeleteAttribute(cDbAttribute, componentID, typeof(Component).FullName, "Obverse");
            DeleteAttribute(cDbAttribute, componentID, typeof(Component).FullName, "RotationAngle");
            // The key must exist and its value must be non-empty. Example: a Line of "" is deleted
            // and not inserted again.
            if (lineInformation.ContainsKey("Line") && !String.IsNullOrEmpty(lineInformation["Line"])) {
                InsertAttribute(cDbAttribute, componentID, typeof(Component).FullName, "Line", lineInformation["Line"]);
            }
            if (lineInformation.ContainsKey("Obverse") && !String.IsNullOrEmpty(lineInformation["Obverse"])) {
                InsertAttribute(cDbAttribute, componentID, typeof(Component).FullName, "Obverse", lineInformation["Obverse"]);
            }
            if (lineInformation.ContainsKey("RotationAngle") && !String.IsNullOrEmpty(lineInformation["RotationAngle"])) {
                InsertAttribute(cDbAttribute, componentID, typeof(Component).FullName, "RotationAngle", lineInformation["RotationAngle"]);
            }

            // Returns true on every path that reaches the end.
            return true;
        }

        /// <summary>
        /// DeleteAttributeメソッド(属性削除)
        /// 
        /// </summary>
        /// <param name="dbAttribute">属性DBアクセス</param>
        /// <param name="componentID">部品ID</param>
        /// <param name="schemaName">スキーマ名</param>
        /// <param name="attributeName">属性名</param>
        /// <returns></returns>
        private Boolean DeleteAttribute(IDbAttribute dbAttribute, string componentID, string schemaName, string attributeName) {
            // The Hashtable keys are the statement parameter names that the attribute accessor
            // receives.
            Hashtable screenInfoHash = new Hashtable() { 
                { "@ownerId", componentID }, 
                { "@schemaName", schemaName },
                { "@attributeName", attributeName } ,
            };
            dbAttribute.DeleteAttribute(screenInfoHash);

            return true;
        }

        /// <summary>
        /// InsertAttributeメソッド(属性追加)
        /// 
        /// </summary>
        /// <param name="dbAttribute">属性DBアクセス</param>
        /// <param name="componentID">部品ID</param>
        /// <param name="schemaName">スキーマ名</param>
        /// <param name="attributeName">属性名</param>
        /// <param name="value">登録情報</param>
        /// <returns></returns>
        private Boolean InsertAttribute(IDbAttribute dbAttribute, string componentID, string schemaName, string attributeName, string value) {
            // Matches the delete parameters, plus @value holding the attribute value as a string.
            Hashtable screenInfoHash = new Hashtable() { 
                { "@ownerId", componentID }, 
                { "@value", value },
                { "@schemaName", schemaName },
                { "@attributeName", attributeName } 
            };
            dbAttribute.CreateAttributeInternalInsert(screenInfoHash);

            return true;
        }
    }
}
