using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書の作成日（Documents.CreationTime）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentCreationTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 CreationTime で初期化します。</summary>
        public PIProgramDocumentCreationTimeCondition() : base("CreationTime") { }
    }
}
