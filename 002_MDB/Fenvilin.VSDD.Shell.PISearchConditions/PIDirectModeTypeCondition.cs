using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>ダイレクトモード種類（曲げデータの属性）の条件です。</summary>
    [Serializable]
    public class PIDirectModeTypeCondition : PIStringCondition
    {
        /// <summary>列名 DirectModeType で初期化します。</summary>
        public PIDirectModeTypeCondition() : base("DirectModeType") { }
    }
}
