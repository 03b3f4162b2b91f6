/*
 * Registers a new document under a folder or a component, stores its file in the vault and
 * refreshes metadata. CreateDocument first resolves the owner from the key, either by path (folder
 * first, then component) or from a handle whose trailing 'c' marks a component. When RequireLock
 * is set, a component owner must pass a lock check before anything is written. After rejecting a
 * duplicate name and type, it inserts the document row and adds the file to the vault. Finally it
 * updates the parent's last-write time and the document icon flag.
 */
using System;
using System.Collections;
using log4net;
using System.Transactions;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer
{
  namespace Components.MDB.Function
  {
    public class FuncCreateDocument : BaseFunction
    {
      public FuncCreateDocument(FuncData funcData)
        : base(funcData)
      {
      }

      /// <summary>
      /// Creates the document.
      /// </summary>
      /// <param name="commandContext">The command context.</param>
      /// <param name="elementKey">The element key.</param>
      /// <param name="fileName">Name of the file.</param>
      /// <param name="fileTypeNo">The file type no.</param>
      /// <param name="documentFilePath">The document file path.</param>
      /// <param name="comment">The comment.</param>
      /// <param name="computerName"></param>
      /// <param name="userName"></param>
      /// <param name="applicationName"></param>
      /// <exception cref="ComponentLockException" />
      /// <exception cref="ApplicationException" />
      public void CreateDocument(CommandContext commandContext, IEntityKey elementKey,
                                 string fileName, string fileTypeNo,
                                 string documentFilePath, string comment,
                                 string computerName, string userName, string applicationName)
      {
        try
        {
          logger.Debug("Before CreateDocument();");

          IDbFolder dbFolder;
          dbFolder = FuncData.DBManager.GetServerHandlingFolder();
          IDbComponent dbComponent;
          dbComponent = FuncData.DBManager.GetServerHandlingComponent();
          IDbDocument dbDocument;
          dbDocument = FuncData.DBManager.GetServerHandlingDocument();

          // All three accessors must exist, otherwise a bare Exception is thrown before any
          // lookup.
          if (dbFolder == null || dbComponent == null || dbDocument == null)
          {
            throw new System.Exception();
          }

          // The file name and type number are joined with the file-type separator; the result is
          // used in the duplicate error message.
          String sourceFilePath = fileName
                                   + vSDDPath.FileTypeSeparatorChar + fileTypeNo;

          bool isComponentId = false;
          // get folderId
          string folderId;
          // A root handle leaves isComponentId false, so the document is owned by the root folder.
          if (IdUtil.IsRootFolderId(elementKey.Handle))
          {
            elementKey.Path = string.Empty;
          }
          else if (string.IsNullOrEmpty(elementKey.Handle))
          {
            string path = elementKey.Path;
            // An empty path stands for the root folder.
            if (string.IsNullOrEmpty(path))
            {
              folderId = IdUtil.RootFolderId;
              isComponentId = false;
            }
            else
            {
              folderId = dbFolder.FindFolderId(path);
              // A path that resolves to no folder is treated as a component path.
              isComponentId = string.IsNullOrEmpty(folderId);
            }

            if (isComponentId)
            {
              elementKey.Handle = dbComponent.FindComponentId(path);
              if (string.IsNullOrEmpty(elementKey.Handle))
              {
                throw new NotFoundIdFromPathException(elementKey.ToString(), "component is not found.");
              }

              #region LockCheck
              // With RequireLock set, GetEnableUpdate at the current component level must allow
              // the caller identified by computer, user and application; otherwise a
              // ComponentLockException is thrown before any write.
              if(RequireLock && !(new FuncLoadLockStatus(FuncData) { componentLevel = ComponentLevel.Current })
                .GetEnableUpdate(null,
                                  elementKey.Handle, computerName, userName, applicationName))
              {
                throw new ComponentLockException();
              }
              #endregion
            }
            else
            {
              elementKey.Handle = folderId;
              if (elementKey.Handle == null)
              {
                throw new NotFoundIdFromPathException(elementKey.ToString(), "folder is not found.");
              }
            }
          }
          else
          {
            string id = elementKey.Handle;
            // A trailing 'c' marks a component handle, which gets the same lock check as in the
            // path branch.
            isComponentId = 'c' == id[id.Length - 1];
            if (isComponentId && RequireLock && !(new FuncLoadLockStatus(FuncData) { componentLevel = ComponentLevel.Current })
              .GetEnableUpdate(null, id, computerName, userName, applicationName))
            {
              throw new ComponentLockException();
            }
            if (elementKey.Path == null)
            {
              // A missing path is first looked up in the folder table; for component handles, an
              // empty result is filled from the component table further down.
              elementKey.Path = dbFolder.FindFolderPath(id);
            }
          }

          // The owner id is the key's handle, which is a folder id when the document is placed
          // directly in a folder.
          string componentId = elementKey.Handle;

          string parentFolderPath;
          if (isComponentId)
          {
            if (string.IsNullOrEmpty(elementKey.Path))
            {
              elementKey.Path = dbComponent.FindComponentPath(elementKey.Handle);
            }

            var comGetParentFolderPath = new ComGetParentFolderPath(FuncData);
            // For a component owner, the enclosing folder's path and id are derived from the
            // component path; both the vault call and the last-write update use them.
            parentFolderPath = comGetParentFolderPath.GetParentFolderPath(elementKey.Path);
            folderId = dbFolder.FindFolderId(parentFolderPath);
          }
          else
          {
            parentFolderPath = elementKey.Path;
            folderId = elementKey.Handle;
          }

          // Duplicates are detected by owner id, file name and type number together, so the same
          // name with another type number is allowed.
          if (dbDocument.FindDocumentId(componentId, fileName, fileTypeNo) != null)
          {
            throw new ApplicationException(
              vSDDPath.Combine(elementKey.Path, sourceFilePath)
              + ": document already exists.");
          }

          string createDocumentId = ComponentsUtil.CreateDocumentId();

          // A null comment is stored as an empty string.
          if (comment == null)
          {
            comment = string.Empty;
          }

          // Document server info
          Hashtable documentInfo = new Hashtable();
          documentInfo["@documentId"] = createDocumentId;
          documentInfo["@ownerId"] = componentId;
          documentInfo["@name"] = fileName;
          documentInfo["@type"] = fileTypeNo;
          documentInfo["@comment"] = comment;
          // The creation time and last-write time come from two separate DateTime.Now calls,
          // formatted as strings.
          documentInfo["@creationTime"] = DateTime.Now.ToString();
          documentInfo["@lastWriteTime"] = DateTime.Now.ToString();

          // The database row is written before the file is added to the vault.
          dbDocument.Insert(documentInfo);

          // The vault receives the parent folder path and the owner's own path, along with the
          // name, type number and source file path.
          FuncData.VaultOperator.AddFile(parentFolderPath, elementKey.Path,
            fileName, fileTypeNo, documentFilePath);

          vSDDPath.Combine(elementKey.Path, sourceFilePath);

          // Only the owning folder or component gets its last-write time refreshed.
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

          // The icon flag is set last, keyed by owner id and file type number.
          var comAddDocIconFlg = new ComAddDocIconFlg(FuncData);
          comAddDocIconFlg.AddDocIconFlg(componentId, fileTypeNo);
        }
        finally
        {
          logger.Debug("After CreateDocument();");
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
