/*
 * Reports whether a schedule name already exists on the SDD server, and answers "not present"
 * whenever the question cannot be asked. A null or empty name gives false, and so does a static
 * flag saying there is no SDD server, and so does a SqlException during the lookup. Only a
 * positive answer from ComSddScheduleController.IsExistScheule gives true.
 */
using System;
using log4net;
using System.Reflection;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using System.Data.SqlClient;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary> The function class of confirm unusable scheduler name. </summary>
    public class FuncIsExistSddBendSchedule : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncIsExistSddBendSchedule(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Confirm unusable scheduler name.
        /// </summary>
        /// <param name="ctx">Command context.</param>
        /// <param name="scheduleName">schedule name.</param>
        public bool IsExistSddBendSchedule(CommandContext ctx
                                                       , string scheduleName
                                                       )
        {
            if (String.IsNullOrEmpty(scheduleName))
            {
                //not need to check;
                return false;
            }

            try
            {
                // The static IsExistSddServer flag is read before any controller is built, so no
                // lookup is attempted when it is false.
                if (ComSddScheduleController.IsExistSddServer == false)
                {
                    return false;
                }

                ComSddScheduleController scheduleOperator = new ComSddScheduleController(this.FuncData);
                return scheduleOperator.IsExistScheule(scheduleName);
            }
            catch (SqlException)
            {
                //server connect error;
                log.Info("Failed to connection sdd sqlserver.");
                // A connection failure is logged at Info level and returned as false, so the
                // caller cannot tell it apart from a name that is free.
                return false;
            }

        }

    }
}
