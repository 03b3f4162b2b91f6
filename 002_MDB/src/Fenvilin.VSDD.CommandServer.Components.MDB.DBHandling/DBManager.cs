/*
 * Builds the database layer from the VSDD Service registry settings. getRegistry reads the server
 * type, database names, credentials and paths; getAccessor then loads the matching accessor class
 * by reflection from an assembly file in the install folder. GetServerHandling composes a handling
 * type name from the server type and a function name, and creates a new instance on every call
 * that receives the one shared accessor. The parameterless constructor uses this assembly and
 * connects at once. The other constructor takes a service type and an assembly, does not connect,
 * and publishes ServerType to vSDDStaticInfos.
 */
using System;
using System.Reflection;
using System.Text;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    #region DBManager

    public class DBManager
    {
        #region Member Variables

        /// <summary>
        /// アクセッサーモジュール名
        /// </summary>
        private const string AccesserModule = "Fenvilin.VSDD.CommandServer.MDB.dll";

        /// <summary>
        /// アクセサ
        /// </summary>
        private IDbAccessor _accessor;

        // ハンドリング種別名
        private const string HandlingAttribute = "Attribute";
        /// <summary>
        /// These strings become the last part of a handling class name. The rest of the name comes
        /// from the registry's server type in GetServerHandling.
        /// </summary>
        private const string HandlingCommon = "Common";
        private const string HandlingComponent = "Component";
        private const string HandlingComponentPaths = "ComponentPaths";
        private const string HandlingComponentLock = "ComponentLock";
        private const string HandlingDocument = "Document";
        private const string HandlingFolder = "Folder";
        private const string HandlingPartProcessing = "PartProcessing";
        private const string HandlingProcessInstance = "ProcessInstance";
        private const string HandlingToolSetup = "ToolSetup";
        private const string HandlingPIOperator = "PIOperator";
        private const string HandlingSchemas = "Schemas";
        private const string HandlingSchedules = "Schedules";
        private const string HandlingScheduleData = "ScheduleData";
        private const string HandlingRelatedPart = "RelatedPart";
        private const string HandlingComponentEstimate = "ComponentEstimate";
        private const string HandlingComponentReference = "ComponentReference";
        private const string HandlingTubeInfo = "TubeInfo";
        private const string HandlingQueryForTest = "QueryForTest";
        private const string HandlingSemModelUpdateTime = "SemModelUpdateTime";
        /// <summary>
        /// With server type SqlServer, this name resolves to
        /// SqlServerHandling.SqlServerSearchLatestPart.
        /// </summary>
        private const string HandlingSearchLatestPart = "SearchLatestPart";
        private const string HandlingSheetPartReference = "SheetPartReference";
        private const string HandlingSearch = "Search";

        /// <summary>
        /// 処理サーバー
        /// </summary>
        private string _serverType = string.Empty;

        /// <summary>
        /// SQLサーバー名
        /// </summary>
        private string _SqlServerName = "";

        /// <summary>
        /// SQLサーバー情報
        /// vSDDデータベース名
        /// </summary>
        private string _vSDDDBName = "";

        /// <summary>
        /// SQLサーバー情報
        /// パラメータデータベース名
        /// </summary>
        private string _PARAMDBName = "";

        /// <summary>
        /// SQLサーバー情報
        /// ユーザーID
        /// </summary>
        private string _SqlServerUser = "";

        /// <summary>
        /// SQLサーバー情報
        /// パスワード
        /// </summary>
        private string _SqlServerPass = "";

        /// <summary>
        /// 管理情報のベースパス
        /// </summary>
        private string _basePath = "";

        /// <summary>
        /// サービスのインストール場所
        /// </summary>
        private string _InstallLocation = "";

        /// <summary>
        /// サービスタイプ
        /// </summary>
        private int _serviceType = -1;

        /// <summary>
        /// MDBファイルのパス
        /// </summary>
        private string _vsddMDB = "";

        /// <summary>
        /// パラメータマスタファイルのパス
        /// </summary>
        private string _paraMDB = "";

        /// <summary>
        /// アクセッサのパス
        /// </summary>
        private string _accesserPath = "";

        /// <summary>
        /// ハンドリングのアセンブリ
        /// </summary>
        private Assembly _dbHandAsm;

        #endregion

        #region コントラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DBManager()
        {
            // Handling classes are looked up in this same assembly.
            _dbHandAsm = typeof(DBManager).Assembly;
            // getRegistry must run first, because the accessor's assembly path and constructor
            // arguments come from the fields it fills. _serviceType keeps its initial value of -1
            // here.
            getRegistry();
            _accessor = getAccessor();
            // This constructor opens the connection itself. The other constructor leaves that to a
            // later Connection call.
            _accessor.Connection();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DBManager(int serviceType, Assembly dbHandAsm)
        {
            // This is set before getRegistry and getAccessor, because getMDBArgument and
            // getSQLArgument read it to choose between the parameter database and the main one.
            _serviceType = serviceType;
            _dbHandAsm = dbHandAsm;
            getRegistry();
            _accessor = getAccessor();
            // Writes the resolved server type into the static vSDDStaticInfos.ServerType,
            // replacing any value stored there by an earlier manager.
            vSDDStaticInfos.ServerType = this.ServerType; //2012.02.06 TDID共有テーブル対応
        }

        #endregion

        #region インターフェース取得処理

        #region 汎用取得インターフェースメソッド

        /// <summary>
        /// レジストリに登録されいてるDBハンドリングモジュールからインスタンス化された
        /// ファンクションを取得します。
        /// </summary>
        /// <param name="functionName">取得クラスの種別を表す文字列</param>
        /// <returns>DBハンドリングクラス</returns>
        public IDbHandling GetServerHandling(string functionName)
        {
            // Returns null instead of building a type name when the server type is null.
            if (_serverType == null) return null;

            // Example: server type SqlServer and function name Common give
            // Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling.SqlServerCommon.
            StringBuilder strFunc = new StringBuilder();
            strFunc.Append("Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.");
            strFunc.Append(this._serverType);
            strFunc.Append("Handling." + this._serverType);
            strFunc.Append(functionName);

            // CreateInstance calls the constructor that accepts the shared accessor, so each call
            // builds a new handler. If no type has that name, GetType returns null and the call
            // throws NullReferenceException. If no constructor accepts the runtime accessor type,
            // InvokeMember throws MissingMethodException.
            return (IDbHandling)_dbHandAsm.GetType(strFunc.ToString()).InvokeMember(null,
                BindingFlags.CreateInstance, null, null, new object[] { _accessor });
        }

        #endregion

        #region 型を指定しての取得メソッド

        /// <summary>
        /// ファイル属性DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// ファイル属性DBハンドリングインスタンス
        /// </returns>
        public IDbAttribute GetServerHandlingAttribute()
        {
            // The as cast yields null, not an exception, when the created handler does not
            // implement the requested interface. Each typed getter below works the same way.
            return GetServerHandling(HandlingAttribute) as IDbAttribute;
        }

        /// <summary>
        /// 共通情報DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 共通情報DBハンドリングインスタンス
        /// </returns>
        public IDbCommon GetServerHandlingCommon()
        {
            return GetServerHandling(HandlingCommon) as IDbCommon;
        }

        /// <summary>
        /// スキーマDBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// スキーマDBハンドリングインスタンス
        /// </returns>
        public IDbSchemas GetServerHandlingSchemas()
        {
            return GetServerHandling(HandlingSchemas) as IDbSchemas;
        }

        /// <summary>
        /// 部品DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 部品DBハンドリングインスタンス
        /// </returns>
        public IDbComponent GetServerHandlingComponent()
        {
            return GetServerHandling(HandlingComponent) as IDbComponent;
        }

        /// <summary>
        /// 部品パス情報DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 部品パス情報DBハンドリングインスタンス
        /// </returns>
        public IDbComponentPaths GetServerHandlingComponentPaths()
        {
            return GetServerHandling(HandlingComponentPaths) as IDbComponentPaths;
        }

        /// <summary>
        /// 部品ロックDBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 部品ロックDBハンドリングインスタンス
        /// </returns>
        public IDbComponentLock GetServerHandlingComponentLock()
        {
            return GetServerHandling(HandlingComponentLock) as IDbComponentLock;
        }

        /// <summary>
        /// 文章DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 文章DBハンドリングインスタンス
        /// </returns>
        public IDbDocument GetServerHandlingDocument()
        {
            return GetServerHandling(HandlingDocument) as IDbDocument;
        }

        /// <summary>
        /// フォルダDBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// フォルダDBハンドリングインスタンス
        /// </returns>
        public IDbFolder GetServerHandlingFolder()
        {
            return GetServerHandling(HandlingFolder) as IDbFolder;
        }

        /// <summary>
        /// 工程情報DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 工程情報DBハンドリングインスタンス
        /// </returns>
        public IDbPartProcessing GetServerHandlingPartProcessing()
        {
            return GetServerHandling(HandlingPartProcessing) as IDbPartProcessing;
        }

        /// <summary>
        /// 部品プロセス情報DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 部品プロセス情報DBハンドリングインスタンス
        /// </returns>
        public IDbProcessInstance GetServerHandlingProcessInstance()
        {
            return GetServerHandling(HandlingProcessInstance) as IDbProcessInstance;
        }

        /// <summary>
        /// 段取情報DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 段取情報DBハンドリングインスタンス
        /// </returns>
        public IDbToolSetup GetServerHandlingToolSetup()
        {
            return GetServerHandling(HandlingToolSetup) as IDbToolSetup;
        }

        /// <summary>
        /// PIオペレーターDBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// PIオペレーターDBハンドリングインスタンス
        /// </returns>
        public IDbPIOperator GetServerHandlingPIOperator()
        {
            return GetServerHandling(HandlingPIOperator) as IDbPIOperator;
        }

        /// <summary>
        /// スケジュールDBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// スケジュールルDBハンドリングインスタンス
        /// </returns>
        public IDbSchedules GetServerHandlingSchedules()
        {
            return GetServerHandling(HandlingSchedules) as IDbSchedules;
        }

        /// <summary>
        /// スケジュールDBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// スケジュールルDBハンドリングインスタンス
        /// </returns>
        public IDbScheduleData GetServerHandlingScheduleData()
        {
            return GetServerHandling(HandlingScheduleData) as IDbScheduleData;
        }

        /// <summary>
        /// 包絡形状部品DBハンドリングインスタンスを取得します。
        /// </summary>
        /// <returns>
        /// 包絡形状部品DBハンドリングインスタンス
        /// </returns>
        public IDbRelatedPart GetServerHandlingRelatedPart()
        {
            return GetServerHandling(HandlingRelatedPart) as IDbRelatedPart;
        }

        /// <summary>
        /// 部品見積りDBハンドリングインターフェース
        /// </summary>
        /// <returns>部品見積りDBハンドリングインターフェース</returns>
        public IDbComponentEstimate GetServerHandlingComponentEstimate()
        {
            return GetServerHandling(HandlingComponentEstimate) as IDbComponentEstimate;
        }

        /// <summary>
        /// 部品参照系DBハンドリングインターフェース
        /// </summary>
        /// <returns>部品参照系DBハンドリングインターフェース</returns>
        public IDbComponentReference GetServerHandlingComponentReference()
        {
            return GetServerHandling(HandlingComponentReference) as IDbComponentReference;
        }
        
        /// <summary>
        /// チューブ感知DBハンドリングインターフェース
        /// </summary>
        /// <returns>チューブ感知DBハンドリングインターフェース</returns>
        public IDbTubeInfo GetServerHandlingTubeInfo()
        {
            return GetServerHandling(HandlingTubeInfo) as IDbTubeInfo;
        }

        /// <summary>
        /// DBアクセステスト用アクセサインスタンス
        /// </summary>
        /// <returns>DBアクセッサインスタンス</returns>
        public IDbQueryForTest GetServerHandlingQueryForTest()
        {
            return GetServerHandling(HandlingQueryForTest) as IDbQueryForTest;
        }
        #endregion

        public IDbSemModelUpdateTime GetServerHandlingSemModelUpdateTime()
        {
            // Resolves the class named after the server type followed by SemModelUpdateTime.
            return GetServerHandling(HandlingSemModelUpdateTime) as IDbSemModelUpdateTime;
        }

        /// <summary>
        /// SearchLastestPart.cs用のDBハンドリングモジュールを取得します。
        /// </summary>
        /// <returns>SearchLastestPart.cs用のDBハンドリングモジュール</returns>
        public IDbSearchLatestPart GetServerHandlingSearchLatestPart()
        {
            // With server type SqlServer this creates SqlServerSearchLatestPart. Its constructor
            // takes a SqlServerAccessor, so the accessor built by getAccessor must be of that
            // type.
            return GetServerHandling(HandlingSearchLatestPart) as IDbSearchLatestPart;
        }

        /// <summary>
        /// 板材関連情報用のDBハンドリングモジュールを取得します。
        /// </summary>
        /// <returns>板材関連情報用のDBハンドリングモジュール</returns>
        public IDbSheetPartReference GetServerHandlingSheetPartReference()
        {
            return GetServerHandling(HandlingSheetPartReference) as IDbSheetPartReference;
        }

        /// <summary>
        /// Search.cs用のDBハンドリングモジュールを取得します。
        /// </summary>
        /// <returns>Search.cs用のDBハンドリングモジュール</returns>
        public IDbSearch GetServerHandlingSearch()
        {
            return GetServerHandling(HandlingSearch) as IDbSearch;
        }

        #endregion
        
        #region プロパティ

        /// <summary>
        /// サーバータイプの取得
        /// </summary>
        public ComponentsConst.ServerType ServerType
        {
            get
            {
                // Equals is an exact, case-sensitive comparison with Mdb. Any other value,
                // including an empty one, is reported as SqlServer.
                if (_serverType.Equals(ComponentsConst.ServerType.Mdb.ToString()))
                {
                    return ComponentsConst.ServerType.Mdb;
                }
                else
                {
                    return ComponentsConst.ServerType.SqlServer;
                }
            }
        }

        /// <summary>
        /// The server name, user and password are empty unless the registry's server type is
        /// SqlServer. SqlServerPass holds the decrypted password.
        /// </summary>
        public string SqlServerName { get { return _SqlServerName; } }
        public string vSDDDBName { get { return _vSDDDBName; } }
        public string PARAMDBName { get { return _PARAMDBName; } }
        public string SqlServerUser { get { return _SqlServerUser; } }
        public string SqlServerPass { get { return _SqlServerPass; } }

        /// <summary>
        /// 管理情報のベースパスを取得します。
        /// </summary>
        public string BasePath { get { return _basePath; } }

        /// <summary>
        /// Both properties derive from ServerType, so exactly one of them is true.
        /// </summary>
        public bool IsServerTypeSqlServer { get { return this.ServerType.Equals(ComponentsConst.ServerType.SqlServer); } }
        public bool IsServerTypeMdb { get { return this.ServerType.Equals(ComponentsConst.ServerType.Mdb); } }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// MDBファイルのパスを取得
        /// </summary>
        /// <param name="serviceType">サービスタイプ</param>
        /// <returns>MDBファイルのパス</returns>
        public string GetDBFilePath(int serviceType)
        {
            // Makes the same choice as getMDBArgument. Both paths are empty unless the server type
            // is Mdb.
            if (serviceType == ComponentsConst.ServerTypeParameter)
            {
                return this._paraMDB;
            }
            else
            {
                return this._vsddMDB;
            }
        }

        /// <summary>
        /// データベースと接続します。
        /// </summary>
        public void Connection()
        {
            // Needed after the second constructor, which does not connect.
            this._accessor.Connection();
        }

        /// <summary>
        ///  データベースから切断します。
        /// </summary>
        public void DisConnection()
        {
            this._accessor.DisConnection();
        }

        /// <summary>
        /// 接続が正常に処理されたかどうかを返却します。
        /// </summary>
        /// <returns>接続の有無</returns>
        public bool IsExists()
        {
            return this._accessor.IsExists();
        }

        /// <summary>
        /// コミット処理
        /// </summary>
        /// <exception cref="DbException">データベースエラー</exception>
        public void Commit()
        {
            // Acts on the shared accessor, which every handler created by this manager also uses.
            this._accessor.Commit();
        }

        /// <summary>
        /// ロールバック処理
        /// </summary>
        /// <exception cref="DbException">データベースエラー</exception>
        public void RollBack()
        {
            this._accessor.RollBack();
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// サーバータイプをレジストリから取得
        /// ・サーバータイプ：SQL-SERVER,MDB
        /// ・SQLサーバー名
        /// ・インストールフォルダ
        /// ・管理情報のベースパス
        /// </summary>
        private void getRegistry()
        {
            // Each key is written as the registry path, then @, then the value name.
            _serverType = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@DbTypeName");
            _vSDDDBName = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@vSDDDBName");
            _PARAMDBName = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@PARAMDBName");

            // Credentials are read only for SqlServer. The stored password is encrypted and is
            // decrypted here.
            if (_serverType.Equals(ComponentsConst.ServerType.SqlServer.ToString()))
            {
                _SqlServerName = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@SqlServerName");
                _SqlServerUser = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@SqlServerUser");
                string cryptPassWord = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@SqlServerPass");
                _SqlServerPass = Fenvilin.VSDD.Commons.Encryption.Decrypt(cryptPassWord);
            }
            else
            {
                // Any other type, Mdb included, clears these fields, so the matching properties
                // return empty strings.
                _SqlServerName = string.Empty;
                _SqlServerUser = string.Empty;
                _SqlServerPass = string.Empty;
            }

            _InstallLocation = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@InstallLocation");
            _basePath = ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@MDBBasePath");

            if (string.IsNullOrEmpty(_basePath))
            {
                _basePath = System.IO.Path.Combine(this._InstallLocation, "Components_1.0.0.0");
            }

            // The accessor assembly is always loaded from the install folder, whatever the base
            // path is.
            this._accesserPath = System.IO.Path.Combine(this._InstallLocation, AccesserModule);

            // MDB file paths are built only for Mdb. Otherwise they stay empty.
            if (_serverType.Equals(ComponentsConst.ServerType.Mdb.ToString()))
            {
                this._vsddMDB = System.IO.Path.Combine(this._basePath, this._vSDDDBName);
                this._paraMDB = System.IO.Path.Combine(this._basePath, this._PARAMDBName);
            }
        }

        /// <summary>
        /// サーバータイプに応じたアクセサを生成します。
        /// </summary>
        private IDbAccessor getAccessor()
        {
            object[] args = null;

            // Mdb gets a one-element argument list, and every other server type gets the
            // four-element SQL list, so an unrecognised type still takes the SQL branch.
            if (_serverType.Equals(ComponentsConst.ServerType.Mdb.ToString()))
            {
                args = getMDBArgument();
            }
            else
            {
                args = getSQLArgument();
            }

            // Example: SqlServer gives Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor,
            // and Mdb gives Fenvilin.VSDD.CommandServer.MDB.Accessor.MdbAccessor.
            StringBuilder strFunc = new StringBuilder();
            strFunc.Append("Fenvilin.VSDD.CommandServer.MDB.Accessor.");
            strFunc.Append(this._serverType);
            strFunc.Append("Accessor");

            // LoadFrom loads the assembly file at _accesserPath. The args array must match a
            // constructor of the resolved type, or InvokeMember throws MissingMethodException. A
            // type name absent from the assembly makes GetType return null and this line throw
            // NullReferenceException.
            return (IDbAccessor)Assembly.LoadFrom(this._accesserPath).GetType(strFunc.ToString()).
                       InvokeMember(null, BindingFlags.CreateInstance, null, null, args);
        }

        /// <summary>
        /// MDBアクセサの生成引数を取得します。
        /// </summary>
        private object[] getMDBArgument()
        {
            // Holds the single constructor argument, the MDB file path.
            object[] args = new object[1];

            // 加工条件マスタの接続はパラメータ用のmdb
            if (_serviceType == ComponentsConst.ServerTypeParameter)
            {
                // The parameter service type connects to the parameter master file. Every other
                // service type, including the initial -1, connects to the main MDB.
                args[0] = _paraMDB;
            }
            else
            {
                args[0] = _vsddMDB;
            }
            
            return args;
        }

        /// <summary>
        /// SQLサーバーアクセサの生成引数を取得します。
        /// </summary>
        private object[] getSQLArgument()
        {
            // The argument order is server name, database name, user, password.
            object[] args = new object[4];
            args[0] = this._SqlServerName;

            // The database name follows the same service-type rule as getMDBArgument.
            if (_serviceType == ComponentsConst.ServerTypeParameter)
            {
                args[1] = this._PARAMDBName;
            }
            else
            {
                args[1] = this._vSDDDBName;
            }

            args[2] = this._SqlServerUser;
            args[3] = this._SqlServerPass;
            return args;
        }
        #endregion
    }

    #endregion
}
