/*
 * Updates one named attribute on a folder, component or document, then refreshes the owner key and
 * the parent's last-write time. An empty or null value is treated as a delete and routed to
 * FuncDeleteAttribute. Otherwise ComFindObjectIds resolves the ids, and the schema name is the
 * full name of the matching type. The update goes to the attribute handler, and only when it
 * reports changed rows does the method complete the key and call the matching ComUpdateParent
 * helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Constants;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Runtime.CompilerServices;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// フォルダに付けられている属性を更新する。
    /// </summary>
    public class FuncUpdateAttribute : BaseFunction
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncUpdateAttribute(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// IElementを識別するキーから、属性を更新する。
        /// 属性を更新できたら、<code>true</code>を返す。
        /// </summary>
        /// <param name="elementKey">Elementを識別するキー</param>
        /// <returns>更新した結果</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UpdateAttribute(CommandContext commandContext, IEntityKey elementKey, string objectType,
            string attributeName, string attributeValue)
        {
            // Null and empty values both delete the attribute, so in that case the result comes
            // from DeleteAttribute and no update is attempted.
            if (attributeValue == null || attributeValue.Length == 0)
            {
                //属性値が無い場合は属性を削除する。
                FuncDeleteAttribute funcDeleteAttribute = new FuncDeleteAttribute(FuncData);
                return funcDeleteAttribute.DeleteAttribute(commandContext,elementKey, objectType, attributeName);
            }

            int result = 0;
            try
            {

                log.Debug("Before UpdateAttribute();");
                //IElementに付けられている属性を更新する
                ComFindObjectIds comFindObjectIds = new ComFindObjectIds(FuncData);
                // idMap is keyed by object type name. The objectType entry is the owner id used
                // below, and the Folder and Component entries, when present, are passed to the
                // parent-update helpers.
                IDictionary<string, string> idMap = comFindObjectIds.FindObjectIds(elementKey, objectType);
                Type type = null;
                // Only Folder, Component and Document are accepted; any other type throws
                // ArgumentException after the id lookup has already run.
                if ("Folder".Equals(objectType))
                {
                    type = typeof(Folder);
                }
                else if ("Component".Equals(objectType))
                {
                    type = typeof(Component);
                }
                else if ("Document".Equals(objectType))
                {
                    type = typeof(Document);
                }
                else
                {
                    throw new ArgumentException("objectType");
                }

                // The type's full name fills @schemaName in the update condition.
                string schemaName = type.FullName;
                Hashtable condition = new Hashtable()
                {
                    {"@value", attributeValue},
                    {"@ownerId", idMap[objectType]},
                    {"@schemaName", schemaName},
                    {"@attributeName", attributeName}
                };
                // result is the count reported by the handler. Any positive count triggers the key
                // and timestamp updates below, but only exactly 1 makes the method return true.
                result = this.DBManager.GetServerHandlingAttribute().UpdateAttribute(condition);
                if (result > 0)
                {
                    string elementId = idMap[objectType];
                    // The resolved id is written back onto the key so the caller receives it.
                    elementKey.Handle = elementId;
                    if (objectType.Equals("Folder"))// フォルダの場合
                    {
                        // A path already present on the key is kept; only a missing path is looked
                        // up.
                        if (elementKey.Path == null)
                        {
                            IDbFolder folderDBHandling = this.DBManager.GetServerHandlingFolder();
                            elementKey.Path = folderDBHandling.FindFolderPath(elementId);
                        }

                        // 親フォルダの最終更新日時更新
                        ComUpdateParentFolderLastWriteTime comUpdateParentLastWriteTime = new ComUpdateParentFolderLastWriteTime(FuncData);
                        comUpdateParentLastWriteTime.UpdateParentFolderLastWriteTime(elementKey);
                    }
                    else if (objectType.Equals("Component"))// コンポーネントの場合
                    {
                        // folderId stays null when idMap has no Folder entry, and the
                        // parent-update helper receives it that way.
                        string folderId = null;
                        if (idMap.ContainsKey("Folder"))
                        {
                            folderId = idMap["Folder"];
                        }
                        if (elementKey.Path == null)
                        {
                            IDbComponent componentDBHandling = DBManager.GetServerHandlingComponent();
                            elementKey.Path = componentDBHandling.FindComponentPath(elementId);
                        }

                        // 親コンポーネントの最終更新日時更新
                        ComUpdateParentComponentLastWriteTime comUpdateParentLastWriteTime = new ComUpdateParentComponentLastWriteTime(FuncData);
                        comUpdateParentLastWriteTime.UpdateParentComponentLastWriteTime(folderId, elementKey);
                    }
                    else // 図書の場合
                    {
                        // folderId and componentId each stay null when idMap lacks that entry.
                        string folderId = null;
                        if (idMap.ContainsKey("Folder"))
                        {
                            folderId = idMap["Folder"];
                        }
                        string componentId = null;
                        if (idMap.ContainsKey("Component"))
                        {
                            componentId = idMap["Component"];
                        }
                        if (elementKey.Path == null)
                        {
                            IDbDocument documentDBHandling = DBManager.GetServerHandlingDocument();
                            elementKey.Path = documentDBHandling.FindDocumentPath(elementId);
                        }

                        // 親図書の最終更新日時更新
                        ComUpdateParentDocumenttLastWriteTime comUpdateParentLastWriteTime = new ComUpdateParentDocumenttLastWriteTime(FuncData);
                        comUpdateParentLastWriteTime.UpdateParentDocumenttLastWriteTime(folderId, componentId, elementKey);
                    }
                }
            }
            finally
            {
                log.Debug("After UpdateAttribute();");
            }
            // Returns true only for exactly one updated row; 0 or any count above 1 gives false.
            return result == 1;
        }
    }
}
