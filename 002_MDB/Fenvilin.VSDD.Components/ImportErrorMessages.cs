/*
 * Immutable record of one failed import: a message, a reason category and the affected path, all
 * set once in the constructor. ToString combines them, and ImportFailException uses that text as
 * its message. The enum members have implicit values 0 to 4 in declaration order, so inserting a
 * member before the end would renumber the ones after it.
 */
using System;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// インポートできなかった理由です。ImportFailException に入れてクライアントへ返します。
    /// </summary>
    [Serializable]
    public class ImportErrorMessages
    {
        #region 列挙

        /// <summary>
        /// インポートできなかった理由の種類です。
        /// </summary>
        public enum ErrorReasonEnum
        {
            /// <summary>最終更新日時が同じため、インポートの必要がない</summary>
            LastWriteTimeIsSame,
            /// <summary>データベースに格納されているパスと異なる</summary>
            DirectoryIsDifferent,
            /// <summary>既存部品と構成が異なる</summary>
            DuplicateComponentStructureIsDifferent,
            /// <summary>インポートする部品の最終更新日時が古い</summary>
            ImportComponentLasWriteTimeIsOld,
            /// <summary>ユニーク制約に違反する</summary>
            Unique,
        }

        #endregion

        #region プロパティ

        /// <summary>メッセージ</summary>
        public string Message { get; private set; }

        /// <summary>理由</summary>
        public ErrorReasonEnum ErrorReason { get; private set; }

        /// <summary>対象のパス</summary>
        public string Path { get; private set; }

        #endregion

        #region コンストラクタ

        /// <summary>メッセージ、理由、対象のパスを指定して初期化します。</summary>
        /// <param name="message">メッセージ</param>
        /// <param name="errorReason">理由</param>
        /// <param name="path">対象のパス</param>
        public ImportErrorMessages(string message, ErrorReasonEnum errorReason, string path)
        {
            // No argument is checked; null message or path are stored as given.
            Message = message;
            ErrorReason = errorReason;
            Path = path;
        }

        #endregion

        #region メソッド

        /// <summary>理由とパスを含む文字列を返します。</summary>
        public override string ToString()
        {
            // The enum is formatted by name. For example, message "x", reason Unique and path
            // "/a/b.SM" give "x (Unique) : /a/b.SM".
            return string.Format("{0} ({1}) : {2}", Message, ErrorReason, Path);
        }

        #endregion
    }
}
