using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>素材サイズ X（ToolSetup.MaterialSizeX）の条件です。</summary>
    [Serializable]
    public class PIMaterialSizeXCondition : PIStringCondition
    {
        /// <summary>列名 MaterialSizeX で初期化します。</summary>
        public PIMaterialSizeXCondition() : base("MaterialSizeX") { }
    }
}
