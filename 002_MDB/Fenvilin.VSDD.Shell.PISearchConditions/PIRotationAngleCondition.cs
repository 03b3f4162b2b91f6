using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>回転角度（ToolSetup.RotationAngle）の条件です。</summary>
    [Serializable]
    public class PIRotationAngleCondition : PIStringCondition
    {
        /// <summary>列名 RotationAngle で初期化します。</summary>
        public PIRotationAngleCondition() : base("RotationAngle") { }
    }
}
