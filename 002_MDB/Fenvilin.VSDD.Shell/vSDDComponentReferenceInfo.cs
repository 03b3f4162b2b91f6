/*
 * Models a component's reference structure as a tree of nodes, each with an id, name, type, usage
 * count, path and optional child list. All lookups go through Enumerate, a depth-first preorder
 * walk that visits each node object once, and ids are compared without regard to case. AddChild
 * builds the tree and rejects duplicate ids among siblings, while GetChild and GetIdList query it.
 * GetDicList flattens the tree into key-value rows and records what it has returned in
 * DuplicationCheckList. CheckCircularReference throws if a component would reach itself through a
 * new reference.
 */
using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// 部品の構成参照(部品表)のノード。子ノードで参照先の部品を表す木構造。
    /// </summary>
    [Serializable]
    public class vSDDComponentReferenceInfo
    {
        #region プロパティ

        /// <summary>部品ID(公開ID)</summary>
        public string Id { get; set; }

        /// <summary>部品名</summary>
        public string Name { get; set; }

        /// <summary>部品タイプ</summary>
        public string Type { get; set; }

        /// <summary>親部品での使用数</summary>
        public int Number { get; set; }

        /// <summary>部品パス</summary>
        public string Path { get; set; }

        /// <summary>関連部品ID(公開ID)</summary>
        public string RelatedId { get; set; }

        /// <summary>子部品(無ければ null)</summary>
        public List<vSDDComponentReferenceInfo> ChildComponents { get; set; }

        /// <summary><see cref="GetDicList"/>で部品IDを入れるキー名</summary>
        public string KeyCompId { get; set; }

        /// <summary><see cref="GetDicList"/>で部品名を入れるキー名</summary>
        public string KeyCompName { get; set; }

        /// <summary><see cref="GetDicList"/>で部品タイプを入れるキー名</summary>
        public string KeyCompType { get; set; }

        /// <summary><see cref="GetDicList"/>で除外する(取得済みの)部品ID(実ID)。取り出した部品も追加される</summary>
        public List<string> DuplicationCheckList { get; set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public vSDDComponentReferenceInfo()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">部品ID</param>
        /// <param name="name">部品名</param>
        /// <param name="number">使用数</param>
        /// <param name="type">部品タイプ</param>
        /// <param name="childComponents">子部品</param>
        public vSDDComponentReferenceInfo(string id, string name, int number, string type, List<vSDDComponentReferenceInfo> childComponents)
        {
            Id = id;
            Name = name;
            Number = number;
            Type = type;
            // The given list is stored as is, so later changes the caller makes to that list show
            // up in this node.
            ChildComponents = childComponents;
        }

        #endregion

        #region 子部品

        /// <summary>
        /// 子部品を追加する。同じIDの子部品が既にあれば追加しない。
        /// </summary>
        /// <param name="child">子部品</param>
        public void AddChild(vSDDComponentReferenceInfo child)
        {
            // The child list is created on first use, because nodes built with the parameterless
            // constructor or given a null list start without one.
            if (ChildComponents == null)
            {
                ChildComponents = new List<vSDDComponentReferenceInfo>();
            }
            // Duplicates are judged by id ignoring case, e.g. adding "abc" when "ABC" is already a
            // child does nothing and the existing child is kept.
            if (!ChildComponents.Exists(c => IsSameId(c.Id, child.Id)))
            {
                ChildComponents.Add(child);
            }
        }

        /// <summary>
        /// 木の中で指定IDの部品すべてに子部品を追加する。
        /// </summary>
        /// <param name="parentId">親部品ID</param>
        /// <param name="child">子部品</param>
        public void AddChild(string parentId, vSDDComponentReferenceInfo child)
        {
            // The nodes are copied into a list first, so nodes reached through the newly attached
            // child are not treated as parents during this call. Every node with a matching id
            // receives the child, not just the first.
            foreach (vSDDComponentReferenceInfo node in new List<vSDDComponentReferenceInfo>(Enumerate()))
            {
                // The child is never attached under itself.
                if (IsSameId(node.Id, parentId) && node != child)
                {
                    node.AddChild(child);
                }
            }
        }

        /// <summary>
        /// 木の中から指定IDの部品(最初に見つかったもの)を取得する。
        /// </summary>
        /// <param name="id">部品ID</param>
        /// <returns>部品。無ければ null</returns>
        public vSDDComponentReferenceInfo GetChild(string id)
        {
            // The root is checked first, so GetChild(Id) returns this node itself.
            foreach (vSDDComponentReferenceInfo node in Enumerate())
            {
                if (IsSameId(node.Id, id))
                {
                    return node;
                }
            }
            return null;
        }

        #endregion

        #region 取り出し

        /// <summary>
        /// 木に含まれる部品IDの一覧(重複なし)を取得する。
        /// </summary>
        /// <param name="includeSelf">自分自身を含めるか</param>
        public List<string> GetIdList(bool includeSelf = true)
        {
            List<string> ids = new List<string>();
            foreach (vSDDComponentReferenceInfo node in Enumerate())
            {
                // With includeSelf false, only the root object is skipped; a descendant that
                // shares the root's id is still listed. Ids keep preorder and the first spelling
                // seen, e.g. "A", "a", "B" yields ["A", "B"].
                if ((includeSelf || node != this) && !ids.Exists(i => IsSameId(i, node.Id)))
                {
                    ids.Add(node.Id);
                }
            }
            return ids;
        }

        /// <summary>
        /// 木に含まれる部品のうち<see cref="DuplicationCheckList"/>に無いものを、
        /// KeyCompId/KeyCompName/KeyCompType をキーとする辞書の一覧で取得する(IDは実ID)。
        /// 取り出した部品IDは<see cref="DuplicationCheckList"/>に追加する。
        /// </summary>
        public List<Dictionary<string, object>> GetDicList()
        {
            // The list is created on the first call and then shared across calls, so a second
            // GetDicList on an unchanged tree returns nothing.
            if (DuplicationCheckList == null)
            {
                DuplicationCheckList = new List<string>();
            }
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (vSDDComponentReferenceInfo node in Enumerate())
            {
                // Deduplication uses the id returned by Component.GetRealId and an exact,
                // case-sensitive Contains, unlike the case-insensitive comparison used elsewhere
                // in this class.
                string realId = Component.GetRealId(node.Id);
                if (!DuplicationCheckList.Contains(realId))
                {
                    // KeyCompId, KeyCompName and KeyCompType must be non-null and distinct,
                    // because the dictionary initializer adds each key and throws on a null or
                    // repeated key.
                    list.Add(new Dictionary<string, object> { { KeyCompId, realId }, { KeyCompName, node.Name }, { KeyCompType, node.Type } });
                    // Recording the id at once also skips later nodes in the same walk that
                    // resolve to the same real id.
                    DuplicationCheckList.Add(realId);
                }
            }
            return list;
        }

        /// <summary>
        /// 新しい参照先の構成にこの部品自身が含まれていれば循環参照として例外を投げる。
        /// </summary>
        /// <param name="newReference">この部品が新たに参照する部品の構成参照</param>
        /// <exception cref="InvalidOperationException">循環参照になる場合</exception>
        public void CheckCircularReference(vSDDComponentReferenceInfo newReference)
        {
            // This looks for this node's id anywhere in the new reference's tree, including its
            // root; e.g. if A would reference B and B's tree contains A, the call throws.
            if (newReference != null && newReference.GetChild(Id) != null)
            {
                throw new InvalidOperationException(string.Format("Circular reference: {0} refers to {1}.", newReference.Path, Path));
            }
        }

        #endregion

        #region プライベートメソッド

        /// <summary>自分と子孫を深さ優先で列挙する(同じノードは一度だけ)</summary>
        private IEnumerable<vSDDComponentReferenceInfo> Enumerate()
        {
            // The visited set compares node objects by reference. Repeated or cyclic node objects
            // are walked only once, while distinct objects with the same id are all yielded.
            HashSet<vSDDComponentReferenceInfo> visited = new HashSet<vSDDComponentReferenceInfo>();
            Stack<vSDDComponentReferenceInfo> stack = new Stack<vSDDComponentReferenceInfo>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                vSDDComponentReferenceInfo node = stack.Pop();
                if (!visited.Add(node))
                {
                    continue;
                }
                // As an iterator, the walk runs lazily while the caller enumerates, so it sees the
                // tree as it is at each step.
                yield return node;
                if (node.ChildComponents != null)
                {
                    // Children are pushed last to first so the first child is popped next, which
                    // keeps list order: for a root R with children A and B, the order is R, A, A's
                    // subtree, then B.
                    for (int i = node.ChildComponents.Count - 1; i >= 0; i--)
                    {
                        stack.Push(node.ChildComponents[i]);
                    }
                }
            }
        }

        /// <summary>部品IDの比較(大文字小文字を区別しない)</summary>
        private static bool IsSameId(string a, string b)
        {
            // Uses an ordinal ignore-case comparison; two null ids count as equal.
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
