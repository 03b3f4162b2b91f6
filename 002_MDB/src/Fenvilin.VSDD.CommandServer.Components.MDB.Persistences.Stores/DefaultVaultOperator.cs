/*
 * Maps logical element paths and program ids to folders and files under a vault root directory,
 * and adds, renames, fetches, deletes, copies, moves, exports and imports files there. Each public
 * operation first turns its input into a physical path through GetElementVaultFolderPath or
 * GetProgramVaultFolderPath, which build the path from RootPath and pass it through
 * CheckVaultPath, and then acts on the file system. Folder elements become directories whose names
 * carry a FOLDER type suffix, and their names are resolved through the database folder handler
 * reached via funcData; typed elements keep their names. Folder deletion retries using settings
 * read from configuration at construction. Derived classes can turn deletions into entries on a
 * deferred list by overriding IsBackupRunning and the backup-list hooks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores
{
    /// <summary>
    /// Derived classes supply the configuration and, by overriding RootPath, the vault root; the
    /// base keeps only funcData and the two retry settings as state.
    /// </summary>
    public abstract class DefaultVaultOperator
    {
        /// <summary>
        /// Supplies ApplicationName for the fallback in GetFile and the DBManager used to resolve
        /// folder paths; it is set once in the constructor.
        /// </summary>
        protected Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData;
        /// <summary>
        /// Base of every vault path, and CheckVaultPath requires each built path to stay under it;
        /// with the default empty value, paths start from a bare separator.
        /// </summary>
        protected virtual string RootPath
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Separator for physical paths; logical element paths use vSDDPath.PathSeparatorChar and
        /// are translated to this one.
        /// </summary>
        protected static readonly char VaultPathSeparatorChar = Path.DirectorySeparatorChar;
        /// <summary>
        /// Appended after vSDDPath.TypeSeparatorChar to the directory name of every folder element,
        /// so folder A becomes A, the type separator, then FOLDER.
        /// </summary>
        private const string FOLDER_TYPE_NAME = "FOLDER";
        //削除リトライ
        protected int deleteRetryMax_ = 5;
        /// <summary>
        /// Configure overwrites both initial values during construction, so DeleteVaultFolder uses
        /// the configured values.
        /// </summary>
        protected int deleteWaitMillisec_ = 10;

        /// <summary>
        /// Called from the base constructor, so an override runs before the derived constructor
        /// body and must not rely on state that body sets.
        /// </summary>
        protected abstract Configuration GetConfiguration();

        protected DefaultVaultOperator(FuncData func)
        {
            funcData = func;
            // Reads the retry settings at once, so a bad configuration fails construction rather
            // than a later delete.
            Configure();
        }

        private void Configure()
        {
            AppSettingsSection app = GetConfiguration().AppSettings;
            // Both keys must exist in appSettings and hold integers; otherwise reading or parsing
            // the value throws and the object is never built.
            string retry = app.Settings["MDB:vaultDeleteRetryMax"].Value;
            deleteRetryMax_ = int.Parse(retry);

            string wait = app.Settings["MDB:vaultDeleteWaitMillisec"].Value;
            deleteWaitMillisec_ = int.Parse(wait);
        }

        public string[] GetFileNames(string parentFolderPath, string elementPath)
        {
            DirectoryInfo folderInfo = new DirectoryInfo(GetElementVaultFolderPath(parentFolderPath, elementPath));
            if (!IsExistsVault(folderInfo))
            {
                return new string[] { };
            }
            // Lists only the folder's direct files, as bare names without paths; an absent folder
            // has already produced an empty array.
            FileInfo[] fileInfos = folderInfo.GetFiles();
            string[] fileNames = new string[fileInfos.Length];
            int i = 0;
            foreach (FileInfo fileInfo in fileInfos)
            {
                fileNames[i++] = fileInfo.Name;
            }
            return fileNames;
        }

        public virtual void AddFile(string folderPath, string elementPath, string fileName, string fileTypeNo, string documentFilePath)
        {
            // Element folder paths end with the vault separator, so the file name can be appended
            // directly.
            string elementVaultFolderPath = GetElementVaultFolderPath(folderPath, elementPath);
            DirectoryInfo dirInfo = new DirectoryInfo(elementVaultFolderPath);
            if (!IsExistsVault(dirInfo))
            {
                CreateVaultFolder(elementVaultFolderPath);
            }
            FileInfo uploadfile = new FileInfo(documentFilePath);
            // A vault file name is the document name plus FileTypeSeparatorChar plus the type
            // number; RenameFile, GetFile and DeleteFile rebuild the same pattern.
            string file = CheckVaultPath(elementVaultFolderPath + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo);
            FileInfo fileInfo = new FileInfo(file);
            // FileInfo.CopyTo without overwrite throws if the target exists, so an existing copy
            // is deleted first.
            if (IsExistsVault(fileInfo))
            {
                fileInfo.Delete();
                fileInfo = new FileInfo(file);
            }
            uploadfile.CopyTo(file);
        }

        public virtual void RenameFile(string parentFolderPath, string elementPath, string oldFileName, string oldFileTypeNo, string newFileName, string newFileTypeNo)
        {
            string elementVaultFolderPath = GetElementVaultFolderPath(parentFolderPath, elementPath);
            // A missing source file makes the rename a silent no-op; MoveTo still throws if the
            // new name already exists.
            FileInfo oldFile = new FileInfo(CheckVaultPath(elementVaultFolderPath + oldFileName + vSDDPath.FileTypeSeparatorChar + oldFileTypeNo));
            if (!IsExistsVault(oldFile))
            {
                return;
            }
            string newFile = CheckVaultPath(elementVaultFolderPath + newFileName + vSDDPath.FileTypeSeparatorChar + newFileTypeNo);
            oldFile.MoveTo(newFile);
        }

        public virtual void RenameElementFolder(string parentFolderPath, string elementPath, string newElementName)
        {
            // The old location is built without database resolution of folder names, while the new
            // one goes through GetElementVaultFolderPath, which resolves them; parentFolderPath
            // plays no part.
            DirectoryInfo oldDir = new DirectoryInfo(GetElementVaultFolderPathByRenameFolder(elementPath));
            if (!IsExistsVault(oldDir))
            {
                return;
            }
            // The new logical path is the element's parent joined with newElementName, so only the
            // last segment changes.
            string newDir = GetElementVaultFolderPath(vSDDPath.Combine(vSDDPath.GetParentPath(elementPath), newElementName));
            oldDir.MoveTo(newDir);
        }

        public void GetFile(string elementPath, string fileName, string fileTypeNo, string downloadFilePath)
        {
            string vaultFolder = GetElementVaultFolderPath(elementPath);
            FileInfo fileInfo = new FileInfo(CheckVaultPath(vaultFolder + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo));
            if (!IsExistsVault(fileInfo))
            {
                //古いバージョンには2D,3Dが付いている為或いはIE呼出時には拡張子名が付く
                string name = Path.GetFileNameWithoutExtension(fileName);
                string ext = Path.GetExtension(fileName);
                // The fallback applies only to these two applications, compared
                // case-insensitively; for any other application, or a name that does not match,
                // the method returns without touching downloadFilePath, so nothing signals the
                // miss.
                if (String.Compare(funcData.ApplicationName, "BendingAnalyse.exe", true) == 0 || String.Compare(funcData.ApplicationName, "CuttingAnalyse.exe", true) == 0)
                {
                    // Type 10000 pairs with a _3D suffix and 10001 with _2D; the three suffix
                    // characters are cut and the extension kept, so part_3D.dat with 10000 is
                    // retried as part.dat.
                    if ((String.Compare(fileTypeNo, "10000", true) == 0 && name.EndsWith("_3D")) || //1
                         (String.Compare(fileTypeNo, "10001", true) == 0 && name.EndsWith("_2D")))//1
                    {
                        //拡張子を取得する
                        name = name.Remove(name.Length - 3, 3);
                        fileName = name + ext;
                        // If the shortened name is also missing, the method returns quietly.
                        fileInfo = new FileInfo(CheckVaultPath(vaultFolder + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo));
                        if (!IsExistsVault(fileInfo))
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                }
                else
                {
                    return;
                }
            }
            // CopyTo does not overwrite, so any file already at the download path is removed
            // first.
            if (File.Exists(downloadFilePath))
            {
                File.Delete(downloadFilePath);
            }
            fileInfo.CopyTo(downloadFilePath);
        }

        public virtual void DeleteElementFolder(string elementPath)
        {
            // Goes through DeleteVaultFolder, so the deletion is deferred while a backup runs and
            // retried otherwise.
            string vaultFolderPath = GetElementVaultFolderPath(elementPath);
            DeleteVaultFolder(vaultFolderPath);
        }

        public virtual void DeleteFile(string elementPath, string fileName, string fileTypeNo)
        {
            string vaultFileFolder = GetElementVaultFolderPath(elementPath);
            FileInfo fileInfo = new FileInfo(CheckVaultPath(vaultFileFolder + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo));
            // A missing file is ignored, and unlike DeleteProgramFile this method deletes at once
            // without consulting IsBackupRunning.
            if (IsExistsVault(fileInfo))
            {
                fileInfo.Delete();
            }
        }

        public void ExportVault(string elementPath, string destinationPath)
        {
            // Includes subfolders by default.
            ExportVault(elementPath, destinationPath, true);
        }

        public void ExportVault(string elementPath, string destinationPath, bool withSubFolder)
        {
            DirectoryInfo sourceFolderInfo = new DirectoryInfo(GetElementVaultFolderPath(elementPath));
            if (IsExistsVault(sourceFolderInfo))
            {
                // Passes false for the GUID flag, so exported .11000 files are copied unchanged;
                // destinationPath itself must already exist, because only subfolders are created
                // during the copy, and files already there make CopyTo throw.
                CopyFolderContents(sourceFolderInfo, destinationPath, withSubFolder, false);
            }
        }

        public virtual void ImportVault(string elementPath, string sourcePath, string exportFileVersion, IDictionary<string, string> subNameDic)
        {
            string destinationFolderPath = GetElementVaultFolderPath(elementPath);
            DirectoryInfo destinationFolderInfo = new DirectoryInfo(destinationFolderPath);
            if (!IsExistsVault(destinationFolderInfo))
            {
                CreateVaultFolder(destinationFolderPath);
            }
            // Copies subfolders too and applies the GUID change to .11000 copies; a file that
            // already exists in the vault folder makes the copy throw.
            CopyFolderContents(new DirectoryInfo(sourcePath), destinationFolderPath);
        }

        public void CopyFile(string sourceDocumentPath, string destinationElementPath)
        {
            if (sourceDocumentPath == null) throw new ArgumentNullException("sourceDocumentPath");
            // A document path is its owner element path, one separator and the document name: for
            // owner A and document path A, separator, doc (five characters), Remove(0, 2) leaves
            // doc; a path without a parent is used whole.
            string ownerPath = vSDDPath.GetParentPath(sourceDocumentPath);
            string documentName = null;
            if (String.IsNullOrEmpty(ownerPath))
            {
                documentName = sourceDocumentPath;
            }
            else
            {
                documentName = sourceDocumentPath.Remove(0, ownerPath.Length + 1);
            }
            // The source lies in the owner element's vault folder, and the document name is used
            // as the file name as it stands.
            String sourcePath = CheckVaultPath(GetElementVaultFolderPath(ownerPath) + VaultPathSeparatorChar + documentName);
            String destinationFolderPath = GetElementVaultFolderPath(destinationElementPath);
            // The destination folder is created if needed; File.Copy throws if the document
            // already exists there.
            if (!Directory.Exists(destinationFolderPath))
            {
                Directory.CreateDirectory(destinationFolderPath);
            }
            String destinationPath = CheckVaultPath(destinationFolderPath + documentName);
            File.Copy(sourcePath, destinationPath);
        }

        public void MoveFile(string sourceDocumentPath, string destinationElementPath)
        {
            if (sourceDocumentPath == null) throw new ArgumentNullException("sourceDocumentPath");
            string ownerPath = vSDDPath.GetParentPath(sourceDocumentPath);
            string documentName = null;
            if (String.IsNullOrEmpty(ownerPath))
            {
                documentName = sourceDocumentPath;
            }
            else
            {
                documentName = sourceDocumentPath.Remove(0, ownerPath.Length + 1);
            }
            String sourcePath = CheckVaultPath(GetElementVaultFolderPath(ownerPath) + VaultPathSeparatorChar + documentName);
            String destinationFolderPath = GetElementVaultFolderPath(destinationElementPath);
            CreateVaultFolder(destinationFolderPath);
            String destinationPath = CheckVaultPath(destinationFolderPath + documentName);
            // Path derivation matches CopyFile; File.Move removes the source and throws if the
            // destination already exists.
            File.Move(sourcePath, destinationPath);
        }

        protected void DeleteVaultFolder(string vaultFolderPath)
        {
            // A missing folder is a no-op, including the empty path that GetProgramVaultFolderPath
            // returns for an invalid id.
            if (Directory.Exists(vaultFolderPath))
            {
                // While a backup runs nothing is deleted: each file at any depth goes to
                // AddBackUpDeleteList instead.
                if (IsBackupRunning())
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(vaultFolderPath);
                    foreach (FileInfo fInfo in dirInfo.GetFiles("*", SearchOption.AllDirectories))
                    {
                        AddBackUpDeleteList(fInfo.FullName);
                    }
                    return;
                }
                //フォルダを削除する
                int retryCount = 0;
                // Retries after any exception: with deleteRetryMax_ 5 and deleteWaitMillisec_ 10
                // there are up to six attempts with 10 ms pauses between them, 50 ms in all, and
                // then the last exception is rethrown; a value of zero or less allows a single
                // attempt.
                for (; ; )
                {
                    try
                    {
                        Directory.Delete(vaultFolderPath, true);
                        break;
                    }
                    catch (System.Exception)
                    {
                        if (retryCount < deleteRetryMax_)
                        {
                            System.Threading.Thread.Sleep(deleteWaitMillisec_);
                            retryCount++;
                            continue;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        protected void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            //ルートフォルダの属性をチェック、
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // Assigning Normal clears every other attribute as well, not only ReadOnly.
                dirInfo.Attributes = FileAttributes.Normal;
            }

            //ルートフォルダ直下のディレクトリの属性をチェック
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fileInfo.Attributes = FileAttributes.Normal;
                }
            }

            //サブディレクトリも調査する
            foreach (DirectoryInfo directoryInfo in dirInfo.GetDirectories())
            {
                // Recurses through the whole tree below dirInfo, with each directory handled
                // before its files and subfolders.
                RemoveReadonlyAttribute(directoryInfo);
            }
        }

        protected string GetElementVaultFolderPath(string folderElementPath, string elementPath)
        {
            // Only elementPath decides the result; folderElementPath is ignored.
            return GetElementVaultFolderPath(elementPath);
        }

        protected string GetElementVaultFolderPath(string elementPath)
        {
            // An empty path, or one with no element type, is a folder element, and its whole path
            // is mapped through GetFolderVaultPath.
            if (elementPath.Length == 0 || vSDDPath.GetElementType(elementPath).Length == 0)
            {
                return CheckVaultPath(RootPath + GetFolderVaultPath(elementPath));
            }
            // A typed element sits below its nearest folder ancestor; when there is none, its path
            // goes straight under the root with the separators converted.
            string parentFolderPath = GetParentFolderElementPath(elementPath);
            if (parentFolderPath.Length == 0)
            {
                return CheckVaultPath(RootPath + VaultPathSeparatorChar + elementPath.Replace(vSDDPath.PathSeparatorChar, VaultPathSeparatorChar) + VaultPathSeparatorChar);
            }
            // Otherwise the ancestor is mapped as a folder and the segments after it and its
            // separator are appended unescaped, so a typed element X under folder path P becomes
            // RootPath, mapped P, X and a trailing separator; each result ends with the vault
            // separator.
            return CheckVaultPath(RootPath + GetFolderVaultPath(parentFolderPath) + elementPath.Substring(parentFolderPath.Length + 1).Replace(vSDDPath.PathSeparatorChar, VaultPathSeparatorChar) + VaultPathSeparatorChar);
        }

        private string CheckVaultPath(string vaultPath)
        {
            // Both paths are normalized with Path.GetFullPath, so segments such as .. are resolved
            // before comparing; a path passes when it lies under the root plus separator or is the
            // root itself, compared case-insensitively.
            string rootFullPath = Path.GetFullPath(RootPath + VaultPathSeparatorChar);
            string fullPath = Path.GetFullPath(vaultPath);
            if (!fullPath.StartsWith(rootFullPath, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(fullPath + VaultPathSeparatorChar, rootFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The path is outside the vault folder.");
            }
            // Returns the input string, not its normalized form.
            return vaultPath;
        }

        protected string GetElementVaultFolderPathByRenameFolder(string elementPath)
        {
            // Has the same three cases as GetElementVaultFolderPath, but folder names go through
            // GetFolderVaultPathByRenameFolder, which takes them as given instead of resolving
            // them through the database.
            if (elementPath.Length == 0 || vSDDPath.GetElementType(elementPath).Length == 0)
            {
                return CheckVaultPath(RootPath + GetFolderVaultPathByRenameFolder(elementPath));
            }
            string parentFolderPath = GetParentFolderElementPath(elementPath);
            //親がない場合
            if (parentFolderPath.Length == 0)
            {
                return CheckVaultPath(RootPath + VaultPathSeparatorChar + elementPath.Replace(vSDDPath.PathSeparatorChar, VaultPathSeparatorChar) + VaultPathSeparatorChar);
            }
            return CheckVaultPath(RootPath + GetFolderVaultPathByRenameFolder(parentFolderPath) + elementPath.Substring(parentFolderPath.Length + 1).Replace(vSDDPath.PathSeparatorChar, VaultPathSeparatorChar) + VaultPathSeparatorChar);
        }

        /// <summary>
        /// 要素が格納されているフォルダの親のフォルダを取得する
        /// </summary>
        protected string GetParentFolderElementPath(string elementPath)
        {
            // Starts at the parent and climbs past typed elements until it reaches one without an
            // element type; returns an empty string when no folder ancestor exists.
            string parentFolderPath = vSDDPath.GetParentPath(elementPath);
            if (parentFolderPath.Length == 0)
            {
                return parentFolderPath;
            }
            do
            {
                //フォルダ要素ではない場合、フォルダになるまで親を調べる
                if (vSDDPath.GetElementType(parentFolderPath).Length == 0)
                {
                    break;
                }
                parentFolderPath = vSDDPath.GetParentPath(parentFolderPath);
            }
            while (parentFolderPath.Length > 0);
            return parentFolderPath;
        }

        protected string GetFolderVaultPath(string elementPath)
        {
            // Folder names are first replaced by the path the database records for them.
            elementPath = GetRealElementPath(elementPath);
            // The result starts and ends with the vault separator, and each segment becomes its
            // escaped name, the type separator and FOLDER: segments A and B give separator, A,
            // type separator, FOLDER, separator, B, type separator, FOLDER, separator; an empty
            // path still yields one segment with an empty name.
            string[] elementNames = elementPath.Split(vSDDPath.PathSeparatorChar);
            StringBuilder sb = new StringBuilder();
            sb.Append(VaultPathSeparatorChar.ToString());
            foreach (string elementName in elementNames)
            {
                string folderName = ReplaceFolderName(elementName);
                sb.Append(folderName);
                sb.Append(vSDDPath.TypeSeparatorChar);
                sb.Append(FOLDER_TYPE_NAME);
                sb.Append(VaultPathSeparatorChar);
            }
            return sb.ToString();
        }

        protected string GetFolderVaultPathByRenameFolder(string elementPath)
        {
            // Maps segments exactly as GetFolderVaultPath does, but without resolving them through
            // the database first.
            string[] elementNames = elementPath.Split(vSDDPath.PathSeparatorChar);
            StringBuilder sb = new StringBuilder();
            sb.Append(VaultPathSeparatorChar.ToString());
            foreach (string elementName in elementNames)
            {
                string folderName = ReplaceFolderName(elementName);
                sb.Append(folderName);
                sb.Append(vSDDPath.TypeSeparatorChar);
                sb.Append(FOLDER_TYPE_NAME);
                sb.Append(VaultPathSeparatorChar);
            }
            return sb.ToString();
        }

        private string GetRealElementPath(string folderElementPath)
        {
            IDbFolder dbFolder = funcData.DBManager.GetServerHandlingFolder();
            // When the database knows the path, the path it records for that folder id replaces
            // the input.
            string targetFolderId = dbFolder.FindFolderId(folderElementPath);
            if (!String.IsNullOrEmpty(targetFolderId))
            {
                folderElementPath = dbFolder.FindFolderPath(targetFolderId);
            }
            else
            {
                // For an unknown path with more than one segment, the parent is resolved
                // recursively and the last name attached again, so a folder missing from the
                // database still takes its ancestors' recorded form; a single unknown segment is
                // returned unchanged.
                string[] folderNames = folderElementPath.Split(vSDDPath.PathSeparatorChar);
                if (folderNames.Length > 1)
                {
                    string parentPath = vSDDPath.GetParentFolderPath(folderElementPath);
                    string lastFolderName = folderNames[folderNames.Length - 1];
                    if (!String.IsNullOrEmpty(parentPath))
                    {
                        parentPath = GetRealElementPath(parentPath);
                        folderElementPath = vSDDPath.Combine(parentPath, lastFolderName);
                    }
                }
            }
            return folderElementPath;
        }

        protected string ReplaceFolderName(string folderName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            if (folderName.IndexOfAny(invalidChars) >= 0)
            {
                foreach (char invalidChar in invalidChars)
                {
                    // Each invalid file-name character becomes its decimal code between percent
                    // signs, so a slash (code 47) turns into %47%; names without such characters
                    // are returned as they are.
                    folderName = folderName.Replace(invalidChar.ToString(), "%" + ((int)invalidChar) + "%");
                }
            }
            return folderName;
        }

        protected void CreateVaultFolder(string vaultFolderPath)
        {
            if (!Directory.Exists(vaultFolderPath))
            {
                // CreateDirectory also creates any missing intermediate folders.
                Directory.CreateDirectory(vaultFolderPath);
            }
        }

        protected bool IsExistsVault(DirectoryInfo folderInfo)
        {
            if (folderInfo == null) throw new ArgumentNullException("folderInfo");
            // Any exception while reading Exists counts as not existing; only a null argument
            // throws.
            try
            {
                return folderInfo.Exists;
            }
            catch
            {
                return false;
            }
        }

        protected bool IsExistsVault(FileInfo fileInfo)
        {
            if (fileInfo == null) throw new ArgumentNullException("fileInfo");
            try
            {
                return fileInfo.Exists;
            }
            catch
            {
                return false;
            }
        }

        protected void CopyFolderContents(DirectoryInfo sourceFolderInfo, string destinationFolderPath)
        {
            // By default subfolders are included and the GUID change is applied to .11000 copies.
            CopyFolderContents(sourceFolderInfo, destinationFolderPath, true);
        }

        protected void CopyFolderContents(DirectoryInfo sourceFolderInfo, string destinationFolderPath, bool withSubFolder)
        {
            CopyFolderContents(sourceFolderInfo, destinationFolderPath, withSubFolder, true);
        }

        protected void CopyFolderContents(DirectoryInfo sourceFolderInfo, string destinationFolderPath, bool withSubFolder, bool isChangeSemGuid)
        {
            if (withSubFolder)
            {
                // Subfolders are recreated and filled first, then the files at this level;
                // destinationFolderPath itself must already exist.
                foreach (DirectoryInfo subFolderInfo in sourceFolderInfo.GetDirectories())
                {
                    string destinationSubFolderPath = destinationFolderPath + VaultPathSeparatorChar + subFolderInfo.Name;
                    if (!Directory.Exists(destinationSubFolderPath))
                    {
                        Directory.CreateDirectory(destinationSubFolderPath);
                    }
                    CopyFolderContents(subFolderInfo, destinationSubFolderPath, withSubFolder, isChangeSemGuid);
                }
            }
            foreach (FileInfo fileInfo in sourceFolderInfo.GetFiles())
            {
                string destinationFilePath = destinationFolderPath + VaultPathSeparatorChar + fileInfo.Name;
                // CopyTo does not overwrite, so an existing target file stops the copy with an
                // exception and leaves the earlier copies in place.
                fileInfo.CopyTo(destinationFilePath);
                // The GUID change acts on the new copy, never on the source, and only when the
                // extension is exactly .11000 and isChangeSemGuid is set.
                if (String.Compare(".11000", Path.GetExtension(fileInfo.Name)) == 0
                && isChangeSemGuid)
                {
                    SEMHandlerWrapper.ChangeSemSameGuid(destinationFilePath);
                }
            }
        }

        public void AddProgramFile(string programId, string fileName, string fileTypeNo, string documentFilePath)
        {
            string programVaultFolderPath = GetProgramVaultFolderPath(programId);
            // An id that is not 33 characters long yields an empty folder path, and the call
            // returns silently.
            if (String.IsNullOrEmpty(programVaultFolderPath)) return;
            DirectoryInfo folderInfo = new DirectoryInfo(programVaultFolderPath);
            if (!IsExistsVault(folderInfo))
            {
                CreateVaultFolder(programVaultFolderPath);
            }
            FileInfo uploadfile = new FileInfo(documentFilePath);
            // The program folder path has no trailing separator, so one is inserted before the
            // file name.
            string file = CheckVaultPath(programVaultFolderPath + Path.DirectorySeparatorChar + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo);
            if (IsBackupRunning()) RemoveBackUpDeleteList(file); //同名を出力するためバックアップ中は同名削除リポートから削除する
            FileInfo fileInfo = new FileInfo(file);
            // An existing file of the same name is deleted first, because CopyTo does not
            // overwrite.
            if (IsExistsVault(fileInfo))
            {
                fileInfo.Delete();
            }
            uploadfile.CopyTo(file);
        }

        public void DeleteProgramFile(string programId, string fileName, string fileTypeNo)
        {
            string programVaultFolderPath = GetProgramVaultFolderPath(programId);
            if (String.IsNullOrEmpty(programVaultFolderPath)) return;
            string aFile = CheckVaultPath(programVaultFolderPath + Path.DirectorySeparatorChar + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo);
            FileInfo fileInfo = new FileInfo(aFile);
            if (!IsExistsVault(fileInfo))
            {
                return;
            }

            if (IsBackupRunning())
            {
                AddBackUpDeleteList(aFile);//バックアップ時は削除リストに登録のみ
                return;
            }

            fileInfo.Delete();
            // Directory.GetFiles counts only top-level files; when none remain, DeleteVaultFolder
            // removes the folder along with anything still below it.
            string[] files = Directory.GetFiles(programVaultFolderPath);
            if (files.Length == 0)//ファイルが存在しない場合親フォルダごと削除
            {
                DeleteVaultFolder(programVaultFolderPath);
            }
        }

        public virtual void GetProgramFile(string programId, string fileName, string fileTypeNo, string downloadFilePath)
        {
            string vaultFolderPath = GetProgramVaultFolderPath(programId);
            if (String.IsNullOrEmpty(vaultFolderPath)) return;
            FileInfo fileInfo = new FileInfo(CheckVaultPath(vaultFolderPath + VaultPathSeparatorChar + fileName + vSDDPath.FileTypeSeparatorChar + fileTypeNo));
            // An invalid id or a missing file returns without touching downloadFilePath.
            if (!IsExistsVault(fileInfo))
            {
                return;
            }
            // The old download file is removed first, since CopyTo will not overwrite.
            if (File.Exists(downloadFilePath))
            {
                File.Delete(downloadFilePath);
            }
            fileInfo.CopyTo(downloadFilePath);
        }

        protected string GetProgramVaultFolderPath(string programId)
        {
            // Only ids of exactly 33 characters are accepted; any other id, including null or
            // empty, gives an empty string that every caller here treats as nothing to do.
            if (string.IsNullOrEmpty(programId) || 33 != programId.Length)
            {
                return string.Empty;
            }
            // Folders are grouped by the first three characters of the id: an id beginning abc
            // maps to RootPath, PROGRAM.DOCUMENT, abc, then the full id, joined by the vault
            // separator and with no trailing one.
            string idPrefix = programId.Substring(0, 3);
            return CheckVaultPath(RootPath + VaultPathSeparatorChar + "PROGRAM.DOCUMENT" + VaultPathSeparatorChar + idPrefix + VaultPathSeparatorChar + programId);
        }

        public void CopyProgramFolder(string fromProgramId, string toProgramId)
        {
            string sourceFolderPath = GetProgramVaultFolderPath(fromProgramId);
            string destinationFolderPath = GetProgramVaultFolderPath(toProgramId);
            // Invalid ids, or a missing source folder, end the call silently.
            if (string.IsNullOrEmpty(sourceFolderPath) || string.IsNullOrEmpty(destinationFolderPath))
            {
                return;
            }
            DirectoryInfo sourceFolderInfo = new DirectoryInfo(sourceFolderPath);
            if (!IsExistsVault(sourceFolderInfo))
            {
                return;
            }
            DirectoryInfo destinationFolderInfo = new DirectoryInfo(destinationFolderPath);
            if (!IsExistsVault(destinationFolderInfo))
            {
                CreateVaultFolder(destinationFolderPath);
            }
            // Copies subfolders and applies the GUID change to .11000 copies; files already in the
            // destination make the copy throw.
            CopyFolderContents(sourceFolderInfo, destinationFolderPath);
        }

        public void DeleteVaultFolderByProgramIds(List<string> programIds)
        {
            //プログラムファイル
            foreach (string programId in programIds)
            {
                // Each id is deleted on its own; invalid ids do nothing, and an exception for one
                // id stops the remaining ones.
                DeleteVaultFolderByProgramId(programId);
            }
        }

        public void DeleteVaultFolderByProgramId(string programId)
        {
            string programVaultFolderPath = GetProgramVaultFolderPath(programId);
            // An invalid id gives an empty path, which Directory.Exists rejects, so nothing is
            // deleted.
            DeleteVaultFolder(programVaultFolderPath);
        }

        /// <summary>
        /// Vaultにあるファイルがサーバ上でExplore等で開かれていると上書きできないので、
        /// 一時フォルダにデータをコピーし、VaultのコピーファイルではなくそのTemp上のファイルを返す
        /// </summary>
        /// <param name="filePath_"></param>
        /// <returns></returns>
        public string CopyVaultFileToTempFolder(string filePath_)
        {
            // Only paths ending in .11000 are copied; any other path returns null.
            if (filePath_.EndsWith(".11000"))
            {
                // The temp name is the file name without its extension, so model.11000 becomes a
                // file named model in the system temp folder, and any earlier file of that name is
                // replaced.
                string tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filePath_));
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
                File.Copy(filePath_, tempPath, true);
                return tempPath;
            }
            return null;
        }

        public string GetVaultFilePath(string elementPath)
        {
            string vaultFolderPath = GetElementVaultFolderPath(elementPath);
            DirectoryInfo dirInfo = new DirectoryInfo(vaultFolderPath);
            // Returns null when the element folder is missing or holds no direct file whose
            // extension is exactly .11000.
            if (!dirInfo.Exists) { return null; }

            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                if (fileInfo.Extension.Equals(".11000"))
                {
                    // FullName is already rooted, so Path.Combine returns it unchanged and the
                    // result is the file's full path; when several files match, the first one
                    // GetFiles returns wins.
                    return Path.Combine(vaultFolderPath, fileInfo.FullName);
                }
            }

            return null;
        }


        protected virtual bool IsBackupRunning()
        {
            // The base returns false, so deletions happen immediately; an override that returns
            // true makes DeleteVaultFolder and DeleteProgramFile register files through
            // AddBackUpDeleteList instead, and makes AddProgramFile call RemoveBackUpDeleteList.
            return false;
        }

        /// <summary>
        /// 登録した vaultPath を連鎖削除するリストに登録する
        /// 代用処理でファイル削除時にフォルダごと削除した場合はそのフォルダのファイルの削除要求１件きた時
        /// もう１件どうしてもやってくる。（フォルダは作成され 1件目の要求で削除しているためフォルダノットファウンドのエラーになる)
        /// それを代用処理で吸収するために使用する。
        /// 削除リストの固めの単位はフォルダ。例：rootPath+/hoge/ 配下にある全てのファイル
        /// バックアップが動くときだけ設定して使用する。
        /// </summary>
        /// <param name="vaultPath"></param>
        protected virtual void AddBackUpDeleteList(string vaultPath) { }

        /// <summary>
        /// 削除リストから削除
        /// </summary>
        /// <param name="vaultPath"></param>
        protected virtual void RemoveBackUpDeleteList(string vaultPath) { }

        public void CreateEmptyFolder(string elementPath)
        {
            // Creates the element's folder and any missing parents; an existing folder is left as
            // it is.
            string vaultFolderPath = GetElementVaultFolderPath(elementPath);
            CreateVaultFolder(vaultFolderPath);
        }
    }
}
