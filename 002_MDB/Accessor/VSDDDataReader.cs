/*
 * Reads an IDataReader to its end and keeps the column names and all rows in memory. It then
 * offers a forward-only Read/GetValue interface over that copy. The source reader can be closed
 * right after construction, and Dispose simply drops the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Fenvilin.VSDD.CommandServer.MDB.Accessor
{
    #region VSDDDataReader

    /// <summary>
    /// 検索結果のデータリーダー
    /// 生成時にデータリーダーの結果を読み切って保持するため、読み込み中も同じ接続で別のSQLを実行できます。
    /// </summary>
    public class VSDDDataReader : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// 列名
        /// </summary>
        private readonly string[] _names;

        /// <summary>
        /// 列名から列番号への対応（大文字小文字を区別しない、同名列は先頭の列）
        /// </summary>
        private readonly Dictionary<string, int> _ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 行データ
        /// </summary>
        private readonly List<object[]> _rows = new List<object[]>();

        /// <summary>
        /// 現在の行番号
        /// </summary>
        private int _position = -1;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="reader">読み込むデータリーダー</param>
        public VSDDDataReader(IDataReader reader)
        {
            // The column names are captured before any row is read. Later, GetValue(string) relies
            // on the _ordinals map built here to turn a name into an index.
            _names = new string[reader.FieldCount];
            for (int i = 0; i < _names.Length; i++)
            {
                _names[i] = reader.GetName(i);
                // When two columns share a name, compared without regard to case, only the first
                // one is registered. A later column with the same name can then be reached only by
                // its index.
                if (!_ordinals.ContainsKey(_names[i]))
                {
                    _ordinals.Add(_names[i], i);
                }
            }
            // Each row is copied into its own new array, so rows stay independent of the reader's
            // buffers. The source reader is left open, and closing it is the caller's job.
            while (reader.Read())
            {
                object[] row = new object[_names.Length];
                reader.GetValues(row);
                _rows.Add(row);
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 列数を取得します。
        /// </summary>
        public int FieldCount { get { return _names.Length; } }

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// 次の行へ進みます。
        /// </summary>
        /// <returns>行があれば true</returns>
        public bool Read()
        {
            // The position stops at _rows.Count. After the last row, every further call keeps
            // returning false. With no rows at all, the first call moves from -1 to 0 and returns
            // false.
            if (_position < _rows.Count)
            {
                _position++;
            }
            return _position < _rows.Count;
        }

        /// <summary>
        /// 列名を取得します。
        /// </summary>
        /// <param name="i">列番号</param>
        /// <returns>列名</returns>
        public string GetName(int i)
        {
            return _names[i];
        }

        /// <summary>
        /// 現在行の値を取得します（NULL は DBNull）。
        /// </summary>
        /// <param name="i">列番号</param>
        /// <returns>値</returns>
        public object GetValue(int i)
        {
            // Throws when called before the first Read or after Read has returned false. An index
            // outside the columns lets the array access throw instead.
            if (_position < 0 || _position >= _rows.Count)
            {
                throw new InvalidOperationException("No current row.");
            }
            return _rows[_position][i];
        }

        /// <summary>
        /// 現在行の値を取得します（NULL は DBNull）。
        /// </summary>
        /// <param name="name">列名</param>
        /// <returns>値</returns>
        public object GetValue(string name)
        {
            // An unknown column name throws IndexOutOfRangeException from getOrdinal before any
            // row is read.
            return GetValue(getOrdinal(name));
        }

        /// <summary>
        /// 現在行の値を文字列で取得します。NULL の場合は空文字を返します。
        /// </summary>
        /// <param name="name">列名</param>
        /// <returns>文字列</returns>
        public string GetString(string name)
        {
            object value = GetValue(name);
            // Both DBNull and null become an empty string. Any other value is converted with
            // Convert.ToString.
            return value is DBNull || value == null ? string.Empty : Convert.ToString(value);
        }

        /// <summary>
        /// 現在行の値を 32 ビット整数で取得します。
        /// </summary>
        /// <param name="name">列名</param>
        /// <returns>値</returns>
        public int GetInt32(string name)
        {
            // Convert.ToInt32 throws InvalidCastException on DBNull, so a NULL column raises an
            // error instead of returning 0. GetInt16 behaves the same way.
            return Convert.ToInt32(GetValue(name));
        }

        /// <summary>
        /// 現在行の値を 16 ビット整数で取得します。
        /// </summary>
        /// <param name="name">列名</param>
        /// <returns>値</returns>
        public short GetInt16(string name)
        {
            return Convert.ToInt16(GetValue(name));
        }

        /// <summary>
        /// リーダーを破棄し、保持している結果を解放します。
        /// </summary>
        public void Dispose()
        {
            // After Dispose, Read returns false, because the position resets to -1 and there are
            // no rows left.
            _rows.Clear();
            _position = -1;
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 列名から列番号を取得します。
        /// </summary>
        private int getOrdinal(string name)
        {
            // The lookup ignores case, because _ordinals was created with OrdinalIgnoreCase.
            int i;
            if (!_ordinals.TryGetValue(name, out i))
            {
                throw new IndexOutOfRangeException(name);
            }
            return i;
        }

        #endregion
    }

    #endregion
}
