/*
 * Encrypts and decrypts byte data with AES through one private Transform, using the Aes defaults
 * of CBC with PKCS7 padding. It handles strings (UTF-8 text as Base64), whole files, or files
 * decrypted into memory. CreateKeyIv builds a key for a file by hashing its content with SHA-256
 * and draws a random 16-byte IV. EncodeKeyIv and DecodeKeyIv pack that pair into one 48-byte array
 * and split it again. Only DecryptFile catches errors; the other methods let reading, Base64 or
 * padding failures reach the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// 暗号化ユーティリティ(AES-256、CBC)
    /// </summary>
    public static class RAngUtil
    {
        /// <summary>
        /// Sizes in bytes: 32 selects AES-256, and 16 is the AES block size that the IV must match;
        /// DecodeKeyIv accepts only their sum, 48.
        /// </summary>
        private const int KEY_SIZE = 32;
        private const int IV_SIZE = 16;

        /// <summary>
        /// 標準の暗号キー
        /// </summary>
        public static readonly byte[] StandardKey = {
            0x3D, 0x1D, 0x6F, 0x1E, 0x75, 0x60, 0x3B, 0x69, 0x56, 0x4C, 0x08, 0x7F, 0x6C, 0x04, 0x25, 0x4E,
            0x28, 0xA0, 0x33, 0xFC, 0x72, 0x11, 0xBF, 0x45, 0x9E, 0x09, 0x66, 0x99, 0x65, 0xB7, 0x7D, 0xF5 };

        /// <summary>
        /// 標準の初期化ベクタ
        /// </summary>
        public static readonly byte[] StandardIV = {
            0x7E, 0x12, 0xC5, 0x39, 0xA0, 0x4B, 0xF6, 0x88, 0x2D, 0x91, 0x5C, 0xE7, 0x03, 0xBA, 0x6F, 0x14 };

        /// <summary>
        /// 文字列を暗号化して Base64 文字列で返します。
        /// </summary>
        public static string EncryptString(string szPlain, byte[] arKey, byte[] arIv)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(szPlain), arKey, arIv, true));
        }

        /// <summary>
        /// EncryptString で暗号化した文字列を復号化します。
        /// </summary>
        public static string DecryptString(string szEncrypt, byte[] arKey, byte[] arIv)
        {
            // A wrong key or IV, or altered data, usually surfaces as a CryptographicException
            // from the padding check; text that is not Base64 throws a FormatException first.
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(szEncrypt), arKey, arIv, false));
        }

        /// <summary>
        /// ファイルを暗号化して出力します。入力と出力は同じファイルでもかまいません。
        /// </summary>
        public static void CreateEncryptFile(string szInFile, string szOutFile, byte[] arKey, byte[] arIv)
        {
            // Reading the whole input before writing anything is what lets the output path equal
            // the input path.
            File.WriteAllBytes(szOutFile, Transform(File.ReadAllBytes(szInFile), arKey, arIv, true));
        }

        /// <summary>
        /// 暗号化されたファイルを復号化して出力します。
        /// </summary>
        public static void CreateDecryptFile(string szInFile, string szOutFile, byte[] arKey, byte[] arIv)
        {
            File.WriteAllBytes(szOutFile, Transform(File.ReadAllBytes(szInFile), arKey, arIv, false));
        }

        /// <summary>
        /// 暗号化されたファイルを復号化してメモリに返します。復号化できなければ null を返します。
        /// </summary>
        public static MemoryStream DecryptFile(string szInFile, byte[] arKey, byte[] arIv)
        {
            try
            {
                // Any failure here, such as a missing file, a wrong key or IV length, or bad
                // padding, becomes null with the message sent to debug output, so callers test for
                // null rather than catch.
                return new MemoryStream(Transform(File.ReadAllBytes(szInFile), arKey, arIv, false));
            }
            catch (Exception ex)
            {
                Debug.OutputDebugString("DecryptFile {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// メモリの内容全体のハッシュ値(SHA-256)を返します。
        /// </summary>
        public static byte[] GetHashValueFromMemory(MemoryStream msData)
        {
            // Rewinds first so the hash covers the whole stream whatever the caller's position;
            // the stream is left at its end afterwards.
            msData.Position = 0;
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(msData);
            }
        }

        /// <summary>
        /// ファイルの暗号キーと IV を作ります。キーはファイル内容のハッシュ値です。
        /// </summary>
        public static void CreateKeyIv(string szFile, out byte[] arKey, out byte[] arIv)
        {
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(szFile)))
            {
                // SHA-256 yields exactly 32 bytes, matching KEY_SIZE, so the hash serves directly
                // as an AES-256 key.
                arKey = GetHashValueFromMemory(ms);
            }
            // The IV is random, so two calls for the same file give the same key but different
            // IVs; the IV must be kept, for example through EncodeKeyIv, to decrypt later.
            arIv = new byte[IV_SIZE];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(arIv);
            }
        }

        /// <summary>
        /// キーと IV を１つの配列にまとめます。
        /// </summary>
        public static byte[] EncodeKeyIv(byte[] arKey, byte[] arIv)
        {
            // Key bytes come first and IV bytes follow; with a 32-byte key and a 16-byte IV, the
            // IV starts at offset 32.
            byte[] arResult = new byte[arKey.Length + arIv.Length];
            Buffer.BlockCopy(arKey, 0, arResult, 0, arKey.Length);
            Buffer.BlockCopy(arIv, 0, arResult, arKey.Length, arIv.Length);
            return arResult;
        }

        /// <summary>
        /// EncodeKeyIv でまとめた配列をキーと IV に戻します。長さが違えば両方 null です。
        /// </summary>
        public static void DecodeKeyIv(byte[] arKeyIv, out byte[] arKey, out byte[] arIv)
        {
            arKey = null;
            arIv = null;
            // Any other length, such as 47 or 64, leaves both outputs null; a null array throws
            // here on Length.
            if (arKeyIv.Length != KEY_SIZE + IV_SIZE)
                return;
            arKey = new byte[KEY_SIZE];
            arIv = new byte[IV_SIZE];
            Buffer.BlockCopy(arKeyIv, 0, arKey, 0, KEY_SIZE);
            Buffer.BlockCopy(arKeyIv, KEY_SIZE, arIv, 0, IV_SIZE);
        }

        private static byte[] Transform(byte[] arData, byte[] arKey, byte[] arIv, bool bEncrypt)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform ct = bEncrypt ? aes.CreateEncryptor(arKey, arIv) : aes.CreateDecryptor(arKey, arIv))
            {
                // Processes the whole buffer in one call; on decryption, the padding is checked
                // and removed here, which is where a mismatched key is usually detected.
                return ct.TransformFinalBlock(arData, 0, arData.Length);
            }
        }
    }
}
