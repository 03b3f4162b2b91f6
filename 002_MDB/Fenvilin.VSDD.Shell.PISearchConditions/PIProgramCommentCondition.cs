using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラムのコメント（ToolSetup.ProgramComment）の条件です。</summary>
    [Serializable]
    public class PIProgramCommentCondition : PIStringCondition
    {
        /// <summary>列名 ProgramComment で初期化します。</summary>
        public PIProgramCommentCondition() : base("ProgramComment") { }
    }
}
