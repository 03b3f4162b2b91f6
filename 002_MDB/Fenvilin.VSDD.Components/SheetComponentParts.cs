using System;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// シート（板取り）に配置された部品の情報です。
    /// </summary>
    [Serializable]
    public class SheetComponentParts
    {
        /// <summary>部品（vSDD の部品は公開 ID、SDD の部品はデータ名）</summary>
        public string Component { get; set; }
        /// <summary>データ名</summary>
        public string DataName { get; set; }
        /// <summary>部品のあるフォルダのパス</summary>
        public string FolderPath { get; set; }
        /// <summary>サーバ名</summary>
        public string ServerName { get; set; }
        /// <summary>vSDD の部品か（false は SDD の部品）</summary>
        public bool IsVsdd { get; set; }
        /// <summary>他のデータ（部品管理外）か</summary>
        public bool IsOtherData { get; set; }
        /// <summary>シートに配置済みか</summary>
        public bool Planned { get; set; }
        /// <summary>プログラム（vSDD は公開 ID）</summary>
        public string Program { get; set; }
        /// <summary>プログラム更新日時</summary>
        public DateTime ProgramDate { get; set; }
        /// <summary>機械名</summary>
        public string MachineName { get; set; }
        /// <summary>数量</summary>
        public int Quantity { get; set; }
        /// <summary>推奨数量</summary>
        public int RecommendQuantity { get; set; }
        /// <summary>シート作成時の展開日時</summary>
        public DateTime UnfoldDate { get; set; }
        /// <summary>比較した展開日時</summary>
        public DateTime ComparedUnfoldDate { get; set; }
        /// <summary>状態</summary>
        public SheetPartsState State { get; set; }
    }
}
