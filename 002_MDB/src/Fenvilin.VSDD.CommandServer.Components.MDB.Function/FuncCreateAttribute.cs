/*
 * Adds a named attribute value to a folder, component or document record and then refreshes
 * last-write times on the owning hierarchy. CreateAttribute is the synchronized entry point and
 * forwards to CreateAttributeInternal with both flags set. The internal method resolves the owner
 * ids through ComFindObjectIds and uses the full class name of Folder, Component or Document as
 * the schema name. It then inserts one attribute row. When the insert does not report exactly one
 * row, a schema lookup decides which exception is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer
{
  namespace Components.MDB.Function
  {
    public class FuncCreateAttribute : BaseFunction
    {
      private bool isDebug = false;

      public FuncCreateAttribute(FuncData funcData)
        : base(funcData)
      {
      }

      /// <summary>
      /// Creates the attribute.
      /// </summary>
      /// <param name="commandContext">The command context.</param>
      /// <param name="elementKey">The element key.</param>
      /// <param name="objectType">Type of the object.</param>
      /// <param name="attributeName">Name of the attribute.</param>
      /// <param name="attributeValue">The attribute value.</param>
      /// <exception cref="Fenvilin.VSDD.Components.AttributeNotInSchemaException"></exception>
      /// <exception cref="System.ApplicationException">CreateAttribute ERROR OwnerID: + ownerId + attributeName + attributeValue</exception>
      /// <exception cref="System.ArgumentException">objectType</exception>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public void CreateAttribute(CommandContext commandContext, IEntityKey elementKey,
        string objectType, string attributeName, string attributeValue)
      {
        // Both flags are passed as true, so every public call also updates last-write times.
        CreateAttributeInternal(elementKey, objectType,
          attributeName, attributeValue,
          true, true);
      }

      /// <summary>
      /// Callers in the same assembly can pass updateLastWrite as false to store the value without
      /// touching any last-write time.
      /// </summary>
      internal void CreateAttributeInternal(IEntityKey elementKey,
        string objectType, string attributeName, string attributeValue,
        bool notify, bool updateLastWrite)
      {
        try
        {
          logger.Debug("Before CreateAttribute();");

          {
            // Without an attribute accessor a bare Exception is thrown before any id lookup or
            // write.
            IDbAttribute dbAttribute = FuncData.DBManager.GetServerHandlingAttribute();
            if (dbAttribute == null)
            {
              throw new System.Exception();
            }

            ComFindObjectIds find;
            find = new ComFindObjectIds(FuncData);
            // The returned map is keyed by "Folder", "Component" and "Document"; the entry whose
            // key equals objectType is the attribute owner.
            IDictionary<string, string> ids = find.FindObjectIds(elementKey, objectType);
            Type type = null;
            // The comparison is exact and case-sensitive, so "folder" falls through to the
            // ArgumentException.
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
            // Attributes are grouped per object kind by the full type name, so a folder attribute
            // and a document attribute with the same name belong to different schemas.
            String schemaName = type.FullName;
            Hashtable para;
            para = new Hashtable();
            para["@ownerId"] = ids[objectType];
            para["@value"] = attributeValue;
            para["@schemaName"] = schemaName;
            para["@attributeName"] = attributeName;

            // The insert's row count decides success; any value other than 1, including 0 or more
            // than one, is treated as a failure.
            int ret;
            ret = dbAttribute.CreateAttributeInternalInsert(para);

            if (ret != 1)
            {
              bool hadSchema = false;
              para = new Hashtable();
              para["@schemaName"] = schemaName;
              para["@attributeName"] = attributeName;
              // This lookup only checks whether the schema defines the attribute, by schema and
              // attribute name; finding a row means the insert failed for some other reason.
              using (VSDDDataReader reader = dbAttribute.CreateAttributeInternalSelect(para))
              {
                if (reader.Read())
                {
                  hadSchema = true;
                }
              }

              if (!hadSchema)
              {
                // The format puts the attribute name in slot {1} and the schema name in slot {0},
                // so the arguments appear in reverse order to the text.
                throw new AttributeNotInSchemaException(
                  String.Format("attribute[{1}] is not in schema[{0}]", schemaName
                                                                      , attributeName));
              }

              //エラー
              throw new System.ApplicationException(
                "CreateAttribute ERROR OwnerID:" + ids[objectType] + " AttributeName:" + attributeName + " AttributeValue:" + attributeValue);
            }

            //最終更新日を更新する
            if (objectType.Equals("Folder"))
            {
              // Folder attributes refresh the last-write time from the element key alone.
              if (updateLastWrite)
              {
                var comUpdateParentFolderLastWriteTime = new ComUpdateParentFolderLastWriteTime(FuncData);
                comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(elementKey);
              }
            }
            else if (objectType.Equals("Component"))
            {
              if (updateLastWrite)
              {
                var comUpdateParentComponentLastWriteTime = new ComUpdateParentComponentLastWriteTime(FuncData);
                // Component attributes also need the parent folder id taken from the resolved ids.
                comUpdateParentComponentLastWriteTime.UpdateParentComponentLastWriteTime(ids["Folder"], elementKey);
              }
            }
            else
            {
              // For documents the folder and component ids are optional and stay null when the
              // lookup did not return them.
              string folderId = null;
              if (ids.ContainsKey("Folder"))
              {
                folderId = ids["Folder"];
              }

              string componentId = null;
              if (ids.ContainsKey("Component"))
              {
                componentId = ids["Component"];
              }

              if (ids.ContainsKey("Document"))
              {
                // Overwrites the caller's key handle with the resolved document id, so the
                // last-write update below works on that id.
                elementKey.Handle = ids["Document"];
              }

              if (updateLastWrite)
              {
                var comUpdateParentDocumenttLastWriteTime = new ComUpdateParentDocumenttLastWriteTime(FuncData);
                comUpdateParentDocumenttLastWriteTime.UpdateParentDocumenttLastWriteTime(folderId, componentId, elementKey);
              }
            }
          }
        }
        finally
        {
          // Runs on both success and exception, so every call logs a matching before and after
          // pair.
          logger.Debug("After CreateAttribute();");
        }
      }

      #region ロガー
      /// <summary>
      /// One static logger is created per declaring type through reflection and shared by all
      /// instances.
      /// </summary>
      private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      #endregion
    }
  }
}
