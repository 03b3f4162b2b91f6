using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム更新日時の範囲（ToolSetup.UpdateTime）の条件です。</summary>
    [Serializable]
    public class PIUpdateTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 UpdateTime で初期化します。</summary>
        public PIUpdateTimeFromToCondition() : base("UpdateTime") { }
    }
}
