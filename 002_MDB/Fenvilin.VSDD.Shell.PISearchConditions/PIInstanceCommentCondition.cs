using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>インスタンスのコメント（ProcessInstance.InstanceComment）の条件です。</summary>
    [Serializable]
    public class PIInstanceCommentCondition : PIStringCondition
    {
        /// <summary>列名 InstanceComment で初期化します。</summary>
        public PIInstanceCommentCondition() : base("InstanceComment") { }
    }
}
