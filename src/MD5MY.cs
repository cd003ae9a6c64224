/*
 * Turns a stored Endtime text back into plain text. The text is Base64 of TripleDES ciphertext,
 * and the key is derived from Key rather than used directly.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace talverex
{
    /// <summary>
    /// 解密存储的日期（Endtime）。
    /// </summary>
    class MD5MY
    {
        private const string Key = "talverex.LYY_USERQX";

        /// <summary>
        /// Base64 → TripleDES（ECB，PKCS7，密钥为 Key 的 MD5）→ UTF-8 文本。无效输入会抛出异常。
        /// </summary>
        public static string Decode(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (MD5 md5 = MD5.Create())
            using (TripleDES des = TripleDES.Create())
            {
                // MD5 gives 16 bytes, a length TripleDES accepts as a two-part key. So the same
                // Key always yields the same cipher key.
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(Key));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = des.CreateDecryptor())
                {
                    // TransformFinalBlock removes the PKCS7 padding. A wrong key or damaged data
                    // gives a CryptographicException instead of text.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }
    }
}
