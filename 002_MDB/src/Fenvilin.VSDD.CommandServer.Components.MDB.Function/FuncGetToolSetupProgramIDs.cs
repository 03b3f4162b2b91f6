/*
 * Reads process-instance and program details for a set of component IDs. Each result row is copied
 * into its own dictionary, with the column names as keys, and the dictionaries are returned in
 * reader order.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// GetToolSetupProgramIDsRevisedの処理に関する処理を定義したクラスです。
	/// </summary>
	class FuncGetToolSetupProgramIDs : BaseFunction
	{
		/// <summary>ログメッセージ出力オブジェクト</summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private bool isDebug;

		/// <summary>ファンクションクラスです。</summary>
		/// <param name="funcData">各DBクラス、ファイルセットクラスにアクセスするためのインスタンスを保持する</param>
		internal FuncGetToolSetupProgramIDs(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// 取得対象プログラムを取得する処理を実行するメソッドです。
		/// </summary>
		/// <param name="ctx">コマンド実行時の設定である実行モード、認証情報、オプションフラグが設定されています。</param>
		/// <param name="listComponentID">コンポーネントID</param>
		/// <returns>プロセスインスタンス情報エンティティのリスト</returns>
		public List<Dictionary<string, string>> GetToolSetupProgramIDs(CommandContext ctx, List<string> listComponentID)
		{
			List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
			// A null or empty ID list returns null, not an empty list.
			if( listComponentID==null || listComponentID.Count < 1 )
			{
				return (null);
			}
			try
			{
				using (VSDDDataReader dt = FuncData.DBManager.GetServerHandlingProcessInstance().GetToolSetupProgramIDs(listComponentID))
				{
					while (dt.Read())
					{
						string componentId = dt.GetString("ComponentID");
						string processId = dt.GetString("ProcessID");
						string instanceName = dt.GetString("InstanceName");
						string category = dt.GetString("Category");
						string processName = dt.GetString("ProcessName");
						string machineName = dt.GetString("MachineName");
						string nodeName = dt.GetString("NodeName");
						string layoutName = dt.GetString("LayoutName");
						string programName = dt.GetString("ProgramName");
						string programId = dt.GetString("ProgramID");
						string processStatus = dt.GetString("ProcessStatus");
						string assySetupName = dt.GetString("AssySetupName");
						string line = dt.GetString("Line");
						string programDisabled = dt.GetString("ProgramDisabled");
						string programStatus = dt.GetString("ProgramStatus");

						// Every dictionary has the same fifteen keys, each holding the value read
						// from the column of the same name.
						Dictionary<string, string> info = new Dictionary<string, string>();
						info["ComponentID"] = componentId;
						info["ProcessID"] = processId;
						info["InstanceName"] = instanceName;
						info["Category"] = category;
						info["ProcessName"] = processName;
						info["MachineName"] = machineName;
						info["NodeName"] = nodeName;
						info["LayoutName"] = layoutName;
						info["ProgramName"] = programName;
						info["ProgramID"] = programId;
						info["ProcessStatus"] = processStatus;
						info["AssySetupName"] = assySetupName;
						info["Line"] = line;
						info["ProgramDisabled"] = programDisabled;
						info["ProgramStatus"] = programStatus;
						result.Add(info);
					}
				}
			}
			catch (Exception e)
			{
				logger.Error(e.ToString());
			}
			return result;
		}
	}
}
