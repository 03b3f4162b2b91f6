using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 拡張検索（データ検索）条件の基底クラスです。
    /// 条件木の節（<see cref="WcfAndCondition"/>、<see cref="WcfOrCondition"/>）と各条件はこれを継承します。
    /// </summary>
    [Serializable]
    public class WcfSearchCondition
    {
    }
}
