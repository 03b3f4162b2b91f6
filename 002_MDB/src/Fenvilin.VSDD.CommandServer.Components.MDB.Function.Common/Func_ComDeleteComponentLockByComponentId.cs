/*
 * Removes component lock rows for the IDs that ComDeleteProgramData.getComponentIDsToDelete
 * selects from the given ID list and item list.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
  internal class ComDeleteComponentLockByComponentId : BaseFunction
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal ComDeleteComponentLockByComponentId(FuncData funcData)
      : base(funcData)
    {
    }

    internal void deleteComponentLockByComponentId(List<string> componentIdAll,
													IList<IDictionary<string, object>> items)
    {
      logger.DebugFormat("Before deleteComponentLockByComponentId();");

      var dbComponentLock = this.FuncData.DBManager.GetServerHandlingComponentLock();

      List<string> componentIDs = null;

      ComDeleteProgramData comDeleteProgramData = new ComDeleteProgramData(this.FuncData);
      componentIDs = comDeleteProgramData.getComponentIDsToDelete(componentIdAll, items);

      // A null selection is rejected with ArgumentException. An empty selection returns without
      // touching the lock table, and neither path logs the closing debug line.
      if (componentIDs == null)
      {
        throw new ArgumentException();
      }

      if (componentIDs.Count == 0)
      {
        return;
      }


      try
      {
        // The closing debug line is logged even if this delete throws.
        dbComponentLock.DeleteByComponsntIds(componentIDs);
      }
      finally
      {
        logger.Debug("After deleteComponentLockByComponentId();");
      }

    }
  }
}
