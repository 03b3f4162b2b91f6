using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント作成日時の範囲（Components.CreationTime）の条件です。</summary>
    [Serializable]
    public class PIComponentCreationTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 CreationTime で初期化します。</summary>
        public PIComponentCreationTimeFromToCondition() : base("CreationTime") { }
    }
}
