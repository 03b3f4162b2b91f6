using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>段取り番号（ToolSetup.SetupNumber）の条件です。</summary>
    [Serializable]
    public class PISetupNumberCondition : PILongCondition
    {
        /// <summary>列名 SetupNumber で初期化します。</summary>
        public PISetupNumberCondition() : base("SetupNumber") { }
    }
}
