namespace Fenvilin.VSDD.Components.ProcessInformation
{
    /// <summary>
    /// PI－プログラム単位検索（PICPSearch）で取得する情報の区分です（クライアントからは int で渡されます）。
    /// 同じ値に版ごとに異なる名前が付いているため、各名前を別名として定義します。
    /// </summary>
    public enum PICPFlg
    {
        /// <summary>0：コンポーネント情報のみ（図書種類条件の変換も行わない）</summary>
        None = 0,
        /// <summary><see cref="None"/> の別名</summary>
        x_ALL = None,
        /// <summary><see cref="None"/> の別名</summary>
        CHECKCLASS_NONE = None,

        /// <summary>1：コンポーネントと部品図情報</summary>
        CompAndDocument = 1,
        /// <summary><see cref="CompAndDocument"/> の別名</summary>
        x_COMPDOC = CompAndDocument,

        /// <summary>2：コンポーネントとプロセス情報（プロセスは INNER JOIN）</summary>
        CompAndProcInstance = 2,
        /// <summary><see cref="CompAndProcInstance"/> の別名</summary>
        x_PROCESSINST = CompAndProcInstance,

        /// <summary>3：コンポーネント、プロセス情報とプログラム図情報</summary>
        CompProcInstAndDoc = 3,
        /// <summary><see cref="CompProcInstAndDoc"/> の別名</summary>
        SHOWALL_CP_PROG = CompProcInstAndDoc,

        /// <summary>4：コンポーネント、プロセス情報とプログラム図情報</summary>
        CompAndProcInstAndDoc = 4,
        /// <summary><see cref="CompAndProcInstAndDoc"/> の別名</summary>
        x_PROGDOC = CompAndProcInstAndDoc,

        /// <summary>5：SPC 用の全プロセス情報（プロセスは LEFT JOIN）</summary>
        FullProcInfoForSPC = 5,
        /// <summary><see cref="FullProcInfoForSPC"/> の別名</summary>
        FOR_PROCESSINST = FullProcInfoForSPC,

        /// <summary>6：曲げ用の全プロセス情報（プロセスは INNER JOIN）</summary>
        FullProcInfoForBend = 6,
        /// <summary><see cref="FullProcInfoForBend"/> の別名</summary>
        FOR_TOOLSET = FullProcInfoForBend,
    }
}
