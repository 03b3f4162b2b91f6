using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書の名前（Documents.Name）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentNameCondition : PIStringCondition
    {
        /// <summary>列名 Name で初期化します。</summary>
        public PIProgramDocumentNameCondition() : base("Name") { }
    }
}
