using System;
using System.Runtime.Serialization;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 属性がスキーマに登録されていないときの例外です。
    /// </summary>
    [Serializable]
    public class AttributeNotInSchemaException : Exception
    {
        #region コンストラクタ

        /// <summary>メッセージを指定して初期化します。</summary>
        /// <param name="message">メッセージ</param>
        public AttributeNotInSchemaException(string message) : base(message) { }

        /// <summary>シリアル化したデータから初期化します。</summary>
        protected AttributeNotInSchemaException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
