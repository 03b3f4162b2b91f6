using System;

namespace Fenvilin.VSDD.Components.Persistences
{
    /// <summary>
    /// 要素を指すキー (ID + パス)。
    /// </summary>
    [Serializable]
    public class EntityKey : IEntityKey
    {
        #region コンストラクタ

        /// <summary>
        /// ID とパスを指定してキーを作成する。
        /// </summary>
        public EntityKey(string handle, string path)
        {
            this.Handle = handle;
            this.Path = path;
        }

        #endregion

        #region プロパティ

        /// <summary>要素のID</summary>
        public string Handle { get; set; }

        /// <summary>要素のパス</summary>
        public string Path { get; set; }

        /// <summary>
        /// ID もパスも持たない新しいキー。呼び出し先で値が設定されるため、毎回新しいインスタンスを返す。
        /// </summary>
        public static EntityKey Empty
        {
            get { return new EntityKey(null, null); }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// キーを作成できる値かどうかを確認する。ID もパスも null の場合は例外とする。
        /// </summary>
        /// <exception cref="ArgumentException">ID とパスがどちらも null の場合</exception>
        public static void CheckKey(string handle, string path)
        {
            if (handle == null && path == null)
            {
                throw new ArgumentException("key not specified (handle and path are null).");
            }
        }

        /// <summary>
        /// キーが null、または ID とパスがどちらも空かどうかを返す。
        /// </summary>
        public static bool isNullOrEmpty(IEntityKey key)
        {
            return key == null || (string.IsNullOrEmpty(key.Handle) && string.IsNullOrEmpty(key.Path));
        }

        /// <summary>
        /// 「パス (ID)」の形式で返す。
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Path, this.Handle);
        }

        #endregion
    }
}
