/*
 * Returns the root folders except those the SelectRootFolderExceptSP query filters out, as a
 * name-to-folder-ID dictionary. Calls are serialised on the instance, and debug messages are
 * logged before and after the call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// GetRootFolders処理に関する処理を定義したクラスです。
	/// </summary>
	public class FuncGetRootFolders : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>ファンクションクラス</summary>
		public FuncGetRootFolders(FuncData funcData)
			: base(funcData){}

		/// <summary>
		/// GetRootFolders処理を実行するメソッドです。
		/// </summary>
		/// <param name="commandContext">コマンドに関する情報</param>
		/// <returns>ルートフォルダ名とフォルダIDの辞書</returns>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public Dictionary<string, string> GetRootFolders(CommandContext commandContext)
		{
			logger.Debug("Before GetRootFolders();");
			
			IDbFolder cDbFolder = FuncData.DBManager.GetServerHandlingFolder();
			// A missing folder handler throws a plain Exception before any query runs.
			if (cDbFolder == null)
			{
				throw new Exception();
			}
			try
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				using (VSDDDataReader dtFolder = cDbFolder.SelectRootFolderExceptSP())
				{

					while (dtFolder.Read())
					{
						String name = dtFolder.GetString("Name");
						String id = dtFolder.GetString("FolderID");
						// Dictionary.Add throws if two root folders share the same name.
						result.Add(name, id);
					}
					return result;
				}
			}
			finally
			{
				logger.Debug("After GetRootFolders();");
			}
		}
	}
}
