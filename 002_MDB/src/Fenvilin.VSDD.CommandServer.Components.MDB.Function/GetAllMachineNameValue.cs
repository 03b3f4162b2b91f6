/*
 * Returns the distinct machine names recorded on the server for one display target. The
 * attribute-based overload answers only for the attribute "MachineName" and delegates to the
 * mode-based overload with mode 0. The mode-based overload casts the mode to DXDisplayTarget,
 * reads rows from the server attribute handler and keeps each non-null name once, in first-seen
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Entities;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB.SqlHandlerWrapper.Parameters;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Components.ProcessInformation.Serializers;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetAllMachineNameValue : BaseFunction
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constractor.
        /// </summary>
        /// <param name="funcData"></param>
        public FuncGetAllMachineNameValue(FuncData funcData) : base(funcData)
        { }

        /// <summary>
        /// マシン名値取得
        /// </summary>
        /// <param name="ctx">コマンドパラメータ</param>
        /// <param name="objectType">オブジェクトタイプ</param>
        /// <param name="attributeName">属性名</param>
        /// <returns></returns>
        public IList<string> GetAllMachineNameValue(CommandContext ctx, string objectType, string attributeName)
        {
            IList<string> result = new List<string>();
            // The name match ignores case, so "machinename" also qualifies; any other, null or
            // empty name returns the empty list created above, never null.
            if (!string.IsNullOrEmpty(attributeName) && string.Compare(attributeName, "MachineName", true) == 0)
            {
                // Passes a null context and mode 0, so this path always reads the display target
                // whose numeric value is 0.
                result = GetAllMachineNameValue(null, 0);
            }
            return result;
        }

        /// <summary>
        /// マシン名値取得
        /// </summary>
        /// <param name="ctx">コマンドパラメータ</param>
        /// <param name="mode">モード</param>
        /// <returns></returns>
        public IList<string> GetAllMachineNameValue(CommandContext ctx, int mode)
        {
            // The int is cast directly, so a value with no matching DXDisplayTarget member is
            // still passed on unchanged.
            DXDisplayTarget dataTarget = (DXDisplayTarget)mode;
            IList<string> machineNamelist = new List<string>();
            // The using block disposes the reader even when reading throws.
            using (VSDDDataReader reader = DBManager.GetServerHandlingAttribute().GetMachineNameValue(dataTarget))
            {
                while (reader.Read())
                {
                    object machineName = reader.GetValue("MachineName");
                    // Null cells are skipped; other values are turned into strings with ToString
                    // before the duplicate check.
                    if (machineName != null)
                    {
                        string strMachineName = machineName.ToString();
                        // Contains is an ordinal, case-sensitive linear search, so "M1" and "m1"
                        // are both kept, and each row costs one scan of the names collected so
                        // far.
                        if (!machineNamelist.Contains(strMachineName))
                        {
                            machineNamelist.Add(strMachineName);
                        }
                    }
                }
            }
            return machineNamelist;
        }
    }
}
