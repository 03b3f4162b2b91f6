using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書の更新日（Documents.LastWriteTime）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentLastWriteTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 LastWriteTime で初期化します。</summary>
        public PIProgramDocumentLastWriteTimeCondition() : base("LastWriteTime") { }
    }
}
