using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// SDD-J インポートのユーティリティ(SDD-J と vSDD のフォルダ表記の変換)
    /// </summary>
    public static class SddjImportUtil
    {
        /// <summary>SDD-J のフォルダ区切り文字</summary>
        private const char SddjSeparatorChar = '/';

        /// <summary>
        /// SDD-J のフォルダ表記を vSDD のフォルダ表記に変換します。
        /// </summary>
        public static string RenameFolderSddjToVsdd(string folderPath)
        {
            return folderPath == null ? null : folderPath.Replace(SddjSeparatorChar, vSDDPath.PathSeparatorChar);
        }

        /// <summary>
        /// vSDD のフォルダ表記を SDD-J のフォルダ表記に変換します。
        /// </summary>
        public static string RenameFolderVsddToSddj(string folderPath)
        {
            return folderPath == null ? null : folderPath.Replace(vSDDPath.PathSeparatorChar, SddjSeparatorChar);
        }
    }
}
