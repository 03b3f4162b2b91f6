using System;
using System.Runtime.Serialization;

namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// パスから要素のIDが見つからなかったことを表す例外。
    /// </summary>
    [Serializable]
    public class NotFoundIdFromPathException : Exception
    {
        /// <summary>
        /// 見つからなかったパスとメッセージを指定して作成する。
        /// </summary>
        public NotFoundIdFromPathException(string path, string message)
            : base(path + ": " + message)
        {
        }

        /// <summary>
        /// シリアル化されたデータから作成する。
        /// </summary>
        protected NotFoundIdFromPathException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
