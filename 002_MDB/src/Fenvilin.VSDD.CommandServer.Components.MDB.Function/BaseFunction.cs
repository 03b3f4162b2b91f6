/*
 * Holds the FuncData given at construction and exposes parts of it as read-only properties, so
 * each derived function class reads its database manager, application settings, lock requirement
 * and service type from one shared object. The constructor stores the reference and then runs an
 * initialization hook whose body is empty. Every property except FuncData reads through _funcData
 * on each access rather than copying values. The properties therefore follow whatever the FuncData
 * object holds at the time, and they throw NullReferenceException if the class was built with
 * null.
 */
using System;
using System.Configuration;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using System.IO;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function層の共通,特にCommonとの階層を定義したクラスです
    /// </summary>
    /// <remarks></remarks>
    public class BaseFunction
    {

        // ===========================================================================
        // = Private Fields
        // ===========================================================================

        #region Private Fields

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Func間でやり取りする値


        /// <summary>コマンドのログに記録できないファイルコンテンツ</summary>
        /// <remarks></remarks>
        public Stream LargeData;
        #endregion

        #region Properties & Indexers

        /// <summary>
        /// The one piece of state shared by this class and every subclass. It is assigned only in
        /// the constructor, and the FuncData property has no setter.
        /// </summary>
        private Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData _funcData = null;
        

        #endregion

        #region Constructors
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能に渡されるデータ</param>
        /// <remarks></remarks>
        public BaseFunction(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData)
        {
            _funcData = funcData;
            // Runs after the field is assigned, so anything placed in initialized() can already
            // use the properties below.
            initialized();
        }


        /// <summary>
        /// 機能生成時の初期化処理です。
        /// </summary>
        /// <remarks></remarks>
        private void initialized()
        {
        }
        #endregion

        #region Public Properties
        
                #region FuncData
                /// <summary>
        /// 機能に渡されるデータ
        /// </summary>
        /// <remarks></remarks>
        public Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData FuncData
        {
            get
            {
                return _funcData;
            }
        }
        #endregion
        #region DBManager
        /// <summary>
        /// DBObjectの生成に利用する各パラメータの値を保持したオブジェクトです。
        /// </summary>
        public Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.DBManager DBManager
        {
            get
            {
                return _funcData.DBManager;
            }
        }
                #endregion
                #region AppSettings
        /// <summary>
        /// アプリケーション設定情報。
        /// configファイルから読み込んだアプリケーション設定情報を参照する
        /// </summary>
        /// <remarks></remarks>
        public System.Configuration.AppSettingsSection AppSettings
        {
            get
            {
                return _funcData.AppSettings;
            }
        }
                #endregion
                #region RequireLock
            /// <summary>
            /// 操作の対象となるコンポーネントに対するロックの必要有無を示す値。
            /// true: 対象への編集権がなければ、操作は実行されない。
            /// false: 対象への編集権がなくても、操作を実行できる。
            /// </summary>
            public Boolean RequireLock
            {
                get
                {
                    // When true, callers such as the comment change run an edit-permission check
                    // before writing; when false, they skip it.
                    return _funcData.RequireLock;
                }
            }
                #endregion   
                #region ServiceType
             /// <summary>
            /// サービス種別
            /// </summary>
            /// <remarks></remarks>
            public Fenvilin.VSDD.Components.ServiceType ServiceType
            {
                get
                {
                    // Converted by explicit cast to the components' ServiceType type on every
                    // read.
                    return (Fenvilin.VSDD.Components.ServiceType)_funcData.ServiceType;
                }
            }
                #endregion
        
        #endregion     
    }
}
