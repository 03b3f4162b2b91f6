namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 部品の種類（エレメントパスの種類部分）を表す文字列定数です。
    /// </summary>
    public static class ElementType
    {
        /// <summary>SEM</summary>
        public const string TYPE_SEM = "SEM";
        /// <summary>SM</summary>
        public const string TYPE_SM = "SM";
        /// <summary>MOL</summary>
        public const string TYPE_MOL = "MOL";
        /// <summary>BEND（曲げ）</summary>
        public const string TYPE_BEND = "BEND";
    }
}
