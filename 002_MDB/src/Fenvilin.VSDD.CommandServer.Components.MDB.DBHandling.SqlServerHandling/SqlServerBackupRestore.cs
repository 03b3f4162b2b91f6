/*
 * Supports reloading the SQL Server tables. It lists user tables, empties a table with TRUNCATE,
 * and reloads it from a CSV with BULK INSERT and a format file. It then turns NULLs into empty
 * strings in fixed columns of three tables. UpdateBendingFolder makes sure one named root folder
 * exists, together with its FolderPaths self row, and sets its Type to 'SP'. The static table and
 * column arrays are combined in tableColumns, which is the only input UpdateNullToEmpty walks.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// Databese MDB Backup / Restore
    /// </summary>
    /// SqlServerDB
    public class SqlServerBackupRestore : IDbBackupRestore, IDbHandling
    {
        /// <summary>
        /// Order matters: tableColumns pairs entries 0, 1 and 2 with the ProcessInstance,
        /// PartProcessing and ToolSetup column lists.
        /// </summary>
        private static readonly string[] tableNames = {
            "ProcessInstance",
            "PartProcessing",
            "ToolSetup"
        };

        /// <summary>
        /// ProcessInstance保のじHж戈v
        /// 1NはCSVずぇ1NはDBずネ
        /// jぇth赣CK觅瞴琌╊w
        /// </summary>
        private static readonly string[] PITargetCulumn = {
            "InstanceName",
            "InstanceComment",
            "MergedUnfold",
            "SizeX",
            "SizeY",
            "AvoidBendDeformation",
            "Quality",
            "Specification",
            "Rotation",
            "ThreeZT",
            "CurrentInstanceFlg"
        };

        /// <summary>
        /// PartProcessing保のじHж
        /// 1NはCSVぇDBの1
        /// jぇ程じ琌╊w
        /// </summary>
        private static readonly string[] PPTargetCulumn = {
            "Category",
            "ProcessComment",
            "MachineName",
            "ProcessType",
            "ProcessName",
            "DataType",
            "LaserMaterialName",
            "AssySetupName",
        };

        /// <summary>
        /// ToolSetup保のじHж戈j
        /// 1NはCSVぇDBの1
        /// jぇ程じ琌╊w
        /// </summary>
        private static readonly string[] TSTargetCulumn = {
            "Generator",
            "IsMultiToolSetups",
            "LayoutName",
            "ProgramName",
            "ProcessStatus",
            "ProgramID",
            "PunchName",
            "DieName",
            "MaterialSizeX",
            "MaterialSizeY",
            "ProgramComment",
            "MaterialName",
            "AssignmentAngle"
        };
        /// <summary>
        /// ち惠yVし赣CK觅瞴琌╊w
        /// тタCSV戈10Ч螭CSV臃シ对
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private SqlServerAccessor _accessor;
        public IDbAccessor Accessor
        {
            get
            {
                return this._accessor;
            }
            set
            {
                this._accessor = (SqlServerAccessor)value;
            }
        }

        /// <summary>
        /// 1NхрブNULLAO''
        /// </summary>
        private Dictionary<string, string[]> tableColumns = new Dictionary<string, string[]>()
        {
            { tableNames[0], PITargetCulumn },
            { tableNames[1], PPTargetCulumn },
            { tableNames[2], TSTargetCulumn },
        };

        public SqlServerBackupRestore(SqlServerAccessor accessor)
        {
            this._accessor = accessor;
        }

        /// <summary>
        /// Dbい飑Τ矪嘲ヘW嗷
        /// ずsys系统矪
        /// </summary>
        /// <returns>矪嘲ヘW嗷C铀AΩ硂NjC</returns>
        public List<string> GetAllTableName()
        {
            // xtype 'U' selects user tables from sysobjects; dtproperties and sysdiagrams are
            // excluded by name.
            string query = @"
SELECT
    name
FROM
    sysobjects
WHERE
    xtype = 'U'
    AND name NOT IN ('dtproperties','sysdiagrams')";
            List<string> result = new List<string>();
            using (VSDDDataReader reader = _accessor.Select(query))
            {
                while (reader.Read())
                {
                    string name = reader.GetString("name");
                    result.Add(name);
                }
            }

            return result;
        }

        /// <summary>
        /// segaVMB矪のじを挡ンじ
        /// —hじ摸丁铩AFALSE
        /// </summary>
        public int Truncate(Hashtable keys)
        {
            // The table name from "@TableName" is placed straight into the statement text. SQL
            // Server rejects TRUNCATE on a table referenced by a foreign key, and the statement
            // removes every row.
            String query = DBHandlingUtil.SqlMake(@"
TRUNCATE TABLE  @TableName
", keys);

            return _accessor.Delete(query);
        }

        /// <summary>
        /// segaVMB矪恧@ユCSV簸魁J
        /// 磷锘匡蔼Qバ(じ戈、Primary KeyairぃU矪?
        /// </summary>
        public int BulkInsert(Hashtable keys)
        {
            // The CSV and format file paths are opened by the SQL Server service, so they must be
            // readable from the database server, not only from this process.
            String query = DBHandlingUtil.SqlMake(@"
BULK INSERT @TableName
FROM '@BackupCSV'
WITH
(
	FORMATFILE = '@BaseFormat'
)
", keys);

            return _accessor.Insert(query);
        }

        /// <summary>
        /// ptsegaVTConp熙YsegaVじ戈哜U礲OU矪@
        /// 魁^譬"УO1NじA
        /// </summary>
        public int UpdateNullToEmpty()
        {
            int result = 0;
            // Runs one UPDATE per listed column, 11 + 8 + 13 = 32 statements, and returns the
            // total of affected rows. For example, 3 NULL SizeX rows and 2 NULL Quality rows add
            // 5.
            foreach (KeyValuePair<string, string[]> item in tableColumns)
            {
                String tableName = item.Key;

                foreach (string columnName in item.Value)
                {
                    Hashtable keys = new Hashtable()
                    {
                        { "@table", tableName },
                        { "@column", columnName },
                    };

                    String query = @"
UPDATE @table
SET @column = ''
WHERE @column IS NULL 
";
                    query = DBHandlingUtil.SqlMake(query, keys);

                    int count = _accessor.Update(query);
                    result = result + count;
                }
            }

            return result;
        }

        public void UpdateBendingFolder()
        {
            // A root folder here is one whose ParentID is empty or NULL.
            string strCount = @"SELECT COUNT(*) FROM Folders WHERE Name = 'scheduleBendllllllllllllllllllll' AND (ParentID = '' OR ParentID is NULL)";
            string strNewRecord1 = @"INSERT INTO Folders(FolderID,ParentID,Name,Type,CreationTime,LastWriteTime) VALUES('scheduleBendllllllllllllllllllllf','','scheduleBendllllllllllllllllllll','SP', '2016/06/18 12:00:00', '2016/06/18 12:00:00')";
            string strNewRecord2 = @"INSERT INTO FolderPaths(LeafID,Hop,NodeID) VALUES('scheduleBendllllllllllllllllllllf',0,'scheduleBendllllllllllllllllllllf')";
            string strUpdRecord = @"UPDATE Folders SET Type = 'SP' WHERE Name = 'scheduleBendllllllllllllllllllll' AND (ParentID = '' OR ParentID is NULL)";

            bool IsBendingFolderExist = false;

            using (VSDDDataReader reader = _accessor.Select(strCount))
            {
                while (reader.Read())
                {
                    object count = reader.GetValue(0);
                    // COUNT(*) comes back boxed as int; a value of any other type leaves the flag
                    // false, so the folder is treated as missing and inserted.
                    if (count is int)
                    {
                        if (0 >= (int)count)
                        {
                            break;
                        }

                        IsBendingFolderExist = true;
                        break;
                    }
                }
            }

            // The folder row and its Hop 0 FolderPaths row are inserted together; when the folder
            // already exists, neither is inserted.
            if (!IsBendingFolderExist)
            {
                _accessor.Insert(strNewRecord1);
                _accessor.Insert(strNewRecord2);
            }

            // Runs in both cases and sets Type to 'SP' on every root folder with that name,
            // including rows that existed before.
            _accessor.Update(strUpdRecord);
        }
    }
}
