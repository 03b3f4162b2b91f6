/*
 * Records one name clash between a path being registered and a path that already exists, and sorts
 * the clash into a two-digit state by comparing the two paths' parents and element types. It also
 * builds, once when the type is first used, a read-only table of type pairs, each flagged for
 * same-kind or cross-kind name checks. The constructor uses vSDDPath to split each path. Both
 * comparisons ignore case, so paths that differ only in letter case count as the same place and
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// 名称重複の相手 (既に存在する要素) と重複の状態。
    /// </summary>
    [Serializable]
    public class PathDuplicateTarget
    {
        #region 定数

        /// <summary>同名チェックの対象となる種別 (先頭の SEM・MOL は対になる種別)</summary>
        private static readonly string[] UniqueTypes = { "SEM", "MOL", "ASSY", "SM", "NONSM" };

        /// <summary>
        /// 同名チェックの対象となる種別の組の一覧。同種の組と SEM・MOL の組は同種間 (Unique1Target)、
        /// 異なる種別の組は異種間 (Unique2Target) の対象。
        /// </summary>
        public static readonly IList<UniqueTypePair> UniqueTypePairList = CreateUniqueTypePairList();

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 重複元のパスと重複相手のパスから作成する。
        /// </summary>
        /// <param name="sourcePath">登録しようとしている要素のパス</param>
        /// <param name="targetPath">既に存在する重複相手のパス</param>
        public PathDuplicateTarget(string sourcePath, string targetPath)
        {
            this.TargetPath = targetPath;
            // The third argument to string.Compare is ignoreCase, so "/A" and "/a" give the same
            // parent and sameParent is true.
            bool sameParent = string.Compare(vSDDPath.GetParentPath(sourcePath), vSDDPath.GetParentPath(targetPath), true) == 0;
            bool sameType = string.Compare(vSDDPath.GetElementType(sourcePath), vSDDPath.GetElementType(targetPath), true) == 0;
            // Parent adds 10 and type adds 1: for example, a SEM and a MOL under the same folder
            // give 10 + 0 = 10, and an exact clash under another folder gives 0 + 1 = 1.
            this.DuplicateState = (sameParent ? 10 : 0) + (sameType ? 1 : 0);
        }

        #endregion

        #region プロパティ

        /// <summary>重複相手のパス</summary>
        public string TargetPath { get; private set; }

        /// <summary>
        /// 重複の状態。十の位が 1: 同じ親の下、一の位が 1: 同じ種別。
        /// 11 は同じ場所の同じ部品 (大文字小文字違いを含む)、1 は別の場所の同名同種別、
        /// 10 は同じ場所の同名別種別 (SEM と MOL 等)、0 は別の場所の同名別種別。
        /// </summary>
        public int DuplicateState { get; private set; }

        #endregion

        #region private

        /// <summary>
        /// Static initializers run in textual order, and UniqueTypes is declared above
        /// UniqueTypePairList, so this loop sees the filled array. If UniqueTypes were moved below,
        /// it would still be null here.
        /// </summary>
        private static IList<UniqueTypePair> CreateUniqueTypePairList()
        {
            List<UniqueTypePair> list = new List<UniqueTypePair>();
            for (int i = 0; i < UniqueTypes.Length; i++)
            {
                // Starting j at i yields every unordered pair once, same-type pairs included: 5
                // types give 5+4+3+2+1 = 15 pairs.
                for (int j = i; j < UniqueTypes.Length; j++)
                {
                    // Because j >= i, j < 2 only holds for (SEM,SEM), (SEM,MOL) and (MOL,MOL). So
                    // (SEM,MOL) is flagged for both checks, while (ASSY,SM) gets only
                    // Unique2Target.
                    list.Add(new UniqueTypePair
                    {
                        Type1 = UniqueTypes[i],
                        Type2 = UniqueTypes[j],
                        Unique1Target = i == j || j < 2,
                        Unique2Target = i != j
                    });
                }
            }
            // The list is wrapped read-only because this one static instance is shared by every
            // caller.
            return new ReadOnlyCollection<UniqueTypePair>(list);
        }

        #endregion
    }
}
