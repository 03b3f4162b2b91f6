/*
 * Creates a component under either a folder or another component, then refreshes the parent's
 * last-write time. CreateComponent resolves the parent from the IEntityKey and fills in a missing
 * Path or Handle on that key. The key may carry the root handle, no handle (in which case the path
 * is looked up), or a handle whose last character 'c' marks a component id.
 * CreateComponentInternal fills defaults and generates an id when none is given. It inserts the
 * component row and then the component-paths row, and writes the new id back into the caller's map
 * under "ID".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using log4net;
using System.Transactions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Common;

namespace Fenvilin.VSDD.CommandServer
{
  namespace Components.MDB.Function
  {
    public class FuncCreateComponent : BaseFunction
    {
      private bool isDebug = false;

      public FuncCreateComponent(FuncData funcData)
        : base(funcData)
      {
      }

      /// <summary>
      /// Creates the <see cref="Fenvilin.VSDD.Components.Component"/>
      /// </summary>
      /// <param name="commandContext"></param>
      /// <param name="elementKey"></param>
      /// <param name="componentTitle"></param>
      /// <param name="componentType"></param>
      /// <exception cref="System.ApplicationException"></exception>
      /// <exception cref="NotFoundIdFromPathException">folder is not found.</exception>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public void CreateComponent(CommandContext commandContext, IEntityKey elementKey,
                                    string componentTitle, string componentType, string uses, string comment)
      {
        try {
          logger.Debug("Before CreateComponent();");

          IDbFolder dbFolder;
          dbFolder = FuncData.DBManager.GetServerHandlingFolder();
          IDbComponent dbComponent;
          dbComponent = FuncData.DBManager.GetServerHandlingComponent();

          String folderPath = componentTitle //Title
                               + vSDDPath.TypeSeparatorChar + componentType; //Type

          bool isComponentId = false;
          // get folderId
          string folderId;
          // A root handle keeps its handle, gets an empty path and leaves isComponentId false, so
          // the root id becomes the folder id further down.
          if (IdUtil.IsRootFolderId(elementKey.Handle))
          {
            elementKey.Path = string.Empty;
          }
          else if (string.IsNullOrEmpty(elementKey.Handle))
          {
            // Without a handle the path is resolved; an empty path stands for the root folder.
            string path = elementKey.Path;
            if (string.IsNullOrEmpty(path))
            {
              folderId = IdUtil.RootFolderId;
            }
            else
            {
              folderId = dbFolder.FindFolderId(path);
            }

            if (isComponentId)
            {
              elementKey.Handle = dbComponent.FindComponentId(path);
            }
            else
            {
              // The handle becomes the looked-up folder id, which is null when the path is
              // unknown; that null is rejected by the check below.
              elementKey.Handle = folderId;
            }
          }
          else
          {
            string id = elementKey.Handle;
            // A trailing 'c' marks a component id; for example, a handle ending in "c" nests the
            // new component inside that component.
            isComponentId = 'c' == id[id.Length - 1];
            // Only a missing path is filled in, from the component table or the folder table to
            // match the kind of id.
            if (elementKey.Path == null)
            {
              if (isComponentId)
              {
                elementKey.Path = dbComponent.FindComponentPath(id);
              }
              else
              {
                elementKey.Path = dbFolder.FindFolderPath(id);
              }
            }
          }

          // For a component parent an empty handle counts as not found, while a folder parent is
          // only rejected when the handle is null.
          if (isComponentId)
          {
            if (string.IsNullOrEmpty(elementKey.Handle))
            {
              throw new NotFoundIdFromPathException(elementKey.ToString(), "component is not found.");
            }
          }
          else if (elementKey.Handle == null)
          {
            throw new NotFoundIdFromPathException(elementKey.ToString(), "folder is not found.");
          }

          // For a nested component, the enclosing folder's id is derived from the parent folder
          // path of the component's path; the last-write update needs that id.
          if (isComponentId)
          {
            var comGetParentFolderPath = new ComGetParentFolderPath(FuncData);
            string parentFolderPath = comGetParentFolderPath.GetParentFolderPath(elementKey.Path);
            folderId = dbFolder.FindFolderId(parentFolderPath);
          }
          else {
            folderId = elementKey.Handle;
          }

          {
            // These keys are the ones CreateComponentInternal reads to fill the insert parameters.
            Dictionary<string, object> map = new Dictionary<string, object>();
            map.Add("Title", componentTitle);
            map.Add("Type", componentType);
            map.Add("Uses", uses);
            map.Add("Comment", comment);

            string componentId;
            // The parent id is the component handle when nesting and the folder id otherwise;
            // passing null as componentId makes the internal method generate a new id.
            componentId = CreateComponentInternal(
              isComponentId ? elementKey.Handle : folderId,
              null, map, isComponentId);

            dbComponent.FindComponentPath(componentId);
            // Only the parent that received the new component gets its last-write time refreshed.
            if (isComponentId)
            {
              var comUpdateParentComponentLastWriteTime = new ComUpdateParentComponentLastWriteTime(FuncData);
              comUpdateParentComponentLastWriteTime.UpdateParentComponentLastWriteTime(folderId, elementKey);
            }
            else
            {
              var comUpdateParentFolderLastWriteTime = new ComUpdateParentFolderLastWriteTime(FuncData);
              comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(elementKey);
            }
          }
        }
        catch (Exception e) {
          // Logs only the message and rethrows; the finally block still logs the exit.
          logger.Debug(e.Message);
          throw e;
        }
        finally {
          logger.Debug("After CreateComponent();");
        }
      }

      /// <summary>
      /// Creates the component internal.
      /// </summary>
      /// <param name="parentId">The parent id.</param>
      /// <param name="componentId">The component id.</param>
      /// <param name="map">The map.</param>
      /// <param name="isToComponent">if set to <c>true</c> [is to component].</param>
      /// <returns></returns>
      /// <exception cref="System.ApplicationException"></exception>
      internal string CreateComponentInternal(string parentId, string componentId,
                                     IDictionary<string, object> map, bool isToComponent)
      {
        // Both the component accessor and the component-paths accessor must exist, otherwise a
        // bare Exception is thrown before anything is written.
        try
        {
          IDbComponent serverHandlingComponent;
          serverHandlingComponent = FuncData.DBManager.GetServerHandlingComponent();
          IDbComponentPaths serverHandlingComponentPaths;
          serverHandlingComponentPaths = FuncData.DBManager.GetServerHandlingComponentPaths();

          if (serverHandlingComponent == null || serverHandlingComponentPaths == null)
          {
            throw new System.Exception();
          }

          // Defaults DisableProcessing to "0", and stores that default in the caller's map as
          // well.
          if (!map.ContainsKey("DisableProcessing"))
          {
            map["DisableProcessing"] = "0";
          }

          Hashtable component = new Hashtable();
          // The placeholder id is replaced below, before the insert.
          component["@componentId"] = "dummy";
          component["@parentId"] = parentId;
          component["@componentName"] = map["Title"];
          component["@type"] = map["Type"];
          component["@uses"] = map["Uses"];
          component["@comment"] = map["Comment"];
          component["@disableProcessing"] = map["DisableProcessing"];

          // 作成時刻を取得
          DateTime now = DateTime.Now;
          // A missing CreationTime or DateTime.MinValue selects the current time; any other stored
          // value must be a boxed DateTime, or the cast throws InvalidCastException.
          if (!map.ContainsKey("CreationTime")
            || (DateTime)map["CreationTime"] == DateTime.MinValue)
          {
            component.Add("@creationTime", now.ToString());
          }
          else
          {
            component.Add("@creationTime", map["CreationTime"].ToString());
          }

          // Uses the same `now` value, so a component created with neither time gets identical
          // creation and last-write times.
          if (!map.ContainsKey("LastWriteTime")
            || (DateTime)map["LastWriteTime"] == DateTime.MinValue)
          {
            // 作成時刻を取得
            component.Add("@lastWriteTime", now.ToString());
          }
          else
          {
            component.Add("@lastWriteTime", map["LastWriteTime"].ToString());
          }

          // ApplicationVersion is optional and is stored as null when the map does not supply it.
          if(map.ContainsKey("ApplicationVersion"))
          {
            component.Add("@applicationVersion", map["ApplicationVersion"]);
          }
          else
          {
            //エレメント参照等でCADデータ作成以外でComponent作成時、ApplicationVersionは無いのでnullをセットする
            component.Add("@applicationVersion", null);
          }

          // ComponentIdが指定されていたら上書きする。
          // 主にはインポート時用。
          if (componentId == null || componentId == "")
          {
            // A null or empty id gets a freshly generated one; a non-empty id passed in is kept as
            // is.
            componentId = ComponentsUtil.CreateComponentId();
          }
          component["@componentId"] = componentId;
          // The insert must affect exactly one row; otherwise an ApplicationException is thrown
          // before any path row is written.
          if (serverHandlingComponent.Insert(component) != 1)
          {
            throw new System.ApplicationException("failed to insert components");
          }

          // 初回のComponentの情報を更新する
          if (map.ContainsKey("ID"))
          {
            // Writes the final id back into the caller's map, overwriting any existing "ID" entry.
            map["ID"] = componentId;
          }
          else
          {
            map.Add("ID", componentId);
          }

          // The path row links the new id to its parent and is written only after the component
          // row exists.
          Hashtable paths = new Hashtable();
          paths["@newComponentId"] = componentId;
          paths["@parentId"] = parentId;
          serverHandlingComponentPaths.CreateComponentInternal(paths);

          // Returns the id that was actually stored, whether generated here or supplied by the
          // caller.
          return componentId;
        }
        catch (Exception e)
        {
          logger.Debug(e.Message);
          throw e;
        }
        finally
        {
          logger.Debug("After CreateComponent();");
        }
      }
      #region ロガー
      /// <summary>
      /// One static logger is created per declaring type and shared by all instances.
      /// </summary>
      private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      #endregion

    }
  }

}
