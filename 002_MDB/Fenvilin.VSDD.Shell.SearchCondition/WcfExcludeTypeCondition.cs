using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 指定したデータ種類（Components.Type）を除外する条件です。
    /// </summary>
    [Serializable]
    public class WcfExcludeTypeCondition : WcfSearchCondition
    {
        /// <summary>除外するデータ種類</summary>
        public string ExcludeTypeName { get; set; }
    }
}
