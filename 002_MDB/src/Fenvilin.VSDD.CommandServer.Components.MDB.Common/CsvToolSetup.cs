/*
 * Holds one tool-setup row as key/value pairs and turns it into a header line or a data line for
 * the CSV. The initializing constructor registers every column with a null value, and that sets
 * the column order both toHDR and toCSV follow. From CSV version 20200 five more columns are
 * added. toHDR writes each column name with a type label, and toCSV converts stored IDs to their
 * public form before writing the values. Both skip the ID column, so headers and values stay
 * aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.ZipItemArchiver;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    class CsvToolSetup : CSVEntityBase
    {
        private bool disposed = false;
        /// <summary>
        /// Uses version 0, so the version-dependent columns are not registered.
        /// </summary>
        internal CsvToolSetup(bool isInitialize)
            : this(isInitialize, 0)
        {
        }
        internal CsvToolSetup(bool isInitialize, int csvVersion)
            : base(new FuncData())
        {
            // Without initialization no column is registered, so the header and row contain only
            // the keys set later.
            if (isInitialize)
            {
                setVal("ID", null);

                // Component Ptagの情報
                setVal("ComponentID", null);
                setVal("Name", null);
                setVal("Type", null);

                // ToolSetup Ptagの情報
                setVal("ProcessID", null);
                setVal("InstanceName", null);
                setVal("InstanceComment", null);
                setVal("SequenceID", null);
                setVal("Category", null);
                setVal("ProcessComment", null);
                setVal("MachineName", null);

                setVal("ProcessType", null);
                setVal("ProcessName", null);

                // ここから
                setVal("NodeName", null);
                setVal("ProcessTimeInSeconds", null);
                setVal("Generator", null);
                setVal("IsMultiToolSetups", null);
                setVal("LayoutName", null);
                setVal("ProgramName", null);
                setVal("CreationTime", null);
                setVal("UpdateTime", null);
                setVal("ProcessStatus", null);
                // ここまで

                // Tooling Ptagの情報
                setVal("ProgramID", null);
                setVal("PunchName", null);
                setVal("DieName", null);
                setVal("SetupNumber", null);

                // Tooling Ptagの情報
                setVal("MaterialName", null);
                setVal("Thickness", null);
                setVal("Material", null);
                // Column names may contain spaces; they go into the header as they are, only
                // HTML-encoded.
                setVal("Open X", null);
                setVal("Open Y", null);

                // Tooling Ptagの情報ここまで

                // PD AttOracleDB情報
                setVal("fullPath", null);
                setVal("ParentID", null);
                setVal("ComponentAdditionalID", null);
                setVal("DirectModeType", null);
                setVal("Material Size X", null);
                setVal("Material Size Y", null);
                setVal("ProgramComment", null);
                setVal("ProgDocType", null);
                setVal("CurrentInstanceFlg", null);
                // ここまで

                setVal("Comment", null);
                setVal("withBMF", null);

                setVal("RelatedID", null);

                setVal("SelsavikType", null);

                setVal("MaterialCode", null);
                setVal("MaterialName_TS", null);

                setVal("CreationTime_CX", null);
                setVal("LastWriteTime_CX", null);

                setVal("SetupFlg", null);

                setVal("Line", null);
                setVal("Obverse", null);

                setVal("RotationAngle", null);
                setVal("AssignmentAngle", null);

                setVal("AssySetupName", null);

                // Version 20200 or above appends these columns after AssySetupName; a lower
                // version leaves them out of both the header and the row.
                if (csvVersion >= 20200)
                {
                    setVal("TypeDetail", null);
                    setVal("FolderPath", null);
                    setVal("NumberOfReference", null);
                    setVal("DisableProcessing", null);
                    setVal("ProgramDisabled", null);
                }
            }
        }

        ~CsvToolSetup()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only drops references held by this instance; the flag makes repeated calls return at
        /// once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                funcdata = null;
                MachineName = null;
                // sb is the buffer that toHDR and toCSV write into, so neither can be used after
                // disposal.
                sb = null;
            }
            disposed = true;
        }
        internal string getHDR()
        {
            return this.toHDR(this);
        }
        /// <summary>
        /// For each key except ID, writes a quote, the HTML-encoded name, SERIALSEPARATOR, a type
        /// label, a quote and CSVSEPARATOR. Names in the lists below get DateTime, long or bool,
        /// and all others get string; for example CreationTime is labelled DateTime and Thickness
        /// string.
        /// </summary>
        internal string toHDR(Dictionary<string, string> vals)
        {
            sb.Length = 0;
            foreach (string key in vals.Keys)
            {
                if ("ID" != key)
                {
                    sb.Append(CSVQUOTE);
                    sb.Append(HttpUtility.HtmlEncode(key));
                    sb.Append(SERIALSEPARATOR);

                    // 日時はDateTime型
                    if (key.Equals("CreationTime") || key.Equals("UpdateTime"))
                    {
                        sb.Append("DateTime");
                    }
                    else if (key.Equals("CompDocCreationTime") || key.Equals("CompDocLastWriteTime")
                        || key.Equals("ProgDocCreationTime") || key.Equals("ProgDocLastWriteTime")
                        || key.Equals("ComponentCreationTime") || key.Equals("ComponentLastWriteTime"))
                    {
                        sb.Append("DateTime");
                    }
                    else if (key.Equals("ProcessTimeInSeconds") || key.Equals("SetupNumber"))
                    {
                        sb.Append("long");
                    }
                    else if (key.Equals("IsMultiToolSetups") || key.Equals("ProcessStatus"))
                    {
                        sb.Append("bool");
                    }
                    else
                    {
                        sb.Append("string");
                    }
                    sb.Append(CSVQUOTE);
                    sb.Append(CSVSEPARATOR);
                }
            }
            // Removes the last character, the separator after the final column; an empty buffer
            // stays empty.
            if (sb.Length > 1)
                sb.Length = (sb.Length - 1);
            return sb.ToString();
        }

        internal string getCSV()
        {
            return this.toCSV(this);
        }
        /// <summary>
        /// sb is cleared at the start, and each call returns its own string. The ID fields are
        /// rewritten in the entry itself, not only in the output.
        /// </summary>
        internal string toCSV(Dictionary<string, string> vals)
        {
            sb.Length = 0;

            // Public ID 変換
            this["ComponentID"] = Fenvilin.VSDD.Components.Component.GetPublicId(this["ComponentID"]);
            if (this.ContainsKey("ProgramID"))
            {
                this["ProgramID"] = IdUtil.GetPublicProgramId(this["ProgramID"]);
            }
            if (this.ContainsKey("CompDocID"))
            {
                this["CompDocID"] = Fenvilin.VSDD.Components.Document.GetPublicId(this["CompDocID"]);
            }
            if (this.ContainsKey("ProgDocID"))
            {
                this["ProgDocID"] = Fenvilin.VSDD.Components.Document.GetPublicId(this["ProgDocID"]);
            }

            // Values follow the same key order and ID skip as toHDR, so each one lines up under
            // its header. A null value gives an empty quoted field.
            foreach (var item in vals)
            {
                string key = item.Key;
                string value = item.Value;
                if ("ID" != key)
                {
                    sb.Append(CSVQUOTE);
                    sb.Append(HttpUtility.HtmlEncode(value));
                    sb.Append(CSVQUOTE);
                    sb.Append(CSVSEPARATOR);
                }
            }
            // Drops the separator after the last value, as in toHDR.
            if (sb.Length > 1)
                sb.Length = (sb.Length - 1);

            return sb.ToString();
        }
    }
}
