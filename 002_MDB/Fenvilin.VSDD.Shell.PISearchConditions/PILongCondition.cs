using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 整数値（long）の条件です。
    /// </summary>
    [Serializable]
    public abstract class PILongCondition : PINumberCondition
    {
        /// <summary>列名を指定して初期化します。</summary>
        /// <param name="name">比較するテーブルの列名</param>
        protected PILongCondition(string name) : base(name) { }

        /// <summary>検索値</summary>
        public long Value { get; set; }
    }
}
