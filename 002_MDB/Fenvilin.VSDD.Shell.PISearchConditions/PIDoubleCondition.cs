using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 実数値（double）の条件です。
    /// </summary>
    [Serializable]
    public abstract class PIDoubleCondition : PINumberCondition
    {
        /// <summary>列名を指定して初期化します。</summary>
        /// <param name="name">比較するテーブルの列名</param>
        protected PIDoubleCondition(string name) : base(name) { }

        /// <summary>検索値</summary>
        public double Value { get; set; }
    }
}
