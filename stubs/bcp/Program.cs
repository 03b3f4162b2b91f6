using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BcpStandIn
{
    /// <summary>
    /// Stands in for SQL Server's bcp.exe, as far as vSDD's backup drives it, through SqlClient against the same server:
    ///   bcp db.dbo.table format null [-w] -f fmtFile -S server -U user -P password   writes a non-XML format file
    ///   bcp db.dbo.table out dataFile -f fmtFile -S server -U user -P password        writes the table's rows as the format file says
    /// Character data (SQLNCHAR with -w: UTF-16LE), fields ended by tab and rows by CR LF (bcp's defaults; -t and -r are not read).
    /// As bcp does, NULL is written as an empty field and an empty string as a single NUL character.
    /// File names may use Windows separators ('\'), as they reach the real bcp.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                if (args.Length < 3)
                {
                    throw new ArgumentException("usage: bcp db.dbo.table {format|out} file -f fmtFile -S server -U user -P password [-w]");
                }
                string[] table = args[0].Split('.');
                var connection = new SqlConnectionStringBuilder
                {
                    DataSource = Option(args, "-S"),
                    InitialCatalog = table[0],
                    UserID = Option(args, "-U"),
                    Password = Option(args, "-P"),
                };
                string formatFile = FilePath(Option(args, "-f"));
                using (var conn = new SqlConnection(connection.ConnectionString))
                {
                    conn.Open();
                    switch (args[1].ToLowerInvariant())
                    {
                        case "format":
                            WriteFormat(conn, table[table.Length - 1], formatFile, args.Contains("-w"));
                            break;
                        case "out":
                            Console.WriteLine("{0} rows copied.", Export(conn, table[table.Length - 1], FilePath(args[2]), formatFile));
                            break;
                        default:
                            throw new ArgumentException("not supported: " + args[1]);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }

        /// <summary>Writes the format file of a table: one character field per column.</summary>
        private static void WriteFormat(SqlConnection conn, string table, string formatFile, bool unicode)
        {
            var columns = new List<string>();
            using (var cmd = new SqlCommand("SELECT * FROM [" + table + "] WHERE 1 = 0", conn))
            using (var reader = cmd.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columns.Add(reader.GetName(i));
                }
            }
            string type = unicode ? "SQLNCHAR" : "SQLCHAR", nul = unicode ? "\\0" : "";
            var sb = new StringBuilder("14.0\r\n" + columns.Count + "\r\n");
            for (int i = 0; i < columns.Count; i++)
            {
                string terminator = i < columns.Count - 1 ? "\\t" + nul : "\\r" + nul + "\\n" + nul;
                sb.AppendFormat("{0}\t{1}\t0\t0\t\"{2}\"\t{0}\t{3}\t\"\"\r\n", i + 1, type, terminator, columns[i]);
            }
            File.WriteAllText(formatFile, sb.ToString(), Encoding.ASCII);
        }

        /// <summary>Writes the rows of a table as the format file says; returns the row count.</summary>
        private static int Export(SqlConnection conn, string table, string dataFile, string formatFile)
        {
            string[] lines = File.ReadAllLines(formatFile).Where(l => l.Trim().Length > 0).ToArray();
            var fields = lines.Skip(2).Take(int.Parse(lines[1].Trim())).Select(FormatField.Parse).ToList();
            Encoding encoding = fields.Any(f => f.Unicode) ? (Encoding)new UnicodeEncoding(false, false) : new UTF8Encoding(false);
            string select = "SELECT " + string.Join(", ", fields.Select(f => "[" + f.Column + "]")) + " FROM [" + table + "]";
            int rows = 0;
            using (var cmd = new SqlCommand(select, conn))
            using (var reader = cmd.ExecuteReader())
            using (var writer = new StreamWriter(dataFile, false, encoding))
            {
                while (reader.Read())
                {
                    for (int i = 0; i < fields.Count; i++)
                    {
                        writer.Write(Text(reader.GetValue(i)));
                        writer.Write(fields[i].Terminator);
                    }
                    rows++;
                }
            }
            return rows;
        }

        /// <summary>A value as bcp writes it in character mode.</summary>
        private static string Text(object value)
        {
            if (value is DBNull) return "";
            if (value is string) return (string)value == "" ? "\0" : (string)value;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is byte[]) return BitConverter.ToString((byte[])value).Replace("-", "");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string FilePath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string Option(string[] args, string option)
        {
            int i = Array.IndexOf(args, option);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}
