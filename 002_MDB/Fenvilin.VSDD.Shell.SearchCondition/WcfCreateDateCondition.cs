using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 作成日（Components.CreationTime）の条件です。年・月・日をそれぞれ文字列（ワイルドカード可、空は条件なし）で指定します。
    /// </summary>
    [Serializable]
    public class WcfCreateDateCondition : WcfSearchCondition
    {
        /// <summary>年（yyyy）</summary>
        public string Year { get; set; }

        /// <summary>月</summary>
        public string Month { get; set; }

        /// <summary>日</summary>
        public string Date { get; set; }
    }
}
