using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>ノード名（ToolSetup.NodeName）の条件です。</summary>
    [Serializable]
    public class PINodeNameCondition : PIStringCondition
    {
        /// <summary>列名 NodeName で初期化します。</summary>
        public PINodeNameCondition() : base("NodeName") { }
    }
}
