/*
 * Saves the auto-delete setting and registers or removes a Windows scheduled task that runs
 * AutoDelete.exe. It does this by writing a task setting file and calling schtasks with a fixed
 * task name. SaveAutoDeleteSetting runs the steps in order: store the setting, build the start
 * time and executable path, write the task file, then delete or create the task. The create step
 * reads the task file path from the shared system field.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;

using log4net;

using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Commons;

using Fenvilin.VSDD.CommandServer.Engine;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveAutoDeleteSetting : BaseFunction
    {
        /// <summary>
        /// SaveAutoDeleteTask reads autoDeleteTaskSettingPath from this instance.
        /// SaveAutoDeleteTaskSetting uses a separate vSDDSystem.
        /// </summary>
        vSDDSystem system = new vSDDSystem();
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveAutoDeleteSetting(DataStore.FuncData funcData) : base(funcData) { }

        /// <summary>
        /// アクション設定を[VSDDCommons\settings.config]
        /// </summary>
        /// <param name="commandContext">command context</param>
        /// <param name="autoDeleteSetting">自動消去設定情報</param>        
        /// <returns></returns>
        public bool SaveAutoDeleteSetting(CommandContext commandContext, vSDDAutoDeleteSetting autoDeleteSetting)
        {
            log.Info("SaveAutoDelete Start");

            // flag records whether the task setting file was written. Task creation depends on it,
            // but task deletion does not.
            bool flag = false;

            try
            {
                // 設定保存
                log.Info("SaveAutoDeleteSetting Start");

                bool retFlag = system.SaveAutoDeleteSetting(autoDeleteSetting);

                log.Info("SaveAutoDeleteSetting END");
                if (!retFlag)
                {
                    return false;
                }


                // 実行時刻編集
                string[] sArray = autoDeleteSetting.settingDeleteTime.Split(new string[] { ":" }, StringSplitOptions.None);
                DateTime startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(sArray[0]), int.Parse(sArray[1]), int.Parse(sArray[2]));


                // 実行部パス編集
                string execPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The executable is expected in an AutoDelete subfolder next to the running
                // assembly.
                execPath = System.IO.Path.Combine(execPath, "AutoDelete");
                execPath = System.IO.Path.Combine(execPath, "AutoDelete.exe");


                // 設定ファイル作成

                vSDDAutoDeleteTaskSetting autoDeleteTaskSetting = new vSDDAutoDeleteTaskSetting(DateTime.Now, "Author", startTime, execPath, "SYSTEM");

                log.Info("SaveAutoDeleteTaskSetting Start");

                flag = this.SaveAutoDeleteTaskSetting(autoDeleteTaskSetting);
                
                log.Info("SaveAutoDeleteTaskSetting END");

                //自動消去処理をタスクに登録する。

                if (!autoDeleteSetting.autoDeleteEnable)
                {
                    return this.DeleteAutoDeleteTask();
                }

                if (flag)
                {
                    return SaveAutoDeleteTask();
                }
            }
            catch(Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// 自動消去処理用の設定ファイルを保存する。
        /// </summary>
        /// <param name="autoDeleteTaskSetting"></param>
        /// <returns></returns>
        public bool SaveAutoDeleteTaskSetting(vSDDAutoDeleteTaskSetting autoDeleteTaskSetting)
        {
            return new vSDDSystem().SaveAutoDeleteTaskSetting(autoDeleteTaskSetting);

        }

        /// <summary>
        /// 指定タスクを削除する。
        /// </summary>
        /// <returns></returns>

        public bool DeleteAutoDeleteTask()
        {
            // schtasks /DELETE with /F removes the task without asking. The method returns true
            // only if schtasks exits with code 0 within 30 seconds. A timeout returns false and
            // the process is not stopped.
            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks", "/DELETE /TN Fenvilin-VPSS3i-AutoRecycler /F");

            log.Info("TaskSchdulerDelete Start");

            Process p = Process.Start(startInfo);
            if (p.WaitForExit(30000))
            {
                if (p.ExitCode == 0)
                {
                    log.Info("TaskSchdulerDelete END");
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// 新規で作成したタスクを作成する。。
        /// </summary>
        /// <returns></returns>
        public bool SaveAutoDeleteTask()
        {
            // /CREATE /XML builds the task from the file written by SaveAutoDeleteTaskSetting, so
            // that file must be saved first. /F replaces an existing task of the same name.
            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks", "/CREATE /XML \"" + this.system.autoDeleteTaskSettingPath + "\" /TN Fenvilin-VPSS3i-AutoRecycler /F");

            log.Info("TaskSchdulerCreate Start");

            Process p = Process.Start(startInfo);
            if (p.WaitForExit(30000))
            {
                if (p.ExitCode == 0)
                {
                    log.Info("TaskSchdulerCreate END");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 即実行用の動作確認で使用
        /// </summary>
        /// <returns></returns>
        public bool RunAutoDeleteTask()
        {
            // Starts the registered task at once. It uses the same 30-second wait and exit-code-0
            // rule as the other schtasks calls.
            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks", "/RUN /TN Fenvilin-VPSS3i-AutoRecycler");

            log.Info("TaskSchdulerRun START ");

            Process p = Process.Start(startInfo);
            if (p.WaitForExit(30000))
            {
                if (p.ExitCode == 0)
                {
                    log.Info("TaskSchdulerRun END");
                    return true;
                }
            }
            return false;
        }

    }
}
