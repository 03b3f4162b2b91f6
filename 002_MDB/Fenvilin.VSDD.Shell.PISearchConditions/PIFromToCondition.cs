/*
 * Base for conditions that limit a date-time column to an inclusive range; an unset bound keeps
 * DateTime.MinValue or MaxValue, so leaving both unset covers every representable value.
 */
using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 日時の範囲（From 以上 To 以下）の条件です。
    /// </summary>
    [Serializable]
    public abstract class PIFromToCondition : PISearchCondition
    {
        /// <summary>列名を指定して初期化します。</summary>
        /// <param name="name">比較するテーブルの列名</param>
        protected PIFromToCondition(string name)
        {
            // Only the column name is set here; From and To keep their open defaults.
            Name = name;
        }

        /// <summary>比較するテーブルの列名</summary>
        public string Name { get; set; }

        /// <summary>範囲の開始日時（未指定時は最小値）</summary>
        public DateTime From { get; set; } = DateTime.MinValue;

        /// <summary>範囲の終了日時（未指定時は最大値）</summary>
        public DateTime To { get; set; } = DateTime.MaxValue;
    }
}
