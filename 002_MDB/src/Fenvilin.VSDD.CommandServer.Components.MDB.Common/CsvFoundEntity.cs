/*
 * Collects one CSV row per component, keyed by component path, while query results are read, and
 * then writes them out as one text block or as a list of chunks. SetCsvComponent creates or fills
 * an entry from a data reader and derives FullPath, ParentPath and RelatedPath. AddAttribute,
 * AddTubeInfo and AddProcessInstance write only into an entry whose FullPath is already set, so
 * SetCsvComponent must run first for that path. The machine-name methods and AddIsExistSdd write
 * into entries that are found by path or created for it. AddDocumentEntityOf fills a document held
 * by the entry at the parent path. toCSVList disposes each entry as it writes it, so it has to be
 * the last call made on the instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Web;
using System.Globalization;
using Fenvilin.VSDD.ZipItemArchiver;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB.Bean;
using Fenvilin.VSDD.CommandServer.MDB.Enum;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// Keys are component paths compared case-sensitively by the default string comparer, while
    /// pathMap compares them ignoring case; both hold the same CsvComponent instances.
    /// </summary>
    class CsvFoundEntity : Dictionary<string, CsvComponent>, IDisposable
    {
        // log4net.
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(CsvFoundEntity));
        /// <summary>
        /// Reader columns that AddDocumentEntityOf never copies into a document entry.
        /// </summary>
        private static readonly IList<string> ignoreDocDataNames = new List<string>() { "OwnerID", "ObjectID", "Name", "Type", "AttributeName", "AttributeValue" };
        /// <summary>
        /// Reader columns that SetCsvComponent never copies into a component entry; ID and Path are
        /// seeded by GetCsvComponent instead.
        /// </summary>
        private static readonly IList<string> ignoreComponentDataNames = new List<string>() { "Hop", "ObjectID", "Name", "Type", "AttributeName", "AttributeValue", "TopComponentName", "TopComponentType", "ParentParentID", "ComponentID", "ChildID", "DocumentID" };
        private bool disposed = false;
        /// <summary>
        /// Built from the empty culture name, which is the invariant culture, so DateTime text does
        /// not depend on the server's locale.
        /// </summary>
        private DateTimeFormatInfo dtfi = (new CultureInfo("", true)).DateTimeFormat;
        /// <summary>
        /// Passed to every CsvComponent created here. toCSVList and toCSVfs use it to choose one
        /// string per entry (above zero) or one combined string (zero).
        /// </summary>
        private int _csvversion;
        /// <summary>
        /// Gets an entry when its FullPath is first derived; apart from the ContainsKey check
        /// before adding, only Dispose reads it.
        /// </summary>
        private IDictionary<string, CsvComponent> pathMap = new Dictionary<string, CsvComponent>(StringComparer.OrdinalIgnoreCase);
        internal FuncData funcdata;
        internal string MachineName = Environment.MachineName;
        internal CsvFoundEntity(FuncData funcData, int CsvVersionNo)
        {
            funcdata = funcData;
            // Replaces the local machine name set by the field initializer with the server name
            // that funcData says was called.
            this.MachineName = funcData.CalledServerName;

            _csvversion = CsvVersionNo;
        }

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set and no managed member is
        /// touched.
        /// </summary>
        ~CsvFoundEntity()
        {
            Dispose(false);
        }

        /// <summary>
        /// Finalization is suppressed before cleanup; any later call returns at once because of the
        /// disposed flag.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                dtfi = null;
                // pathMap holds the same instances as the dictionary values, so
                // CsvComponent.Dispose is reached here and again in the loop below for those
                // entries.
                foreach (var map in pathMap.Values)
                {
                    map.Dispose();
                }
                pathMap = null;
                funcdata = null;
                MachineName = null;
                foreach (var map in Values)
                {
                    map.Dispose();
                }

                // Emptying the dictionary leaves the serializers with no rows to write afterwards.
                this.Clear();
            }
            disposed = true;
        }

        /// <summary>
        /// Returns the existing entry for path, or creates one seeded with id and path and adds it.
        /// A second call with the same path but another id returns the first entry and keeps its
        /// original ID.
        /// </summary>
        private CsvComponent GetCsvComponent(string id, string path)
        {
            CsvComponent entityMap = null;

            if (this.TryGetValue(path, out entityMap))
            {
                return entityMap;
            }

            // 引数のパスをキーに要素が存在しない場合
            entityMap = new CsvComponent(funcdata, _csvversion);
            entityMap["ID"] = id;
            entityMap["Path"] = path;

            // エンティティを、CSV作成対象リストに追加
            // パスをキーとする。(PostgreSQLで重複IDがある可能性がある為)
            this.Add(path, entityMap);

            return entityMap;
        }

        /// <summary>
        /// 部品情報をCSV作成対象にセットする
        /// </summary>
        public CsvComponent SetCsvComponent(string id, VSDDDataReader reader, string path)
        {
            // Passes no parent override, Version3 so that FormatVersion keeps the value read, and
            // no quantity override.
            return this.SetCsvComponent(id, reader, path, null, ComponentFormatVersion.Version3, null);
        }
        /// <summary>
        /// 部品情報をCSV作成対象にセットする
        /// </summary>
        public CsvComponent SetCsvComponent(string id, VSDDDataReader reader, string path, string parentPartId, ComponentFormatVersion formatVersion, int? number)
        {
            CsvComponent entityMap = GetCsvComponent(id, path);
            if (entityMap == null)
                return entityMap;

            // FullPath is derived only once per entry; later calls for the same path leave it and
            // the Quantity default untouched.
            if (string.IsNullOrEmpty(entityMap["FullPath"]) && !string.IsNullOrEmpty(path))
            {
                // パスからフルパスを生成する
                if (!this.pathMap.ContainsKey(path))
                {
                    this.pathMap.Add(path, entityMap);
                }
                // ComputerName and ServiceName come from the entry as it stands before this call's
                // reader columns are copied, because the copy loop runs below.
                string fullpath = vSDDPath.GetFullPath(entityMap["ComputerName"], entityMap["ServiceName"], path);
                entityMap.setVal("FullPath", fullpath);
                
                // fullpathの最終インスタンスが！！！！！SEMの時はQuantity初期値「1」追加
                string type = vSDDPath.GetElementType(fullpath);
                if (string.Compare(type, "SEM", true) == 0 || string.Compare(type, "SM", true) == 0 || string.Compare(type, "NONSM", true) == 0)
                {
                    string tmpQuantity = string.Empty;
                    if (!entityMap.TryGetValue("Quantity", out tmpQuantity))
                    {
                        // AddAttribute later calls deleteAttribute with this same "1" when a
                        // Quantity attribute row arrives for the entry.
                        entityMap.addAttribute("Quantity", "1");
                    }
                }
            }

            // オブジェクトが渡されていない場合、処理終了
            if (reader == null)
            {
                // Without a reader only the entry and its FullPath exist; ParentPath and
                // RelatedPath below are skipped as well.
                return entityMap;
            }
            // オブジェクトの内容をCSVにセット

            int fieldCnt = reader.FieldCount;
            // Each column not in the ignore list is turned into text and stored with setVal, after
            // the Quantity, ParentID and FormatVersion adjustments below.
            for (int i = 0; i < fieldCnt; i++)
            {
                string fieldName = reader.GetName(i);

                if (ignoreComponentDataNames.Contains(fieldName))
                    continue;

                object value = reader.GetValue(i);
                string val = null;

                // nullの場合を考慮
                if (value is string)
                {
                    val = value as string;
                }
                else if (value is DateTime)
                {
                    // The pattern ends in a literal Z, but the value is not converted to UTC
                    // first, so it is written in whatever time it holds.
                    val = ((DateTime)value).ToString(dtfi.UniversalSortableDateTimePattern);
                }
                else
                {
                    // A database null arrives as DBNull, whose ToString gives an empty string.
                    val = value.ToString();
                }

                // いずれの場合も親オブジェクトが渡されてきた場合は上書き
                if (string.Compare(fieldName, "ParentID", true) == 0 && !string.IsNullOrEmpty(parentPartId))
                    val = parentPartId;

                // A passed number replaces the column's Quantity before the merge below, so the
                // merged text uses the number. Example: stored Quantity "2" and number 3 give
                // "2$3"; with no stored Quantity the result is just "3".
                if (string.Compare(fieldName, "Quantity", true) == 0 && number.HasValue)
                    val = number.ToString();

                // 複数の数量設定がある場合（配置プログラム内の部品表情報）
                if (string.Compare(fieldName, "Quantity", true) == 0
                    && entityMap.ContainsKey("Quantity") && !string.IsNullOrEmpty(entityMap["Quantity"]))
                    val = string.Format("{0}${1}", entityMap["Quantity"], val);

                // ParentID is merged the same way: a stored "P1" and a new "P2" become "P1$P2".
                if (string.Compare(fieldName, "ParentID", true) == 0 && !string.IsNullOrEmpty(entityMap["ParentID"]))
                    val = string.Format("{0}${1}", entityMap["ParentID"], val);

                // Version1 writes "0" and Version2 writes "1"; for any other version the column's
                // own value is kept.
                if (string.Compare(fieldName, "FormatVersion", true) == 0)
                {
                    if (formatVersion.Equals(ComponentFormatVersion.Version1))
                        val = "0";
                    else if (formatVersion.Equals(ComponentFormatVersion.Version2))
                        val = "1";
                }

                entityMap.setVal(fieldName, val);
            }
            // ParentPath is set once, by the first call that has both a reader and a path.
            if (string.IsNullOrEmpty(entityMap["ParentPath"]) && !string.IsNullOrEmpty(path))
            {
                // パス一致で処理結果にあるか
                string parentPath = vSDDPath.GetParentPath(path);
                entityMap.setVal("ParentPath", parentPath);
            }

            // RelatedIDからRelatedPathを取得。
            {
                string relatedId;
                // Only a non-empty RelatedID starts the lookup, which runs through the
                // server-handling DB component.
                if (entityMap.TryGetValue("RelatedID", out relatedId) == true && !string.IsNullOrEmpty(relatedId))
                {
                    IDbComponent component = funcdata.DBManager.GetServerHandlingComponent();
                    StringBuilder sb = new StringBuilder();
                    using (VSDDDataReader readerpath = component.GetNameAndTypeWithParent(relatedId))
                    {
                        // Each row adds "ParentName.ParentType\" when a parent name exists, then
                        // "Name.Type", and rows follow one another with nothing between them.
                        // Example: parent A of type ASSY and item P of type SEM give A.ASSY\P.SEM.
                        while (readerpath.Read())
                        {
                            if (!string.IsNullOrEmpty(readerpath.GetString("ParentName")))
                            {
                                sb.Append(readerpath.GetString("ParentName")).Append(".").Append(readerpath.GetString("ParentType")).Append("\\");
                            }
                            sb.Append(readerpath.GetString("Name")).Append(".").Append(readerpath.GetString("Type"));
                        }
                    }

                    // RelatedPath is placed in the folder that holds this component's path; when
                    // the lookup returns no rows, RelatedPath is not set.
                    if (sb.Length > 0)
                        entityMap.setVal("RelatedPath", vSDDPath.GetParentFolderPath(path) + @"\" + sb.ToString());
                }
            }
            return entityMap;
        }

        /// <summary>
        /// True when an entry exists for exactly this path, compared case-sensitively; it does not
        /// check whether FullPath has been derived.
        /// </summary>
        public bool IsInitializedCsv(string path)
        {
            CsvComponent entityMap = null;
            return this.TryGetValue(path, out entityMap);
        }

        /// <summary>
        /// Adds one attribute from the current reader row, read from its AttributeName and
        /// AttributeValue columns. Nothing is written unless SetCsvComponent has already set
        /// FullPath for the path, and a row with an empty name is skipped.
        /// </summary>
        public void AddAttribute(string id, VSDDDataReader reader, string path)
        {
            CsvComponent entityMap = GetCsvComponent(id, path);
            if (entityMap == null)
            {
                return;
            }

            // FullPath
            if (!string.IsNullOrEmpty(entityMap["FullPath"]))
            {
                // オブジェクトが渡されていない場合、処理終了
                if (reader == null)
                {
                    return;
                }

                // オブジェクトの内容をCSVにセット

                string attributeName = reader.GetString("AttributeName");
                object attributeValue = reader.GetValue("AttributeValue");

                if (!string.IsNullOrEmpty(attributeName))
                {
                    // value部のnullを考慮
                    string val = null;

                    // nullの場合を考慮
                    if (attributeValue is string)
                    {
                        val = (string)attributeValue;
                    }
                    else if (attributeValue is DateTime)
                    {
                        val = ((DateTime)attributeValue).ToString(dtfi.UniversalSortableDateTimePattern);
                    }
                    else
                    {
                        // DBNull becomes an empty string here.
                        val = attributeValue.ToString();
                    }

                    // The default "1" is removed first, and the new value is added back only for
                    // SEM, SM and NONSM elements; other element types get no Quantity from
                    // attribute rows.
                    if (string.Compare(attributeName, "Quantity", true) == 0)
                    {
                        entityMap.deleteAttribute("Quantity", "1");

                        // ! SEMならばQuantity二つ有を許可
                        string myPath = string.Empty;
                        if (entityMap.TryGetValue("FullPath", out myPath))
                        {
                            string elementType = vSDDPath.GetElementType(myPath);
                            if (string.Compare(elementType, "SEM", true) == 0 || string.Compare(elementType, "SM", true) == 0 || string.Compare(elementType, "NONSM", true) == 0)
                            {
                                entityMap.addAttribute(attributeName, val);
                            }
                        }
                    }
                    else
                    {
                        entityMap.addAttribute(attributeName, val);
                    }
                }
            }
        }

        /// <summary>
        /// Copies every column of the current reader row except ComponentID as an attribute, but
        /// only once FullPath is set for the path.
        /// </summary>
        public void AddTubeInfo(string id, VSDDDataReader reader, string path)
        {
            CsvComponent entityMap = GetCsvComponent(id, path);
            if (entityMap == null)
            {
                return;
            }

            // FullPath
            if (!string.IsNullOrEmpty(entityMap["FullPath"]))
            {
                // オブジェクトが渡されていない場合、処理終了
                if (reader == null)
                {
                    return;
                }

                int fieldCnt = reader.FieldCount;
                for (int i = 0; i < fieldCnt; i++)
                {
                    // オブジェクトの内容をCSVにセット
                    string attributeName = reader.GetName(i);
                    if (string.Compare(attributeName, "ComponentID", true) == 0)
                    {
                        continue;
                    }
                    object attributeValue = reader.GetValue(i);

                    string val = null;

                    // nullの場合を考慮
                    if (attributeValue is string)
                    {
                        val = attributeValue as string;
                    }
                    else if (attributeValue is DateTime)
                    {
                        val = ((DateTime)attributeValue).ToString(dtfi.UniversalSortableDateTimePattern);
                    }
                    else
                    {
                        // A database null in a column that is not a string is skipped, so no
                        // attribute is added for it.
                        if (attributeValue == DBNull.Value)
                        {
                            continue;
                        }
                        // bool、@int
                        if (string.Compare(attributeName, "IsInner", true) == 0
                            || string.Compare(attributeName, "IsAttribute", true) == 0
                            || string.Compare(attributeName, "UseAttribute", true) == 0
                            || string.Compare(attributeName, "EnableRotate", true) == 0
                            || string.Compare(attributeName, "EnableFlip", true) == 0
                            || string.Compare(attributeName, "IsSeamLine", true) == 0
                            )
                        {
                            // These flag columns must hold a byte: 1 becomes "True" and any other
                            // value "False"; a value of another type makes the cast throw.
                            if (attributeValue != DBNull.Value)
                            {
                                if ((byte)attributeValue == 1)
                                {
                                    attributeValue = bool.TrueString;
                                }
                                else
                                {
                                    attributeValue = bool.FalseString;
                                }
                            }
                        }
                        val = attributeValue.ToString();
                    }

                    entityMap.addAttribute(attributeName, val);
                }
            }
        }

        /// <summary>
        /// Records one process instance row and requires a non-empty InstanceName. Each further
        /// value is read inside its own try block, so an exception while reading one value drops
        /// only that value, and the rest are still tried.
        /// </summary>
        public void AddProcessInstance(string id, VSDDDataReader reader, string path)
        {
            CsvComponent entityMap = GetCsvComponent(id, path);
            if (entityMap == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(entityMap["FullPath"]))
            {
                // オブジェクトが渡されていない場合、処理終了
                if (reader == null)
                {
                    return;
                }

                // オブジェクトの内容をCSVにセット
                string instanceName = reader.GetString("InstanceName");

                if (!string.IsNullOrEmpty(instanceName))
                {
                    entityMap.addProcessInstance("InstanceName", instanceName);

                    int lineCount = 0;
                    try
                    {
                        lineCount = reader.GetInt32("LineCount");
                        entityMap.addProcessInstance("LineCount", lineCount.ToString());
                    }
                    catch (Exception)
                    {

                    }
                    int formingCount = 0;
                    try
                    {
                        // Stored as a sum: FormingUp 2 and FormingDown 3 give FormingUpDown "5".
                        // ExtUpDown below is built the same way.
                        formingCount = reader.GetInt32("FormingUp") + reader.GetInt32("FormingDown");
                        entityMap.addProcessInstance("FormingUpDown", formingCount.ToString());
                    }
                    catch (Exception)
                    {

                    }
                    int extCount = 0;
                    try
                    {
                        extCount = reader.GetInt32("ExtUp") + reader.GetInt32("ExtDown");
                        entityMap.addProcessInstance("ExtUpDown", extCount.ToString());
                    }
                    catch (Exception)
                    {

                    }
                    try
                    {
                        string IsCurrentInstance = reader.GetString("CurrentInstanceFlg");
                        entityMap.addProcessInstance("CurrentInstanceFlg", IsCurrentInstance);
                    }
                    catch (Exception)
                    {

                    }
                    try
                    {
                        string welding = reader.GetString("Welding");
                        entityMap.addProcessInstance("Welding", welding);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Sends machineName to one of the entry's machine lists by category and process type,
        /// compared ignoring case. The entry is created by path if absent, and any other category
        /// adds nothing.
        /// </summary>
        public void AddMachineNamesByToolSetup(string id, string path, VSDDDataReader reader, string category, string processType, string machineName)
        {
            CsvComponent entityMap = GetCsvComponent(id, path);
            if (entityMap == null)
            {
                return;
            }

            if (String.Compare(category, "Blanking", true) == 0)
            {
                if (!String.IsNullOrEmpty(processType))
                {
                    // The three exact process-type names are checked before the SddjMachineType
                    // helpers, so those names never reach the helpers. An empty process type adds
                    // nothing.
                    if (String.Compare(processType, "Laser", true) == 0)
                    {
                        entityMap.addBlankingLaserMachineName(machineName);
                    }
                    else if (String.Compare(processType, "Punching", true) == 0)
                    {
                        entityMap.addBlankingPunchMachineName(machineName);
                    }
                    else if (String.Compare(processType, "PunchLaser", true) == 0)
                    {
                        entityMap.addBlankingPunchLaserMachineName(machineName);
                    }
                    else if (SddjMachineType.isLaser(processType))
                    {
                        entityMap.addBlankingLaserMachineName(machineName);
                    }
                    else if (SddjMachineType.isPunch(processType))
                    {
                        entityMap.addBlankingPunchMachineName(machineName);
                    }
                    else if (SddjMachineType.isCombi(processType))
                    {
                        entityMap.addBlankingPunchLaserMachineName(machineName);
                    }
                }
            }
            else if (String.Compare(category, "Bending", true) == 0)
            {
                // Any bending process type other than RobotBending and PressBrakeRobot goes to the
                // bending list, including a null one.
                if (String.Compare(processType, "RobotBending", true) == 0 || String.Compare(processType, "PressBrakeRobot", true) == 0)
                {
                    entityMap.addRobotBendingMachineName(machineName);
                }
                else
                {
                    entityMap.addBendingMachineName(machineName);
                }
            }
            else if (String.Compare(category, "Welding", true) == 0)
            {
                entityMap.addWeldingMachineName(machineName);
            }
        }

        /// <summary>
        /// Same routing, driven by element type and file-type code. SHEET and TUBEPROC use the
        /// code, while PANEL-B and types starting with BEND or SDDBEND go to the bending list. The
        /// prefix check uses the current culture and needs a non-null type.
        /// </summary>
        public void AddMachineNamesByFileType(string id, string path, VSDDDataReader reader, string type, string fileType, string machineName)
        {
            CsvComponent entityMap = GetCsvComponent(id, path);
            if (entityMap == null)
            {
                return;
            }

            if (String.Compare(type, "SHEET", true) == 0 || String.Compare(type, "TUBEPROC", true) == 0)
            {
                if (!String.IsNullOrEmpty(fileType))
                {
                    // 21000 and 21020 go to the laser list, 22000 to the punch list and 23000 to
                    // the punch-laser list; any other code adds nothing.
                    if (String.Compare(fileType, "21000", true) == 0 || String.Compare(fileType, "21020", true) == 0)
                    {
                        entityMap.addBlankingLaserMachineName(machineName);
                    }
                    else if (String.Compare(fileType, "22000", true) == 0)
                    {
                        entityMap.addBlankingPunchMachineName(machineName);
                    }
                    else if (String.Compare(fileType, "23000", true) == 0)
                    {
                        entityMap.addBlankingPunchLaserMachineName(machineName);
                    }
                }
            }
            else if (String.Compare(type, "PANEL-B", true) == 0)
            {
                entityMap.addBendingMachineName(machineName);
            }
            else if (type.StartsWith("BEND", StringComparison.CurrentCultureIgnoreCase) || type.StartsWith("SDDBEND", StringComparison.CurrentCultureIgnoreCase))
            {
                entityMap.addBendingMachineName(machineName);
            }
        }

        /// <summary>
        /// Fills the document with id documentKey inside the entry at the parent of path. That
        /// parent entry is created with ownerId if absent, and nothing is written when it holds no
        /// such document.
        /// </summary>
        public void AddDocumentEntityOf(string ownerId, string documentKey, VSDDDataReader reader, string path)
        {

            CsvComponent parentEntityMap = GetCsvComponent(ownerId, vSDDPath.GetParentPath(path));
            if (parentEntityMap == null)
            {
                return;
            }
            // 指定したドキュメントIDを持つドキュメントを取得する
            CsvDocument entityMap = parentEntityMap.GetDocumentById(documentKey);
            if (entityMap != null)
            {
                entityMap.setVal("Path", path);
                // FullPath uses the document's own ComputerName and ServiceName as they are before
                // the reader columns below are copied.
                entityMap.setVal("FullPath", vSDDPath.GetFullPath(entityMap["ComputerName"], entityMap["ServiceName"], path));

                // ParentPath and ParentID point to the owning component entry rather than to
                // reader values.
                entityMap.setVal("ParentPath", parentEntityMap["Path"]);
                entityMap.setVal("ParentID", ownerId);
                if (reader != null)
                {
                    int count = reader.FieldCount;
                    for (int i = 0; i < count; i++)
                    {
                        string fieldName = reader.GetName(i);

                        if (ignoreDocDataNames.Contains(fieldName))
                        {
                            continue;
                        }
                        // A column whose name starts with "key" (case-sensitive) holds an
                        // attribute name, and the next column holds its value, so i is moved past
                        // the value. Example: key1 "Color" followed by "Red" adds Color=Red. An
                        // empty key name ends the loop and skips all remaining columns.
                        if (fieldName.StartsWith("key"))
                        {
                            string key = reader.GetValue(i).ToString();
                            if (string.IsNullOrEmpty(key))
                            {
                                i = count;
                                continue;
                            }
                            else
                            {
                                i++;
                                string val = reader.GetValue(i).ToString();
                                entityMap.addAttribnute(key, val);
                            }
                        }
                        else
                        {
                            object value = reader.GetValue(i);
                            string val = null;

                            // nullの場合を考慮
                            if (value is string)
                            {
                                val = value as string;
                            }
                            else if (value is DateTime)
                            {
                                val = ((DateTime)value).ToString(dtfi.UniversalSortableDateTimePattern);
                            }
                            else
                            {
                                val = value.ToString();
                            }

                            entityMap.setVal(fieldName, val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys are component ids and values are paths; the entry for each path is created if
        /// needed and marked IsExistSdd "1".
        /// </summary>
        public void AddIsExistSdd(Dictionary<String, String> existSddDic)
        {
            foreach (var v in existSddDic)
            {
                var entityMap = GetCsvComponent(v.Key, v.Value);
                entityMap["IsExistSdd"] = "1";
            }
        }


        /// <summary>
        /// Starts with a line separator, then writes each entry in dictionary order, each followed
        /// by a separator. Entries are left undisposed.
        /// </summary>
        public string toCSV()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(CSVEntityBase.LINESEPARATOR);
            foreach (CsvComponent entityMap in this.Values)
            {
                sb.Append(entityMap.getCSV());
                sb.Append(CSVEntityBase.LINESEPARATOR);
            }

            //ファイル作成
            return sb.ToString();
        }
        /// <summary>
        /// With a version above zero each entry becomes its own string; with version 0 all entries
        /// form one string; a negative version adds nothing and returns an empty list.
        /// </summary>
        public IList<string> toCSVList()
        {
            IDictionary<int, string> ret = new Dictionary<int, string>();
            StringBuilder sb = new StringBuilder();

            int i = 0;
            foreach (CsvComponent entityMap in this.Values)
            {
                sb.Append(entityMap.getCSV());
                sb.Append(CSVEntityBase.LINESEPARATOR);
                if (_csvversion > 0)
                {
                    ret.Add(i, sb.ToString());
                    sb.Length = 0;
                }

                // Each entry is cleared and disposed right after its text is taken, so this must
                // be the last serialization of the instance.
                entityMap.ClearString();
                entityMap.Dispose();

                i++;
            }

            if (_csvversion == 0)
                ret.Add(0, sb.ToString());

            //ファイル作成
            return ret.Values.ToList();
        }

        /// <summary>
        /// Same splitting rules as toCSVList, but entries are neither cleared nor disposed.
        /// </summary>
        public List<string> toCSVfs(ref System.IO.Stream fp)
        {
            var ret = new List<string>();
            StringBuilder sb = new StringBuilder();

            sb.Length = 0;
            foreach (CsvComponent entityMap in this.Values)
            {
                sb.Append(entityMap.getCSV());
                sb.Append(CSVEntityBase.LINESEPARATOR);
                if (_csvversion > 0)
                {
                    ret.Add(sb.ToString());
                    sb.Length = 0;
                }
            }
            //ファイル作成
            if (_csvversion == 0)
                ret.Add(sb.ToString());
            return ret;
        }

        /// <summary>
        /// 生産設計者の起動可能状態を取得する
        /// </summary>
        /// <param name="EntityMap"></param>
        /// <returns></returns>
        public string GetAllowProductionDesignerLaunchingStatus(CsvComponent EntityMap)
        {
            // Element types are compared case-sensitively here, unlike the other type checks in
            // this class.
            string elementType = vSDDPath.GetElementType(EntityMap["FullPath"]);
            string CanDesign = "0";
            // Returns "1" for SEM, NONSM, ASSY and SM, and for SDD when RelatedID is set or
            // withIGA is "1"; every other case returns "0".
            if ("SEM".Equals(elementType)
                || "NONSM".Equals(elementType)
                || "ASSY".Equals(elementType)
                || "SM".Equals(elementType))
            {
                CanDesign = "1";
            }
            else if ("SDD".Equals(elementType))
            {
                //SDDは3Dソリッドモデルを持つかどうか
                if (!string.IsNullOrEmpty(EntityMap["RelatedID"]))
                {
                    // ３Ｄソリッドモデルを持つ
                    CanDesign = "1";
                }
                else if ("1".Equals(EntityMap["withIGA"]))
                {
                    CanDesign = "1";
                }
                else
                {
                    CanDesign = "0";
                }
            }
            else
            {
                CanDesign = "0";
            }

            return CanDesign;
        }

    }
}
