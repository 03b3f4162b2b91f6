/*
 * Exercises DBManager directly, outside the service: which folder and component handlers it
 * builds, and how folder rows written through its IDbFolder behave under Commit and RollBack. Each
 * database test opens with Connection, writes through the handler, and ends the transaction with
 * Commit or RollBack. It reconnects before further reads and calls DisConnection in finally.
 * Folder names come from Vsdd.NewName, so committed rows from earlier runs do not clash.
 */
using System.Collections;
using System.Data.SqlClient;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling;
using Microsoft.Win32;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// DBManager: レジストリの DbTypeName によるハンドラの選択と、SQL Server (の代替) でのフォルダの登録・読み出し・ロールバック
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Each test builds its own manager with the same arguments. A manager built after the
        /// registry value changes yields the Mdb handlers, which is why
        /// HandlersFollowTheRegistryServerType constructs a new one.
        /// </summary>
        private static DBManager NewDBManager()
        {
            return new DBManager(1, typeof(DBManager).Assembly);
        }

        /// <summary>
        /// Builds the '@'-keyed table passed to both CreateFolder and CreateFolderPaths. An empty
        /// parentId puts the folder at the top level, the type is fixed to FOLDER and the comment
        /// is empty.
        /// </summary>
        private static Hashtable FolderKeys(string id, string parentId, string name)
        {
            return new Hashtable { { "@newFolderId", id }, { "@parentId", parentId }, { "@folderName", name }, { "@folderType", "FOLDER" }, { "@comment", "" } };
        }

        [Fact]
        public void HandlersFollowTheRegistryServerType()
        {
            // SQL Server is expected as the starting value, and the finally block restores it.
            Assert.IsType<SqlServerFolder>(NewDBManager().GetServerHandlingFolder());
            // Opened writable under HKLM so DbTypeName can be switched, which needs write access
            // to that key.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FENVILIN\VSDD Service", true);
            try
            {
                key.SetValue("DbTypeName", "Mdb");
                DBManager mdb = NewDBManager();
                Assert.IsType<MdbFolder>(mdb.GetServerHandlingFolder());
                Assert.IsType<MdbComponent>(mdb.GetServerHandlingComponent());
            }
            finally
            {
                // Resets to SqlServer rather than to a previously read value, so later managers
                // get SQL Server handlers again.
                key.SetValue("DbTypeName", "SqlServer");
            }
        }

        [Fact]
        public void FolderRowsReadBackAsPaths()
        {
            DBManager db = NewDBManager();
            db.Connection();
            try
            {
                IDbFolder folders = db.GetServerHandlingFolder();
                string parent = Vsdd.NewName("db"), child = Vsdd.NewName("sub");
                string parentId = ComponentsUtil.CreateFolderId(), childId = ComponentsUtil.CreateFolderId();
                folders.CreateFolder(FolderKeys(parentId, "", parent));
                // Both rows are written for each folder, parent before child, since the child's
                // parentId refers to the parent.
                folders.CreateFolderPaths(FolderKeys(parentId, "", parent));
                folders.CreateFolder(FolderKeys(childId, parentId, child));
                folders.CreateFolderPaths(FolderKeys(childId, parentId, child));
                // Commit keeps the rows, and the manager is reconnected before the lookups, the
                // same pattern used after RollBack below.
                db.Commit();
                db.Connection();

                // The path lookup joins names with a backslash, so parent\child maps back to
                // childId, and the reverse lookup returns that same string.
                Assert.Equal(childId, folders.FindFolderId(parent + @"\" + child));
                Assert.Equal(parent + @"\" + child, folders.FindFolderPath(childId));
            }
            finally
            {
                db.DisConnection();
            }
        }

        [Fact]
        public void RollBackLeavesNothingAndDuplicateKeysFail()
        {
            DBManager db = NewDBManager();
            db.Connection();
            try
            {
                IDbFolder folders = db.GetServerHandlingFolder();
                string name = Vsdd.NewName("rb"), id = ComponentsUtil.CreateFolderId();
                folders.CreateFolder(FolderKeys(id, "", name));
                folders.CreateFolderPaths(FolderKeys(id, "", name));
                // The uncommitted row is already visible inside the same transaction.
                Assert.Equal(id, folders.FindFolderId(name));
                db.RollBack();
                db.Connection();
                // After RollBack and a new connection, the lookup returns null or empty, so the
                // row did not survive.
                Assert.True(string.IsNullOrEmpty(folders.FindFolderId(name)));

                folders.CreateFolder(FolderKeys(id, "", name));
                // Only CreateFolder is repeated with the same id. The second insert must fail with
                // SQL Server error 2627, its key violation number.
                SqlException error = Assert.Throws<SqlException>(() => folders.CreateFolder(FolderKeys(id, "", name)));
                Assert.Equal(2627, error.Number);
                // Undoes the first insert so this id leaves no row behind.
                db.RollBack();
            }
            finally
            {
                db.DisConnection();
            }
        }
    }
}
