using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>加工名（PartProcessing.ProcessName）の条件です。</summary>
    [Serializable]
    public class PIProcessNameCondition : PIStringCondition
    {
        /// <summary>列名 ProcessName で初期化します。</summary>
        public PIProcessNameCondition() : base("ProcessName") { }
    }
}
