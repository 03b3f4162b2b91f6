/*
 * Maps each given component ID to the first instance name found for its parts that also has a
 * process name, or to an empty string when there is none. IDs are converted to real IDs, split
 * into ID strings by makeIDListStrSeparate, and each string is queried through the part-processing
 * handler. The method is marked Synchronized, so calls on the same instance run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{

    ///<summary>コンポーネントのインスタンス情報を一括取得(排他制御付き)機能クラス</summary>
    public class FuncGetInstanceNameListOfParts : BaseFunction
    {

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetInstanceNameListOfParts(FuncData funcData)
            : base(funcData)
        {
        }

        #region コンポーネントのインスタンス情報を一括取得(排他制御付き)
        /// <summary>KITのPublicIDとインスタンス名 のDictionaryを返す。</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<string, string> GetInstanceNameListOfParts(CommandContext ctx, IList<string> componentIDList)
        {
            Dictionary<string, string> returnValue = new Dictionary<string, string>();

            List<string> realComponentIDList = new List<string>();
            foreach (var componentId in componentIDList)
            {
                realComponentIDList.Add(Component.GetRealId(componentId));
                returnValue[componentId] = string.Empty;    //関連部品がない場合は、returnValueにキーを登録して、空文字を返す。検索条件に無い場合は、キーを作らない。
            }

            // The real IDs are grouped into one or more ID strings, and each string becomes one
            // query.
            List<string> realComponentIDListStr = DBHandlingUtil.makeIDListStrSeparate(realComponentIDList);
            IDbPartProcessing dbPartProcessing = this.DBManager.GetServerHandlingPartProcessing();
            foreach (string realComponentID in realComponentIDListStr)
            {
                using (VSDDDataReader reader = dbPartProcessing.GetInstanceNameListOfPart(realComponentID))
                {
                    while (reader.Read())
                    {
                        string instanceName = reader.GetString("InstanceName");
                        string processName = reader.GetString("ProcessName");
                        // Converts the row's ID back to the public form used as the dictionary
                        // key.
                        string componentID = Component.GetPublicId((reader.GetString("ComponentID")));

                        // The first qualifying row wins: once a name is stored, the IsNullOrEmpty
                        // test stops later rows from replacing it. Example: rows ("", P1), (I2,
                        // P2), (I3, P3) for one component give "I2".
                        if (instanceName.CompareTo(string.Empty)!=0
                         && processName.CompareTo(string.Empty)!=0
                         && string.IsNullOrEmpty(returnValue[componentID]))
                        {
                            returnValue[componentID] = instanceName;
                        }
                    }
                }
            }
            return returnValue;
        }
        #endregion
    }
}
