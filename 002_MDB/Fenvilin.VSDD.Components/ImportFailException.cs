/*
 * Exception raised when import validation rejects data. It carries the ImportErrorMessages, uses
 * its text as the message and writes it out during serialization, so the reason and path remain
 * available after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// インポートの検証で取り込めないと判断したときの例外です。
    /// </summary>
    [Serializable]
    public class ImportFailException : Exception
    {
        #region プロパティ

        /// <summary>インポートできなかった理由</summary>
        public ImportErrorMessages ErrorMessages { get; private set; }

        #endregion

        #region コンストラクタ

        /// <summary>インポートできなかった理由を指定して初期化します。</summary>
        /// <param name="errorMessages">インポートできなかった理由</param>
        public ImportFailException(ImportErrorMessages errorMessages) : base(errorMessages.ToString())
        {
            // errorMessages must not be null: the base constructor call evaluates
            // errorMessages.ToString() before this body runs, so a null argument fails there.
            ErrorMessages = errorMessages;
        }

        /// <summary>シリアル化したデータから初期化します。</summary>
        protected ImportFailException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads back under the "ErrorMessages" key that GetObjectData writes, so the two names
            // must stay identical.
            ErrorMessages = (ImportErrorMessages)info.GetValue("ErrorMessages", typeof(ImportErrorMessages));
        }

        #endregion

        #region シリアル化

        /// <summary>シリアル化するデータを設定します。</summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorMessages", ErrorMessages);
        }

        #endregion
    }
}
