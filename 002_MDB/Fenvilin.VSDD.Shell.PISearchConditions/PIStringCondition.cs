using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 文字列値の条件です。値にはワイルドカード（* と ?）を指定できます。"*" は全件一致です。
    /// </summary>
    [Serializable]
    public abstract class PIStringCondition : PISearchCondition
    {
        /// <summary>列名を指定して初期化します。</summary>
        /// <param name="name">比較するテーブルの列名</param>
        protected PIStringCondition(string name)
        {
            Name = name;
        }

        /// <summary>比較するテーブルの列名</summary>
        public string Name { get; set; }

        /// <summary>検索値（未指定時は全件一致の "*"）</summary>
        public string Value { get; set; } = "*";
    }
}
