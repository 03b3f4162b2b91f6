/*
 * Runs as a Windows service that, on start, opens four WCF service hosts and launches a companion
 * vSDDLogCTL.exe process, and on stop closes those hosts and kills that process. OnStart hands
 * host opening and the process launch to one new thread. It then starts more threads and helpers
 * through static members of VsddWcfService. Each host opens in its own try block, so one that
 * fails does not stop the rest. The host fields are shared between that thread and OnStop, which
 * reads them to decide what to close.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Fenvilin.VSDD.VsddWcfService;
using System.Configuration;

/// <summary>
/// 2022/06/17 log4netを利用
/// </summary>
namespace vSDDService
{
    /// <summary>
    /// Keeps each WCF endpoint type in its own ServiceHost field; a null field means that host is
    /// not open, because it was never started, failed to open or was already closed.
    /// </summary>
    public class vSDDService : ServiceBase
    {
        // サービスホスト
        ServiceHost serviceHost = null;
        ServiceHost namedPipeServiceHost = null;
        ServiceHost StringServiceHost = null;
        ServiceHost streamingServiceHost = null;
        ServiceHost namedPipestreamingServiceHost = null;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// 2022/06/17 log4net.ILog
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(vSDDService));
        /// <summary>
        // サービス名
        /// </summary>
        private string serviceName = "";
        /// <summary>
        /// Read from the ServerVersion app setting; like serviceName it only feeds the log banners,
        /// and it stays empty if reading the settings throws. ServiceBase.ServiceName is set
        /// separately in InitializeComponent.
        /// </summary>
        private string version = "";

        /// <summary>
        /// 2022/06/17
        /// </summary>
        public vSDDService()
        {
            // Loads log4net settings from log.config in this assembly's folder before anything
            // else runs, so errors in the settings read below can be logged.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(vSDDService).Assembly.Location), "log.config")));

            // 初期化処理
            InitializeComponent();

            // A missing app setting key yields null rather than an exception, so each field simply
            // becomes null.
            try
            {
                // サービス名をコンフィグから取得
                this.serviceName = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];

                // ソフトウェアバージョン取得
                this.version = ConfigurationManager.AppSettings["ServerVersion"];
            }
            catch (Exception ex)
            {
                // ログ出力
                log.Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// サービス起動
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                log.Info("-----------------------------------------------------------");
                // string.Format prints null as empty text: with ServiceName missing and
                // ServerVersion set to 1.0, the line reads " 1.0 START !!".
                log.Info(string.Format("{0} {1} START !!", this.serviceName, this.version));
                log.Info("-----------------------------------------------------------");

                // 新規スレッドを作成
                Thread thread = new Thread(() =>
                {
                    // 該当サービスがすでに有る場合は一度終了する
                    if (serviceHost != null)
                    {
                        // サービスを終了する
                        serviceHost.Close();
                    }

                    // httpサービスの起動
                    // vSDDのサービスを開始する。
                    try
                    {
                        // Runs on the new thread, so OnStart returns without waiting for any host
                        // to open.
                        serviceHost = new ServiceHost(typeof(VsddWcfService));
                        log.Info("!! VsddWcfService START !!");
                        serviceHost.Open();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message, ex);
                        // Abort is used because a host that faulted during Open cannot be closed
                        // gracefully; nulling the field makes OnStop skip it.
                        if (serviceHost != null) serviceHost.Abort();
                        serviceHost = null;
                    }


                    // Same close-then-reopen pattern as the first host; a failure here leaves the
                    // other hosts as they are.
                    if (namedPipeServiceHost != null)
                    {
                        // サービスを終了する
                        namedPipeServiceHost.Close();
                    }

                    // httpネイティブサービスの起動
                    try
                    {
                        namedPipeServiceHost = new ServiceHost(typeof(VsddWcfNamedPipeService));
                        log.Info("!! VsddWcfNamedPipeService START !!");
                        namedPipeServiceHost.Open();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message, ex);
                        if (namedPipeServiceHost != null) namedPipeServiceHost.Abort();
                        namedPipeServiceHost = null;
                    }

                    if (streamingServiceHost != null)
                    {
                        // サービスを終了する
                        streamingServiceHost.Close();
                    }

                    // httpネイティブサービスの起動
                    try
                    {
                        streamingServiceHost = new ServiceHost(typeof(VsddWcfStreamingService));
                        log.Info("!! VsddWcfStreamingService START !!");
                        streamingServiceHost.Open();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message, ex);
                        if (streamingServiceHost != null) streamingServiceHost.Abort();
                        streamingServiceHost = null;
                    }


                    if (namedPipestreamingServiceHost != null)
                    {
                        // サービスを終了する
                        namedPipestreamingServiceHost.Close();
                    }

                    // httpネイティブサービスの起動
                    try
                    {
                        namedPipestreamingServiceHost = new ServiceHost(typeof(VsddWcfNamedPipeStreamingService));
                        log.Info("!! VsddWcfNamedPipeStreamingService START !!");
                        namedPipestreamingServiceHost.Open();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message, ex);
                        if (namedPipestreamingServiceHost != null) namedPipestreamingServiceHost.Abort();
                        namedPipestreamingServiceHost = null;
                    }


                    // -------------------------
                    // vSDDLogServiceの起動
                    // -------------------------

                    ProcessStartInfo info = new ProcessStartInfo();
                    // vSDDLogCTL.exe is expected in the same folder as the entry assembly, which
                    // for this service is its own executable.
                    string assemblyPath = Assembly.GetEntryAssembly().Location;
                    try
                    {

                        info.FileName = Path.GetDirectoryName(assemblyPath) + @"\vSDDLogCTL.exe";
                        info.CreateNoWindow = true;
                        // UseShellExecute must be false for CreateNoWindow to take effect.
                        info.UseShellExecute = false;

                        //ファイルが存在するか確認する
                        if (File.Exists(info.FileName))
                        {
                            //ファイルが存在していれば起動する

                            //起動する
                            using (Process p = new Process())
                            {
                                p.StartInfo = info;
                                // Disposing the Process object at the end of the using block only
                                // releases its handle; the child keeps running, and OnStop later
                                // finds it by name.
                                p.Start();

                                log.Info("!! vSDDLogCTL.exe START !!");
                            }
                        }
                        else
                        {
                            //ファイルが存在しなければログを吐く
                            log.Info("vSDDLogCTL(" + info.FileName + ") not found.");
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any failure here is only logged; the hosts opened above stay open.
                        log.Error(ex.ToString());
                    }
                });

                // 新規スレッド作成
                thread.Start();

                // Started from OnStart itself, so these run alongside the host thread and do not
                // wait for the hosts to be open.
                Thread threadCheckAutoDeleteTask = new Thread(VsddWcfService.CheckAutoDeleteTaskSetting);
                threadCheckAutoDeleteTask.Start();

                Thread threadCheckBackupMdbVault = new Thread(VsddWcfService.CheckBackupMdbVault);
                threadCheckBackupMdbVault.Start();

                // These helpers are static members of VsddWcfService, called in this order on the
                // service's start thread.
                VsddWcfService.StartSQLServerServiceThread();


                VsddWcfService.StartRestoreResistryThread();

                VsddWcfService.StartLicenceCheckThread();
            }
            catch (Exception ex)
            {
                // ログ出力
                log.Error(ex.Message, ex);

                // Rethrowing makes ServiceBase report the start as failed; it only sees errors
                // raised on this thread, not those caught inside the host thread.
                throw ex;
            }
        }

        /// <summary>
        /// サービス終了
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // vSDDを終了する
                if (serviceHost != null)
                {
                    // Hosts are closed in the order they were opened, and each field is nulled so
                    // a later OnStart creates a fresh host.
                    serviceHost.Close();
                    serviceHost = null;
                }
                // The STOP line is logged whether or not the host was open.
                log.Info("!! VsddWcfService STOP !!");

                if (namedPipeServiceHost != null)
                {
                    namedPipeServiceHost.Close();
                    namedPipeServiceHost = null;
                }
                log.Info("!! VsddWcfNamedPipeService STOP !!");


                if (streamingServiceHost != null)
                {
                    streamingServiceHost.Close();
                    streamingServiceHost = null;
                }
                log.Info("!! VsddWcfStreamingService STOP !!");


                if (namedPipestreamingServiceHost != null)
                {
                    namedPipestreamingServiceHost.Close();
                    namedPipestreamingServiceHost = null;
                }
                log.Info("!! VsddWcfNamedPipeStreamingService STOP !!");


                if (StringServiceHost != null)
                {
                    StringServiceHost.Close();
                    StringServiceHost = null;
                }
                log.Info("!! VsddWcfStringService STOP !!");


                // vSDDLogServiceの終了
                try
                {
                    // ProcessName carries no .exe extension, so the name is given without it and
                    // compared case-insensitively.
                    string pname = "vSDDLogCTL";
                    Process[] ps = Process.GetProcesses();

                    bool find = false;
                    foreach (Process p in ps)
                    {
                        if (p.ProcessName.ToLower() == pname.ToLower())
                        {
                            try
                            {
                                p.Kill();
                                log.Info("!! vSDDLogCTL.exe STOP !!");
                                find = true;

                            }
                            catch (Exception ex)
                            {
                                log.Error(ex.Message, ex);
                            }
                            // Only the first matching process is handled; if Kill throws, find
                            // stays false and the message below also reports the process as
                            // already stopped.
                            break;
                        }
                    }
                    if (!find)
                    {
                        log.Info("!! vSDDLogCTL.exe has already stopped !!");
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                }

                log.Info("-----------------------------------------------------------");
                log.Info(string.Format("{0} {1} END !!", this.serviceName, this.version));
                log.Info("-----------------------------------------------------------");
            }
            catch (Exception ex)
            {
                // ログ出力
                log.Error(ex.Message, ex);

                // Rethrown after logging so the stop failure reaches ServiceBase.
                throw ex;
            }
        }

        /// <summary>
        /// 後始末
        /// </summary>
        /// <param name="disposing">破棄する場合は true、破棄しない場合は false</param>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent, so it is null only if Dispose runs
            // before the constructor reached that call.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// サービス初期化
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }

    static class Program
    {
        static void Main()
        {
            // ServiceBase.Run blocks until the service stops and expects the process to have been
            // started by the Service Control Manager.
            ServiceBase.Run(new vSDDService());
        }
    }
}
