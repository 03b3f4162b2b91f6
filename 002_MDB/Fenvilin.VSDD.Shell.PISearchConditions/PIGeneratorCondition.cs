using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>作成元（ToolSetup.Generator）の条件です。</summary>
    [Serializable]
    public class PIGeneratorCondition : PIStringCondition
    {
        /// <summary>列名 Generator で初期化します。</summary>
        public PIGeneratorCondition() : base("Generator") { }
    }
}
