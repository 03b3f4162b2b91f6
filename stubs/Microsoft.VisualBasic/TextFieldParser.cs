// Stands in for Microsoft's Microsoft.VisualBasic.dll on Mono, with only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.VisualBasic.FileIO
{
    /// <summary>
    /// Kind of text file a TextFieldParser reads (only Delimited).
    /// </summary>
    public enum FieldType
    {
        Delimited = 0,
    }

    /// <summary>
    /// Reads a delimited text file field by field, as Microsoft's parser does with its defaults:
    /// fields may be enclosed in quotes (a doubled quote inside stands for one quote, a quoted field may span lines),
    /// white space around fields is trimmed, blank lines are skipped.
    /// </summary>
    public class TextFieldParser : IDisposable
    {
        #region Fields
        private readonly StreamReader reader;
        private string[] delimiters = new string[0];
        /// <summary>next data line, read ahead by EndOfData</summary>
        private string nextLine;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens the file; a byte order mark overrides the given encoding.
        /// </summary>
        public TextFieldParser(string path, Encoding defaultEncoding)
        {
            reader = new StreamReader(path, defaultEncoding, true);
        }
        #endregion

        #region Properties
        /// <summary>Kind of file (only Delimited is read).</summary>
        public FieldType TextFieldType { get; set; } = FieldType.Delimited;

        /// <summary>True when no data line is left.</summary>
        public bool EndOfData => PeekDataLine() == null;
        #endregion

        #region Public Methods
        /// <summary>Sets the field delimiters.</summary>
        public void SetDelimiters(params string[] delimiters)
        {
            this.delimiters = delimiters ?? new string[0];
        }

        /// <summary>
        /// Reads the fields of the next data line (more lines when a quoted field spans them); null at the end.
        /// </summary>
        public string[] ReadFields()
        {
            string text = PeekDataLine();
            nextLine = null;
            if (text == null) return null;

            var fields = new List<string>();
            int pos = 0;
            while (true)
            {
                int start = SkipWhite(text, pos);
                if (start < text.Length && text[start] == '"')
                {
                    var field = new StringBuilder();
                    int i = start + 1;
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            string more = ReadRawLine();
                            if (more == null) throw new InvalidDataException("Quoted field is not closed: " + text);
                            text += more;
                        }
                        else if (text[i] != '"') field.Append(text[i++]);
                        else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i += 2; }
                        else break;
                    }
                    fields.Add(field.ToString());
                    pos = SkipWhite(text, i + 1);
                }
                else
                {
                    pos = start;
                    while (pos < text.Length && !IsLineEnd(text[pos]) && DelimiterAt(text, pos) == null) pos++;
                    int end = pos;
                    while (end > start && IsWhite(text[end - 1])) end--;
                    fields.Add(text.Substring(start, end - start));
                }

                if (pos >= text.Length || IsLineEnd(text[pos])) return fields.ToArray();
                string delimiter = DelimiterAt(text, pos);
                if (delimiter == null) throw new InvalidDataException("Unexpected text after a quoted field: " + text);
                pos += delimiter.Length;
            }
        }

        /// <summary>Closes the file.</summary>
        public void Dispose()
        {
            reader.Dispose();
        }
        #endregion

        #region Private Methods
        /// <summary>Next line that is not blank, kept until ReadFields takes it.</summary>
        private string PeekDataLine()
        {
            while (nextLine == null)
            {
                string line = ReadRawLine();
                if (line == null) return null;
                if (line.Trim().Length > 0) nextLine = line;
            }
            return nextLine;
        }

        /// <summary>One line with its line break (CR, LF or CRLF); null at the end of the file.</summary>
        private string ReadRawLine()
        {
            var line = new StringBuilder();
            int c;
            while ((c = reader.Read()) >= 0)
            {
                line.Append((char)c);
                if (c == '\n') break;
                if (c == '\r')
                {
                    if (reader.Peek() == '\n') line.Append((char)reader.Read());
                    break;
                }
            }
            return line.Length == 0 ? null : line.ToString();
        }

        private string DelimiterAt(string text, int pos)
        {
            foreach (var d in delimiters)
                if (d.Length > 0 && string.CompareOrdinal(text, pos, d, 0, d.Length) == 0) return d;
            return null;
        }

        private static bool IsLineEnd(char c) => c == '\r' || c == '\n';

        /// <summary>White space that is neither a line break nor part of a delimiter.</summary>
        private bool IsWhite(char c)
        {
            if (!char.IsWhiteSpace(c) || IsLineEnd(c)) return false;
            foreach (var d in delimiters)
                if (d.IndexOf(c) >= 0) return false;
            return true;
        }

        private int SkipWhite(string text, int pos)
        {
            while (pos < text.Length && IsWhite(text[pos])) pos++;
            return pos;
        }
        #endregion
    }
}
