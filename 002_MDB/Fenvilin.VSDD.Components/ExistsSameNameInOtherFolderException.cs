/*
 * Exception that carries, for each path being registered, the list of existing paths whose names
 * clash with it. It can be built from that map directly or from a PathDuplicateListBuilder's
 * PathList. The map is written to and read back from the serialization data under one fixed key,
 * so it survives serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 同名の部品が他のフォルダに存在するとき（ユニーク制約違反）の例外です。
    /// </summary>
    [Serializable]
    public class ExistsSameNameInOtherFolderException : Exception
    {
        #region プロパティ

        /// <summary>重複したパスの一覧（キー：対象パス、値：重複相手）</summary>
        public IDictionary<string, IList<PathDuplicateTarget>> PathList { get; private set; }

        #endregion

        #region コンストラクタ

        /// <summary>重複したパスの一覧を指定して初期化します。</summary>
        /// <param name="pathList">重複したパスの一覧</param>
        public ExistsSameNameInOtherFolderException(IDictionary<string, IList<PathDuplicateTarget>> pathList)
            : base("The same name exists in other folder.")
        {
            // Only the dictionary reference is kept, so later changes the caller makes to the map
            // are visible through PathList.
            PathList = pathList;
        }

        /// <summary>重複したパスの一覧を集めたビルダーを指定して初期化します。</summary>
        /// <param name="builder">重複したパスの一覧のビルダー</param>
        public ExistsSameNameInOtherFolderException(PathDuplicateListBuilder builder)
            : this(builder.PathList) { }

        /// <summary>シリアル化したデータから初期化します。</summary>
        protected ExistsSameNameInOtherFolderException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The name must match the "PathList" key written in GetObjectData. If it is missing,
            // GetValue throws a SerializationException.
            PathList = (IDictionary<string, IList<PathDuplicateTarget>>)info.GetValue("PathList", typeof(IDictionary<string, IList<PathDuplicateTarget>>));
        }

        #endregion

        #region シリアル化

        /// <summary>シリアル化するデータを設定します。</summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call writes the standard Exception fields before the extra map is added.
            base.GetObjectData(info, context);
            info.AddValue("PathList", PathList);
        }

        #endregion
    }
}
