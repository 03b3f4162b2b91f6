using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>工程 ID（ProcessInstance.ProcessID）の条件です。</summary>
    [Serializable]
    public class PIProcessIDCondition : PIStringCondition
    {
        /// <summary>列名 ProcessID で初期化します。</summary>
        public PIProcessIDCondition() : base("ProcessID") { }
    }
}
