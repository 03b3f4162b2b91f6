/*
 * Writes a component's tube data to a new XML file and returns that file's path. It first makes a
 * fresh random directory under the system temp path and picks a random file name inside it. It
 * then reads the component's row from the tube-info table into a TubeInfo and serializes it there.
 * It returns null when the component has no tube row; the temp directory has already been created
 * by then.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// コンポーネントIDからXMLFilePathを返します
	/// </summary>
	public class FuncGetXmlFilePathForTube : BaseFunction
	{
		#region メンバー変数

		/// <summary>
		/// Log4net用
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		#region コンストラクタ/デストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="funcData">データストア</param>
		public FuncGetXmlFilePathForTube(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// XMLFilePathを返す
		/// </summary>
		/// <param name="commandContext">CommandContext</param>
		/// <param name="componentId">コンポーネントID</param>
		/// <returns>取得できなかったらnull</returns>
		public string GetXmlFilePathForTube(CommandContext commandContext, string componentId)
		{
			// The tube-info table is queried with the real form of the ID.
			string realId = Component.GetRealId(componentId);

			// The directory is created here, before the database is read.
			string taregtFilePath = MakeRandomFilePath();

			// Null from MakeRandomFilePath means the directory could not be made; the error is
			// logged and raised as ApplicationException.
			if (taregtFilePath == null)
			{
				string message = "Fail to make temp directory.";
				log.Error(message);
				throw new ApplicationException(message);
			} 

			TubeInfo tubeInfo = null;
			using (VSDDDataReader reader = this.FuncData.DBManager.GetServerHandlingTubeInfo().Select(realId)) {	
				// Each row replaces tubeInfo, so with several rows only the last one is written.
				while (reader.Read()) {
					tubeInfo = new TubeInfo();

					// The ID is stored in public form in the output.
					tubeInfo.ComponentID = Component.GetPublicId(reader.GetString("ComponentID"));
					
					int pipeType = 0;
					// Only PipeType is converted to a number; a non-numeric value leaves PipeType
					// unset, while the other fields are copied as strings.
					if (int.TryParse(reader.GetString("PipeType"), out pipeType))
					{
						tubeInfo.PipeType = pipeType;
					}
					tubeInfo.PipeLength = reader.GetString("PipeLength");
					tubeInfo.PipeWidth = reader.GetString("PipeWidth");
					tubeInfo.PipeHeight = reader.GetString("PipeHeight");
					tubeInfo.PipeR1 = reader.GetString("PipeR1");
					tubeInfo.PipeR2 = reader.GetString("PipeR2");
					tubeInfo.CadType = reader.GetString("CadType");

					tubeInfo.IsInner = reader.GetString("IsInner");
					tubeInfo.IsAttribute = reader.GetString("IsAttribute");
					tubeInfo.UseAttribute = reader.GetString("UseAttribute");
					tubeInfo.EnableRotate = reader.GetString("EnableRotate");
					tubeInfo.EnableFlip = reader.GetString("EnableFlip");
					tubeInfo.IsSeamLine = reader.GetString("IsSeamLine");

				}
			}

			// No row for the ID gives null rather than a file path.
			if (tubeInfo == null)
			{
				return null;
			}

			// Only reached when a row was read, so the file is written only for components that
			// have tube data.
			tubeInfo.Serialize(taregtFilePath);

			return taregtFilePath;
		}
		#endregion

		/// <summary>
		/// ランダムなフルパスを作ります
		/// </summary>
		/// <returns>作成できなかったらnull</returns>
		private string MakeRandomFilePath()
		{
			// Stays null only when an exception is caught below.
			string result = null;

			try {
				string tempDirPath = null;
				// Draws random names until one does not exist yet as a directory, so an existing
				// directory is never reused.
				do
				{
					//テンポラリディレクトリの取得
					tempDirPath = System.IO.Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				} while (Directory.Exists(tempDirPath));
				//テンプディレクトリを作る
				System.IO.Directory.CreateDirectory(tempDirPath);

				//ファイルのフルパス
				result = System.IO.Path.Combine(tempDirPath, System.IO.Path.GetRandomFileName());

			} catch (Exception ex) {
				// Any failure while choosing or creating the directory is logged and reported as
				// null.
				log.Error(ex.Message);
				return null;
			}

			// The directory exists at this point, but the file named by this path is not created
			// here.
			return result;
		}
	}
}
