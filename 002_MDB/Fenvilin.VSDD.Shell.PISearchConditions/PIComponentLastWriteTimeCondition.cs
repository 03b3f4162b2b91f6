using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント更新日（Components.LastWriteTime）の条件です。</summary>
    [Serializable]
    public class PIComponentLastWriteTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 LastWriteTime で初期化します。</summary>
        public PIComponentLastWriteTimeCondition() : base("LastWriteTime") { }
    }
}
