using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム作成日（ToolSetup.CreationTime）の条件です。</summary>
    [Serializable]
    public class PICreationTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 CreationTime で初期化します。</summary>
        public PICreationTimeCondition() : base("CreationTime") { }
    }
}
