/*
 * Builds CSV export text from database rows. Each row read from a VSDDDataReader becomes a
 * CsvToolSetup stored under a composite string key. A later row that produces the same key gets
 * the existing entry back, and its columns are written into that entry again. The public
 * SetToolSetupEntity picks one of three key layouts by SortType and then copies every column of
 * the current row as a string; SetToolSetupWithTubeInfo does the same with its own key and flag
 * conversion. RemoveSDDPartOnlyForBend prunes entries after loading, and toCSV, toCSVs and toCSVfs
 * emit a header and rows in key order through one shared StringBuilder, so they must not run at
 * the same time or after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common {

    /// <summary>
    /// Dictionary keyed by the composite row key; it owns its CsvToolSetup values and disposes all
    /// of them in Dispose.
    /// </summary>
    internal class CsvToolSetupFoundEntity : Dictionary<string, CsvToolSetup> , IDisposable {

        /// <summary>
        /// Selects the key layout in the public SetToolSetupEntity: Default keys by instance,
        /// sequence and node; Bend by path plus instance name; Bendv1_2 by path alone.
        /// </summary>
        internal enum SortType {           Default          , Bend          , Bendv1_2 
		}

        private bool disposed;
        /// <summary>
        /// Shared buffer for the three CSV output methods; each sets Length to 0 before use, and
        /// toCSVs and toCSVfs also drop its capacity afterwards.
        /// </summary>
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Invariant-culture date format info, used only for its UniversalSortableDateTimePattern
        /// when DateTime columns are turned into text.
        /// </summary>
        private DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;
        /// <summary>
        /// Passed only to the CsvToolSetup built by the Bend key layout, so it has to be set
        /// through CsvVersion before those rows are loaded.
        /// </summary>
        private int csvVersion;

        #region IDispose member

        /// <summary>
        /// Finalizer path: Dispose(false) only marks the object disposed and leaves the
        /// CsvToolSetup values alone.
        /// </summary>
        ~CsvToolSetupFoundEntity()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Suppresses finalization first, then releases the buffers and disposes every stored
            // CsvToolSetup.
            GC.SuppressFinalize(this);
            Dispose(true);
        }


        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns here, so the values are disposed only once.
            if (disposed)
            {
                return;
            }

            // Only an explicit Dispose touches managed state; after sb is set to null, toCSV,
            // toCSVs and toCSVfs can no longer be used.
            if (disposing)
            {
                // エリア破棄

                this.dtfi = null;
                this.sb = null;
                foreach (CsvToolSetup setup in this.Values)
                {
                    setup.Dispose();
                }
                // Cleared after the loop, because removing entries while enumerating Values would
                // break the enumeration.
                this.Clear();
            }

            this.disposed = true;
        }
        #endregion

        #region private に placeholder を SetToolSetup して返す

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///      placeholder を SetToolSetup して返す</summary>
        /// <param name="fullpath">
        ///      フォルダパス</param>
        /// <returns>
        ///      placeholder エンティティ</returns>
        /// <remarks>
        ///      後勝ち
        /// </remarks>
        /// ----------------------------------------------------------------------------------------------------------
        private CsvToolSetup SetToolSetupEntity(string fullpath, string programID, string additionalID)
        {
            // Key layout for Bendv1_2 and unknown sort types: the path is padded or cut to exactly
            // 512 characters, then program ID and additional ID follow. Example: path "D\A",
            // program "P1" and additional "7" give "D\A", 509 spaces, "P1", "7". Trim strips only
            // the outer ends, so the inner padding stays, and a path longer than 512 characters
            // loses its tail.
            StringBuilder sb = new StringBuilder();
            sb.Append(fullpath);
            sb.Append(' ', 512);
            sb.Length = 512;
            sb.Append(programID);
            sb.Append(additionalID);

            String key = sb.ToString().Trim();
            // Removes any entry keyed by the bare path. When programID and additionalID are both
            // empty, Trim reduces the key to that same path, so the previous entry is dropped and
            // a fresh one is built; in that case the later row wins.
            this.Remove(fullpath);

            CsvToolSetup setup;
            // An existing key returns the same CsvToolSetup, and the caller then writes the
            // current row's columns into it with setVal.
            if (TryGetValue(key, out setup))
            {
                return setup;
            }

            // New entries are created with true and get the path and, when present, the program ID
            // before the row's columns are copied in.
            setup = new CsvToolSetup(true);

            setup["fullPath"] = fullpath;
            if (!String.IsNullOrEmpty(programID))
            {
                setup["ProgramID"] = programID;
            }

            this.Add(key, setup);
            return setup;
        }


        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///      placeholder を SetToolSetup して返す</summary>
        /// <param name="fullpath">
        ///      フォルダパス</param>
        /// <returns>
        ///      placeholder エンティティ</returns>
        /// <remarks>
        ///      後勝ち
        /// </remarks>
        /// ----------------------------------------------------------------------------------------------------------
        private CsvToolSetup SetToolSetupEntity(string fullpath, string programID, string instanceId, string sequenceId, string nodeName, bool isInitialize)
        {

            // Default key layout: instance ID padded to 128 characters, sequence ID to 8 and node
            // name to 128, then the program ID. PadRight never cuts, so a longer value shifts the
            // fields after it. Example: "I1", "3", "N", "P" give "I1", 126 spaces, "3", 7 spaces,
            // "N", 127 spaces, "P". The first three arguments must be non-null.
            StringBuilder sb = new StringBuilder();
            sb.Append(instanceId.PadRight(128, ' '));
            sb.Append(sequenceId.PadRight(8,' '));
            sb.Append(nodeName.PadRight(128, ' '));
            sb.Append(programID);
            
            String key = sb.ToString().Trim();

            CsvToolSetup setup;
            if (TryGetValue(key, out setup))
            {
                return setup;
            }

            // With isInitialize false, as SetToolSetupWithTubeInfo passes, fullPath and ProgramID
            // are not set here; the column copy that follows fills the entry.
            setup = new CsvToolSetup(isInitialize);
            if (isInitialize)
            {
                setup["fullPath"] = fullpath;
                if (!String.IsNullOrEmpty(programID))
                {
                    setup["ProgramID"] = programID;
                }
            }
            this.Add(key, setup);
            return setup;
        }

        private CsvToolSetup SetToolSetupEntity(string fullpath, string programID, string additionalID, string instanceName)
        {
            // Bend key layout: path and instance name together are padded or cut to 512
            // characters, then program ID and additional ID follow, so rows of one path stay apart
            // by instance name.
            StringBuilder sb = new StringBuilder();
            sb.Append(fullpath);
            sb.Append(instanceName);
            sb.Append(' ', 512);
            sb.Length = 512;
            sb.Append(programID);
            sb.Append(additionalID);

            String key = sb.ToString().Trim();
            // Same later-wins rule as the path-only layout, applied to path plus instance name:
            // with both IDs empty the key equals that string, and the old entry is replaced.
            this.Remove(fullpath + instanceName);

            CsvToolSetup setup;
            if (TryGetValue(key, out setup))
            {
                return setup;
            }

            // Only this layout passes csvVersion to the new CsvToolSetup, and it also stores the
            // parent folder of the path under FolderPath.
            setup = new CsvToolSetup(true, this.csvVersion);

            setup["FolderPath"] = vSDDPath.GetParentFolderPath(fullpath);
            setup["fullPath"] = fullpath;
            if (!String.IsNullOrEmpty(programID))
            {
                setup["ProgramID"] = programID;
            }

            this.Add(key, setup);
            return setup;
        }


        #endregion

        /// ----------------------------------------------------------------------------------------------------------
        /// <summary>
        ///      SortType の選択により placeholder を SetToolSetup して返す</summary>
        /// <param name="fullpath">
        ///      フォルダパス</param>
        /// <param name="reader">
        ///      VSDD DataReader </param>
        /// <param name="sortType">
        ///      SortType.Default or Bend</param>
        /// <returns>
        ///      placeholder エンティティ</returns>
        /// <remarks>
        ///      後勝ち
        /// </remarks>
        /// ----------------------------------------------------------------------------------------------------------
        internal CsvToolSetup SetToolSetupEntity(string fullpath, string programID, string additionalID, VSDDDataReader reader, SortType sortType)
        {
            // Stays null, and nothing is added to the dictionary, when reader is null.
            CsvToolSetup setup = null;

            if (reader != null)
            {
                switch (sortType)
                {
                    case SortType.Default:
                        {
                            String instanceName = reader.GetValue("InstanceName").ToString();
                            String sequenceId = reader.GetValue("SequenceID").ToString();
                            String nodeName = reader.GetValue("NodeName").ToString();

                            setup = SetToolSetupEntity(fullpath, programID, instanceName, sequenceId, nodeName, true);
                        }
                        break;

                    case SortType.Bend:
                        {
                            String instanceName = reader.GetValue("InstanceName").ToString();
                            setup = SetToolSetupEntity(fullpath, programID, additionalID, instanceName);
                        }
                        break;

                    case SortType.Bendv1_2:
                        setup = SetToolSetupEntity(fullpath, programID, additionalID);
                        break;

                    default:
                        setup = SetToolSetupEntity(fullpath, programID, additionalID);
                        break;
                }

                {
                    // Every column, including those already used in the key, is written into the
                    // entry with setVal, so a reused entry receives the values of the current row.
                    int mxI = reader.FieldCount;                                // 残りフィールドをコンバート
                    for (int i = 0; i < mxI; i++)
                    {
                        String colName = reader.GetName(i);      
                        string val = null;

                        object value = reader.GetValue(i);

                        if (value is string)
                        {
                            val = value as string;
                        }
                        else if (value is DateTime)
                        {
                            DateTime dt = (DateTime)value;
                            // Any date in December 1899, not only the 30th, and DateTime.MinValue
                            // become an empty string.
                            if (dt.Year == 1899 && dt.Month == 12 || dt == DateTime.MinValue)
                            {
                                // 1899/12/30 00:00:00 は 初期値なので空文字列に変換する
                                val = string.Empty;
                            }
                            else
                            {
                                // Example: 2021-03-04 05:06:07 becomes "2021-03-04 05:06:07Z"; the
                                // Z is literal text of the pattern, and no time-zone conversion is
                                // done.
                                val = ((DateTime)value).ToString(dtfi.UniversalSortableDateTimePattern);
                            }
                           
                        }                        
                        else
                        {
                            // Other types use their own ToString; a DBNull value gives an empty
                            // string here.
                            val = value.ToString();
                        }

                        setup.setVal(colName, val);
                    }
                }
            }
            return setup;
        }

        internal CsvToolSetup SetToolSetupWithTubeInfo(VSDDDataReader reader)
        {
            CsvToolSetup setup = null;

            if (reader != null)
            {
                String instanceName = reader.GetValue("InstanceName").ToString();
                String sequenceId = reader.GetValue("SequenceID").ToString();
                String nodeName = reader.GetValue("NodeName").ToString();
                String programID = reader.GetValue("ProgramID").ToString();

                // Uses the Default key layout with the row's ProgramID and an empty path;
                // isInitialize false leaves fullPath and ProgramID to the column copy below.
                setup = SetToolSetupEntity(String.Empty, programID, instanceName, sequenceId, nodeName , false);
                {
                    int mxI = reader.FieldCount;                                // 残りフィールドをコンバート
                    for (int i = 0; i < mxI; i++)
                    {
                        String colName = reader.GetName(i);

                        // SequenceID is part of the key but, unlike in SetToolSetupEntity, is not
                        // copied as a column.
                        if (string.Compare(colName, "SequenceID", true) != 0)
                        {
                            String val = null;
                        object value = reader.GetValue(i);

                        if (value is string)
                        {
                            val = value as string;
                        }
                        else if (value is DateTime)
                        {
                            DateTime dt = (DateTime)value;
                            // Same empty-date rule as in SetToolSetupEntity: December 1899 or
                            // DateTime.MinValue gives an empty string.
                            if (dt.Year == 1899 && dt.Month == 12 || dt == DateTime.MinValue)
                            {
                                // 1899/12/30 00:00:00 は 初期値なので空文字列に変換する
                                val = string.Empty;
                            }
                            else
                            {
                                val = ((DateTime)value).ToString(dtfi.UniversalSortableDateTimePattern);
                            }

                        }
                        else
                        {
                            // These six flag columns, compared ignoring case, become "True" for 1
                            // and "False" for any other value; a DBNull value passes through and
                            // becomes an empty string.
                            if (  string.Compare(colName, "IsInner", true) == 0
                               || string.Compare(colName, "IsAttribute", true) == 0
                               || string.Compare(colName, "UseAttribute", true) == 0
                               || string.Compare(colName, "EnableRotate", true) == 0
                               || string.Compare(colName, "EnableFlip", true) == 0
                               || string.Compare(colName, "IsSeamLine", true) == 0)
                            {
                                if (value != System.DBNull.Value)
                                {
                                    // The unboxing cast requires the column to arrive as a byte; a
                                    // value boxed as any other numeric type fails with
                                    // InvalidCastException.
                                    if ((byte)value == 1)
                                    {
                                        value = bool.TrueString;
                                    }
                                    else
                                    {
                                        value = bool.FalseString;
                                    }
                                }
                            }
                            val = value.ToString();
                        }

                        setup.setVal(colName, val);
                    }
                }
            }
            }
            return setup;
        }

        internal void RemoveSDDPartOnlyForBend()
        {
            // Drops SDD entries that another entry points to. The first pass maps the key of each
            // entry whose Type is SDD or SDD-B, in any case, to its ComponentID, and collects
            // every non-empty RelatedID. The second pass removes each SDD entry whose ComponentID
            // equals a RelatedID, ignoring case. Example: a row with RelatedID "c7" removes the
            // SDD entry with ComponentID "C7", while the referring row stays.
            List<String> relatedIds = new List<String>();
            Dictionary<String, String> sddinfoList = new Dictionary<String, String>();

            foreach (KeyValuePair<String, CsvToolSetup> pair in this)
            {
                if (string.Compare(pair.Value["Type"], "SDD", true) == 0
                 || string.Compare(pair.Value["Type"], "SDD-B", true) == 0)
                {
                    sddinfoList.Add(pair.Key, pair.Value["ComponentID"]);
                }

                if (pair.Value.ContainsKey("RelatedID"))
                {
                    String relatedId = pair.Value["RelatedID"];
                    if (!String.IsNullOrEmpty(relatedId))
                    {
                        relatedIds.Add(relatedId);
                    }
                }
            }

            foreach (String unitsRelId in relatedIds)
            {
                foreach(KeyValuePair<String,String> sddinfo in sddinfoList)
                {
                    if (string.Compare(unitsRelId , sddinfo.Value, true) == 0)
                    {
                        // Removing from this dictionary does not disturb the loops, which
                        // enumerate the two local collections; a second removal of the same key
                        // finds nothing and does nothing.
                        this.Remove(sddinfo.Key);
                    }
                }

            }

        }
            
        internal string toCSV()
        {
            // Entries are sorted by key with the default string comparer, so output order follows
            // the key layouts built above.
            var query = from x in this
                        orderby x.Key
                        select x;

            sb.Length = 0;
            // The text starts with a line separator, then the header taken from the first sorted
            // entry only, then one line per entry; an empty dictionary gives just the separator.
            sb.Append(CSVEntityBase.LINESEPARATOR);
            int i = 0;
            foreach (KeyValuePair<string, CsvToolSetup> pair in query)
            {
                CsvToolSetup setup = pair.Value;

                // ヘッダー出力は1行目のみ
                if (i == 0)
                {
                    sb.Append(setup.getHDR());
                    sb.Append(CSVEntityBase.LINESEPARATOR);
                }

                sb.Append(setup.getCSV());
                sb.Append(CSVEntityBase.LINESEPARATOR);
                i++;
            }
            return sb.ToString();
        }


        internal List<string> toCSVs()
        {
            // Returns the header as the first string and then one string per entry, each ending in
            // a line separator; unlike toCSV there is no leading separator, and an empty
            // dictionary gives an empty list.
            List<string> csv = new List<string>();

            var query = from x in this
                        orderby x.Key
                        select x;

            sb.Length = 0;
            int i = 0;
            foreach (KeyValuePair<string, CsvToolSetup> pair in query)
            {
                CsvToolSetup setup = pair.Value;

                // ヘッダー出力は1行目のみ
                if (i == 0)
                {
                    sb.Append(setup.getHDR());
                    sb.Append(CSVEntityBase.LINESEPARATOR);
                    csv.Add(sb.ToString());
                    sb.Length = 0;
                    i++;
                }

                sb.Append(setup.getCSV());
                sb.Append(CSVEntityBase.LINESEPARATOR);
                csv.Add(sb.ToString());
                sb.Length = 0;
                 i++;
           }
            // Capacity 0 releases the buffer's memory; the builder grows again on the next call.
            sb.Capacity = 0;
            return csv;
        }


        internal List<string> toCSVfs(ref Stream fp)
        {
            StreamWriter sw = null;
            string fname = null;
            bool created = false;
            try
            {
                // Above one million entries the lines go to a temporary file instead of the list;
                // the list still gets one empty string per header or row line, so its count is the
                // same either way.
                if (this.Count > 1000000)
                {
                    fname = Path.GetTempFileName();
                    sw = new StreamWriter(fname);
                    logger.DebugFormat("Path.GetTempFileName 207 START value = {0}", fname);
                }
                
                List<string> csv = new List<string>();

                var query = from x in this
                            orderby x.Key
                            select x;

                sb.Length = 0;
                int i = 0;
                foreach (KeyValuePair<string, CsvToolSetup> pair in query)
                {
                    CsvToolSetup setup = pair.Value;

                    // ヘッダー出力は1行目のみ
                    if (i == 0)
                    {
                        sb.Append(setup.getHDR());
                        sb.Append(CSVEntityBase.LINESEPARATOR);
                        if (sw != null)
                        {
                            sw.Write(sb.ToString());
                            csv.Add(string.Empty);
                        }
                        else
                        {
                            csv.Add(sb.ToString());
                        }
                        sb.Length = 0;
                        i++;
                    }

                    sb.Append(setup.getCSV());
                    sb.Append(CSVEntityBase.LINESEPARATOR);
                    if (sw != null)
                    {
                        sw.Write(sb.ToString());
                        csv.Add(string.Empty);
                    }
                    else
                    {
                        csv.Add(sb.ToString());
                    }
                    sb.Length = 0;
                    i++;
                }
                sb.Capacity = 0;

                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                    // The caller receives a read-only stream opened with DeleteOnClose, so the
                    // temporary file disappears when the caller closes fp; below the threshold fp
                    // is left unchanged.
                    fp = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read, 8, FileOptions.DeleteOnClose);
                    created = true;
                }

                return csv;
            }
            finally
            {
                // If the stream was not handed over, for example because writing threw, the
                // temporary file is deleted here, and a failed delete is ignored.
                if (!created)
                {
                    if (fname != null && File.Exists(fname))
                    {
                        try
                        {
                            File.Delete(fname);
                        }
                        catch
                        {
                        }
                        logger.DebugFormat("Path.GetTempFileName 207 END value = {0}", fname);
                    }
                }
            }
        }

        /// <summary>
        /// Only the Bend layout reads this value, when it creates a new entry; entries created
        /// before a change keep the version they were built with.
        /// </summary>
        public int CsvVersion
        {
            get
            {
                return this.csvVersion;
            }
            set
            {
                this.csvVersion = value;
            }
        }

        #region String Sort compare
        /// <summary>
        /// Culture-aware comparer with StringSort, where hyphens and apostrophes compare as
        /// ordinary symbols placed before letters and digits instead of getting their special
        /// word-sort weight.
        /// </summary>
        public class StringSortCompare : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return string.Compare(x, y, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.StringSort);
            }
        }
        #endregion



        #region log

        /// <summary>
        /// Class logger, used by toCSVfs to record the temporary file name when it is created and
        /// when it is deleted.
        /// </summary>
        static readonly private log4net.ILog logger = log4net.LogManager.GetLogger(
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

    }
}
