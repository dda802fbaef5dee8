/*
 * Computes an HMAC-MD5 of a UTF-8 string under a UTF-8 key and returns it as uppercase hex.
 * getHmacMd5Str encodes both strings and formats the digest, getHmacMd5Bytes runs the standard
 * HMAC construction by hand over 64-byte blocks, and md5 performs every hash step. The digest is
 * 16 bytes, so the returned string is 32 characters.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace wxWebAPI.Common
{
    /// <summary>
    /// 根据传入秘钥和字符串计算HMAC-MD5摘要
    /// </summary>
    public class HMacMD5
    {
        /// <summary>
        /// HMAC-MD5摘要
        /// </summary>
        /// <param name="key">秘钥</param>
        /// <param name="param">待摘要数据</param>
        /// <returns>摘要结果</returns>
        public static string getHmacMd5Str(string key, string param)
        {
            byte[] keyBytes = new UTF8Encoding().GetBytes(key);
            byte[] dataBytes = new UTF8Encoding().GetBytes(param);
            byte[] hmacMd5 = getHmacMd5Bytes(keyBytes, dataBytes);

            StringBuilder sb = new StringBuilder();

            foreach (byte b in hmacMd5)
            {
                // Formatting with "x" drops a leading zero, so a byte such as 0x0A yields "a" and
                // is padded to "0a"; the 0xFF mask does not change a byte, which is already
                // between 0 and 255.
                if ((0xFF & b).ToString("x").Length == 1)
                {
                    sb.Append("0").Append((0xFF & b).ToString("x"));
                }
                else
                {
                    sb.Append((0xFF & b).ToString("x"));
                }
            }

            return sb.ToString().ToUpper();
        }

        private static byte[] getHmacMd5Bytes(byte[] key, byte[] data)
        {
            // MD5 works on 64-byte blocks, so the key is brought to exactly this length before it
            // is XORed with the 0x36 inner pad and the 0x5C outer pad.
            int length = 64;
            byte[] ipad = new byte[length];
            byte[] opad = new byte[length];

            for (int i = 0; i < length; i++)
            {
                ipad[i] = 0x36;
                opad[i] = 0x5C;
            }
            byte[] actualKey = key;
            byte[] keyArr = new byte[length];

            // A key longer than one block is first replaced by its 16-byte MD5; for example, a
            // 70-byte key becomes 16 hash bytes followed by 48 zero bytes in keyArr.
            if (key.Length > length)
            {
                actualKey = md5(key);
            }
            for (int i = 0; i < actualKey.Length; i++)
            {
                keyArr[i] = actualKey[i];
            }
            // Shorter keys are right-padded with zeros; a new byte array already starts zeroed, so
            // this loop only makes the padding explicit.
            if (actualKey.Length < length)
            {
                for (int i = actualKey.Length; i < keyArr.Length; i++)
                    keyArr[i] = 0x00;
            }

            byte[] kIpadXorResult = new byte[length];

            for (int i = 0; i < length; i++)
            {
                kIpadXorResult[i] = (byte)(keyArr[i] ^ ipad[i]);
            }

            // The inner message is (key XOR ipad) followed by the data; the data offset
            // keyArr.Length equals the 64-byte block size.
            byte[] firstAppendResult = new byte[kIpadXorResult.Length + data.Length];
            for (int i = 0; i < kIpadXorResult.Length; i++) { firstAppendResult[i] = kIpadXorResult[i]; }
            for (int i = 0; i < data.Length; i++) { firstAppendResult[i + keyArr.Length] = data[i]; }

            byte[] firstHashResult = md5(firstAppendResult);

            byte[] kOpadXorResult = new byte[length];
            for (int i = 0; i < length; i++)
            {
                kOpadXorResult[i] = (byte)(keyArr[i] ^ opad[i]);
            }

            // The outer message is (key XOR opad) followed by the 16-byte inner hash, 80 bytes in
            // all, and its MD5 is the HMAC result.
            byte[] secondAppendResult = new byte[kOpadXorResult.Length + firstHashResult.Length];
            for (int i = 0; i < kOpadXorResult.Length; i++) { secondAppendResult[i] = kOpadXorResult[i]; }
            for (int i = 0; i < firstHashResult.Length; i++) { secondAppendResult[i + keyArr.Length] = firstHashResult[i]; }

            return md5(secondAppendResult);
        }

        private static byte[] md5(byte[] input)
        {
            // A fresh MD5 instance is created on each call, so no hashing state is carried between
            // the inner and outer steps.
            MD5 md5 = MD5.Create();
            byte[] result = md5.ComputeHash(input);
            return result;
        }
    }
}
