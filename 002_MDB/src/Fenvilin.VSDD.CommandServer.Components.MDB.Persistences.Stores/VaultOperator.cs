/*
 * Keeps a server-side vault of element and program files in step with the process tables in the
 * database. AddFile, RenameFile, CopyElementFolder, ImportVault and DeleteFile change vault files,
 * and any uploaded or copied SEM data is parsed by updateProcessInformation, which rewrites the
 * ProcessInstance, PartProcessing, ToolSetup and Components rows through PIUpdateInsert. The
 * Evacuate methods move files or folders aside to ".TEMP" names and record them in two maps. A
 * later Commit deletes those copies, and RollBack moves them back. While a backup runs, every
 * removal is replaced by a copy plus an entry on a shared deletion list, so the backup still sees
 * the original files.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Data.SqlClient;
using log4net;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.Metadata;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Security;
using Fenvilin.VSDD.Components;
using Microsoft.VisualBasic.FileIO;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using PISearchConditions = Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores
{
	/// <summary>
	/// Provides operations of vault.
	/// </summary>
	public class VaultOperator : DefaultVaultOperator
	{
		/// <summary>
		/// Logger for this class only; the debug lines written around temporary paths use it to
		/// pair START and END entries.
		/// </summary>
		private ILog log = LogManager.GetLogger(typeof(VaultOperator));
		/// <summary>
		/// Maps each evacuated vault folder path to its ".TEMP" sibling. EvacuateVaultFolder fills
		/// it, and Commit and RollBack read it and clear it.
		/// </summary>
		private Dictionary<string, string> evacuateVaultFolderPaths = new Dictionary<string, string>();
		/// <summary>
		/// Maps each evacuated program file path to its ".TEMP" copy. EvacuateProgramFile fills it,
		/// and Commit and RollBack read it and clear it.
		/// </summary>
		private Dictionary<string, string> evacuateVaultFilePaths = new Dictionary<string, string>();

		/// <summary>
		/// Table names passed to ComDoUpdateInsert when PIUpdateInsert writes the rows it builds
		/// from the SEM data.
		/// </summary>
		private const string TABLE_PROCESS_INSTANCE = "ProcessInstance";
		private const string TABLE_PART_PROCESSING = "PartProcessing";
		private const string TABLE_TOOL_SETUP = "ToolSetup";
		private const string TABLE_COMPONENTS = "Components";
        private List<KeyValuePair<string, string>> _weldData = null;
        private ComponentFormatVersion formatVersion;

        #region Constructor and Destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="func"></param>
        public VaultOperator(FuncData func)
			: base(func)
		{
		}
        #endregion

        public List<KeyValuePair<string, string>> WeldData { get { return this._weldData; } }

        /// <summary>
        /// Defaults to true. PIUpdateInsert reads it when writing Components rows: true sends the
        /// customer name and the three assembly sizes, false sends only the customer name.
        /// </summary>
        private bool isSetAssemblySize = true;
        public bool IsSetAssemblySize
        {
            // Write-only: no getter, so callers can set the flag but cannot read it back.
            set
            {
                this.isSetAssemblySize = value;
            }
        }

        /// <summary>
        /// Root of vault.
        /// </summary>
        protected override string RootPath
		{
			get
			{
				// Builds the vault root as the configured vault directory, then a separator, then
				// the server type name of the current function data, e.g. a vault directory of "V"
				// and a server type "T" give "V", separator, "T".
				StringBuilder sb = new StringBuilder();
				string vaultDir = Fenvilin.VSDD.Commons.vSDDInfo.VaultDirectoryPath;
				sb.Append(vaultDir).Append(VaultPathSeparatorChar).Append(funcData.ServerTypeName);
				return sb.ToString();
			}
		}

		/// <summary>
		/// The slot for enable to get configuration class for connectiong DB. 
		/// </summary>
		/// <returns></returns>
		protected override System.Configuration.Configuration GetConfiguration()
		{
			// Opens the .config file of the assembly that holds this class (the library file, not
			// the host process), so database settings come from the configuration file beside it.
			return ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Adds a new file.
		/// </summary>
		/// <param name="folderPath"></param>
		/// <param name="elementPath"></param>
		/// <param name="fileName"></param>
		/// <param name="fileTypeNo"></param>
		/// <param name="documentFilePath"></param>
		public override void AddFile(string folderPath, string elementPath, string fileName, string fileTypeNo, string documentFilePath)
		{
			#region Validation
			// The extension is taken from the logical file name, not from documentFilePath, so a
			// ".SEM" upload is recognised even when the source sits under a temporary name.
			string extension = Path.GetExtension(fileName);
			if (string.Compare(extension, ".SEM", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				// CanSaveSEM compares the element's sub component types with how the SEM was
				// produced; a rejected file throws before anything is written to the vault.
				if (CanSaveSEM(elementPath, fileName, documentFilePath) == false)
				{
					throw new Exception("IsConvertedFromBMF is invalid.");
				}
			}
			#endregion

            // The element type of the target decides how the SEM reader interprets process data;
            // "MOL" is matched case-insensitively.
            bool isMOL = false;
            if (string.Compare(Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath), "MOL", true) == 0)
            {
                isMOL = true;
            }

			// The folder path is joined directly to the file name below, so this path is expected
			// to end with a separator.
			string vaultFolderPath = GetElementVaultFolderPath(folderPath, elementPath);
			var vaultFolderInfo = new DirectoryInfo(vaultFolderPath);
			if (!IsExistsVault(vaultFolderInfo))
			{
				CreateVaultFolder(vaultFolderPath);
			}

			var sourceFileInfo = new FileInfo(documentFilePath);
			// The vault name is the file name, the file type separator and the type number, e.g.
			// "part.SEM", separator, "11000"; a different type number gives a separate vault file.
			string vaultFilePath = vaultFolderPath + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo;
			var checkVaultFileInfo = new FileInfo(vaultFilePath);
			// FileInfo.CopyTo without overwrite throws when the target exists, so an existing
			// vault file is deleted first; the upload replaces it.
			if (IsExistsVault(checkVaultFileInfo))
			{
				checkVaultFileInfo.Delete();
				checkVaultFileInfo = new FileInfo(vaultFilePath);
			}
			sourceFileInfo.CopyTo(vaultFilePath);

			// Takes the new file off the backup deletion list so that an earlier queued deletion
			// of the same path does not remove the fresh copy.
			RemoveBackUpDeleteList(vaultFilePath);

			if (string.Compare(extension, ".SEM", StringComparison.CurrentCultureIgnoreCase) == 0)
			{
                // With waitToReadSEM true (the default) the SEM is parsed now. Otherwise the call
                // is queued on AfterWorkMethodList and runs after the current work.
                if (this.waitToReadSEM)
                {
                    // Parses the copy now in the vault, not the uploaded source, and rewrites the
                    // process tables for this element.
                    updateProcessInformation(elementPath, null, vaultFilePath, isMOL);
                }
                else
                {
                    // メソッドの引数設定
                    Object[] param = new Object[] { elementPath, null, vaultFilePath, isMOL };
                    // メソッドの引数設定と引数値の型設定
                    Type[] type_param = new Type[] { typeof(string), typeof(string), typeof(string), typeof(bool) };

                    // クラス名, メソッド名, 引数値設定, メソッドの引数値の型設定
                    this.funcData.AfterWorkMethodList.Add(typeof(VaultOperator), "updateProcessInformation", param, type_param);
                }
			}
		}

		/// <summary>
		/// Renames a exist file.
		/// </summary>
		/// <param name="parentFolderPath"></param>
		/// <param name="elementPath"></param>
		/// <param name="oldFileName"></param>
		/// <param name="oldFileTypeNo"></param>
		/// <param name="newFileName"></param>
		/// <param name="newFileTypeNo"></param>
		public override void RenameFile(string parentFolderPath, string elementPath, string oldFileName, string oldFileTypeNo, string newFileName, string newFileTypeNo)
		{
			// Both names are resolved against the same element folder, so only the file name and
			// type number change, never the folder.
			string vaultFolderPath = GetElementVaultFolderPath(parentFolderPath, elementPath);

			string oldVaultFilePath = vaultFolderPath + oldFileName + vSDDPath.FileTypeSeparatorChar + oldFileTypeNo;
			var vaultFileInfo = new FileInfo(oldVaultFilePath);
			// A missing source file makes the rename a silent no-op instead of an error.
			if (!IsExistsVault(vaultFileInfo))
			{
				return;
			}

			string newVaultFilePath = vaultFolderPath + newFileName + vSDDPath.FileTypeSeparatorChar + newFileTypeNo;
			// During a backup the old file has to stay where it is, so it is copied to the new
			// name and the old path is queued for later deletion. Otherwise it is moved.
			if (this.IsBackupRunning())
			{
				vaultFileInfo.CopyTo(newVaultFilePath);

				AddBackUpDeleteList(oldVaultFilePath);
			}
			else
			{
				// FileInfo.MoveTo throws if a file with the new name already exists; no overwrite
				// is attempted.
				vaultFileInfo.MoveTo(newVaultFilePath);
			}
		}

		/// <summary>
		/// Renames element folder.
		/// </summary>
		/// <param name="parentFolderPath"></param>
		/// <param name="elementPath"></param>
		/// <param name="newElementName"></param>
		public override void RenameElementFolder(string parentFolderPath, string elementPath, string newElementName)
		{
			// The current folder is resolved with the rename-specific lookup, while the new name
			// is resolved with the ordinary GetElementVaultFolderPath below.
			string vaultFolderPath = GetElementVaultFolderPathByRenameFolder(elementPath);

			var vaultFolderInfo = new DirectoryInfo(vaultFolderPath);
			// If the element has no vault folder there is nothing to rename, and the method
			// returns quietly.
			if (!IsExistsVault(vaultFolderInfo))
			{
				return;
			}

			string parentPath = vSDDPath.GetParentPath(elementPath);
			string newPath = vSDDPath.Combine(parentPath, newElementName);
			string newVaultFolderPath = GetElementVaultFolderPath(newPath);

			// The folder is first moved to a randomly named sibling under the same parent and only
			// then to the new name, so the final MoveTo always starts from a path different from
			// both the old and the new name.
			string randomName = Path.GetRandomFileName();
			string tempPath = vSDDPath.Combine(parentPath, randomName);
			string tempVaultFolderPath = GetElementVaultFolderPath(tempPath);
            // The START/END debug pair logs the temporary folder so that a leftover random-named
            // folder can be traced.
            log.DebugFormat("Path.GetRandomFileName 116 START value = {0}", tempVaultFolderPath);

            // During a backup the original folder must survive, so it is copied to the temporary
            // name, the original is queued for deletion, and the copy becomes the folder that gets
            // renamed.
            if (this.IsBackupRunning())
            {
                FileSystem.CopyDirectory(vaultFolderPath, tempVaultFolderPath);

                AddBackUpDeleteList(vaultFolderPath);

				vaultFolderInfo = new DirectoryInfo(tempVaultFolderPath);
            }
            else
            {
                vaultFolderInfo.MoveTo(tempVaultFolderPath);
            }

            // In both branches vaultFolderInfo now points at the temporary folder; this move gives
            // it its final name.
            vaultFolderInfo.MoveTo(newVaultFolderPath);
            log.DebugFormat("Path.GetRandomFileName 116 END value = {0}", tempVaultFolderPath);
        }

        /// <summary>
        /// Copies element folder.
        /// </summary>
        /// <param name="sourceElementPath">source elememt path.</param>
        /// <param name="destinationElementPath">copied new element path.</param>
		public void CopyElementFolder(string sourceElementPath, string destinationElementPath, bool isResetBlankSchedule = false)
        {
			bool isMOL = false;
            // The MOL flag comes from the destination element because the SEM files are parsed
            // again under the destination's identity.
            if (string.Compare(Fenvilin.VSDD.Commons.vSDDPath.GetElementType(destinationElementPath), "MOL", true) == 0)
            {
                isMOL = true;
            }

            // Source folder.
			string sourceVaultFolderPath = GetElementVaultFolderPath(sourceElementPath);
            // Destination folder.
            string destinationVaultFolderPath = GetElementVaultFolderPath(destinationElementPath);
            var checkVaultFolderInfo = new DirectoryInfo(destinationVaultFolderPath);

            // Any existing destination folder is removed with its contents, so the copy replaces
            // the destination and never merges into it.
            if (IsExistsVault(checkVaultFolderInfo))
            {
                checkVaultFolderInfo.Delete(true);
            }

            CreateVaultFolder(destinationVaultFolderPath);

			checkVaultFolderInfo = new DirectoryInfo(sourceVaultFolderPath);
			if (IsExistsVault(checkVaultFolderInfo))
			{
				// The trailing character is cut off the destination path, so CopyFolderContents
				// gets the folder path without its closing separator.
				CopyFolderContents(checkVaultFolderInfo, destinationVaultFolderPath.Substring(0, destinationVaultFolderPath.Length - 1));
			}

			checkVaultFolderInfo = new DirectoryInfo(destinationVaultFolderPath);
			// After copying, each file in the destination's top level is checked. Files with
			// extension .11000 re-register process data for the destination element; blank
			// schedule files are updated only when isResetBlankSchedule is true.
			foreach (FileInfo fileInfo in checkVaultFolderInfo.GetFiles())
            {
                if (fileInfo.Extension.Equals(".11000"))
                {
					// The process information is read from the destination copy, so the rows point
					// at the new element and not the source.
					updateProcessInformation(destinationElementPath, null, Path.Combine(destinationVaultFolderPath, fileInfo.Name), isMOL);
				}
				else
				{
					if(isBlankScheduleDocument(fileInfo.Extension) & isResetBlankSchedule)
					{
						ComUploadDocument comUploadDocument = new ComUploadDocument(funcData);
						// Builds the file path by joining with a literal backslash, and passes it
						// with the destination element to ComUploadDocument to refresh the blank
						// schedule result.
						comUploadDocument.UpdateBlankScheduleResult(destinationElementPath,destinationVaultFolderPath + "\\" + fileInfo.Name);
					}
				}
            }
        }

		/// <summary>
		/// Receives an extension including its dot, e.g. ".21100"; it returns true for ".21100",
		/// ".22100" and ".23100" and false for anything else, including null.
		/// </summary>
		private bool isBlankScheduleDocument(string fileTypeNo)
		{
			if (fileTypeNo == ".21100" |  fileTypeNo == ".22100" || fileTypeNo == ".23100")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public string GetVaultBlankingFilePath(string elementPath)
		{
			// Scans only the top level of the element's vault folder and returns the first blank
			// schedule file found, or null when none matches.
			string vaultFolderPath = GetElementVaultFolderPath(elementPath);
			var checkVaultFolderInfo = new System.IO.DirectoryInfo(vaultFolderPath);

			foreach (FileInfo fileInfo in checkVaultFolderInfo.GetFiles())
			{
				if (isBlankScheduleDocument(fileInfo.Extension))
				{
					// FileInfo.FullName is already absolute, so Path.Combine returns it as it
					// stands and the result is the file's full path.
					return (System.IO.Path.Combine(vaultFolderPath, fileInfo.FullName));
				}
			}
			return null;
		}

        /// <summary>
        /// Moves element folder.
        /// </summary>
        /// <param name="sourceElementPath"></param>
        /// <param name="destinationElementPath"></param>
        public void MoveElementFolder(
            string sourceElementPath,
            string destinationElementPath)
        {
			// Implemented as copy then delete, so the destination is rebuilt and its SEM files are
			// parsed again before the source folder is removed; isResetBlankSchedule keeps its
			// default of false.
			CopyElementFolder(sourceElementPath, destinationElementPath);
            DeleteElementFolder(sourceElementPath);
        }

        /// <summary>
        /// Deletes element folder.
        /// </summary>
        /// <param name="elementPath"></param>
        public override void DeleteElementFolder(string elementPath)
        {
            // Resolves the element's vault folder and hands it to the base class's
            // DeleteVaultFolder.
            string vaultFolderPath = GetElementVaultFolderPath(elementPath);

            DeleteVaultFolder(vaultFolderPath);
        }

        /// <summary>
        /// Evacuates element folder.
        /// </summary>
        /// <param name="elementPath"></param>
        public void EvacuateElementFolder(string elementPath)
        {
            // Moves the element's vault folder aside with EvacuateVaultFolder so that Commit can
            // discard it or RollBack can restore it.
            string vaultFolderPath = GetElementVaultFolderPath(elementPath);

            EvacuateVaultFolder(vaultFolderPath);
        }

        /// <summary>
        /// Evacuates vault folder.
        /// </summary>
        /// <param name="vaultFolderPath"></param>
        private void EvacuateVaultFolder(string vaultFolderPath)
        {
            // A folder that does not exist is ignored: nothing is recorded, so Commit and RollBack
            // skip it.
            if (Directory.Exists(vaultFolderPath))
            {
                var tempVaultPath = string.Empty;
                var checkVaultFolderPath = vaultFolderPath;
                // A trailing separator is dropped first, so "X\A\" becomes "X\A" and the evacuated
                // copy is the sibling "X\A.TEMP", not a child "X\A\.TEMP".
                if (checkVaultFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    checkVaultFolderPath = Path.GetDirectoryName(checkVaultFolderPath);
                }
                tempVaultPath = checkVaultFolderPath + ".TEMP";

                int deleteRetry = 0;
                while (true)
                {
                    try
                    {
                        // A ".TEMP" folder left over from an earlier run is removed first, so the
                        // move or copy below always starts from an empty target.
                        if (Directory.Exists(tempVaultPath))
                        {
                            Directory.Delete(tempVaultPath, true);
                        }

                        if (this.IsBackupRunning())
                        {
                            // In backup mode the files stay in place: every file from all
                            // subfolders is copied by name into the top level of the ".TEMP"
                            // folder, and each original is queued for later deletion.
                            if (!Directory.Exists(tempVaultPath))
                            {
                                Directory.CreateDirectory(tempVaultPath);
                            }

                            var vaultFolderInfo = new DirectoryInfo(vaultFolderPath);
                            var files = vaultFolderInfo.GetFiles("*", System.IO.SearchOption.AllDirectories);
                            foreach (var eachFile in files)
                            {
                                eachFile.CopyTo(Path.Combine(tempVaultPath, eachFile.Name));

                                AddBackUpDeleteList(eachFile.FullName);
                            }
                        }
                        else
                        {
                            // Outside a backup the whole folder is moved, so the original path no
                            // longer exists until Commit or RollBack.
                            Directory.Move(vaultFolderPath, tempVaultPath);
                        }

                        // Only the first evacuation of a path is recorded, so RollBack restores
                        // the earliest saved state even if the same folder is evacuated again in
                        // one transaction.
                        if (!evacuateVaultFolderPaths.ContainsKey(vaultFolderPath))
                        {
                            evacuateVaultFolderPaths.Add(vaultFolderPath, tempVaultPath);
                        }
                    }
                    catch (Exception)
                    {
                        // Retries delete.
                        if (deleteRetry < deleteRetryMax_)
                        {
                            // Wait the transaction is finished.
                            Thread.Sleep(deleteWaitMillisec_);
                            // Each failure sleeps deleteWaitMillisec_ and runs the whole block
                            // again, from deleting the ".TEMP" folder. After deleteRetryMax_
                            // retries, i.e. deleteRetryMax_ + 1 attempts, the exception is
                            // rethrown.
                            deleteRetry++;
                            continue;
                        }

                        throw;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Evacuates vault folder by ProgramIds.
        /// </summary>
        /// <param name="programIds"></param>
        public void EvacuateVaultFolderByProgramIds(List<string> programIds)
        {
            // A null list is accepted and does nothing; each id is evacuated on its own, so a
            // failure part way through leaves the earlier ids already evacuated.
            if (programIds != null)
            {
                foreach (var programId in programIds)
                {
                    EvacuateVaultFolderByProgramId(programId);
                }
            }
        }

        /// <summary>
        /// Evacuates vault folder by ProgramId.
        /// </summary>
        /// <param name="programId"></param>
        public void EvacuateVaultFolderByProgramId(string programId)
        {
            // Resolves the program's own vault folder, not an element folder, and evacuates it
            // whole.
            string vaultFolderPath = GetProgramVaultFolderPath(programId);

            EvacuateVaultFolder(vaultFolderPath);
        }

		/// <summary>
		/// Evacuate program file.
		/// </summary>
		/// <param name="programId"></param>
		/// <param name="fileName"></param>
		/// <param name="fileTypeNo"></param>
		public void EvacuateProgramFile(string programId, string fileName, string fileTypeNo)
		{
            // Gets program vault folder path.
			string vaultFolderPath = GetProgramVaultFolderPath(programId);
            // An empty program folder path means there is no folder for this id, and the method
            // returns without doing anything.
            if (string.IsNullOrEmpty(vaultFolderPath))
            {
                return;
            }

            // Gets file path.
			string vaultFilePath = vaultFolderPath + System.IO.Path.DirectorySeparatorChar + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo;
			// The program folder path is joined with an explicit directory separator, unlike
			// element folder paths, which are concatenated directly.
			var fileInfo = new FileInfo(vaultFilePath);
			// A file that is not in the vault is skipped silently, and nothing is recorded for
			// rollback.
			if (!IsExistsVault(fileInfo))
			{
				return;
			}

			try
			{
                // Evacutes file.
				string tempFilePath = vaultFilePath + ".TEMP";
                if (this.IsBackupRunning())
                {
                    fileInfo.CopyTo(tempFilePath);

                    AddBackUpDeleteList(vaultFilePath);
                }
                else
                {
                    fileInfo.MoveTo(tempFilePath);
                }

                // Only the first evacuation of a file path is recorded, so RollBack brings back
                // the oldest copy.
                if (!evacuateVaultFilePaths.ContainsKey(vaultFilePath))
                {
                    evacuateVaultFilePaths.Add(vaultFilePath, tempFilePath);
                }


                // When all files was evacuted and deleted, removes a folder.
                string[] files = Directory.GetFiles(vaultFolderPath);
				// When the move leaves the program folder without files, the folder itself is
				// evacuated too. In backup mode the original file is still there, so this does not
				// trigger.
				if (files.Length == 0)
				{
					EvacuateVaultFolder(vaultFolderPath);
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged as warnings; the caller is not told and carries on as
				// if the file had been evacuated.
				log.Warn(ex.ToString());
            }
        }


        /// <summary>
        /// Deletes file.
        /// </summary>
        /// <param name="elementPath"></param>
        /// <param name="fileName"></param>
        /// <param name="fileTypeNo"></param>
        public override void DeleteFile(string elementPath, string fileName, string fileTypeNo)
        {
            string vaultFolderPath=null;
            // Paths under the program document folder plus a backslash name a program and not an
            // element. For a folder "P" and path "P\123", the removal of the prefix length + 1
            // characters leaves the program id "123".
            if (elementPath.StartsWith(Fenvilin.VSDD.Commons.vSDDInfo.VaultProgramDocumentFolder + "\\"))
            {
                string programId = elementPath.Remove(0, Fenvilin.VSDD.Commons.vSDDInfo.VaultProgramDocumentFolder.Length + 1);
                vaultFolderPath = GetProgramVaultFolderPath(programId);
            }
            else
            {
                vaultFolderPath = GetElementVaultFolderPath(elementPath);
            }

			// The name uses the same folder + file name + type separator + type number pattern as
			// AddFile, so both methods address the same vault file.
			string vaultFilePath = vaultFolderPath + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo;
			var checkVaultFileInfo = new FileInfo(vaultFilePath);
			if (IsExistsVault(checkVaultFileInfo))
			{
				// During a backup the file is only queued for deletion and stays on disk until the
				// backup handles the list.
				if (this.IsBackupRunning())
				{
					AddBackUpDeleteList(vaultFilePath);
				}
				else
				{
					checkVaultFileInfo.Delete();
				}
			}
        }

        protected void DeleteProgramFolder(string programID)
        {
            // Removes a program's whole vault folder. DeleteProgramData calls it at the end of
            // PIUpdateInsert for programs whose tool setup rows could not be updated.
            string vaultFolderPath = GetProgramVaultFolderPath(programID);
            if (Directory.Exists(vaultFolderPath))
            {
                if (this.IsBackupRunning())
                {
                    AddBackUpDeleteList(vaultFolderPath);
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(vaultFolderPath);
                    // Read-only attributes are cleared first because a recursive Directory delete
                    // fails on read-only files.
                    RemoveReadonlyAttribute(di);
                    di.Delete(true);
                }
            }
        }


        /// <summary>
        /// Import files of vault to inputted folder.
        /// </summary>
        /// <param name="elementPath">The path of component.</param>
        /// <param name="sourcePath">the path of destination. Can set a folder path or a file path.</param>
        /// <param name="exportFileVersion"></param>
        public override void ImportVault(string elementPath, string sourcePath, string exportFileVersion, IDictionary<string, string> subNameDic)
        {
            // The MOL flag is taken from the target element and passed to every SEM parse below.
            bool isMOL = false;
            if (string.Compare(Fenvilin.VSDD.Commons.vSDDPath.GetElementType(elementPath), "MOL", true) == 0)
            {
                isMOL = true;
            }

            string vaultFolderPath = GetElementVaultFolderPath(elementPath);
            var checkVaultFolderInfo = new DirectoryInfo(vaultFolderPath);
            if (!IsExistsVault(checkVaultFolderInfo))
            {
                CreateVaultFolder(vaultFolderPath);
            }

            // Only the top-level files of sourcePath are read, so sourcePath is treated as a
            // folder here.
            var sourceFolderInfo = new DirectoryInfo(sourcePath);

			foreach (var fileInfo in sourceFolderInfo.GetFiles())
			{
				// This extension check is case-sensitive. Matching files get a GUID rewrite before
				// copying, and a failed rewrite is only logged; the copy still happens.
				if (string.Compare(fileInfo.Extension, ".11000") == 0)
				{
					if (SEMHandlerWrapper.ChangeSemSameGuid(fileInfo.FullName) == false)
					{
						log.ErrorFormat("Failed to update GUID of SEM file");
					}
				}
				string copyFileName = string.Empty;
				// Adds a separator only when the vault folder path does not already end with one,
				// so either form of the path gives "folder\name".
				if (vaultFolderPath.EndsWith(VaultPathSeparatorChar.ToString()))
				{
					copyFileName = vaultFolderPath + fileInfo.Name;
				}
				else
				{
					copyFileName = vaultFolderPath + VaultPathSeparatorChar + fileInfo.Name;
				}
                // Existing vault files of the same name are deleted first because FileInfo.CopyTo
                // without overwrite throws on an existing target.
                if (File.Exists(copyFileName))
                {
                    File.Delete(copyFileName);
                }
                fileInfo.CopyTo(copyFileName);

                // Takes the imported file off the backup deletion list so an earlier queued
                // deletion does not remove it.
                RemoveBackUpDeleteList(copyFileName);
            }
            


			// Every .11000 file now in the vault folder is parsed, including ones that were there
			// before the import, with the export version and isExecuteImport set to true.
			foreach (FileInfo fileInfo in checkVaultFolderInfo.GetFiles())
            {
                if (fileInfo.Extension.Equals(".11000"))
                {
					updateProcessInformation(elementPath, null, fileInfo.FullName, isMOL, exportFileVersion, true);
                }
            }
        }

        #region Process Information

        /// <summary>
        /// Public four-argument entry used both directly and by the AfterWorkMethodList call queued
        /// in AddFile; it runs the full update with no export version and isExecuteImport false.
        /// </summary>
        public void updateProcessInformation(
            string OwnerElementPath, 
            string OwnerComponentID,
            string SemFilePath,
            bool isMOL)
        {
            this.updateProcessInformation(OwnerElementPath, OwnerComponentID, SemFilePath, isMOL, null, false);
        }

        /// <summary>
        /// Parses one SEM file and rewrites the process tables for its owner. SqlException is
        /// rethrown, any other error is logged and swallowed, and the temporary copy is always
        /// removed.
        /// </summary>
        private void updateProcessInformation(
			string OwnerElementPath,
			string OwnerComponentID,
			string SemFilePath,
            bool isMOL,
            string exportFileVersion,
            bool isExecuteImport
			)
		{
            string tempFilePath = null;
            try
			{
				// At least one owner identifier and a SEM path are needed; without them the method
				// returns and changes nothing.
				if ((string.IsNullOrEmpty(OwnerElementPath) && string.IsNullOrEmpty(OwnerComponentID)) ||
					string.IsNullOrEmpty(SemFilePath))
				{
					return;
				}

                // The temporary copy takes the vault file name without its last extension, e.g.
                // "part.SEM.11000" becomes "part.SEM" in the temp folder, and an existing temp
                // file of that name is overwritten.
                tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(SemFilePath));
                log.DebugFormat("Path.GetTempPath 307 START value = {0}", tempFilePath);

                File.Copy(SemFilePath, tempFilePath, true);

                List<System.Collections.Generic.Dictionary<string, string>> toolsetups
                    = SEMHandlerWrapper.GetProcessInformationFromSEM(tempFilePath, isMOL);

                // A null result stops the update before any rows are deleted. An empty list is
                // only logged, so the old rows are still deleted below and nothing new is
                // inserted.
                if (toolsetups == null)
                {
                    log.Error("ProcessInformation is null");
                    return;
                }
                else if (toolsetups.Count <= 0)
                {
                    log.Error("ProcessInformation count = 0");
                }

                // Any exception from PIUpdateInsert other than SqlException, such as a malformed
                // export version, ends in the generic catch below and is only logged.
                this.PIUpdateInsert(OwnerElementPath, OwnerComponentID, toolsetups, exportFileVersion, isExecuteImport);
            }
            catch (SqlException)
			{
				throw;
			}
			catch (Exception ex)
			{
				//エラーは無視
				log.Error(ex.ToString());
			}
            finally
            {
                log.DebugFormat("Path.GetTempPath 307 END value = {0}", tempFilePath);

                // The temporary copy is deleted whether the update succeeded or not; a failed
                // delete is ignored so the original outcome stands.
                if (tempFilePath != null && File.Exists(tempFilePath))
                {
                    try
                    {
                        File.Delete(tempFilePath);
                    }
                    catch
                    {
                        //無視する
                    }
                }
            }
		}

        /// <summary>
        /// Rebuilds the process rows for an owner and its sub components from the parsed tool setup
        /// dictionaries. It deletes the old rows, builds one row per table for each dictionary,
        /// upserts them, then re-links existing programs to the new rows and drops programs that no
        /// longer match.
        /// </summary>
        private void PIUpdateInsert(string OwnerElementPath, string OwnerComponentID, List<Dictionary<string, string>> toolsetups, string exportFileVersion, bool isExecuteImport)
        {
            //サブアセンブリ取得
            FuncFindSubComponents funcSub = new FuncFindSubComponents(this.funcData);
            // subs maps each sub component id to its element path; ids are the keys, and titles
            // taken from the values are compared with SEM part names below.
            var subs = funcSub.FindSubComponents(null, OwnerElementPath, OwnerComponentID);

            List<string> deletedOldPartIds = new List<string>(); //重複削除した製品ID
            Dictionary<string, string> processIdsByInstanceName = new Dictionary<string, string>(); //InstanceName付きで登録した製品IDを登録する
            List<string> subComponentIds = new List<string>();
            List<Dictionary<string, string>> toolSetupPrograms = new List<Dictionary<string, string>>();

            foreach (string id in subs.Keys)
            {
                subComponentIds.Add(id);
            }

        //ToolsetupプログラムIDを取得
            FuncGetToolSetupProgramIDs getToolSetupProgramIDs = new FuncGetToolSetupProgramIDs(this.funcData);
            // The program links are read before the delete calls below, so the later re-link loop
            // still knows which programs were attached to the old rows.
            toolSetupPrograms = getToolSetupProgramIDs.GetToolSetupProgramIDs(null, subComponentIds);

            var existComponentIds = new List<string>();
            foreach (string id in subs.Keys)
            {
                existComponentIds.Add(id);
            }

            //2018/01/25 add・Point Setting対応　Point設定はimportしないので比較する
            bool notLoadPSFromSem = vSDDInfo.NotLoadWeldProgramFromSem;
            // The configured flag is kept during an import only when the export version is present
            // and at least 2.0.0; "1.9.0" or a missing version turn it off, while "2.0.0" keeps
            // it.
            if (notLoadPSFromSem)
            {
                if (isExecuteImport)
                {
                    if (!string.IsNullOrEmpty(exportFileVersion))
                    {
                        Version exportVersion = new Version(exportFileVersion);
                        Version weldImportVersion = new Version("2.0.0");
                        if (exportVersion < weldImportVersion)
                        {
                            notLoadPSFromSem = false;
                        }
                    }
                    else
                    {
                        notLoadPSFromSem = false;
                    }
                }
            }


            //削除処理
            ComDeleteProgramData comDeleteProgramData = new ComDeleteProgramData(this.funcData);
            // The old rows for all sub components are deleted before any insert, so the upserts
            // that follow run against a cleared set; notLoadPSFromSem is passed on to each delete.
            comDeleteProgramData.deleteToolSetupByComponentIds(existComponentIds, true, notLoadPSFromSem); //New更新対応
            comDeleteProgramData.deletePartProcessingByComponentIds(existComponentIds, true, notLoadPSFromSem); //New更新対応
            comDeleteProgramData.deleteProcessInstanceByComponentIds(existComponentIds, true, notLoadPSFromSem); //New更新対応
            comDeleteProgramData.DeletePartProcessingByComponentIdsWithoutProgram(existComponentIds, notLoadPSFromSem);//New更新対応

            //登録情報生成
            List<Dictionary<string, object>> lstProcessInstance = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> lstPartProcessing = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> lstToolSetup = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> lstComponents = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, string> toolsetup in toolsetups)
            {
                // Every dictionary must carry "part_name"; the title taken from it is the key for
                // the fastener total and the guard list.
                string partName = toolsetup["part_name"];
                partName = Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(partName);

                // deletedOldPartIds holds part names whose fastener total has already been
                // written, so each part gets the update at most once per call.
                if (!deletedOldPartIds.Contains(partName))
                {
                    // タレパン工程積み重ね数をコンポーネントテーブルに登録
                    string fastenerTotal = null;
                    if (toolsetup.TryGetValue("FastenerTotal", out fastenerTotal))
                    {
                        string oldPartId = null;
                        foreach (KeyValuePair<string, string> kvp in subs)
                        {
                            string partTitle = Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(kvp.Value);
                            bool isExecute = false;
                            // Matching order: an exact title, then a title starting with
                            // "<name>-COPY", then a 32-character title whose text before its last
                            // "-COPY" equals the part name cut at the same position. A "-IMPORT"
                            // prefix is accepted on its own.
                            if (string.Compare(partTitle, partName, true) == 0)
                            {//完全一致
                                isExecute = true;
                            }
                            else if (partTitle.StartsWith(partName + "-COPY", StringComparison.InvariantCultureIgnoreCase))
                            {//部品名-COPYXXX機能対応、部品名はvsxファイル部品名レベルで等しく
                                isExecute = true;
                            }
                            else if (partTitle.Length == 32)
                            {
                                // Example: a 32-character title with "-COPY" at index 20 matches a
                                // part name longer than 20 characters whose first 20 characters
                                // are equal, ignoring case.
                                int position = partTitle.LastIndexOf("-COPY", StringComparison.OrdinalIgnoreCase);
                                if (position > 0 && partName.Length > position)
                                {
                                    string partNameL =partTitle.Remove(position);
                                    string partNameR = partName.Remove(position);
                                    if (string.Compare(partNameL, partNameR, true) == 0)
                                    {
                                        isExecute = true;
                                    }
                                }
                            }
                            if (partTitle.StartsWith(partName + "-IMPORT", StringComparison.InvariantCultureIgnoreCase))
                            {//部品名-IMPPORTXXX機能対応、部品名はvsxファイル部品名レベルで等しく
                                isExecute = true;
                            }

                            if (isExecute)
                            {
                                oldPartId = kvp.Key;
                                break;
                            }
                        }
                        // If no sub component matched, the fastener total is skipped and the part
                        // name stays off the guard list, so a later dictionary for the same part
                        // tries again.
                        if (!string.IsNullOrEmpty(oldPartId))
                        {
                            ComUpdateFastenerToltal comUpdateFastenerToltal = new ComUpdateFastenerToltal(this.funcData);
                            // Int32.Parse throws on a non-numeric total;
                            // updateProcessInformation's generic catch then logs it and the rest
                            // of the update stops.
                            comUpdateFastenerToltal.UpdateFastenerToltal(null, oldPartId, Int32.Parse(fastenerTotal));

                            deletedOldPartIds.Add(partName);
                        }
                    }
                }

                //ProcessInstanceテーブル
                Dictionary<string, object> processInstanceItems = new Dictionary<string, object>();
                //PartProcessingテーブル
                Dictionary<string, object> partProcessingItems = new Dictionary<string, object>();
                //ToolSetupテーブル
                Dictionary<string, object> toolSetupItems = new Dictionary<string, object>();
                //Componentsテーブル
                Dictionary<string, object> componentsItems = new Dictionary<string, object>();

                //SM.SEM設定
                string seq = string.Empty;
                // seq, tsSeq and assySeq collect the "sequence", "id" and "assysetupsequence"
                // values, which are joined into SequenceID after the key loop.
                string tsSeq = string.Empty;
                string assySeq = string.Empty;

                foreach (string item in toolsetup.Keys)
                {
                    string columnName = string.Empty;
                    object itemValue = null;
                    double temp = 0;
                    DateTime tempDate = default(DateTime);
                    bool isMultipleSetup = false;
                    // Keys are matched in lower case, so "Part_Name" and "part_name" land in the
                    // same case. Each case puts the value into the row dictionaries of the tables
                    // that use that column, usually skipping empty values.
                    switch (item.ToLower())
                    {
                        case "part_name":
                            columnName = "ComponentID";
                            string componentName = toolsetup[item];
                            foreach (KeyValuePair<string, string> kvp in subs)
                            {
                                // Assembly names compare the full element name first and then
                                // titles with "-COPY" or "-IMPORT" suffixes; non-assembly names
                                // skip every ".ASSY" sub component and use the same title rules as
                                // the fastener matching above.
                                if (componentName.ToUpper().EndsWith(".ASSY"))
                                {
                                    string partFileName = Fenvilin.VSDD.Commons.vSDDPath.GetElementName(kvp.Value);

                                    if (string.Compare(partFileName, componentName, true) == 0)
                                    {//完全一致
                                        itemValue = kvp.Key;
                                        break;
                                    }
                                    else if (Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(partFileName).StartsWith(Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(componentName) + "-COPY", StringComparison.InvariantCultureIgnoreCase))
                                    {//部品名-COPYXXX機能対応
                                        itemValue = kvp.Key;
                                        break;
                                    }
                                    else if (Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(partFileName).StartsWith(Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(componentName) + "-IMPORT", StringComparison.InvariantCultureIgnoreCase))
                                    {//部品名-IMPPORTXXX機能対応、部品名はvsxファイル部品名レベルで等しく
                                        itemValue = kvp.Key;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (kvp.Value.ToUpper().EndsWith(".ASSY"))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        string partTitle = Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(kvp.Value);

                                        if (string.Compare(partTitle, componentName, true) == 0)
                                        {//完全一致
                                            itemValue = kvp.Key;
                                            break;
                                        }
                                        else if (partTitle.StartsWith(componentName + "-COPY", StringComparison.InvariantCultureIgnoreCase))
                                        {//部品名-COPYXXX機能対応、部品名はvsxファイル部品名レベルで等しく
                                            itemValue = kvp.Key;
                                            break;
                                        }
                                        else if (partTitle.Length == 32)
                                        {
                                            int position = partTitle.LastIndexOf("-COPY", StringComparison.OrdinalIgnoreCase);
                                            if (position > 0 && componentName.Length > position)
                                            {
                                                string partNameL = partTitle.Remove(position);
                                                string partNameR = componentName.Remove(position);
                                                if (string.Compare(partNameL, partNameR, true) == 0)
                                                {
                                                    itemValue = kvp.Key;
                                                    break;
                                                }
                                            }
                                        }
                                        if (partTitle.StartsWith(componentName + "-IMPORT", StringComparison.InvariantCultureIgnoreCase))
                                        {//部品名-IMPPORTXXX機能対応、部品名はvsxファイル部品名レベルで等しく
                                            itemValue = kvp.Key;
                                            break;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            // Without a matching sub component no ComponentID is added, and later
                            // none of this dictionary's rows pass the checks for inclusion.
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                                partProcessingItems.Add(columnName, itemValue);
                                toolSetupItems.Add(columnName, itemValue);
                                componentsItems.Add(columnName, itemValue);
                            }
                            break;

                        case "sequence":
                            seq = toolsetup[item];
                            break;

                        case "nodename":
                            columnName = "NodeName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "instancename":
                            columnName = "InstanceName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);

                                //ProcessIDは決定用
                                string processID = string.Empty;
                                // ProcessIDs are cached per instance name for the whole call, so
                                // later dictionaries with the same InstanceName share one
                                // ProcessID, even for another component.
                                if (!processIdsByInstanceName.ContainsKey((string)itemValue)) //キーが無かったら
                                {
                                    //重複対応含む
                                    if (notLoadPSFromSem)
                                    {
                                        ComDoUpdateInsert pc = new ComDoUpdateInsert(funcData);
                                        // ComponentID is taken only from entries already added, so
                                        // the database lookup happens only if "part_name" came
                                        // before "instancename" when the keys were enumerated.
                                        var partId = processInstanceItems.ContainsKey("ComponentID") ? processInstanceItems["ComponentID"] as string : null;
                                        var instanceName = processInstanceItems["InstanceName"] as string;
                                        if (!string.IsNullOrEmpty(partId) && !string.IsNullOrEmpty(instanceName))
                                        {
                                            //データベースから取れるのは同じProcessIDの中でProcessID、ComponentID、InstanceNameが同じでtimestampが最も新しく、かつProgramStatusがTRUE、ProgramDisabledがFALSEのレコードに限る
                                            processID = pc.GetPIProcessID(partId, instanceName);
                                        }
                                    }

                                    //該当ProcessIDなしのときは作成 
                                    if (string.IsNullOrEmpty(processID))
                                    {
                                        // When neither the cache nor the database supplies an id,
                                        // a new instance id is generated.
                                        processID = PIOperatorUtil.CreateInstanceID();
                                    }

                                    processIdsByInstanceName.Add((string)itemValue, processID);
                                }
                                else //キーが有ったら
                                {
                                    processID = processIdsByInstanceName[(string)itemValue];
                                }
                                // The ProcessID goes into the ProcessInstance, PartProcessing and
                                // ToolSetup rows, so the three rows built from one dictionary
                                // share it.
                                processInstanceItems.Add("ProcessID", processID);
                                partProcessingItems.Add("ProcessID", processID);
                                toolSetupItems.Add("ProcessID", processID);
                            }
                            break;

                        case "instancecomment":
                            columnName = "InstanceComment";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "category":
                            columnName = "Category";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                                //折曲２工程目がNodeName0になってしまう対応
                                if (string.Compare((string)itemValue, "Blanking", true) == 0 && toolSetupItems.ContainsKey("NodeName") == false)
                                {
                                    toolSetupItems.Add("NodeName", "000");
                                }
                            }
                            break;

                        case "processcomment":
                            columnName = "ProcessComment";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                            }
                            break;

                        case "id":
                            tsSeq = toolsetup[item];
                            break;

                        case "machinename":
                            columnName = "MachineName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                            }
                            break;

                        case "processtype":
                            columnName = "ProcessType";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                            }
                            break;
                        case "processname":
                            columnName = "ProcessName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                            }
                            break;

                        case "processtimeinseconds":
                            columnName = "ProcessTimeInSeconds";
                            if (double.TryParse(toolsetup[item], out temp))
                            {
                                // The value is parsed as a double and truncated to long, e.g.
                                // "12.7" is stored as 12; text that does not parse leaves the
                                // column out.
                                itemValue = (long)temp;
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "generator":
                            columnName = "Generator";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;
                        case "ismultitoolsetups":
                            columnName = "IsMultiToolSetups";
                            // bool.TryParse accepts only "True"/"False" in any case; other text
                            // leaves the column out.
                            if (bool.TryParse(toolsetup[item], out isMultipleSetup))
                            {
                                itemValue = isMultipleSetup;
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;
                        case "layoutname":
                            columnName = "LayoutName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;
                        case "programname":
                            columnName = "ProgramName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "creationtime":
                            columnName = "CreationTime";
                            // Dates are read with invariant culture rules, so the server's
                            // regional settings do not change how they parse.
                            if (DateTime.TryParse(toolsetup[item], DateTimeFormatInfo.InvariantInfo,
                                DateTimeStyles.None, out tempDate))
                            {
                                itemValue = tempDate;
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "updatetime":
                            columnName = "UpdateTime";
                            if (DateTime.TryParse(toolsetup[item], DateTimeFormatInfo.InvariantInfo,
                                DateTimeStyles.None, out tempDate))
                            {
                                itemValue = tempDate;
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "processstatus":
                            columnName = "ProcessStatus";
                            // isMultipleSetup is reused here only as the parse target for the
                            // status flag.
                            if (bool.TryParse(toolsetup[item], out isMultipleSetup))
                            {
                                itemValue = isMultipleSetup;
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "punchno":
                            columnName = "PunchName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "dieno":
                            columnName = "DieName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        //2019.02.04
                        case "setupnumber":
                            columnName = "SetupNumber";

                            //int -> double -> longの順でキャストしないと例外になる
                            if (double.TryParse(toolsetup[item], out temp))
                            {
                                itemValue = (long)temp;
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        case "assysetupname":
                            columnName = "AssySetupName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                            }
                            break;

                        case "assysetupsequence":
                            assySeq = toolsetup[item];
                            break;

                        case "quality":
                            columnName = "Quality";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "specification":
                            columnName = "Specification";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "rotation":
                            columnName = "Rotation";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "threezt":
                            columnName = "ThreeZT";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "mergedunfold":
                            columnName = "MergedUnfold";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "sizex":
                            columnName = "SizeX";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "sizey":
                            columnName = "SizeY";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "linecount":
                            columnName = "LineCount";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "formingup":
                            columnName = "FormingUp";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "formingdown":
                            columnName = "FormingDown";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "extup":
                            columnName = "ExtUp";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "extdown":
                            columnName = "ExtDown";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "avoidbenddeformation":
                            columnName = "AvoidBendDeformation";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;

                        case "datatype":
                            columnName = "DataType";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                            }
                            break;

                        case "lasermaterialname":
                            columnName = "LaserMaterialName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                partProcessingItems.Add(columnName, itemValue);
                            }
                            break;

                        case "currentinstanceflg":
                            columnName = "CurrentInstanceFlg";
                            itemValue = toolsetup[item];
                            // A flag value of "0" is left out, just like an empty one.
                            if (!string.IsNullOrEmpty((string)itemValue) && string.Compare((string)itemValue, "0") != 0)
                            {
                                processInstanceItems.Add(columnName, itemValue);
                            }
                            break;
                        case "assignmentangle":
                            columnName = "AssignmentAngle";
                            itemValue = toolsetup[item];
                            // GetAngleString limits the angle to at most 16 characters; an
                            // unparsable angle returns an empty string and the column is left out.
                            string adjustedAngle = GetAngleString((string)itemValue);
                            if (!string.IsNullOrEmpty(adjustedAngle))
                            {
                                toolSetupItems.Add(columnName, adjustedAngle);
                            }
                            break;
                        case "assignmentname":
                            columnName = "NodeName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                // An assignment name replaces any NodeName set earlier, including
                                // the "000" added for Blanking.
                                if (toolSetupItems.ContainsKey("NodeName"))
                                {
                                    toolSetupItems.Remove("NodeName");
                                }
                                toolSetupItems.Add(columnName, itemValue);
                            }
                            break;

                        //2018.12.13
                        case "customername":
                            columnName = "CustomerName";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                componentsItems.Add(columnName, itemValue);
                            }
                            break;
                        case "assysizex":
                            columnName = "AssySizeX";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                componentsItems.Add(columnName, itemValue);
                            }
                            break;
                        case "assysizey":
                            columnName = "AssySizeY";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                componentsItems.Add(columnName, itemValue);
                            }
                            break;
                        case "assysizez":
                            columnName = "AssySizeZ";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                componentsItems.Add(columnName, itemValue);
                            }
                            break;
                        case "line":
                            columnName = "Line";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                //"1"は"3"、"2"は"4"に修正
                                if (string.Equals("1", (string)itemValue))
                                {
                                    // Only "1" and "2" are mapped; any other Line value is
                                    // dropped.
                                    toolSetupItems.Add(columnName, "3");
                                }
                                else if (string.Equals("2", (string)itemValue))
                                {
                                    toolSetupItems.Add(columnName, "4");
                                }
                            }
                            break;
                        case "obverse":
                            columnName = "Obverse";
                            itemValue = toolsetup[item];
                            if (!string.IsNullOrEmpty((string)itemValue))
                            {
                                //"True"にそろえる
                                if (String.Compare((string)itemValue, "true", true) == 0)
                                {
                                    toolSetupItems.Add(columnName, "True");
                                }
                                else if (String.Compare((string)itemValue, "false", true) == 0)
                                {
                                    toolSetupItems.Add(columnName, "False");
                                }
                            }
                            break;
                        case "rotationangle":
                            columnName = "RotationAngle";
                            itemValue = toolsetup[item];
                            //防止のためDBのカラムに合わせて制限をかけておく
                            string repairedValue = GetAngleString((string)itemValue);
                            if (!string.IsNullOrEmpty(repairedValue))
                            {
                                toolSetupItems.Add(columnName, repairedValue);
                            }
                            break;
                    }
                }

                // SequenceID is "sequence", "id" and "assysetupsequence", each as four digits:
                // values 3, 12 and missing give "000300120000". A non-numeric or missing part
                // becomes "0000", and numbers above 9999 keep all their digits.
                bool canCreateSeqID = true;
                int tempId = 0;

                if (int.TryParse(seq, out tempId))
                {
                    // A negative part blocks the SequenceID, and without it neither the
                    // PartProcessing row nor the ToolSetup row of this dictionary is stored.
                    if (tempId >= 0)
                    {
                        seq = tempId.ToString("D4");
                    }
                    else
                    {
                        canCreateSeqID = false;
                    }
                }
                else
                {
                    seq = "0000";
                }

                if (int.TryParse(tsSeq, out tempId))
                {
                    if (tempId >= 0)
                    {
                        seq = seq + tempId.ToString("D4");
                    }
                    else
                    {
                        canCreateSeqID = false;
                    }
                }
                else
                {
                    seq = seq + "0000";
                }

                if (int.TryParse(assySeq, out tempId))
                {
                    if (tempId >= 0)
                    {
                        seq = seq + tempId.ToString("D4");
                    }
                    else
                    {
                        canCreateSeqID = false;
                    }
                }
                else
                {
                    seq = seq + "0000";
                }

                if (canCreateSeqID)
                {
                    partProcessingItems.Add("SequenceID", seq);
                    toolSetupItems.Add("SequenceID", seq);
                }

                //データ格納
                //トランザクションボックス項目がスペースの場合もあるので重複する可能性あり

                if (processInstanceItems.ContainsKey("ComponentID")
                    && processInstanceItems.ContainsKey("ProcessID")
                    && processInstanceItems.Count > 2)
                {
                    // Missing optional columns are added as null so each stored row carries the
                    // same column set into doUpdateInsert.
                    if (!processInstanceItems.ContainsKey("InstanceName"))
                    {
                        processInstanceItems.Add("InstanceName", null);
                    }
                    if (!processInstanceItems.ContainsKey("InstanceComment"))
                    {
                        processInstanceItems.Add("InstanceComment", null);
                    }
                    lstProcessInstance.Add(processInstanceItems);
                }

                // A PartProcessing row needs ComponentID, ProcessID, SequenceID and at least one
                // more column; its missing optional columns become null, and AssySetupName becomes
                // an empty string.
                if (partProcessingItems.ContainsKey("ComponentID")
                    && partProcessingItems.ContainsKey("ProcessID")
                    && partProcessingItems.ContainsKey("SequenceID")
                    && partProcessingItems.Count > 3)
                {
                    if (!partProcessingItems.ContainsKey("Category"))
                    {
                        partProcessingItems.Add("Category", null);
                    }
                    if (!partProcessingItems.ContainsKey("ProcessComment"))
                    {
                        partProcessingItems.Add("ProcessComment", null);
                    }
                    if (!partProcessingItems.ContainsKey("MachineName"))
                    {
                        partProcessingItems.Add("MachineName", null);
                    }
                    if (!partProcessingItems.ContainsKey("ProcessType"))
                    {
                        partProcessingItems.Add("ProcessType", null);
                    }
                    if (!partProcessingItems.ContainsKey("ProcessName"))
                    {
                        partProcessingItems.Add("ProcessName", null);
                    }
                    if (!partProcessingItems.ContainsKey("AssySetupName"))
                    {
                        partProcessingItems.Add("AssySetupName", "");
                    }

                    lstPartProcessing.Add(partProcessingItems);
                }

                // A ToolSetup row also needs NodeName and at least one further column; LayoutName
                // and ProgramName default to empty strings, the other columns to null.
                if (toolSetupItems.ContainsKey("ComponentID")
                    && toolSetupItems.ContainsKey("ProcessID")
                    && toolSetupItems.ContainsKey("SequenceID")
                    && toolSetupItems.ContainsKey("NodeName")
                    && toolSetupItems.Count > 4)
                {
                    if (!toolSetupItems.ContainsKey("ProcessTimeInSeconds"))
                    {
                        toolSetupItems.Add("ProcessTimeInSeconds", null);
                    }
                    if (!toolSetupItems.ContainsKey("Generator"))
                    {
                        toolSetupItems.Add("Generator", null);
                    }
                    if (!toolSetupItems.ContainsKey("IsMultiToolSetups"))
                    {
                        toolSetupItems.Add("IsMultiToolSetups", null);
                    }
                    if (!toolSetupItems.ContainsKey("LayoutName"))
                    {
                        toolSetupItems.Add("LayoutName", "");
                    }
                    if (!toolSetupItems.ContainsKey("ProgramName"))
                    {
                        toolSetupItems.Add("ProgramName", "");
                    }
                    if (!toolSetupItems.ContainsKey("CreationTime"))
                    {
                        toolSetupItems.Add("CreationTime", null);
                    }
                    if (!toolSetupItems.ContainsKey("UpdateTime"))
                    {
                        toolSetupItems.Add("UpdateTime", null);
                    }
                    if (!toolSetupItems.ContainsKey("PunchName"))
                    {
                        toolSetupItems.Add("PunchName", null);
                    }
                    if (!toolSetupItems.ContainsKey("DieName"))
                    {
                        toolSetupItems.Add("DieName", null);
                    }
                    //2019.02.04
                    if (!toolSetupItems.ContainsKey("SetupNumber"))
                    {
                        toolSetupItems.Add("SetupNumber", null);
                    }

                    // 2017/04/28 Add 起動後にWeldingToolSetupは直下にポイント設定が存在すると登録しない。
                    bool canSaveWeldingToolSetups = this.canSaveWeldingToolSetup(
                        toolsetup, notLoadPSFromSem);

                    // Under the point-setting flag a Welding ToolSetup row is built but not
                    // stored.
                    if (canSaveWeldingToolSetups)
                    {
                        lstToolSetup.Add(toolSetupItems);
                    }
                }

                // A Components row needs ComponentID and at least one component column.
                if (componentsItems.ContainsKey("ComponentID")
                    && componentsItems.Count > 1)
                {
                    if (!componentsItems.ContainsKey("CustomerName"))
                    {
                        componentsItems.Add("CustomerName", null);
                    }
                    if (!componentsItems.ContainsKey("AssySizeX"))
                    {
                        componentsItems.Add("AssySizeX", null);
                    }
                    if (!componentsItems.ContainsKey("AssySizeY"))
                    {
                        componentsItems.Add("AssySizeY", null);
                    }
                    if (!componentsItems.ContainsKey("AssySizeZ"))
                    {
                        componentsItems.Add("AssySizeZ", null);
                    }

                    lstComponents.Add(componentsItems);
                }
            }

            //登録処理
            PISearchConditions.PIAndCondition piAndConditionProcessInstance = new PIAndCondition();
            PISearchConditions.PIAndCondition piAndConditionPartProcessing = new PIAndCondition();
            PISearchConditions.PIAndCondition piAndConditionToolSetup = new PIAndCondition();

            bool isInsert = false;

            // One ComDoUpdateInsert and one condition object per table are reused across rows, so
            // each condition is cleared after its row is written.
            ComDoUpdateInsert com = new ComDoUpdateInsert(funcData);

            foreach (Dictionary<string, object> list in lstProcessInstance)
            {
                // The key columns of each row are turned into an AND condition; doUpdateInsert
                // updates the row matching it or inserts one, and reports which through isInsert.
                foreach (string item in list.Keys)
                {
                    object itemValue = null;
                    switch (item)
                    {
                        case "ComponentID":
                            itemValue = list[item];
                            PISearchConditions.PIComponentIDCondition pIComponentIDConditionProcessInstance = new PISearchConditions.PIComponentIDCondition();
                            pIComponentIDConditionProcessInstance.Value = (string)itemValue;
                            piAndConditionProcessInstance.Conditions.Add(pIComponentIDConditionProcessInstance);
                            break;

                        case "ProcessID":
                            itemValue = list[item];
                            PISearchConditions.PIProcessIDCondition pIProcessIDConditionProcessInstance = new PISearchConditions.PIProcessIDCondition();
                            pIProcessIDConditionProcessInstance.Value = (string)itemValue;
                            piAndConditionProcessInstance.Conditions.Add(pIProcessIDConditionProcessInstance);
                            break;

                        default:
                            break;
                    }
                }

                // isInsert is overwritten by every call and is not read afterwards.
                com.doUpdateInsert(TABLE_PROCESS_INSTANCE, piAndConditionProcessInstance, list, out isInsert);
                piAndConditionProcessInstance.Conditions.Clear();
            }

            foreach (Dictionary<string, object> list in lstPartProcessing)
            {
                // PartProcessing rows are matched on ComponentID, ProcessID and SequenceID.
                foreach (string item in list.Keys)
                {
                    object itemValue = null;
                    switch (item)
                    {
                        case "ComponentID":
                            itemValue = list[item];
                            PISearchConditions.PIComponentIDCondition pIComponentIDConditionPartProcessing = new PISearchConditions.PIComponentIDCondition();
                            pIComponentIDConditionPartProcessing.Value = (string)itemValue;
                            piAndConditionPartProcessing.Conditions.Add(pIComponentIDConditionPartProcessing);
                            break;

                        case "ProcessID":
                            itemValue = list[item];
                            PISearchConditions.PIProcessIDCondition pIProcessIDConditionPartProcessing = new PISearchConditions.PIProcessIDCondition();
                            pIProcessIDConditionPartProcessing.Value = (string)itemValue;
                            piAndConditionPartProcessing.Conditions.Add(pIProcessIDConditionPartProcessing);
                            break;

                        case "SequenceID":
                            itemValue = list[item];
                            PISearchConditions.PISequenceIDCondition pISequenceIDConditionPartProcessing = new PISearchConditions.PISequenceIDCondition();
                            pISequenceIDConditionPartProcessing.Value = (string)itemValue;
                            piAndConditionPartProcessing.Conditions.Add(pISequenceIDConditionPartProcessing);
                            break;

                        default:
                            break;
                    }
                }

                com.doUpdateInsert(TABLE_PART_PROCESSING, piAndConditionPartProcessing, list, out isInsert);
                piAndConditionPartProcessing.Conditions.Clear();
            }

            foreach (Dictionary<string, object> list in lstToolSetup)
            {
                // ToolSetup rows are matched on ComponentID, ProcessID, SequenceID and NodeName.
                foreach (string item in list.Keys)
                {
                    object itemValue = null;
                    switch (item)
                    {
                        case "ComponentID":
                            itemValue = list[item];
                            PISearchConditions.PIComponentIDCondition pIComponentIDConditionToolSetup = new PISearchConditions.PIComponentIDCondition();
                            pIComponentIDConditionToolSetup.Value = (string)itemValue;
                            piAndConditionToolSetup.Conditions.Add(pIComponentIDConditionToolSetup);
                            break;

                        case "ProcessID":
                            itemValue = list[item];
                            PISearchConditions.PIProcessIDCondition pIProcessIDConditionToolSetup = new PISearchConditions.PIProcessIDCondition();
                            pIProcessIDConditionToolSetup.Value = (string)itemValue;
                            piAndConditionToolSetup.Conditions.Add(pIProcessIDConditionToolSetup);
                            break;

                        case "SequenceID":
                            itemValue = list[item];
                            PISearchConditions.PISequenceIDCondition pISequenceIDConditionToolSetup = new PISearchConditions.PISequenceIDCondition();
                            pISequenceIDConditionToolSetup.Value = (string)itemValue;
                            piAndConditionToolSetup.Conditions.Add(pISequenceIDConditionToolSetup);
                            break;

                        case "NodeName":
                            itemValue = list[item];
                            PISearchConditions.PINodeNameCondition pINodeNameCondition = new PISearchConditions.PINodeNameCondition();
                            pINodeNameCondition.Value = (string)itemValue;
                            piAndConditionToolSetup.Conditions.Add(pINodeNameCondition);
                            break;

                        default:
                            break;
                    }
                }

                com.doUpdateInsert(TABLE_TOOL_SETUP, piAndConditionToolSetup, list, out isInsert);
                piAndConditionToolSetup.Conditions.Clear();
            }

            // Components rows are not upserted by condition; their values are handed to the
            // component handler by id.
            foreach (Dictionary<string, object> list in lstComponents)
            {
                string componentId = null;
                string customerName = null;
                string assySizeX = null;
                string assySizeY = null;
                string assySizeZ = null;

                foreach (string item in list.Keys)
                {
                    switch (item)
                    {
                        case "ComponentID":
                            componentId = (string)list[item];
                            break;

                        case "CustomerName":
                            customerName = (string)list[item];
                            break;

                        case "AssySizeX":
                            assySizeX = (string)list[item];
                            break;

                        case "AssySizeY":
                            assySizeY = (string)list[item];
                            break;

                        case "AssySizeZ":
                            assySizeZ = (string)list[item];
                            break;

                        default:
                            break;
                    }
                }

                //各assysizeがすべて"0"ならnull設定
                double tempAssySizeX = 0;
                double tempAssySizeY = 0;
                double tempAssySizeZ = 0;
                // All three sizes are cleared only when each parses and equals zero: "0", "0.0",
                // "0" become null, while "0", "5", "0" are kept as given.
                if (double.TryParse(assySizeX, out tempAssySizeX) && tempAssySizeX.Equals(0)
                   && double.TryParse(assySizeY, out tempAssySizeY) && tempAssySizeY.Equals(0)
                   && double.TryParse(assySizeZ, out tempAssySizeZ) && tempAssySizeZ.Equals(0))
                {
                    assySizeX = null;
                    assySizeY = null;
                    assySizeZ = null;
                }

                IDbComponent componentObject = funcData.DBManager.GetServerHandlingComponent();
                // The IsSetAssemblySize flag picks the overload; when it is false the stored sizes
                // are left unchanged and only the customer name is sent.
                if (isSetAssemblySize)
                {
                    componentObject.UpdateProductAssyInfo(
                    componentId,
                    customerName,
                    assySizeX,
                    assySizeY,
                    assySizeZ);
                }
                else
                {
                    componentObject.UpdateProductAssyInfo(
                    componentId,
                    customerName);
                }
            }

            //toolsetup除外にしたみたいだが任意のファイル削除に伴いtoolsetupを削除することがなくなり、ない場合に対応し、もとに戻した
            List<string> deleteProgramIds = new List<string>(); 
            // Each program link read before the deletions is re-attached to the newly written
            // ToolSetup row that matches it; links that cannot be matched are collected for
            // removal.
            foreach (Dictionary<string, string> toolSetupProgram in toolSetupPrograms)
            {
                //2018.02.01 ポイント設定時はプログラムを更新
                if (toolSetupProgram["Category"] == null || !notLoadPSFromSem
                    || string.Compare("Welding", toolSetupProgram["Category"], true) != 0)
                {

                    // The ToolSetup condition object from the upsert loop is reused here and
                    // cleared for each link.
                    piAndConditionToolSetup.Conditions.Clear();
                    Dictionary<string, object> values = new Dictionary<string, object>();

                    string instanceName = string.Empty;
                    string partId = string.Empty;

                    string processId = string.Empty;
                    string processName = string.Empty;
                    string machineName = string.Empty;
                    string assySetupName = string.Empty;
                    string nodeName = string.Empty;

                    var programId = string.Empty;

                    foreach (string key in toolSetupProgram.Keys)
                    {
                        object itemValue = null;
                        switch (key)
                        {
                            case "ComponentID":
                                itemValue = toolSetupProgram[key];

                                PISearchConditions.PIComponentIDCondition pIComponentIDConditionToolSetup = new PISearchConditions.PIComponentIDCondition();
                                pIComponentIDConditionToolSetup.Value = (string)itemValue;
                                piAndConditionToolSetup.Conditions.Add(pIComponentIDConditionToolSetup);
                                partId = (string)itemValue;
                                break;

                            case "InstanceName":
                                instanceName = toolSetupProgram[key];
                                break;

                            case "ProcessName":
                                itemValue = toolSetupProgram[key];
                                processName = (string)itemValue;
                                break;

                            case "MachineName":
                                itemValue = toolSetupProgram[key];
                                machineName = (string)itemValue;
                                break;

                            case "AssySetupName":
                                itemValue = toolSetupProgram[key];
                                assySetupName = (string)itemValue;
                                break;

                            case "NodeName":
                                itemValue = toolSetupProgram[key];

                                if (itemValue == null)
                                {
                                    itemValue = "";
                                }
                                nodeName = (string)itemValue;

                                break;

                            case "LayoutName":
                                itemValue = toolSetupProgram[key];
                                if (itemValue == null)
                                {
                                    itemValue = "";
                                }
                                PISearchConditions.PILayoutNameCondition pILayoutNameConditionToolSetup = new PISearchConditions.PILayoutNameCondition();
                                pILayoutNameConditionToolSetup.Value = (string)itemValue;
                                piAndConditionToolSetup.Conditions.Add(pILayoutNameConditionToolSetup);
                                break;

                            case "ProgramName":
                                itemValue = toolSetupProgram[key];
                                if (itemValue == null)
                                {
                                    itemValue = "";
                                }
                                PISearchConditions.PIProgramNameCondition pIProgramNameConditionToolSetup = new PISearchConditions.PIProgramNameCondition();
                                pIProgramNameConditionToolSetup.Value = (string)itemValue;
                                piAndConditionToolSetup.Conditions.Add(pIProgramNameConditionToolSetup);
                                break;

                            case "ProgramID":
                                itemValue = toolSetupProgram[key];
                                programId = (string)itemValue;
                                values.Add(key, itemValue);
                                break;

                            case "ProcessStatus":
                                itemValue = toolSetupProgram[key];
                                values.Add(key, itemValue);
                                break;

                            case "ProgramDisabled":
                                // An empty status value is sent as null rather than as an empty
                                // string.
                                if (toolSetupProgram[key] != string.Empty)
                                {
                                    itemValue = toolSetupProgram[key];
                                }
                                else
                                {
                                    itemValue = null;
                                }
                                values.Add(key, itemValue);
                                break;

                            case "ProgramStatus":
                                if (toolSetupProgram[key] != string.Empty)
                                {
                                    itemValue = toolSetupProgram[key];
                                }
                                else
                                {
                                    itemValue = null;
                                }
                                values.Add(key, itemValue);
                                break;

                            default:
                                break;
                        }
                    }

                    // The new ProcessID is looked up from the component and instance name; without
                    // one the program has no row to attach to and is queued for deletion.
                    processId = com.GetPIProcessID(partId, instanceName);
                    if (string.IsNullOrEmpty(processId))
                    {
                        deleteProgramIds.Add(programId);
                        continue;
                    }

                    PISearchConditions.PIProcessIDCondition pIProcessIDConditionToolSetup
                        = new PISearchConditions.PIProcessIDCondition();
                    pIProcessIDConditionToolSetup.Value = processId;
                    piAndConditionToolSetup.Conditions.Add(pIProcessIDConditionToolSetup);

                    // The SequenceID is looked up from the component, the process and the process,
                    // machine and assembly setup names; a miss queues the program for deletion.
                    var sequenceId = com.GetPISequenceID(partId, processId, processName, machineName, assySetupName);
                    if (string.IsNullOrEmpty(sequenceId))
                    {
                        deleteProgramIds.Add(programId);
                        continue;
                    }

                    PISearchConditions.PISequenceIDCondition pISequenceIDConditionToolSetup
                        = new PISearchConditions.PISequenceIDCondition();
                    pISequenceIDConditionToolSetup.Value = sequenceId;
                    piAndConditionToolSetup.Conditions.Add(pISequenceIDConditionToolSetup);

                    //nullまたは000はBlanking
                    PIOrCondition tempPIOrConditionToolSetup = new PIOrCondition();

                    PISearchConditions.PINodeNameCondition pINodeNameCondition = new PISearchConditions.PINodeNameCondition();
                    pINodeNameCondition.Value = nodeName;
                    tempPIOrConditionToolSetup.Conditions.Add(pINodeNameCondition);

                    PISearchConditions.PINodeNameCondition pINodeNameConditionB
                    = new PISearchConditions.PINodeNameCondition();
                    // A stored NodeName of "000" with a Blanking process also matches rows whose
                    // NodeName is the machine name, through the OR condition.
                    if (string.Compare(nodeName, "000", true) == 0 && string.Compare(processName, "Blanking", true) == 0)
                    {
                        pINodeNameConditionB.Value = machineName;
                        tempPIOrConditionToolSetup.Conditions.Add(pINodeNameConditionB);
                    }

                    //nodeNameのcondition
                    piAndConditionToolSetup.Conditions.Add(tempPIOrConditionToolSetup);

                    // doUpdate writes ProgramID and the status columns onto the matching ToolSetup
                    // rows; when no row is updated the program is queued for deletion.
                    if (com.doUpdate(TABLE_TOOL_SETUP, piAndConditionToolSetup, values) < 1)
                    {
                        //削除は外でやる
                        deleteProgramIds.Add(programId);
                    }

                }
            }
            // Document records are removed first for every queued program, then each program's
            // vault folder is deleted, or queued for deletion during a backup.
            comDeleteProgramData.deleteDocumentByProgramIds(deleteProgramIds);
            foreach (var removeProgramId in deleteProgramIds)
            {
                DeleteProgramFolder(removeProgramId);
            }
		}

		/// <summary>
		/// Normalises an angle to at most 16 characters. Null or empty input is returned as it is,
		/// text that fails to parse returns an empty string, and shorter results pass through
		/// unchanged.
		/// </summary>
		private string GetAngleString(string angle)
		{
			string str = string.Empty;
			if (string.IsNullOrEmpty(angle))
			{
				return angle;
			}

			try
			{
				var value = double.Parse(angle, CultureInfo.InvariantCulture);
				// Invariant culture keeps a point as the decimal separator, and the pattern writes
				// up to 18 decimals without trailing zeros.
				str = value.ToString("#0.##################", CultureInfo.InvariantCulture);
				if (str.Length > 16)
				{
					string formatStr = string.Empty;
					int idx = str.IndexOf('.');
					// With the point at index idx, the value is rounded to 16 - idx - 1 decimals.
					// E.g. an 18-character result with the point at index 3 is rounded to 12
					// decimals, 16 characters in all.
					if (idx > 0 && idx < 15)
					{
						int cnt = 16 - idx - 1;
						var strBuilder = new StringBuilder("{0:0.");
						for (int i = 0; i < cnt; i++)
						{
							strBuilder.Append("0");
						}
						strBuilder.Append("}");

						formatStr = strBuilder.ToString();
						str = string.Format(CultureInfo.InvariantCulture, formatStr, value);
					}
					else if (idx == 15)
					{
						// With the point at index 15 the first 15 characters are kept, i.e. the
						// integer part without the point.
						str = str.Substring(0, 15);
					}
					else
					{
						//小数点位置以上に半角数字が 17 文字以上ならば
						str = str.Substring(0, 16);
					}
				}
			}
			catch (Exception)
			{
				str = string.Empty;
			}
			return str;
		}

        #endregion

        /// <summary>
        /// SEMファイルがサーバー上に登録可能か判定する。
        /// </summary>
        /// <param name="elementPath"></param>
        /// <param name="fileName"></param>
        /// <param name="semFilePath"></param>
        /// <returns></returns>
        private bool CanSaveSEM(
		            string elementPath,
                    string fileName,
                    string semFilePath)
        {
            string tempFilePath = null;
            try
            {
                // The temporary copy takes the logical file name, so the SEM reader sees the
                // ".SEM" name and not the source path's name.
                tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));
                log.DebugFormat("Path.GetTempPath 308 START value = {0}", tempFilePath);

                File.Copy(semFilePath, tempFilePath, true);

                bool isSm3D = false;
                bool isBmf = false;
                ComGetSubComponentTypes comGetSubComponentTypes = new ComGetSubComponentTypes(this.funcData);
                // The element's sub component types are collected; "SM" and "SEM" entries are
                // compared case-insensitively.
                string[] subTypes = comGetSubComponentTypes.GetSubComponentTypes(null, null, elementPath).ToArray();
                foreach (var subType in subTypes)
                {
                    if (string.Compare(subType, "SM", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        isSm3D = true;
                    }
                    if (string.Compare(subType, "SEM", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        isBmf = true;
                    }
                }

                bool isConvertedFromBMF = SEMHandlerWrapper.IsConvertedFromBMF(tempFilePath);

                // An element with an "SM" sub type accepts only SEM files converted from BMF, and
                // an element with a "SEM" sub type accepts only files that were not; an element
                // with neither accepts any file.
                if ((isSm3D && !isConvertedFromBMF) ||
                    ((isBmf) & isConvertedFromBMF))
                {
                    return false;
                }
                return true;
            }
            finally
            {
                // The temporary copy is removed on every path out, while errors from the checks
                // still propagate to AddFile.
                log.DebugFormat("Path.GetTempPath 308 END value = {0}", tempFilePath);

                if (tempFilePath != null && File.Exists(tempFilePath))
                {
                    try
                    {
                        File.Delete(tempFilePath);
                    }
                    catch
                    {
                        //無視する
                    }
                }
            }
        }

        public string GetBesFilePathFromProgramId(string programId)
        {
            return GetFilePathFromProgramId(programId, "BES");
        }

        public string GetUtlxFilePathFromProgramId(string programId)
        {
            return GetFilePathFromProgramId(programId, "UTLX");
        }

        private string GetFilePathFromProgramId(string programId, string typeString)
        {
            string filePath = null;

            // The program id is first passed through Program.GetRealId, and that result decides
            // which vault folder is searched.
            string programFolderPath = GetProgramVaultFolderPath(Fenvilin.VSDD.Components.Program.GetRealId(programId));
            if (Directory.Exists(programFolderPath))
            {
                foreach (string f in Directory.GetFiles(programFolderPath))
                {
                    // A file matches when its name has at least three dot-separated parts and the
                    // last but one equals the type, ignoring case: "prog.BES.1" matches "BES",
                    // "prog.BES" does not.
                    string[] fileNameSplit = (Path.GetFileName(f)).Split('.');
                    if (fileNameSplit.Length > 2 &&
                        (string.Compare(fileNameSplit[fileNameSplit.Length - 2], typeString, true) == 0))
                    {
                        filePath = f;
                        break;
                    }
                }
            }

            // Returns the first matching file in the folder's listing order, or null when the
            // folder is missing or nothing matches.
            return filePath;
        }

		/// <summary>
		///　トランザクションをRollBackする
		/// </summary>
		public void RollBack()
		{
			// Each evacuated folder replaces whatever now sits at its original path; an entry
			// whose ".TEMP" folder no longer exists is skipped.
			foreach (KeyValuePair<string, string> item in evacuateVaultFolderPaths)
			{
				string vaultFolderPath = item.Key;
				string evacuatedVaultFolderPath = item.Value;
				if (Directory.Exists(evacuatedVaultFolderPath))
				{
					if (Directory.Exists(vaultFolderPath))
					{
						Directory.Delete(vaultFolderPath, true);
					}
					Directory.Move(evacuatedVaultFolderPath, vaultFolderPath);

					// During a backup the restored path is taken off the deletion list so the
					// queued removal does not undo the rollback.
					if (this.IsBackupRunning())
					{
						this.RemoveBackUpDeleteList(vaultFolderPath);
					}
				}
			}
            evacuateVaultFolderPaths.Clear();

			foreach (KeyValuePair<string, string> item in evacuateVaultFilePaths)
			{
				string vaultFilePath = item.Key;
				string evacuatedVaultFilePath = item.Value;
				// Files are restored the same way as folders, after the folder loop, so a file is
				// moved back only after its folder has been restored.
				if (File.Exists(evacuatedVaultFilePath))
				{
					if (File.Exists(vaultFilePath))
					{
						File.Delete(vaultFilePath);
					}
					File.Move(evacuatedVaultFilePath, vaultFilePath);

					if (this.IsBackupRunning())
					{
						this.RemoveBackUpDeleteList(vaultFilePath);
					}

					// The evacuated file sits beside its original, so this is the original program
					// folder; if it holds no files, the folder is evacuated.
					string processBesFolderPath = Path.GetDirectoryName(evacuatedVaultFilePath);
					string[] files = Directory.GetFiles(processBesFolderPath);
					if (files.Length == 0)
					{
						EvacuateVaultFolder(processBesFolderPath);
					}
				}
			}
            evacuateVaultFilePaths.Clear();
        }

		/// <summary>
		/// Discards the evacuated copies once the operation has succeeded, making the deletions and
		/// renames final.
		/// </summary>
		public void Commit()
		{
			foreach (KeyValuePair<string, string> item in evacuateVaultFolderPaths)
			{
				string evacuatedVaultFolderPath = item.Value;
				if (Directory.Exists(evacuatedVaultFolderPath))
				{
					Directory.Delete(evacuatedVaultFolderPath, true);
				}
			}
			evacuateVaultFolderPaths.Clear();

			foreach (KeyValuePair<string, string> item in evacuateVaultFilePaths)
			{
				string evacuatedVaultFilePath = item.Value;
				if (File.Exists(evacuatedVaultFilePath))
				{
					File.Delete(evacuatedVaultFilePath);
				}

				// If discarding a file leaves its program folder empty, the folder is evacuated
				// too. The entry it adds goes into evacuateVaultFolderPaths after that map was
				// cleared above, so it waits for the next Commit or RollBack.
				string processBesFolderPath = Path.GetDirectoryName(evacuatedVaultFilePath);
				string[] files = Directory.GetFiles(processBesFolderPath);
				if (files.Length == 0)
				{
					EvacuateVaultFolder(processBesFolderPath);
				}
			}
			evacuateVaultFilePaths.Clear();
		}

        /// <summary>
        /// Write-only setter that stores the value in formatVersion.
        /// </summary>
        public ComponentFormatVersion FormatVersion
        {
            set { formatVersion = value; }
        }

		/// <summary>
		/// Get UTLX file path from elementPath.
		/// </summary>
		/// <param name="elementPath"></param>
		/// <returns></returns>
		public string GetUtlxFilePathFromElementPath(string elementPath)
		{
			// Looks in the element's vault folder with the same name rule as the program lookup,
			// for the "UTLX" type.
			return GetFilePathFromElementPath(elementPath, "UTLX");
		}

		private string GetFilePathFromElementPath(string elementPath, string typeString)
		{
			string filePath = null;

			string vaultFolderPath = GetElementVaultFolderPath(elementPath);
			if (Directory.Exists(vaultFolderPath))
			{
				foreach (string f in Directory.GetFiles(vaultFolderPath))
				{
					string[] fileNameSplit = (Path.GetFileName(f)).Split('.');
					if (fileNameSplit.Length > 2 &&
						(string.Compare(fileNameSplit[fileNameSplit.Length - 2], typeString, true) == 0))
					{
						filePath = f;
						break;
					}
				}
			}

			return filePath;
		}

		public void ChangeSubPartsToSingleParts(string elementPath)
		{
			string vaultFolderPath = GetElementVaultFolderPath(elementPath);
			// The parent's vault folder is resolved from the element's parent folder path; both
			// folders must exist, otherwise nothing happens.
			string parentVaultFolderPath =  GetElementVaultFolderPath(vSDDPath.GetParentFolderPath(elementPath));

			if (Directory.Exists(vaultFolderPath) && Directory.Exists(parentVaultFolderPath))
			{
				// With a trailing separator, Directory.GetParent("X\A\") returns "X\A", so the
				// name used is the element folder's own name and the copy lands as "<parent
				// vault>\A".
				Fenvilin.VSDD.Commons.vSDDFileUtil.DirectoryCopy(vaultFolderPath, Path.Combine(parentVaultFolderPath, Directory.GetParent(vaultFolderPath).Name));
			}
		}

        #region flag

        //色々クリーンアップされるとウィンドウ開けなくなったりするのを防止する制御用
        private bool waitToReadSEM = true;
        /// <summary>
        /// SEM取込用処理セット
        /// </summary>
        public bool WaitToReadSEM
        {
            // Write-only; false makes AddFile queue the SEM parse on AfterWorkMethodList instead
            // of running it at once.
            set
            {
                this.waitToReadSEM = value;
            }
        }

        #endregion

        #region Backup restore

        protected override bool IsBackupRunning()
		{
			// The backup state is a shared static flag, so every operator in the process sees the
			// same value at the moment of the call.
			return BackupRestoreRunningState.backupRunningState;
		}

		protected override void AddBackUpDeleteList(string vaultPath)
		{
			// Adds a path to the shared deletion list that the backup processes later; it does not
			// remove anything itself.
			BackupRestoreRunningState.AddBackUpMdbVaultList(vaultPath);
		}

		protected override void RemoveBackUpDeleteList(string vaultPath)
		{
			// Removing a path from the shared list stops a queued deletion, which is how re-added
			// or restored files survive a running backup.
			BackupRestoreRunningState.RemoveBackUpMdbVaultList(vaultPath);
		}

		#endregion

		#region private

		private bool canSaveWeldingToolSetup(
					Dictionary<string, string> toolsetup, 
					bool notLoadWeldProgramFromSem)
		{
			// Only with the point-setting flag on is a Welding category refused; "Category" must
			// be present as a key in the dictionary.
			if (notLoadWeldProgramFromSem)
			{
				if (toolsetup["Category"] != null && string.Compare("Welding", toolsetup["Category"], true) == 0)
				{//ポイント設定
					return false;
				}
			}
			return true;
		}

		#endregion
	}
}
