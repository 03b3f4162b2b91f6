using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>アプリケーションバージョン（Components.ApplicationVersion）の条件です。</summary>
    [Serializable]
    public class PIComponentApplicationVersionCondition : PIStringCondition
    {
        /// <summary>列名 ApplicationVersion で初期化します。</summary>
        public PIComponentApplicationVersionCondition() : base("ApplicationVersion") { }
    }
}
