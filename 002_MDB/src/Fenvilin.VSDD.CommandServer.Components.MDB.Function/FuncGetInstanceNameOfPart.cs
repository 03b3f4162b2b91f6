/*
 * Looks up the instance name of a part by component ID. GetInstanceNameOfPart turns a public ID
 * into the internal one and hands it to InstanceNameCheck. InstanceNameCheck reads the
 * part-processing rows for that component and returns the first instance name whose process name
 * is also set. An empty ID, no such row or any failure gives an empty string.
 */
using System.Reflection;
using System;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetInstanceNameOfPart : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);    
        #endregion

        public FuncGetInstanceNameOfPart(FuncData funcData) : base(funcData)
        {

        }


        #region 概要
        /// <summary>
        /// 概要 :　部品のインスタンス名取得
        /// 詳細 :　部品のインスタンス名を取得する。
        /// </summary>
        /// <param name="ctx">ctx</param>
        /// <param name="componentId">部品ID</param>
        /// <returns>インスタンス名</returns>
        #endregion
        public string GetInstanceNameOfPart(CommandContext ctx, string componentId)
        {
            var ret = string.Empty;
            // Null or empty input returns the empty string without touching the database.
            if (string.IsNullOrEmpty(componentId))
            {
                return ret;
            }

            // もし公開IDであったら内部IDに変換
            componentId = global::Fenvilin.VSDD.Components.Component.GetRealId(componentId);


            ret = InstanceNameCheck(componentId);

            return ret;
        }

        /// <summary>
        /// No public-to-internal conversion happens here, so a direct caller must pass the internal
        /// ID.
        /// </summary>
        public string InstanceNameCheck(string componentId)
        {
            var hPP = DBManager.GetServerHandlingPartProcessing();
            try
            {
                using (var reader = hPP.GetInstanceNameOfPart(componentId))
                {
                    while (reader.Read())
                    {
                        var instanceName = reader.GetString("InstanceName");
                        var processName = reader.GetString("ProcessName");
                        // Rows where either the instance name or the process name is empty are
                        // passed over, and reading continues with the next row.
                        if (instanceName.CompareTo(string.Empty) != 0 && processName.CompareTo(string.Empty) != 0)
                        {
                            return instanceName;
                        }
                    }

                    return string.Empty;
                }

            }
            catch (Exception)
            {
                // Any exception, from the query or from reading a column, is swallowed and
                // reported as an empty string, so a failure looks the same as no match.
                return string.Empty;
            }

        }

    }
}
