/*
 * Converts the Access MDB files found in a folder into tab-separated UTF-16 text files laid out
 * for SQL Server bulk loading. For each MDB that the service type selects, three steps run in
 * order. createSchemaSeparateTab writes schema.ini and exports each table named by the
 * backup/restore handler to {table}.csv. analysisSchemaIni parses column types from the first
 * processed MDB's schema.ini. changeMdbCsvToSqlServerCsv then rewrites each file in place: it
 * reformats dates and decimal commas, quotes fields and reorders three PartProcessing columns. A
 * finished components or parameters folder is moved to a fixed destination, and a finally block
 * deletes the MdbToCsv working tree. MdbCsvToSqlServerCsv and MdbCsvToSqlServerCsvDiff share this
 * path and differ only in which folders they move and where.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Commons;
using log4net;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncRestoreMdbToSqlServer : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        bool isDebug = false;

        // Sourceはcomponentsとparameters MDBなので、reverseの場合は、Targetはcomponentsl / parametersに分ける必要がある
        private ServiceType _serviceType;

        private const string csvFolderMdb = @"CsvMdb";
        private const string csvFolderSqlServer = "CsvSqlServer";
        private const string schemaName = @"schema.ini";
        private string tmpFolder
        {
            // Root of all intermediate output: a work folder C:\w gives C:\w\MdbToCsv. Both public
            // conversions delete this tree recursively in their finally blocks.
            get { return Path.Combine(_pathWorkFolder, @"MdbToCsv"); }
        }
        private string csvFolderMdbPath
        {
            // Prefix for the per-MDB export folders. Callers append the MDB file name directly, so
            // C:\w gives C:\w\MdbToCsv\CsvMdb, and components.mdb exports to
            // C:\w\MdbToCsv\CsvMdbcomponents.
            get { return Path.Combine(tmpFolder, csvFolderMdb); }
        }
        private string csvFolderSqlServerPath
        {
            get { return Path.Combine(tmpFolder, csvFolderSqlServer); }
        }

        private const string FormatCSVDelimited = @"Format=CSVDelimited";
        private const string FormatTabDelimited = @"Format=TabDelimited";

        /// <summary>
        /// Text-driver export statement: {0} is the target folder and {1} the table name. SELECT
        /// INTO creates {1}.csv there with no header row and Unicode characters, and the schema.ini
        /// written beside it governs the field layout. Example: folder X and table Part give SELECT
        /// * INTO [Text;database=X;HDR=NO;FMT=Delimited;CharacterSet=Unicode;].[Part.csv] FROM
        /// Part.
        /// </summary>
        private const string queryOutputCsvBase = @"SELECT * INTO [Text;database={0};HDR=NO;FMT=Delimited;CharacterSet=Unicode;]" +
                                                   ".[{1}.csv] FROM {1}";

        private string _pathWorkFolder = String.Empty;
        private string _pathMdbFolder = String.Empty;

        /// <summary>
        /// pathMdbFolder is scanned for *.mdb files. workFolder must already exist and holds the
        /// MdbToCsv tree. serviceType selects which of components.mdb and parameters.mdb are
        /// converted.
        /// </summary>
        public FuncRestoreMdbToSqlServer(FuncData funcData
            , string pathMdbFolder, string workFolder, ServiceType serviceType)
            : base(funcData)
        {
            this._pathMdbFolder = pathMdbFolder;
            this._pathWorkFolder = workFolder;
            this._serviceType = serviceType;
        }

        /// <summary>
        /// Mdbファイルを改行、カンマ区切りのCSVファイルに変換し、
        /// SQLServerのBulkInsert対象形式に変更
        /// </summary>
        public void MdbCsvToSqlServerCsv()
        {
            // The finally block tries to delete the MdbToCsv tree on success and on failure alike,
            // including when the precondition checks below throw.
            try
            {
                logger.Debug("Before MdbCsvToSqlServerCsv");
                //MdbをCSVにexport
                string[] mdbFiles = Directory.GetFiles(this._pathMdbFolder, "*.mdb");
                
                // 指定Mdbファイル存在チェック
                if (mdbFiles.Length == 0)
                {
                    // Both precondition failures log and then throw a bare Exception, so the
                    // reason is visible only in the log.
                    logger.Error("MDB file to be restored does not exist");
                    throw new Exception();
                }

                // 指定CSV格納フォルダ存在チェック
                if (!Directory.Exists(this._pathWorkFolder))
                {
                    logger.Error("Working folder that is specified does not exist");
                    throw new Exception();
                }

                // The table list comes from the server-side backup/restore handler, not from the
                // MDB, so every MDB is exported with the same set of table names.
                IDbBackupRestore backupRestore = (IDbBackupRestore)DBManager.GetServerHandling("BackupRestore");
                List<string> tables = new List<string>();
                tables = backupRestore.GetAllTableName();

                // Column types and PartProcessing positions are parsed once, from the first MDB
                // that passes the service-type filter, and are then reused for every later MDB.
                bool isGetFieldType = false;
                Dictionary<string, Dictionary<int, string>> fielfTypes = null;
                Dictionary<string, int> ppInfo = null;

                var serType = _serviceType;
                // ServiceType.NONEのままだと全てfalseになるので、その場合は、Fullに設定しCSVファイルを作成する
                if( serType == ServiceType.NONE )
                {
                    serType = ServiceType.FULL;
                }

                foreach( var mdb in mdbFiles)
                {
                    var fileName = Path.GetFileNameWithoutExtension(mdb);

                    var pathCsvFolderMdb = $@"{this.csvFolderMdbPath}{fileName}";
                    var pathSchema = Path.Combine(pathCsvFolderMdb, schemaName);

                    // リストアがで1MDBで済むようになったら、不要
                    var mdbFilePath = Path.Combine(this._pathMdbFolder, mdb);

                    // ServiceType is tested as a bit flag, and the file-name match ignores case.
                    // Example: with serType set to PARAMETERS only, components.mdb fails the
                    // COMPONENTS test and is skipped, while parameters.mdb goes on. An MDB with
                    // any other name passes both checks and is converted.
                    if( string.Compare(fileName, "components", true) == 0 && ((serType & ServiceType.COMPONENTS) != ServiceType.COMPONENTS) )
                    {
                        continue;
                    }
                    else if( string.Compare(fileName, "parameters", true) == 0 && ((serType & ServiceType.PARAMETERS) != ServiceType.PARAMETERS) )
                    {
                        continue;
                    }

                    // Exports every listed table of this MDB into pathCsvFolderMdb, next to the
                    // schema.ini at pathSchema.
                    createSchemaSeparateTab(mdbFilePath, tables, pathCsvFolderMdb, pathSchema);

                    if ( ! isGetFieldType )
                    {
                        fielfTypes = new Dictionary<string, Dictionary<int, string>>();
                        ppInfo = new Dictionary<string, int>();
                        // analysisSchemaIni builds its own dictionaries for the out parameters, so
                        // the ones allocated just above are replaced.
                        analysisSchemaIni(Path.Combine(pathCsvFolderMdb, schemaName), out fielfTypes, out ppInfo);
                        isGetFieldType = true;
                    }

                    // Rewrites, in place inside pathCsvFolderMdb, every table file that has column
                    // entries in the parsed schema.
                    changeMdbCsvToSqlServerCsv(fielfTypes, pathCsvFolderMdb, ppInfo);

                    if( string.Compare(fileName, "components", true) == 0 )
                    {
                        // Directory.Move throws if the destination already exists, so output from
                        // an earlier restore must be gone first. Folders for MDBs with other names
                        // are not moved and are removed with the working tree in the finally
                        // block.
                        Directory.Move(pathCsvFolderMdb, ComponentsConst.OutputFolderToRestoreCsvPathComponents);
                    }
                    if( string.Compare(fileName, "parameters", true) == 0 )
                    {
                        Directory.Move(pathCsvFolderMdb, ComponentsConst.OutputFolderToRestoreCsvPathParameters);
                    }
                }

                return;
            }
            finally 
            { 
                // Recursive delete of the whole MdbToCsv tree, including any per-MDB folder that
                // was not moved out.
                var di = new DirectoryInfo(this.tmpFolder);
                di.Delete(true);
                logger.Debug("After MdbCsvToSqlServerCsv");
            }
        }

        /// <summary>
        /// Mdbファイルを改行、カンマ区切りのCSVファイルに変換し、
        /// SQLServerのBulkInsert対象形式に変更 差分コンポーネントのみ
        /// </summary>
        public void MdbCsvToSqlServerCsvDiff()
        {
            // Same flow as MdbCsvToSqlServerCsv, including the service-type filter and the single
            // schema parse. Only components output is kept, moved to the diff destination, so
            // parameters output is converted and then deleted in the finally block.
            try
            {
                logger.Debug("Before MdbCsvToSqlServerCsv");
                //MdbをCSVにexport
                string[] mdbFiles = Directory.GetFiles(this._pathMdbFolder, "*.mdb");

                // 指定Mdbファイル存在チェック
                if (mdbFiles.Length == 0)
                {
                    logger.Error("MDB file to be restored does not exist");
                    throw new Exception();
                }

                // 指定CSV格納フォルダ存在チェック
                if (!Directory.Exists(this._pathWorkFolder))
                {
                    logger.Error("Working folder that is specified does not exist");
                    throw new Exception();
                }

                IDbBackupRestore backupRestore = (IDbBackupRestore)DBManager.GetServerHandling("BackupRestore");
                List<string> tables = new List<string>();
                tables = backupRestore.GetAllTableName();

                bool isGetFieldType = false;
                Dictionary<string, Dictionary<int, string>> fielfTypes = null;
                Dictionary<string, int> ppInfo = null;

                var serType = _serviceType;
                // ServiceType.NONEのままだと全てfalseになるので、その場合は、Fullに設定しCSVファイルを作成する
                if( serType == ServiceType.NONE )
                {
                    serType = ServiceType.FULL;
                }

                foreach( var mdb in mdbFiles)
                {
                    var fileName = Path.GetFileNameWithoutExtension(mdb);

                    var pathCsvFolderMdb = $@"{this.csvFolderMdbPath}{fileName}";
                    var pathSchema = Path.Combine(pathCsvFolderMdb, schemaName);

                    // リストアがで1MDBで済むようになったら、不要
                    var mdbFilePath = Path.Combine(this._pathMdbFolder, mdb);

                    if( string.Compare(fileName, "components", true) == 0 && ((serType & ServiceType.COMPONENTS) != ServiceType.COMPONENTS) )
                    {
                        continue;
                    }
                    else if( string.Compare(fileName, "parameters", true) == 0 && ((serType & ServiceType.PARAMETERS) != ServiceType.PARAMETERS) )
                    {
                        continue;
                    }

                    createSchemaSeparateTab(mdbFilePath, tables, pathCsvFolderMdb, pathSchema);

                    if ( ! isGetFieldType )
                    {
                        fielfTypes = new Dictionary<string, Dictionary<int, string>>();
                        ppInfo = new Dictionary<string, int>();
                        analysisSchemaIni(Path.Combine(pathCsvFolderMdb, schemaName), out fielfTypes, out ppInfo);
                        isGetFieldType = true;
                    }

                    changeMdbCsvToSqlServerCsv(fielfTypes, pathCsvFolderMdb, ppInfo);

                    if( string.Compare(fileName, "components", true) == 0 )
                    {
                        // The diff destination is separate from the one MdbCsvToSqlServerCsv uses
                        // for a full restore.
                        Directory.Move(pathCsvFolderMdb, ComponentsConst.OutputFolderToRestoreDiffCsvPathComponents);
                    }
                }

                return;
            }
            finally 
            { 
                var di = new DirectoryInfo(this.tmpFolder);
                di.Delete(true);
                logger.Debug("After MdbCsvToSqlServerCsv");
            }
        }

        /// <summary>
        /// スキーマファイルの作成、作成したスキーマファイルを基にCSVファイルを生成
        /// </summary>
        /// <param name="pathMdb"></param>
        /// <param name="tables"></param>
        /// <param name="pathCsvFolder"></param>
        /// <param name="pathSchema"></param>
        private void createSchemaSeparateTab(string pathMdb, List<string> tables, string pathCsvFolder, string pathSchema)
        {
            pathMdb.Replace(@"\", @"\\");
            // One connection to the MDB serves all the table exports and is closed after the loop.
            MdbAccessor mdbAccessor = new MdbAccessor(pathMdb);
            mdbAccessor.Connection();

            // CSVファイルフォルダが存在しない場合は作成
            if( !Directory.Exists(pathCsvFolder) )
            {
                // The folder must exist before schema.ini is written into it and before the text
                // driver creates the csv files there.
                Directory.CreateDirectory(pathCsvFolder);
            }
            logger.InfoFormat("MdbToCsv output path :{0}", pathCsvFolder);
            // スキーマファイル出力
            OutputSchemaIni.Output(pathCsvFolder);

            // CSVファイル出力、テーブル単位で。
            foreach( string tableName in tables )
            {
                // Each name in tables yields one SELECT INTO statement and one file,
                // {tableName}.csv, in pathCsvFolder.
                var query = string.Format(queryOutputCsvBase, pathCsvFolder, tableName);
                mdbAccessor.Select(query);
            }

            mdbAccessor.DisConnection();
        }

        /// <summary>
        /// スキーマに従って、csvファイル（タブ区切りのみ）の内容を編集する
        /// dateの場合は、フォーマット指定したり
        /// doubleの場合は、localeによって小数点位置が異なる、それを変えたり
        /// </summary>
        /// <param name="tableInfo"></param>
        /// <param name="csvFolderPathMdb"></param>
        private void changeMdbCsvToSqlServerCsv(Dictionary<string, Dictionary<int, string>> tableInfo, string csvFolderPathMdb
            , Dictionary<string, int> ppInfo)
        {
            Console.WriteLine(@"START changeMdbCsvToSqlServerCsv");
            try
            {
                // Only tables that had ColN entries in schema.ini are processed. The key is the
                // file name from the section header without its extension, so it must match the
                // exported file name.
                foreach( var tableName in tableInfo.Keys )
                {
                    Console.WriteLine(@"Table name : " + tableName);
                    var fileName = tableName + @".csv";
                    var pathCsvFileMdb = Path.Combine(csvFolderPathMdb, fileName);

                    List<string> list = new List<string>();
                    StringBuilder builder = new StringBuilder();
                    // The exported files are read as UTF-16, matching CharacterSet=Unicode in the
                    // export, and are split on tabs only.
                    using( var cvsParser = new TextFieldParser(pathCsvFileMdb, Encoding.GetEncoding("Unicode")) )
                    {
                        cvsParser.TextFieldType = FieldType.Delimited;
                        cvsParser.SetDelimiters("\t");

                        while( !cvsParser.EndOfData )
                        {
                            // Each row is processed separately; its converted line is collected in
                            // list before anything is written back.
                            var values = cvsParser.ReadFields();

                            // The loop walks the schema's column map rather than the parsed
                            // fields, so every column index in the schema must exist in each row.
                            foreach( var kvp in tableInfo[tableName] )
                            {
                                // The builder holds one quoted field at a time, so it is reset for
                                // each column.
                                builder.Length = 0; // クリア
                                if( string.Compare(kvp.Value, @"Date") == 0 )
                                {
                                    var fmt = string.Empty;
                                    // DBHandlingUtil.isEnFormat fills in the date format string
                                    // through the ref argument.
                                    DBHandlingUtil.isEnFormat(ref fmt);
                                    logger.Debug(@"Date format : " + fmt);
                                    DateTime dt;
                                    // TryParse reads with the current culture. Values it cannot
                                    // read are left as exported but still get quoted below.
                                    if( DateTime.TryParse(values[kvp.Key], out dt) )
                                    {
                                        logger.Debug(dt.ToString(fmt));
                                        values[kvp.Key] = dt.ToString(fmt);
                                    }
                                }
                                else if( string.Compare(kvp.Value, @"Double", true) == 0 )
                                {
                                    var val = values[kvp.Key];
                                    // Decimal commas become points: 3,75 becomes 3.75.
                                    values[kvp.Key] = val.Replace(',', '.');
                                }

                                // Column 0 gets only a closing quote, and every later column gets
                                // both. Example: fields 1, abc and 2.5 become 1", "abc" and "2.5",
                                // joined by tabs into 1"TAB"abc"TAB"2.5".
                                if( kvp.Key != 0 ) builder.Append(@"""");
                                builder.Append(values[kvp.Key]);
                                builder.Append(@"""");
                                values[kvp.Key] = builder.ToString();
                            }

                            // PartProcessing rows are reordered after quoting, so the moved values
                            // keep their quotes.
                            if( string.Compare(tableName, @"PartProcessing", true) == 0 )
                            {
                                changePartProcessingPosition(ref values, ppInfo);
                            }

                            list.Add(string.Join("\t", values));
                        }
                    }

                    // Writes UTF-16 little-endian without a byte order mark. The source file is
                    // overwritten only after it has been read completely and its parser disposed,
                    // because the converted rows are buffered in list.
                    UnicodeEncoding unicodeEncWithoutBom = new UnicodeEncoding(false, false);
                    using( StreamWriter stream = new StreamWriter(pathCsvFileMdb, false, unicodeEncWithoutBom) )
                    {
                        foreach( string newLine in list )
                        {
                            stream.WriteLine(newLine);
                        }
                    }
                }

                return;
            }
            finally
            {
                Console.WriteLine(@"END changeMdbCsvToSqlServerCsv");
            }
        }

        /// <summary>
        /// 分散されたInsert文を1つにするため、カンマ区切りをタブ区切りに変更している。
        /// そのため、カンマ区切りで連結していたデータタイプ、レーザー材料名、Assy Set up名を
        /// タブ区切りを効かせるためにひとまとまりにした文字列にする。
        /// </summary>
        /// <param name="values"></param>
        /// <param name="ppInfo"></param>
        private void changePartProcessingPosition(ref string[] values, Dictionary<string, int> ppInfo)
        {
            // dataTypeIndex is schema column 9 counted from 1, so array indices 8 to 10 form the
            // block being refilled. The keys of orderColumn name the three columns whose values
            // are written into that block.
            var dataTypeIndex = 8 + 1;
            Dictionary<string, int> orderColumn = new Dictionary<string, int>()
                    {
                        {@"DataType", dataTypeIndex},
                        {@"LaserMaterialName", dataTypeIndex+1},
                        {@"AssySetupName", dataTypeIndex+2},
                    };
            List<string> list = new List<string>();
            for( int i = 0; i < values.Length; i++ )
            {
                // Indices outside 8 to 10 are copied unchanged.
                if( i < dataTypeIndex - 1 || i > (dataTypeIndex - 1 + 2) ) // 配列のindexなので、-1。
                {
                    list.Add(values[i]);
                }
                else
                {
                    // At i = 8 all three slots are filled at once from the 1-based positions
                    // recorded in ppInfo; ppInfo must hold all three names or a
                    // KeyNotFoundException follows. Example: with ppInfo {LaserMaterialName:9,
                    // AssySetupName:10, DataType:11}, DataType yields values[10],
                    // LaserMaterialName values[8] and AssySetupName values[9].
                    foreach( var item in orderColumn )
                    {
                        var index = ppInfo[item.Key];
                        list.Add(values[index - 1]); // 配列のindexなので、-1。
                    }
                    // Sets i to 10, so the loop increment resumes at 11 and skips the slots
                    // already written.
                    i = i + orderColumn.Count - 1;
                }
            }
            // The rebuilt row replaces the caller's array through the ref parameter.
            values = list.ToArray();
        }

        /// <summary>
        /// スキーマファイルからテーブルのカラム情報を取得
        /// </summary>
        /// <param name="pathSchema"></param>
        /// <param name="fieldTypes"></param>
        private void analysisSchemaIni(string pathSchema, out Dictionary<string, Dictionary<int, string>> fieldTypes
            , out Dictionary<string, int> ppInfo)
        {
            Console.WriteLine(@"START analysisSchemaIni");
            var tableName = string.Empty;
            var line = string.Empty;
            var colName = string.Empty;
            // Both outputs are rebuilt from scratch. fieldTypes maps a table name to zero-based
            // column indexes and type words; ppInfo maps the names of PartProcessing columns 9 to
            // 11 to their 1-based numbers.
            fieldTypes = new Dictionary<string, Dictionary<int, string>>();
            // カラムのタイプだけ（Integer、Text、DateTime、Doubleとか）
            ppInfo = new Dictionary<string, int>(); // カラム名：その項目番号(カラム番号)
            try
            {
                // schema.ini is read as UTF-8, line by line.
                using( StreamReader sr = new StreamReader(pathSchema, Encoding.GetEncoding("UTF-8")) )
                {
                    Dictionary<int, string> eachFieldInfo = null;
                    // colNum is the next ColN key expected within the current section and restarts
                    // at 1 for each section.
                    int colNum = 1;
                    while( ( line = sr.ReadLine() ) != null )
                    {
                        // A [name] line closes the previous section, which is stored only if it
                        // gathered columns, and starts a new one; [Part.csv] gives table name
                        // Part. A repeated section name makes Add throw.
                        if( line.StartsWith(@"[") && line.EndsWith(@"]") )
                        {
                            if( eachFieldInfo != null && eachFieldInfo.Count > 0 )
                            {
                                fieldTypes.Add(tableName, eachFieldInfo);
                            }

                            tableName = Path.GetFileNameWithoutExtension(
                                line.Replace(@"[", string.Empty).Replace(@"]", string.Empty));
                            Console.WriteLine(@"Table name : " + tableName);
                            eachFieldInfo = new Dictionary<int, string>();
                            colNum = 1;
                            continue;
                        }

                        // レーザ材料名とAssy Set up名を取得
                        var colName2 = @"Col" + colNum.ToString() + @"=";
                        // Only the line for the next expected number is accepted, so keys must
                        // appear in the order Col1, Col2 and so on; lines such as Format= or
                        // CharacterSet= are ignored. Example: with colNum 3, Col3=Price Double
                        // splits into Price and Double and is stored as column 2 with type Double.
                        if( line.StartsWith(colName2) )
                        {
                            var words = line.Replace(colName2, string.Empty).Split(' ');
                            // A ColN line before any section header has no map to store into and
                            // only advances the counter.
                            if( eachFieldInfo != null )
                            {
                                eachFieldInfo.Add(colNum - 1, words[1]);
                            }

                            // This table-name comparison is case-sensitive, unlike the
                            // PartProcessing check in changeMdbCsvToSqlServerCsv.
                            if( string.Compare(tableName, "PartProcessing") == 0 &&
                                (colNum >= (  9)) && (colNum <= ( (9 + 2 )))  )
                            {
                                ppInfo.Add(words[0], colNum);
                            }
                            colNum++;
                        }
                    }

                    // The last section has no header after it, so it is stored after the loop.
                    if( eachFieldInfo != null && eachFieldInfo.Count > 0 )
                    {
                        fieldTypes.Add(tableName, eachFieldInfo);
                    }
                    return;
                }
            }
            finally
            {
                Console.WriteLine(@"END analysisSchemaIni");
            }
        }
    }
}
