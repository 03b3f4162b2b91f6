using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書の作成日時の範囲（Documents.CreationTime）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentCreationTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 CreationTime で初期化します。</summary>
        public PIProgramDocumentCreationTimeFromToCondition() : base("CreationTime") { }
    }
}
