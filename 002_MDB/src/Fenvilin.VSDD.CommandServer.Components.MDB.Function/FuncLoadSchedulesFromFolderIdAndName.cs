/*
 * Looks up one schedule by folder and name and returns its columns as strings keyed by column
 * name. The public folder ID is converted to its real form, and both values are passed as
 * @FolderID and @ScheduleName to the schedule query. Only the first row read is mapped, and the
 * IDs in the result are converted back to public form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadSchedulesFromFolderIdAndName .
	/// </summary>
	public class FuncLoadSchedulesFromFolderIdAndName : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncLoadSchedulesFromFolderIdAndName(FuncData funcData) : base(funcData) { }

		// 数値を各国語に変換できないため、変換は上位層で行う
		public IDictionary<string, string> LoadSchedulesFromFolderIdAndName( CommandContext ctx, string folderPublicId, string scheduleName)
		{
			// A null or empty folder ID or schedule name is rejected with ArgumentException before
			// any database access.
			if (String.IsNullOrEmpty(folderPublicId))
			{
				throw new ArgumentException("FolderId is empty."); // アノテは未翻訳
			}
			if (String.IsNullOrEmpty(scheduleName))
			{
				throw new ArgumentException("ScheduleName is empty."); // アノテは未翻訳
			}

			IDbSchedules dbSchedule = this.FuncData.DBManager.GetServerHandlingSchedules();
			string nowTime = DateTime.Now.ToString();

			string folderId = Folder.GetRealId( folderPublicId);

			Hashtable htSelectOptions = new Hashtable();
			htSelectOptions.Add("@FolderID", folderId);
			htSelectOptions.Add("@ScheduleName", scheduleName);

			// When no row matches, the dictionary stays empty, so a missing schedule shows up as
			// an empty result rather than an exception.
			IDictionary<string, string> result = new Dictionary<string, string>();
			using (VSDDDataReader drSchedule = dbSchedule.SelectScheduleDataFromFolderIDAndName( htSelectOptions))
			{
				//現在値が取得出来なかった場合、Scheduleが存在しない
				if (drSchedule.Read() == true)
				{
					// ScheduleID and FolderID are returned in public form, unlike
					// FuncLoadSchedulesFromId, which leaves FolderID as stored.
					result["ScheduleID"] = Schedule.GetPublicId( drSchedule.GetString("ScheduleID"));
					result["FolderID"] = Folder.GetPublicId( drSchedule.GetString("FolderID"));
					result["ScheduleName"] = drSchedule.GetString("ScheduleName");
					// WorkCenterNo is read as a 16-bit integer and formatted with the current
					// culture. The other columns, including the time columns, are taken as the
					// strings the reader returns.
					result["WorkCenterNo"] = drSchedule.GetInt16("WorkCenterNo").ToString();
					result["WorkCenterName"] = drSchedule.GetString("WorkCenterName");
					result["MachineName"] = drSchedule.GetString( "MachineName");
					result["SelsavikType"] = drSchedule.GetString("SelsavikType");
					result["Category"] = drSchedule.GetString("Category");
					result["Comment"] = drSchedule.GetString("Comment");
					result["TopDeliveryDate"] = drSchedule.GetString("TopDeliveryDate");
					result["OperatingConditions"] = drSchedule.GetString("OperatingConditions");
					result["StartTime"] = drSchedule.GetString("StartTime");
					result["EndTime"] = drSchedule.GetString("EndTime");
					result["CreationTime"] = drSchedule.GetString("CreationTime");
					result["LastWriteTime"] = drSchedule.GetString("LastWriteTime");
				}

				drSchedule.Dispose();
			}

			return result;
		}
	}
}
