using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>設備名（PartProcessing.MachineName）の条件です。</summary>
    [Serializable]
    public class PIMachineNameCondition : PIStringCondition
    {
        /// <summary>列名 MachineName で初期化します。</summary>
        public PIMachineNameCondition() : base("MachineName") { }
    }
}
