using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RenteVan.Mvvm
{
    public static class JsonHelper
    {
        private static byte[] Keys = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        private static string ysKeys = string.Empty;
        private static string YSKeys
        {
            get
            {
                if (!string.IsNullOrEmpty(ysKeys))
                    return ysKeys;

                foreach (byte key in Keys)
                {
                    ysKeys += (int)key;
                }

                ysKeys = ysKeys.Substring(0, 8);
                return ysKeys;
            }
        }

        public static string ToJsonString(this object obj)
        {
            try
            {
                return JsonConvert.SerializeObject(obj);
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
                return null;
            }
        }

        public static T FromJsonString<T>(this string jsonString)
        {
            try
            {
                if (string.IsNullOrEmpty(jsonString))
                {
                    return JsonConvert.DeserializeObject<T>("null");
                }
                else
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<T>(jsonString);
                    }
                    catch
                    {
                        return JsonConvert.DeserializeObject<T>("null");
                    }
                }
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
                return default(T);
            }
        }

        public static string EncryptDES(this string encryptString, string encryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return encryptString;
            }
        }

        public static string DecryptDES(this string decryptString, string decryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);

                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }

        public static string Encrypt(this object obj)
        {
            try
            {
                if (obj == null)
                    return string.Empty;

                string tmpString = ToJsonString(obj);
                tmpString = EncryptDES(tmpString, YSKeys);
                byte[] bytes = Encoding.UTF8.GetBytes(tmpString);
                tmpString = Convert.ToBase64String(bytes);

                return tmpString;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static T Decrypt<T>(this string para)
        {
            try
            {
                if (string.IsNullOrEmpty(para))
                    return FromJsonString<T>(null);

                byte[] bytes = Convert.FromBase64String(para);
                string tmpString = Encoding.UTF8.GetString(bytes);
                tmpString = DecryptDES(tmpString, YSKeys);

                return tmpString.FromJsonString<T>();
            }
            catch
            {
                return FromJsonString<T>(null);
            }
        }

        public static string GetMD5String(this string para)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = Encoding.Default.GetBytes(para);
            result = md5.ComputeHash(result);
            para = BitConverter.ToString(result).Replace("-", "");
            return para;
        }

        public static string Base64Encrypt(this string para)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(para);
                string result = Convert.ToBase64String(bytes);
                return result;
            }
            catch (Exception)
            {
                return para;
            }
        }
    }
}
