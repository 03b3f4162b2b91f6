using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 真偽値の条件です（列には 'True' / 'False' が格納されています）。
    /// </summary>
    [Serializable]
    public abstract class PIBoolCondition : PISearchCondition
    {
        /// <summary>列名を指定して初期化します。</summary>
        /// <param name="name">比較するテーブルの列名</param>
        protected PIBoolCondition(string name)
        {
            Name = name;
        }

        /// <summary>比較するテーブルの列名</summary>
        public string Name { get; set; }

        /// <summary>検索値</summary>
        public bool Value { get; set; }
    }
}
