/*
 * Exception for a request that cannot be committed, which records the full type name of the object
 * that raised it as Source.
 */
using System;
using System.Runtime.Serialization;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 保存（確定）できない操作が要求されたときの例外です。
    /// </summary>
    [Serializable]
    public class CanNotCommitException : Exception
    {
        #region コンストラクタ

        /// <summary>発生元、メッセージ、原因の例外を指定して初期化します。</summary>
        /// <param name="source">発生元のオブジェクト</param>
        /// <param name="message">メッセージ</param>
        /// <param name="innerException">原因の例外（なければ null）</param>
        public CanNotCommitException(object source, string message, Exception innerException)
            : base(message, innerException)
        {
            // With a null source, Source is not assigned here, so the default Exception behavior
            // applies.
            if (source != null)
            {
                // Source is a string, so the object's full type name is stored in place of the
                // object itself.
                Source = source.GetType().FullName;
            }
        }

        /// <summary>シリアル化したデータから初期化します。</summary>
        protected CanNotCommitException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
