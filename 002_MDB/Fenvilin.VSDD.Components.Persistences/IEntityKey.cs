namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// 要素 (フォルダ・部品・ドキュメント) を指すキー。ID とパスのどちらか、または両方を持つ。
    /// </summary>
    public interface IEntityKey
    {
        /// <summary>要素のID (ルートフォルダは空文字)</summary>
        string Handle { get; set; }

        /// <summary>要素のパス (vSDDPath の形式)</summary>
        string Path { get; set; }
    }
}
