/*
 * Finds the schedules that reference any of the given sheets. Sheet paths are first turned into
 * component IDs. GetAllSchedules lists each schedule's path and file name. For each schedule,
 * IsRefarenced downloads the file into a throwaway temp folder, and IsExistSheet compares the
 * sheet IDs in its XML with the requested ones. A failure on one schedule is logged and that
 * schedule is skipped, so the result may be partial.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncGetRefarenceSchedulePaths : BaseFunction
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// ファンクションクラス
		/// </summary>
		/// <param name="funcData"></param>
		public FuncGetRefarenceSchedulePaths(FuncData funcData)
			: base(funcData)
		{
		}
		/// <summary>
		/// 帳票参照推定するスケジュールシートを取得する。
		/// </summary>
		/// <param name="dmy">コマンドコンテキスト</param>
		/// <param name="sheetPaths">シートパス</param>
		/// <returns>シートパスリスト</returns>
		public IList<string> GetRefarenceSchedulePaths(CommandContext dmy, IList<string> sheetPaths)
		{
			return GetRefarenceSchedulePaths(sheetPaths);
		}
		/// <summary>
		/// 帳票参照推定するスケジュールシートを取得する。
		/// </summary>
		/// <param name="sheetPaths">シートパス</param>
		/// <returns>シートパスリスト</returns>
		public IList<string> GetRefarenceSchedulePaths(IList<string> sheetPaths)
		{
			if (sheetPaths == null)
			{
				throw new ArgumentNullException("sheetPaths");
			}
			IDbComponent cDbComponent = FuncData.DBManager.GetServerHandlingComponent();
			if (cDbComponent == null)
			{
				throw new Exception();
			}

			//シートパスからシートIdに変換する
			IList<string> sheetIds = new List<string>();
			foreach (string sheetPath in sheetPaths)
			{
				// Each path is resolved with an empty entity key. The resulting ID is added as
				// returned, with no check for failure.
				string id = cDbComponent.FindComponentId(EntityKey.Empty, sheetPath);
				sheetIds.Add(id);
			}

			//各スケジュールがシートを参照しているかチェック
			IList<string> cpnIdsWithSheetReferenced = new List<string>();
			try
			{
				// The dictionary keys are schedule paths, so the returned list holds paths, not
				// IDs.
				Dictionary<string, string> schedules = GetAllSchedules();
				foreach (KeyValuePair<string, string> item in schedules)
				{
					try
					{
						if (IsRefarenced(item.Key, item.Value, sheetIds))
						{
							// Guards against adding the same schedule twice.
							if (!cpnIdsWithSheetReferenced.Contains(item.Key))
							{
								cpnIdsWithSheetReferenced.Add(item.Key);
							}
						}
					}
					catch (Exception ex)
					{
						log.Error(ex.ToString());
					}
				}
			}
			catch (Exception e)
			{
				// An error while listing the schedules ends the scan. The matches found so far are
				// still returned.
				log.Error(e.ToString());
			}
			return cpnIdsWithSheetReferenced;
		}
		/// <summary>
		/// 全てのスケジュールシートを取得する
		/// </summary>
		/// <returns>全てのスケジュールシート</returns>
		private Dictionary<string, string> GetAllSchedules()
		{
			//スケジュールシート一覧を取得
			Dictionary<String, String> schedulesById = new Dictionary<String, String>();
			using (VSDDDataReader reader = DBManager.GetServerHandlingCommon().GetAllSchedules())
			{
				while (reader.Read())
				{
					string componentId = reader.GetString("ComponentID");
					string componentsType = reader.GetString("ComponentsType");
					string documentsName = reader.GetString("DocumentsName");
					string documentsType = reader.GetString("DocumentsType");

					// Only the first row per ComponentID is kept. Its value becomes
					// "DocumentsName.DocumentsType".
					if (!schedulesById.ContainsKey(componentId))
					{
						schedulesById.Add(componentId, documentsName + "." + documentsType);
					}
				}
			}

			//スケジュールシートパス一覧を取得
			IDbComponent cDbComponent = FuncData.DBManager.GetServerHandlingComponent();
			if (cDbComponent == null)
			{
				throw new Exception();
			}
			Dictionary<string, string> schedulesByPath = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> item in schedulesById)
			{
				string path = cDbComponent.FindComponentPath(item.Key);
				// When two IDs resolve to the same path, the first one wins.
				if (!schedulesByPath.ContainsKey(path))
				{
					schedulesByPath.Add(path, item.Value);
				}
			}

			return schedulesByPath;
		}
		/// <summary>
		/// シートが使用されているかチェック
		/// </summary>
		/// <param name="schdulePath">スケジュールパス</param>
		/// <param name="fileName">スケジュールファイル名</param>
		/// <param name="sheetIds">シートId endsWith Calendar</param>
		/// <returns>シートが使用されているか</returns>
		private Boolean IsRefarenced(string schdulePath, string fileName, IList<string> sheetIds)
		{
			// Schedules whose path starts with RECYCLER\ are treated as not referencing anything
			// and are never downloaded.
			if (schdulePath.StartsWith(@"RECYCLER\"))
			{
				return false;
			}

			bool isRefarenced = false;

			string dir = vSDDInfo.TempDirectoryPath;
			// Each call gets its own random subfolder. That folder is removed in the finally block
			// even when the download or parse throws.
			string rndPath = Path.GetRandomFileName();

			string scheduleTempDir = Path.Combine(dir, rndPath);
			try
			{
				log.DebugFormat("Path.GetRandomFileName 105 START value = {0}",scheduleTempDir);
				if (Directory.Exists(scheduleTempDir))
				{
					Directory.Delete(scheduleTempDir, true);
				}

				Directory.CreateDirectory(scheduleTempDir);

				string infName = Path.GetFileNameWithoutExtension(fileName);
				string infExt = Path.GetExtension(fileName);
				// The leading dot is removed, because GetFile takes the name and the extension
				// separately.
				infExt = infExt.Substring(1);

				//ファイルが取れない場合必ず落ちるのでそちらで捕まえる
				string scheduleFilePath = Path.Combine(scheduleTempDir, fileName);
				FuncData.VaultOperator.GetFile(schdulePath, infName, infExt, scheduleFilePath);

				isRefarenced = IsExistSheet(scheduleFilePath, sheetIds);
			}
			finally
			{
				if (Directory.Exists(scheduleTempDir))
				{
					Directory.Delete(scheduleTempDir, true);
				}
				log.DebugFormat("Path.GetRandomFileName 105 END value = {0}", scheduleTempDir);
			}
			return isRefarenced;
		}
		/// <summary>
		/// シートが使用されているか
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <param name="sheetIds">シートId</param>
		/// <returns>シートが使用されているか</returns>
		private Boolean IsExistSheet(string filePath, IList<string> sheetIds)
		{
			bool isExist = false;
			try
			{
				// <ScheduleTable>
				//   <Sheet>
				//     <ID>symbol:1a015a5e-7f4a-99a6-d62d-3cc4e30039df</ID>
				//     <Name>SMP_LAYOUT</Name>
				//     <Status>0</Status>
				//   </Sheet>
				//   <Sheet>
				//     <ID>symbol:1a015a5e-7f4a-99a6-d4bd-fcd6df38be6e</ID>
				//     <Name>L_LAYOUT2Q_L</Name>
				//     <Status>0</Status>
				//   </Sheet>
				//   :
				
				if (File.Exists(filePath))
				{
					// Load the XmlDocument with the XML.
					XmlDocument doc = new XmlDocument();
					// With no resolver, XmlDocument does not fetch external resources while
					// loading.
					doc.XmlResolver = null;
					doc.Load(filePath);

					// Only ID elements directly under /ScheduleTable/Sheet are read. The sample
					// above shows that shape.
					XmlNodeList nodes = doc.SelectNodes("/ScheduleTable/Sheet/ID");
					if (nodes.Count == 0)
					{
						return false;
					}
					IList<string> ids = new List<string>();
					foreach (XmlNode node in nodes)
					{
						// File IDs are lowercased and passed through GetRealId. The requested
						// sheetIds are compared as given, so a match needs them in the same form.
						string id = node.InnerText.ToLower();
						id = Component.GetRealId(id);
						if (!ids.Contains(id))
						{
							ids.Add(id);
						}
					}

					foreach (string sheetId in sheetIds)
					{
						if (ids.Contains(sheetId))
						{
							isExist = true;
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Parse or IO errors are logged and count as not referenced.
				log.Error(e.ToString());
			}
			return isExist;
		}
	}
}
