/*
 * Applies a client's reordering of bending schedule data. Each entry's new positions are written
 * to the schedule data store, the owning schedule's last-write time is refreshed, and moved
 * schedule positions are passed on to ComSddScheduleController. The method is synchronized, so
 * calls on the same instance run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Persistences;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// This function changes the bending schedule data order.
	/// </summary>
	public class FuncChangeBendingScheduleDataOrder : BaseFunction
	{
		#region Constructors & Destructors
		
		/// <summary>
		/// This constructor initializes the object that contains MDB Function Common Settings.
		/// </summary>
        /// <param name="funcData"></param>
        public FuncChangeBendingScheduleDataOrder(FuncData funcData)
            : base(funcData)
		{
		}

		#endregion
        #region Public Methods

        /// <summary>
        /// changes the bending schedule data order.
        /// </summary>
        /// <param name="workCenterNo"></param>
        /// <param name="scheduleDataOrders"></param>
        /// <param name="commandContext"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ChangeBendingScheduleDataOrder(CommandContext commandContext, string workCenterNo, string scheduleName, Dictionary<string, int[]> scheduleDataOrders)
        {
            logger.Info("START");
            IDbScheduleData scheduleDataDb = FuncData.DBManager.GetServerHandlingScheduleData();

            SortedDictionary<int, int> changedOrders = new SortedDictionary<int, int>();
            string scheduleDataId = string.Empty;
            // Order of the Schedule Data DataStore table should be updated.
            foreach (KeyValuePair<string, int[]> scheduleDataOrder in scheduleDataOrders)
            {
                scheduleDataId = scheduleDataOrder.Key;
                // Each array holds four values: the old and new data order, then the old and new
                // schedule order.
                int[] orders = scheduleDataOrder.Value;
                int beforeOrder = orders[0];
                int afterOrder = orders[1];
                int beforeScheduleOrder = orders[2];
                int afterScheduleOrder = orders[3];
                // If there is a change in the order
                if (beforeOrder != afterOrder || beforeScheduleOrder != afterScheduleOrder)
                {
                    scheduleDataDb.UpdateOrderNo(ScheduleData.GetRealIdBending(scheduleDataId), afterOrder, afterScheduleOrder);
                    // An old schedule order of 0 is written to the store but not passed on to the
                    // controller. A repeated old schedule order makes SortedDictionary.Add throw.
                    if (beforeScheduleOrder != 0)
                    {
                        changedOrders.Add(beforeScheduleOrder, afterScheduleOrder);
                    }
                }
            }
            // Only the last processed entry is used to find the schedule; an empty dictionary
            // skips the timestamp update.
            if (!string.IsNullOrEmpty(scheduleDataId))
            {
                string scheduleId = string.Empty;
                using (VSDDDataReader reader = scheduleDataDb.SelectSchedule(ScheduleData.GetRealIdBending(scheduleDataId)))
                {
                    // If several rows come back, the last ScheduleID read wins.
                    while (reader.Read())
                    {
                        scheduleId = reader.GetString("ScheduleID");
                    }
                }
                if (!string.IsNullOrEmpty(scheduleId))
                {
                    Hashtable param = new Hashtable();
                    // The time is the server's local time, formatted with the current culture.
                    param.Add("@LastWriteTime", DateTime.Now.ToString());
                    param.Add("@ScheduleId", scheduleId);
                    FuncData.DBManager.GetServerHandlingSchedules().UpdateLastWriteTime(param);
                }
            }

            // Order of the Schedules Data Store table should be updated.
            if (0 < changedOrders.Count)
            {
                ComSddScheduleController comSddScheduleController = new ComSddScheduleController(FuncData);
                comSddScheduleController.ChangeDataOrder(workCenterNo, scheduleName, changedOrders);
            }
            logger.Info("END");
        }
        #endregion

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
