using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// PI（加工情報）検索条件の基底クラスです。
    /// 条件木の節（<see cref="PIAndCondition"/>、<see cref="PIOrCondition"/>）と、
    /// 型ごとの値を持つ葉の条件はすべてこのクラスを継承します。
    /// </summary>
    [Serializable]
    public class PISearchCondition
    {
    }
}
