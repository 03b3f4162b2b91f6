namespace Fenvilin.VSDD.Components.ProcessInformation
{
    /// <summary>
    /// PI 検索の対象とする加工区分（PartProcessing.Category）です（クライアントからは int で渡されます）。
    /// 同じ値に版ごとに異なる名前が付いているため、各名前を別名として定義します。
    /// </summary>
    public enum Category
    {
        /// <summary>0：すべての加工区分</summary>
        All = 0,
        /// <summary><see cref="All"/> の別名</summary>
        ALL = All,
        /// <summary>1：板取り（Blanking）</summary>
        Blanking = 1,
        /// <summary><see cref="Blanking"/> の別名</summary>
        BLANK = Blanking,
        /// <summary>2：曲げ（Bending）</summary>
        Bending = 2,
        /// <summary><see cref="Bending"/> の別名</summary>
        BEND = Bending,
        /// <summary>3：溶接（Welding）</summary>
        Welding = 3,
        /// <summary><see cref="Welding"/> の別名</summary>
        WELD = Welding,
    }
}
