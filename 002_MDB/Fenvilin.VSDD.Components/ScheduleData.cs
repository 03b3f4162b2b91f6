namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 曲げスケジュールデータ（スケジュールの明細）の ID 変換です。実 ID の種類の文字は 'b' です。
    /// </summary>
    public static class ScheduleData
    {
        /// <summary>公開 ID を曲げスケジュールデータの実 ID（データベースの ScheduleDataID）にします。</summary>
        /// <param name="id">公開 ID または実 ID</param>
        public static string GetRealIdBending(string id)
        {
            return ElementId.ToReal(id, 'b');
        }

        /// <summary>実 ID を公開 ID にします。</summary>
        /// <param name="id">実 ID または公開 ID</param>
        public static string GetPublicId(string id)
        {
            return ElementId.ToPublic(id);
        }
    }
}
