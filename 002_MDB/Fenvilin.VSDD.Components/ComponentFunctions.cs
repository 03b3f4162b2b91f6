/*
 * Shared helpers for component handling. They cover a case-insensitive membership test, the choice
 * of component types that share one name space in duplicate checks, and loading the existing
 * update target for a path. That lookup runs through FolderFunctions on a connection of its own,
 * not on one passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 部品に関する共通処理。
    /// </summary>
    public static class ComponentFunctions
    {
        #region 定数

        /// <summary>SEM と MOL の組</summary>
        private static readonly string[] SemMolTypes = { "SEM", "MOL" };

        /// <summary>アセンブリと部品で同名を許さない設定のときの種別</summary>
        private static readonly string[] UniqueTypes = { "ASSY", "SEM", "MOL", "SM", "NONSM" };

        #endregion

        #region メソッド

        /// <summary>
        /// 一覧に値が含まれるか (大文字小文字を区別しない) を返す。
        /// </summary>
        public static bool GetContainsIgnoreCase(this IEnumerable<string> list, string value)
        {
            // A null list gives false. string.Compare with ignoreCase true uses the current
            // culture, not an ordinal compare.
            return list != null && list.Any(x => string.Compare(x, value, true) == 0);
        }

        /// <summary>
        /// 同名チェックの対象とする種別の一覧を返す。
        /// </summary>
        /// <param name="type">部品種別</param>
        /// <param name="isUnique2">アセンブリと部品で同名を許さない設定</param>
        /// <returns>種別が組に含まれる場合はその組、含まれない場合は種別自身。種別が空の場合は null。</returns>
        public static IList<string> GetCheckTargetTypes(string type, bool isUnique2)
        {
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }
            // When names must also be unique across assemblies and parts, the wider five-type
            // group is used; otherwise only the SEM/MOL pair is grouped.
            string[] types = isUnique2 ? UniqueTypes : SemMolTypes;
            // Contains here uses default, case-sensitive equality. For example, "MOL" with
            // isUnique2 false gives [SEM, MOL], "ASSY" with false gives [ASSY], and "mol" gives
            // just [mol]. A new list is always returned, so the caller can change it without
            // touching the static arrays.
            return types.Contains(type) ? new List<string>(types) : new List<string> { type };
        }

        /// <summary>
        /// 指定パスの部品の更新対象を専用のデータベース接続で確認する。
        /// </summary>
        /// <param name="path">部品の要素パス (null・空の場合は何もしない)</param>
        /// <returns>既存の更新対象 (無い場合は null)</returns>
        /// <exception cref="PathDuplicateException">不整合な同名部品が存在する場合</exception>
        public static IEntityKey LoadUpdateTarget(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // The entity key carries only the path, with a null ID, and "ComponentVerify" is
            // passed through to FuncLoadUpdateTarget together with null for the other arguments.
            return FolderFunctions.ExecuteWithOwnConnection(funcData =>
                new FuncLoadUpdateTarget(funcData).LoadUpdateTarget(null, "ComponentVerify", new EntityKey(null, path), (IEntityKey)null));
        }

        #endregion
    }
}
