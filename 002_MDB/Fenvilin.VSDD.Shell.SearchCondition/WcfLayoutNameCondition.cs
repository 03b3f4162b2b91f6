using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 加工情報のレイアウト名（ToolSetup.LayoutName）の条件です。値にはワイルドカードを指定できます。
    /// </summary>
    [Serializable]
    public class WcfLayoutNameCondition : WcfSearchCondition
    {
        /// <summary>レイアウト名（未指定時は全件一致の "*"）</summary>
        public string LayoutName { get; set; } = "*";
    }
}
