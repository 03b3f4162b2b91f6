using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>素材サイズ Y（ToolSetup.MaterialSizeY）の条件です。</summary>
    [Serializable]
    public class PIMaterialSizeYCondition : PIStringCondition
    {
        /// <summary>列名 MaterialSizeY で初期化します。</summary>
        public PIMaterialSizeYCondition() : base("MaterialSizeY") { }
    }
}
