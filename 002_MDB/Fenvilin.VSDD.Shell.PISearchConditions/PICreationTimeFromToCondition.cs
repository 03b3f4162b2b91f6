using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム作成日時の範囲（ToolSetup.CreationTime）の条件です。</summary>
    [Serializable]
    public class PICreationTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 CreationTime で初期化します。</summary>
        public PICreationTimeFromToCondition() : base("CreationTime") { }
    }
}
