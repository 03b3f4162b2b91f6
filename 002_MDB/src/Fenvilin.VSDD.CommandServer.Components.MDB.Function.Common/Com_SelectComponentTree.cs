/*
 * Reads the tree rows for one component through the component handler's SelectComponentTree query
 * and returns each row as a dictionary with the keys ComponentID, Name and Type. Rows keep the
 * reader's order and are not filtered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComSelectComponetTree : BaseFunction
    {
        /// <summary>
        /// ログ出力用
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// ログ出力
        /// </summary>
        private bool isDebug = false;

        public ComSelectComponetTree(FuncData funcData) : base(funcData)
        {

        }

        /// <summary>
        /// 上位リストを取得する
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        internal List<Dictionary<string, string>> selectComponetTree(string componentId)
        {

            // パラメータ取得
            var comDb = DBManager.GetServerHandlingComponent();

            // A missing component handler makes the call fail before any query is run.
            if (comDb == null)
            {
                throw new Exception();
            }

            // The id is passed through unchanged, including a null or empty value.
            var parameters = new Hashtable
            {
                { "@ComponentID", componentId }
            };

            var retItems = new List<Dictionary<string, string>>();

            // 取得
            using (var reader = comDb.SelectComponentTree(parameters))
            {
                
                while (reader.Read())
                {
                    // A new dictionary is built per row, so the returned items share no state; the
                    // three keys are distinct, so Add cannot collide.
                    var item = new Dictionary<string, string>();
                    item.Add("ComponentID", reader.GetString("ComponentID"));
                    item.Add("Name", reader.GetString("Name"));
                    item.Add("Type", reader.GetString("Type"));
                    retItems.Add(item);
                }
            }
            // An empty list is returned when the query yields no rows.
            return retItems;
        }
    }
}
