using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>ダイ名（ToolSetup.DieName）の条件です。</summary>
    [Serializable]
    public class PIDieNameCondition : PIStringCondition
    {
        /// <summary>列名 DieName で初期化します。</summary>
        public PIDieNameCondition() : base("DieName") { }
    }
}
