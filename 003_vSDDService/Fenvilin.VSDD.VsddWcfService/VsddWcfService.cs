/*
 * Hosts WCF endpoints that run a command by reflection. Arguments arrive as a BinaryFormatter byte
 * array, are limited by a type binder, and are matched to a public method of the class named
 * "Func" + command name in a components assembly loaded from the install folder. Each call builds
 * its own FuncData with database and vault connections, commits every store on success or rolls
 * all of them back on failure, disconnects, and then runs any queued after-work. The HTTP and
 * named-pipe services return the result together with the arguments as they stand after the call,
 * while the streaming services return the command's LargeData. Static helpers start background
 * threads and run one-off tasks with the same FuncData setup.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using log4net;
using Microsoft.Win32;

namespace Fenvilin.VSDD.VsddWcfService
{
    #region VsddWcfService

    /// <summary>
    /// vSDDのWCFサービス(http)
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VsddWcfService : IVsddWcfService
    {
        #region Private Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>コンポーネントライブラリのモジュール名</summary>
        private const string ComponentsModule = "Fenvilin.VSDD.CommandServer.Components.MDB.dll";

        /// <summary>サービス種別(Components)</summary>
        private const int ComponentsServiceType = 1;

        /// <summary>サービスの設定ファイルの appSettings (起動時に一度読む)</summary>
        private static readonly AppSettingsSection appSettings = ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None).AppSettings;

        /// <summary>AfterWork のデッドロック時リトライ回数</summary>
        private const int AfterWorkMaxRetryCount = 3;

        #endregion

        #region コマンド実行

        /// <summary>
        /// コマンドを実行します。
        /// </summary>
        public byte[] ExecuteCommand(string clientName, string userName, string applicationName, string commandName, byte[] arguments)
        {
            // Null or empty input gives an empty argument array.
            object[] args = Deserialize(arguments);
            Stream largeData;
            // Execute writes the ref/out values into args itself, and args is what goes back to
            // the client.
            object result = Execute(clientName, userName, applicationName, commandName, args, out largeData);
            if (largeData != null)
            {
                // This endpoint cannot return a stream, so the command's LargeData is disposed
                // here. Only ExecuteStreamingCommand delivers it.
                largeData.Dispose();
            }
            // The reply is a two-element array holding the return value and then the updated
            // arguments.
            return Serialize(new object[] { result, args });
        }

        /// <summary>
        /// FuncData を作成し、Func&lt;コマンド名&gt; の &lt;コマンド名&gt; メソッドを実行して、コミットまたはロールバックします。
        /// </summary>
        /// <param name="largeData">コマンドが設定した LargeData</param>
        /// <returns>メソッドの戻り値(args には ref/out 引数の呼出し後の値が入る)</returns>
        internal static object Execute(string clientName, string userName, string applicationName, string commandName, object[] args, out Stream largeData)
        {
            log.InfoFormat("Command {0} ({1}/{2}/{3})", commandName, clientName, userName, applicationName);
            try
            {
                return Run(clientName, userName, applicationName, commandName, args, out largeData);
            }
            catch (Exception ex) when (!(ex is FaultException))
            {
                // Run already logs its own failures and throws FaultException, which passes
                // through here unchanged. This catch wraps everything else, such as a failure in
                // CreateFuncData or in the after-work.
                log.Error(commandName + " : " + ex.Message, ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// コマンドを実行します(本体)。
        /// </summary>
        private static object Run(string clientName, string userName, string applicationName, string commandName, object[] args, out Stream largeData)
        {
            Assembly assm;
            // FuncData is created before the try, so a failed connection or assembly load has
            // nothing to roll back.
            FuncData funcData = CreateFuncData(clientName, userName, applicationName, out assm);
            object result;
            try
            {
                Type funcType = FindFuncType(assm, commandName);
                // The Func class needs a constructor that takes FuncData. Otherwise Activator
                // throws and the call is rolled back.
                object func = Activator.CreateInstance(funcType, funcData);
                object[] callArgs;
                MethodInfo method = FindMethod(funcType, commandName, args, out callArgs);
                // Invoke writes ref/out results back into callArgs.
                result = method.Invoke(func, callArgs);
                // This copies the tail of callArgs over args and skips a leading CommandContext.
                // With two args, callArgs holds three and its elements 1..2 go to args 0..1.
                Array.Copy(callArgs, callArgs.Length - args.Length, args, 0, args.Length);
                // The cast holds because FindFuncType accepts only types derived from
                // BaseFunction.
                largeData = ((BaseFunction)func).LargeData;
                // Commits run in order: main database, vault, then the linked schedule database.
                // If a later commit throws, the catch rolls back all three.
                funcData.DBManager.Commit();
                funcData.VaultOperator.Commit();
                funcData.CommitSdd();
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions thrown by the command in TargetInvocationException.
                // The inner exception holds the message that is logged and sent to the client.
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                log.Error(commandName + " : " + cause.Message, cause);
                funcData.DBManager.RollBack();
                funcData.VaultOperator.RollBack();
                funcData.RollBackSdd();
                throw new FaultException(cause.Message);
            }
            finally
            {
                // Connections are closed on success and failure alike, before any after-work runs.
                funcData.DBManager.DisConnection();
                funcData.DisconnectSdd();
            }
            // After-work runs only after a successful commit, with up to AfterWorkMaxRetryCount
            // retries. An exception from it reaches Execute even though the command's data is
            // already committed.
            funcData.AfterWorkMethodList.Exec(funcData, AfterWorkMaxRetryCount);
            return result;
        }

        /// <summary>
        /// FuncData を作成し、データベースに接続します。
        /// </summary>
        /// <param name="assm">コンポーネントライブラリのアセンブリ</param>
        internal static FuncData CreateFuncData(string clientName, string userName, string applicationName, out Assembly assm)
        {
            FuncData funcData = new FuncData();
            funcData.ServiceType = ComponentsServiceType;
            funcData.ClientName = clientName;
            funcData.UserName = userName;
            funcData.ApplicationName = applicationName;
            funcData.AppSettings = appSettings;
            // The folder comes from an InstallLocation registry value read by ComponentsUtil. The
            // same assembly is passed to DBManager and used to look up the command.
            assm = Assembly.LoadFrom(Path.Combine(ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@InstallLocation"), ComponentsModule));
            funcData.DBManager = new DBManager(funcData.ServiceType, assm);
            // The connection opens here, so every caller must reach DisConnection, which Run and
            // RunWithFuncData do in finally blocks.
            funcData.DBManager.Connection();
            funcData.VaultOperator = new VaultOperator(funcData);
            return funcData;
        }

        /// <summary>
        /// コマンド名から Func クラスを探します。
        /// </summary>
        private static Type FindFuncType(Assembly assm, string commandName)
        {
            // Every call scans all types for an exact, case-sensitive "Func" + commandName that
            // derives from BaseFunction; for example, command "Foo" needs the class FuncFoo.
            foreach (Type type in assm.GetTypes())
            {
                if (type.Name == "Func" + commandName && typeof(BaseFunction).IsAssignableFrom(type))
                {
                    return type;
                }
            }
            throw new ArgumentException("command not found: " + commandName);
        }

        /// <summary>
        /// 引数に合う &lt;コマンド名&gt; メソッド(大文字小文字は区別しない)を探し、呼出し引数(先頭に CommandContext)を作ります。
        /// コマンド名のメソッドを持たない Func クラス(FuncPISearchSelsavikV5.PISearch 等)では、CommandContext を先頭に取るメソッドから探します。
        /// </summary>
        private static MethodInfo FindMethod(Type funcType, string commandName, object[] args, out object[] callArgs)
        {
            MethodInfo[] methods = funcType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            // The mode is chosen once. If any public instance method has the command's name,
            // ignoring case, only those methods are tried; otherwise every method whose first
            // parameter is CommandContext is a candidate, and the first one whose arguments fit
            // wins.
            bool byName = Array.Exists(methods, m => string.Equals(m.Name, commandName, StringComparison.OrdinalIgnoreCase));
            foreach (MethodInfo method in methods)
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (byName ? !string.Equals(method.Name, commandName, StringComparison.OrdinalIgnoreCase)
                    : parameters.Length == 0 || parameters[0].ParameterType != typeof(CommandContext))
                {
                    continue;
                }
                // An offset of 1 reserves the first slot for a new CommandContext, which the
                // client does not send.
                int offset = parameters.Length > 0 && parameters[0].ParameterType == typeof(CommandContext) ? 1 : 0;
                // The parameter count must equal the argument count plus the offset. Optional or
                // params parameters are not expanded.
                if (parameters.Length != args.Length + offset)
                {
                    continue;
                }
                bool match = true;
                for (int i = 0; i < args.Length && match; i++)
                {
                    Type type = parameters[i + offset].ParameterType;
                    // A ref or out parameter is matched against its element type.
                    type = type.IsByRef ? type.GetElementType() : type;
                    // A null argument fits any reference type or Nullable<T>, but not a plain
                    // value type. A non-null argument must already be an instance of the parameter
                    // type, so no conversion is tried; for example, an int does not match a long.
                    match = args[i] == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(args[i]);
                }
                if (match)
                {
                    callArgs = new object[parameters.Length];
                    if (offset == 1)
                    {
                        callArgs[0] = new CommandContext();
                    }
                    Array.Copy(args, 0, callArgs, offset, args.Length);
                    return method;
                }
            }
            // This is reached when no candidate fits by both count and type.
            throw new ArgumentException("no method " + commandName + " takes these arguments");
        }

        /// <summary>
        /// 引数配列をシリアライズします。
        /// </summary>
        internal static byte[] Serialize(object[] values)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The whole array, including the return value, must be serializable by
                // BinaryFormatter.
                new BinaryFormatter().Serialize(stream, values);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 引数配列を復元します。
        /// </summary>
        internal static object[] Deserialize(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return new object[0];
            }
            using (MemoryStream stream = new MemoryStream(data))
            {
                // The binder limits the types the stream may name. Any other type stops
                // deserialization with SerializationException.
                return (object[])new BinaryFormatter { Binder = new ArgumentBinder() }.Deserialize(stream);
            }
        }

        /// <summary>
        /// 引数に現れる型 (基本型、コレクションとその配列、vSDD のアセンブリの型) だけを復元させるバインダーです。
        /// </summary>
        private sealed class ArgumentBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type is resolved by its assembly-qualified name without throwing. An unknown
                // name is refused in the same way as a type that is not allowed.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !isArgumentType(type))
                {
                    throw new SerializationException("type not allowed in arguments: " + typeName);
                }
                return type;
            }

            private static bool isArgumentType(Type type)
            {
                if (type.IsArray)
                {
                    // An array is allowed when its element type is, checked recursively; for
                    // example, int[][] checks int.
                    return isArgumentType(type.GetElementType());
                }
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    // A closed generic needs both its definition and every type argument allowed;
                    // for example, List<string> passes through System.Collections.Generic and
                    // string.
                    return isArgumentType(type.GetGenericTypeDefinition()) && Array.TrueForAll(type.GetGenericArguments(), isArgumentType);
                }
                // Base cases are primitives, enums, the listed framework types, anything in the
                // two collection namespaces, and types from assemblies whose name has the given
                // prefix.
                return type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                    || type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic"
                    || type.Assembly.GetName().Name.StartsWith("Fenvilin.", StringComparison.Ordinal);
            }
        }

        #endregion

        #region ファイルのアップロード

        /// <summary>
        /// クライアントのファイルを、サーバーの一時フォルダに作ったフォルダへそのファイル名で書き込みます。
        /// </summary>
        /// <returns>サーバー上のファイルのフルパス</returns>
        public string UploadFile(string fileName, byte[] data)
        {
            // A new GUID-named folder for each call keeps two uploads with the same file name
            // apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Path.GetFileName drops any directory part of the client's name, so the file is
            // written inside the new folder.
            string path = Path.Combine(folder, Path.GetFileName(fileName));
            File.WriteAllBytes(path, data);
            log.InfoFormat("UploadFile {0} ({1} bytes)", path, data.Length);
            return path;
        }

        #endregion

        #region サービスのスレッド

        /// <summary>スレッドが FuncData に設定するユーザー名・アプリケーション名</summary>
        private const string ServiceThreadUser = "vSDDService";

        /// <summary>状態を確認する間隔(ミリ秒)</summary>
        private const int CheckInterval = 2000;

        /// <summary>リストア中を示すレジストリ値 (SOFTWARE\FENVILIN\VSDD Service の RestoreRunning、1:リストア中)</summary>
        private const string RegistryServiceKey = "SOFTWARE\\FENVILIN\\VSDD Service", RestoreRunningValue = "RestoreRunning";

        /// <summary>ライセンスが確認できたか(確認手段が無いため常に false)</summary>
        public static bool IsLicensed { get; private set; }

        /// <summary>
        /// 自動削除タスクの設定を確認します。
        /// 自動削除設定が有効ならタスク スケジューラにタスクを登録し、無効なら削除します。
        /// </summary>
        public static void CheckAutoDeleteTaskSetting()
        {
            RunWithFuncData("CheckAutoDeleteTaskSetting", funcData =>
            {
                // The saved setting decides which task call is made.
                vSDDAutoDeleteSetting setting = new FuncLoadAutoDeleteSetting(funcData).LoadAutoDeleteSetting(new CommandContext());
                FuncSaveAutoDeleteSetting task = new FuncSaveAutoDeleteSetting(funcData);
                // done holds the boolean returned by the register or delete call, and is only
                // logged.
                bool done = setting.autoDeleteEnable ? task.SaveAutoDeleteTask() : task.DeleteAutoDeleteTask();
                log.InfoFormat("AutoDelete task {0}: {1}", setting.autoDeleteEnable ? "registered" : "deleted", done);
            });
        }

        /// <summary>
        /// バックアップ中に削除されたVaultのファイルを、バックアップ終了後に削除します。
        /// </summary>
        public static void CheckBackupMdbVault()
        {
            try
            {
                // The shared backup flag is polled every CheckInterval ms, so this call blocks its
                // thread until the backup ends, with no time limit.
                while (BackupRestoreRunningState.backupRunningState)
                {
                    Thread.Sleep(CheckInterval);
                }
                new FuncClearBackupMdbVault().ClearBackupMdbVault();
            }
            catch (Exception ex)
            {
                log.Error("CheckBackupMdbVault : " + ex.Message, ex);
            }
        }

        /// <summary>
        /// SQL Serverサービスの監視スレッドを開始します。SQL Serverに接続できるまで待ち、接続できたらログに出力します。
        /// </summary>
        public static void StartSQLServerServiceThread()
        {
            StartBackground("SQLServerService", () =>
            {
                bool connected = false;
                while (!connected)
                {
                    // RunWithFuncData logs and swallows failures, so a failed connection leaves
                    // connected false and the loop tries again after CheckInterval. The loop ends
                    // only after a successful test.
                    RunWithFuncData("SQLServerService", funcData => connected = new FuncConnectionTest(funcData).ConnectionTest(new CommandContext(), null));
                    if (!connected)
                    {
                        Thread.Sleep(CheckInterval);
                    }
                }
                log.Info("SQL Server connected");
            });
        }

        /// <summary>
        /// リストア状態のレジストリ監視スレッドを開始します。
        /// レジストリ値 RestoreRunning (1:リストア中) をリストア中状態 (BackupRestoreRunningState) に反映します。
        /// </summary>
        public static void StartRestoreResistryThread()
        {
            StartBackground("RestoreRegistry", () =>
            {
                while (true)
                {
                    // The key is reopened on every pass, so a change is seen within about
                    // CheckInterval ms.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryServiceKey))
                    {
                        // A missing key, a missing value or any value other than "1" means no
                        // restore is running.
                        BackupRestoreRunningState.restoreRunnningState = key != null && Convert.ToString(key.GetValue(RestoreRunningValue)) == "1";
                    }
                    Thread.Sleep(CheckInterval);
                }
            });
        }

        /// <summary>
        /// ライセンスチェックスレッドを開始します。
        /// ライセンスキーもライセンスサーバーも持たないため、ライセンスは確認できません。
        /// </summary>
        public static void StartLicenceCheckThread()
        {
            StartBackground("LicenceCheck", () =>
            {
                // This sets false and logs a warning once; nothing here ever sets IsLicensed to
                // true.
                IsLicensed = false;
                log.Warn("Licence could not be confirmed");
            });
        }

        /// <summary>
        /// バックグラウンドスレッドを開始します。
        /// </summary>
        private static void StartBackground(string name, ThreadStart body)
        {
            // Background threads do not keep the process alive. An exception from the body is
            // logged and ends only that thread.
            new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    log.Error(name + " : " + ex.Message, ex);
                }
            }) { Name = name, IsBackground = true }.Start();
        }

        /// <summary>
        /// コマンドと同じように FuncData を作成して処理を実行し、コミットまたはロールバックして切断します。
        /// </summary>
        private static void RunWithFuncData(string name, Action<FuncData> body)
        {
            try
            {
                Assembly assm;
                // The machine name and a fixed service user stand in for the client identity.
                FuncData funcData = CreateFuncData(Environment.MachineName, ServiceThreadUser, ServiceThreadUser, out assm);
                try
                {
                    body(funcData);
                    // Only the main database is committed or rolled back here; unlike Run, the
                    // vault and the linked schedule database are not.
                    funcData.DBManager.Commit();
                }
                catch
                {
                    funcData.DBManager.RollBack();
                    throw;
                }
                finally
                {
                    funcData.DBManager.DisConnection();
                }
            }
            catch (Exception ex)
            {
                // Errors, including setup failures, are logged and not rethrown, so callers never
                // see them.
                log.Error(name + " : " + ex.Message, ex);
            }
        }

        #endregion
    }

    #endregion

    #region VsddWcfNamedPipeService

    /// <summary>
    /// vSDDのWCFサービス(名前付きパイプ)
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VsddWcfNamedPipeService : VsddWcfService
    {
    }

    #endregion

    #region VsddWcfStreamingService

    /// <summary>
    /// vSDDのWCFストリーミングサービス(http)
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VsddWcfStreamingService : IVsddWcfStreamingService
    {
        /// <summary>
        /// コマンドを実行し、LargeDataを返します。
        /// </summary>
        public Stream ExecuteStreamingCommand(string clientName, string userName, string applicationName, string commandName, byte[] arguments)
        {
            Stream largeData;
            // Execute's return value is discarded and any ref/out values are lost. Only LargeData
            // goes back.
            VsddWcfService.Execute(clientName, userName, applicationName, commandName, VsddWcfService.Deserialize(arguments), out largeData);
            // A command that sets no LargeData returns an empty stream rather than null.
            return largeData ?? new MemoryStream();
        }
    }

    #endregion

    #region VsddWcfNamedPipeStreamingService

    /// <summary>
    /// vSDDのWCFストリーミングサービス(名前付きパイプ)
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VsddWcfNamedPipeStreamingService : VsddWcfStreamingService
    {
    }

    #endregion
}
