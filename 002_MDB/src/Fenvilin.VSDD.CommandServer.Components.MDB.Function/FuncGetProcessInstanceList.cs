/*
 * Lists the process instances of one component, given by element path, as dictionaries of string
 * values. The path is resolved to a component ID and passed through DBHandlingUtil's ID grouping.
 * The first group is then queried through the process-instance handler, and each row with an
 * instance name becomes one dictionary. Optional columns that cannot be read are left out of that
 * row's dictionary rather than failing the call.
 */
using System.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetProcessInstanceList : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);    
        #endregion

        public FuncGetProcessInstanceList(FuncData funcData) : base(funcData)
        {
        }

        #region 概要
        /// <summary>
        /// Get process instance name
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elementPath"></param>
        /// <returns></returns>
        #endregion
        public List<IDictionary<string, string>> GetProcessInstanceList(CommandContext ctx, string elementPath)
        {
            // The element path is resolved as a component, not as a folder.
            string parentId = this.DBManager.GetServerHandlingComponent().FindComponentId(elementPath);
            var list = new List<IDictionary<string, string>>();

            // 改行で区切られているものを行ごと処理する
            var compIdList = 
                DBHandlingUtil.makeIDListStrSeparate(new List<string>() {parentId });

            var pi = DBManager.GetServerHandlingProcessInstance();

            // One parameter table is reused; it is cleared before each query so only the current
            // ID is bound to [@ComponentID].
            var htParams = new Hashtable();
            foreach (var compId in compIdList)
            {
                htParams.Clear();
                htParams.Add("[@ComponentID]", compId);
                using (var reader = pi.fillComponentWithProcessInstancesCsv(htParams))
                {
                    while (reader.Read())
                    {
                        var dic = new Dictionary<string, string>();
                        var instanceName = reader.GetString("InstanceName");
                        // Rows without an instance name are skipped entirely and add no
                        // dictionary.
                        if (string.IsNullOrEmpty(instanceName))
                        {
                            continue;
                        }
                        dic.Add("InstanceName", instanceName);
                        // Each optional column sits in its own try block, so a missing or
                        // unreadable column drops only its own key; a row may end up holding just
                        // InstanceName.
                        try
                        {
                            var lineCount = reader.GetInt32("LineCount");
                            dic.Add("LineCount", lineCount.ToString());
                        }
                        catch (Exception)
                        {
                            // noop 切断段数情報は取れないことがあります
                        }
                        try
                        {
                            // Up and down counts are added into one value, so FormingUp 2 and
                            // FormingDown 3 give "5". If either read fails, no FormingUpDown key
                            // is added.
                            var formingUpDown = reader.GetInt32("FormingUp") + reader.GetInt32("FormingDown");
                            dic.Add("FormingUpDown", formingUpDown.ToString());
                        }
                        catch (Exception)
                        {
                            // noop 切断段数情報は取れないことがあります
                        }
                        try
                        {
                            // ExtUp and ExtDown are summed the same way into ExtUpDown.
                            var extUpDown = reader.GetInt32("ExtUp") + reader.GetInt32("ExtDown");
                            dic.Add("ExtUpDown", extUpDown.ToString());
                        }
                        catch (Exception)
                        {
                            // noop 切断段数情報は取れないことがあります
                        }
                        try
                        {
                            var currentInstanceFlg = reader.GetString("CurrentInstanceFlg");
                            dic.Add("CurrentInstanceFlg", currentInstanceFlg);
                            
                        }
                        catch (Exception)
                        {
                            // noop 現行インスタンス情報は取れないことがあります※BM工程では取得できない
                        }
                        try
                        {
                            var welding = reader.GetString("Welding");
                            dic.Add("Welding", welding);

                        }
                        catch (Exception)
                        {
                            // noop 現行インスタンス情報は取れないことがあります※BM工程では取得できない
                        }

                        list.Add(dic);
                    }
                    // The loop ends after the first group's reader, so only that group's rows are
                    // returned.
                    break; // 一行目のみチェック
                }
            }
            // An empty list means no instance rows with a name were found.
            return list;
        }
    }
}
