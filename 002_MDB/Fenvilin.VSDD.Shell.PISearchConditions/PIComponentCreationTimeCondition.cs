using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント作成日（Components.CreationTime）の条件です。</summary>
    [Serializable]
    public class PIComponentCreationTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 CreationTime で初期化します。</summary>
        public PIComponentCreationTimeCondition() : base("CreationTime") { }
    }
}
