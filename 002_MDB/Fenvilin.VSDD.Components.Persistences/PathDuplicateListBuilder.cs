/*
 * Collects name collisions as a map from each source path to a list of colliding targets, ready to
 * hand to PathDuplicateException. Both public Add overloads go through the private Add. That
 * method creates a source's list on first use and skips a target already listed for that source,
 * comparing ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// 名称重複の一覧 (重複元パス → 重複相手の一覧) を組み立てる。
    /// </summary>
    [Serializable]
    public class PathDuplicateListBuilder
    {
        #region フィールド

        private readonly Dictionary<string, IList<PathDuplicateTarget>> pathList = new Dictionary<string, IList<PathDuplicateTarget>>();

        #endregion

        #region プロパティ

        /// <summary>重複元パスをキーとした重複相手の一覧</summary>
        public IDictionary<string, IList<PathDuplicateTarget>> PathList
        {
            // Returns the live dictionary, not a copy, so callers and any exception built from it
            // see later additions.
            get { return this.pathList; }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 重複を追加する。同じ重複相手 (大文字小文字を区別しない) は一度だけ登録する。
        /// </summary>
        public void Add(string sourcePath, string targetPath)
        {
            Add(sourcePath, new PathDuplicateTarget(sourcePath, targetPath));
        }

        /// <summary>
        /// 別の重複一覧を取り込む。
        /// </summary>
        public void Add(IDictionary<string, IList<PathDuplicateTarget>> list)
        {
            if (list == null) return;
            foreach (KeyValuePair<string, IList<PathDuplicateTarget>> entry in list)
            {
                // Each merged target goes through the same duplicate check, so merging the same
                // list twice adds nothing new.
                foreach (PathDuplicateTarget target in entry.Value)
                {
                    Add(entry.Key, target);
                }
            }
        }

        /// <summary>
        /// 重複元の件数を返す。
        /// </summary>
        public int Count()
        {
            // Counts sources, not pairs: source A with targets B and C counts as 1.
            return this.pathList.Count;
        }

        /// <summary>
        /// 重複を一行ずつ「重複元パス TAB 重複相手パス」の形式で返す (行区切り CRLF)。
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, IList<PathDuplicateTarget>> entry in this.pathList)
            {
                foreach (PathDuplicateTarget target in entry.Value)
                {
                    // Example: source A with targets B and C gives A, a tab and B, then CRLF, then
                    // A, a tab and C, then CRLF.
                    sb.Append(entry.Key).Append('\t').Append(target.TargetPath).Append("\r\n");
                }
            }
            return sb.ToString();
        }

        #endregion

        #region private

        private void Add(string sourcePath, PathDuplicateTarget target)
        {
            IList<PathDuplicateTarget> targets;
            // Source keys use the dictionary's default case-sensitive comparison, so A\B and a\b
            // are separate sources even though targets are compared ignoring case.
            if (!this.pathList.TryGetValue(sourcePath, out targets))
            {
                targets = new List<PathDuplicateTarget>();
                this.pathList.Add(sourcePath, targets);
            }
            // A linear scan of that source's targets, so each add costs time in proportion to the
            // targets already listed.
            if (!targets.Any(x => string.Compare(x.TargetPath, target.TargetPath, true) == 0))
            {
                targets.Add(target);
            }
        }

        #endregion
    }
}
