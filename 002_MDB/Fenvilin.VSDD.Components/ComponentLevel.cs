namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// ロック対象を取得するときの部品レベルです。
    /// 同じ値の別名は、版ごとに異なる呼び名（SqlServer 系／Mdb 系／参照元・参照先）をまとめたものです。
    /// クライアントからは int で渡されます。
    /// </summary>
    public enum ComponentLevel
    {
        #region 最上位部品とその配下すべて（元）

        /// <summary>元（最上位部品とその配下すべて、および参照先の部品）</summary>
        Source = 0,
        /// <summary>最上位部品とその配下すべて</summary>
        SDDTICKET = Source,
        /// <summary>Mdb 系での同レベル部品（Mdb の switch で ASSY と区別するための値）</summary>
        SEMFile = Source,
        /// <summary>部品削除時のロック確認（配下すべて）</summary>
        Application = Source,
        /// <summary>フォルダ移動時のロック確認（配下すべて）</summary>
        Folder = Source,

        #endregion

        #region 自分のみ（先）

        /// <summary>先（自分のみ）</summary>
        Destination = 1,
        /// <summary>自分のみ</summary>
        ROOT = Destination,
        /// <summary>Mdb 系での自分のみ</summary>
        SMComponent = Destination,
        /// <summary>現在の部品のみ</summary>
        Current = Destination,
        /// <summary>レベル指定なし（自分のみ）</summary>
        LevelUnknown = Destination,
        /// <summary>ツールセットアップ更新時のロック確認（自分のみ）</summary>
        WeldingPlan = Destination,

        #endregion

        #region 自分と同レベルの部品

        /// <summary>自分と参照先により参照されている同レベルの部品</summary>
        Self = 2,
        /// <summary>自分と同レベルの部品（ASSY 以外の子部品）</summary>
        ASSY = Self,

        #endregion

        #region 自分とその直下の子部品

        /// <summary>自分とその直下の子部品</summary>
        Child = 3,
        /// <summary>自分とその直下の子部品</summary>
        COMPONENT = Child,
        /// <summary>Mdb 系での自分とその直下の子部品</summary>
        SheetMetalFile = Child,
        /// <summary>部品保存時のロック確認（自分と子部品）</summary>
        Component = Child,
        /// <summary>背後の部品（子部品）を含めたロック確認</summary>
        BehindParts = Child,

        #endregion
    }
}
