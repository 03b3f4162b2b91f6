/*
 * Base for search conditions that match a date column by separate year, month and day strings,
 * each of which may hold wildcards or be left empty to add no constraint.
 */
using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 日付の条件です。年・月・日をそれぞれ文字列（ワイルドカード可、空は条件なし）で指定します。
    /// </summary>
    [Serializable]
    public abstract class PIDateTimeCondition : PISearchCondition
    {
        /// <summary>列名を指定して初期化します。</summary>
        /// <param name="name">比較するテーブルの列名</param>
        protected PIDateTimeCondition(string name)
        {
            // Subclasses pass their fixed column name here; Year, Month and Date stay null until
            // set.
            Name = name;
        }

        /// <summary>比較するテーブルの列名</summary>
        public string Name { get; set; }

        /// <summary>年（yyyy）</summary>
        public string Year { get; set; }

        /// <summary>月（MM）</summary>
        public string Month { get; set; }

        /// <summary>日（dd）</summary>
        public string Date { get; set; }
    }
}
