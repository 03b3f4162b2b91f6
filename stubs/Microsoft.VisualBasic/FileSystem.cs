// Stands in for Microsoft's Microsoft.VisualBasic.dll on Mono, with only the members the project calls.
using System.IO;

namespace Microsoft.VisualBasic.FileIO
{
    /// <summary>
    /// File-system helpers (only CopyDirectory).
    /// </summary>
    public static class FileSystem
    {
        #region Public Methods
        /// <summary>
        /// Copies a directory and everything under it to a new or existing directory; existing files are not overwritten (IOException).
        /// </summary>
        /// <param name="sourceDirectoryName">directory to copy</param>
        /// <param name="destinationDirectoryName">directory to copy to</param>
        public static void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName)
        {
            var source = new DirectoryInfo(sourceDirectoryName);
            if (!source.Exists)
                throw new DirectoryNotFoundException("Could not find directory '" + sourceDirectoryName + "'.");

            Directory.CreateDirectory(destinationDirectoryName);
            foreach (var file in source.GetFiles())
                file.CopyTo(Path.Combine(destinationDirectoryName, file.Name), false);
            foreach (var dir in source.GetDirectories())
                CopyDirectory(dir.FullName, Path.Combine(destinationDirectoryName, dir.Name));
        }
        #endregion
    }
}
