using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 加工情報の設備名（PartProcessing.MachineName）の条件です。値にはワイルドカードを指定できます。
    /// </summary>
    [Serializable]
    public class WcfMachineNameCondition : WcfSearchCondition
    {
        /// <summary>設備名（未指定時は全件一致の "*"）</summary>
        public string MachineName { get; set; } = "*";
    }
}
