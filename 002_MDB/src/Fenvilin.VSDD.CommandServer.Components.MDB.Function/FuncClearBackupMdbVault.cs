/*
 * Deletes the backup files and folders recorded in the running backup state, then clears that
 * record.
 */
using Fenvilin.VSDD.Commons;
using log4net;
using System.Reflection;
using System.IO;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncClearBackupMdbVault
    {
        #region Constructors

        public FuncClearBackupMdbVault()
        {
        }
        #endregion

        #region Public Methods

        public bool ClearBackupMdbVault()
        {
			logger.Info("START");
			foreach (string path in BackupRestoreRunningState.LoadBackUpMdbVaultList())
			{
				try
				{
					if (File.Exists(path))
					{
						logger.InfoFormat("Delete after bakup.File path:{0}", path);
						File.Delete(path);
						string folderPath = Path.GetDirectoryName(path);
						DirectoryInfo info = new DirectoryInfo(folderPath);
						// Removes the containing folder once it holds no files; a folder that
						// still has subfolders raises an IOException, which is logged.
						if (0 == info.GetFiles().Length)
						{
							Directory.Delete(folderPath);
						}
						continue;
					}
					if (Directory.Exists(path))
					{
						logger.InfoFormat("Delete after bakup.Directory path:{0}", path);
						deleteDirectory(path);
						continue;
					}
					logger.InfoFormat("Delete after bakup.Not exist Path:{0}", path);
				}
				catch (IOException ioe)
				{
					// Only IO failures are logged and skipped, and the loop moves on to the next
					// path.
					logger.Error(ioe.ToString());
				}
			}
			// The record is cleared even if some deletions failed, and the method always returns
			// true.
			BackupRestoreRunningState.ClearBackUpMdbVault();
			return true;
        }

		private void deleteDirectory(string path)
		{
			DirectoryInfo directory = new DirectoryInfo(path);
			foreach (FileSystemInfo fsi in directory.GetFileSystemInfos("*", SearchOption.TopDirectoryOnly))
			{
				if ((fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					fsi.Attributes = FileAttributes.Directory;
					deleteDirectory(fsi.FullName);
				}
				else
				{
					// Resetting attributes removes read-only flags that would make the recursive
					// Delete fail.
					fsi.Attributes = FileAttributes.Normal;
				}
			}
			directory.Delete(true);
		}
        #endregion
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


	}
}
