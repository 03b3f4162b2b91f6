/*
 * Builds a list of SheetComponentParts for one sheet, telling for each referenced part whether its
 * latest analysis ("unfold") time is newer than the sheet's. IsComponentPartsChange must run
 * first: it fills the database-handler fields and tries to open an SDD connection, turning SDD
 * checks off if that fails. It then takes the parts from FuncGetSheetPartsRef or, when that
 * returns none, from the sheet's UTLX document. For each referenced part, same-named vSDD
 * components and, when SDD is enabled, same-named SDD data are added as unplanned entries, each
 * with a state from CheckUnfoldState using a 60-second tolerance. vSDDDataDuplicateCheck then
 * drops or collapses entries sharing a Component value before the list is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Exceptions;
using Fenvilin.VSDD.CommandServer.MDB.Persistences;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor.Reader;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using log4net;
using Fenvilin.VSDD.Commons.StringConvert;
using Fenvilin.VSDD.Components.Persistences;
using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Fenvilin.VSDD.CommandServer.Components.MDB.Function.FuncIsComponentPartsChange
    /// </summary>
    public class FuncIsComponentPartsChange : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set only when the SDD connection succeeds, and every use is guarded by isNeedCheckSdd.
        /// </summary>
        private ComSddController sddController;

        // DB接続系
        private IDbComponent dbcomponent;
        private IDbProcessInstance dbProcessInstance;
        private IDbSemModelUpdateTime dbSemModelUpdateTime;
        private IDbDocument dbDocument;

        // 比較系
        private FuncGetSheetPartsRef func;
        private ComIsComponentUnderRecycler comIsUnderRecycler;
        /// <summary>
        /// Tolerance in seconds used by CheckUnfoldState, so two times closer than this count as
        /// the same.
        /// </summary>
        private double sameTimeSeconds = 60;

        private ComDownloadDocument comDownloadDocument;

        //SDD連携有無
        private bool isNeedCheckSdd;

        /// <summary>
        /// Kept so GetUtlxFilePath can pass the caller's context to DownloadDocument.
        /// </summary>
        CommandContext commandCx;

        public FuncIsComponentPartsChange(DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// UTLXもしくはリンケージ情報から、シートの「参照」を取得する
        /// </summary>
        public List<object> IsComponentPartsChange(CommandContext commandContext, string sheetName, string sheetFolderPath, string sddServerName, string sddSqlUserName, string sddSqlPassword)
        {
            // The handler fields assigned below are shared by every private method, so they must
            // be set before either comparison path runs.
            List<object> componentResultsList = new List<object>();

            // 各変数初期化
            this.dbcomponent = this.DBManager.GetServerHandlingComponent();
            this.dbProcessInstance = this.DBManager.GetServerHandlingProcessInstance();
            this.dbSemModelUpdateTime = this.DBManager.GetServerHandlingSemModelUpdateTime();
            this.dbDocument = this.DBManager.GetServerHandlingDocument();
            this.func = new FuncGetSheetPartsRef(FuncData);

            this.comIsUnderRecycler = new ComIsComponentUnderRecycler(this.FuncData);
            this.comDownloadDocument = new ComDownloadDocument(FuncData);
            this.commandCx = commandContext;

            // SddDB Call
            if (!string.IsNullOrEmpty(sddServerName))
            {
                // A connection failure is logged and only disables SDD checks, and the method
                // continues with vSDD data alone.
                try
                {
                    // SDDサーバーへ接続
                    FuncData.SddDbManager = new SddDbManager(sddServerName, sddSqlUserName, sddSqlPassword);
                    this.sddController = new ComSddController(FuncData);
                    this.isNeedCheckSdd = true;
                }
                catch (Exception ex)
                {
                    log.Error("SDD Connection Error!");
                    log.Error(ex.ToString());
                    this.isNeedCheckSdd = false;
                }
            }
            else
            {
                this.isNeedCheckSdd = false;
            }
            log.Info("isNeedCheckSdd: " + this.isNeedCheckSdd.ToString() + " " + sddServerName);

            // SheetPartRefを取得
            List<object> scpList = func.GetSheetPartsRef(commandContext, sheetName, sheetFolderPath);
            // Names of SDD-sourced references, passed down so GetSheetComponentPartsSddByName does
            // not add a second SDD entry for a name the sheet already references.
            List<string> sddDataNameList = GetSddDataNameList(scpList);

            // UTLXまたはSheetPartRefにて参照リストを比較
            if (scpList.Count == 0)
            {
                // With no part references, the sheet's component id is found by joining folder and
                // name with a backslash, and its UTLX document becomes the source.
                string sheetID = this.dbcomponent.FindComponentId(EntityKey.Empty, sheetFolderPath + "\\" + sheetName, false);

                log.Debug("Check component parts change by UTLX Info.");
                componentResultsList = IsComponentPartsChangeByUtlx(sheetID, sddServerName);
            }
            else
            {
                log.Debug("Check component parts change by SheetPartReference Info.");
                componentResultsList = IsComponentPartsChangeBySheetPartRef(scpList, sddServerName, sddDataNameList);
            }
            // Both paths return SheetComponentParts stored as object, and the duplicate check
            // reduces that list.
            return vSDDDataDuplicateCheck(componentResultsList);
        }

        /// <summary>
        /// UTLXから参照部品の情報を取得し、更新情報をチェックする。
        /// </summary>
        private List<object> IsComponentPartsChangeByUtlx(string sheetID, string sddServerName)
        {
            // Reads the parts from the sheet's UTLX file and adds each non-.MOL part that has a
            // data path and a source as a planned entry with Unknown state. Each is followed by
            // its same-named vSDD components and, if SDD is enabled, same-named SDD data, all
            // compared with the sheet's date.
            List<object> scpList = new List<object>();
            List<object> scpListTemp = new List<object>();

            // UTLXのパス
            string UtlxFilePath = GetUtlxFilePath(sheetID);

            if (string.IsNullOrEmpty(UtlxFilePath))
            {
                // A sheet with no UTLX document ends the call with a plain Exception.
                throw new Exception();
            }

            Hashtable criteria = new Hashtable() { { "@ComponentID", sheetID } };
            // The sheet's date from GetLastWriteTimeByDateTimeType is the reference time for every
            // same-named part found below.
            var sheetTUnfoldDate = this.dbcomponent.GetLastWriteTimeByDateTimeType(criteria);

            // UTLX読み込み
            XElement UTLXXmlData = XElement.Load(UtlxFilePath);
            var UTLXElementList = UTLXXmlData.Elements("SheetInf").Elements("PartsInfo").Select(item => item);

            foreach (var item in UTLXElementList)
            {
                // .Value throws if either attribute is missing, and a part with an empty path or
                // source is skipped.
                if (item.Attribute("strOriginalDataPath").Value != string.Empty && item.Attribute("strDataSource").Value != string.Empty)
                {
                    SheetComponentParts scp = new SheetComponentParts();
                    // XAttribute.ToString yields name="value", and the Substring removes the
                    // name=" prefix and the closing quote. For strPartsName="P1" the text has 17
                    // characters and the prefix 14, so Substring(14, 2) gives P1.
                    var _path = item.Attribute("strOriginalDataPath").ToString().Substring("strOriginalDataPath=\"".Length, item.Attribute("strOriginalDataPath").ToString().Length - "strOriginalDataPath=\"".Length - 1);
                    var _name = item.Attribute("strPartsName").ToString().Substring("strPartsName=\"".Length, item.Attribute("strPartsName").ToString().Length - "strPartsName=\"".Length - 1);

                    // Only an exact ".MOL" extension is skipped, because the comparison is
                    // case-sensitive.
                    if (Path.GetExtension(_path) == ".MOL")
                    {
                        // MOLは無視する
                        log.Debug("Ignore " + _name + ". This data is MOL.");
                    }
                    else
                    {
                        var _source = item.Attribute("strDataSource").ToString().Substring("strDataSource=\"".Length, item.Attribute("strDataSource").ToString().Length - "strDataSource=\"".Length - 1);
                        // new Uri needs an absolute path and throws UriFormatException otherwise.
                        var pathUri = new Uri(_path);
                        // For a UNC path \\srv\share\a.x, IndexOf finds the backslash at index 5,
                        // so Substring(2, 3) gives srv and the folder on the next line is share.
                        // Local paths leave both empty.
                        var serverName = pathUri.IsUnc == true ? _path.Substring(2, _path.IndexOf("\\", 3) - 2) : "";
                        var serverFolder = pathUri.IsUnc == true ? new FileInfo(_path).Directory.Name : "";

                        scp.Component = _name;
                        scp.DataName = _name;
                        scp.UnfoldDate = DateTime.MinValue;
                        scp.ServerName = serverName;
                        // Only a source of exactly "SDD" marks the part as SDD, so any other
                        // source is handled as vSDD, and sources other than SDD and vSDD are also
                        // flagged IsOtherData.
                        scp.IsVsdd = _source == "SDD" ? false : true;
                        if (_source != "SDD" && _source != "vSDD")
                        {
                            scp.IsOtherData = true;
                        }
                        // Planned marks entries that come from the sheet itself rather than from
                        // same-name searches, and vSDDDataDuplicateCheck relies on this flag.
                        scp.Planned = true;
                        scp.FolderPath = serverFolder;
                        scp.ComparedUnfoldDate = DateTime.MinValue;
                        scp.State = SheetPartsState.Unknown;
                        scpListTemp.Add(scp);

                    }
                }
            }

            // SheetPartsのStateリストを作成
            foreach (SheetComponentParts item in scpListTemp)
            {
                // SheetPartsリストに格納
                scpList.Add(item);

                // 同名部品比較のため起動時間とFolderPathも作成
                scpList.AddRange(GetSheetComponentPartsVsddByName(item.DataName, sheetTUnfoldDate));
                // The SDD lookup runs only with a working connection, and the empty list passed as
                // exclusions means no SDD name is skipped.
                if (this.isNeedCheckSdd)
                {
                    scpList.AddRange(GetSheetComponentPartsSddByName(item.DataName, sddServerName, sheetTUnfoldDate, new List<string>()));
                }
            }

            return scpList;
        }

        /// <summary>
        /// SheetPartsリファレンスから参照部品の情報を取得し、更新情報をチェックする。
        /// </summary>
        private List<object> IsComponentPartsChangeBySheetPartRef(List<object> scpList, string sddServerName, List<string> sddDataNameList)
        {
            // Processes the references from FuncGetSheetPartsRef in order and updates each object
            // in place. The UnfoldDate already stored on a reference is the baseline for its own
            // state.
            List<object> spcList = new List<object>();

            foreach (SheetComponentParts scp in scpList)
            {
                if (scp.IsVsdd)
                {
                    log.Debug("vSDDData: " + scp.DataName);
                    scp.IsVsdd = true;
                    scp.Planned = true;

                    // Component holds a public id, and GetRealId converts it before each database
                    // call.
                    if (!IsExistAndNotInRecyclebin(comIsUnderRecycler, Component.GetRealId(scp.Component)))
                    {
                        log.Debug("NotExist or Recyclebin in.");
                        // Recyclebinもしくは存在しない場合
                        scp.State = SheetPartsState.NotFound;
                    }
                    else if (this.dbProcessInstance.HasMergdUnfold(Component.GetRealId(scp.Component)) == false)
                    {
                        // MergdUnfoldが存在しない場合
                        log.Debug("has not MergdUnfold");
                        // Without a merged unfold only the folder is filled in, and
                        // ComparedUnfoldDate keeps its incoming value.
                        string path = this.dbcomponent.FindComponentPath(Component.GetRealId(scp.Component));
                        scp.FolderPath = vSDDPath.GetParentFolderPath(path);
                        scp.State = SheetPartsState.DoHaveNot;
                    }
                    else
                    {
                        // DataNameの更新
                        string newDataName = string.Empty;
                        Hashtable critData = new Hashtable() { { "@componentId", Component.GetRealId(scp.Component) } };
                        using (VSDDDataReader reader = this.dbcomponent.LoadComponent(critData))
                        {
                            // If several rows come back the last Name wins, and a newer name is
                            // only logged while scp.DataName stays unchanged.
                            while (reader.Read())
                            {
                                newDataName = reader.GetString("Name");
                            }
                        }
                        if (scp.DataName != newDataName)
                        {
                            log.Info(scp.DataName + "'s latest name is " + newDataName);
                        }

                        // Compares the part's merged unfold time (from) with the time stored on
                        // the reference (to).
                        DateTime u = this.dbSemModelUpdateTime.SelectMergedUnfold(Component.GetRealId(scp.Component));
                        scp.ComparedUnfoldDate = u;
                        var path = this.dbcomponent.FindComponentPath(Component.GetRealId(scp.Component));
                        scp.FolderPath = vSDDPath.GetParentFolderPath(path);
                        // Mergdが存在する場合
                        scp.State = CheckUnfoldState(u, scp.UnfoldDate);
                    }
                    spcList.Add(scp);

                    // Same-named search results are compared with the newest UnfoldDate among all
                    // references of this name, and the part's own id is excluded from the vSDD
                    // search.
                    var latestUnfold = GetSameDataNameLatestUnfoldDate(scpList, scp.DataName);

                    spcList.AddRange(GetSheetComponentPartsVsddByName(scp.DataName, latestUnfold, Component.GetRealId(scp.Component)));

                    if (this.isNeedCheckSdd)
                    {
                        spcList.AddRange(GetSheetComponentPartsSddByName(scp.DataName, sddServerName, latestUnfold, sddDataNameList));
                    }
                }
                else
                {
                    // SDDの場合
                    log.Debug("SDDData: " + scp.DataName);
                    // Without SDD the reference is kept with NoData state and an empty server
                    // name.
                    if (this.isNeedCheckSdd)
                    {
                        List<string> searchSheetList = new List<string>() { scp.DataName };
                        // LoadExistDataName gets a one-element list, so an empty result means this
                        // name is absent on SDD.
                        List<string> existList = this.sddController.LoadExistDataName(searchSheetList);
                        string strModifiedDate = this.sddController.LoadIgaModifyDate(scp.DataName);

                        if (existList.Count == 0)
                        {
                            scp.State = SheetPartsState.NotFound;
                        }
                        else if (!string.IsNullOrEmpty(strModifiedDate))
                        {
                            // The SDD date string must be exactly yyyy/MM/dd HH:mm:ss, and any
                            // other layout throws FormatException, which this class does not
                            // catch.
                            var u = DateTime.ParseExact(strModifiedDate, "yyyy/MM/dd HH:mm:ss", null);
                            scp.ComparedUnfoldDate = u;
                            // The folder comes from the SddFolderName entry of the BMD info for
                            // this name.
                            scp.FolderPath = this.sddController.LoadBmdInfo(scp.DataName)["SddFolderName"];
                            scp.State = CheckUnfoldState(u, scp.UnfoldDate);
                        }
                        else
                        {
                            scp.FolderPath = this.sddController.LoadBmdInfo(scp.DataName)["SddFolderName"];
                            scp.State = SheetPartsState.DoHaveNot;
                        }
                        scp.IsVsdd = false;
                        scp.Planned = true;
                        scp.ServerName = sddServerName;
                        spcList.Add(scp);
                    }
                    else
                    {
                        scp.State = SheetPartsState.NoData;
                        scp.IsVsdd = false;
                        scp.Planned = true;
                        scp.ServerName = string.Empty;
                        spcList.Add(scp);
                    }

                    // For SDD references the vSDD search excludes no id, so every live same-named
                    // vSDD component is added.
                    DateTime latestUnfold = GetSameDataNameLatestUnfoldDate(scpList, scp.DataName);
                    spcList.AddRange(GetSheetComponentPartsVsddByName(scp.DataName, latestUnfold));
                }

            }

            return spcList;
        }

        /// <summary>
        /// 解析日付の比較のため、誤差SecondとFromとToによって、解析状況を返す。
        /// </summary>
        /// <param name="dtFrom">部品の起動日時（最新情報を参照）</param>
        /// <param name="dtTo">シートの起動日時</param>
        private SheetPartsState CheckUnfoldState(DateTime dtFrom, DateTime dtTo)
        {
            // Returns LatestVersion when the part time (dtFrom) is within 60 seconds of dtTo on
            // either side or more than 60 seconds before it. It returns GeneratedBeforeLatestVer
            // when the part is 60 or more seconds newer. For example, 30 s newer gives
            // LatestVersion, 90 s newer gives GeneratedBeforeLatestVer, and 300 s older gives
            // LatestVersion.
            log.Debug("dtFrom: " + dtFrom.ToString() + "  dtTo: " + dtTo.ToString());
            TimeSpan sa = dtFrom - dtTo;
            double fromToSa = sa.TotalSeconds;

            SheetPartsState result;
            if (-sameTimeSeconds < fromToSa && fromToSa < sameTimeSeconds)
            {
                result = SheetPartsState.LatestVersion;
            }
            else if (-sameTimeSeconds > fromToSa)
            {
                result = SheetPartsState.LatestVersion;
            }
            else
            {
                result = SheetPartsState.GeneratedBeforeLatestVer;
            }

            log.Debug(result);
            return result;
        }

        /// <summary>
        /// Recyclebinに入っていないことと、Exist情報を返す。
        /// </summary>
        private bool IsExistAndNotInRecyclebin(ComIsComponentUnderRecycler comIsUnderRecycler, string realComponentID)
        {
            // The out parameters overwrite these initial values, and the result is true only when
            // the component exists and is not in the recycle bin.
            var isExist = false;
            var isRecycleBin = true;
            var isOk = false;
            comIsUnderRecycler.IsComponentUnderRecycler(realComponentID, out isExist, out isRecycleBin);
            if (isExist && !isRecycleBin)
            {
                isOk = true;
            }
            log.Debug(isOk);
            return isOk;
        }

        /// <summary>
        /// コンポーネント名で検索し、自部品を除いたリストを作成する
        /// </summary>
        private List<SheetComponentParts> GetSheetComponentPartsVsddByName(string dataName, DateTime comparedDateTime, string original33CharID = "")
        {
            // Searches components named dataName with type "SEM" and skips ones that are missing,
            // recycled, or whose real id equals original33CharID. Each remaining hit becomes an
            // unplanned localhost entry compared against comparedDateTime.
            log.Debug("START");

            log.Debug("dataName: " + dataName);
            log.Debug("original33CharID: " + original33CharID);
            List<SheetComponentParts> scpList_FromOtherData = new List<SheetComponentParts>();

            using (VSDDDataReader vSDDDataReader = dbcomponent.LoadComponentsByName(dataName, "SEM"))
            {
                while (vSDDDataReader.Read())
                {
                    if (IsExistAndNotInRecyclebin(comIsUnderRecycler, vSDDDataReader.GetString("componentID")) && vSDDDataReader.GetString("componentID") != original33CharID)
                    {
                        SheetComponentParts scp = new SheetComponentParts();
                        // Component holds the public id, while the database calls below use the
                        // real id from the reader.
                        scp.Component = Fenvilin.VSDD.Components.Component.GetPublicId(vSDDDataReader.GetString("componentID"));
                        scp.DataName = vSDDDataReader.GetString("Name");
                        scp.IsVsdd = true;
                        if (dbProcessInstance.HasMergdUnfold(vSDDDataReader.GetString("componentID")) == false)
                        {
                            // Without a merged unfold, UnfoldDate keeps its default and only the
                            // compared date is recorded.
                            scp.State = SheetPartsState.DoHaveNot;
                            scp.ComparedUnfoldDate = comparedDateTime;
                        }
                        else
                        {
                            DateTime u = dbSemModelUpdateTime.SelectMergedUnfold(Fenvilin.VSDD.Components.Component.GetRealId(scp.Component));
                            scp.UnfoldDate = u;
                            scp.ComparedUnfoldDate = comparedDateTime;
                            // Here the found component's time is dtFrom and the reference date is
                            // dtTo.
                            scp.State = CheckUnfoldState(u, comparedDateTime);
                        }
                        scp.ServerName = "localhost";
                        scp.Planned = false;
                        string path = this.dbcomponent.FindComponentPath(vSDDDataReader.GetString("componentID"));
                        scp.FolderPath = vSDDPath.GetParentFolderPath(path);
                        log.Debug("Add: " + scp.DataName);
                        scpList_FromOtherData.Add(scp);
                    }
                }

            }
            log.Debug("END");
            return scpList_FromOtherData;
        }

        /// <summary>
        /// Builds at most one unplanned SDD entry for dataName, and returns an empty list when the
        /// name is in sddDataNameList or absent from SDD. It uses sddController, so callers reach
        /// it only when isNeedCheckSdd is true.
        /// </summary>
        private List<SheetComponentParts> GetSheetComponentPartsSddByName(string dataName, string sddServerName, DateTime comparedDateTime, List<string> sddDataNameList)
        {
            log.Debug("START");
            log.Debug("dataName: " + dataName);
            List<SheetComponentParts> scpList_FromOtherData = new List<SheetComponentParts>();

            // Names the sheet already references as SDD are skipped, so the same SDD data is not
            // listed twice.
            if (sddDataNameList.Contains(dataName))
            {
                return scpList_FromOtherData;
            }

            SheetComponentParts scp = new SheetComponentParts();
            scp.Component = dataName;
            scp.DataName = dataName;
            scp.ServerName = sddServerName;
            scp.IsVsdd = false;
            scp.Planned = false;

            // リストの作成
            List<string> searchSheetList = new List<string>() { scp.DataName };
            List<string> existList = this.sddController.LoadExistDataName(searchSheetList);
            string strModifiedDate = this.sddController.LoadIgaModifyDate(scp.DataName);

            log.Debug(string.Join(",", existList));
            if (existList.Count == 0)
            {
                // SDDに存在しない場合上位階層にて削除しているので処理しない。
                return scpList_FromOtherData;
            }
            else if (!string.IsNullOrEmpty(strModifiedDate))
            {
                // Uses the same exact yyyy/MM/dd HH:mm:ss format as for planned SDD references.
                var u = DateTime.ParseExact(strModifiedDate, "yyyy/MM/dd HH:mm:ss", null);
                scp.UnfoldDate = u;
                scp.FolderPath = this.sddController.LoadBmdInfo(scp.DataName)["SddFolderName"];
                scp.ComparedUnfoldDate = comparedDateTime;
                scp.State = CheckUnfoldState(scp.UnfoldDate, comparedDateTime);
            }
            else
            {
                scp.FolderPath = this.sddController.LoadBmdInfo(scp.DataName)["SddFolderName"];
                scp.ComparedUnfoldDate = comparedDateTime;
                scp.State = SheetPartsState.DoHaveNot;
            }

            scpList_FromOtherData.Add(scp);
            log.Debug("Add: " + scp.DataName);

            return scpList_FromOtherData;
        }

        /// <summary>
        /// vSDDDataの重複チェックを行ないリストを返す。
        /// </summary>
        /// <param name="scpList"></param>
        private List<object> vSDDDataDuplicateCheck(List<object> scpList)
        {
            // The first pass drops unplanned vSDD entries whose Component equals that of any
            // planned entry. The second pass removes every unplanned vSDD entry that shares a
            // Component with another unplanned entry, then appends the first one seen per
            // Component after the others. Example: unplanned U1 and U2 with Component C plus a
            // planned P with C leaves only P; without P, U1 alone is re-added at the end. Planned
            // entries and non-vSDD entries pass both passes.
            log.Debug("COUNT: " + scpList.Count);

            List<object> newscpList = new List<object>();
            List<object> linkedScpList = new List<object>();
            // Each item is cast to SheetComponentParts, so any other object type throws
            // InvalidCastException.
            foreach (SheetComponentParts v in scpList)
            {
                Boolean rejectFlg = false;
                if (v.IsVsdd == true && v.Planned == false)
                {
                    foreach (SheetComponentParts l in scpList)
                    {
                        // Matches planned entries of any source, SDD ones included, by exact
                        // Component string.
                        if (v.Component == l.Component && l.Planned == true)
                        {
                            log.Info("Reject : " + v.DataName + "|ID: " + v.Component);
                            rejectFlg = true;
                        }
                    }
                    if (!rejectFlg)
                    {
                        newscpList.Add(v);
                    }
                }
                else
                {
                    newscpList.Add(v);
                }
            }

            Dictionary<string, SheetComponentParts> duplicatedPartsDic = new Dictionary<string, SheetComponentParts>();
            foreach (SheetComponentParts scp in newscpList)
            {
                Boolean rejectFlg = false;
                if (scp.IsVsdd == true)
                {
                    foreach (SheetComponentParts scp2 in newscpList)
                    {
                        // Equals keeps an entry from matching itself, and both entries must be
                        // unplanned.
                        if(!scp.Equals(scp2) && scp.Component == scp2.Component && scp.Planned == false && scp2.Planned == false)
                        {
                            log.Info("Reject : " + scp.DataName + "|ID: " + scp.Component);
                            if (!duplicatedPartsDic.ContainsKey(scp.Component))
                            {
                                duplicatedPartsDic.Add(scp.Component, scp);
                            }
                            rejectFlg = true;
                        }
                    }
                    if (!rejectFlg)
                    {
                        linkedScpList.Add(scp);
                    }
                }
                else
                {
                    linkedScpList.Add(scp);
                }
            }

            // The dictionary holds one representative per duplicated Component.
            foreach (var kvp in duplicatedPartsDic)
            {
                log.Info("Add DuplicatePart: " + kvp.Value);
                linkedScpList.Add(kvp.Value);
            }

            return linkedScpList;
        }

        /// <summary>
        /// SDDのDataNameリストを取得する。
        /// </summary>
        private List<string> GetSddDataNameList(List<object> componentResultsList)
        {
            // Collects the DataName of every reference not marked vSDD, keeping duplicates.
            List<string> resultList = new List<string>();
            foreach (SheetComponentParts scp in componentResultsList)
            {
                if (!scp.IsVsdd)
                {
                    resultList.Add(scp.DataName);
                }
            }

            log.Debug("SddDataNameCount: " + resultList.Count);
            return resultList;
        }

        /// <summary>
        /// Utlxファイルのパスを返す
        /// </summary>
        private string GetUtlxFilePath(string sheetId)
        {
            // Downloads every document of the sheet whose name ends in .UTLX (case-insensitive)
            // into a new temp folder. Returns the path of the last one downloaded, or an empty
            // string when there is none.
            string result = string.Empty;
            log.Debug(this.dbcomponent.FindComponentPath(sheetId));
            // The folder name joins a fixed prefix, a random file name without extension and the
            // current local time to the second.
            var dir = Path.Combine(Path.GetTempPath(), "FENVILIN3i" + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + DateTime.Now.ToString("yyyyMMddHHmmss"));
            Dictionary<string, object>[] constDocuments = this.dbDocument.GetDocuments(sheetId).ToArray();
            foreach (Dictionary<string, object> dictionary in constDocuments)
            {
                if (string.Compare(Path.GetExtension(dictionary["Name"].ToString()), ".UTLX", true) == 0)
                {
                    EntityKey entityKeys = new EntityKey(dictionary["DocumentID"].ToString(), this.dbDocument.FindDocumentPath(dictionary["DocumentID"].ToString()));
                    // The folder is created only once a UTLX document is found.
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    comDownloadDocument.DownloadDocument(commandCx, entityKeys, Path.Combine(dir, dictionary["Name"].ToString()));
                    // With several UTLX documents each one replaces result, so the last in
                    // GetDocuments order is returned.
                    result = Path.Combine(dir, dictionary["Name"].ToString());
                    log.Debug(result);
                }
            }
            return result;
        }

        /// <summary>
        /// 同名部品の一番新しい解析日をLastUnFoldに入れる。
        /// </summary>
        private static DateTime GetSameDataNameLatestUnfoldDate(List<object> scpList, string dataName)
        {
            // Returns the latest UnfoldDate among entries named dataName, or DateTime.MinValue
            // when none match. Two matching entries dated t1 and a later t2 give t2, and entries
            // left at MinValue never lower the result.
            DateTime latestTime = DateTime.MinValue;
            foreach (SheetComponentParts scp in scpList)
            {
                if (dataName == scp.DataName)
                {
                    if (latestTime == DateTime.MinValue || latestTime <= scp.UnfoldDate)
                    {
                        latestTime = scp.UnfoldDate;
                    }
                }
            }
            return latestTime;
        }
    }
}
