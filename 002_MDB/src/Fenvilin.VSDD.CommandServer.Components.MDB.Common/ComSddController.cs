/*
 * Gives the component layer a lookup object over the SDD database that a FuncData connects to.
 * Both constructors connect the FuncData first, with stored settings or with the given server and
 * credentials, and only then build an IntegratedDb from funcData.SddDbManager and record its
 * server name. Each Load method hands its part-number argument to that IntegratedDb and returns
 * its result unchanged.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Sdd;
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    internal class ComSddController
    {
        public string SddServerName
        {
            get { return _sddServerName; }
        }

        private IntegratedDb _integratedDb;
        /// <summary>
        /// Stays empty until a constructor copies the name from SddDbManager after connecting.
        /// </summary>
        private string _sddServerName = string.Empty;

        /// <summary>コンストラクタ</summary>
        /// <param name="funcData">Function層のデータストアクラスのインスタンス</param>
        internal ComSddController(FuncData funcData)
        {
            // The connection has to be made before SddDbManager is read, because both the
            // IntegratedDb and the server name below are taken from it.
            funcData.ConnectSdd();

            _integratedDb = new IntegratedDb(funcData.SddDbManager);
            _sddServerName = funcData.SddDbManager.ServerName;
        }

        internal ComSddController(FuncData funcData, string sddServerName, string sddUser, string sddPassword)
        {
            funcData.ConnectSdd(sddServerName, sddUser, sddPassword);

            _integratedDb = new IntegratedDb(funcData.SddDbManager);
            _sddServerName = funcData.SddDbManager.ServerName;
        }
    
        /// <summary>
        /// Being private, this stops callers from getting an instance that skipped the SDD
        /// connection and has no IntegratedDb.
        /// </summary>
        private ComSddController() { }



        internal string LoadIgaModifyDate(string partnNo)
        {
            return _integratedDb.LoadIgaModifyDate(partnNo);
        }

        internal string LoadBmfModifyDate(string partnNo)
        {
            return _integratedDb.LoadBmfModifyDate(partnNo);
        }

        internal string LoadUnfoldBitmapFilePath(string partnNo)
        {
            return _integratedDb.LoadUnfoldBitmapFilePath(partnNo);
        }

        internal Dictionary<string, string> LoadBmdInfo(string partnNo)
        {
            return _integratedDb.LoadBmdInfo(partnNo);
        }

        /* PartProgram import Document SDD check */
        internal List<string> LoadExistDataName(List<string> partnNo)
        {
            return _integratedDb.LoadExistDataName(partnNo);
        }
    }
}
