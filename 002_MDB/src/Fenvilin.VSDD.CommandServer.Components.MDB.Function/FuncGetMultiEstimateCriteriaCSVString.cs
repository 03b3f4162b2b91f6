/*
 * Produces one estimation criteria CSV string for a list of entity key and program ID pairs. It
 * delegates to a ComEstimateCsv built with its second argument set to true, and logs debug lines
 * before and after the call.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components.Persistences;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>MutliCSV Version</summary> 
    public class FuncGetMultiEstimateCriteriaCSVString : BaseFunction
    {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetMultiEstimateCriteriaCSVString(FuncData funcData)
            : base(funcData)
        {
            ;
        }

        public string GetMultiEstimateCriteriaCSVString(CommandContext ctx, List<EntityKeyAndProgramID> keyAndPrgIDList)
        {

            // A null list throws ArgumentNullException before anything is logged. An empty list is
            // passed through.
            if (keyAndPrgIDList == null) { throw new ArgumentNullException("keyAndPrgIDList"); }

            logger.Debug("start GetMultiEstimateCriteriaCSVString");

            ComEstimateCsv estimateCriteriaCsv = new ComEstimateCsv(this.FuncData, true);
            // The string from ComEstimateCsv is returned unchanged.
            string returnValue = estimateCriteriaCsv.GetMultiEstimateCriteriaCSVString(keyAndPrgIDList);
            logger.Debug("finish GetMultiEstimateCriteriaCSVString");
            return returnValue;
        }
    }
}
