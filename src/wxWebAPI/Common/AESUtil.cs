using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace wxWebAPI.Common
{

    /// <summary>
    /// AESCryptoUtil  AES加解密的辅助类
    /// </summary>
    public class AESUtil
    {
        /// <summary>
        /// AES加密算法
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">向量</param>
        /// <returns>加密后的字符串</returns>
        public static string Encrypt(string str, string key, string iv)
        {
            SymmetricAlgorithm aes = Rijndael.Create();
            // Empty or null input returns null before the key and IV are applied, so a bad key is
            // not detected for empty text.
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);
            // The UTF-8 byte lengths of key and iv must be sizes Rijndael accepts (16, 24 or 32
            // bytes for the key; 16 bytes for the IV), or the setter throws.
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(toEncryptArray, 0, toEncryptArray.Length);
                    // Pads and writes the last block; reading ms before this would miss the final
                    // ciphertext block.
                    cs.FlushFinalBlock();

                    byte[] resultArray = ms.ToArray();
                    cs.Close();
                    ms.Close();
                    return Convert.ToBase64String(resultArray, 0, resultArray.Length);
                }
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="str">文件</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">向量</param>
        /// <returns>解密后的字符串</returns>
        public static string Decrypt(string str, string key, string iv)
        {
            SymmetricAlgorithm aes = Rijndael.Create();
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toDecryptArray = Convert.FromBase64String(str);
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            // Ciphertext length is an upper bound for plaintext because padding only adds bytes.
            byte[] resultArray = new byte[toDecryptArray.Length];
            int readCount = 0, read;

            using (var ms = new MemoryStream(toDecryptArray))
            {
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    // Read may return fewer bytes than asked, so it is called until the end of the
                    // plaintext; only readCount bytes are decoded, so the rest of the buffer is ignored.
                    while ((read = cs.Read(resultArray, readCount, resultArray.Length - readCount)) > 0) readCount += read;
                    cs.Close();
                    ms.Close();
                }
            }
            return System.Text.Encoding.UTF8.GetString(resultArray, 0, readCount);
        }
    }
}
