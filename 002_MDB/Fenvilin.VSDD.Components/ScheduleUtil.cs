using System;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 曲げスケジュールの ID を作ります（種類の文字は <see cref="Schedule"/>、<see cref="ScheduleData"/> と同じ）。
    /// </summary>
    public static class ScheduleUtil
    {
        /// <summary>新しいスケジュールの実 ID（GUID + 's'）を作ります。</summary>
        public static string CreateScheduleId()
        {
            return Schedule.GetRealId(Guid.NewGuid().ToString("N"));
        }

        /// <summary>新しい曲げスケジュールデータの実 ID（GUID + 'b'）を作ります。</summary>
        public static string CreateScheduleBendId()
        {
            return ScheduleData.GetRealIdBending(Guid.NewGuid().ToString("N"));
        }
    }
}
