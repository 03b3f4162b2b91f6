/*
 * Root of a machining-information search: a target folder, a subfolder flag and a list of
 * conditions combined with AND, which may nest AND and OR groups. Two private helpers walk that
 * tree recursively. One finds the first machine-name condition, and the other rewrites legacy
 * document-type values in place through DocumentTypeNo. CheckAndConvertDocTypeCond changes the
 * stored conditions, so any values read after it return the converted numbers.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Shell.SearchCondition;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// PI（加工情報）検索条件の最上位です。検索対象フォルダと、AND で結ばれる条件の並びを持ちます。
    /// </summary>
    [Serializable]
    public class PISearchConditionRoot
    {
        #region プロパティ

        /// <summary>検索対象フォルダの vSDD パス（"*" のときは全フォルダ）</summary>
        public string TargetFolder { get; set; }

        /// <summary>下位フォルダも検索対象とするか</summary>
        public bool IncludesSubFolders { get; set; }

        /// <summary>検索条件（各条件は AND で結ばれます）</summary>
        public List<PISearchCondition> Conditions { get; set; } = new List<PISearchCondition>();

        #endregion

        #region メソッド

        /// <summary>
        /// 条件木（AND/OR の内側を含む）から最初の設備名条件を返します。
        /// </summary>
        /// <returns>設備名条件。無いときは null</returns>
        public PIMachineNameCondition GetMachineNameCondition()
        {
            // The search is depth-first in list order, so a machine-name condition nested in an
            // earlier AND or OR group wins over a later top-level one.
            return findMachineName(Conditions);
        }

        /// <summary>
        /// 全件一致（"*"）以外の設備名条件を持つかを返します。
        /// </summary>
        /// <returns>設備名で絞り込む条件があるとき true</returns>
        public bool hasMachineNameCondition()
        {
            PIMachineNameCondition cond = GetMachineNameCondition();
            // Only the first condition found is checked: if its value is null, empty or "*", the
            // result is false even when a later machine-name condition holds a real value.
            return cond != null && !string.IsNullOrEmpty(cond.Value) && cond.Value != "*";
        }

        /// <summary>
        /// 以前の条件に対応するため、図書種類条件に指定された図書有無フラグ名（"withSEM" 等）を
        /// Documents.Type に格納される図書ファイル種類番号に置き換えます。
        /// </summary>
        public void CheckAndConvertDocTypeCond()
        {
            // This changes the conditions in place. Running it again is harmless because converted
            // numbers are not flag names and pass through unchanged.
            convertDocType(Conditions);
        }

        /// <summary>条件の並びから設備名条件を再帰的に探します。</summary>
        private static PIMachineNameCondition findMachineName(IList<PISearchCondition> conds)
        {
            // A null list, at the top level or inside a group, counts as no match rather than an
            // error.
            if (conds == null)
            {
                return null;
            }
            foreach (PISearchCondition c in conds)
            {
                PIMachineNameCondition found = c as PIMachineNameCondition;
                // A group is searched only when the item is not itself a machine-name condition.
                if (found == null && c is PIAndCondition)
                {
                    found = findMachineName(((PIAndCondition)c).Conditions);
                }
                else if (found == null && c is PIOrCondition)
                {
                    found = findMachineName(((PIOrCondition)c).Conditions);
                }
                // The first non-null result, from a leaf or from a nested group, ends the whole
                // search.
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>条件の並びの図書種類条件を再帰的に置き換えます。</summary>
        private static void convertDocType(IList<PISearchCondition> conds)
        {
            // A null list at any level is skipped.
            if (conds == null)
            {
                return;
            }
            foreach (PISearchCondition c in conds)
            {
                if (c is PIAndCondition)
                {
                    convertDocType(((PIAndCondition)c).Conditions);
                }
                else if (c is PIOrCondition)
                {
                    convertDocType(((PIOrCondition)c).Conditions);
                }
                else if (c is PIComponentDocumentTypeCondition || c is PIProgramDocumentTypeCondition)
                {
                    // Both document-type condition kinds are read and written through their
                    // PIStringCondition Value; all other leaf conditions are left untouched.
                    PIStringCondition s = (PIStringCondition)c;
                    // Example: a Value of "withSEM" becomes its mapped type number, while "*" or a
                    // value that is already numeric comes back unchanged.
                    s.Value = DocumentTypeNo.FromWithFlagName(s.Value);
                }
            }
        }

        #endregion
    }
}
