namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 部品の構成形式（フォーマットバージョン）です。
    /// 0 は子部品を親子関係（ParentID）で持つ形式（ver.1.9.5 以前の形式を含む）、
    /// 1 は子部品を持たず参照（ComponentReference）で構成する形式です。
    /// 同じ値の別名は、版ごとの呼び名です。エクスポートデータ（XML）には名前で書かれます。
    /// </summary>
    public enum ComponentFormatVersion
    {
        #region 親子関係形式

        /// <summary>親子関係形式</summary>
        Version0 = 0,
        /// <summary>親子関係形式</summary>
        FormatVersion0 = Version0,
        /// <summary>親子関係形式</summary>
        Format0 = Version0,
        /// <summary>親子関係形式</summary>
        Version_0 = Version0,
        /// <summary>既定（親子関係形式）</summary>
        Default = Version0,
        /// <summary>既定（親子関係形式）</summary>
        DEFAULT = Version0,

        #endregion

        #region 参照形式

        /// <summary>参照形式</summary>
        Version1 = 1,
        /// <summary>参照形式</summary>
        FormatVersion1 = Version1,
        /// <summary>参照形式</summary>
        VOLT1 = Version1,
        /// <summary>参照形式（参照可能なタイプで部品情報なし）</summary>
        None = Version1,
        /// <summary>参照形式（CAD 属性のみ）</summary>
        CAD_ATTRIVUTE = Version1,
        /// <summary>参照形式</summary>
        Reference = Version1,
        /// <summary>参照形式アセンブリ</summary>
        ReferenceAssembly = Version1,

        #endregion

        #region CSV 出力用

        /// <summary>CSV 出力で FormatVersion を 1 とする指定</summary>
        Version2 = 2,
        /// <summary>CSV 出力で FormatVersion をデータベースの値のままとする指定</summary>
        Version3 = 3,
        /// <summary>子部品を持つ部品の CSV 出力（データベースの値のまま）</summary>
        bmf = 4,

        #endregion
    }
}
