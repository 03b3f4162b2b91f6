/*
 * Returns, per component ID, the list of process instance names recorded for it. Input public IDs
 * are converted to real IDs and split into ID strings by DBHandlingUtil.makeIDListStrSeparate.
 * Each string is queried through the process-instance handler. Each returned row's ComponentID is
 * converted back to a public ID, and its instance name is appended to that key's list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
	/// <summary>インスタンス名の一覧情報取得 機能クラス</summary> 
    public class FuncGetInstanceNameList : BaseFunction {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>機能クラス コンストラクタ</summary>
		public FuncGetInstanceNameList(FuncData funcData)
			: base(funcData) {
			;
		}

        public Dictionary<string, List<string>> GetInstanceNameList(CommandContext ctx, List<string> componentIds) {

            //戻り値となる、コンポーネントIDとインスタンス名のリストの辞書型
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();

            // A null input returns null rather than an empty dictionary.
            if(componentIds == null)
            {
                return null;
            }

            //componentIdsから、DB用のIDを取得
            List<string> realIds = new List<string>();
            foreach (var componentId in componentIds) {
                if(!String.IsNullOrEmpty(componentId)){
                    string realId = Component.GetRealId(componentId);
                    realIds.Add(realId);
                }
            }
            // Also returns null when every input ID is null or empty, so no query is issued.
            if(realIds.Count == 0)
            {
                return null;
            }

            // Every non-null input ID, including an empty one, gets an empty list, so components
            // without instances still appear. A duplicate ID is added once.
            foreach (var componentId in componentIds)
            {
                if (componentId != null && !result.ContainsKey(componentId))
                {
                    result.Add(componentId, new List<string>());
                }
            }

            IDbProcessInstance dbProcessInstance = this.DBManager.GetServerHandlingProcessInstance();
            foreach (string realId in DBHandlingUtil.makeIDListStrSeparate(realIds))
            {
                using (VSDDDataReader reader = dbProcessInstance.GetInstanceNameList(realId))
                {
                    while (reader.Read())
                    {
                        string pubId = reader.GetString("ComponentID");
                        string instanceName = reader.GetString("InstanceName");
                        if(!String.IsNullOrEmpty(pubId) && instanceName != null){
                            string publicId = Component.GetPublicId(pubId);
                            // The lookup depends on the public ID built from the row matching a
                            // key seeded above. Rows with an empty ComponentID or a null
                            // InstanceName are skipped before it.
                            result[publicId].Add(instanceName);

                        }
                    }
                }
            }

            return result;
        }
    }
}
