/*
 * Builds a PI list as delimited text lines: one header line naming each column with its type, then
 * one line per process-instance row read from the database. The target folder in the search
 * condition decides the scope. "*" reads everything in one query. A folder path is resolved to its
 * ID, optionally expanded to all subfolders outside trash and schedule folders, and regrouped by
 * DBHandlingUtil into ID strings that are queried one by one. Repeated rows are thinned out, rows
 * under the trash folder are dropped, and each kept row gets a full path from GetFullPath, whose
 * parent-path cache lives on the instance and grows across calls.
 */
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using System.Collections;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetPIAllList : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        public FuncGetPIAllList(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// componentId => path
        /// </summary>
        private IDictionary<string, string> parentDic;

        /// <summary>
        /// Delimiters are taken from CSVEntityBase. Q wraps every value, S separates values within
        /// a line, L ends each line, and T joins a header column name to its type inside the
        /// quotes.
        /// </summary>
        private char Q = CSVEntityBase.CSVQUOTE;
        private char S = CSVEntityBase.CSVSEPARATOR;
        private char[] L = CSVEntityBase.LINESEPARATOR;
        private char T = CSVEntityBase.SERIALSEPARATOR;




        /// <summary>
        /// Invariant-culture date format. Its UniversalSortableDateTimePattern writes CreationTime
        /// and UpdateTime as year-month-day hour:minute:second with a trailing Z, without
        /// converting the value to UTC.
        /// </summary>
        private System.Globalization.DateTimeFormatInfo dtfi = new System.Globalization.CultureInfo("", true).DateTimeFormat;

        #region 概要
        /// <summary>
        /// PI一覧を作成する
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="rootCond"></param>
        /// <returns></returns>
        #endregion
        public List<string> GetPIAllList(CommandContext ctx, PISearchConditionRoot rootCond)
        {
            // The command context is not used; only the search condition drives the query.
            return GetPIAllList(rootCond);
        }


        /// <summary>
        /// Validates the target folder, works out the ID groups to query, writes the header line,
        /// then appends one line per kept row through readPiAllList. The stopwatch only feeds lap
        /// times to the debug log.
        /// </summary>
        private List<string> GetPIAllList(PISearchConditionRoot rootCond, bool bInit = false)
        {
            // 処理時間計測用ストップウォッチ
            var sw = new vSDDStopWatch();
            sw.Start();

            var hF = DBManager.GetServerHandlingFolder();

            var path = rootCond.TargetFolder;
            string targetFolderId = null;
            List<string> targetIdsList = null;

            // Only a concrete path is resolved here. Null, empty and "*" skip ahead to the check
            // below, where anything other than "*" then fails.
            if (!string.IsNullOrEmpty(path) && !"*".Equals(path))
            {
                // TargetFolder is converted to an element path before the lookup, and an unknown
                // folder raises ArgumentException.
                targetFolderId = hF.FindFolderId(vSDDPath.GetElementPath(rootCond.TargetFolder));
                if (string.IsNullOrEmpty(targetFolderId))
                {
                    // そんなフォルダないよ
                    throw new ArgumentException(string.Format("folder [{0}] does not exists.", path));
                }

                var folderEntityKey = new Fenvilin.VSDD.Components.Persistences.EntityKey(targetFolderId, path);                
                // The folder map is built in both cases, but its keys are used only when
                // IncludesSubFolders is set; otherwise only the single target folder ID is
                // queried.
                var comBuildFolderPathMapExceptTrashAndSch = new ComBuildFolderPathMapExceptTrashAndSch(this.FuncData);
                var mapFP =
                    comBuildFolderPathMapExceptTrashAndSch.BuildFolderPathMapExceptTrashAndSch(
                    true,
                    folderEntityKey, rootCond.IncludesSubFolders);

                var allFolderId = new List<string>();
                if (rootCond.IncludesSubFolders)
                {
                    // Each key of the map is taken as a folder ID.
                    foreach (DictionaryEntry entry in mapFP)
                    {
                        allFolderId.Add((string)entry.Key);
                    }
                }
                else
                {
                    allFolderId.Add(targetFolderId);
                }
                
                // The folder IDs are regrouped into strings by DBHandlingUtil, and each resulting
                // string becomes the target of one readPiAllList query.
                targetIdsList = DBHandlingUtil.makeIDListStrSeparate(allFolderId);
            }

            // For any target other than "*", a folder ID list must exist by now. A null or empty
            // TargetFolder reaches this point and raises ArgumentNullException, because
            // string.Compare of null with "*" is non-zero.
            if (string.Compare(path, "*") != 0)
            {
                if (string.IsNullOrEmpty(path) || targetIdsList == null)
                {
                    throw new ArgumentNullException("Search target folder is not set.");
                }
            }

            var resultList = new List<string>();

            var strB = new StringBuilder();
            logger.DebugFormat("**********************000 {0}", sw.Lap());
            // The header line has 51 columns, each written as name, T and type inside Q. The data
            // lines in readPiAllList write the same 51 values in the same order, so each value
            // lines up with its header, and both lists must change together.
            strB.Append(Q).Append("ComponentID").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Name").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Type").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProcessID").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("InstanceName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("InstanceComment").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("SequenceID").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Category").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProcessComment").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("MachineName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProcessType").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProcessName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("NodeName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProcessTimeInSeconds").Append(T).Append("long").Append(Q).Append(S)
                .Append(Q).Append("Generator").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("IsMultiToolSetups").Append(T).Append("bool").Append(Q).Append(S)
                .Append(Q).Append("LayoutName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProgramName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("CreationTime").Append(T).Append("DateTime").Append(Q).Append(S)
                .Append(Q).Append("UpdateTime").Append(T).Append("DateTime").Append(Q).Append(S)
                .Append(Q).Append("ProcessStatus").Append(T).Append("bool").Append(Q).Append(S)
                .Append(Q).Append("ProgramID").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("PunchName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("DieName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("SetupNumber").Append(T).Append("long").Append(Q).Append(S)
                .Append(Q).Append("MaterialName").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Thickness").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Material").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Open X").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Open Y").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("fullPath").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ParentID").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ComponentAdditionalID").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("DirectModeType").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Material Size X").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Material Size Y").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProgramComment").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("ProgDocType").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("CurrentInstanceFlg").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Comment").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("withBMF").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("RelatedID").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("SelsavikType").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("MaterialCode").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("MaterialName_TS").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("SetupFlg").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Line").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("Obverse").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("RotationAngle").Append(T).Append("string").Append(Q).Append(S)
                .Append(Q).Append("AssignmentAngle").Append(T).Append("string").Append(Q).Append(S)             
                .Append(Q).Append("AssySetupName").Append(T).Append("string").Append(Q).Append(L);
            
            // The header is always the first entry, so the result is never empty even when no rows
            // match.
            resultList.Add(strB.ToString());

            logger.DebugFormat("**********************001 {0}", sw.Lap());
            // "*" runs a single query with an empty ID string. Otherwise one query runs per ID
            // group, and all of them append to the same list in group order.
            if (string.Compare(rootCond.TargetFolder, "*")==0)
            {
                readPiAllList(resultList, string.Empty, rootCond, ref sw);
            }
            else
            {
                foreach (var elemId in targetIdsList)
                {
                    readPiAllList(resultList, elemId, rootCond, ref sw);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Appends one text line per kept row of the PI query for one ID group. A row is skipped as
        /// a repeat when it has no node name, the same component ID and instance name as the
        /// previous written row, and a type not starting with BEND or SDDBEND. Example: rows (C1,
        /// I1, no node), (C1, I1, node N), (C1, I1, no node) of type SM keep the first two and drop
        /// the third; with type BEND all three are kept.
        /// </summary>
        private void readPiAllList(List<string> resultList, string targetIds, PISearchConditionRoot rootCond, ref vSDDStopWatch sw)
        {

            var strB = new StringBuilder();
            // One query runs per call, and its reader is disposed when the group is done or a read
            // throws.
            using (var reader = this.FuncData.DBManager.GetServerHandlingPIOperator().GetPIAllList(targetIds, rootCond))
            {
                logger.DebugFormat("**********************002 {0}", sw.Lap());
                // Because these markers start empty, a first row counts as a repeat only when its
                // own component ID and instance name are empty and it has no node name.
                string preCompId = "";
                string preInstName = "";
                while (reader.Read())
                {
                    string compId = reader.GetString("ComponentID");
                    string instanceName = reader.GetString("InstanceName");
                    string nodeName = reader.GetString("NodeName");      
                    string parentId = reader.GetString("ParentID");
                    string componentTitle = reader.GetString("Name");
                    string componentType = reader.GetString("Type");
                    // The full path is computed before the filters because the trash check needs
                    // it; computing it also fills the parent cache for rows that are then skipped.
                    var path = GetFullPath(parentId, componentTitle, componentType);

                    // effective parameter only
                    if (string.IsNullOrEmpty(nodeName) && compId.Equals(preCompId) &&
                        instanceName.Equals(preInstName) && !componentType.StartsWith("BEND")  && !componentType.StartsWith("SDDBEND"))
                    {
                        continue;
                    }

                    // The full path is reduced back to an element path, and any row whose element
                    // path begins with the trash folder path is left out.
                    if (vSDDPath.GetElementPath(path).StartsWith(Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.TrashFolderPath))
                    {
                        continue;
                    }

                    ///////////////////////////////////////////////////////
                    // make one recode


                    strB.Length = 0;

                    // One builder is reused per call and cleared before each row. Component and
                    // program IDs are written as public IDs, and fullPath holds the value from
                    // GetFullPath. The two dates are cast from the column value, so a value that
                    // is not a DateTime throws. All other columns are copied as read.
                    strB.Append(Q).Append(Component.GetPublicId(compId)).Append(Q).Append(S)
                        .Append(Q).Append(componentTitle).Append(Q).Append(S)
                        .Append(Q).Append(componentType).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProcessID")).Append(Q).Append(S)
                        .Append(Q).Append(instanceName).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("InstanceComment")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("SequenceID")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Category")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProcessComment")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("MachineName")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProcessType")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProcessName")).Append(Q).Append(S)
                        .Append(Q).Append(nodeName).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProcessTimeInSeconds")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Generator")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("IsMultiToolSetups")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("LayoutName")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProgramName")).Append(Q).Append(S)
                        .Append(Q).Append(((DateTime)reader.GetValue("CreationTime")).ToString(dtfi.UniversalSortableDateTimePattern)).Append(Q).Append(S)
                        .Append(Q).Append(((DateTime)reader.GetValue("UpdateTime")).ToString(dtfi.UniversalSortableDateTimePattern)).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProcessStatus")).Append(Q).Append(S)
                        .Append(Q).Append(Component.GetPublicId(reader.GetString("ProgramID"))).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("PunchName")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("DieName")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("SetupNumber")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("MaterialName")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Thickness")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Material")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Open X")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Open Y")).Append(Q).Append(S)
                        .Append(Q).Append(path).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ParentID")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ComponentAdditionalID")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("DirectModeType")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Material Size X")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Material Size Y")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProgramComment")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("ProgDocType")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("CurrentInstanceFlg")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Comment")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("withBMF")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("RelatedID")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("SelsavikType")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("MaterialCode")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("MaterialName_TS")).Append(Q).Append(S)   
                        .Append(Q).Append(reader.GetString("SetupFlg")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Line")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("Obverse")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("RotationAngle")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("AssignmentAngle")).Append(Q).Append(S)
                        .Append(Q).Append(reader.GetString("AssySetupName")).Append(Q).Append(L);
                    

                    // Only rows that are written update the previous-row markers; trash rows leave
                    // them unchanged.
                    preCompId = compId;
                    preInstName = instanceName;

                    resultList.Add(strB.ToString());
                }

                logger.DebugFormat("**********************003 {0}", sw.Lap());
            }
        }

        /// <summary>
        /// Returns the parent's full path joined with the component title, FileTypeSeparatorChar
        /// and the type. Parent paths are cached per parentId in parentDic, which is created on
        /// first use and kept for the life of the instance, so each parent reaches the database
        /// once. For example, ten components under one folder cost a single folder lookup.
        /// </summary>
        private string GetFullPath(string parentId, string componentTitle, string componentType)
        {
            string retPath = null;
            if (parentDic == null)
            {
                parentDic = new Dictionary<string, string>();
            }

            if (parentDic.ContainsKey(parentId)) 
            {
                string path = parentDic[parentId];
                retPath = vSDDPath.Combine(path, componentTitle + vSDDPath.FileTypeSeparatorChar + componentType);
            }
            else 
            {
                string thePath = null;
                // A parent ID ending in "f" is looked up as a folder; any other ID is looked up as
                // a component.
                if (parentId.EndsWith("f"))
                {
                    thePath = this.FuncData.DBManager.GetServerHandlingFolder().FindFolderPath(parentId);
                }
                else
                {
                    thePath = this.FuncData.DBManager.GetServerHandlingComponent().FindComponentPath(parentId);
                }

                // The parent path is qualified with the called server name and the service name
                // before caching, so cached and freshly built results have the same form.
                var path = vSDDPath.GetFullPath(
                    this.FuncData.CalledServerName, 
                    vSDDPath.ServiceName, thePath);

                retPath = vSDDPath.Combine(path, componentTitle + vSDDPath.FileTypeSeparatorChar + componentType);
                // The cache stores the parent path, not the component path, so sibling components
                // reuse it.
                parentDic.Add(parentId, path);
            }

            return retPath;
        }
    }
}
