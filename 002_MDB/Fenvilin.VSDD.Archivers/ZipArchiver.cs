/*
 * Gives access to the files inside a ZIP archive by extracting it to a temporary folder. GetUris
 * lists the extracted files as relative URIs, and ExtractTo copies a single file out. Dispose
 * deletes the temporary folder, so it should run once the caller has finished with the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using log4net;

namespace Fenvilin.VSDD.Archivers
{
    /// <summary>
    /// ZIP 形式のアーカイブです。開いたときに作業フォルダへ展開し、そこからファイルを取り出します。
    /// ZIP 内のエントリ名（パッケージ形式ではエスケープ済み）をそのまま URI とします。
    /// パッケージ形式の管理ファイル [Content_Types].xml は一覧に含めません。
    /// </summary>
    internal sealed class ZipArchiver : IvSDDArchiver
    {
        #region フィールド

        /// <summary>
        /// Used only to report a work folder that could not be deleted.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>パッケージ形式の管理ファイル名</summary>
        private const string ContentTypesFileName = "[Content_Types].xml";

        /// <summary>展開先の作業フォルダ</summary>
        private readonly string workDirectory;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// アーカイブを作業フォルダへ展開して初期化します。
        /// </summary>
        /// <param name="archiveFilePath">アーカイブファイルのパス</param>
        internal ZipArchiver(string archiveFilePath)
        {
            // A random name under the temp path gives each instance its own folder.
            // ExtractToDirectory creates that folder and then extracts every entry into it.
            workDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ZipFile.ExtractToDirectory(archiveFilePath, workDirectory);
        }

        #endregion

        #region IvSDDArchiver

        /// <summary>
        /// アーカイブ内のファイルの URI の一覧を返します。
        /// </summary>
        public Uri[] GetUris()
        {
            List<Uri> uris = new List<Uri>();
            foreach (string file in Directory.GetFiles(workDirectory, "*", SearchOption.AllDirectories))
            {
                // The work folder path has no trailing separator, so each relative path starts
                // with "/". Example: work\a\b.xml becomes "/a/b.xml".
                string relative = file.Substring(workDirectory.Length).Replace(Path.DirectorySeparatorChar, '/');
                // Only [Content_Types].xml at the archive root is left out. A file with the same
                // name in a subfolder is still listed.
                if (!string.Equals(relative, "/" + ContentTypesFileName, StringComparison.OrdinalIgnoreCase))
                {
                    uris.Add(new Uri(relative, UriKind.Relative));
                }
            }
            return uris.ToArray();
        }

        /// <summary>
        /// アーカイブ内のファイルを指定したパスへ取り出します。
        /// </summary>
        /// <param name="uri">取り出すファイルの URI</param>
        /// <param name="filePath">取り出し先のファイルパス</param>
        public void ExtractTo(string uri, string filePath)
        {
            // The leading "/" produced by GetUris is removed so that Path.Combine treats the URI
            // as relative to the work folder.
            string source = Path.Combine(workDirectory, uri.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            // The destination folder is created when it is missing, and any existing file at
            // filePath is overwritten.
            Directory.CreateDirectory(directory);
            File.Copy(source, filePath, true);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// 作業フォルダを削除します。
        /// </summary>
        public void Dispose()
        {
            // Only IOException is caught and logged. Any other exception raised while deleting
            // still reaches the caller.
            try
            {
                if (Directory.Exists(workDirectory))
                {
                    Directory.Delete(workDirectory, true);
                }
            }
            catch (IOException ex)
            {
                log.Warn("work directory could not be deleted: " + workDirectory, ex);
            }
        }

        #endregion
    }
}
