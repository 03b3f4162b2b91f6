/*
 * An exception that carries a map from each source path to the paths it collides with. Every
 * constructor leaves PathList non-null, and the map-based constructors also write each source ->
 * target pair into Message. The map is kept by reference rather than copied, and it goes through
 * serialization under the name PathList.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// 名称 (パス) の重複を表す例外。重複の一覧を持つ。
    /// </summary>
    [Serializable]
    public class PathDuplicateException : Exception
    {
        #region コンストラクタ

        /// <summary>重複一覧なしで作成する。</summary>
        public PathDuplicateException()
            : this("path duplicated.")
        {
        }

        /// <summary>メッセージを指定して作成する。</summary>
        public PathDuplicateException(string message)
            : base(message)
        {
            // Starts with an empty map, so code reading PathList needs no null check.
            this.PathList = new Dictionary<string, IList<PathDuplicateTarget>>();
        }

        /// <summary>メッセージと原因の例外を指定して作成する。原因が重複例外の場合は重複一覧を引き継ぐ。</summary>
        public PathDuplicateException(string message, Exception innerException)
            : base(message, innerException)
        {
            PathDuplicateException inner = innerException as PathDuplicateException;
            // Wrapping another duplicate exception shares that exception's map instance rather
            // than copying it.
            this.PathList = inner != null ? inner.PathList : new Dictionary<string, IList<PathDuplicateTarget>>();
        }

        /// <summary>重複一覧の組み立て結果から作成する。</summary>
        public PathDuplicateException(PathDuplicateListBuilder builder)
            : this(builder.PathList)
        {
        }

        /// <summary>重複一覧から作成する。</summary>
        public PathDuplicateException(IDictionary<string, IList<PathDuplicateTarget>> pathList)
            : base(BuildMessage(pathList))
        {
            // Message is built from the map once, here. The builder constructor passes the
            // builder's own dictionary, so pairs added to the builder afterwards appear in
            // PathList but not in Message.
            this.PathList = pathList ?? new Dictionary<string, IList<PathDuplicateTarget>>();
        }

        /// <summary>シリアル化されたデータから作成する。</summary>
        protected PathDuplicateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the entry written by GetObjectData, so both must use the same name and type.
            this.PathList = (IDictionary<string, IList<PathDuplicateTarget>>)info.GetValue("PathList", typeof(IDictionary<string, IList<PathDuplicateTarget>>));
        }

        #endregion

        #region プロパティ

        /// <summary>重複元パスをキーとした重複相手の一覧</summary>
        public IDictionary<string, IList<PathDuplicateTarget>> PathList { get; private set; }

        #endregion

        #region メソッド

        /// <summary>重複一覧をシリアル化データに加える。</summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PathList", this.PathList, typeof(IDictionary<string, IList<PathDuplicateTarget>>));
        }

        private static string BuildMessage(IDictionary<string, IList<PathDuplicateTarget>> pathList)
        {
            List<string> lines = new List<string>();
            if (pathList != null)
            {
                foreach (KeyValuePair<string, IList<PathDuplicateTarget>> entry in pathList)
                {
                    foreach (PathDuplicateTarget target in entry.Value)
                    {
                        // One entry per pair: source A with targets B and C gives "path
                        // duplicated. A -> B, A -> C".
                        lines.Add(entry.Key + " -> " + target.TargetPath);
                    }
                }
            }
            // A null or empty map gives "path duplicated. " with nothing after it.
            return "path duplicated. " + string.Join(", ", lines);
        }

        #endregion
    }
}
