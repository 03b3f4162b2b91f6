/*
 * Encrypts and decrypts strings with AES using a key and IV fixed in the class, turning UTF-8 text
 * into Base64 and back. Each call creates a new Aes with its default mode and padding (CBC,
 * PKCS7). So Decrypt reverses only output made by Encrypt with the same key, IV and defaults.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Fenvilin.VSDD.Commons
{
    /// <summary>
    /// 設定値 (パスワード等) の暗号化・復号 (AES、固定鍵、Base64 文字列)。
    /// </summary>
    public static class Encryption
    {
        #region 定数

        /// <summary>
        /// The 32-character ASCII key gives 32 bytes, so AES runs with a 256-bit key; the
        /// 16-character IV matches the 16-byte AES block.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Fenvilin-vSDD-CommandServer-Key!");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("vSDD-Service-IV!");

        #endregion

        #region メソッド

        /// <summary>
        /// 文字列を暗号化し Base64 文字列で返す。空文字・null は空文字を返す。
        /// </summary>
        public static string Encrypt(string plainText)
        {
            // Null and empty both give an empty string without touching AES, and Decrypt maps them
            // back the same way.
            if (string.IsNullOrEmpty(plainText)) return string.Empty;
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = aes.CreateEncryptor(Key, IV))
            {
                // PKCS7 pads up to a whole block: a 5-byte input gives 16 bytes of ciphertext,
                // which is 24 Base64 characters.
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// <see cref="Encrypt"/> で暗号化した文字列を復号する。空文字・null は空文字を返す。
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;
            // Text that is not valid Base64 throws FormatException here, before any decryption.
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = aes.CreateDecryptor(Key, IV))
            {
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        #endregion
    }
}
