using System;

namespace Fenvilin.VSDD.Components.Setting
{
    /// <summary>
    /// エクスポートデータ（XML）に格納された属性（名前と値）です。
    /// </summary>
    [Serializable]
    public class AttributeData
    {
        /// <summary>属性名</summary>
        public string Key { get; set; }

        /// <summary>属性値</summary>
        public string Value { get; set; }
    }
}
