/*
 * Base for numeric column conditions, pairing a column name with a comparison operator.
 * getOperator turns that operator into the SQL text that goes between the column and the value.
 */
using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 数値の条件の基底です。列の値と検索値を比較演算子で比較します。
    /// </summary>
    [Serializable]
    public abstract class PINumberCondition : PISearchCondition
    {
        #region 比較演算子

        /// <summary>数値条件の比較演算子</summary>
        public enum Operators
        {
            /// <summary>等しい</summary>
            Equal = 0,
            /// <summary>等しくない</summary>
            NotEqual = 1,
            /// <summary>より大きい</summary>
            GreaterThan = 2,
            /// <summary>以上</summary>
            GreaterThanOrEqual = 3,
            /// <summary>より小さい</summary>
            LessThan = 4,
            /// <summary>以下</summary>
            LessThanOrEqual = 5,
        }

        /// <summary>
        /// 比較演算子の SQL 表記（前後に空白付き）を返します。
        /// </summary>
        /// <param name="ope">比較演算子</param>
        /// <returns>SQL の比較演算子</returns>
        public static string getOperator(Operators ope)
        {
            // Each operator maps to SQL text padded with spaces so it can be concatenated
            // directly, e.g. column + getOperator(Operators.GreaterThanOrEqual) + value gives
            // "column >= value".
            switch (ope)
            {
                case Operators.NotEqual: return " <> ";
                case Operators.GreaterThan: return " > ";
                case Operators.GreaterThanOrEqual: return " >= ";
                case Operators.LessThan: return " < ";
                case Operators.LessThanOrEqual: return " <= ";
                // Equal falls through to this default, and so does any undefined enum value such
                // as (Operators)9, giving " = ".
                default: return " = ";
            }
        }

        #endregion

        /// <summary>列名を指定して初期化します。</summary>
        /// <param name="name">比較するテーブルの列名</param>
        protected PINumberCondition(string name)
        {
            // Operator is not set here, so it starts as Equal, the enum's zero value.
            Name = name;
        }

        /// <summary>比較するテーブルの列名</summary>
        public string Name { get; set; }

        /// <summary>比較演算子</summary>
        public Operators Operator { get; set; }
    }
}
