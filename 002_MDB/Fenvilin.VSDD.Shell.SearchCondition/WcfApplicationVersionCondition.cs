using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// アプリケーションバージョン（Components.ApplicationVersion）の条件です。値にはワイルドカードを指定できます。
    /// </summary>
    [Serializable]
    public class WcfApplicationVersionCondition : WcfSearchCondition
    {
        /// <summary>アプリケーションバージョン（未指定時は全件一致の "*"）</summary>
        public string ApplicatioVersion { get; set; } = "*";
    }
}
