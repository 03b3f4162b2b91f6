using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 更新日時（Components.LastWriteTime）が From 以降、または To 以前である条件です。
    /// </summary>
    [Serializable]
    public class WcfLastWriteDateFromToOrCondition : WcfSearchCondition
    {
        /// <summary>この日時以降（null は指定なし）</summary>
        public DateTime? From { get; set; }

        /// <summary>この日時以前（null は指定なし）</summary>
        public DateTime? To { get; set; }
    }
}
