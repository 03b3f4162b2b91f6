namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 一覧・検索で表示する対象です。クライアントからは int で渡されます。
    /// 同じ値の別名は、版ごとの呼び名です。
    /// </summary>
    public enum DXDisplayTarget
    {
        /// <summary>既定（フォルダ配下の部品すべて）</summary>
        DEFAULT = 0,
        /// <summary>既定</summary>
        allItem = DEFAULT,
        /// <summary>フォルダ配下の部品 ID 検索（既定と同じ）</summary>
        SEARCH = DEFAULT,

        /// <summary>アセンブリと部品すべて</summary>
        ALL = 1,
        /// <summary>アセンブリと部品すべて</summary>
        all = ALL,

        /// <summary>アセンブリのみ</summary>
        ASSY = 2,
        /// <summary>アセンブリのみ</summary>
        Assy = ASSY,
        /// <summary>アセンブリのみ</summary>
        assy = ASSY,
        /// <summary>アセンブリのみ</summary>
        GENERAL_ASSEMBLY = ASSY,

        /// <summary>部品のみ（アセンブリ以外）</summary>
        PARTS = 3,
        /// <summary>部品のみ</summary>
        Part = PARTS,
        /// <summary>部品のみ</summary>
        part = PARTS,
        /// <summary>アセンブリ以外</summary>
        NOT_ASSY = PARTS,
        /// <summary>部品のみ</summary>
        GENERAL_PART = PARTS,

        /// <summary>部品が存在するもののみ</summary>
        ShowExsistComponentOnly = 4,
        /// <summary>部品が存在しないもののみ</summary>
        ShowNoExsistComponentOnly = 5,
    }
}
