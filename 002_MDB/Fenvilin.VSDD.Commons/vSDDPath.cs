/*
 * Builds and takes apart vSDD logical paths as plain strings, with '\' between elements and the
 * text after the last '.' of an element taken as its type. Most helpers come down to
 * GetElementName, GetElementType, GetElementTitle and GetParentPath. A folder is recognised only
 * by having no type, which is why dots in folder names must arrive escaped as %46%. Full paths
 * carry a \\computer\service prefix, which IsPathFull, GetServiceName and GetElementPath recognise
 * and remove. Type checks compare ignoring case against fixed lists, and no method touches the
 * file system.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Fenvilin.VSDD.Commons
{
    /// <summary>
    /// vSDD の論理パスを扱うユーティリティ。
    /// </summary>
    /// <remarks>
    /// <para>要素パスはルートフォルダからの相対で、先頭に区切り文字を付けない。
    /// 例: <c>フォルダ1\フォルダ2\部品.ASSY\子部品.SEM\図面.11000</c></para>
    /// <para>フォルダは名前のみ (名前中の "." はクライアントで "%46%" にエスケープ済み)、
    /// 部品は「名前.種別」、ドキュメントは「ファイル名.ファイルタイプNo」で表す。
    /// 種別・ファイルタイプNoは要素名の最後の "." より後ろとする。</para>
    /// <para>フルパスは <c>\\コンピュータ名\サービス名\要素パス</c> の形式。</para>
    /// </remarks>
    public static class vSDDPath
    {
        #region 定数

        /// <summary>パスの区切り文字</summary>
        public const char PathSeparatorChar = '\\';

        /// <summary>部品名と種別の区切り文字</summary>
        public const char TypeSeparatorChar = '.';

        /// <summary>ドキュメントのファイル名とファイルタイプNoの区切り文字</summary>
        public const char FileTypeSeparatorChar = '.';

        /// <summary>フルパスの接頭辞</summary>
        public const string FullPathPrefix = @"\\";

        /// <summary>部品サービスのサービス名</summary>
        public const string ServiceName = "Components";

        /// <summary>フォルダパス (区切り文字を含む) の最大文字数</summary>
        private const int MaxFolderPathLength = 255;

        /// <summary>名前中の "." のエスケープ表記</summary>
        private static readonly string EscapedDot = "%" + ((int)'.') + "%";

        /// <summary>他の部品を参照できる (部品表アセンブリになれる) 種別</summary>
        public static readonly IList<string> CanReferTypeList = new ReadOnlyCollection<string>(new[] { "ASSY" });

        /// <summary>親部品の下に作成されるサブ種別</summary>
        private static readonly string[] SubTypes = { "SEM", "MOL", "NONSM", "TUBESEM" };

        /// <summary>SEMファイルを持つ種別</summary>
        private static readonly string[] SemFileTypes = { "ASSY", "SEM", "SM", "MOL", "NONSM" };

        /// <summary>対になる種別 (SEM と MOL)</summary>
        private static readonly string[][] RelationTypes = { new[] { "SEM", "MOL" }, new[] { "MOL", "SEM" } };

        #endregion

        #region 結合・分解

        /// <summary>
        /// 二つのパスを区切り文字で結合する。どちらかが空の場合はもう一方を返す。
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            // An empty path1 with a null path2 gives an empty string, never null. Separators at
            // the join collapse to one: Combine("A\", "\B") gives "A\B".
            if (string.IsNullOrEmpty(path1)) return path2 ?? string.Empty;
            if (string.IsNullOrEmpty(path2)) return path1;
            return path1.TrimEnd(PathSeparatorChar) + PathSeparatorChar + path2.TrimStart(PathSeparatorChar);
        }

        /// <summary>
        /// 親要素のパスを返す。最上位の要素の場合は空文字 (ルートフォルダ) を返す。
        /// </summary>
        public static string GetParentPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            // Trailing separators are ignored, so A\B\ has parent A; a single element such as A
            // gives the root, an empty string.
            string trimmed = path.TrimEnd(PathSeparatorChar);
            int index = trimmed.LastIndexOf(PathSeparatorChar);
            return index < 0 ? string.Empty : trimmed.Substring(0, index);
        }

        /// <summary>
        /// 要素が所属するフォルダのパスを返す。
        /// 部品・ドキュメントの場合は部品をたどった先のフォルダ、フォルダの場合は親フォルダとなる。
        /// </summary>
        public static string GetParentFolderPath(string path)
        {
            string folderPath = GetParentPath(path);
            // Walks up while the element has a type, that is while it is a part or document, and
            // stops at the first folder or at the root. Example: F1\F2\P.ASSY\C.SEM\D.11000 gives
            // F1\F2.
            while (folderPath.Length > 0 && GetElementType(folderPath).Length > 0)
            {
                folderPath = GetParentPath(folderPath);
            }
            return folderPath;
        }

        /// <summary>
        /// パスのうちフォルダ部分を除いた部品部分 (最初の部品から末尾まで) を返す。
        /// </summary>
        public static string GetComponentPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            string folderPath = path;
            // Unlike GetParentFolderPath this starts at the path itself, so a folder path gives an
            // empty string. For F1\P.ASSY\C.SEM the loop stops at F1 and the result is
            // P.ASSY\C.SEM; a path with no folder part is returned whole.
            while (folderPath.Length > 0 && GetElementType(folderPath).Length > 0)
            {
                folderPath = GetParentPath(folderPath);
            }
            return path.Substring(folderPath.Length).TrimStart(PathSeparatorChar);
        }

        /// <summary>
        /// 末尾の要素名 (種別付き) を返す。
        /// </summary>
        public static string GetElementName(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            string trimmed = path.TrimEnd(PathSeparatorChar);
            // LastIndexOf gives -1 when there is no separator, so adding 1 returns the whole
            // string.
            return trimmed.Substring(trimmed.LastIndexOf(PathSeparatorChar) + 1);
        }

        /// <summary>
        /// 末尾の要素名 (種別付き) を返す。<see cref="GetElementName"/> と同じ。
        /// </summary>
        public static string GetName(string path)
        {
            return GetElementName(path);
        }

        /// <summary>
        /// 末尾の要素の種別を返す。種別が無い (フォルダ) 場合は空文字。
        /// </summary>
        public static string GetElementType(string path)
        {
            string name = GetElementName(path);
            // Only the last dot counts, so a.b.SEM has type SEM and title a.b; a name with no dot
            // is treated as a folder and has no type.
            int index = name.LastIndexOf(TypeSeparatorChar);
            return index < 0 ? string.Empty : name.Substring(index + 1);
        }

        /// <summary>
        /// 末尾の要素の名前 (種別を除いたもの) を返す。
        /// </summary>
        public static string GetElementTitle(string path)
        {
            string name = GetElementName(path);
            int index = name.LastIndexOf(TypeSeparatorChar);
            return index < 0 ? name : name.Substring(0, index);
        }

        /// <summary>
        /// ドキュメントパスからファイル名 (ファイルタイプNoを除いたもの) を返す。
        /// </summary>
        public static string GetDocumentFileName(string documentPath)
        {
            // Splits exactly as GetElementTitle does, because both separators are '.'.
            string name = GetElementName(documentPath);
            int index = name.LastIndexOf(FileTypeSeparatorChar);
            return index < 0 ? name : name.Substring(0, index);
        }

        /// <summary>
        /// ドキュメントパスからファイルタイプNoを返す。
        /// </summary>
        public static string GetDocumentFileTypeNo(string documentPath)
        {
            string name = GetElementName(documentPath);
            int index = name.LastIndexOf(FileTypeSeparatorChar);
            return index < 0 ? string.Empty : name.Substring(index + 1);
        }

        /// <summary>
        /// 末尾の要素の名前の後ろ (種別の前) に接尾辞を付けたパスを返す。
        /// </summary>
        public static string AddSuffix(string path, string suffix)
        {
            // Example: F\P.SEM with suffix _1 gives F\P_1.SEM; for a folder the suffix goes on the
            // end of the whole name.
            return ChangeName(path, GetElementTitle(path) + suffix, GetElementType(path));
        }

        /// <summary>
        /// 末尾の要素の種別を変更したパスを返す。
        /// </summary>
        public static string ChangeType(string path, string type)
        {
            // An empty type drops the dot, which turns the element into a folder-style name.
            return ChangeName(path, GetElementTitle(path), type);
        }

        /// <summary>
        /// "." と ".." を含むパスを解決したパスを返す。
        /// </summary>
        public static string GetPathFromRelativePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            // The \\ prefix is cut off before splitting and put back afterwards; otherwise its two
            // separators would produce empty elements, which are dropped.
            string prefix = IsPathFull(path) ? FullPathPrefix : string.Empty;
            List<string> elements = new List<string>();
            foreach (string element in path.Substring(prefix.Length).Split(PathSeparatorChar))
            {
                // Empty elements from doubled or trailing separators are skipped, and a .. above
                // the root is ignored: ..\A gives A, and A\.\B\..\C gives A\C.
                if (element.Length == 0 || element == ".") continue;
                if (element == "..")
                {
                    if (elements.Count > 0) elements.RemoveAt(elements.Count - 1);
                    continue;
                }
                elements.Add(element);
            }
            return prefix + string.Join(PathSeparatorChar.ToString(), elements);
        }

        #endregion

        #region 判定

        /// <summary>
        /// フォルダ直下の部品 (最上位の部品) かどうかを返す。
        /// </summary>
        public static bool IsTopComponent(string path)
        {
            // The parent of a single-element path is the root, an empty string with no type, so a
            // part directly under the root also counts as top.
            return GetElementType(path).Length > 0 && GetElementType(GetParentPath(path)).Length == 0;
        }

        /// <summary>
        /// 指定した要素が、フォルダまたはその配下のフォルダに含まれるかを返す。
        /// </summary>
        /// <param name="path">判定する要素のパス</param>
        /// <param name="isFolderPath">true: <paramref name="path"/> はフォルダのパス、false: 部品のパス (所属フォルダで判定する)</param>
        /// <param name="folderPath">フォルダのパス (空文字はルートフォルダ)</param>
        public static bool isIncludeInTheFolderOrSubFolder(string path, bool isFolderPath, string folderPath)
        {
            if (path == null) return false;
            // A part is judged by the folder that owns it, so a part nested inside other parts
            // counts under the folder above them.
            string targetFolder = isFolderPath ? path : GetParentFolderPath(path);
            // The root contains everything, but a null path has already returned false.
            if (string.IsNullOrEmpty(folderPath)) return true;
            string folder = folderPath.TrimEnd(PathSeparatorChar);
            // The second test needs the separator after the folder name, so F1 does not match
            // F10\X; both tests ignore case.
            return string.Compare(targetFolder, folder, true) == 0
                || targetFolder.StartsWith(folder + PathSeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 他の部品を参照できる種別かどうかを返す。
        /// </summary>
        public static bool CanReferType(string type)
        {
            return ContainsType(CanReferTypeList, type);
        }

        /// <summary>
        /// 親部品の下に作成されるサブ種別かどうかを返す。
        /// </summary>
        public static bool IsSubType(string type)
        {
            return ContainsType(SubTypes, type);
        }

        /// <summary>
        /// 要素 (パスまたは「名前.種別」) の種別が SEMファイルを持つ種別かどうかを返す。
        /// </summary>
        public static bool HasSemFile(string path)
        {
            return ContainsType(SemFileTypes, GetElementType(path));
        }

        /// <summary>
        /// 要素の種別と対になる種別 (SEM⇔MOL) を返す。無い場合は空文字。
        /// </summary>
        public static string GetRelationType(string path)
        {
            string type = GetElementType(path);
            // RelationTypes maps SEM to MOL and MOL to SEM; any other type, or no type, finds no
            // pair.
            string[] pair = RelationTypes.FirstOrDefault(x => string.Compare(x[0], type, true) == 0);
            return pair == null ? string.Empty : pair[1];
        }

        /// <summary>
        /// 対になる種別の部品のパスを返す。無い場合は空文字。
        /// </summary>
        public static string GetRelationPath(string path)
        {
            string relationType = GetRelationType(path);
            // Example: F\P.SEM gives F\P.MOL, while a folder or an ASSY gives an empty string.
            return relationType.Length == 0 ? string.Empty : ChangeType(path, relationType);
        }

        /// <summary>
        /// 親フォルダのパスから、作成できるフォルダ名の最大文字数を返す。
        /// </summary>
        public static int GetLengthMaxFolderName(string parentFolderPath)
        {
            // The +1 counts the separator before the new name: parent F1\F2 (5 characters) leaves
            // 255 - 6 = 249, the root leaves 255, and Max keeps the result from going below zero.
            int used = string.IsNullOrEmpty(parentFolderPath) ? 0 : parentFolderPath.Length + 1;
            return Math.Max(0, MaxFolderPathLength - used);
        }

        #endregion

        #region フルパス

        /// <summary>
        /// フルパス (<c>\\コンピュータ名\サービス名\要素パス</c>) を返す。
        /// </summary>
        public static string GetFullPath(string computerName, string serviceName, string elementPath)
        {
            // Example: PC01, Components and F\P.ASSY give \\PC01\Components\F\P.ASSY; an empty
            // element path gives just \\PC01\Components.
            string servicePath = FullPathPrefix + computerName + PathSeparatorChar + serviceName;
            return string.IsNullOrEmpty(elementPath) ? servicePath : Combine(servicePath, elementPath);
        }

        /// <summary>
        /// フルパスかどうかを返す。
        /// </summary>
        public static bool IsPathFull(string path)
        {
            // The comparison is ordinal, and a path that starts with a single backslash is not a
            // full path.
            return path != null && path.StartsWith(FullPathPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// フルパスからサービス名を返す。フルパスでない場合は空文字。
        /// </summary>
        public static string GetServiceName(string path)
        {
            if (!IsPathFull(path)) return string.Empty;
            // Splitting into at most three parts keeps the element path, which contains
            // separators, whole: \\PC\Components\F\P.ASSY gives PC, Components and F\P.ASSY.
            string[] parts = path.Substring(FullPathPrefix.Length).Split(new[] { PathSeparatorChar }, 3);
            return parts.Length < 2 ? string.Empty : parts[1];
        }

        /// <summary>
        /// フルパスからコンピュータ名とサービス名を除いた要素パスを返す。フルパスでない場合はそのまま返す。
        /// </summary>
        public static string GetElementPath(string path)
        {
            // A path that is not full, including null, is returned unchanged.
            if (!IsPathFull(path)) return path;
            string[] parts = path.Substring(FullPathPrefix.Length).Split(new[] { PathSeparatorChar }, 3);
            return parts.Length < 3 ? string.Empty : parts[2];
        }

        /// <summary>
        /// サービス名付きのパス (<c>サービス名\要素パス</c>) を返す。
        /// フルパスの場合はコンピュータ名を除き、要素パスの場合は部品サービスのサービス名を付ける。
        /// </summary>
        public static string GetPathAttachedServiceName(string path)
        {
            // A path with no prefix is taken to belong to the parts service: F\P.ASSY gives
            // Components\F\P.ASSY.
            return IsPathFull(path)
                ? Combine(GetServiceName(path), GetElementPath(path))
                : Combine(ServiceName, path);
        }

        #endregion

        #region 表示

        /// <summary>
        /// 末尾の要素の表示名 (種別を除き、エスケープを戻したもの) を返す。
        /// </summary>
        public static string GetDisplayName(string path)
        {
            // Only the title is unescaped, after the type is split off, so an escaped dot never
            // affects type detection: A%46%B.SEM shows as A.B.
            return GetElementTitle(path).Replace(EscapedDot, ".");
        }

        /// <summary>
        /// 表示用のパス (エスケープを戻したもの) を返す。
        /// </summary>
        public static string GetDisplayPath(string path)
        {
            // Null gives an empty string.
            return (path ?? string.Empty).Replace(EscapedDot, ".");
        }

        #endregion

        #region private

        private static string ChangeName(string path, string title, string type)
        {
            // An empty type gives a name without a trailing dot.
            string name = string.IsNullOrEmpty(type) ? title : title + TypeSeparatorChar + type;
            return Combine(GetParentPath(path), name);
        }

        private static bool ContainsType(IEnumerable<string> types, string type)
        {
            // A null or empty type never matches, and the comparison ignores case, so sem matches
            // SEM.
            return !string.IsNullOrEmpty(type) && types.Any(x => string.Compare(x, type, true) == 0);
        }

        #endregion
    }
}
