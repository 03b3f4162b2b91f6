namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// プログラム（ツールセットアップ）の ID 変換です。実 ID の種類の文字は 'p' です。
    /// </summary>
    public static class Program
    {
        /// <summary>公開 ID を実 ID（データベースの ProgramID）にします。</summary>
        /// <param name="id">公開 ID または実 ID</param>
        public static string GetRealId(string id)
        {
            return ElementId.ToReal(id, 'p');
        }

        /// <summary>実 ID を公開 ID にします。</summary>
        /// <param name="id">実 ID または公開 ID</param>
        public static string GetPublicId(string id)
        {
            return ElementId.ToPublic(id);
        }
    }
}
