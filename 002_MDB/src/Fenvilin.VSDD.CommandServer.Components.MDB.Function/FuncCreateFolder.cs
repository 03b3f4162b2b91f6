/*
 * Creates folders in the database, either one below a given parent or a whole chain from a path.
 * The two-argument CreateFolder discards the new id and forwards to the ref overload, which does
 * the work. The ref overload resolves the parent key, rejects an existing target path and, outside
 * the trash, rejects an over-long name. It then writes the folder row and the folder-paths row and
 * refreshes the parent's last-write time. The path overload walks the path segment by segment and
 * creates each missing level through the ref overload.
 */
using System;
using System.Collections;
using System.Data;
using log4net;
using System.Runtime.CompilerServices;
using System.Transactions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer
{
  namespace Components.MDB.Function
  {
    /// <summary>
    /// メソッド[CreateFolder]が呼び出されます
    /// </summary>
    public class FuncCreateFolder : BaseFunction
    {
      public FuncCreateFolder(FuncData funcData)
        : base(funcData) 
      {}

      /// <summary>
      /// Folderを作成します
      /// </summary>
      /// <param name="commandContext">コマンドコンテキスト</param>
      /// <param name="parentFolderKey">作成時に使用するパスが含まれるElementKey</param>
      /// <param name="folderName">作成するフォルダの名前</param>
      /// <param name="comment">コメント</param>
      /// <exception cref="NotFoundIdFromPathException"></exception>
      /// <exception cref="System.ApplicationException"></exception>
      /// <exception cref="System.ArgumentException"></exception>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public void CreateFolder(CommandContext commandContext, IEntityKey parentFolderKey,
                    string folderName, string comment)
      {
        string createdFolderId = string.Empty;
        // The created id is written into this local and then discarded.
        CreateFolder(commandContext, parentFolderKey, folderName, comment, ref createdFolderId);
      }

      /// <summary>
      /// Folderを作成します
      /// </summary>
      /// <param name="commandContext">コマンドコンテキスト</param>
      /// <param name="parentFolderKey">作成時に使用するパスが含まれるElementKey</param>
      /// <param name="folderName">作成するフォルダの名前</param>
      /// <param name="comment">コメント</param>
      /// <param name="createdFolderId">作成されたフォルダのID</param>
      /// <exception cref="NotFoundIdFromPathException"></exception>
      /// <exception cref="System.ApplicationException"></exception>
      /// <exception cref="System.ArgumentException"></exception>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public void CreateFolder(CommandContext commandContext, IEntityKey parentFolderKey,
                string folderName, string comment, ref string createdFolderId)
      {
        Hashtable folderInfo = new Hashtable();
        // The folder accessor is obtained before the try, so a failure here is not followed by the
        // after-log.
        IDbFolder serverHandlingFolder = DBManager.GetServerHandlingFolder();

        try
        {
          log.Debug("Before CreateFolder();");
          #region First
          // is folder exist
          if (parentFolderKey.Handle == null)
          {
            parentFolderKey.Handle = serverHandlingFolder.FindFolderId(parentFolderKey.Path);
            if (parentFolderKey.Handle == null)
            {
              throw new NotFoundIdFromPathException(parentFolderKey.ToString(), "folder is not found.");
            }
          }
          else
          {
            if (parentFolderKey.Path == null)
            {
              parentFolderKey.Path = serverHandlingFolder.FindFolderPath(parentFolderKey.Handle);
            }
          }

          // new path
          string newPath;
          // Under the root the new path is the bare folder name, with no leading separator.
          if (IdUtil.IsRootFolderId(parentFolderKey.Handle))
          {
            newPath = folderName;
          }
          else
          {
            newPath = vSDDPath.Combine(parentFolderKey.Path, folderName);
          }

          // Existence is checked by full path, so a name that already exists under the same parent
          // is rejected.
          if (serverHandlingFolder.FindFolderId(newPath) != null)
          {
            throw new ApplicationException(newPath + ": folder already exists.");
          }
          #endregion

          #region フォルダ名の長さチェック ゴミ箱内では非常に長い名前が来ても例外が起きないようにする
          // 指定された親フォルダパスからフォルダ名称の最大文字数を取得
          int i32_MaxFolderNameLength = vSDDPath.GetLengthMaxFolderName(parentFolderKey.Path);

          // フォルダ名称が指定の長さを超えているかチェック
          string folderName2 = string.Empty;

          // フォルダ名に.が含まれる場合は、エスケープされていたため
          // 置き換える
          if (folderName != null)
          {
            // Escaped dots are turned back into '.' before measuring; for example "a%46%b" is
            // measured as "a.b", which has 3 characters.
            string convertStr = "%" + ((int)'.').ToString() + "%";
            folderName2 = folderName.Replace(convertStr, '.'.ToString());
          }

          // Over-long names are rejected unless the parent is the trash folder itself or lies
          // below it; both comparisons ignore case.
          if (folderName2.Length > i32_MaxFolderNameLength)
          {
            if (string.Compare(parentFolderKey.Path, IdUtil.TrashFolderPath, true) != 0
              && !parentFolderKey.Path.StartsWith(IdUtil.TrashFolderPath + "\\", StringComparison.InvariantCultureIgnoreCase))
            {
              // 通常フォルダ内では指定文字数を超えている場合は処理中断
              throw new ApplicationException(folderName + ": folder name is long.");
            }
          }
          #endregion

          string folderId = ComponentsUtil.CreateFolderId();

          //folder server info
          folderInfo.Clear();
          // The row stores folderName in its original, possibly escaped form, with the folder type
          // set to "FOLDER".
          folderInfo.Add("@newFolderId", folderId);
          folderInfo.Add("@parentId", parentFolderKey.Handle);
          folderInfo.Add("@folderName", folderName);
          folderInfo.Add("@folderType", "FOLDER"); //FOLDER type of Folder
          folderInfo.Add("@comment", comment);

          serverHandlingFolder.CreateFolder(folderInfo);

          // folder paths server info
          folderInfo.Clear();
          // The same table is reused after Clear; the paths row links the new id to its parent and
          // is written after the folder row.
          folderInfo.Add("@newFolderId", folderId);
          folderInfo.Add("@parentId", parentFolderKey.Handle);
          serverHandlingFolder.CreateFolderPaths(folderInfo);

          // The id is handed back before the parent's last-write time is updated.
          createdFolderId = folderId;

          var comUpdateParentFolderLastWriteTime = new ComUpdateParentFolderLastWriteTime(FuncData);
          comUpdateParentFolderLastWriteTime.UpdateParentFolderLastWriteTime(parentFolderKey);

          return;
        }
        finally
        {
          log.Debug("After CreateFolder();");
        }
      }

      /// <summary>
      /// Creates the folder.
      /// </summary>
      /// <param name="commandContext">The command context.</param>
      /// <param name="folderPath">The folder path.</param>
      /// <param name="createdFolderId">The created folder id.</param>
      public void CreateFolder(CommandContext commandContext, string folderPath, ref string createdFolderId)
      {
        // Starts at the empty path, so the first segment is checked and created at top level.
        string parentFolderPath = string.Empty;
        ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
        // For "A\B", "A" is checked first and created if missing, then "A\B" is handled under "A".
        // createdFolderId ends up holding the last folder created here, and is left unchanged when
        // every level already exists.
        foreach (string folderName in folderPath.Split(vSDDPath.PathSeparatorChar)) {
          string existId;
          string existPath;
          if (!comCheckExisting.CheckExisting(commandContext,
                                              "FolderVerify", null,
                                              vSDDPath.Combine(parentFolderPath, folderName),
                                              out existId, out existPath)) {
            // The parent key carries only a path, so the ref overload looks up its handle by path.
            CreateFolder(commandContext,
                              new EntityKey(null, parentFolderPath),
                              folderName,
                              null,
                              ref createdFolderId);
          }
          // Advances to the next level whether or not this segment had to be created.
          parentFolderPath = vSDDPath.Combine(parentFolderPath, folderName);
        }
      }
      #region ロガー
      private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      #endregion 
    }
  }
}
