/*
 * Narrows a plan search by a data-name wildcard that is matched inside each plan's own XML file.
 * InPlanSearch first runs FuncExtendSearch.ExtendSearch with only a PLAN type condition over the
 * caller's target folder. If that finds nothing, or the caller gave no data-name condition, the
 * unfiltered rows are returned. Otherwise the wildcard becomes a case-insensitive regex, and each
 * row's component document is downloaded into one temp file. IsExistPatternInPlanXML keeps the row
 * when any part name or sheet name in that file matches, and the temp file is deleted in a finally
 * block on every exit path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Exceptions;
using Fenvilin.VSDD.CommandServer.MDB.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Microsoft.VisualBasic.FileIO;
using log4net;
using Fenvilin.VSDD.Commons.StringConvert;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Shell.SearchCondition;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Fenvilin.VSDD.CommandServer.Components.MDB.Function.FuncInPlanSearch
    /// </summary>
    public class FuncInPlanSearch : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncInPlanSearch(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        public IList<string> InPlanSearch(CommandContext commandContext, WcfSearchConditionRoot rootCond, int CsvVersionNo, int mode)
        {
            logger.Debug("Start InPlanSearch");
            // Path.GetTempFileName creates an empty file and returns its full path, and this one
            // path is reused for every downloaded document.
            string tempFilePath = Path.Combine(vSDDInfo.TempDirectoryPath, Path.GetTempFileName());
            try
            {


            Regex regex = null;
            FuncExtendSearch funcExtendSearch = new FuncExtendSearch(FuncData);
            ComDownloadDocument comDocument = new ComDownloadDocument(FuncData);
            IDbDocument dbDocument = FuncData.DBManager.GetServerHandlingDocument();

            List<string> sheetNameList = new List<string>();
            IList<string> newList = new List<string>();
            
            //計画情報で検索
            var planCond = new WcfSearchConditionRoot(rootCond.TargetFolder, rootCond.IncludesSubFolders);
            // Only the target folder, the subfolder flag and a PLAN type condition carry over, so
            // the caller's data-name condition is applied afterwards against the plan files.
            planCond.Conditions.Add(new WcfTypeCondition("PLAN"));
            IList<string> extendedAllList = funcExtendSearch.ExtendSearch(null, planCond, CsvVersionNo, mode);


            // This early return still passes through the finally block, so the temp file is
            // removed.
            if (extendedAllList.Count < 1 || !rootCond.hasDataNameCondition())
            {
                return extendedAllList;
            }


            #region globing文字列を正規表現に変換
            if (rootCond.hasDataNameCondition())
            {
                // Assumes the first condition is a WcfAndCondition whose first child is the
                // WcfDataNameCondition, and any other shape throws here.
                string dataNameWildcard = ((rootCond.Conditions[0] as WcfAndCondition).Conditions[0] as WcfDataNameCondition).DataName;
                // Regex.Escape turns ? and * into \? and \*, which are then replaced by . and .*,
                // so "A?C*" becomes ^A.C.*$ and matches "abc1" because of IgnoreCase. Multiline
                // lets ^ and $ match at line breaks, so a multi-line name matches if one of its
                // lines fits.
                regex = new Regex(
                       "^" + Regex.Escape(dataNameWildcard).Replace("\\?", ".").Replace("\\*", ".*") + "$",
                            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            }
            #endregion

            if(regex != null)
            {
                foreach (var searchResultColumn in extendedAllList)
                {
                    sheetNameList.Clear();
                    // Takes the text before the first comma of the result row, strips surrounding
                    // double quotes and converts it with GetRealId, so a row starting "X1", yields
                    // the real id of X1. A row without a comma makes Substring throw.
                    string componentId = Fenvilin.VSDD.Components.Component.GetRealId(searchResultColumn.Substring(0, searchResultColumn.IndexOf(',')).Trim(new char[] { '"' }));

                    // Looks up the component's document path under the fixed key "30000", then
                    // that document's id.
                    string sheetDataPath = dbDocument.FindDocumentPath(componentId, "30000");
                    string sheetDataId = dbDocument.FindDocumentId(sheetDataPath);

                    #region ダウンロード
                    EntityKey sheetKeys = new EntityKey(sheetDataId, sheetDataPath);
                    comDocument.DownloadDocument(null, sheetKeys, tempFilePath);
                    #endregion
                    if (File.Exists(tempFilePath))
                    {
                        // Rows are kept in extendedAllList order, so newList preserves the
                        // search's ordering.
                        if (IsExistPatternInPlanXML(tempFilePath,regex))
                        {
                            newList.Add(searchResultColumn);
                        }
                    }

                }
            }


            logger.Debug("End InPlanSearch");
            return newList;
            }
            finally
            {
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }

        /// <summary>
        /// Loads the downloaded file as XML and returns true on the first child of
        /// InfTable/PropertyTable/PartTable whose Name text matches, then on the first child of
        /// InfTable/PropertyTable/SheetTable whose SheetName matches. It returns false when neither
        /// table exists or nothing matches.
        /// </summary>
        private bool IsExistPatternInPlanXML(string temporaryFilePath,Regex regex)
        {

            #region PLNの解析にPLANFILE(XML)を使用 文字含有チェックしているので、実装変更
            using (FileStream fileStream = new FileStream(temporaryFilePath, FileMode.Open, FileAccess.Read))
            {
                var xmlDoc = new XmlDocument();
                // With no resolver, external entities and DTD references in the file are not
                // fetched during Load.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileStream);

                var xmlElement = xmlDoc.SelectSingleNode("InfTable/PropertyTable/PartTable");

                if (xmlElement != null)
                {
                    foreach (XmlNode node in xmlElement.ChildNodes)
                    {
                        // Each child is expected to have a Name element, because SelectSingleNode
                        // returns null when it is absent.
                        if(regex.IsMatch(node.SelectSingleNode("Name").InnerText))
                        {
                            return true;
                        }
                    }
                }

                xmlElement = xmlDoc.SelectSingleNode("InfTable/PropertyTable/SheetTable");

                if (xmlElement != null)
                {
                    foreach (XmlNode node in xmlElement.ChildNodes)
                    {
                        if(regex.IsMatch(node.SelectSingleNode("SheetName").InnerText))
                        {
                            return true;
                        }
                    }
                }
            }
            #endregion




            return false;
        }
    }

}
