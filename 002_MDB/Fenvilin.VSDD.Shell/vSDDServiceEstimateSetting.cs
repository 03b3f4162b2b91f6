using System;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// 見積情報CSV出力のサービス設定
    /// </summary>
    [Serializable]
    public class vSDDServiceEstimateSetting
    {
        #region 列挙

        /// <summary>CSVの出力タイプ</summary>
        public enum CsvOutputType
        {
            /// <summary>単一ファイルに追記</summary>
            SINGLE = 0,
            /// <summary>パーツ単位のファイル</summary>
            PER_PART = 1,
        }

        /// <summary>CSVに出力するユーザー名の取得元</summary>
        public enum CsvOutputUserNameSource
        {
            /// <summary>出力しない</summary>
            NONE = 0,
            /// <summary>登録者</summary>
            AUTHOR = 1,
            /// <summary>設定した固定名</summary>
            FIXED = 2,
        }

        #endregion

        #region プロパティ

        /// <summary>見積CSVを出力するか</summary>
        public bool VsddViewerEstimateCsvEnable { get; set; }

        /// <summary>出力タイプ</summary>
        public CsvOutputType VsddViewerEstimateCsvOutputType { get; set; }

        /// <summary>単一ファイルの場合のフォルダパス</summary>
        public string VsddViewerEstimateCsvTypeFileFolderPath { get; set; } = string.Empty;

        /// <summary>単一ファイルの場合のファイル名</summary>
        public string VsddViewerEstimateCsvTypeFileFileName { get; set; } = string.Empty;

        /// <summary>パーツ単位の場合のフォルダパス</summary>
        public string VsddViewerEstimateCsvTypePartFolderPath { get; set; } = string.Empty;

        /// <summary>浮動小数点データの出力形式</summary>
        public string VsddViewerEstimateCsvFloatFormat { get; set; } = "0.00000";

        /// <summary>カンマを含む文字列をダブルクォーテーションで囲むか</summary>
        public bool VsddViewerEstimateCsvAddDoublQuate { get; set; } = true;

        /// <summary>パーツの2D/3D画像を出力するか</summary>
        public bool VsddViewerExport2D3DImage { get; set; }

        /// <summary>出力ユーザー名の取得元(<see cref="CsvOutputUserNameSource"/>の値)</summary>
        public int VsddViewerEstimateCsvUserNameSource { get; set; }

        /// <summary>固定の出力ユーザー名</summary>
        public string VsddViewerEstimateCsvOutputUserName { get; set; } = string.Empty;

        /// <summary>古いレコードを自動削除するか</summary>
        public bool VsddViewerEstimateCsvAutoRemoveEnable { get; set; }

        /// <summary>自動削除する経過日数</summary>
        public int VsddViewerEstimateCsvAutoRemoveDays { get; set; }

        #endregion
    }
}
