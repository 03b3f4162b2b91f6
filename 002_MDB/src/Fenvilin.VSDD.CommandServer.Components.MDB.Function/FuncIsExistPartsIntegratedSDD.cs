using System;
using log4net;
using System.Reflection;
using System.Data;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Confirm parts in Integrated SDD.
    /// </summary>
    public class FuncIsExistPartsIntegratedSDD : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncIsExistPartsIntegratedSDD(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Confirm the specified parts in the Integrated SDD.
        /// </summary>
        /// <param name="commandContext">Command context</param>
        /// <param name="sddPartsName">Parts name</param>
        /// <param name="withSubComponent">Whether parts under a component are included</param>
        /// <returns>True if the parts exist</returns>
        public bool IsExistPartsIntegratedSDD(
            CommandContext commandContext
            , String sddPartsName
            , bool withSubComponent)
        {
            bool ret = false;

            // The whole result is read even after a match is found; the result is true if any
            // accepted row has a component ID.
            using (var dr = DBManager.GetServerHandlingComponent().SelectTargetPartsIntegratedSDD(sddPartsName, true))
            {
                while (dr.Read())
                {
                    string componentID = dr.GetString("ComponentID");
                    string parentID = dr.GetString("ParentID");

                    if (withSubComponent == false)
                    {
                        // A parent ID ending in 'c' names a component, so the row is a
                        // sub-component and is skipped when those are excluded.
                        if (parentID[parentID.Length - 1] == 'c')
                        {
                            continue;
                        }
                    }

                    if (!String.IsNullOrEmpty(componentID))
                    {
                        ret = true;
                    }
                }
            }


            return ret;
        }
    }
}
