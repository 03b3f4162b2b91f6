/*
 * Moves a list of element paths to the recycle bin one at a time, after dropping every path that
 * is the related part of another path in the list. For each path it finds the component ID, asks
 * FuncRelatedPart for the related ID and resolves that ID back to a path, collecting the related
 * paths. Those paths are then removed from the caller's list, which is changed in place. The rest
 * go to FuncMoveToRecycleBin with the client, user and application names from FuncData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncBulkMoveToRecycleBin : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncBulkMoveToRecycleBin(FuncData funcData)
            : base(funcData)
        {
        }

        public void BulkMoveToRecycleBin(CommandContext dummy, List<string> elementPaths)
        {
            if (elementPaths == null)
            {
                throw new ArgumentNullException("elementPaths");
            }

            IDbComponent dbComponent = this.FuncData.DBManager.GetServerHandlingComponent();

            List<string> relatedElementPaths = new List<string>();
            foreach (string elementPath in elementPaths)
            {
                // Skips paths already recorded as related. For example, with input A and B where
                // each is the other's related part, A adds B, B is skipped, B is removed, and only
                // A is moved.
                if (!relatedElementPaths.Contains(elementPath))
                {
                    string componentId = dbComponent.FindComponentId(elementPath);
                    if (!string.IsNullOrEmpty(componentId))
                    {
                        FuncRelatedPart funcRelatedPart = new FuncRelatedPart(FuncData);
                        string relatedComponentId = funcRelatedPart.GetRelatedID(componentId);
                        if (!string.IsNullOrEmpty(relatedComponentId))
                        {
                            string relatedElementPath = dbComponent.FindComponentPath(relatedComponentId);
                            if (!string.IsNullOrEmpty(relatedElementPath) && !relatedElementPaths.Contains(relatedElementPath))
                            {
                                relatedElementPaths.Add(relatedElementPath);
                            }
                        }
                    }
                }
            }
            // Changes the caller's list in place. Afterwards it holds only the paths that were
            // moved.
            elementPaths.RemoveAll(x => relatedElementPaths.Contains(x));

            FuncMoveToRecycleBin funcMoveToRecycleBin = new FuncMoveToRecycleBin(this.FuncData);
            foreach (string elementPath in elementPaths)
            {
                String clientName = this.FuncData.ClientName;
                String userName = this.FuncData.UserName;
                String applicationName = this.FuncData.ApplicationName;
                // There is no catch here, so an exception from one move stops the loop and the
                // remaining paths are not moved.
                funcMoveToRecycleBin.MoveToRecycleBin(null, elementPath, clientName, userName, applicationName);
            }
        }

    }
}
