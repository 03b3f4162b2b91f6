/*
 * Measures elapsed time with a Stopwatch and reports split times. It keeps the total seen at the
 * previous Lap, so each Lap reports the time since the last one.
 */
using System.Diagnostics;

namespace Fenvilin.VSDD.Commons
{
    /// <summary>
    /// 処理時間計測用のストップウォッチ (ラップ表示付き)。
    /// </summary>
    public class vSDDStopWatch
    {
        #region フィールド

        private readonly Stopwatch stopwatch = new Stopwatch();
        private long lastLapMilliseconds;

        #endregion

        #region メソッド

        /// <summary>計測を開始する。</summary>
        public void Start()
        {
            // Restart clears the elapsed time, and resetting the stored total with it makes the
            // first lap equal to the total.
            lastLapMilliseconds = 0;
            stopwatch.Restart();
        }

        /// <summary>
        /// 前回のラップからの経過時間と開始からの経過時間を「lap=Nms total=Nms」の形式で返す。
        /// </summary>
        public string Lap()
        {
            // Example: laps at 120 ms and 300 ms give "lap=120ms total=120ms" and then "lap=180ms
            // total=300ms".
            long total = stopwatch.ElapsedMilliseconds;
            long lap = total - lastLapMilliseconds;
            lastLapMilliseconds = total;
            return string.Format("lap={0}ms total={1}ms", lap, total);
        }

        #endregion
    }
}
