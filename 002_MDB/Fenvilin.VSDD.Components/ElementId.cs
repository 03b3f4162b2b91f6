namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 要素 ID の公開 ID／実 ID の変換です。
    /// 実 ID は 32 桁の GUID（"N" 書式）の後ろに要素の種類を表す 1 文字
    /// （c:部品 f:フォルダ d:ドキュメント p:プログラム s:スケジュール b:曲げスケジュールデータ）を付けた 33 文字、
    /// 公開 ID はその種類の文字を除いた 32 文字です。
    /// </summary>
    internal static class ElementId
    {
        /// <summary>公開 ID の長さ</summary>
        private const int PublicIdLength = 32;

        /// <summary>
        /// 公開 ID に種類の文字を付けて実 ID にします。実 ID やその他の値はそのまま返します。
        /// </summary>
        /// <param name="id">公開 ID または実 ID</param>
        /// <param name="typeChar">種類を表す文字</param>
        internal static string ToReal(string id, char typeChar)
        {
            return id != null && id.Length == PublicIdLength ? id + typeChar : id;
        }

        /// <summary>
        /// 実 ID から種類の文字を除いて公開 ID にします。公開 ID やその他の値はそのまま返します。
        /// </summary>
        /// <param name="id">実 ID または公開 ID</param>
        internal static string ToPublic(string id)
        {
            return id != null && id.Length == PublicIdLength + 1 ? id.Substring(0, PublicIdLength) : id;
        }
    }
}
