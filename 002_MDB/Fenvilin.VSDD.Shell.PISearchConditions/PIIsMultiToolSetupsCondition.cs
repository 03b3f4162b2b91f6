using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>マルチツール段取りか（ToolSetup.IsMultiToolSetups）の条件です。</summary>
    [Serializable]
    public class PIIsMultiToolSetupsCondition : PIBoolCondition
    {
        /// <summary>列名 IsMultiToolSetups で初期化します。</summary>
        public PIIsMultiToolSetupsCondition() : base("IsMultiToolSetups") { }
    }
}
