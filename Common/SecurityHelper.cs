/*
 * Encrypts and decrypts locally stored passwords with AES, using a key and IV derived once from
 * fixed strings, and carries the ciphertext as Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 加密帮助（本地保存的密码）
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, which selects AES-256; MD5 yields the 16 bytes an AES IV needs.
        /// </summary>
        private static readonly byte[] Key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes("VALNOTRA.AutoBid.Key"));
        private static readonly byte[] IV = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes("VALNOTRA.AutoBid.IV"));

        /// <summary>
        /// 加密，返回Base64文本
        /// </summary>
        public static string EncryptVALNOTRA(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                // Null is treated as empty, so it encrypts to one padded block and decrypts back
                // to an empty string, not null.
                byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 解密EncryptVALNOTRA的结果
        /// </summary>
        public static string DecryptVALNOTRA(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                // Input not produced by EncryptVALNOTRA fails here as invalid Base64, or in
                // TransformFinalBlock on bad padding.
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
