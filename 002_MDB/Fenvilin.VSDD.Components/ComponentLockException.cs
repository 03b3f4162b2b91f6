using System;
using System.Runtime.Serialization;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 対象の部品が他者にロックされていて処理できないときの例外です。
    /// </summary>
    [Serializable]
    public class ComponentLockException : Exception
    {
        #region コンストラクタ

        /// <summary>既定のメッセージで初期化します。</summary>
        public ComponentLockException() : base("COMPONENT_LOCK_ANOTHERLOCK") { }

        /// <summary>メッセージを指定して初期化します。</summary>
        /// <param name="message">メッセージ</param>
        public ComponentLockException(string message) : base(message) { }

        /// <summary>メッセージと原因の例外を指定して初期化します。</summary>
        /// <param name="message">メッセージ</param>
        /// <param name="innerException">原因の例外</param>
        public ComponentLockException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>シリアル化したデータから初期化します。</summary>
        protected ComponentLockException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
