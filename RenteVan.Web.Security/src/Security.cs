/*
 * Extension methods that turn a string into a scrambled form and back. Encryption Base64-encodes
 * the UTF-8 bytes and puts one character from a shared pool before every two Base64 characters.
 * Decryption drops the first character of every three and decodes the rest. The pool in LstTmp is
 * shared static state, drawn without replacement and refilled from SecretKey when empty. Either
 * method returns its input unchanged if an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RenteVan.Web.Security
{
    static class Security
    {
        //加密
        internal static string Encryption(this string para)
        {
            if (string.IsNullOrEmpty(para))
            {
                return string.Empty;
            }

            try
            {
                byte[] buf = System.Text.Encoding.UTF8.GetBytes(para);
                string tmpBase64 = Convert.ToBase64String(buf);
                string strCrypt = string.Empty;
                while (true)
                {
                    if (string.IsNullOrEmpty(tmpBase64))
                    {
                        break;
                    }
                    // Each 2-character chunk gets one pool character in front. For example, "ab"
                    // becomes Base64 "YWI=" and then six characters: p1 YW p2 I=, where p1 and p2
                    // are pool draws. Base64 length is a multiple of 4, so a chunk never runs
                    // short.
                    strCrypt += GetRandomChar() + tmpBase64.Substring(0, 2);
                    tmpBase64 = tmpBase64.Substring(2);
                }

                return strCrypt;
            }
            catch
            {
                return para;
            }
        }

        //解密
        internal static string Decryption(this string para)
        {
            if (string.IsNullOrEmpty(para))
            {
                return string.Empty;
            }

            // Kept because the loop consumes para, and the fallback return needs the input as it
            // arrived.
            string original = para;
            try
            {
                string tmpbase64 = string.Empty;

                while (true)
                {
                    if (string.IsNullOrEmpty(para))
                    {
                        break;
                    }
                    // Takes the second and third character of each 3-character group. Input whose
                    // length is not a multiple of 3 makes Substring throw, and so does invalid
                    // Base64; both land in the catch.
                    tmpbase64 += para.Substring(1, 2);
                    para = para.Substring(3);
                }

                byte[] buf = Convert.FromBase64String(tmpbase64);
                tmpbase64 = Encoding.UTF8.GetString(buf);
                return tmpbase64;
            }
            catch
            {
                return original;
            }
        }

        /// <summary>
        /// Pool of characters not yet drawn. It is shared across calls, so one encryption continues
        /// the draw cycle of the previous one.
        /// </summary>
        static List<char> LstTmp { get; set; }
        static readonly char[] SecretKey = new char[]{
            'K','E','Y','_','P','L','A','C','E','H','O','L','D','E','R'};

        static char GetRandomChar()
        {
            try
            {
                // Refills with a fresh copy of SecretKey once every entry has been drawn, so no
                // pool entry is drawn twice within a cycle.
                if (LstTmp == null || LstTmp.Count == 0)
                {
                    LstTmp = SecretKey.ToList();
                }
                Random random = new Random();
                int index = random.Next(0, LstTmp.Count);

                char charTmp = LstTmp[index];
                LstTmp.RemoveAt(index);

                return charTmp;
            }
            catch
            {
                return SecretKey[0];
            }
        }
    }
}
