/*
 * Computes a lock state for the components in a folder tree by comparing each lock holder with the
 * caller's computer, user and application names. One component-lock query runs for the folder, or
 * for the root when the key is empty. The rows are folded into a LockStateEnum value, which is
 * returned as an int.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
	using System;
	using System.Data;
	using System.Reflection;

	using log4net;

	using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
	using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
	using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
	using Fenvilin.VSDD.Commons;
	using Fenvilin.VSDD.Components;
	using Fenvilin.VSDD.Components.Persistences;
	using Fenvilin.VSDD.CommandServer.Components.Persistences;
	using System.Collections;
	using Fenvilin.VSDD.CommandServer.MDB.Accessor;

	/// <summary>
	/// [VSDDサーバーMDB]フォルダツリー配下にある自間がロックしているコンポーネントのロック数
	/// </summary>
	///
	/// <remarks>
	/// <para>作成日:2007/09/22</para>
	/// </remarks>
	///
	internal class ComLoadLockStatusInFolderTree : BaseFunction
	{
		/// <summary>
		/// ロガー
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		///  コンストラクタ
		/// </summary>
		/// <param name="funcData">Function の設定情報</param>
		///
		internal ComLoadLockStatusInFolderTree(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// フォルダツリー配下にある自間がロックしているコンポーネントのロック数を取得します。
		/// </summary>
		/// <param name="folderKey">指定したフォルダのEntityKey</param>
		/// <returns>ロック数を返す</returns>
		///
		internal int LoadLockStatusInFolderTree(IEntityKey folderKey, string computerName, string userName, string applicationName)
		{
			bool isRoot = false;
			// A key with both handle and path empty counts as the root; isRoot goes to the query
			// together with the folder id.
			if (String.IsNullOrEmpty(folderKey.Handle) && String.IsNullOrEmpty(folderKey.Path))
			{
				isRoot = true;
			}

			// Folder.GetRealId receives the handle even when it is empty, as in the root case.
			System.Collections.Hashtable dics = new System.Collections.Hashtable(){
				{ "@folderId", Folder.GetRealId(folderKey.Handle) }
			};

			IDbComponentLock dbcl = this.DBManager.GetServerHandlingComponentLock();

			// With no lock rows the result stays LockOk.
			int lockStatus = (int)LockStateEnum.LockOk;

			using (VSDDDataReader sdr = dbcl.LoadLockStatusInFolderTree(dics, isRoot))
			{
				while (sdr.Read())
				{
					// Columns are read by position (0 member id, 1 computer, 2 user, 3
					// application), and each value is cast straight to string.
					string memberID = (string)sdr.GetValue(0);
					string lock_computerName = (string)sdr.GetValue(1);
					string lock_userName = (string)sdr.GetValue(2);
					string lock_applicationName = (string)sdr.GetValue(3);

					// All three names are compared case-insensitively, and each row where all
					// match sets LockHaveLock.
					if ((String.Compare(computerName, lock_computerName, true) == 0)
						&& (String.Compare(userName, lock_userName, true) == 0)
						&& (String.Compare(applicationName, lock_applicationName, true) == 0))
					{
						lockStatus = (int)LockStateEnum.LockHaveLock;
					}
					else
					{
						// The first lock held by anyone else stops the scan with LockOthersLocked,
						// even after own-lock rows; rows (own, other) give LockOthersLocked, and
						// rows (own, own) give LockHaveLock.
						lockStatus = (int)LockStateEnum.LockOthersLocked;
						break;
					}
				}
			}
			return lockStatus;
		}
	}
}
