/*
 * Reads a file that must lie under the system temp folder, returns its bytes and removes it from
 * disk. DownloadFile rejects a null, empty or out-of-temp path, then opens the file with
 * delete-on-close so that closing the stream deletes it. It then calls DeleteRamdomFolder to
 * remove the folder that held the file, unless that folder is the temp folder itself.
 */
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// ファイルDL
	/// 
	/// </summary>
	public class FuncDownloadFile : BaseFunction
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region constructor

		/// <summary>
		/// Constractor
		/// </summary>
		/// <param name="funcData">FuncData</param>
		public FuncDownloadFile(DataStore.FuncData funcData)
		  : base(funcData)
		{
		}

		#endregion
		/// <summary>
		/// ファイルのダウンロード
		/// </summary>
		/// <param name="commandContext">コマンドコンテクスト</param>
		/// <param name="filePath">ファイルパス</param>
		/// <returns>ファイル内容</returns>
		public byte[] DownloadFile(CommandContext commandContext, string filePath)
		{
			try
			{
				if (filePath == null)
				{
					throw new ArgumentNullException();
				}
				// An empty path is rejected with the same exception type as a null one.
				if (string.Empty.CompareTo(filePath) == 0)
				{
					throw new ArgumentNullException();
				}

				// GetFullPath resolves ".." segments first, so C:\Temp\..\x becomes C:\x and fails
				// the prefix check below.
				string fullPath = Path.GetFullPath(filePath);
				string tempRoot = Path.GetFullPath(Path.GetTempPath());
				// The trailing separator keeps a sibling such as C:\Temp2\a from passing a prefix
				// test against C:\Temp.
				if (!tempRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				{
					tempRoot += Path.DirectorySeparatorChar;
				}
				if (!fullPath.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
				{
					throw new ArgumentException("filePath");
				}

				byte[] buf = null;

				using (FileStream fs = new FileStream(fullPath, FileMode.Open,
											FileAccess.Read, FileShare.Delete, 8, FileOptions.DeleteOnClose))
				{
					buf = new byte[fs.Length];
					fs.Read(buf, 0, (int)fs.Length);
				}
				// This runs after the using block has deleted the file, so the folder can be empty
				// by now.
				DeleteRamdomFolder(fullPath);

				return buf;
			}
			finally
			{
				log.Debug("After DownloadFile();");
			}
		}

		/// <summary>
		/// Temporary作成Fileを削除する
		/// </summary>
		/// <param name="filePath">filePath</param>
		private void DeleteRamdomFolder(string filePath)
		{
			//fileがあるフォルダー保存
			String dirName = Path.GetDirectoryName(filePath);
			// directoryがTemp配下作成されるし、TempをDeleteしないように
			if (dirName.StartsWith(Path.GetTempPath(), StringComparison.CurrentCultureIgnoreCase) && dirName.CompareTo(Path.GetTempPath()) != 0)
			{
				if (Directory.Exists(dirName))
				{                    
					// Without the recursive flag this removes only an empty folder; a folder that
					// still holds files raises IOException.
					Directory.Delete(dirName);
				}
			}
		}
	}
}
