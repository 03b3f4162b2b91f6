using System;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// サーバの使用状況（部品サーバ／パラメータサーバ）です。ビットの組み合わせで表します。
    /// </summary>
    [Flags]
    public enum ServiceType
    {
        /// <summary>指定なし</summary>
        None = 0,
        /// <summary>指定なし</summary>
        NONE = None,
        /// <summary>部品サーバ</summary>
        Components = 1,
        /// <summary>部品サーバ</summary>
        COMPONENTS = Components,
        /// <summary>パラメータサーバ</summary>
        Parameters = 2,
        /// <summary>パラメータサーバ</summary>
        PARAMETERS = Parameters,
        /// <summary>部品サーバとパラメータサーバ</summary>
        FULL = Components | Parameters,
    }
}
