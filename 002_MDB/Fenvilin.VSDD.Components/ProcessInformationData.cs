using System;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// エクスポートデータ／SDD 取込データに格納された加工情報（ツールセットアップ 1 件）です。
    /// 値は ToolSetup テーブルの同名列へ文字列のまま渡されます。
    /// </summary>
    [Serializable]
    public class ProcessInformationData
    {
        #region キー

        /// <summary>プログラムのキー（部品 ID、インスタンス名、工程名、機械名、プログラム名など）</summary>
        public ProgramKeys Key { get; set; }

        #endregion

        #region インスタンス・工程

        /// <summary>インスタンス名</summary>
        public string InstanceName { get; set; }
        /// <summary>インスタンスコメント</summary>
        public string InstanceComment { get; set; }
        /// <summary>カレントインスタンスフラグ</summary>
        public string CurrentInstanceFlg { get; set; }
        /// <summary>シーケンス ID</summary>
        public string SequenceID { get; set; }
        /// <summary>カテゴリ</summary>
        public string Category { get; set; }
        /// <summary>工程コメント</summary>
        public string ProcessComment { get; set; }
        /// <summary>機械名</summary>
        public string MachineName { get; set; }
        /// <summary>工程の種類</summary>
        public string ProcessType { get; set; }
        /// <summary>工程名</summary>
        public string ProcessName { get; set; }
        /// <summary>データの種類</summary>
        public string DataType { get; set; }
        /// <summary>アセンブリセットアップ名</summary>
        public string AssySetupName { get; set; }
        /// <summary>Selsavik 種別</summary>
        public string SelsavikType { get; set; }

        #endregion

        #region 展開・形状

        /// <summary>統合展開</summary>
        public string MergedUnfold { get; set; }
        /// <summary>サイズ X</summary>
        public string SizeX { get; set; }
        /// <summary>サイズ Y</summary>
        public string SizeY { get; set; }
        /// <summary>線数</summary>
        public string LineCount { get; set; }
        /// <summary>成形（上）</summary>
        public string FormingUp { get; set; }
        /// <summary>成形（下）</summary>
        public string FormingDown { get; set; }
        /// <summary>突き出し（上）</summary>
        public string ExtUp { get; set; }
        /// <summary>突き出し（下）</summary>
        public string ExtDown { get; set; }
        /// <summary>曲げ変形回避</summary>
        public string AvoidBendDeformation { get; set; }
        /// <summary>品質</summary>
        public string Quality { get; set; }
        /// <summary>仕様</summary>
        public string Specification { get; set; }
        /// <summary>回転</summary>
        public string Rotation { get; set; }
        /// <summary>3ZT</summary>
        public string ThreeZT { get; set; }

        #endregion

        #region 材料

        /// <summary>材料サイズ X</summary>
        public string MaterialSizeX { get; set; }
        /// <summary>材料サイズ Y</summary>
        public string MaterialSizeY { get; set; }
        /// <summary>材料名</summary>
        public string MaterialName { get; set; }
        /// <summary>レーザー材料名</summary>
        public string LaserMaterialName { get; set; }
        /// <summary>材料コード</summary>
        public string MaterialCode { get; set; }

        #endregion

        #region プログラム

        /// <summary>プログラム ID</summary>
        public string ProgramID { get; set; }
        /// <summary>プログラム名</summary>
        public string ProgramName { get; set; }
        /// <summary>プログラムコメント</summary>
        public string ProgramComment { get; set; }
        /// <summary>レイアウト名</summary>
        public string LayoutName { get; set; }
        /// <summary>生成元</summary>
        public string Generator { get; set; }
        /// <summary>複数ツールセットアップか</summary>
        public string IsMultiToolSetups { get; set; }
        /// <summary>加工状態</summary>
        public bool ProcessStatus { get; set; }
        /// <summary>加工時間（秒）</summary>
        public int ProcessTimeInSeconds { get; set; }
        /// <summary>パンチ名</summary>
        public string PunchName { get; set; }
        /// <summary>ダイ名</summary>
        public string DieName { get; set; }
        /// <summary>セットアップ番号</summary>
        public int SetupNumber { get; set; }
        /// <summary>割付角度</summary>
        public string AssignmentAngle { get; set; }
        /// <summary>セットアップフラグ</summary>
        public string SetupFlg { get; set; }
        /// <summary>作成日時</summary>
        public string CreationTime { get; set; }
        /// <summary>更新日時</summary>
        public string UpdateTime { get; set; }
        /// <summary>SEM モデル更新日時（<see cref="Exporter.DATETIME_FORMAT"/> 書式）</summary>
        public string SemModelUpdateTime { get; set; }

        #endregion
    }
}
