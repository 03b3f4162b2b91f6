using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書の更新日時の範囲（Documents.LastWriteTime）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentLastWriteTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 LastWriteTime で初期化します。</summary>
        public PIProgramDocumentLastWriteTimeFromToCondition() : base("LastWriteTime") { }
    }
}
