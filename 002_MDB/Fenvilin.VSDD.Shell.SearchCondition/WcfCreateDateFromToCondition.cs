using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 作成日時（Components.CreationTime）の範囲（From 以上 To 以下）の条件です。
    /// </summary>
    [Serializable]
    public class WcfCreateDateFromToCondition : WcfSearchCondition
    {
        /// <summary>範囲の開始日時</summary>
        public DateTime From { get; set; }

        /// <summary>範囲の終了日時</summary>
        public DateTime To { get; set; }
    }
}
