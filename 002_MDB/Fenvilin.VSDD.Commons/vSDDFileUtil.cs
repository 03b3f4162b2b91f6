/*
 * Copies a folder tree recursively: it creates each destination folder first, then copies files
 * over any of the same name, then recurses into subfolders. Files that exist only in the
 * destination are left in place.
 */
using System.IO;

namespace Fenvilin.VSDD.Commons
{
    /// <summary>
    /// ファイル操作のユーティリティ。
    /// </summary>
    public static class vSDDFileUtil
    {
        /// <summary>
        /// フォルダを配下のファイル・フォルダごと複写する。同名のファイルは上書きする。
        /// </summary>
        public static void DirectoryCopy(string sourceDirectory, string destinationDirectory)
        {
            // CreateDirectory does nothing when the folder already exists, so copying into an
            // existing tree merges into it.
            Directory.CreateDirectory(destinationDirectory);
            foreach (string file in Directory.GetFiles(sourceDirectory))
            {
                File.Copy(file, Path.Combine(destinationDirectory, Path.GetFileName(file)), true);
            }
            foreach (string directory in Directory.GetDirectories(sourceDirectory))
            {
                DirectoryCopy(directory, Path.Combine(destinationDirectory, Path.GetFileName(directory)));
            }
        }
    }
}
