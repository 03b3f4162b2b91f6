/*
 * Keeps the service's system settings in SystemConfig.xml, in the VSDDCommons folder under the
 * install location read from the registry. Each Load method deserializes the whole file again
 * through Read and returns one value. Each Save method goes through Update, which reads the file,
 * changes one property and writes the whole object back, so settings saved earlier by others are
 * kept. Read and Update share one static lock, which orders callers only within this process. When
 * the file is missing, a new object stands in, with its int settings at 0 and its nested settings
 * freshly built.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Shell.Settings;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// vSDDサービスのシステム設定(SystemConfigファイル)。
    /// 設定はインストール先の VSDDCommons フォルダにXMLで保存する。
    /// </summary>
    public class vSDDSystem
    {
        #region 定数・変数

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>設定ファイルの読み書きの排他</summary>
        private static readonly object syncRoot = new object();

        #endregion

        #region パス

        /// <summary>設定フォルダ(インストール先\VSDDCommons)</summary>
        internal static string SettingFolder
        {
            // Every setting file in this class sits in this folder, which is combined from the
            // registry install location each time it is read.
            get { return Path.Combine(ComponentsUtil.GetRegistryValue(ComponentsConst.RegistryVsddInstallLocationKey), "VSDDCommons"); }
        }

        /// <summary>システム設定ファイルのパス</summary>
        private static string SystemConfigPath
        {
            get { return Path.Combine(SettingFolder, "SystemConfig.xml"); }
        }

        /// <summary>アクション設定ファイル(VSDDCommons\settings.config)のパス</summary>
        public static string VSDDActionSettingPath
        {
            // Only the path is provided here; nothing in this class reads or writes
            // settings.config.
            get { return Path.Combine(SettingFolder, "settings.config"); }
        }

        /// <summary>自動削除タスク定義ファイル(schtasks /XML に渡す)のパス</summary>
        public string autoDeleteTaskSettingPath
        {
            // An instance property, unlike the other paths, so a vSDDSystem object is needed to
            // reach it; SaveAutoDeleteTaskSetting writes to it.
            get { return Path.Combine(SettingFolder, "AutoDeleteTask.xml"); }
        }

        #endregion

        #region 保存される設定値

        /// <summary>1行表示設定(0:Off 1:On)</summary>
        public int DisplaySingleLine { get; set; }

        /// <summary>SDD連携時の1行表示設定(0:Off 1:On)</summary>
        public int DisplaySingleLineWithSDD { get; set; }

        /// <summary>曲げスケジュールの保存先(0:vSDD 1:SDD)</summary>
        public int BendScheduleOperationWithSdd { get; set; }

        /// <summary>オープン時のロック解除設定(0:解除しない)</summary>
        public int OpenLock { get; set; }

        /// <summary>同一タイプ間の名称重複設定(0:別フォルダの同名を許可する 1:許可しない)</summary>
        public int UniqueSettingBetweenSameTypes { get; set; }

        /// <summary>異なるタイプ間の名称重複設定(0:SEM・MOL 間のみ同名とみなす 1:ASSY・SEM・MOL・SM・NONSM 間で同名とみなす)</summary>
        public int UniqueSettingBetweenOtherTypes { get; set; }

        /// <summary>バックアップ設定</summary>
        public vSDDBackupSetting BackupSetting { get; set; } = new vSDDBackupSetting();

        /// <summary>自動削除設定</summary>
        public vSDDAutoDeleteSetting AutoDeleteSetting { get; set; } = new vSDDAutoDeleteSetting();

        /// <summary>連携SDDサーバー設定</summary>
        public vSDDIntegratedSDDServerSetting IntegratedSDDServerSetting { get; set; } = new vSDDIntegratedSDDServerSetting();

        /// <summary>見積CSV出力設定</summary>
        public vSDDServiceEstimateSetting ServiceEstimateSetting { get; set; } = new vSDDServiceEstimateSetting();

        #endregion

        #region 読込

        /// <summary>1行表示設定を読み込む</summary>
        public int LoadServiceSettingDisplaySingleLine() { return Read().DisplaySingleLine; }

        /// <summary>SDD連携時の1行表示設定を読み込む</summary>
        public int LoadServiceSettingDisplaySingleLineWithSDD() { return Read().DisplaySingleLineWithSDD; }

        /// <summary>曲げスケジュールの保存先設定を読み込む</summary>
        public int LoadServiceSettingBendScheduleOperationWithSdd() { return Read().BendScheduleOperationWithSdd; }

        /// <summary>オープン時のロック解除設定を読み込む</summary>
        public int LoadServiceSettingOpenLock() { return Read().OpenLock; }

        /// <summary>同一タイプ間の名称重複設定を読み込む</summary>
        public int LoadUniqueSettingBetweenSameTypes() { return Read().UniqueSettingBetweenSameTypes; }

        /// <summary>異なるタイプ間の名称重複設定を読み込む</summary>
        public int LoadUniqueSettingBetweenOtherTypes() { return Read().UniqueSettingBetweenOtherTypes; }

        /// <summary>バックアップ設定を読み込む</summary>
        public vSDDBackupSetting LoadBackupSetting() { return Read().BackupSetting; }

        /// <summary>自動削除設定を読み込む</summary>
        public vSDDAutoDeleteSetting LoadAutoDeleteSetting() { return Read().AutoDeleteSetting; }

        /// <summary>連携SDDサーバー設定を読み込む</summary>
        public vSDDIntegratedSDDServerSetting LoadIntegratedSDDServerSetting() { return Read().IntegratedSDDServerSetting; }

        /// <summary>見積CSV出力設定を読み込む</summary>
        public vSDDServiceEstimateSetting LoadServiceEstimateSetting() { return Read().ServiceEstimateSetting; }

        #endregion

        #region 保存

        /// <summary>1行表示設定を保存する</summary>
        public void SaveServiceSettingDisplaySingleLine(int value) { Update(c => c.DisplaySingleLine = value); }

        /// <summary>SDD連携時の1行表示設定を保存する</summary>
        public void SaveServiceSettingDisplaySingleLineWithSDD(int value) { Update(c => c.DisplaySingleLineWithSDD = value); }

        /// <summary>曲げスケジュールの保存先設定を保存する</summary>
        public void SaveServiceSettingBendScheduleOperationWithSdd(int value) { Update(c => c.BendScheduleOperationWithSdd = value); }

        /// <summary>同一タイプ間の名称重複設定を保存する</summary>
        public void SaveUniqueSettingBetweenSameTypes(int value) { Update(c => c.UniqueSettingBetweenSameTypes = value); }

        /// <summary>異なるタイプ間の名称重複設定を保存する</summary>
        public void SaveUniqueSettingBetweenOtherTypes(int value) { Update(c => c.UniqueSettingBetweenOtherTypes = value); }

        /// <summary>バックアップ設定を保存する</summary>
        public void SaveBackupSetting(vSDDBackupSetting setting) { Update(c => c.BackupSetting = setting); }

        /// <summary>自動削除設定を保存する</summary>
        public bool SaveAutoDeleteSetting(vSDDAutoDeleteSetting setting)
        {
            // Goes through the same read-change-write path as the other saves.
            Update(c => c.AutoDeleteSetting = setting);
            // Always true; a failed write shows up as an exception from Update instead.
            return true;
        }

        /// <summary>連携SDDサーバー設定を保存する</summary>
        public void SaveIntegratedSDDServerSetting(vSDDIntegratedSDDServerSetting setting) { Update(c => c.IntegratedSDDServerSetting = setting); }

        /// <summary>見積CSV出力設定を保存する</summary>
        public void SaveServiceEstimateSetting(vSDDServiceEstimateSetting setting) { Update(c => c.ServiceEstimateSetting = setting); }

        /// <summary>
        /// 自動削除タスクの定義ファイルを書き出す。
        /// </summary>
        public bool SaveAutoDeleteTaskSetting(vSDDAutoDeleteTaskSetting setting)
        {
            // The task file is written by the setting object's own Save, not by WriteXml, so its
            // folder is created here first; this path does not take syncRoot.
            Directory.CreateDirectory(SettingFolder);
            setting.Save(autoDeleteTaskSettingPath);
            return true;
        }

        #endregion

        #region XMLファイル

        /// <summary>
        /// XMLファイルを読み込む。ファイルが無い場合は null。
        /// </summary>
        internal static T ReadXml<T>(string path) where T : class
        {
            // A missing file is the only case that returns null; an empty or malformed file makes
            // Deserialize throw.
            if (!File.Exists(path))
            {
                return null;
            }
            // FileShare.ReadWrite lets this read open the file while another handle has it open
            // for writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// XMLファイルへ書き出す(フォルダが無ければ作成)。
        /// </summary>
        internal static void WriteXml<T>(string path, T value)
        {
            // GetFullPath comes first so that a relative path still yields a directory name to
            // create.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // FileMode.Create truncates an existing file before the new XML is written.
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        /// <summary>システム設定を読み込む(無ければ既定値)</summary>
        private static vSDDSystem Read()
        {
            lock (syncRoot)
            {
                // Taking the lock keeps a read in this process from meeting a file that Update is
                // rewriting.
                return ReadXml<vSDDSystem>(SystemConfigPath) ?? new vSDDSystem();
            }
        }

        /// <summary>システム設定を読み込み、変更して書き戻す</summary>
        private static void Update(Action<vSDDSystem> change)
        {
            lock (syncRoot)
            {
                // Reading, changing and writing under one lock lets concurrent saves of different
                // settings both survive; for example, a thread saving DisplaySingleLine = 1 and
                // another saving BackupSetting each start from the file the other wrote.
                vSDDSystem config = ReadXml<vSDDSystem>(SystemConfigPath) ?? new vSDDSystem();
                // The delegate only sets one property on the freshly read object; it runs while
                // the lock is held.
                change(config);
                // The whole object is written back, so any values the file lacked are written with
                // their defaults.
                WriteXml(SystemConfigPath, config);
                log.InfoFormat("SystemConfig saved: {0}", SystemConfigPath);
            }
        }

        #endregion
    }
}
