// Stands in for SQL Server: one client session's work on SQLite (one file per database), with SQL Server's types and errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    #region Results
    /// <summary>
    /// SQL Server type of a result column (as sent in COLMETADATA).
    /// </summary>
    internal enum SqlType { Unknown, Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, DateTime, DateTime2, Guid, NVarChar, VarBinary }

    /// <summary>
    /// One result column.
    /// </summary>
    internal sealed class ResultColumn
    {
        public string Name;
        public SqlType Type;
        public byte Scale;
        /// <summary>nvarchar(max) / varbinary(max).</summary>
        public bool Max;
    }

    /// <summary>
    /// Outcome of one statement: rows (Columns set) or a count of rows affected.
    /// </summary>
    internal sealed class StatementResult
    {
        public StatementKind Kind;
        public List<ResultColumn> Columns;
        /// <summary>Values typed for the columns: long, bool, double, decimal, DateTime, Guid, string, byte[] or null.</summary>
        public List<object[]> Rows;
        public int RowsAffected;
    }
    #endregion

    /// <summary>
    /// A client session's SQLite connection, its database and its transaction.
    /// </summary>
    internal sealed class SqliteSession : IDisposable
    {
        #region Fields
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static long lastTransactionId;

        private readonly string dataDir;
        private readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private SqliteConnection conn;
        /// <summary>SQLite transaction open (the client's transaction has written).</summary>
        private bool writing;
        #endregion

        #region Properties
        /// <summary>Current database name.</summary>
        public string Database { get; private set; }

        /// <summary>Nesting of BEGIN TRAN (@@TRANCOUNT).</summary>
        public int TranCount { get; private set; }

        /// <summary>Descriptor of the open transaction (sent in ENVCHANGE).</summary>
        public long TransactionId { get; private set; }
        #endregion

        #region Constructor
        /// <param name="dataDir">folder of the SQLite files</param>
        /// <param name="database">database to open</param>
        public SqliteSession(string dataDir, string database)
        {
            this.dataDir = dataDir;
            Use(database);
        }
        #endregion

        #region Public Methods
        /// <summary>SQLite file of a database.</summary>
        public static string PathOf(string dataDir, string database)
        {
            return Path.Combine(dataDir, database.ToLowerInvariant() + ".db");
        }

        /// <summary>
        /// Switches to another database (its file is created when missing).
        /// </summary>
        public void Use(string database)
        {
            if (TranCount > 0) throw new SqlError(226, "USE statement not allowed within multi-statement transaction.");
            if (conn != null) conn.Dispose();
            attached.Clear();
            // A missing database file is created here, where SQL Server refuses a USE or a login
            // for a database that does not exist.
            conn = new SqliteConnection("Data Source=" + PathOf(dataDir, database) + ";Version=3;Journal Mode=WAL;Default Timeout=20;");
            conn.Open();
            Exec("PRAGMA busy_timeout=20000; PRAGMA foreign_keys=ON;");
            // SQL Server's catalog view of the objects of a database (tables are xtype 'U')
            Exec("CREATE TEMP VIEW IF NOT EXISTS sysobjects AS SELECT name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' WHEN 'trigger' THEN 'TR' ELSE '' END AS xtype FROM main.sqlite_master WHERE name NOT LIKE 'sqlite%'");
            Database = database;
        }

        /// <summary>
        /// Runs a batch statement by statement; errors come as SqlError from the enumeration.
        /// </summary>
        /// <param name="sql">T-SQL batch</param>
        /// <param name="parameters">values by lower-case name with @, or null</param>
        public IEnumerable<StatementResult> Execute(string sql, IDictionary<string, object> parameters)
        {
            foreach (var tokens in TsqlTranslator.SplitBatch(sql))
                yield return Run(TsqlTranslator.Translate(tokens, Database), parameters);
        }

        /// <summary>
        /// Runs a script whose batches are separated by GO lines.
        /// </summary>
        public void RunScript(string script)
        {
            foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                foreach (var r in Execute(batch, null)) { }
        }

        /// <summary>
        /// BEGIN TRAN. SQLite's transaction starts with the first statement that writes (see Run), so that reads in a
        /// transaction lock nothing and see the latest committed rows, as under SQL Server's READ COMMITTED.
        /// </summary>
        public void Begin()
        {
            if (TranCount == 0) TransactionId = Interlocked.Increment(ref lastTransactionId);
            TranCount++;
        }

        /// <summary>COMMIT (the outermost one commits).</summary>
        public void Commit()
        {
            if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (TranCount == 1 && writing) Exec("COMMIT");
            if (TranCount == 1) writing = false;
            TranCount--;
        }

        /// <summary>ROLLBACK (always the whole transaction).</summary>
        public void Rollback()
        {
            if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            TranCount = 0;
            if (writing) Exec("ROLLBACK");
            writing = false;
        }

        /// <summary>
        /// Connection reset from the client's pool: transaction rolled back, temporary tables dropped, login database again.
        /// </summary>
        public void Reset(string loginDatabase)
        {
            if (TranCount > 0) Rollback();
            var temps = new List<string>();
            using (var cmd = new SqliteCommand("SELECT name FROM sqlite_temp_master WHERE type = 'table'", conn))
            using (var rd = cmd.ExecuteReader())
                while (rd.Read()) temps.Add(rd.GetString(0));
            foreach (var t in temps) Exec("DROP TABLE temp.\"" + t.Replace("\"", "\"\"") + "\"");
            if (!string.Equals(Database, loginDatabase, StringComparison.OrdinalIgnoreCase)) Use(loginDatabase);
        }

        public void Dispose()
        {
            if (conn != null) conn.Dispose();
            conn = null;
        }
        #endregion

        #region Execution
        private StatementResult Run(TranslatedStatement st, IDictionary<string, object> parameters)
        {
            var result = new StatementResult { Kind = st.Kind, RowsAffected = -1 };
            switch (st.Kind)
            {
                case StatementKind.Noop: return result;
                case StatementKind.Begin: Begin(); return result;
                case StatementKind.Commit: Commit(); return result;
                case StatementKind.Rollback: Rollback(); return result;
                case StatementKind.Use: Use(st.Database); return result;
            }
            foreach (var db in st.OtherDatabases.Where(d => !attached.Contains(d)))
            {
                Exec("ATTACH DATABASE '" + PathOf(dataDir, db).Replace("'", "''") + "' AS \"" + db + "\"");
                attached.Add(db);
            }
            if (TranCount > 0 && !writing && st.Kind != StatementKind.Select)
            {
                // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file, so while
                // this transaction is open the writes of other sessions wait up to the busy
                // timeout, where SQL Server would lock only the rows touched.
                Exec("BEGIN IMMEDIATE");
                writing = true;
            }
            if (st.Kind == StatementKind.BulkInsert)
            {
                result.RowsAffected = BulkInsert(st);
                return result;
            }
            log.Debug(st.Sql);
            using (var cmd = new SqliteCommand(st.Sql, conn))
            {
                foreach (var name in st.Parameters)
                {
                    object v;
                    if (parameters == null || !parameters.TryGetValue(name, out v))
                        throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                    cmd.Parameters.Add(new SqliteParameter(name, ToSqlite(v)));
                }
                try
                {
                    using (var rd = cmd.ExecuteReader())
                    {
                        if (rd.FieldCount == 0)
                        {
                            rd.Close();
                            result.RowsAffected = rd.RecordsAffected;
                            return result;
                        }
                        var names = Enumerable.Range(0, rd.FieldCount).Select(rd.GetName).ToList();
                        var decls = Enumerable.Range(0, rd.FieldCount).Select(rd.GetDataTypeName).ToList();
                        var rows = new List<object[]>();
                        while (rd.Read())
                        {
                            var row = new object[rd.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                            {
                                var v = rd.GetValue(i);
                                row[i] = v is DBNull ? null : v;
                            }
                            rows.Add(row);
                        }
                        result.Columns = Enumerable.Range(0, names.Count).Select(i => Describe(names[i], decls[i], rows, i)).ToList();
                        result.Rows = rows;
                        result.RowsAffected = rows.Count;
                        return result;
                    }
                }
                catch (SqliteException e)
                {
                    throw MapError(e, st);
                }
            }
        }

        /// <summary>
        /// BULK INSERT: reads the data file as its non-XML format file says and inserts each row
        /// (an empty field is NULL, a single NUL character an empty string, as bcp writes them).
        /// </summary>
        private int BulkInsert(TranslatedStatement st)
        {
            string[] lines;
            string text;
            try
            {
                lines = File.ReadAllLines(st.FormatFile).Where(l => l.Trim().Length > 0).ToArray();
                var probe = BcpStandIn.FormatField.Parse(lines[2]);
                text = File.ReadAllText(st.DataFile, probe.Unicode ? (Encoding)new UnicodeEncoding(false, false) : new UTF8Encoding(false));
            }
            catch (IOException e)
            {
                throw new SqlError(4860, "Cannot bulk load. " + e.Message);
            }
            var fields = lines.Skip(2).Take(int.Parse(lines[1].Trim(), Inv)).Select(BcpStandIn.FormatField.Parse).ToList();
            string sql = "INSERT INTO \"" + st.Table.Replace("\"", "\"\"") + "\" (" + string.Join(", ", fields.Select(f => "\"" + f.Column.Replace("\"", "\"\"") + "\""))
                + ") VALUES (" + string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
            int rows = 0, pos = 0;
            using (var cmd = new SqliteCommand(sql, conn))
            {
                while (pos < text.Length)
                {
                    cmd.Parameters.Clear();
                    for (int i = 0; i < fields.Count; i++)
                    {
                        int end = text.IndexOf(fields[i].Terminator, pos, StringComparison.Ordinal);
                        if (end < 0) end = text.Length;
                        string value = text.Substring(pos, end - pos);
                        pos = Math.Min(text.Length, end + fields[i].Terminator.Length);
                        // An empty field is bound as an explicit NULL, so a column default is
                        // never applied, as with SQL Server's KEEPNULLS option; without that
                        // option SQL Server inserts the column's default instead.
                        cmd.Parameters.Add(new SqliteParameter("@p" + i, value.Length == 0 ? (object)DBNull.Value : value == "\0" ? "" : value));
                    }
                    try
                    {
                        // Each row is inserted on its own, so when a row fails the rows before it
                        // stay unless a transaction is open; SQL Server's BULK INSERT loads the
                        // whole file as one batch by default and keeps none of it on failure.
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqliteException e)
                    {
                        throw MapError(e, st);
                    }
                    rows++;
                }
            }
            return rows;
        }

        private void Exec(string sql)
        {
            try
            {
                using (var cmd = new SqliteCommand(sql, conn)) cmd.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw MapError(e, null);
            }
        }

        /// <summary>Parameter value as SQLite keeps it (dates as text, GUIDs as upper-case text).</summary>
        private static object ToSqlite(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return SqliteFunctions.FormatDate((DateTime)v);
            // The offset is dropped after conversion to local time, where SQL Server's
            // datetimeoffset keeps it.
            if (v is DateTimeOffset) return SqliteFunctions.FormatDate(((DateTimeOffset)v).LocalDateTime);
            if (v is Guid) return v.ToString().ToUpperInvariant();
            if (v is bool) return (bool)v ? 1L : 0L;
            // Decimals pass as doubles, so digits beyond about 15 to 17 significant ones are lost,
            // where SQL Server's decimal keeps up to 38.
            if (v is decimal || v is float) return Convert.ToDouble(v, Inv);
            if (v is int || v is short || v is byte) return Convert.ToInt64(v, Inv);
            if (v is TimeSpan) return ((TimeSpan)v).ToString("c", Inv);
            return v;
        }
        #endregion

        #region Types
        /// <summary>
        /// Column type: from the declared type when every value fits it, else from the values.
        /// Values in rows are converted in place.
        /// </summary>
        private static ResultColumn Describe(string name, string decl, List<object[]> rows, int i)
        {
            var c = new ResultColumn { Name = name };
            var m = Regex.Match(decl ?? "", @"^\s*(?:tsql\s+)?(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.IgnoreCase);
            switch (m.Success ? m.Groups[1].Value.ToLowerInvariant() : "")
            {
                case "int": case "integer": c.Type = SqlType.Int; break;
                case "bigint": c.Type = SqlType.BigInt; break;
                case "smallint": c.Type = SqlType.SmallInt; break;
                case "tinyint": c.Type = SqlType.TinyInt; break;
                case "bit": c.Type = SqlType.Bit; break;
                case "float": case "double": c.Type = SqlType.Float; break;
                case "real": c.Type = SqlType.Real; break;
                case "decimal": case "numeric":
                    c.Type = SqlType.Decimal;
                    c.Scale = m.Groups[3].Success ? byte.Parse(m.Groups[3].Value, Inv) : (byte)0;
                    break;
                case "money": case "smallmoney": c.Type = SqlType.Decimal; c.Scale = 4; break;
                case "datetime": case "smalldatetime": c.Type = SqlType.DateTime; break;
                case "datetime2": case "date": c.Type = SqlType.DateTime2; break;
                case "uniqueidentifier": c.Type = SqlType.Guid; break;
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": case "sysname": case "xml":
                    c.Type = SqlType.NVarChar;
                    break;
                case "binary": case "varbinary": case "image": case "timestamp": case "rowversion": case "blob":
                    c.Type = SqlType.VarBinary;
                    break;
            }
            object o;
            // Unlike SQL Server, whose result types follow from declarations and expressions
            // alone, the type here can change with the rows returned; an expression column with no
            // non-null value, for example, is reported as nvarchar.
            if (c.Type == SqlType.Unknown || !rows.All(r => r[i] == null || TryConvert(r[i], c, out o)))
                c.Type = Infer(rows.Select(r => r[i]).Where(v => v != null).ToList());
            foreach (var r in rows)
                if (r[i] != null && TryConvert(r[i], c, out o)) r[i] = o;
            // Whether a column is (max) follows the longest value in this result, not the declared
            // length as in SQL Server, so the same query can report different metadata for
            // different rows.
            c.Max = c.Type == SqlType.NVarChar ? rows.Any(r => r[i] != null && ((string)r[i]).Length > 4000)
                  : c.Type == SqlType.VarBinary && rows.Any(r => r[i] != null && ((byte[])r[i]).Length > 8000);
            return c;
        }

        /// <summary>Type of an expression column from its values (as SQLite typed them).</summary>
        private static SqlType Infer(List<object> values)
        {
            if (values.Count == 0) return SqlType.NVarChar;
            if (values.All(v => v is long)) return values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? SqlType.Int : SqlType.BigInt;
            if (values.All(v => v is long || v is double)) return SqlType.Float;
            if (values.All(v => v is byte[])) return SqlType.VarBinary;
            if (values.All(v => v is string && SqliteFunctions.IsStoredDate((string)v))) return SqlType.DateTime;
            return SqlType.NVarChar;
        }

        /// <summary>Converts a stored value to the column type.</summary>
        private static bool TryConvert(object v, ResultColumn c, out object o)
        {
            o = null;
            string s = v as string;
            switch (c.Type)
            {
                case SqlType.Int: case SqlType.BigInt: case SqlType.SmallInt: case SqlType.TinyInt:
                    long l;
                    if (v is long) l = (long)v;
                    else if (v is double && Math.Abs((double)v) < 9e18) l = (long)Math.Truncate((double)v);
                    else if (s == null || !long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out l)) return false;
                    long min = c.Type == SqlType.Int ? int.MinValue : c.Type == SqlType.SmallInt ? short.MinValue : c.Type == SqlType.TinyInt ? 0 : long.MinValue;
                    long max = c.Type == SqlType.Int ? int.MaxValue : c.Type == SqlType.SmallInt ? short.MaxValue : c.Type == SqlType.TinyInt ? 255 : long.MaxValue;
                    o = l;
                    return l >= min && l <= max;
                case SqlType.Bit:
                    if (v is long || v is double) { o = Convert.ToDouble(v) != 0; return true; }
                    if (s == null) return false;
                    s = s.Trim().ToLowerInvariant();
                    o = s == "1" || s == "true";
                    return s == "1" || s == "0" || s == "true" || s == "false";
                case SqlType.Float: case SqlType.Real:
                    double d;
                    if (v is long || v is double) { o = Convert.ToDouble(v); return true; }
                    if (s == null || !double.TryParse(s.Trim(), NumberStyles.Float, Inv, out d)) return false;
                    o = d;
                    return true;
                case SqlType.Decimal:
                    decimal m;
                    try
                    {
                        if (v is long || v is double) { o = Math.Round(Convert.ToDecimal(v, Inv), c.Scale); return true; }
                    }
                    catch (OverflowException) { return false; }
                    if (s == null || !decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out m)) return false;
                    o = Math.Round(m, c.Scale);
                    return true;
                case SqlType.DateTime: case SqlType.DateTime2:
                    DateTime dt;
                    if (v is byte[] || !SqliteFunctions.TryDate(v, out dt)) return false;
                    o = dt;
                    return true;
                case SqlType.Guid:
                    Guid g;
                    if (v is byte[] && ((byte[])v).Length == 16) { o = new Guid((byte[])v); return true; }
                    if (s == null || !Guid.TryParse(s.Trim(), out g)) return false;
                    o = g;
                    return true;
                case SqlType.NVarChar:
                    if (v is byte[]) return false;
                    o = SqliteFunctions.ToText(v);
                    return true;
                case SqlType.VarBinary:
                    o = v;
                    return v is byte[];
            }
            return false;
        }
        #endregion

        #region Errors
        /// <summary>
        /// SQLite error → SQL Server error number and message.
        /// </summary>
        private SqlError MapError(SqliteException e, TranslatedStatement st)
        {
            string msg = e.Message.Replace("\r", "");
            string detail = msg.Substring(msg.LastIndexOf('\n') + 1).Trim();
            if (st != null) log.Info("SQLite: " + detail + " in: " + st.Sql);
            Match m;
            if ((m = Regex.Match(detail, @"UNIQUE constraint failed: (.+)")).Success)
            {
                var cols = m.Groups[1].Value.Split(',').Select(x => x.Trim()).ToList();
                string table = cols[0].Substring(0, cols[0].LastIndexOf('.'));
                string origin = UniqueOrigin(table, cols.Select(x => x.Substring(x.LastIndexOf('.') + 1)).ToList());
                // SQL Server's 2601 and 2627 messages name the index or constraint and show the
                // duplicate key value; these name neither.
                if (origin == "c")
                    return new SqlError(2601, "Cannot insert duplicate key row in object 'dbo." + table + "' with unique index. The duplicate key value is not shown.", 14);
                return new SqlError(2627, "Violation of " + (origin == "pk" ? "PRIMARY KEY" : "UNIQUE KEY") + " constraint on '" + table + "'. Cannot insert duplicate key in object 'dbo." + table + "'.", 14);
            }
            if ((m = Regex.Match(detail, @"NOT NULL constraint failed: (\S+)\.(\S+)")).Success)
                return new SqlError(515, "Cannot insert the value NULL into column '" + m.Groups[2].Value + "', table '" + Database + ".dbo." + m.Groups[1].Value
                                         + "'; column does not allow nulls. " + (st != null && st.Kind == StatementKind.Update ? "UPDATE" : "INSERT") + " fails.");
            if ((m = Regex.Match(detail, @"no such table: (\S+)")).Success)
                return new SqlError(208, "Invalid object name '" + m.Groups[1].Value + "'.");
            if ((m = Regex.Match(detail, @"no such column: (\S+)")).Success)
                return new SqlError(207, "Invalid column name '" + m.Groups[1].Value.Substring(m.Groups[1].Value.LastIndexOf('.') + 1) + "'.");
            if ((m = Regex.Match(detail, @"ambiguous column name: (\S+)")).Success)
                return new SqlError(209, "Ambiguous column name '" + m.Groups[1].Value + "'.");
            if ((m = Regex.Match(detail, @"near ""(.*)"": syntax error")).Success)
                return new SqlError(102, "Incorrect syntax near '" + m.Groups[1].Value + "'.", 15);
            if (detail.Contains("syntax error") || detail.Contains("incomplete input"))
                return new SqlError(102, "Incorrect syntax near the end of the statement.", 15);
            if (detail.Contains("FOREIGN KEY constraint failed") || detail.Contains("CHECK constraint failed"))
                return new SqlError(547, "The statement conflicted with a " + (detail.Contains("CHECK") ? "CHECK" : "FOREIGN KEY") + " constraint.");
            if ((m = Regex.Match(detail, @"(?:table|index) (\S+) already exists")).Success)
                return new SqlError(2714, "There is already an object named '" + m.Groups[1].Value.Trim('"') + "' in the database.");
            if ((m = Regex.Match(detail, @"no such function: (\S+)")).Success)
                return new SqlError(195, "'" + m.Groups[1].Value + "' is not a recognized built-in function name.", 15);
            // Lock waits end after the 20-second busy timeout with error 1222, where SQL Server by
            // default waits with no time limit unless SET LOCK_TIMEOUT is used.
            if (detail.Contains("locked") || detail.Contains("busy"))
                return new SqlError(1222, "Lock request time out period exceeded.");
            // Any other SQLite error comes back as number 50000, the number SQL Server uses for
            // RAISERROR with a message text, carrying SQLite's own wording.
            return new SqlError(50000, detail);
        }

        /// <summary>Origin ("pk", "u" or "c" for CREATE UNIQUE INDEX) of the unique index on these columns.</summary>
        private string UniqueOrigin(string table, List<string> cols)
        {
            var indexes = new List<string[]>();
            using (var cmd = new SqliteCommand("PRAGMA index_list(\"" + table.Replace("\"", "\"\"") + "\")", conn))
            using (var rd = cmd.ExecuteReader())
                while (rd.Read())
                    if (Convert.ToInt64(rd["unique"]) == 1) indexes.Add(new[] { Convert.ToString(rd["name"]), Convert.ToString(rd["origin"]) });
            foreach (var ix in indexes)
            {
                var ixCols = new List<string>();
                using (var cmd = new SqliteCommand("PRAGMA index_info(\"" + ix[0].Replace("\"", "\"\"") + "\")", conn))
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read()) ixCols.Add(Convert.ToString(rd["name"]));
                if (ixCols.Count == cols.Count && ixCols.All(x => cols.Contains(x, StringComparer.OrdinalIgnoreCase))) return ix[1];
            }
            return "pk";
        }
        #endregion
    }
}
