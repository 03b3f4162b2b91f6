/*
 * Resolves program keys to one program ID and returns a status code. It returns 0 when exactly one
 * usable row matches, 3 when several do, and 1 when none does or the row's ProgramID is missing or
 * empty. The component ID comes from the keys' own ID or, when that is empty, from a lookup by
 * component path. Matched tool setup rows whose component exists but lies under the recycler are
 * dropped before counting; rows whose component no longer exists are kept.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
  internal class ComChangeProgramKeysToProgramId : BaseFunction
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    internal ComChangeProgramKeysToProgramId(FuncData funcData) : base(funcData) {

    }

    internal int changeProgramKeysToProgramId(IProgramKeys keys, string assySetupName, out string programId)
    {

      log.Debug("Before changeProgramKeysToProgramId();");
      try
      {
        // Set first so the out parameter has a value on every return path, including the return of
        // 3.
        programId = "";

		string componentId = getRealComponentId(keys);

        IDbToolSetup dbToolSetup = this.DBManager.GetServerHandlingToolSetup();
        IList<IDictionary<string, string>> rowItemsList = null;
        rowItemsList = dbToolSetup.SelectToolSetupByKeys(componentId, keys, assySetupName);
        List<IDictionary<string, string>> rowItemsList2 = new List<IDictionary<string, string>>(rowItemsList);
        rowItemsList = null;
        rowItemsList = new List<IDictionary<string, string>>();

        foreach (IDictionary<string, string> rowItem in rowItemsList2)
        {

          bool exists = false;
          bool underRecycler = false;
          ComIsComponentUnderRecycler comIsComponentUnderRecycler = new ComIsComponentUnderRecycler(FuncData);
          // Each row gets its own recycler check keyed by that row's ComponentID value.
          comIsComponentUnderRecycler.IsComponentUnderRecycler(rowItem["ComponentID"], out exists, out underRecycler);
          if (exists)
          {
            if (!underRecycler)
            {
              rowItemsList.Add(rowItem);
            }
          }
          else
          {
            rowItemsList.Add(rowItem);
          }
        }
        if (rowItemsList.Count > 1)
        {
          return 3;
        }
        else if (rowItemsList.Count < 1)
        {
          return 1;
        }
        else if (!rowItemsList[0].TryGetValue("ProgramID", out programId))
        {
          return 1;
        }
        else if (string.IsNullOrEmpty(programId))
        {
          return 1;
        }
        else
        {
          return 0;
        }
      }
      finally
      {
        log.Debug("After changeProgramKeysToProgramId();");
      }

    }

	private string getRealComponentId(IProgramKeys keys){
	  // An empty ComponentId falls back to a path lookup starting from the empty entity key;
	  // otherwise the ID is passed through Component.GetRealId.
	  if(string.IsNullOrEmpty(keys.ComponentId)){
		return this.FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, keys.ComponentPath, false);
	  }else{
		return Fenvilin.VSDD.Components.Component.GetRealId(keys.ComponentId);
		}
	}
  }
}
