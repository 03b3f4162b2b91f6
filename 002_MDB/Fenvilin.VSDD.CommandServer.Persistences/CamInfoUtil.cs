/*
 * Finds the sheet CAM files that hold a part whose data name matches a wildcard condition, and
 * writes one comment into a CAM file and its UTLX file together. Both public methods read files
 * through Load. Load logs a warning and returns null for a file that is not XML, has no root
 * element or cannot be read, so the callers skip that file or give up. SetComment reuses the
 * root's Comment child or appends a new one. The logger is the only shared state.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Persistences
{
    /// <summary>
    /// シートの CAM ファイル (VCAM) と UTLX ファイルの操作。
    /// </summary>
    /// <remarks>
    /// どちらも XML ファイルとして扱う。シートに配置された部品のデータ名は DataName 要素 (任意の階層)、
    /// コメントはルート要素直下の Comment 要素に持つ。
    /// </remarks>
    public static class CamInfoUtil
    {
        #region Log
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region 定数

        private const string DataNameElement = "DataName";
        private const string CommentElement = "Comment";

        #endregion

        #region メソッド

        /// <summary>
        /// データ名の条件に合う部品を含む CAM ファイルを探す。
        /// </summary>
        /// <param name="dataNameCondition">データ名の条件 (ワイルドカード * ? を使える。大文字小文字を区別しない)</param>
        /// <param name="camFiles">部品ID → CAM ファイルのパス</param>
        /// <param name="hitIds">条件に合った CAM ファイルの部品ID</param>
        public static void ExecSheetSearch(string dataNameCondition, IDictionary<string, string> camFiles, ref IList<string> hitIds)
        {
            hitIds = new List<string>();
            // The condition is escaped first, so only * and ? act as wildcards: Escape turns them
            // into \* and \?, and these become .* and . here. The anchors require a whole-name
            // match, so "AB*" matches "ab-12" but not "xab". A null condition becomes "^$", which
            // matches only an empty data name.
            Regex regex = new Regex("^" + Regex.Escape(dataNameCondition ?? string.Empty).Replace("\\?", ".").Replace("\\*", ".*") + "$",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            foreach (KeyValuePair<string, string> camFile in camFiles)
            {
                XmlDocument document = Load(camFile.Value);
                // A file that cannot be read is skipped and never appears in hitIds.
                if (document == null) continue;
                foreach (XmlNode node in document.GetElementsByTagName(DataNameElement))
                {
                    // The text is trimmed, so whitespace around the element's text does not stop a
                    // match.
                    if (regex.IsMatch(node.InnerText.Trim()))
                    {
                        hitIds.Add(camFile.Key);
                        // One matching DataName is enough, and the break keeps each part ID from
                        // being added more than once.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// CAM ファイルと UTLX ファイルのコメントを書き換える。
        /// </summary>
        /// <returns>両方のファイルを書き換えた場合 true (どちらかが読めない場合はどちらも書き換えず false)</returns>
        public static bool DoSheetCommentUpdate(string comment, string camFilePath, string utlxFilePath)
        {
            XmlDocument cam = Load(camFilePath);
            XmlDocument utlx = Load(utlxFilePath);
            // Both files are loaded before either one is changed, so if one fails to load, neither
            // file is rewritten.
            if (cam == null || utlx == null) return false;
            SetComment(cam, comment);
            SetComment(utlx, comment);
            cam.Save(camFilePath);
            utlx.Save(utlxFilePath);
            return true;
        }

        #endregion

        #region private

        private static XmlDocument Load(string path)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            document.XmlResolver = null;
            try
            {
                document.Load(path);
                // A document without a root element counts as unreadable, so callers can use
                // DocumentElement without a null check, as SetComment does.
                return document.DocumentElement == null ? null : document;
            }
            catch (XmlException ex)
            {
                log.WarnFormat("not a CAM/UTLX XML file: {0} ({1})", path, ex.Message);
                return null;
            }
            catch (System.IO.IOException ex)
            {
                log.WarnFormat("cannot read CAM/UTLX file: {0} ({1})", path, ex.Message);
                return null;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                log.WarnFormat("cannot read CAM/UTLX file: {0} ({1})", path, ex.Message);
                return null;
            }
        }

        private static void SetComment(XmlDocument document, string comment)
        {
            // The indexer returns the first direct child of the root with this name; Comment
            // elements nested deeper are not found.
            XmlElement element = document.DocumentElement[CommentElement];
            if (element == null)
            {
                element = document.CreateElement(CommentElement);
                document.DocumentElement.AppendChild(element);
            }
            // A null comment is written as empty text, which leaves an empty Comment element.
            element.InnerText = comment ?? string.Empty;
        }

        #endregion
    }
}
