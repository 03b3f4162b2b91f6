using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント更新日時の範囲（Components.LastWriteTime）の条件です。</summary>
    [Serializable]
    public class PIComponentLastWriteTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 LastWriteTime で初期化します。</summary>
        public PIComponentLastWriteTimeFromToCondition() : base("LastWriteTime") { }
    }
}
