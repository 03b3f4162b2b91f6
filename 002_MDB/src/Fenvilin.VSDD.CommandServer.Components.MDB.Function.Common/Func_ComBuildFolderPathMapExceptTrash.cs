/*
 * Wraps ComBuildFolderPathMap so that folders in the trash are left out of the ID-to-path map
 * while scheduled ones stay in. It adds no logic of its own.
 */
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using System.Collections.Specialized;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
  internal class ComBuildFolderPathMapExceptTrash : BaseFunction
  {
    internal ComBuildFolderPathMapExceptTrash(FuncData funcData)
      : base(funcData)
    {
    }

    internal IOrderedDictionary BuildFolderPathMapExceptTrash(
      bool includesOwn,
      IEntityKey folderKey,
      bool isRecursive)
    {
      // No folder name condition is applied by this overload.
      return BuildFolderPathMapExceptTrash(includesOwn, folderKey, isRecursive, null);
    }

    internal IOrderedDictionary BuildFolderPathMapExceptTrash(
      bool includesOwn,
      IEntityKey folderKey,
      bool isRecursive,
	  string folderNameCondition)
    {
      // A new instance built on the same FuncData shares its database manager.
      var com = new ComBuildFolderPathMap(FuncData);
      return com.BuildFolderPathMap(includesOwn, folderKey, isRecursive, folderNameCondition, true, false);
    }
  }
}
