/*
 * Exports the MDB tables from SQL Server with the external bcp tool and loads them back with bulk
 * inserts. Backup reads all table names through the BackupRestore server handling. It writes one
 * bcp format file per table, then exports each table to CSV files in a components folder, a
 * parameters folder or both, depending on the service type flags given to the constructor.
 * RestoreSqlserver takes the table list from the format files a backup left behind, truncates each
 * table and bulk-loads the matching CSV from a folder the caller names. The remaining public
 * methods pass single operations to the same server handling object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Functional Model
    /// Involved in modeling the functional and/or data semantics
    /// Encapsulate and protect the business logic object
    /// </summary>
    public class FuncBackupRestore : BaseFunction
    {
        //************************************************************
        // Class field variables
        //************************************************************

        // ログ出力のFasadeクラスのインスタンス取得
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool isDebug;

        //************************************************************
        // Instance field variables
        //************************************************************

        Fenvilin.VSDD.Components.ServiceType _servicetype;

        //************************************************************
        // Methods
        //************************************************************

        /// <summary>
        /// Constructor
        /// </summary>
        public FuncBackupRestore(FuncData funcData, Fenvilin.VSDD.Components.ServiceType servicetype)
            : base(funcData)
        {
            // The flags stored here are read by Backup, by both CSV helpers and by _databeseName.
            // Together they decide which CSV sets are written and which database the format files
            // describe.
            _servicetype = servicetype;
        }

        #region Backup

        /// <summary>
        /// Backup
        /// </summary>
        public void Backup()
        {
            #region 疏通

            logger.Debug("before Backup");

            #endregion
            // A failure in any step is logged and rethrown to the caller, and the finally block
            // writes the exit log line in both cases.
            try
            {
                //-------------
                // Get All Tables
                //-------------
                IDbBackupRestore svrHandling = (IDbBackupRestore)DBManager.GetServerHandling("BackupRestore");
                List<string> tableNames = new List<string>();
                // The same table list drives the format step and both CSV steps. The format files
                // must be written first, because every bcp out call below points its -f option at
                // <table>.fmt in the format folder.
                tableNames = svrHandling.GetAllTableName();

                //-------------
                // create fmt   
                //-------------
                // SqlServer
                createSqlServerFormat(tableNames);

                var svtype = _servicetype;
                // No flags set means both CSV sets. The helpers below test the _servicetype field,
                // not this local copy. With None, both guards pass and both folders are written.
                // With Components alone, only the components helper is called and it runs. With
                // Parameters alone, only the parameters helper is called and it runs. With both
                // flags on the field, both are called and each returns at its own guard.
                if (svtype == ServiceType.None)
                {
                    svtype = ServiceType.Components | ServiceType.Parameters;
                }

                //-------------
                // create csv
                //-------------
                // SqlServer
                if (0 < ( svtype & ServiceType.Components ))
                {
                    createComponentsCsv(tableNames);
                }

                //-------------
                // create csv
                //-------------
                // SqlServer
                if (0 < ( svtype & ServiceType.Parameters ))
                {
                    createParametersCsv(tableNames);
                }

            }
            catch (Exception ex)
            {
                #region 疏通

                logger.Error(ex.Message);

                #endregion

                throw ex;
            }
            finally
            {

                #region 疏通
                logger.Debug("After Backup");
                #endregion
            }
        }

        /// <summary>
        /// Exports every listed table of the vSDD database into the components CSV folder, one bcp
        /// process at a time. It returns without touching the folder when the Parameters flag is
        /// set on the field.
        /// </summary>
        private void createComponentsCsv(List<string> tableNames)
        {
            if (0 < ( _servicetype & ServiceType.Parameters ))
            {
                return;
            }

            //-------------
            // create CSV Folder In SqlServer
            //-------------
            if (Directory.Exists(ComponentsConst.OutputFolderToBackupCsvPathComponents))
            {
                // The folder is deleted recursively and then recreated. CSV files from an earlier
                // backup, including ones for tables that no longer exist, are gone before the
                // export starts.
                Directory.Delete(ComponentsConst.OutputFolderToBackupCsvPathComponents, true);
            }
            Directory.CreateDirectory(ComponentsConst.OutputFolderToBackupCsvPathComponents);

            // When the lookup yields no path, the bare command name is used instead. Because
            // UseShellExecute is off, the system resolves that name on its search path.
            string bcpPath = SqlServerClientUtil.GetFullPathBcp();
            logger.InfoFormat("bcp command path[{0}]", bcpPath);
            // One Process instance is reused for all tables, with its StartInfo set again on each
            // pass. WaitForExit makes the exports run strictly one after another.
            using ( Process process = new Process() )
            {
                foreach ( string tableName in tableNames )
                {

                    if ( !string.IsNullOrEmpty(bcpPath) )
                    {
                        process.StartInfo.FileName = bcpPath;
                    }
                    else
                    {
                        process.StartInfo.FileName = "bcp";
                    }

                    // bcp out writes the table's rows to <table>.csv using the layout in
                    // <table>.fmt. Every value goes through quoteArgument, so paths with spaces
                    // and the password each stay a single argument.
                    string arg = "{0} out {1} -f {2} -S {3} -U {4} -P {5}";
                    arg = string.Format(
                        arg,
                        quoteArgument(DBManager.vSDDDBName + ".dbo." + tableName),
                        quoteArgument(ComponentsConst.OutputFolderToBackupCsvPathComponents + "\\" + tableName + ".csv"),
                        quoteArgument(ComponentsConst.OutputFolderToBackupFormatPath + "\\" + tableName + ".fmt"),
                        quoteArgument(DBManager.SqlServerName),
                        quoteArgument(DBManager.SqlServerUser),
                        quoteArgument(DBManager.SqlServerPass)

                    );
                    // Only the logged copy has the password masked; the unmasked string is what
                    // the process receives.
                    logger.Debug("bcp command for CSV : bcp " + maskPassword(arg));

                    process.StartInfo.Arguments = arg;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    process.WaitForExit();
                    // Refresh discards the cached process information before the same object
                    // starts the next table.
                    process.Refresh();
                }
            }
        }

        /// <summary>
        /// Does the same export as createComponentsCsv, but reads from the parameters database and
        /// writes into the parameters CSV folder. It returns early when the Components flag is set
        /// on the field.
        /// </summary>
        private void createParametersCsv(List<string> tableNames)
        {
            if (0 < ( _servicetype & ServiceType.Components ))
            {
                return;
            }
            //-------------
            // create CSV Folder In SqlServer
            //-------------
            if (Directory.Exists(ComponentsConst.OutputFolderToBackupCsvPathParameters))
            {
                // Recreating the folder removes parameter CSV files left by any earlier backup.
                Directory.Delete(ComponentsConst.OutputFolderToBackupCsvPathParameters, true);
            }
            Directory.CreateDirectory(ComponentsConst.OutputFolderToBackupCsvPathParameters);

            string bcpPath = SqlServerClientUtil.GetFullPathBcp();
            logger.InfoFormat("bcp command path[{0}]", bcpPath);
            using ( Process process = new Process() )
            {
                foreach ( string tableName in tableNames )
                {

                    if ( !string.IsNullOrEmpty(bcpPath) )
                    {
                        process.StartInfo.FileName = bcpPath;
                    }
                    else
                    {
                        process.StartInfo.FileName = "bcp";
                    }

                    string arg = "{0} out {1} -f {2} -S {3} -U {4} -P {5}";
                    arg = string.Format(
                        arg,
                        quoteArgument(DBManager.PARAMDBName + ".dbo." + tableName),
                        quoteArgument(ComponentsConst.OutputFolderToBackupCsvPathParameters + "\\" + tableName + ".csv"),
                        quoteArgument(ComponentsConst.OutputFolderToBackupFormatPath + "\\" + tableName + ".fmt"),
                        quoteArgument(DBManager.SqlServerName),
                        quoteArgument(DBManager.SqlServerUser),
                        quoteArgument(DBManager.SqlServerPass)

                    );
                    logger.Debug("bcp command for CSV : bcp " + maskPassword(arg));

                    process.StartInfo.Arguments = arg;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    process.WaitForExit();
                    process.Refresh();
                }
            }
        }

        /// <summary>
        /// Writes one bcp format file per table, describing the database chosen by _databeseName.
        /// RestoreSqlserver later lists this folder to decide which tables to reload.
        /// </summary>
        private void createSqlServerFormat(List<string> tableNames)
        {
            //-------------
            // create fmt Folder In SqlServer
            //-------------
            if (Directory.Exists(ComponentsConst.OutputFolderToBackupFormatPath))
            {
                // Recreating the folder drops format files from earlier runs, so a later restore
                // sees only the tables of this backup.
                Directory.Delete(ComponentsConst.OutputFolderToBackupFormatPath, true);
            }
            Directory.CreateDirectory(ComponentsConst.OutputFolderToBackupFormatPath);


            string bcpPath = SqlServerClientUtil.GetFullPathBcp();
            logger.InfoFormat("bcp command path[{0}]", bcpPath);
            using ( Process process = new Process() )
            {
                foreach ( string tableName in tableNames )
                {
                    if ( !string.IsNullOrEmpty(bcpPath) )
                    {
                        process.StartInfo.FileName = bcpPath;
                    }
                    else
                    {
                        process.StartInfo.FileName = "bcp";
                    }

                    // format null makes bcp write a format file instead of copying data. -w
                    // selects Unicode character format, and -t and -r set the field and row
                    // terminators recorded in the file. The CSV exports pick these terminators up
                    // through -f.
                    string arg = "{0} format null -w -t\\\"\\t\\\" -r\\\"\\n -f {1} -S {2} -U {3} -P {4}";
                    arg = string.Format(
                        arg,
                        quoteArgument(_databeseName + ".dbo." + tableName),
                        quoteArgument(ComponentsConst.OutputFolderToBackupFormatPath + "\\" + tableName + ".fmt"),
                        quoteArgument(DBManager.SqlServerName),
                        quoteArgument(DBManager.SqlServerUser),
                        quoteArgument(DBManager.SqlServerPass)
                    );
                    logger.Debug("bcp command for format : bcp " + maskPassword(arg));

                    process.StartInfo.Arguments = arg;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    process.WaitForExit();
                    process.Refresh();
                }
            }

        }

        /// <summary>
        /// コマンドライン引数として1つの値を引用符で囲む
        /// </summary>
        private static string quoteArgument(string value)
        {
            // A null value is treated like an empty one and yields a pair of quotes with nothing
            // between them.
            if (value == null)
            {
                value = "";
            }

            // Applies the Windows command-line quoting rules. Backslashes are counted instead of
            // copied straight away. When a quote follows, they are written doubled plus one; when
            // they end the value, they are doubled; otherwise they are written unchanged. For
            // example, C:\dir\ becomes "C:\dir\\", so the closing quote is not escaped.
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // n backslashes before a quote turn into 2n+1: 2n literal ones plus one that
                    // escapes the quote. So x\"y becomes x\\\"y, and a"b becomes a\"b.
                    quoted.Append('\\', backslashes * 2 + 1);
                    quoted.Append('"');
                }
                else
                {
                    quoted.Append('\\', backslashes);
                    quoted.Append(c);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they stay literal and do not escape the closing
            // quote added next.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// ログ出力用にパスワードを伏せる
        /// </summary>
        private string maskPassword(string arg)
        {
            // This works because the command line was built with the same quoteArgument call, so
            // the quoted password appears in it verbatim. Every occurrence is replaced.
            return arg.Replace(quoteArgument(DBManager.SqlServerPass), "\"********\"");
        }

        string _databeseName
        {
            get
            {
                // The vSDD database is used unless the Parameters flag is set on the field; with
                // both flags set, the parameters database is chosen. With None, the format files
                // describe vSDD tables, and the parameters CSV export then reads its layout from
                // those same files.
                string result = DBManager.vSDDDBName;

                if ( 0 < ( _servicetype & ServiceType.Parameters ) )
                {
                    result = DBManager.PARAMDBName;
                }

                return result;
            }
        }

        /// <summary>
        /// Takes the table list from the .fmt files in the backup format folder, not from
        /// restoreCsvPath. A CSV file without a matching format file is ignored.
        /// </summary>
        public void RestoreSqlserver(string restoreCsvPath)
        {
            string[] fmts = Directory.GetFiles(ComponentsConst.OutputFolderToBackupFormatPath, "*.fmt");
            IDbBackupRestore svrHandling = (IDbBackupRestore)DBManager.GetServerHandling("BackupRestore");

            foreach ( string fmt in fmts )
            {
                // 削除.
                string tableName = Path.GetFileNameWithoutExtension(fmt);
                Hashtable truncateParam = new Hashtable();
                truncateParam.Add("@TableName", tableName);
                // Each table is truncated before its CSV is checked, so a table whose CSV is
                // missing or zero bytes long ends up empty. ComponentLock, matched without regard
                // to case, is emptied but never reloaded.
                svrHandling.Truncate(truncateParam);

                // ComponentLockは復元の対象外.
                if ( String.Compare(tableName, "ComponentLock", true) != 0 )
                {
                    // csvファイルが存在する場合.
                    string csvFileName = tableName + ".csv";
                    // csvファイル
                    string csvFilePath = Path.Combine(restoreCsvPath, csvFileName);
                    if ( File.Exists(csvFilePath) )
                    {
                        FileInfo fi = new FileInfo(csvFilePath);

                        logger.DebugFormat("csvFilePath = {0}", csvFilePath);
                        // A zero-byte CSV skips only the bulk insert; the truncation above has
                        // already taken effect.
                        if ( fi.Length == 0 )
                        {
                            logger.Debug("fi.Length = 0" );
                            // ファイルのサイズが0byte場合は、当該テーブルのcsv取り込みはSkip対象とする
                            continue;
                        }
                        logger.DebugFormat("fi.Length = {0}" , fi.Length.ToString());

                        string fmtFileName = tableName + ".fmt";
                        // fmtファイル
                        string fmtFilePath = Path.Combine(ComponentsConst.OutputFolderToBackupFormatPath, fmtFileName);
                        // The restore CSV is paired with the format file of the same name from the
                        // backup format folder. The CSV must therefore follow the layout that
                        // createSqlServerFormat wrote.
                        Hashtable bulkInsertParam = new Hashtable();
                        bulkInsertParam.Add("@TableName", tableName);
                        bulkInsertParam.Add("@BackupCSV", csvFilePath);
                        bulkInsertParam.Add("@BaseFormat", fmtFilePath);
                        svrHandling.BulkInsert(bulkInsertParam);
                    }
                }
            }
        }

        /// <summary>
        /// Empties only the ComponentLock table and returns the value that Truncate reports.
        /// </summary>
        public int DeleteLockSQLServer()
        {
            logger.Info("DeleteLockSQLServer start");
            IDbBackupRestore svrHandling = (IDbBackupRestore)DBManager.GetServerHandling("BackupRestore");
            Hashtable param = new Hashtable();
            param.Add("@TableName", "ComponentLock");
            int ret = svrHandling.Truncate(param);
            logger.Info("DeleteLockSQLServer end");
            return ret;
        }

        public int UpdateNullToEmpty()
        {
            IDbBackupRestore svrHandling = (IDbBackupRestore)DBManager.GetServerHandling("BackupRestore");
            return svrHandling.UpdateNullToEmpty();

        }
        public void UpdateBendingFolder()
        {
            IDbBackupRestore svrHandling = (IDbBackupRestore)DBManager.GetServerHandling("BackupRestore");
            svrHandling.UpdateBendingFolder();
        }
        #endregion // Backup
    }
}
//end of file
