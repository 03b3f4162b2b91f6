/*
 * Builds SQL text for an MDB database and runs it through the held MdbAccessor, handing back
 * readers or a lock status code. Queries either go through DBHandlingUtil.SqlMake with a
 * Hashtable, or pass named parameters to Select as a dictionary. Every query uses _accessor, which
 * is set by the constructor or by the Accessor setter. The lock check reads ComponentLock rows
 * reached through folder and component paths, and stops at the first row held by someone else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Paths;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    public class MdbCommon : IDbCommon
    {
        #region IDbHandling_Member

        private MdbAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The cast throws InvalidCastException for any IDbAccessor that is not an MdbAccessor.
            set { _accessor = (MdbAccessor)value; }
        }

        #endregion
        public MdbCommon(MdbAccessor accessor)
        {
            _accessor = accessor;
        }

        #region IDbCommon_Member
        public VSDDDataReader fillComponentWithMachineNamesCsv(Hashtable selKey)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT ")
                .AppendLine("   DISTINCT Components.ComponentID AS ComponentID, Components.Type AS ComponentsType, ")
                .AppendLine("   Documents.Type AS DocumentsType, Components.MachineName AS AttributeValue ")
                .AppendLine("FROM Components, Documents ")
                .AppendLine("WHERE Documents.Type IN ('21000', '22000', '23000', '21020', '24020', '24030', '24050','25000')  ")
                .AppendLine("AND (Components.Type = 'SHEET' OR Components.Type LIKE 'BEND%' OR Components.Type LIKE 'SDDBEND%' OR Components.Type = 'PANEL-B' OR Components.Type = 'TUBEPROC') ")
                .AppendLine("AND Components.ComponentID = Documents.OwnerID ")
                .AppendLine("AND Components.ComponentID IN ([@strIds]) ");

            // The text still holds the [@strIds] placeholder, and SqlMake gets it together with
            // selKey; only SqlMake's result is run.
            String strSql = sb.ToString();

            strSql = DBHandlingUtil.SqlMake(strSql, selKey);

            return _accessor.Select(strSql);
        }



        public int LoadLockStatusInFolderTree(IEntityKey folderKey,
        string computerName, string userName, string applicationName)
        {
            // A key whose Handle and Path are both null or empty counts as the root, and the query
            // then has no NodeID filter, so it reads locks from every folder.
            bool rootFolder = false;
            // Is root folder ?
            if (string.IsNullOrEmpty(folderKey.Handle) &&
                string.IsNullOrEmpty(folderKey.Path))
            {
                rootFolder = true;
            }

            // Get component LOCK status, under the folder and its
            // subfolders.
            Dictionary<string, object> selKey = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder();

            sb.Append(@"
SELECT
CL.ComponentID, CL.ComputerName, CL.UserName, CL.ApplicationName
FROM
FolderPaths fp, Components c, ComponentPaths cp, ComponentLock CL
WHERE");
            // This check and the one that adds @folderId must agree, or the query gets a parameter
            // without a value, or a value without a parameter.
            if (!rootFolder)
            {
                sb.Append(@"
fp.NodeID=@folderId
and");
            }

            sb.Append(@"
fp.LeafID=c.ParentID
and
c.ComponentID=cp.NodeID
and
cp.LeafID=CL.ComponentID
");
            if (!rootFolder)
            {
                selKey.Add("@folderId", Folder.GetRealId(folderKey.Handle));
            }

            String strSql = sb.ToString();

            // This is returned when no lock rows are found.
            int dlRet = ComponentLockStatus.LockParentAndChild;

            using (VSDDDataReader rdr = _accessor.Select(strSql, selKey))
            {
                // Obtain LOCK status of all components under the folder.
                while (rdr.Read())
                {
                    // The casts expect all four columns to be strings, so a DBNull value throws
                    // InvalidCastException.
                    string id = (string)rdr.GetValue(0);
                    string cn = (string)rdr.GetValue(1);
                    string un = (string)rdr.GetValue(2);
                    string an = (string)rdr.GetValue(3);

                    // Own lock.
                    if (string.Compare(computerName, cn, true) == 0
                        && string.Compare(userName, un, true) == 0
                        && string.Compare(applicationName, an, true) == 0)
                    {
                        // The computer, user and application names are compared without regard to
                        // case, and all three must match. For example, rows (own, own) give
                        // Unlock. Rows (own, other) set Unlock on the first row, then UnknownError
                        // on the second, and the loop breaks.
                        dlRet = ComponentLockStatus.Unlock;
                    }
                    // If other's LOCK is found, done because download cannot
                    // be done anyway.
                    else
                    {
                        dlRet = ComponentLockStatus.UnknownError;
                        break;
                    }
                }
                return dlRet;
            }

        }
        #endregion



        /// <summary>
        /// Selects all schedules.
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader GetAllSchedules()
        {

            // Only SCH components that have documents of the three listed types are returned.
            string strSql =
               @"SELECT Components.ComponentID AS ComponentID, Components.Type AS ComponentsType,
                    Documents.Name AS DocumentsName, Documents.Type AS DocumentsType 
                       FROM Components, Documents
                       WHERE Documents.Type IN ('21100', '22100', '23100') 
                       AND Components.Type = 'SCH'
                       AND Components.ComponentID = Documents.OwnerID";

            return _accessor.Select(strSql);
        }

        public VSDDDataReader CompareValue(string strA, string strB)
        {
            string strSql =
    @"
SELECT IIF(@strA=@strB,0,1) AS Compare
";
            Dictionary<string, object> selKey = new Dictionary<string, object>() { { "@strA", strA }, { "@strB", strB } };

            return _accessor.Select(strSql, selKey);

        }

    }
}
