/*
 * Deletes one attribute value from a folder, component or document, choosing the owner and schema
 * the same way the attribute creation code does. When at least one row was removed, it refreshes
 * last-write times up the hierarchy. Before that update it fills a missing key path from the table
 * that matches the object kind. The result is true only when exactly one row was deleted.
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
using Fenvilin.VSDD.CommandServer.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer
{
  namespace Components.MDB.Function
  {
    public class FuncDeleteAttribute : BaseFunction
    {
      public FuncDeleteAttribute(FuncData funcData)
        : base(funcData)
      {
      }

      /// <summary>
      /// Deletes the attribute.
      /// </summary>
      /// <param name="commandContext">The command context.</param>
      /// <param name="elementKey">The element key.</param>
      /// <param name="objectType">Type of the object.</param>
      /// <param name="attributeName">Name of the attribute.</param>
      /// <returns></returns>
      /// <exception cref="System.ArgumentException">objectType</exception>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public bool DeleteAttribute(CommandContext commandContext, IEntityKey elementKey,
        string objectType, string attributeName)
      {
        // Stays 0 unless the delete runs; an exception propagates instead of returning false.
        int recordCnt = 0;//対象なし
        try
        {
          log.Debug("Before DeleteAttribute();");

          ComFindObjectIds find;
          find = new ComFindObjectIds(FuncData);
          IDictionary<string, string> ids = find.FindObjectIds(elementKey, objectType);
          Type type = null;
          // The comparison is exact and case-sensitive; any other objectType raises
          // ArgumentException before anything is deleted.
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
          // The full class name acts as the schema name, so the same attribute name on different
          // object kinds is deleted separately.
          String schemaName = type.FullName;
          Hashtable para;
          para = new Hashtable();
          para["@ownerId"] = ids[objectType];
          para["@schemaName"] = schemaName;
          para["@attributeName"] = attributeName;
          //deleteを実行カウントを取得
          recordCnt = DBManager.GetServerHandlingAttribute().DeleteAttribute(para);
          // Last-write times are only touched when something was actually deleted.
          if (recordCnt > 0)
          {
            if (objectType.Equals("Folder"))
            {
              // A missing path is looked up from the folder id and written back into the caller's
              // key.
              if (elementKey.Path == null)
              {
                IDbFolder dbFolder;
                dbFolder = DBManager.GetServerHandlingFolder();
                elementKey.Path = dbFolder.FindFolderPath(ids[objectType]);
              }
              var comUpdateParentFolderLastWriteTime = new ComUpdateParentFolderLastWriteTime(FuncData);
              comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(ids[objectType], elementKey.Path);
            }
            else if (objectType.Equals("Component"))
            {
              if (elementKey.Path == null)
              {
                IDbComponent dbComponent;
                dbComponent = DBManager.GetServerHandlingComponent();
                elementKey.Path = dbComponent.FindComponentPath(ids[objectType]);
              }
              var comUpdateParentComponentLastWriteTime = new ComUpdateParentComponentLastWriteTime(FuncData);
              // Component updates also need the parent folder id from the resolved ids.
              comUpdateParentComponentLastWriteTime.UpdateParentComponentLastWriteTime(ids["Folder"], ids[objectType], elementKey.Path);
            }
            else
            {
              // For documents, the folder and component ids stay null when the lookup did not
              // return them.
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
              if (elementKey.Path == null)
              {
                IDbDocument dbDocument;
                dbDocument = DBManager.GetServerHandlingDocument();
                // The document path is looked up by document id when the key has none.
                elementKey.Path = dbDocument.FindDocumentPath(ids[objectType]);
              }
              var comUpdateParentDocumenttLastWriteTime = new ComUpdateParentDocumenttLastWriteTime(FuncData);
              comUpdateParentDocumenttLastWriteTime.UpdateParentDocumenttLastWriteTime(folderId, componentId, ids[objectType], elementKey.Path);
            }
          }
        }
        finally
        {
          log.Debug("After DeleteAttribute();");
        }


        // For example, 2 deleted rows still update last-write times but return false.
        return (recordCnt == 1);//削除件数
      }

      #region ロガー
      private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      #endregion
    }
  }
}
