/*
 * Hashes a string with MD5 for the wallet service's checksums and returns the digest as 32
 * uppercase hexadecimal characters.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace PaymentLib.Ten
{
    public class MD5Util
    {
        public MD5Util()
        {
        }
        public static string GetMD5(string encypStr, string charset)
        {
            string retStr;
            MD5CryptoServiceProvider m5 = new MD5CryptoServiceProvider();

            //创建md5对象
            byte[] inputBye;
            byte[] outputBye;

            //使用指定编码方式把字符串转化为字节数组，失败时使用GB2312．
            try
            {
                // An unknown charset name makes GetEncoding throw; the catch then encodes with
                // GB2312, so the name passed can change the hash.
                inputBye = System.Text.Encoding.GetEncoding(charset).GetBytes(encypStr);
            }
            catch (Exception)
            {
                inputBye = System.Text.Encoding.GetEncoding("GB2312").GetBytes(encypStr);
            }
            outputBye = m5.ComputeHash(inputBye);

            // BitConverter gives pairs such as "0A-1B-…", 47 characters for 16 bytes; removing the
            // dashes leaves 32.
            retStr = System.BitConverter.ToString(outputBye);
            retStr = retStr.Replace("-", "").ToUpper();
            return retStr;
        }
    }
}
