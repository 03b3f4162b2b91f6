/*
 * Reports which components' flat-layout drawings differ between this system and the linked SDD
 * server. Connection settings come from the system configuration. A successful connection replaces
 * FuncData.SddDbManager, and a controller is built on that FuncData. Each component ID is then
 * compared by document modify date, and any returned IDs are appended after a leading status of
 * "1". When connecting fails, the list is just ["0"].
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using log4net;
using System.Reflection;
using Com = Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// フラットレイアウトで作成したBMFのBend図・ベンド線図が
    /// 連携SDDにてレイアウト変更（図面管理台帳が更新された場合を含む）されたかどうかを判定して返す。
    /// </summary>
    public class FuncIsPairedBmfChange : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncIsPairedBmfChange(FuncData funcData)
            : base(funcData) { }
        #endregion

        #region public List<string> IsPairedBmfChange(CommandContext commandContext, List<string> componentIdList)
        /// <summary>
        /// フラットレイアウトで作成したBMFのBend図・ベンド線図が
        /// 連携SDDにてレイアウト変更（図面管理台帳が更新された場合を含む）されたかどうかを判定して返す。
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <param name="componentIdList"></param>
        /// <returns>結果リスト(結果[0:1]+連携SDDのフラットレイアウトが変更されたかどうか)
        ///          String.Emptyはフラットレイアウトの変更が確認できなかった。
        ///          1:フラットレイアウトの変更がある</returns>
        public List<string> IsPairedBmfChange(CommandContext commandContext, List<string> componentIdList)
        {
            if (componentIdList == null)
            {
                throw new ArgumentNullException("componentIdList");
            }

            log.Info("START");

            // 戻り値リスト
            List<string> resultList = new List<string>();

            // 連携SDDの形状が変わったかのチェック要設定値を読み込む
            vSDDSystem SystemSetting = new vSDDSystem();
            vSDDIntegratedSDDServerSetting config = SystemSetting.LoadIntegratedSDDServerSetting();
            string sddServerName = config.SDDServerName;
            string sddServerLoginUser = config.SqlServerLoginUser;
            string sddServerLoginPassword = config.SqlServerLoginPassword;

            // 連携SDDサーバが未設定の場合
            if (String.IsNullOrEmpty(sddServerName))
            {
                // An unconfigured server gives ["1"] with no comparisons. By status alone, this
                // cannot be told apart from a successful connection with no changes.
                log.Info("Connection destination SDD is not set.");
                resultList.Add("1");
                return resultList;
            }

            // SDDのデータベースに接続し、SDD接続クラスへの参照を取得する
            ComSddController sdd = null;
            // The manager must be assigned to FuncData before ComSddController is constructed,
            // because the controller is created from that same FuncData. Only SqlException is
            // handled; other exceptions reach the caller.
            try
            {
                //SdddbManagerを作成    
                this.FuncData.SddDbManager = new SddDbManager(sddServerName, sddServerLoginUser, sddServerLoginPassword);
                //SDD接続クラスへの参照を取得する                
                sdd = new ComSddController(this.FuncData);
                // The status sits at index 0, so returned IDs occupy index 1 onward.
                resultList.Add("1");
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                log.Info("Connection to integrated SDD server failed.");
                log.Info(e.ToString());
                // A failed connection returns ["0"] and skips every component.
                resultList.Add("0");
                return resultList;
            }

            // SDD/VSDD比較用クラスインスタンス作成
            Com.ComIntegratedDb oComIntegratedDb = new Com.ComIntegratedDb(this.FuncData, sdd);
            
            // SDD/VSDDの文書ID更新日時をDBから取得して差分有無を確認
            foreach (string oneComponentId in componentIdList)
            {
                // Compares the SDD BMF document with the VSDD flat layout for one component. A
                // null or empty result means nothing to report, so the list grows only for
                // components the comparison returns an ID for.
                string retBmdId = oComIntegratedDb.compareDocumentModifyDate(oneComponentId, 
                                                                             Com.ComIntegratedDb.SddDocumentType.Bmf, 
                                                                             Com.ComIntegratedDb.VsddDocumentType.FlatLayout, 
                                                                             false);
                if (!string.IsNullOrEmpty(retBmdId))
                {
                    resultList.Add(retBmdId);
                }
            }

            return resultList;
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
