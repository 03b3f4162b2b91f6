/*
 * Returns the current local time as a DateTimeOffset string that carries the machine's UTC offset.
 */
using System;
using System.Globalization;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 現在時刻をタイムオフセットで返すファンクション。
    */
    public class FuncGetCurrentTimeOffset : BaseFunction {
        DateTimeFormatInfo dtfi = new CultureInfo("", true).DateTimeFormat;

        public FuncGetCurrentTimeOffset(FuncData funcData) : base(funcData) { }

        public string GetCurrentTimeOffset(CommandContext dmy) {
            // The context argument is ignored.
            return GetCurrentTimeOffset();
        }

        public string GetCurrentTimeOffset() {
            DateTime now = DateTime.Now;
            // DateTime.Now has Local kind, so the conversion applies the local offset. Invariant
            // culture fixes the text to month/day/year order, followed by the offset.
            return ((DateTimeOffset)now).ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo);

        }
    }
}
