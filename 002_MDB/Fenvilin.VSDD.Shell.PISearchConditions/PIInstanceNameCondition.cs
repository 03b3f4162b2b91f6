using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>インスタンス名（ProcessInstance.InstanceName）の条件です。</summary>
    [Serializable]
    public class PIInstanceNameCondition : PIStringCondition
    {
        /// <summary>列名 InstanceName で初期化します。</summary>
        public PIInstanceNameCondition() : base("InstanceName") { }
    }
}
