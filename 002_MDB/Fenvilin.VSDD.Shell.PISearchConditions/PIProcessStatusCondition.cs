using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>加工状態（ToolSetup.ProcessStatus）の条件です。</summary>
    [Serializable]
    public class PIProcessStatusCondition : PIBoolCondition
    {
        /// <summary>列名 ProcessStatus で初期化します。</summary>
        public PIProcessStatusCondition() : base("ProcessStatus") { }
    }
}
