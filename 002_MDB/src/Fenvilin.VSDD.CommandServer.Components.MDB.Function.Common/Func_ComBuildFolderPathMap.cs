/*
 * Builds an ordered map from folder ID to full folder path for a folder and the folders below it,
 * reading the folder tree one level at a time. The folder ID comes from the key's handle or, when
 * that is null, from its path. The folder's own level and the tree's maximum level fix which
 * levels are queried. Each row carries its chain as FOLDERIDn and NAMEn column pairs, and the
 * pairs are joined into one path per row.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{

  internal class ComBuildFolderPathMap : BaseFunction
  {
    internal ComBuildFolderPathMap(FuncData funcData)
      : base(funcData)
    {
    }


    internal IOrderedDictionary BuildFolderPathMap(
      bool includesOwn,
      IEntityKey folderKey,
      bool isRecursive)
    {
      return BuildFolderPathMap(includesOwn, folderKey, isRecursive, null, false, false);
    }

    internal IOrderedDictionary BuildFolderPathMap(
      bool includesOwn,
      IEntityKey folderKey,
      bool isRecursive,
	  string folderNameCondition,
      bool excludeTrash,
      bool excludeSchedule)
    {
      IDbFolder serverHandlingFolder = this.DBManager.GetServerHandlingFolder();
      if (serverHandlingFolder == null)
      {
         throw new Exception();
      }
      string folderId = folderKey.Handle;
      if (folderId == null)
      {
        folderId = serverHandlingFolder.FindFolderId(folderKey.Path);
      }
      if(folderId == null)
      {
          throw new NotFoundIdFromPathException(folderKey + "", "folder is not found.");
      }
      int folderLevel = serverHandlingFolder.GetFolderLevelFromFolderID(folderId);
      int maxFolderLevel = serverHandlingFolder.GetMaxFolderLevel();
      // Example: for a folder at level 2 with includesOwn false and isRecursive false, start and
      // end are both 3, so only its direct children are read. An empty ID always starts at level
      // 0.
      int start = folderLevel;
      if (!includesOwn)
        ++start;
      if ("".Equals(folderId))
        start = 0;
      int end = maxFolderLevel;
      if (!isRecursive)
        end = start;

      IOrderedDictionary folderPathMap = new OrderedDictionary();
      if (IdUtil.IsRootFolderId(folderId))
      {
        if (includesOwn)
          folderPathMap.Add(IdUtil.RootFolderId, folderKey.Path);
      }
      for (int lev = start; lev <= end; ++lev)
      {
        using (VSDDDataReader reader = serverHandlingFolder.GetPathStructure(folderId, folderLevel, lev, excludeTrash, excludeSchedule, folderNameCondition))
        {
          while (reader.Read())
          {
            StringBuilder path = new StringBuilder(1024);
            string id = "";
            // A row at level lev has lev + 1 column pairs, and id ends as the deepest ID. At level
            // 2 the entry maps FOLDERID2 to NAME0, NAME1 and NAME2 joined by the separator.
            for (int i = 0; i < lev + 1; ++i)
            {
              id = reader.GetString(string.Format("FOLDERID{0}", i));
              if (i > 0)
                path.Append(vSDDPath.PathSeparatorChar);
              path.Append(reader.GetString(string.Format("NAME{0}", i)));
            }
            // OrderedDictionary.Add throws if the ID is already present, so an ID must not come
            // back twice across levels or repeat the root entry. Entries stay in level order, then
            // in reader order.
            folderPathMap.Add(id, path.ToString());
          }
        }
      }
      return folderPathMap;
    }
  }
}
