/*
 * Reports whether a disabled program is used by one component or by any component in a list. Both
 * overloads map each incoming ID through Component.GetRealId and pass the result to
 * SelectDisableProgramCount on the tool-setup server handling. They then read the "Cnt" column of
 * the returned rows, and any positive count means true. The single-ID overload passes the ID in a
 * parameter map under "@ComponentId", while the list overload passes the resolved IDs as a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    [CLSCompliant(false)]
    public class FuncIsExistDisableProgram : BaseFunction
    {
        public FuncIsExistDisableProgram(DataStore.FuncData funcData) : base(funcData) { }

        /// <summary>
        /// REQ_39708：無効化
        /// 無効なプログラムを利用している部品が存在するかを取得する。
        /// </summary>
        public bool IsExistDisableProgram(CommandContext commandContext, string componentId)
        {
            bool ret = false;

            // The query runs on the resolved ID, not on the ID as the caller gave it.
            string realId = Component.GetRealId(componentId);
            Hashtable paraMap = new Hashtable();
            paraMap["@ComponentId"] = realId;

            //SELECT
            using (VSDDDataReader dr = FuncData.DBManager.GetServerHandlingToolSetup().SelectDisableProgramCount(paraMap))
            {
                // Every row is read, and ret stays true once any row has a positive count, so the
                // reader is drained before the method returns.
                while (dr.Read())
                {
                    if (dr.GetInt32("Cnt") > 0)
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// REQ_39708：無効化
        /// 無効なプログラムを利用している部品が存在するかを取得する。
        /// </summary>
        public bool IsExistDisableProgram(CommandContext commandContext, List<string> componentIds)
        {
            if (componentIds == null)
            {
                return false;
            }

            List<string> componentIdList = new List<string>();
            foreach (string componentId in componentIds)
            {
                // Null or empty IDs are dropped rather than resolved.
                if (!string.IsNullOrEmpty(componentId))
                {
                    string realId = Component.GetRealId(componentId);
                    componentIdList.Add(realId);
                }
            }

            // When every ID was null or empty, false is returned without running the query.
            if (componentIdList.Count == 0)
            {
                return false;
            }

            //SELECT
            using (VSDDDataReader dr = FuncData.DBManager.GetServerHandlingToolSetup().SelectDisableProgramCount(componentIdList))
            {
                while (dr.Read())
                {
                    // Returns on the first positive count; the using block still disposes the
                    // reader.
                    if (dr.GetInt32("Cnt") > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region Field
        private static readonly ILog logger = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Field
    }
}
