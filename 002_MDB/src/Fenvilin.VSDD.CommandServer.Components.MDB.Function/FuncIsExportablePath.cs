/*
 * Tests whether a directory accepts new files by creating and then deleting a randomly named empty
 * file in it. Any failure along the way, such as a missing directory or denied access, is reported
 * as false rather than thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 出力先が書き込み可能か確認する
    /// </summary>
    internal class FuncIsExportablePath : BaseFunction
    {

        [DllImport("mpr.dll",
            CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncIsExportablePath(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public function IsExportablePath(CommandContext ctx, string outputPath)
        /// <summary>
        /// 出力先が書き込み可能か確認する
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <param name="outputPath">出力先</param>
        /// <returns>true:書込可能,false:書込不可能</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool IsExportablePath(CommandContext commandContext, string outputPath)
        {
            // The Synchronized attribute locks this instance for the whole call, so concurrent
            // probes through the same object run one at a time.
            try
            {
                logger.Debug("Before IsExportablePath();");
                // A null or empty path answers false without touching the file system.
                if (String.IsNullOrEmpty(outputPath))
                {
                    return false;
                }
                // GetRandomFileName yields a random short name, which keeps the probe from
                // colliding with an existing file.
                string filePath = Path.Combine(
                    outputPath, Path.GetRandomFileName());
                // Close releases the handle opened by File.Create. Without it, the Delete on the
                // next line would fail on the still-open file.
                File.Create(filePath).Close();
                File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
                // Every exception maps to false, so callers cannot tell a bad path from a
                // permission error.
                return false;
            }
            finally
            {
                logger.Debug("After IsExportablePath();");
            }
        }
        #endregion

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
