/*
 * Collects the constants that the component layer shares. It holds registry locations written as
 * "subkey@valueName", database error codes for duplicate keys, column-name arrays with matching
 * index constants, pairs of client and database sort keys, status and object-type strings, and
 * temporary folder paths for SQL Server backup and restore. The path properties are computed on
 * every read from vSDDInfo.TempDirectoryPath, so they follow whatever that returns at call time.
 * Index constants must be kept in step with the arrays they index.
 */
using Fenvilin.VSDD.Commons;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// コンポーネント層の定数の集合
    /// </summary>
    public class ComponentsConst
    {
        /// <summary>
        /// Each key is an HKLM subkey and a value name joined by '@'.
        /// ComponentsUtil.GetRegistryValue splits on '@' and uses only the first two parts, so a
        /// second '@' would cut the value name short.
        /// </summary>
        public const string RegistryVsddServiceTypeKey = @"SOFTWARE\FENVILIN\VSDD Service@DbTypeName";
        public const string RegistryVsddSqlServerNameKey = @"SOFTWARE\FENVILIN\VSDD Service@SqlServerName";
        public const string RegistryVsddSqlServerUserKey = @"SOFTWARE\FENVILIN\VSDD Service@SqlServerUser";
        public const string RegistryVsddSqlServerPassKey = @"SOFTWARE\FENVILIN\VSDD Service@SqlServerPass";
        public const string RegistryVsddvSDDDBNameKey = @"SOFTWARE\FENVILIN\VSDD Service@vSDDDBName";
        public const string RegistryVsddPARAMDBNameKey = @"SOFTWARE\FENVILIN\VSDD Service@PARAMDBName";
        public const string RegistryVsddMDBBasePathKey = @"SOFTWARE\FENVILIN\VSDD Service@MDBBasePath";
        public const string RegistryVsddInstallLocationKey = @"SOFTWARE\FENVILIN\VSDD Service@InstallLocation";

        internal const int BUFFER_SIZE = 1024;	// 1024byte

        /// <summary>
        /// The literal is above int.MaxValue, so unchecked is needed to store the HRESULT bit
        /// pattern as a negative int.
        /// </summary>
        internal const int OLE_ERROR_KEY_CONFLICT = unchecked((int)0x80004005);     // MDB主キー重複のOLEエラーコード
        /// <summary>
        /// 2601 and 2627 are the SQL Server error numbers for a duplicate key in a unique index and
        /// a PRIMARY KEY or UNIQUE constraint violation, so both have to be checked to catch
        /// duplicate inserts.
        /// </summary>
        internal const int SQL_ERROR_KEY_CONFLICT = 2601;                   // SQLServer　主キー重複1
        internal const int SQL_ERROR_KEY_CONFLICT2 = 2627;                   // SQLServer　主キー重複2


        public enum ServerType { Mdb, SqlServer };	// データベースサーバのタイプ

        /// <summary>
        /// Unlike LoadComponentDataNames this field is not readonly, so the array reference itself
        /// can be replaced as well as its elements.
        /// </summary>
        internal static string[] LoadFolderDataNames =
        {
            "FolderID", "ParentID", "Name", "Type", "Comment", "CreationTime", "LastWriteTime"
        };

        internal static readonly string[] LoadComponentDataNames =
        {
            "ComponentID", "ParentID", "Name", "Type", "Uses", "Comment", "CreationTime", "LastWriteTime", "ApplicationVersion"
        };


        // ComponentIdに対する応答としてのデータ行の配列要素数
        public const int ID_PARAMETER_SERVICE_MAGIC = 222;

        // CCompInfoへのソートキー指定値
        // パラメータ系
        internal const string PARAM_SORTKEY_ATTRIBUTE = "Attribute";
        /// <summary>
        /// Each PARAM_SORTKEY value is a sort-key name used with CCompInfo, and the DB_SORTKEY
        /// constant of the same suffix below holds the column it stands for, for example
        /// "ComponentName" to "Name".
        /// </summary>
        internal const string PARAM_SORTKEY_FILETYPE = "FileType";

        // コンポーネント情報系
        internal const string PARAM_SORTKEY_COMPONENTS_NAME = "ComponentName";
        internal const string PARAM_SORTKEY_COMPONENTS_TYPE = "Type";
        internal const string PARAM_SORTKEY_COMPONENTS_USES = "Uses";
        internal const string PARAM_SORTKEY_COMPONENTS_CREATIONTIME = "CreatedDate";
        internal const string PARAM_SORTKEY_COMPONENTS_LASTWRITETIME = "ModifiedDate";
        internal const string PARAM_SORTKEY_COMPONENTS_DELETIONTIME = "DeleteDate";
        internal const string PARAM_SORTKEY_COMPONENTS_DELETIONPATH = "OriginalPath";
        internal const string PARAM_SORTKEY_COMPONENTS_COMMENT = "Comment";
        // コンポーネントパス取得
        internal const string PARAM_SORTKEY_COMPONENTS_PATH = "ComponentPath";


        // データベースのソートキー指定値
        // パラメータ系
        internal const string DB_SORTKEY_ATTRIBUTE = "AttributeValue";
        /// <summary>
        /// Some database keys repeat. "Type" serves both file type and component type, and
        /// "AttributeValue" serves both attribute and deletion path, so mapping back from a column
        /// name is not unique.
        /// </summary>
        internal const string DB_SORTKEY_FILETYPE = "Type";

        // コンポーネント情報系
        internal const string DB_SORTKEY_COMPONENTS_NAME = "Name";
        internal const string DB_SORTKEY_COMPONENTS_TYPE = "Type";
        internal const string DB_SORTKEY_COMPONENTS_USES = "Uses";
        internal const string DB_SORTKEY_COMPONENTS_CREATIONTIME = "CreationTime";
        internal const string DB_SORTKEY_COMPONENTS_LASTWRITETIME = "LastWriteTime";
        internal const string DB_SORTKEY_COMPONENTS_DELETIONTIME = "DeletionTime";
        internal const string DB_SORTKEY_COMPONENTS_DELETIONPATH = "AttributeValue";
        internal const string DB_SORTKEY_COMPONENTS_COMMENT = "Comment";


        // ソートのタイプ
        internal const int SORT_NONE = 0;
        /// <summary>
        /// SORT_NONE is 0, so an int that was never set means no sorting.
        /// </summary>
        internal const int SORT_ASC = 1;
        internal const int SORT_DESC = 2;


        // スケジュールステータス値
        internal const string STATUS_START = "1";
        /// <summary>
        /// Stored as strings, not numbers, so comparisons have to use the string form.
        /// </summary>
        internal const string STATUS_ABORT = "2";
        internal const string STATUS_END = "3";


        // スケジュールデータ列挙用スキーマ定数
        internal const int SCHEMA_STATUS = 10;
        internal const int SCHEMA_DUE = 11;
        internal const int SCHEMA_START = 12;
        internal const int SCHEMA_END = 13;

        // サーバー上のオブジェクトタイプ
        internal const string ObjectType_Folder = "Folder";
        internal const string ObjectType_Component = "Component";
        internal const string ObjectType_Document = "Document";
        internal const string ObjectType_FolderVerify = "FolderVerify";
        internal const string ObjectType_ComponentVerify = "ComponentVerify";
        internal const string ObjectType_Program = "Program";

        internal const string FOLDER_TYPE_NORMAL = "FOLDER";
        internal const string FOLDER_TYPE_SPECIAL = "SP";

        /// <summary>コンポーネント層で扱うサーバ種別の定義</summary>
        internal const int ServerTypeParameter = 2;
        internal const int ServerTypeComponent = 1;
        internal const int ServerTypeExistAll = 0;
        /// <summary>
        /// These folder names are also reused as subfolder names for the MDB vault restore paths
        /// further down.
        /// </summary>
        internal const string DbFolderTypeParameter = "Parameters";
        internal const string DbFolderTypeComponent = "Components";

        /// <summary>コンポーネント情報取得用キー名</summary>
        internal const string KeyCompId = "ComponentID";
        internal const string KeyCompName = "Name";
        internal const string KeyCompType = "Type";
        internal const string KeyCompComputerName = "ComputerName";
        internal const string KeyCompUserName = "UserName";
        internal const string KeyCompApplicationName = "ApplicationName";
        internal const string KeyCompDisplayName = "DisplayName";
        internal const string KeyCompLockType = "LockType";
        internal const string KeyCompProgramID = "ProgramID";
        internal const string KeyCompProcessTimeInSeconds = "ProcessTimeInSeconds";
        internal const string KeyCompCreationTime = "CreationTime";
        internal const string KeyCompSetupNumber = "SetupNumber";


        // ColumnのIndexは直接ではなく、こちらを経由して扱う
        internal const int ColumIndexToolSetupProgramID = 12;
        internal const int ColumIndexToolSetupProcessTimeInSeconds = 4;
        internal const int ColumIndexToolSetupCreationTime = 9;
        internal const int ColumIndexToolSetupUpdateTime = 10;
        internal const int ColumIndexToolSetupSetupNumber = 15;




        /// <summary>
        /// ToolSetupsColumNames の列インデックス
        /// </summary>
        internal enum ToolSetups { ProcessTimeInSeconds = 4, CreationTime = 9, UpdateTime = 10, SetupNumber = 15 }

        /// <summary>
        /// Holds 17 entries, and the index constants and the ToolSetups enum point into it: 4
        /// ProcessTimeInSeconds, 9 CreationTime, 10 UpdateTime, 12 ProgramID, 15 SetupNumber.
        /// Inserting or reordering names here shifts those positions.
        /// </summary>
        internal static string[] ToolSetupsColumNames =
        {
          "ComponentID",
          "ProcessID",
          "SequenceID",
          "NodeName",
          "ProcessTimeInSeconds",
          "Generator",
          "IsMultiToolSetups",
          "LayoutName",
          "ProgramName",
          "CreationTime",
          "UpdateTime",
          "ProcessStatus",
          "ProgramID",
          "PunchName",
          "DieName",
          "SetupNumber",
          "Line",
        };



        // サーバーからクライアントにCsv送信で使用するコンポーネント
        internal static readonly string[] LoadDocumentDataNames =
        {
            "DocumentID","OwnerID", "Name", "Type", "Comment", "CreationTime", "LastWriteTime"
        };


        // 上記で返却する配列の要素番号
        internal const int ColumIndexDocumentsOwnerId = 1;     // Owner(ComponentId)
        /// <summary>
        /// Positions in LoadDocumentDataNames and DocumentsColumNames, which list the same seven
        /// names in the same order: 1 OwnerID, 2 Name, 3 Type, 5 CreationTime, 6 LastWriteTime.
        /// Position 4, Comment, has no constant.
        /// </summary>
        internal const int ColumIndexDocumentsName = 2;        // 名前
        internal const int ColumIndexDocumentsType = 3;
        internal const int ColumIndexDocumentsCreationTime = 5;
        internal const int ColumIndexDocumentsLastWriteTime = 6;


        /// <summary>
        /// Same names and order as LoadDocumentDataNames, but this field is not readonly.
        /// </summary>
        internal static string[] DocumentsColumNames =
        {
          "DocumentID",
          "OwnerID",
          "Name",
          "Type",
          "Comment",
          "CreationTime",
          "LastWriteTime",
        };


        internal const string SCHEMA_TYPE_FOLDER = "Fenvilin.VSDD.Components.Folder";
        internal const string SCHEMA_TYPE_COMPONENT = "Fenvilin.VSDD.Components.Component";


        /// <summary>
        /// Root for backup output, a fixed folder name under the vSDD temp directory; the CSV and
        /// format folders below sit inside it.
        /// </summary>
        public static string OutputFolderToSqlServerBackupPath
        {
            get { return Path.Combine(vSDDInfo.TempDirectoryPath, _outputFolderToSqlServerBackup); }
        }
        public static string OutputFolderToSqlServerRestorePath
        {
            get { return Path.Combine(vSDDInfo.TempDirectoryPath, _outputFolderToSqlServerRestore); }
        }


        /// <summary>
        /// Nests inside the backup root, so component CSVs end up at
        /// temp\SQLServerBakcup\SQLServerCsv\SQLServerComponentsCsv.
        /// </summary>
        public static string OutputFolderToCsvPath
        {
            get { return Path.Combine(OutputFolderToSqlServerBackupPath, _outputFolderToCsv); }
        }
        public static string OutputFolderToBackupFormatPath
        {
            get { return Path.Combine(OutputFolderToSqlServerBackupPath, _outputFolderFormat); }
        }
        public static string OutputFolderToBackupCsvPathComponents
        {
            get { return Path.Combine(OutputFolderToCsvPath, OutputFolderToComponentsCsv); }
        }
        public static string OutputFolderToBackupCsvPathParameters
        {
            get { return Path.Combine(OutputFolderToCsvPath, OutputFolderToParametersCsv); }
        }


        /// <summary>
        /// Unlike backup, restore puts the component and parameter CSV folders directly under the
        /// restore root with no SQLServerCsv level, for example
        /// temp\SQLServerRestore\SQLServerComponentsCsv.
        /// </summary>
        public static string OutputFolderToRestoreFormatPath
        {
            get { return Path.Combine(OutputFolderToSqlServerRestorePath, _outputFolderFormat); }
        }

        public static string OutputFolderToRestoreCsvPathComponents
        {
            get { return Path.Combine(OutputFolderToSqlServerRestorePath, OutputFolderToComponentsCsv); }
        }

        /// <summary>
        /// Reuses DbFolderTypeComponent as the folder name, giving
        /// temp\SQLServerRestore\Components.
        /// </summary>
        public static string OutputFolderToRestoreMdbVaultPathComponents
        {
            get { return Path.Combine(OutputFolderToSqlServerRestorePath, DbFolderTypeComponent); }
        }


        public static string OutputFolderToRestoreCsvPathParameters
        {
            get { return Path.Combine(OutputFolderToSqlServerRestorePath, OutputFolderToParametersCsv); }
        }

        public static string OutputFolderToRestoreMdbVaultPathParameters
        {
            get { return Path.Combine(OutputFolderToSqlServerRestorePath, DbFolderTypeParameter); }
        }




        /// <summary>
        /// A separate restore root for diff restores, with its own component CSV and format folders
        /// and no parameter folder.
        /// </summary>
        public static string OutputFolderToSqlServerRestoreDiffPath
        {
            get { return Path.Combine(vSDDInfo.TempDirectoryPath, _outputFolderToSqlServerRestoreDiff); }
        }


        public static string OutputFolderToRestoreDiffCsvPathComponents
        {
            get { return Path.Combine(OutputFolderToSqlServerRestoreDiffPath, OutputFolderToComponentsCsv); }
        }


        public static string OutputFolderToRestoreDiffFormatPath
        {
            get { return Path.Combine(OutputFolderToSqlServerRestoreDiffPath, _outputFolderFormat); }
        }




        /// <summary>
        /// The path properties read these fields on each access, so the folder names are fixed at
        /// type initialization.
        /// </summary>
        private static readonly string _outputFolderToSqlServerBackup = "SQLServerBakcup";
        private static readonly string _outputFolderToSqlServerRestore = "SQLServerRestore";

        private static readonly string _outputFolderToCsv = "SQLServerCsv";
        private static readonly string _outputFolderFormat = "SQLServerFormat";

        /// <summary>
        /// Internal, unlike the other folder names, so other code can build the same CSV subfolder
        /// names.
        /// </summary>
        internal static readonly string OutputFolderToComponentsCsv = "SQLServerComponentsCsv";
        internal static readonly string OutputFolderToParametersCsv = "SQLServerParametersCsv";


        private static readonly string _outputFolderToSqlServerRestoreDiff = "SQLServerRestoreDiff";

        /// <summary>
        /// A mutable static list shared by all callers, so a change made through one reference is
        /// seen everywhere.
        /// </summary>
        internal static List<string> AttributeNamesForTube = new List<string> { "PipeType", "PipeLength", "PipeWidth",
            "PipeHeight","PipeR1", "PipeR2","CadType", "IsInner",
            "IsAttribute", "UseAttribute", "EnableRotate", "EnableFlip", "IsSeamLine"
        };




    }
}
