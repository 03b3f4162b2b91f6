using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>レイアウト名（ToolSetup.LayoutName）の条件です。</summary>
    [Serializable]
    public class PILayoutNameCondition : PIStringCondition
    {
        /// <summary>列名 LayoutName で初期化します。</summary>
        public PILayoutNameCondition() : base("LayoutName") { }
    }
}
