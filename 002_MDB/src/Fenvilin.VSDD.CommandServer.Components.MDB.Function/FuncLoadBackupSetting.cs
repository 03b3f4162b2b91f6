/*
 * Reads the backup settings from the system configuration through vSDDSystem and returns them
 * unchanged. Debug log lines bracket the read.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Entities;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Engine.Exceptions;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Settings;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    #region Fenvilin.VSDD.CommandServer.Components.MDB.Function.FuncLoadBackupSetting
    /// <summary>
    /// バックアップ管理のバックアップパス、ファイル数、世代数、間隔（時間）、次回バックアップ日時を取得
    /// </summary>
    public class FuncLoadBackupSetting : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncLoadBackupSetting(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public vSDDBackupSetting LoadBackupSetting(CommandContext commandContext)
        /// <summary>
        /// バックアップ管理のバックアップパス、ファイル数、世代数、間隔（時間）、次回バックアップ日時を取得
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <returns>バックアップ設定</returns>
        public vSDDBackupSetting LoadBackupSetting(CommandContext commandContext)
        {
            // The debug entries mark the start and end of the read. An exception from the read
            // propagates with no closing entry, since nothing is caught here.
            log.Debug("Before LoadBackupSetting();");
            // SystemConfigファイルを読み込みバックアップ設定クラスを返します。
            vSDDBackupSetting retBackupSetting = new vSDDSystem().LoadBackupSetting();
            log.Debug("After LoadBackupSetting();");
            return retBackupSetting;
        }
        #endregion

        /// <summary>
        /// The logger is bound to the declaring type through reflection in the field initializer.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
    #endregion
}
