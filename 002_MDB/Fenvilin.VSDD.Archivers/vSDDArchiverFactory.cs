using System;

namespace Fenvilin.VSDD.Archivers
{
    /// <summary>
    /// アーカイブの種類に応じた <see cref="IvSDDArchiver"/> を作ります。
    /// </summary>
    public static class vSDDArchiverFactory
    {
        /// <summary>
        /// アーカイブを開きます。
        /// </summary>
        /// <param name="archiverType">アーカイブの種類（"ZIP"）</param>
        /// <param name="archiveFilePath">アーカイブファイルのパス</param>
        /// <returns>アーカイブ。対応していない種類のときは null</returns>
        public static IvSDDArchiver CreateArchiver(string archiverType, string archiveFilePath)
        {
            if (string.Equals(archiverType, "ZIP", StringComparison.OrdinalIgnoreCase))
            {
                return new ZipArchiver(archiveFilePath);
            }
            return null;
        }
    }
}
