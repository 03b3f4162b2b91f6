/*
 * Data type condition whose value defaults to the match-all "*".
 */
using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// データ種類（Components.Type）の条件です。値にはワイルドカードを指定できます。
    /// </summary>
    [Serializable]
    public class WcfTypeCondition : WcfSearchCondition
    {
        /// <summary>空の条件で初期化します。</summary>
        public WcfTypeCondition() { }

        /// <summary>値を指定して初期化します。</summary>
        /// <param name="typeName">データ種類</param>
        public WcfTypeCondition(string typeName)
        {
            // This replaces the "*" default with the given value, even when that value is null or
            // empty.
            TypeName = typeName;
        }

        /// <summary>データ種類（未指定時は全件一致の "*"）</summary>
        public string TypeName { get; set; } = "*";
    }
}
