/*
 * Loads a single schedule by its public ID. The overload taking a CommandContext searches through
 * FuncSearchSchedules and returns the first match or throws. The context-free overload reads the
 * row itself and formats each date column with the universal sortable pattern, writing an empty
 * string for database nulls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadSchedulesFromId.
	/// </summary>
	public class FuncLoadSchedulesFromId : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncLoadSchedulesFromId(FuncData funcData) : base(funcData) {}

		/// <summary>
		/// A DateTimeFormatInfo built with the default constructor is culture-independent, so the
		/// sortable pattern does not vary with the server's culture.
		/// </summary>
		DateTimeFormatInfo dtfi = new DateTimeFormatInfo();

		/// <summary>
		/// The context is not passed on. Only the first search result is returned even if several
		/// match, and no match throws ArgumentException.
		/// </summary>
		public IDictionary<string, string> LoadSchedulesFromId( CommandContext ctx, string schedulePublicId)
		{
			if (String.IsNullOrEmpty(schedulePublicId))
			{
				throw new ArgumentException("ScheduleId is empty."); // アノテは未翻訳
			}

			FuncSearchSchedules searchSchedulesFunction = new FuncSearchSchedules( this.FuncData);
			IList<IDictionary<string, string>> ary_dicColSchedule = searchSchedulesFunction.SearchScheduleByScheduleId( schedulePublicId);
			if (ary_dicColSchedule.Count > 0)
			{
				return ary_dicColSchedule[0];
			}

			throw new ArgumentException("Schedule does not exist."); // アノテは未翻訳
		}

		public IDictionary<string, string> LoadSchedulesFromId( string schedulePublicId)
		{
			if (String.IsNullOrEmpty(schedulePublicId))
			{
				throw new ArgumentException("ScheduleId is empty."); // アノテは未翻訳
			}

			// The real ID becomes the @ScheduleID query parameter, and the result converts it back
			// to public form.
			string scheduleId = Schedule.GetRealId( schedulePublicId);
			IDbSchedules dbSchedule = this.FuncData.DBManager.GetServerHandlingSchedules();
			string nowTime = DateTime.Now.ToString();

			Hashtable htSelectOptions = new Hashtable();
			htSelectOptions.Add("@ScheduleID", scheduleId);

			IDictionary<string, string> result = new Dictionary<string, string>();

			using (VSDDDataReader drSchedule = dbSchedule.SelectScheduleFromId( htSelectOptions))
			{
				drSchedule.Read();

				result["ScheduleID"] = Schedule.GetPublicId( drSchedule.GetString("ScheduleID"));
				// FolderID is returned as stored, not converted to a public ID.
				result["FolderID"] = drSchedule.GetString("FolderID");
				result["ScheduleName"] = drSchedule.GetString("ScheduleName");
				result["WorkCenterNo"] = drSchedule.GetInt16("WorkCenterNo").ToString();
				result["WorkCenterName"] = drSchedule.GetString("WorkCenterName");
				result["MachineName"] = drSchedule.GetString( "MachineName");
				result["SelsavikType"] = drSchedule.GetString("SelsavikType");
				result["Category"] = drSchedule.GetString("Category");
				result["Comment"] = drSchedule.GetString("Comment");

				// Date columns are read as objects so that a database null can be detected. Null
				// becomes an empty string; any other value is cast to DateTime, which throws if
				// the column holds another type.
				object valueTopDeliveryDate = drSchedule.GetValue("TopDeliveryDate");
				if (valueTopDeliveryDate is DBNull)
				{
					result["TopDeliveryDate"] = string.Empty;
				}
				else
				{
					// The pattern writes year-month-day and hour:minute:second followed by a
					// literal Z. The value is not converted to UTC first, so the Z appears
					// whatever kind the DateTime has.
					result["TopDeliveryDate"] = ((DateTime)valueTopDeliveryDate).ToString( dtfi.UniversalSortableDateTimePattern);
				}

				result["OperatingConditions"] = drSchedule.GetString("OperatingConditions");

				object valueStartTime = drSchedule.GetValue("StartTime");
				if (valueStartTime is DBNull)
				{
					result["StartTime"] = string.Empty;
				}
				else
				{
					result["StartTime"] = ((DateTime)valueStartTime).ToString( dtfi.UniversalSortableDateTimePattern);
				}

				object valueEndTime = drSchedule.GetValue("EndTime");
				if (valueEndTime is DBNull)
				{
					result["EndTime"] = string.Empty;
				}
				else
				{
					result["EndTime"] = ((DateTime)valueEndTime).ToString( dtfi.UniversalSortableDateTimePattern);
				}

				object valueCreationTime = drSchedule.GetValue("CreationTime");
				if (valueCreationTime is DBNull)
				{
					result["CreationTime"] = string.Empty;
				}
				else
				{
					result["CreationTime"] = ((DateTime)valueCreationTime).ToString( dtfi.UniversalSortableDateTimePattern);
				}

				object valueLastWriteTime = drSchedule.GetValue("LastWriteTime");
				if (valueLastWriteTime is DBNull)
				{
					result["LastWriteTime"] = string.Empty;
				}
				else
				{
					result["LastWriteTime"] = ((DateTime)valueLastWriteTime).ToString( dtfi.UniversalSortableDateTimePattern);
				}

				drSchedule.Dispose();
			}

			return result;
		}
	}
}
