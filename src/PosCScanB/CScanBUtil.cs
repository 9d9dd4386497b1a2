/*
 * Static helpers for scan-to-pay messages, built on PayBase. Signing and checking share one
 * routine: CheckSign recomputes the MD5 text with MakeSign and compares it to the message's own
 * sign. Requests go out as JSON through PayBase.GetResponse, and bill numbers combine a source id,
 * the current time and random digits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 二维码支付工具：签名、验签、提交
    /// </summary>
    public class CScanBUtil : PayBase
    {
        /// <summary>
        /// 签名：非空参数（不含sign）按名排序 key=value&amp;... 后接 appKey，取 MD5 大写
        /// </summary>
        public static string MakeSign(Dictionary<string, string> fields, string appKey, string charset)
        {
            // Drops sign and every empty value, then sorts by ordinal name, so uppercase comes
            // before lowercase; {b:"2", a:"1", c:"", sign:"x"} gives "a=1&b=2".
            string text = string.Join("&", fields.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value))
                .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
            // Encoding.GetEncoding throws for an unknown charset name.
            byte[] hash = MD5.Create().ComputeHash(Encoding.GetEncoding(charset).GetBytes(text + appKey));
            // BitConverter gives uppercase pairs joined by dashes, so removing the dashes leaves
            // 32 uppercase hex characters.
            return BitConverter.ToString(hash).Replace("-", "");
        }

        /// <summary>
        /// 验签
        /// </summary>
        public static bool CheckSign(Dictionary<string, string> fields, string appKey, string charset)
        {
            string sign;
            // A missing sign returns false without hashing, and the comparison is case-sensitive,
            // so a lowercase sign fails.
            return fields.TryGetValue("sign", out sign) && sign == MakeSign(fields, appKey, charset);
        }

        /// <summary>
        /// POST json，返回应答
        /// </summary>
        public static string CreateHttpPostRequest(string json, string url)
        {
            // Both the response and the reader are disposed once the body has been read; a failing
            // status throws from GetResponse.
            using (HttpWebResponse response = GetResponse(url, json, "application/json", Encoding.UTF8))
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// 生成单号：来源编号 + 时间 + 7位随机数
        /// </summary>
        public static string CreateBillNo(string msgSrcId)
        {
            // The length is the source id plus 17 time digits plus 7 random digits, e.g. "AB"
            // gives 26 characters.
            return msgSrcId + DateTime.Now.ToString("yyyyMMddHHmmssfff") + GetRandom(7, true);
        }
    }
}
