/*
 * Returns the application version table read by RegistryUtil as the command result, turning a
 * missing table into an exception.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
	/// <summary>アプリケーションバージョン取得 機能クラス</summary>
	public class FuncGetApplicationVersions : BaseFunction {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>機能クラス コンストラクタ</summary>
		public FuncGetApplicationVersions(FuncData funcData)
			: base(funcData) {
			;
        }

        ///<summary>アプリケーションバージョンを取得する</summary>
        public Dictionary<string, string> GetApplicationVersions(CommandContext commandContext) {

            // Only a null result counts as failure and is raised as a plain Exception with a fixed
            // message. An empty dictionary is returned as is.
            Dictionary<string, string> results = RegistryUtil.GetApplicationVersions();
            if (results == null) {
                throw (new Exception("GetApplicationVersions Error: Please check the RegistryUtil's GetApplicationVersions."));
            }

            return results;
        }
    }
}
