/*
 * Checks ahead of time whether renaming the Integrated SDD parts named sddPartsName to
 * newPartsName would collide with existing elements. For each matching row,
 * GetRenamedElementPathsIntegratedSDD builds the path the element would have after the rename.
 * VerifyRenamePartsIntegratedSDD then passes each path to FuncLoadUpdateTarget with the
 * "ComponentVerify" argument. The first path that returns keys or raises PathDuplicateException
 * makes the result false; true means no path collided.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Verify rename parts in Integrated SDD.
    /// </summary>
    public class FuncVerifyRenamePartsIntegratedSDD : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncVerifyRenamePartsIntegratedSDD(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Verify rename the specified parts in the Integrated SDD.
        /// </summary>
        /// <param name="commandContext">Command context</param>
        /// <param name="sddPartsName">Parts name to rename</param>
        /// <param name="newPartsName">New parts name</param>
        /// <returns>False if a renamed path would duplicate an existing one</returns>
        public bool VerifyRenamePartsIntegratedSDD(CommandContext commandContext, String sddPartsName, String newPartsName)
        {
            //Extract path components
            List<string> elementPaths = this.GetRenamedElementPathsIntegratedSDD(sddPartsName, newPartsName);

            //Execute VerifyComponentName for path components
            FuncLoadUpdateTarget fLoadUpdateTarget = new FuncLoadUpdateTarget(this.FuncData);

            foreach (string elementPath in elementPaths)
            {
                IEntityKey key = new EntityKey(null, elementPath);
                // A PathDuplicateException from the lookup counts the same as a non-empty result:
                // the check stops and returns false. Other exceptions propagate to the caller.
                try
                {
                    // A non-empty result list counts as a duplicate; a null or empty list does
                    // not, and the loop moves on to the next path.
                    IList<IEntityKey> targetKeys = fLoadUpdateTarget.LoadUpdateTarget(null, "ComponentVerify", key, (IEntityKey)null, true, false);

                    if ((targetKeys != null) && (targetKeys.Count > 0))
                    {
                        //duplicate
                        return false;
                    }
                }
                catch (PathDuplicateException)
                {
                    //duplicate
                    return false;
                }
            }
            // Reached when no path collided, including the case where no rows matched sddPartsName
            // and the list is empty.
            return true;
        }

        /// <summary>
        /// Builds the would-be paths in the same way as the rename function builds the current
        /// ones, except that newPartsName takes the place of each row's Name.
        /// </summary>
        private List<string> GetRenamedElementPathsIntegratedSDD(string sddPartsName, string newPartsName)
        {
            List<string> elementPaths = new List<string>();
            Dictionary<string, string> parentPathTable = new Dictionary<string, string>();
            IDbComponent componentHandling = this.DBManager.GetServerHandlingComponent();
            IDbFolder folderHandling = this.DBManager.GetServerHandlingFolder();

            // Passes true as the second argument to SelectTargetPartsIntegratedSDD, while
            // FuncRenamePartsIntegratedSDD passes false.
            using (var componentReader = componentHandling.SelectTargetPartsIntegratedSDD(sddPartsName, true))
            {
                while (componentReader.Read())
                {
                    string componentID = componentReader.GetString("ComponentID");
                    string parentID = componentReader.GetString("ParentID");
                    string name = componentReader.GetString("Name");
                    string type = componentReader.GetString("Type");

                    // Each parent ID's path is looked up once and reused for later rows with the
                    // same parent.
                    if (parentPathTable.ContainsKey(parentID) == false)
                    {
                        // A trailing 'c' selects a component-path lookup and anything else a
                        // folder-path lookup; ParentID must be non-empty for this index.
                        if (parentID[parentID.Length - 1] == 'c')
                        {
                            string parentComponentPath = componentHandling.FindComponentPath(parentID);
                            parentPathTable.Add(parentID, parentComponentPath);
                        }
                        else
                        {
                            string parentFolderPath = folderHandling.FindFolderPath(parentID);
                            parentPathTable.Add(parentID, parentFolderPath);
                        }
                    }

                    var parentPath = parentPathTable[parentID];

                    // Example: parent path P and Type T give vSDDPath.Combine(P, newPartsName +
                    // TypeSeparatorChar + T), so only the name part differs from the current path.
                    var elementPath = vSDDPath.Combine(parentPath, newPartsName + vSDDPath.TypeSeparatorChar + type);
                    elementPaths.Add(elementPath);
                }
            }

            return elementPaths;
        }



    }
}
