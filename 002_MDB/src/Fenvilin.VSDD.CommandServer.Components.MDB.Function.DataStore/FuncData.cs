/*
 * Carries the per-command context that the data-store functions share. It holds the handlers for
 * the component database, the vault and the SDD database, plus client, user, server, application
 * and configuration details. Function objects receive an instance and reach the databases through
 * its properties, so DBManager has to be set before any database call. The copy constructor builds
 * a second context with the same caller details and vault handler, but with its own freshly
 * connected DBManager, an empty after-work list and no SDD connection. ConnectSdd opens the SDD
 * connection only when it is first needed, and DisconnectSdd drops it so that the next ConnectSdd
 * opens a new one.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage.Document;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage.Semi;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataPackage.Operation;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;

using Fenvilin.VSDD.Commons.Model;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore
{
public class FuncData
{
    /// <summary>
    /// ComponentsのDBを取り扱うクラス
    /// </summary>
    private DBManager _dbManager;

    /// <summary>
    /// VaultのDB取り扱いクラス
    /// </summary>
    private VaultOperator _vaultOperator;

    /// <summary>
    /// SDDのDBを取り扱うクラス
    /// </summary>
    private SddDbManager _sddDbManager;

    /// <summary>
    /// Appセッティング
    /// </summary>
    private AppSettingsSection _apSettingSection;

    /// <summary>
    /// 取り扱うサービスのタイプ
    /// </summary>
    private int _serviceType;


    /// <summary>
    /// Gets and Sets the dbManager.
    /// *DBのメソッドを使用する前にプロプティにセットすること
    /// </summary>
    public DBManager DBManager
    {
        get { return _dbManager; }
        set { _dbManager = value; }
    }

    /// <summary>
    /// Gets and Sets the vaultOperator.
    /// </summary>
    public VaultOperator VaultOperator
    {
        get { return _vaultOperator; }
        set { _vaultOperator = value; }
    }

    public SddDbManager SddDbManager
    {
        get { return _sddDbManager; }
        set { _sddDbManager = value; }
    }

    /// <summary>
    /// The command's execution ID.
    /// </summary>
    private int _Id = -1;
    public int Id
    {
        get { return _Id; }
        set { _Id = value; }
    }

    /// <summary>
    /// The connected client's name.
    /// </summary>
    private string _clientName = "";
    public string ClientName
    {
        get { return _clientName; }
        set { _clientName = value; }
    }

    /// <summary>
    /// The user's name.
    /// </summary>
    private string _userName = "";
    public string UserName
    {
        get { return _userName; }
        set { _userName = value; }
    }

    /// <summary>
    /// コマンドが処理されたサーバ名
    /// </summary>
    private string _calledServerName = System.Environment.MachineName;
    public string CalledServerName
    {
        get { return _calledServerName; }
        // Null or empty values are ignored, so the name can never become blank and keeps the local
        // machine name until a real value is given.
        set { if (!string.IsNullOrEmpty(value)) _calledServerName = value; }
    }

    /// <summary>
    /// The application name running on the connected client.
    /// </summary>
    private string _applicationName = "";
    public string ApplicationName
    {
        get { return _applicationName; }
        set { _applicationName = value; }
    }

    /// <summary>
    /// The version of the application that sent the command.
    /// </summary>
    private string _version = "";
    public string Version
    {
        get { return _version; }
        set { _version = value; }
    }

    /// <summary>
    /// Application's configration of appSettings section
    /// </summary>
    public AppSettingsSection AppSettings
    {
        get { return _apSettingSection; }
        set { _apSettingSection = value; }
    }

    /// <summary>
    /// Whether or not the target component should be locked.
    /// </summary>
    private bool _requireLock = true;
    public bool RequireLock
    {
        get { return _requireLock; }
        set { _requireLock = value; }
    }

    /// <summary>
    /// AfterWork保管
    /// </summary>
    public AfterWorkMethodList AfterWorkMethodList { get; set; }

    /// <summary>
    /// サーバの使用状況
    /// </summary>
    public int ServiceType
    {
        get { return _serviceType; }
        set { _serviceType = value; }
    }

    /// <summary>
    /// コンポーネントサーバ名取得
    /// </summary>
    public string ServerTypeName
    {
        get
        {
            // Only the Parameters service type yields "Parameters"; every other value of
            // ServiceType yields "Components".
            if( ServiceType == (int)Fenvilin.VSDD.Components.ServiceType.Parameters )
                return "Parameters";
            else
                return "Components";
        }
    }



    /// <summary>
    /// FuncDataデフォルトコンストラクタ
    /// </summary>
    public FuncData()
    {
        // Gives each instance built by this constructor its own empty after-work list.
        if( AfterWorkMethodList == null )
        {
            AfterWorkMethodList = new AfterWorkMethodList();
        }
    }

    /// <summary>
    /// FuncDataコピーコンストラクタ
    /// </summary>
    /// <param name="fd"></param>
    public FuncData(FuncData fd)
    {
        this.Id = fd.Id;
        this.ClientName = fd.ClientName;
        this.UserName = fd.UserName;
        this.CalledServerName = fd.CalledServerName;
        this.ApplicationName = fd.ApplicationName;
        this.Version = fd.Version;
        this.AppSettings = fd.AppSettings;
        this.RequireLock = fd.RequireLock;
        // ServiceType must be copied before the DBManager is built below, because the new manager
        // is created from it.
        this.ServiceType = fd.ServiceType;
        this.VaultOperator = fd._vaultOperator;
        // The after-work list is not shared with the source, and the SDD manager is not copied at
        // all, so the copy must call ConnectSdd itself before any SDD work.
        this.AfterWorkMethodList = new AfterWorkMethodList();
        // Loads the MDB component assembly from the install folder read from the service's
        // registry entry; the new DBManager below is built from this assembly.
        Assembly assm = Assembly.LoadFrom(
            Path.Combine(ComponentsUtil.GetRegistryValue("SOFTWARE\\FENVILIN\\VSDD Service@InstallLocation"), "Fenvilin.VSDD.CommandServer.Components.MDB.dll")
        );
        // Connects at once, so the copy works through its own manager rather than the source's.
        DBManager = new DBManager(ServiceType, assm);
        this.DBManager.Connection();
    }

    internal bool ConnectSdd( string serverName, string loginUser, string loginPassword )
    {
        try
        {
            // Creates the manager only on the first call. Later calls reuse it and ignore the new
            // credentials until DisconnectSdd clears it.
            if( _sddDbManager == null )
                _sddDbManager = new SddDbManager(serverName, loginUser, loginPassword );
        }
        catch( SqlException e )
        {
            // A SqlException raised while the manager is created is written to the console and
            // reported as false; other exception types propagate to the caller.
            Console.WriteLine( e.ToString() );
            return false;
        }
        return true;
    }

    internal bool ConnectSdd()
    {
        try
        {
            if( _sddDbManager == null )
                _sddDbManager = new SddDbManager();
        }
        catch( SqlException )
        {
            // Same as the credential overload, but silent: a SqlException only yields false.
            return false;
        }
        return true;
    }

    public void RollBackSdd()
    {
        // Rollback and commit do nothing when no SDD manager has been created.
        if (_sddDbManager != null )
            _sddDbManager.RollBack();
    }
    public void CommitSdd()
    {
        if (_sddDbManager != null)
            _sddDbManager.Commit();
    }
    public void DisconnectSdd()
    {
        if (_sddDbManager != null)
            _sddDbManager.DisConnection();
        // Cleared even when it was already null, so the next ConnectSdd always builds a fresh
        // manager.
        _sddDbManager = null;
    }
}
}
