// Shared by the bcp and SQL Server stand-ins (BULK INSERT reads the same format files).
using System;

namespace BcpStandIn
{
    /// <summary>
    /// One field line of a non-XML format file: host order, type, prefix, length, "terminator", server order, column, collation.
    /// </summary>
    internal sealed class FormatField
    {
        public bool Unicode;
        public string Terminator;
        public string Column;

        public static FormatField Parse(string line)
        {
            int open = line.IndexOf('"'), close = line.IndexOf('"', open + 1);
            string[] before = line.Substring(0, open).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] after = line.Substring(close + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            bool unicode = before[1] == "SQLNCHAR";
            string bytes = line.Substring(open + 1, close - open - 1).Replace("\\t", "\t").Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\0", "\0");
            // a UTF-16 terminator ("\t\0") is one character
            return new FormatField { Unicode = unicode, Terminator = unicode ? bytes.Replace("\0", "") : bytes, Column = after[1] };
        }
    }
}
