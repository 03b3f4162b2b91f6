using System;
using System.Globalization;
using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// The function class of which register the time to DB generated edge-body model.
    /// </summary>
    public class FuncUpdateSemModelUpdateTime : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// An empty culture name gives the invariant culture, so parsing does not depend on the
        /// server's locale.
        /// </summary>
        private static DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

        public FuncUpdateSemModelUpdateTime(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Register the update time using the current time.
        /// </summary>
        /// <param name="ctx">Command Context</param>
        /// <param name="componentId">Component ID</param>
        /// <param name="updateTarget">Update target("0":Unfold data of edge-body model "1":MFG unfold data of edge-body model)</param>
        public void UpdateSemModelUpdateTime(
                CommandContext ctx,
                string componentId,
                string updateTarget)
        {
            DateTime updateTime = DateTime.Now;
            this.updateSemModelUpdateTime(componentId, updateTarget, updateTime);
        }

        /// <summary>
        /// Register the update time with the specified time.
        /// </summary>
        /// <param name="ctx">Command Context</param>
        /// <param name="componentId">Component ID</param>
        /// <param name="updateTarget">Update target("0":Unfold data of edge-body model "1":MFG unfold data of edge-body model)</param>
        /// <param name="sUpdateTime">Update time</param>
        public void UpdateSemModelUpdateTime(
                    CommandContext ctx,
                    string componentId,
                    string updateTarget,
                    string sUpdateTime)
        {
            // The string must match the universal sortable pattern exactly, with a trailing 'Z';
            // any other shape throws FormatException.
            DateTime updateTime = DateTime.ParseExact(sUpdateTime, FuncUpdateSemModelUpdateTime.dtfi.UniversalSortableDateTimePattern, FuncUpdateSemModelUpdateTime.dtfi);
           
            //execute.
            this.updateSemModelUpdateTime(componentId, updateTarget, updateTime);
        }
        
        private void updateSemModelUpdateTime(string componentId, string updateTarget, DateTime updateTime)
        {
            // The ID is normalized once, so the lock check and the database write both use the
            // same form.
            componentId = Component.GetRealId(componentId);
            //Lock Check
            FuncLoadLockStatus fLockStatus = new FuncLoadLockStatus(this.FuncData);
            string clientName = this.FuncData.ClientName;
            string userName = this.FuncData.UserName;
            string appName = this.FuncData.ApplicationName;
            fLockStatus.componentLevel = ComponentLevel.BehindParts;
            // Check ovewrite enable
            if (!fLockStatus.GetEnableUpdate(null, componentId, clientName, userName, appName))
            {
                // Nothing is written if another user holds a lock below this component.
                throw new ComponentLockException("Parts of the specified program other users locked.");
            }

            var handling = this.FuncData.DBManager.GetServerHandlingSemModelUpdateTime();

            // A target other than "0" or "1" passes the lock check and then writes nothing.
            if (updateTarget == "0")
            {
                //Upate unfolddate time for eage-body model.
                if (handling.UpdateFlatLayout(componentId, updateTime) == 0)
                {
                    //There is no target rows.New entry.
                    handling.Insert(componentId, updateTime, DateTime.MinValue);
                }
            }
            else if (updateTarget == "1")
            {
                //Update unfolddate time for MFG.
                if (handling.UpdateMergedUnfold(componentId, updateTime) == 0)
                {
                    //There is no target rows.New entry.
                    handling.Insert(componentId, DateTime.MinValue, updateTime);
                }
            }
        }
    }
}
