/*
 * Reads layout names from the tool setup data and returns them in first-seen order, leaving out
 * null or empty names and repeated names. It returns an empty list when there are none.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetLayoutNameList : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncGetLayoutNameList(FuncData funcData)
            : base(funcData)
        { }

        public List<string> GetLayoutNameList(CommandContext commandContext)
        {
            List<string> lstLayoutName = new List<string>();

            using (VSDDDataReader vSDDDataReader = DBManager.GetServerHandlingToolSetup().GetLayoutNameList())
            {
                while (vSDDDataReader.Read())
                {
                    string strLayoutName = vSDDDataReader.GetString("LayoutName");
                    if (!(string.IsNullOrEmpty(strLayoutName)))
                    {
                        // Contains on a List compares case-sensitively, so names that differ only
                        // in case are both kept.
                        if (!(lstLayoutName.Contains(strLayoutName)))
                        {
                            lstLayoutName.Add(strLayoutName);
                        }
                    }
                }
            }
            return lstLayoutName;
        }
    }
}
