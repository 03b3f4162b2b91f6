/*
 * Reports lock status together with lock details, and gives each returned dictionary a LockStatus
 * entry. The single-component overloads fill a missing computer or user name from FuncData, call
 * the inherited LoadLockStatus, and stamp its status onto each lock-info dictionary. The path-list
 * overload treats the first path as the main component and the rest as references. It merges their
 * states by priority and returns the shared-lock details it gathered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadLockStatusReturnsLockInfo.
	/// </summary>
	public class FuncLoadLockStatusReturnsLockInfo : FuncLoadLockStatus
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog logger =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		private bool isDebug = false;

		public FuncLoadLockStatusReturnsLockInfo(DataStore.FuncData funcData) : base( funcData) { }

		#region SCH090828_新設備アプリケーション設定ファイル WorkCenter情報

		/// <summary>
		/// Synchronized locks on this instance for the whole call; the other overloads carry no
		/// such attribute. Passing null names makes the callee fall back to FuncData values.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public IList<IDictionary<string, object>> LoadLockStatusReturnsLockInfo( CommandContext commandContext, string componentId, string applicationName)
		{
			return LoadLockStatusReturnsLockInfo(commandContext, null, null, componentId, applicationName);
		}

		#endregion

		#region 再見積レベル
        public IList<IDictionary<string, object>> LoadLockStatusReturnsLockInfo(CommandContext commandContext, string computerName, string userName, string componentId, string applicationName, int cLevel)
        {
            // The int is cast to ComponentLevel without a range check and stored in the inherited
            // field before delegating. It is not reset afterwards.
            componentLevel = (ComponentLevel)cLevel;
            return LoadLockStatusReturnsLockInfo(commandContext, computerName, userName, componentId, applicationName);
        }
		#endregion

		#region データストア

		public IList<IDictionary<string, object>> LoadLockStatusReturnsLockInfo( CommandContext commandContext, string computerName, string userName, string componentId, string applicationName)
		{
			List<IDictionary<string, object>> lockInfoList = null;
			
			if( computerName == null)
			{
				computerName = this.FuncData.ClientName;
			}

			if( userName == null)
			{
				userName = this.FuncData.UserName;
			}

			int resultLockStatus = LoadLockStatus( commandContext, componentId, computerName, userName, applicationName, out lockInfoList);
		
			IList<IDictionary<string, object>> results = new List<IDictionary<string, object>>();

			// When LoadLockStatus yields no list, one empty dictionary is used instead, so the
			// caller still receives one entry carrying the status.
			if (lockInfoList == null)
			{
				lockInfoList = new List<IDictionary<string, object>>();
				lockInfoList.Add(new Dictionary<string, object>());
			}

			foreach (Dictionary<string, object> dictionary in lockInfoList)
			{
				// Add throws if a dictionary already holds a LockStatus key.
				dictionary.Add( "LockStatus", resultLockStatus);
				results.Add( dictionary);
			}


			return results;
		}

		public IList<IDictionary<string, object>> LoadLockStatusReturnsLockInfo( CommandContext commandContext, IList<string> elementPathList, string applicationName)
		{
			IList<IDictionary<string, object>> lockInfoList = new List<IDictionary<string, object>>();

			// sharedlock有無フラグ
			bool hasSharedLock = false;
			// exclusivelock有無フラグ
			bool hasExclusiveLock = false;
			// allok有無フラグ
			bool hasAllOk = false;

			// 最初のIDは本来のID
			string mainComponentId = null;
			// The list must hold at least one path, because an empty list throws on this index.
			// CheckExisting replaces elementPath through its out value.
			string elementPath = elementPathList[0];

			ComCheckExisting comCheckExisting = new ComCheckExisting( this.FuncData);
			// If the main path fails the check, the method returns a single LockHaveLock entry and
			// never examines the references.
			if (!comCheckExisting.CheckExisting( commandContext, "ComponentVerify", null, elementPath, out mainComponentId, out elementPath))
			{
				lockInfoList.Add(new Dictionary<string, object>(){
				{"LockStatus", (int)LockStateEnum.LockHaveLock},
				});
				return lockInfoList;
			}

			List<IDictionary<string, object>> dicListTmp;
			// The main component is checked for the FuncData client and user. A LockHaveLock
			// result also ends the method early with one entry.
			int result = this.LoadLockStatus( commandContext, mainComponentId, this.FuncData.ClientName, this.FuncData.UserName, applicationName, out dicListTmp);
			if (result == (int)LockStateEnum.LockHaveLock)
			{
				lockInfoList.Add(new Dictionary<string, object>(){
				{"LockStatus", (int)LockStateEnum.LockHaveLock},
				});
				return lockInfoList;
			}

			if (result == (int)LockStateEnum.LockSharedLocked)
			{
				hasSharedLock = true;

				// Only a shared lock keeps details. The main component's list becomes the result
				// list itself, and shared details from references are appended to it later.
				lockInfoList = dicListTmp;
			}
			else if (result == (int)LockStateEnum.LockOthersLocked)
			{
				hasExclusiveLock = true;
			}
			else if (result == (int)LockStateEnum.LockOk)
			{
				hasAllOk = true;
			}

			// 2番目以降は参照先の図面や要領書
			for (int i = 1; i < elementPathList.Count; i++)
			{
				string componentId = null;
				string elementPathRef = elementPathList[i];
				// References that fail the existence check are skipped and leave the flags
				// untouched.
				if (comCheckExisting.CheckExisting( commandContext, "ComponentVerify", null, elementPathRef, out componentId, out elementPathRef))
				{
					result = this.LoadLockStatus( commandContext, componentId, this.FuncData.ClientName, this.FuncData.UserName, applicationName, out dicListTmp);
					if (result == (int)LockStateEnum.LockSharedLocked)
					{
						hasSharedLock = true;

						foreach (IDictionary<string, object> info in dicListTmp) lockInfoList.Add(info);
					}
					else if (result == (int)LockStateEnum.LockOthersLocked)
					{
						hasExclusiveLock = true;
					}
					else if (result == (int)LockStateEnum.LockOk)
					{
						hasAllOk = true;
					}
				}
			}

			result = (int)LockStateEnum.LockOk; // Share locking is impossible under other conditions.
			// The priority is shared, then others-locked, then ok. For example, a LockOk main
			// component plus one LockOthersLocked reference gives LockOthersLocked. A shared lock
			// anywhere gives LockSharedLocked.
			if (hasSharedLock)
			{
				result = (int)LockStateEnum.LockSharedLocked;
			}
			else if (hasExclusiveLock)
			{
				result = (int)LockStateEnum.LockOthersLocked;
			}
			else if (hasAllOk)
			{
				result = (int)LockStateEnum.LockOk;
			}

			// With no shared details, the list is empty, so one dictionary holding only the
			// combined status is returned.
			if (lockInfoList == null || lockInfoList.Count == 0)
			{
				lockInfoList.Add(new Dictionary<string, object>(){
				{"LockStatus", result},
				});
			}
			else
			{
				// Entries that already carry LockStatus keep their own value; all others receive
				// the combined status.
				foreach (IDictionary<string, object> dictionary in lockInfoList)
				{
					if (!dictionary.ContainsKey("LockStatus"))
					{
						dictionary.Add("LockStatus", result);
					}
				}
			}
			return lockInfoList;
		}

		#endregion
	}
}
