using System;

namespace Fenvilin.VSDD.Archivers
{
    /// <summary>
    /// 部品エクスポートデータのアーカイブ（ZIP）を読むためのインターフェイスです。
    /// アーカイブ内のファイルは "/" で始まる相対 URI（エスケープされた文字列）で表します。
    /// </summary>
    public interface IvSDDArchiver : IDisposable
    {
        /// <summary>
        /// アーカイブ内のファイルの URI の一覧を返します。
        /// </summary>
        /// <returns>"/フォルダ/ファイル" 形式の相対 URI の配列</returns>
        Uri[] GetUris();

        /// <summary>
        /// アーカイブ内のファイルを指定したパスへ取り出します。フォルダがなければ作ります。
        /// </summary>
        /// <param name="uri">取り出すファイルの URI（<see cref="Uri.OriginalString"/>）</param>
        /// <param name="filePath">取り出し先のファイルパス</param>
        void ExtractTo(string uri, string filePath);
    }
}
