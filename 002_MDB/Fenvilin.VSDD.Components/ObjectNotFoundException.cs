using System;
using System.Runtime.Serialization;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 指定したオブジェクト（部品、フォルダ、プログラムなど）が見つからないときの例外です。
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : Exception
    {
        #region コンストラクタ

        /// <summary>メッセージを指定して初期化します。</summary>
        /// <param name="message">メッセージ</param>
        public ObjectNotFoundException(string message) : base(message) { }

        /// <summary>見つからなかったオブジェクトとメッセージを指定して初期化します。</summary>
        /// <param name="target">見つからなかったオブジェクト（パスまたは ID）</param>
        /// <param name="message">メッセージ</param>
        public ObjectNotFoundException(string target, string message) : base(message + " : " + target) { }

        /// <summary>シリアル化したデータから初期化します。</summary>
        protected ObjectNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
