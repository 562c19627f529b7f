/*
 * Static helpers that compute MD5 or SHA-1 digests of strings, files and streams and turn digest
 * bytes into hexadecimal text; none of them keep state between calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RenteVan.Mvvm
{
    public class XmlFile
    {
        /// <summary>
        /// 获取md5
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string GetStringMD5(string param)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.Unicode is UTF-16 little-endian with two bytes per character, so this
            // digest differs from an MD5 of the same text encoded as UTF-8.
            byte[] stringInBytes = Encoding.Unicode.GetBytes(param);
            byte[] md5InBytes = md5.ComputeHash(stringInBytes);

            string result = null;
            for (int i = 0; i < md5InBytes.Length; i++)
            {
                // Format "x" writes no leading zero, so byte 0x0A adds "a" rather than "0a" and
                // the uppercased result can be shorter than 32 characters; ByteArrayToHexString
                // pads each byte instead.
                result += md5InBytes[i].ToString("x");
            }

            return result.ToUpper();
        }

        /// <summary>
        /// 给文件生成一个md5摘要.
        /// </summary>
        /// <param name="fileName">要被md5的文件名</param>
        /// <returns></returns>
        public static byte[] GetFileMd5(string fileName)
        {
            //使用md5.
            return HashFile(fileName, "md5");
        }

        /// <summary>
        /// 给文件做Hash.
        /// </summary>
        /// <param name="fileName">要计算Hash的文件名</param>
        /// <param name="algName">算法名（当前固定使用md5）</param>
        /// <returns></returns>
        public static byte[] HashFile(string fileName, string algName)
        {
            // A missing file yields a one-byte array holding zero rather than an exception or a
            // 16-byte digest.
            if (!File.Exists(fileName))
            { return new byte[1]; }

            HashAlgorithm mD5 = MD5.Create();

            byte[] fileByte = File.ReadAllBytes(fileName);

            //有BOM的文件,去掉BOM后再计算MD5
            if (fileByte.Length >= 3 && 0xEF == fileByte[0] && 0xBB == fileByte[1] && 0xBF == fileByte[2])
            {
                // Skipping the three UTF-8 BOM bytes makes a file with a BOM hash the same as the
                // same file without one.
                return mD5.ComputeHash(fileByte, 3, fileByte.Length - 3);
            }
            else
            {
                return mD5.ComputeHash(fileByte, 0, fileByte.Length);
            }
        }

        /// <summary>
        /// 给数据做Hash
        /// </summary>
        /// <param name="stream">流数据</param>
        /// <param name="algName">md5或sha1</param>
        /// <returns></returns>
        public static byte[] HashData(Stream stream, string algName)
        {
            if (algName == null)
            {
                throw new ArgumentNullException("algName 不能为 null");
            }

            HashAlgorithm alg;
            // The comparison ignores case, so "SHA1" or "Md5" are accepted; any other name throws.
            if (string.Compare(algName, "sha1", true) == 0)
            {
                alg = SHA1.Create();
            }
            else
            {
                if (string.Compare(algName, "md5", true) != 0)
                {
                    throw new System.Exception("algName 只能使用 sha1 或 md5");
                }
                alg = MD5.Create();
            }

            // Reads from the stream's current position to its end.
            return alg.ComputeHash(stream);
        }

        /// <summary>
        /// 获取byte转换16进制字符串
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(byte[] buf)
        {
            string returnStr = "";
            if (buf != null)
            {
                for (int i = 0; i < buf.Length; i++)
                {
                    // X2 pads each byte to two uppercase digits, so the result has twice as many
                    // characters as buf has bytes; a null or empty buf gives an empty string.
                    returnStr += buf[i].ToString("X2");
                }
            }
            return returnStr;
        }
    }
}
