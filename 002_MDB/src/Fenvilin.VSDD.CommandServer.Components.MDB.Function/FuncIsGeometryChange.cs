/*
 * Reports which components have changed relative to the linked SDD server. It reads the server
 * name and login from the system settings, connects to that server, and runs a modify-date
 * comparison for each component ID. The first entry of the returned list is a status code, and any
 * further entries are the IDs the comparison returned. Connecting replaces FuncData.SddDbManager,
 * so every later user of the same FuncData works with the newly created manager.
 */
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell;
using System;
using Com = Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Explorer;
using log4net;
using System.Reflection;
using Fun = Fenvilin.VSDD.CommandServer.Components.MDB.Function;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 形状が変わったかどうか確認する
    /// </summary>
    public class FuncIsGeometryChange : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncIsGeometryChange(FuncData funcData)
            : base(funcData) { }
        #endregion

        #region public List<string> IsGeometryChange(CommandContext commandContext, List<string> componentIdList)
        /// <summary>
        /// 形状が変わったかどうか確認する
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <param name="componentIdList"></param>
        /// <returns>結果リスト(結果[0:1]+連携SDDの形状が変わったかどうか)
        ///          String.Emptyは形状が変わらない。
        ///          1:形状が変わる</returns>
        public List<string> IsGeometryChange(CommandContext commandContext, List<string> componentIdList)
        {
            if (componentIdList == null)
            {
                throw new ArgumentNullException("componentIdList");
            }

            log.Info("START");

            List<string> resultList = new List<string>();

            FuncLoadComponent fLoadComponent = new FuncLoadComponent(this.FuncData);

            //3.10.1 SDD接続クラスへの参照取得
            vSDDSystem SystemSetting = new vSDDSystem();
            vSDDIntegratedSDDServerSetting config = SystemSetting.LoadIntegratedSDDServerSetting();
            string sddServerName = config.SDDServerName;
            string sddServerLoginUser = config.SqlServerLoginUser;
            string sddServerLoginPassword = config.SqlServerLoginPassword;
            
            //3.10.2 連携SDDサーバが未設定の場合
            if (String.IsNullOrEmpty(sddServerName))
            {
                // With no server configured, the result is just ["1"], the same status as a
                // successful connection, and no component is compared.
                log.Info("Connection destination SDD is not set.");
                resultList.Add("1");
                return resultList;
            }

            //3.10.3 SDDのデータベースに接続し、SDD接続クラスへの参照を取得する
            ComSddController sdd = null;
            // The manager is stored on FuncData before ComSddController is created from that same
            // FuncData. Only SqlException is caught here; any other failure while creating either
            // object propagates to the caller.
            try
            {
                //SdddbManagerを作成    
                this.FuncData.SddDbManager = new SddDbManager(sddServerName, sddServerLoginUser, sddServerLoginPassword);
                //SDD接続クラスへの参照を取得する                
                sdd = new ComSddController(this.FuncData);
                // Status "1" goes in first, so component IDs appended by the loop start at index
                // 1.
                resultList.Add("1");
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                log.Info("Connection to integrated SDD server failed.");
                log.Info(e.ToString());
                // A failed connection gives ["0"] and no component is checked.
                resultList.Add("0");
                return resultList;
            }

            // One comparison object, built from the component loader and the connected controller,
            // is reused for every ID.
            ComIntegratedDb oComIntegratedDb = new ComIntegratedDb(fLoadComponent, sdd);

            foreach (string oneComponentId in componentIdList)
            {
                // A null or empty return means there is nothing to report for that component, and
                // nothing is added. For example, for ["A","B"] where only B yields an ID, the
                // result is "1" followed by that ID.
                string retComponentId = oComIntegratedDb.compareDocumentModifyDate(oneComponentId, ComIntegratedDb.SddDocumentType.Iga, false);
                if (!string.IsNullOrEmpty(retComponentId))
                {
                    resultList.Add(retComponentId);
                }
            }

            return resultList;
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
