using System;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// 要素(部品・フォルダ・文書)の属性(名前と値)
    /// </summary>
    [Serializable]
    public class vSDDAttribute
    {
        /// <summary>属性名</summary>
        public string Name { get; private set; }

        /// <summary>属性値</summary>
        public string Value { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="value">属性値</param>
        public vSDDAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
