namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 部品 ID 文字列の拡張メソッドです。
    /// </summary>
    public static class ComponentIdExtensions
    {
        /// <summary>
        /// 部品の公開 ID を実 ID（データベースの ComponentID）にします（<see cref="Component.GetRealId"/> と同じ）。
        /// </summary>
        /// <param name="componentId">部品の公開 ID または実 ID</param>
        public static string GetRealId(this string componentId)
        {
            return Component.GetRealId(componentId);
        }
    }
}
