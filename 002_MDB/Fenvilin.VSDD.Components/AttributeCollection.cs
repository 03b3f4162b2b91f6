using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Components.Setting;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// エクスポートデータ（XML）に格納された属性の一覧です。
    /// </summary>
    [Serializable]
    public class AttributeCollection : List<AttributeData>
    {
    }
}
