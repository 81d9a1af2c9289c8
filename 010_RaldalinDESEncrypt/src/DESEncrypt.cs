/*
 * Turns text into uppercase hex ciphertext and back with DES in CBC mode and PKCS7 padding. Both
 * directions get their algorithm from CreateDES, which uses the same 8 bytes from the key text as
 * both key and IV, so text decrypts only with a key whose first 8 bytes match. The one-argument
 * overloads use DefaultKey.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Raldalin.DESEncrypt
{
    /// <summary>
    /// DES（CBC）加密解密：密钥和向量取密钥文本（UTF-8）的前 8 个字节，不足补 0；密文为大写十六进制
    /// </summary>
    public class DESEncrypt
    {
        /// <summary>
        /// 不给密钥时用的默认密钥（站点登录 Cookie 用）
        /// </summary>
        private const string DefaultKey = "Raldalin";

        /// <summary>
        /// 用默认密钥加密
        /// </summary>
        public static string Encrypt(string text)
        {
            return Encrypt(text, DefaultKey);
        }

        /// <summary>
        /// 用默认密钥解密
        /// </summary>
        public static string Decrypt(string text)
        {
            return Decrypt(text, DefaultKey);
        }

        /// <summary>
        /// 加密，返回大写十六进制密文
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            using (DES des = CreateDES(key))
            using (ICryptoTransform encryptor = des.CreateEncryptor())
            {
                // Null encrypts like an empty string. PKCS7 always adds padding, so empty text
                // gives one 8-byte block (16 hex characters), and 10 bytes of text give 16 bytes
                // (32 characters).
                byte[] input = Encoding.UTF8.GetBytes(text ?? string.Empty);
                byte[] output = encryptor.TransformFinalBlock(input, 0, input.Length);
                StringBuilder hex = new StringBuilder(output.Length * 2);
                foreach (byte b in output) hex.AppendFormat("{0:X2}", b);
                return hex.ToString();
            }
        }

        /// <summary>
        /// 解密十六进制密文；空文本得空字符串，密文或密钥不对时抛出异常
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // Odd length fails here; a pair that is not hex fails in Convert.ToByte, and a wrong
            // key usually fails on the padding check in TransformFinalBlock.
            if (text.Length % 2 != 0) throw new FormatException("密文不是十六进制文本");
            byte[] input = new byte[text.Length / 2];
            for (int i = 0; i < input.Length; i++) input[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            using (DES des = CreateDES(key))
            using (ICryptoTransform decryptor = des.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        private static DES CreateDES(string key)
        {
            byte[] keyBytes = new byte[8];
            byte[] source = Encoding.UTF8.GetBytes(key ?? string.Empty);
            // Bytes beyond the eighth are dropped and a shorter key is padded with zeros, so "abc"
            // gives 61 62 63 00 00 00 00 00.
            Array.Copy(source, keyBytes, Math.Min(source.Length, 8));
            DES des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            des.Key = keyBytes;
            des.IV = keyBytes;
            return des;
        }
    }
}
