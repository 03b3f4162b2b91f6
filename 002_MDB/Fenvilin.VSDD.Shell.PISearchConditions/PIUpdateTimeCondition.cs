using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム更新日（ToolSetup.UpdateTime）の条件です。</summary>
    [Serializable]
    public class PIUpdateTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 UpdateTime で初期化します。</summary>
        public PIUpdateTimeCondition() : base("UpdateTime") { }
    }
}
