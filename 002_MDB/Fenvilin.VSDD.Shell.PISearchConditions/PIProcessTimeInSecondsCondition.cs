using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>加工時間（秒）（ToolSetup.ProcessTimeInSeconds）の条件です。</summary>
    [Serializable]
    public class PIProcessTimeInSecondsCondition : PILongCondition
    {
        /// <summary>列名 ProcessTimeInSeconds で初期化します。</summary>
        public PIProcessTimeInSecondsCondition() : base("ProcessTimeInSeconds") { }
    }
}
