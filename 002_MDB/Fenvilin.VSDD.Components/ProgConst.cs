namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// プログラム共通の定数です。
    /// </summary>
    public static class ProgConst
    {
        /// <summary>
        /// 同名チェック（ユニーク制約）設定の値です。
        /// </summary>
        public enum DUPLICATED_NAME_CHECK
        {
            /// <summary>同名チェックを行う（ユニーク制約設定マスタの値 1）</summary>
            OK = 1,
        }
    }
}
