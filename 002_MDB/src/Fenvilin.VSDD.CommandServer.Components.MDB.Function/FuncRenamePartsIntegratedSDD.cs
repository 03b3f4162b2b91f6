/*
 * Renames every Integrated SDD component whose parts name matches sddPartsName to newPartsName.
 * GetElementPathsIntegratedSDDWithoutRelated turns the matching rows into full element paths by
 * joining each row's name and type onto its parent's path. RenamePartsIntegratedSDD then renames
 * each path through FuncRenameComponent and keeps the element's type suffix. No duplicate check
 * happens here; FuncVerifyRenamePartsIntegratedSDD performs that check on its own.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Data;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Rename parts in Integrated SDD.
    /// </summary>
    public class FuncRenamePartsIntegratedSDD : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncRenamePartsIntegratedSDD(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Rename the specified parts in the Integrated SDD.
        /// </summary>
        /// <param name="commandContext">Command context</param>
        /// <param name="sddPartsName">Parts name to rename</param>
        /// <param name="newPartsName">New parts name</param>
        /// <param name="computerName">Computer name</param>
        /// <param name="userName">User name</param>
        /// <param name="applicationName">Application name</param>
        /// <returns>Always true</returns>
        public bool RenamePartsIntegratedSDD(
            CommandContext commandContext
            , String sddPartsName
            , String newPartsName
            , String computerName
            , String userName
            , String applicationName)
        {
            //Extract path components
            List<string> elementPaths = this.GetElementPathsIntegratedSDDWithoutRelated(sddPartsName);

            //Execute renameComponent for path components
            FuncRenameComponent fRenameComponent = new FuncRenameComponent(this.FuncData);

            foreach (string elementPath in elementPaths)
            {
                // The key has a null handle and carries only the path built below.
                IEntityKey key = new EntityKey(null, elementPath);
                string type = vSDDPath.GetElementType(elementPath);
                // The type is kept and only the name changes. For a path whose element type is T,
                // the new name is newPartsName, then TypeSeparatorChar, then T.
                string newPath = newPartsName + vSDDPath.TypeSeparatorChar + type;
                fRenameComponent.RenameComponent(null, key, newPath, computerName, userName, applicationName, true);
            }
            // There is no path that returns false: the method returns true once every path has
            // been passed to RenameComponent.
            return true;
        }

        /// <summary>
        /// Passes false as the second argument to SelectTargetPartsIntegratedSDD and builds each
        /// path from the row's current Name and Type.
        /// </summary>
        private List<string> GetElementPathsIntegratedSDDWithoutRelated(string sddPartsName)
        {
            List<string> elementPaths = new List<string>();
            // Maps parent ID to parent path, so each parent is looked up once even when many
            // matching rows share it.
            Dictionary<string, string> parentPathTable = new Dictionary<string, string>();
            IDbComponent componentHandling = this.DBManager.GetServerHandlingComponent();
            IDbFolder folderHandling = this.DBManager.GetServerHandlingFolder();

            using (var componentReader = componentHandling.SelectTargetPartsIntegratedSDD(sddPartsName, false))
            {
                while (componentReader.Read())
                {
                    string componentID = componentReader.GetString("ComponentID");
                    string parentID = componentReader.GetString("ParentID");
                    string name = componentReader.GetString("Name");
                    string type = componentReader.GetString("Type");

                    if (parentPathTable.ContainsKey(parentID) == false)
                    {
                        // A parent ID ending in 'c' is resolved as a component path and any other
                        // as a folder path; ParentID must be non-empty for this index.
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

                    // Example: parent path P, Name N and Type T give vSDDPath.Combine(P, N +
                    // TypeSeparatorChar + T).
                    var elementPath = vSDDPath.Combine(parentPath, name + vSDDPath.TypeSeparatorChar + type);
                    elementPaths.Add(elementPath);
                }
            }

            return elementPaths;
        }



    }
}
