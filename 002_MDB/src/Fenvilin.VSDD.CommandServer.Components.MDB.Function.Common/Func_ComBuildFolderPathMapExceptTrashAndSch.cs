/*
 * Wraps ComBuildFolderPathMap with both the trash and the schedule filters turned on and no folder
 * name condition. The result is the same ID-to-path map without those folders.
 */
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using System.Collections.Specialized;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
  internal class ComBuildFolderPathMapExceptTrashAndSch : BaseFunction
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal ComBuildFolderPathMapExceptTrashAndSch(FuncData funcData)
      : base(funcData)
    {
    }

    internal IOrderedDictionary BuildFolderPathMapExceptTrashAndSch(bool includesOwn, IEntityKey folderKey, bool isRecursive)
    {
      // A fresh instance on the same FuncData does the actual work.
      var com = new ComBuildFolderPathMap(FuncData);
      return com.BuildFolderPathMap(includesOwn, folderKey, isRecursive, null, true, true);
    }
  }
}
