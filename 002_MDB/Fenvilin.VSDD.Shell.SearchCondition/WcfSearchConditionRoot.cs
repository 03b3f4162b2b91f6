/*
 * Root of an extended data search: one or more target folders, a subfolder flag, an optional
 * folder-name filter, OR-combined conditions and sort orders. hasDataNameCondition scans a shallow
 * part of the condition tree for a data-name filter other than the match-all "*".
 * CheckAndConvertDocTypeCond walks the full tree and rewrites legacy document-type flag names in
 * place through DocumentTypeNo. Conditions starts as an empty list, but TargetFolders and
 * SortOrders stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 拡張検索（データ検索）条件の最上位です。検索対象フォルダ、条件、並び替え指定を持ちます。
    /// <see cref="Conditions"/> の各要素（通常は <see cref="WcfAndCondition"/>）は OR で結ばれます。
    /// </summary>
    [Serializable]
    public class WcfSearchConditionRoot
    {
        #region コンストラクタ

        /// <summary>空の条件で初期化します。</summary>
        public WcfSearchConditionRoot() { }

        /// <summary>
        /// 検索対象フォルダを指定して初期化します。
        /// </summary>
        /// <param name="targetFolder">検索対象フォルダの vSDD パス</param>
        /// <param name="includesSubFolders">下位フォルダも検索対象とするか</param>
        public WcfSearchConditionRoot(string targetFolder, bool includesSubFolders)
        {
            // Only the folder settings are set; Conditions keeps its empty list and the other
            // optional members stay null.
            TargetFolder = targetFolder;
            IncludesSubFolders = includesSubFolders;
        }

        #endregion

        #region プロパティ

        /// <summary>検索対象フォルダの vSDD パス</summary>
        public string TargetFolder { get; set; }

        /// <summary>検索対象フォルダの vSDD パスの並び（指定時は <see cref="TargetFolder"/> より優先）</summary>
        public List<string> TargetFolders { get; set; }

        /// <summary>下位フォルダも検索対象とするか</summary>
        public bool IncludesSubFolders { get; set; }

        /// <summary>下位フォルダのフォルダ名の条件（ワイルドカード可、null は条件なし）</summary>
        public string FolderNameCondition { get; set; }

        /// <summary>検索条件（各要素は OR で結ばれます）</summary>
        public List<WcfSearchCondition> Conditions { get; set; } = new List<WcfSearchCondition>();

        /// <summary>検索結果の並び替え指定（先頭から優先、null や不正なキーのときは既定の並び）</summary>
        public List<WcfSortOrder> SortOrders { get; set; }

        #endregion

        #region メソッド

        /// <summary>
        /// 全件一致（"*"）以外のデータ名条件を持つかを返します。
        /// </summary>
        /// <returns>データ名で絞り込む条件があるとき true</returns>
        public bool hasDataNameCondition()
        {
            // The found name is thrown away; only the boolean is returned.
            string dataName = null;
            return hasDataNameCondition(ref dataName);
        }

        /// <summary>
        /// 全件一致（"*"）以外のデータ名条件を持つかを返し、そのデータ名を返します。
        /// データ名条件は最上位、または最上位の AND 条件の直下にあるものを対象とします。
        /// </summary>
        /// <param name="dataName">見つかったデータ名（無いときは null）</param>
        /// <returns>データ名で絞り込む条件があるとき true</returns>
        public bool hasDataNameCondition(ref string dataName)
        {
            // dataName is reset first, so a caller never sees a value left over from before, even
            // when the result is false.
            dataName = null;
            if (Conditions == null)
            {
                return false;
            }
            foreach (WcfSearchCondition cond in Conditions)
            {
                // Only the top level and the direct children of top-level AND conditions are
                // searched; data-name conditions inside OR groups or deeper nesting are not seen.
                IEnumerable<WcfSearchCondition> children = cond is WcfAndCondition
                    ? ((WcfAndCondition)cond).Conditions : new[] { cond };
                foreach (WcfSearchCondition child in children)
                {
                    WcfDataNameCondition nameCond = child as WcfDataNameCondition;
                    // Match-all and empty names are skipped and the scan goes on, e.g.
                    // [AND{DataName "*"}, AND{DataName "abc*"}] returns true with dataName "abc*".
                    if (nameCond != null && !string.IsNullOrEmpty(nameCond.DataName) && nameCond.DataName != "*")
                    {
                        dataName = nameCond.DataName;
                        return true;
                    }
                }
            }
            // Reached when Conditions is empty or holds no data-name condition that narrows the
            // search.
            return false;
        }

        /// <summary>
        /// 以前の条件に対応するため、図書条件の図書種類に指定された図書有無フラグ名（"withSEM" 等）を
        /// 図書ファイル種類番号に置き換えます。
        /// </summary>
        public void CheckAndConvertDocTypeCond()
        {
            // This changes the stored conditions in place; a second call leaves already converted
            // numbers as they are.
            convertDocType(Conditions);
        }

        /// <summary>条件の並びの図書条件を再帰的に置き換えます。</summary>
        private static void convertDocType(IList<WcfSearchCondition> conds)
        {
            // A null list at any level is skipped.
            if (conds == null)
            {
                return;
            }
            foreach (WcfSearchCondition c in conds)
            {
                if (c is WcfAndCondition)
                {
                    convertDocType(((WcfAndCondition)c).Conditions);
                }
                else if (c is WcfOrCondition)
                {
                    convertDocType(((WcfOrCondition)c).Conditions);
                }
                else if (c is WcfDocumentCondition)
                {
                    WcfDocumentCondition doc = (WcfDocumentCondition)c;
                    // Only DocumentType is rewritten; null and unknown values pass through
                    // DocumentTypeNo unchanged.
                    doc.DocumentType = DocumentTypeNo.FromWithFlagName(doc.DocumentType);
                }
            }
        }

        #endregion
    }
}
