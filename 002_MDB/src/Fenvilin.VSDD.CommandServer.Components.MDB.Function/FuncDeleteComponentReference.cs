using System;
using log4net;
using System.Reflection;
using System.Text;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary> The function class which delete component reference data. </summary>
    public class FuncDeleteComponentReference : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteComponentReference(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Delete component reference data.
        /// </summary>
        /// <param name="commandContext">Command context.</param>
        /// <param name="componentId">Component ID(Uncompress).</param>
        /// <param name="childComponentId">Component ID which extracted from component ID imbedded child part(Uncompress).</param>
        public void DeleteComponentReference(
                CommandContext commandContext,
                string componentId,
                string childComponentId)
        {
            // Zero deleted rows is treated as a bad request and throws, so the referenced count
            // below is only refreshed after a real delete.
            var cRefTable = this.FuncData.DBManager.GetServerHandlingComponentReference();

            //delete component reference data for specified IDs.
            if(cRefTable.Delete(componentId, childComponentId) == 0)
            {
                //specified data not found.
                throw new System.ArgumentException(string.Format("Delete target not found. ComponentID: {0} ChildComponentID: {1}", componentId, childComponentId));
            }

            //update referenced count of referenced data .
            int rc = cRefTable.GetReferencedCount(childComponentId);
            // The count is re-read from the reference table after the delete rather than
            // decremented, so the stored number matches the references that remain.
            this.FuncData.DBManager.GetServerHandlingComponent().UpdateNumberReferenced(childComponentId, rc);

        }

        /// <summary>
        /// Delete component reference data.
        /// </summary>
        /// <param name="commandContext">Command context.</param>
        /// <param name="componentId">Component ID(Uncompress).</param>
        public void DeleteComponentReference(
                CommandContext commandContext,
                string componentId)
        {
            var cRefTable = this.FuncData.DBManager.GetServerHandlingComponentReference();
            var cTable = this.FuncData.DBManager.GetServerHandlingComponent();

            // The references are selected before they are deleted, because this reader is the only
            // place the child IDs come from for the count refresh below.
            using (var dr = cRefTable.Select(componentId))
            {

                //delete component reference data for specified IDs.
                if (cRefTable.Delete(componentId) == 0)
                {
                    //specified data not found.
                    throw new System.ArgumentException(string.Format("Delete target not found. ComponentID: {0}", componentId));
                }

                // Each child's count is recomputed from the table, so a child listed more than
                // once gets the same value each time.
                while (dr.Read())
                {
                    //update referenced count of referenced data .
                    string childcomponentId = dr.GetString("ReferenceComponentID");
                    int rc = cRefTable.GetReferencedCount(childcomponentId);
                    cTable.UpdateNumberReferenced(childcomponentId, rc);

                }
            }
        }
    }
}
