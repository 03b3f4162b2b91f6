/*
 * Turns a component record and its nested data into one CSV row whose columns are the values of a
 * string dictionary. CSVEntityBase is that dictionary plus side lists of child IDs, attributes,
 * documents, machine names and process instances. CsvComponent registers its keys in a fixed
 * sequence chosen by a version number, and CsvDocument does the same for the documents attached to
 * a component. Callers fill values through setVal and the add methods, then call getCSV. getCSV
 * runs toCSV, which passes each key through GetString so that list-backed keys become delimited
 * single strings built by toSingleString on a shared StringBuilder. GetString sets each list it
 * serializes to null, so a component can be written only once, and Dispose then releases what is
 * left, including any documents still held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// Class for documents
    /// </summary>
    class CsvDocument:CSVEntityBase
    {
        /// <summary>
        /// Disposed flag
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// List of attributes
        /// </summary>
        internal System.Collections.Generic.List<string> attributes = new List<string>();

        /// <summary>
        /// The CSV document.
        /// </summary>
        /// <param name="funcData"></param>
        internal CsvDocument(FuncData funcData)
            : this(funcData, 0)
        {

        }

        /// <summary>
        /// The CSV document.
        /// </summary>
        /// <param name="funcData"></param>
        /// <param name="versionno"></param>
        internal CsvDocument(FuncData funcData, Int32 versionno)
            : base(funcData)
        {
            // Registers the twelve document keys. Every value starts empty except ComputerName and
            // ServiceName.
            this.setVal("ID", string.Empty);
            this.setVal("Comment", string.Empty);
            this.setVal("CreationTime", string.Empty);
            this.setVal("LastWriteTime", string.Empty);
            this.setVal("FullPath", string.Empty);
            this.setVal("Path", string.Empty);
            this.setVal("Name", string.Empty);
            this.setVal("ParentPath", string.Empty);
            this.setVal("ParentID", string.Empty);
            // MachineName here already holds funcData.CalledServerName, because the base
            // constructor overwrites the Environment.MachineName field initializer before this
            // body runs.
            this.setVal("ComputerName", this.MachineName);
            this.setVal("ServiceName", Service.SERVICE_NAME);
            this.setVal("AttributeSerialString", string.Empty);
            // Twelve matches the number of keys just registered, so toCSV on a document would
            // write every column. getSingled does not consult this cap and serializes all keys by
            // Count.
            this._maxCol = 12;
        }

        /// <summary> 
        /// Add attribute to ListAttributesCount
        /// </summary>
        /// <param name="Name">Attribute name</param>
        /// <param name="Val">Attribute value</param>
        internal void addAttribnute(string Name, string Val)
        {
            // Each attribute is stored as its own two-item single string. For Name "Color" and Val
            // "Red" the entry is SERIALHEADER, "2", SERIALSEPARATOR, "Color", SERIALSEPARATOR,
            // "Red". The list used is the one declared in CsvDocument, which hides the base class
            // field of the same name.
            string attribute = toSingleString(2, new System.Collections.Generic.List<string> { Name, Val });
            this.attributes.Add(attribute);
        }

        /// <summary>
        /// Allocate characters
        /// </summary>
        /// <returns></returns>
        internal string getSingled()
        {
            // Writes the document's accumulated attributes into the dictionary first, so the
            // enumeration below picks them up as the AttributeSerialString value. With two
            // attributes the value is header, "2", separator, then the two entries built by
            // addAttribnute, each itself a header-prefixed string.
            this["AttributeSerialString"] = toSingleString(this.attributes.Count, this.attributes);
            // IDs are rewritten in place through GetPublicId, so the stored values change. A
            // second call to getSingled would feed already converted IDs through GetPublicId
            // again, so call it once per document.
            this["ID"] = Fenvilin.VSDD.Components.Component.GetPublicId(this["ID"]);
            this["ParentID"] = Fenvilin.VSDD.Components.Component.GetPublicId(this["ParentID"]);

            // Only the values are kept, in the dictionary's enumeration order. Key names are not
            // written, so position alone identifies each field in the result.
            List<string> allValues = new System.Collections.Generic.List<string>();
            foreach (System.Collections.Generic.KeyValuePair<string, string> kv in this)
            {
                allValues.Add(kv.Value);
            }
            // Passing this.Count rather than _maxCol serializes every key, including any added
            // later through setVal. No HTML encoding happens here; the whole string is encoded
            // once, when the owning component's toCSV writes its DocumentSerialString column.
            return this.toSingleString(this.Count, allValues);
        }

        #region IDisposable Support
        /// <summary>
        /// Deconstructor for documents.
        /// </summary>
        ~CsvDocument()
        {
            // Dispose of earnestly
            this.Dispose(false);
        }

        /// <summary>
        /// To dispose the documents only if the variable is not disposed.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Returns early on repeat calls. The C# finalizer of this class chains into
            // CSVEntityBase's finalizer, and both call the virtual Dispose(false), so this
            // override can run twice during finalization.
            if (this.disposed)
            {
                return;
            }
            // Only an explicit Dispose passes true. On the finalizer path, references are left
            // alone and the object is just marked disposed.
            if (disposing)
            {
                // After this, toSingleString and getSingled would fail on the null StringBuilder
                // and list, so the document must already have been serialized.
                this.funcdata = null;
                this.MachineName = null;
                this.sb = null;
                this.attributes = null;
            }
            this.disposed = true;
        }
        #endregion IDisposable Support
    }

    /// <summary>
    /// Class for CSV component
    /// </summary>
    internal class CSVEntityBase : System.Collections.Generic.Dictionary<string, string>, IDisposable
    {
        #region IDisposable
        /// <summary>Determines Disposed flag </summary>
        private bool disposed = false;

        #region Dispose

        /// <summary>IDisposable.</summary>
        public void Dispose()
        {
            // Suppressing finalization first means the finalizer will not later run Dispose(false)
            // for an object that was disposed explicitly.
            GC.SuppressFinalize(this);
            // Dispose(true) dispatches to the most derived override. CsvDocument and CsvComponent
            // replace this method without calling it, so for them only their own disposed flag is
            // set.
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// To dispose component only if variable is not disposed
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return here, so Dispose may be called any number of times.
            if (this.disposed)
            {
                return;
            }
            // Clears only the fields declared in this class. The derived overrides clear their own
            // lists in addition to these.
            if (disposing)
            {
                this.sb = null;
                this.funcdata = null;
                this.MachineName = null;
            }
            this.disposed = true;
        }

        /// <summary> Deconstructor  </summary>
        ~CSVEntityBase()
        {
            // Dispose of earnestly
            this.Dispose(false);
        }

        #endregion IDisposable

        #region variables

        /// <summary>Processing version number</summary>
        internal Int32 _csvversionno = 0;
        /// <summary>
        /// Upper limit on the number of columns toCSV writes. The default 0 never matches, because
        /// the column counter is already 1 at its first comparison, so an object with no limit set
        /// writes every value.
        /// </summary>
        internal Int32 _maxCol = 0;

        /// <summary>Line separator</summary>
        internal static readonly char[] LINESEPARATOR = { '\x0D', '\x0A' };
        /// <summary>CSV separator </summary>
        internal static readonly char CSVSEPARATOR = ',';
        /// <summary>CSV quotes</summary>
        internal static readonly char CSVQUOTE = '"';
        /// <summary>Single string separator</summary>
        internal static readonly char SERIALSEPARATOR = '\x0C';
        /// <summary>Single string head</summary>
        internal static readonly char SERIALHEADER = '\x07';

        /// <summary>FuncData</summary>
        internal FuncData funcdata;

        /// <summary>StringBuilder of the subject</summary>
        internal System.Text.StringBuilder sb;

        /// <summary> Storing machine names </summary>
        internal string MachineName = System.Environment.MachineName;

        /// <summary> Subordinate ID </summary>
        internal List<string> childIDs = new List<string>();

        /// <summary> Attribute Name / Attribute value pair Serialize information </summary>
        internal List<string> attributes = new List<string>();

        /// <summary> Document Information Serialization information </summary>
        internal Dictionary<string, CsvDocument> documents = new Dictionary<string, CsvDocument>();

        /// <summary> Bending used bending machine list </summary>
        internal List<string> bendingMachineNames = new List<string>();
        /// <summary> Bending With robot Used bending machine list </summary>
        internal List<string> robotBendingMachineNames = new List<string>();
        /// <summary> Bright baking machine used list </summary>
        internal List<string> blankingLaserMachineNames = new List<string>();
        /// <summary> Bright baking machine used list </summary>
        internal List<string> blankingPunchMachineNames = new List<string>();
        /// <summary> Bright baking machine used list </summary>
        internal List<string> blankingPunchLaserMachineNames = new List<string>();
        /// <summary> Welding Robot used machine list </summary>
        internal List<string> weldingMachineNames = new List<string>();

        /// <summary> Process Instance </summary>
        public List<string> processInstances = new List<string>();
        #endregion variables

        #region Procedure

        /// <summary> Class constructor </summary>
        /// <param name="funcdata"> FuncData</param>
        internal CSVEntityBase(FuncData funcData)
        {
            this.funcdata = funcData;
            // funcData must not be null. Its CalledServerName replaces the Environment.MachineName
            // default, and both derived constructors copy that name into the ComputerName key.
            this.MachineName = funcData.CalledServerName;
            // One StringBuilder per object is shared by every toSingleString call. It is reset on
            // each call, and ClearString or Dispose set it to null.
            this.sb = new System.Text.StringBuilder();
        }

        #endregion

        /// <summary>  Converted to CSV format </summary>
        /// <param name="vals"> target dictionary</param>
        /// <returns>CSV format string</returns>
        internal string toCSV(Dictionary<string,string> vals)
        {
            // i counts the columns written, for the _maxCol cap. n counts the entries still to
            // come, so that no separator follows the last one.
            Int32 i = 0;
            Int32 n = vals.Values.Count;
            System.Text.StringBuilder tmpsb = new System.Text.StringBuilder();
            try
            {
                // Trace with three entries and _maxCol 2: the first pass leaves n at 2 and i at 1
                // and appends a comma. The second leaves n at 1 and i at 2 and stops at the cap,
                // giving two quoted fields and no trailing comma. An empty dictionary returns an
                // empty string.
                foreach (KeyValuePair<string,string> kv in vals)
                {
                    n--;
                    tmpsb.Append(CSVQUOTE);
                    // GetString swaps list-backed keys for their serialized form and passes other
                    // values through. It reads IDs and lists from this object rather than from
                    // vals, which matches only when vals is this object, as getCSV passes.
                    // HtmlEncode turns a double quote in the data into &quot;, so the surrounding
                    // CSVQUOTE characters cannot be closed early.
                    tmpsb.Append(HttpUtility.HtmlEncode(GetString(kv.Key, kv.Value)));
                    tmpsb.Append(CSVQUOTE);
                    i++;
                    // Breaking when n reaches 0 keeps the last field free of a trailing separator.
                    // The _maxCol check then drops any keys beyond the column count set by the
                    // constructor.
                    if (n == 0) break;
                    if (i == _maxCol) break;
                    if (n != 0) tmpsb.Append(CSVSEPARATOR);
                }
                return tmpsb.ToString();
            }
            finally
            {
                tmpsb = null;
            }
        }

        /// <summary>
        /// Chooses the text written for one column by key name. Keys backed by side lists are
        /// serialized here, and the list is then set to null, so a second pass over the same object
        /// would fail on the null lists. Keys without a case return the stored value unchanged.
        /// </summary>
        private string GetString(string key, string val)
        {
            string ret = default(string);

            switch (key)
            {
                // The value stored under this key is ignored. Child IDs are converted to public
                // form one by one and written as a single string. With no children the result is
                // just the header, "0" and a separator.
                case "SubComponentIDs":
                    List<string> childIDsTmp = new List<string>();
                    foreach (String tmpid in childIDs)
                    {
                        childIDsTmp.Add(Component.GetPublicId(tmpid));
                    }
                    ret = this.toSingleString(childIDsTmp.Count, childIDsTmp);
                    childIDs = null;
                    childIDsTmp = null;
                    break;
                case "AttributeSerialString":
                    ret = toSingleString(attributes.Count, attributes);
                    attributes = null;
                    break;
                // Each document is flattened with getSingled on its own StringBuilder, so this
                // object's buffer is not disturbed. The column holds a single string of single
                // strings: with two documents it is header, "2", separator, document one,
                // separator, document two. The map is dropped afterwards, which is why
                // CsvComponent.Dispose checks it for null.
                case "DocumentSerialString":
                    List<string> docs = new List<string>();
                    foreach (KeyValuePair<string, CsvDocument> item in documents)
                    {
                        docs.Add(item.Value.getSingled());
                    }
                    ret = toSingleString(docs.Count, docs);
                    documents = null;
                    docs = null;
                    break;
                // ID and RelatedID are read from this object rather than from val and converted
                // with GetPublicId.
                case "ID":
                    ret = Component.GetPublicId(this["ID"]);
                    break;
                // ParentID may hold several IDs joined by '$'. Each part is converted separately
                // and the parts are rejoined with '$', so "a$b" becomes the public form of a, then
                // $, then the public form of b. The length check places a separator only between
                // parts.
                case "ParentID":
                    string[] parentIDs = this["ParentID"].Split('$');
                    System.Text.StringBuilder sbTmp = new System.Text.StringBuilder();
                    foreach (string parentID in parentIDs)
                    {
                        if (sbTmp.Length > 0)
                        {
                            sbTmp.Append("$");
                        }
                        sbTmp.Append(Component.GetPublicId(parentID));
                    }
                    ret = sbTmp.ToString();
                    sbTmp = null;
                    break;
                // Machine lists are written in a fixed order: blanking punch, blanking laser,
                // blanking punch-laser, bending, welding. Each is its own single string inside an
                // outer one. The robot bending list is added only when _csvversionno is at least
                // 20160507, so the outer count is 5 below that and 6 from it on.
                case "ToolSetupMachineNames":
                    List<string> toolSetupMacithNames = new List<string>();
                    string strBlankingPunch = this.toSingleString(blankingPunchMachineNames.Count, blankingPunchMachineNames);
                    string strBlankingLaser = this.toSingleString(blankingLaserMachineNames.Count, blankingLaserMachineNames);
                    string strBlankingPunchLaser = this.toSingleString(blankingPunchLaserMachineNames.Count, blankingPunchLaserMachineNames);
                    string strBending = this.toSingleString(bendingMachineNames.Count, bendingMachineNames);
                    string strWelding = this.toSingleString(weldingMachineNames.Count, weldingMachineNames);
                    string strRobotBending = this.toSingleString(robotBendingMachineNames.Count, robotBendingMachineNames);
                    toolSetupMacithNames.Add(strBlankingPunch);
                    toolSetupMacithNames.Add(strBlankingLaser);
                    toolSetupMacithNames.Add(strBlankingPunchLaser);
                    toolSetupMacithNames.Add(strBending);
                    toolSetupMacithNames.Add(strWelding);
                    if (_csvversionno >= 20160507)
                    {
                        toolSetupMacithNames.Add(strRobotBending);
                    }
                    ret = this.toSingleString(toolSetupMacithNames.Count, toolSetupMacithNames);
                    // All six lists are released, even when the robot bending list was left out of
                    // the output.
                    blankingPunchMachineNames = null;
                    blankingLaserMachineNames = null;
                    blankingPunchLaserMachineNames = null;
                    bendingMachineNames = null;
                    weldingMachineNames = null;
                    robotBendingMachineNames = null;
                    toolSetupMacithNames = null;
                    break;
                // Process instances are already two-item single strings from addProcessInstance,
                // so this column nests them one level deeper.
                case "ProcessInstanceSerialString":
                    ret = toSingleString(processInstances.Count, processInstances);
                    processInstances = null;
                    break;
                case "RelatedID":
                    ret = Component.GetPublicId(this["RelatedID"]);
                    break;
                default:
                    // Plain keys such as Name, Comment or the with flags are written exactly as
                    // stored.
                    ret = val;
                    break;
            }
            return ret;
        }

        /// <summary> Make a single string </summary>
        /// <returns></returns>
        internal string toSingleString(Int32 count, List<string> values)
        {
            // Resetting Length reuses the shared buffer, and ToString returns a new string each
            // time. Earlier results therefore stay valid when they are nested into a later call.
            // The buffer must not be null, which it is after ClearString or Dispose.
            this.sb.Length = 0;
            this.sb.Append(SERIALHEADER);
            // count is written as decimal text between the header and the first separator. Every
            // caller in this file passes the list's own Count.
            this.sb.Append(count);
            this.sb.Append(SERIALSEPARATOR);
            // The separator logic relies on count equaling the number of values. For count 3 and
            // values A, B, C, n falls to 2, 1 and 0, so separators follow only A and B. An empty
            // list with count 0 yields just header, "0", separator.
            Int32 n = count;
            foreach (System.String val in values)
            {
                n--;
                this.sb.Append(val);
                if (n != 0) this.sb.Append(SERIALSEPARATOR);
            }
            return this.sb.ToString();
        }

        /// <summary> Set value </summary>
        /// <param name="desc">parameter</param>
        /// <param name="Val">value</param>
        internal void setVal(string desc, string Val)
        {
            try
            {

                // The Dictionary indexer adds a new key or overwrites an existing one, so repeated
                // calls with the same key keep one column. A key not registered by a constructor
                // raises Count above _maxCol, and toCSV then writes only _maxCol values.
                this[desc] = Val;
            }
            catch
            {
                // The indexer fails only for a null key, and that failure is reported as an
                // ArgumentException naming the stored ID, the key and the value. Reading
                // this["ID"] relies on the ID key existing, which the CsvDocument and CsvComponent
                // constructors register first.
                throw new ArgumentException(this["ID"] + " " + desc + " " + Val + " is Invalid.");
            }
        }

        /// <summary>
        /// Drops the shared buffer. Afterwards toSingleString throws, and with it getCSV,
        /// addAttribute, deleteAttribute, addProcessInstance and getSingled, so this belongs after
        /// the row has been produced.
        /// </summary>
        public void ClearString()
        {
            this.sb = null;
        }
    }

    /// <summary>
    /// Class for csv components
    /// </summary>
    class CsvComponent : CSVEntityBase
    {
        /// <summary>
        /// Dispose
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The CSV component.
        /// </summary>
        /// <param name="funcData"></param>
        public CsvComponent(FuncData funcData)
            : this(funcData, 0)
        {

        }

        /// <summary> Deconstructor </summary>
        ~CsvComponent()
        {
            // Dispose of earnestly
            this.Dispose(false);
        }

        /// <summary>
        /// The dispose method to dispose when disposing is true.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // This flag is separate from the base class's, since this override replaces the base
            // version. The check makes the second call from the finalizer chain return early.
            if (this.disposed)
            {
                return;
            }
            // Releases every side list and the funcData reference only on an explicit Dispose. The
            // finalizer path only sets the flag.
            if (disposing)
            {
                this.funcdata = null;
                this.MachineName = null;
                this.sb = null;
                this.childIDs = null;
                this.attributes = null;
                this.bendingMachineNames = null;
                this.robotBendingMachineNames = null;
                this.blankingPunchLaserMachineNames = null;
                this.blankingLaserMachineNames = null;
                this.blankingPunchMachineNames = null;
                this.weldingMachineNames = null;
                this.processInstances = null;
                // documents is null after getCSV, because GetString drops it when writing
                // DocumentSerialString. Otherwise each held CsvDocument is disposed, which clears
                // its own references.
                if (this.documents != null)
                {
                    foreach (CsvDocument csvDocument in this.documents.Values)
                    {
                        csvDocument.Dispose();
                    }
                }
                this.documents = null;
            }
            this.disposed = true;
        }

        /// <summary>
        /// The CSV component.
        /// </summary>
        /// <param name="funcData"></param>
        /// <param name="versionno"></param>
        public CsvComponent(FuncData funcData, Int32 versionno)
            : base(funcData)
        {
            // Stored for GetString, which uses it to decide whether the robot bending list is part
            // of ToolSetupMachineNames. Documents created by GetDocumentById receive the same
            // number.
            this._csvversionno = versionno;
            // The eighteen keys common to every version come first, and _maxCol is set to 18 below
            // to match them.
            this.setVal("ID", string.Empty);
            this.setVal("Uses", string.Empty);
            this.setVal("Comment", string.Empty);
            this.setVal("CreationTime", string.Empty);
            this.setVal("LastWriteTime", string.Empty);
            this.setVal("ElementTitle", string.Empty);
            this.setVal("ElementType", string.Empty);
            this.setVal("FullPath", string.Empty);
            this.setVal("Path", string.Empty);
            this.setVal("Name", string.Empty);
            this.setVal("ParentPath", string.Empty);
            this.setVal("ParentID", string.Empty);
            this.setVal("ComputerName", this.MachineName);
            this.setVal("ServiceName", Service.SERVICE_NAME);
            this.setVal("SubComponentIDs", string.Empty);
            this.setVal("AttributeSerialString", string.Empty);
            this.setVal("DocumentSerialString", string.Empty);
            this.setVal("IsHit", string.Empty);
            this._maxCol = 18;
            // Branches are tested from the highest threshold down, and each repeats its full extra
            // key list, so exactly one runs. In every branch _maxCol equals 18 plus the extra keys
            // it adds: here 48 is 18 plus 30, down to 19 for IsExistBendingToolSetup alone. A
            // version below 20130702, including the default 0, keeps only the 18 common keys.
            // Adding a layout means a new branch above with the complete list and a matching
            // count.
            if (versionno >= 20181202)
            {
                this._maxCol = 48;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
                this.setVal("allowStartForProductionDesigner", string.Empty);
                this.setVal("RelatedID", string.Empty);
                this.setVal("DisableProcessing", string.Empty);
                this.setVal("FormatVersion", string.Empty);
                this.setVal("ParentName", string.Empty);
                this.setVal("Quantity", string.Empty);
                this.setVal("RelatedPath", string.Empty);
                this.setVal("CustomerName", string.Empty);
                this.setVal("AssySizeX", string.Empty);
                this.setVal("AssySizeY", string.Empty);
                this.setVal("AssySizeZ", string.Empty);
                this.setVal("ApplicationVersion", string.Empty);
                // IsExistSdd starts as "0" rather than empty, in the two newest layouts only.
                this.setVal("IsExistSdd", "0");
                this.setVal("ReferenceCount", string.Empty);
            }
            else if (versionno >= 20181201)
            {
                // Same as the newest layout without ReferenceCount: 29 extra keys, 47 columns.
                this._maxCol = 47;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
                this.setVal("allowStartForProductionDesigner", string.Empty);
                this.setVal("RelatedID", string.Empty);
                this.setVal("DisableProcessing", string.Empty);
                this.setVal("FormatVersion", string.Empty);
                this.setVal("ParentName", string.Empty);
                this.setVal("Quantity", string.Empty);
                this.setVal("RelatedPath", string.Empty);
                this.setVal("CustomerName", string.Empty);
                this.setVal("AssySizeX", string.Empty);
                this.setVal("AssySizeY", string.Empty);
                this.setVal("AssySizeZ", string.Empty);
                this.setVal("ApplicationVersion", string.Empty);
                this.setVal("IsExistSdd", "0");
            }
            else if (versionno >= 20180919)
            {
                // Also without IsExistSdd: 28 extra keys, 46 columns.
                this._maxCol = 46;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
                this.setVal("allowStartForProductionDesigner", string.Empty);
                this.setVal("RelatedID", string.Empty);
                this.setVal("DisableProcessing", string.Empty);
                this.setVal("FormatVersion", string.Empty);
                this.setVal("ParentName", string.Empty);
                this.setVal("Quantity", string.Empty);
                this.setVal("RelatedPath", string.Empty);
                this.setVal("CustomerName", string.Empty);
                this.setVal("AssySizeX", string.Empty);
                this.setVal("AssySizeY", string.Empty);
                this.setVal("AssySizeZ", string.Empty);
                this.setVal("ApplicationVersion", string.Empty);
            }
            else if (versionno >= 20180630)
            {
                // Ends at AssySizeZ, without ApplicationVersion: 27 extra keys, 45 columns.
                this._maxCol = 45;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
                this.setVal("allowStartForProductionDesigner", string.Empty);
                this.setVal("RelatedID", string.Empty);
                this.setVal("DisableProcessing", string.Empty);
                this.setVal("FormatVersion", string.Empty);
                this.setVal("ParentName", string.Empty);
                this.setVal("Quantity", string.Empty);
                this.setVal("RelatedPath", string.Empty);
                this.setVal("CustomerName", string.Empty);
                this.setVal("AssySizeX", string.Empty);
                this.setVal("AssySizeY", string.Empty);
                this.setVal("AssySizeZ", string.Empty);
            }
            else if (versionno >= 20180303)
            {
                // Ends at RelatedPath: 23 extra keys, 41 columns.
                this._maxCol = 41;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
                this.setVal("allowStartForProductionDesigner", string.Empty);
                this.setVal("RelatedID", string.Empty);
                this.setVal("DisableProcessing", string.Empty);
                this.setVal("FormatVersion", string.Empty);
                this.setVal("ParentName", string.Empty);
                this.setVal("Quantity", string.Empty);
                this.setVal("RelatedPath", string.Empty);
            }
            else if (versionno >= 20180116)
            {
                // Ends at DisableProcessing: 19 extra keys, 37 columns.
                this._maxCol = 37;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
                this.setVal("allowStartForProductionDesigner", string.Empty);
                this.setVal("RelatedID", string.Empty);
                this.setVal("DisableProcessing", string.Empty);
            }
            else if (versionno >= 20170713)
            {
                // Ends at RelatedID: 18 extra keys, 36 columns.
                this._maxCol = 36;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
                this.setVal("allowStartForProductionDesigner", string.Empty);
                this.setVal("RelatedID", string.Empty);
            }
            else if (versionno >= 20150918)
            {
                // Ends at withIGA: 16 extra keys, 34 columns.
                this._maxCol = 34;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
                this.setVal("withBMF", string.Empty);
                this.setVal("withIGA", string.Empty);
            }
            else if (versionno >= 20140705)
            {
                // Ends at FastenerTotal: 14 extra keys, 32 columns.
                this._maxCol = 32;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
                this.setVal("FastenerTotal", string.Empty);
            }
            else if (versionno >= 20140522)
            {
                // Ends at ProcessInstanceSerialString: 13 extra keys, 31 columns.
                this._maxCol = 31;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
                this.setVal("ProcessInstanceSerialString", string.Empty);
            }
            else if (versionno >= 20140225)
            {
                // Ends at withAssembly, so process instances are not registered here: 12 extra
                // keys, 30 columns.
                this._maxCol = 30;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
                this.setVal("withSEM", string.Empty);
                this.setVal("withBlankLaser", string.Empty);
                this.setVal("withBlankPunch", string.Empty);
                this.setVal("withBlankPunchLaser", string.Empty);
                this.setVal("withBend", string.Empty);
                this.setVal("withWeld", string.Empty);
                this.setVal("withAttach", string.Empty);
                this.setVal("withOrthographic", string.Empty);
                this.setVal("withDrawing", string.Empty);
                this.setVal("withAssembly", string.Empty);
            }
            else if (versionno >= 20131113)
            {
                // Only the bending flag and the machine name list: 2 extra keys, 20 columns.
                this._maxCol = 20;
                this.setVal("IsExistBendingToolSetup", string.Empty);
                this.setVal("ToolSetupMachineNames", string.Empty);
            }
            else if (versionno >= 20130702)
            {
                // Only the bending flag: 1 extra key, 19 columns.
                this._maxCol = 19;
                this.setVal("IsExistBendingToolSetup", string.Empty);
            }
        }

        /// <summary>
        /// To add child ID
        /// </summary>
        /// <param name="childID"></param>
        internal void addChildID(String childID)
        {
            // IDs are stored raw; GetString converts each one through GetPublicId only when the
            // row is written. The list is gone after getCSV, so children must be added before it.
            this.childIDs.Add(childID);
        }

        /// <summary>
        /// Add attribute to ListAttributesCount
        /// </summary>
        /// <param name="Name">Attribute name</param>
        /// <param name="Val">Attribute value</param>
        internal void addAttribute(string Name, string Val)
        {
            // Stored as a two-item single string, the same form deleteAttribute rebuilds to find
            // it. Duplicate pairs are kept as separate entries.
            string attribute = toSingleString(2, new System.Collections.Generic.List<string> { Name, Val });
            this.attributes.Add(attribute);
        }

        /// <summary>
        /// Delete attribute
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Val"></param>
        internal void deleteAttribute(string Name, string Val)
        {
            // Rebuilding the entry from Name and Val means both must match exactly. List.Remove
            // drops only the first equal entry, so one call undoes one addAttribute.
            string attribute = toSingleString(2, new System.Collections.Generic.List<string> { Name, Val });
            if (this.attributes.Contains(attribute))
            {
                this.attributes.Remove(attribute);
            }
        }
        
        /// <summary>
        /// Add Process
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Val"></param>
        public void addProcessInstance(string Name, string Val)
        {
            // Same two-item form as attributes. The list reaches the output only when the version
            // registered ProcessInstanceSerialString, that is 20140522 and above.
            string attribute = toSingleString(2, new System.Collections.Generic.List<string> { Name, Val });
            this.processInstances.Add(attribute);
        }

        /// <summary>
        /// Add document
        /// </summary>
        /// <param name="idKey"></param>
        /// <param name="doc"></param>
        internal void addDocuments(string idKey, CsvDocument doc)
        {
            // Dictionary.Add throws ArgumentException for an ID already present. GetDocumentById
            // checks first, so going through it avoids that.
            this.documents.Add(idKey, doc);
        }
        
        /// <summary>
        /// Bending plan information exists
        /// </summary>
        internal void setIsExistBendingToolSetup()
        {
            // setVal adds the key if it is missing. For versions below 20130702 this creates a
            // nineteenth key while _maxCol stays 18, so toCSV writes only 18 of the values.
            this.setVal("IsExistBendingToolSetup", "1");
        }

        /// <summary>
        /// Add a bright baking machine
        /// 
        /// </summary>
        internal void addBlankingPunchMachineName(string machineName)
        {
            // Machine names are kept in insertion order, duplicates included. GetString writes
            // them inside ToolSetupMachineNames, a key registered only from version 20131113.
            this.blankingPunchMachineNames.Add(machineName);
        }

        /// <summary>
        /// Add a bright baking machine
        /// </summary>
        internal void addBlankingLaserMachineName(string machineName)
        {
            this.blankingLaserMachineNames.Add(machineName);
        }

        internal void addBlankingPunchLaserMachineName(string machineName)
        {
            // Written third inside ToolSetupMachineNames, after the blanking punch and blanking
            // laser lists.
            this.blankingPunchLaserMachineNames.Add(machineName);
        }

        /// <summary>
        /// Add a bending machine
        /// </summary>
        internal void addBendingMachineName(string machineName)
        {
            // Adding a bending machine also sets IsExistBendingToolSetup to "1". The other machine
            // adders leave that flag alone.
            this.setIsExistBendingToolSetup();
            this.bendingMachineNames.Add(machineName);
        }

        /// <summary>
        /// Add a bending machine
        /// </summary>
        internal void addRobotBendingMachineName(string machineName)
        {
            // This list reaches the output only when _csvversionno is at least 20160507; see the
            // ToolSetupMachineNames case in GetString.
            this.robotBendingMachineNames.Add(machineName);
        }

        /// <summary>
        /// Add a welding machine
        /// </summary>
        internal void addWeldingMachineName(string machineName)
        {
            // Written fifth inside ToolSetupMachineNames, before the optional robot bending list.
            this.weldingMachineNames.Add(machineName);
        }

        /// <summary>
        /// Get CSVDocument by ID.
        /// 
        /// </summary>
        /// <param name="id"> the ID of the document information</param>
        /// <returns>the document information corresponding to the ID</returns>
        internal CsvDocument GetDocumentById(String id)
        {
            CsvDocument ret;
            // Returns the existing document for a known ID, so repeated lookups accumulate
            // attributes on one object.
            if (this.documents.ContainsKey(id))
            {
                ret = this.documents[id];
            }
            else
            {
                // A new document inherits this component's funcData and version number and takes
                // the requested ID. It records this component's current ID as ParentID, so the
                // component's ID should be set before documents are requested. getSingled later
                // converts both IDs to public form.
                ret = new CsvDocument(this.funcdata, _csvversionno);
                ret.setVal("ID", id);
                ret.setVal("ParentID", this["ID"]);
                this.addDocuments(id, ret);
            }
            return ret;
        }

        /// <summary>
        /// Get the CSV file
        /// </summary>
        /// <returns>CSV information</returns>
        internal String getCSV()
        {
            // Builds the row from this object itself. Because GetString releases the side lists,
            // call this once per component, after all add calls and before Dispose or ClearString.
            return toCSV(this);
        }
    }
}
