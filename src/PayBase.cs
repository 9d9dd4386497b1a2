/*
 * Shared plumbing for the payment classes. PayLog writes timestamped lines to
 * System.Diagnostics.Trace. PayBase gives subclasses such as MTenPay and CScanBUtil static helpers
 * for default-valued dictionary lookups, lenient integer parsing, random strings, currency codes,
 * text cleaning, reading a value out of name=value text, and form or raw POSTs over
 * HttpWebRequest. The only shared state is the BaseEncoding setting, the log instance and one
 * Random guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace PaymentLib
{
    /// <summary>
    /// 日志
    /// </summary>
    public class PayLog
    {
        void Write(string level, string title, object[] args)
        {
            StringBuilder sb = new StringBuilder();
            // Each line is the local time, the level in brackets, the title, then every argument
            // after " | ", e.g. Info("pay", "A", 5) ends with "[INFO] pay | A | 5".
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append(" [").Append(level).Append("] ").Append(title);
            foreach (object arg in args)
            {
                // A null argument appends nothing, leaving an empty slot after the separator.
                sb.Append(" | ").Append(arg);
            }
            Trace.WriteLine(sb.ToString());
        }
        /// <summary>
        /// 调试
        /// </summary>
        public void Debug(string title, params object[] args) { Write("DEBUG", title, args); }
        /// <summary>
        /// 信息
        /// </summary>
        public void Info(string title, params object[] args) { Write("INFO", title, args); }
        /// <summary>
        /// 警告
        /// </summary>
        public void Woring(string title, params object[] args) { Write("WARN", title, args); }
        /// <summary>
        /// 错误
        /// </summary>
        public void Error(string title, params object[] args) { Write("ERROR", title, args); }
    }

    /// <summary>
    /// 支付基类
    /// </summary>
    public class PayBase
    {
        /// <summary>
        /// Assigning null is allowed because the getter falls back to UTF-8.
        /// </summary>
        private static Encoding _baseEncoding = Encoding.UTF8;
        /// <summary>
        /// 日志
        /// </summary>
        protected static readonly PayLog log = new PayLog();

        /// <summary>
        /// 与银行通讯的编码，PayLib设置后各银行共用
        /// </summary>
        public static Encoding BaseEncoding
        {
            get { return _baseEncoding ?? Encoding.UTF8; }
            set { _baseEncoding = value; }
        }

        /// <summary>
        /// 取字典值，没有时返回空字符串
        /// </summary>
        public static string GetDicKey(Dictionary<string, string> dic, string key)
        {
            return GetDicKey(dic, key, "");
        }

        /// <summary>
        /// 取字典值，没有时返回默认值
        /// </summary>
        public static string GetDicKey(Dictionary<string, string> dic, string key, string defaultValue)
        {
            string value;
            // Returns the default when the dictionary is null, the key is absent or the stored
            // value is null; an empty stored string is returned as it is.
            if (dic != null && dic.TryGetValue(key, out value) && value != null)
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// 转为整数，失败时为0
        /// </summary>
        public static int GetInt(string value)
        {
            int i;
            // TryParse leaves i at 0 on failure, so null, "", "12.5" and values beyond the int
            // range all give 0.
            int.TryParse(value, out i);
            return i;
        }

        private static readonly Random random = new Random();
        /// <summary>
        /// 随机字符串
        /// </summary>
        /// <param name="length">长度</param>
        /// <param name="isNumber">是否只用数字</param>
        public static string GetRandom(int length, bool isNumber)
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            // The first ten characters are the digits, so a range of 10 picks digits only.
            int range = isNumber ? 10 : chars.Length;
            StringBuilder sb = new StringBuilder(length);
            // Random is not thread-safe, so all callers share it under this lock; a negative
            // length makes the StringBuilder constructor throw.
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    sb.Append(chars[random.Next(range)]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 币种代码：美元840，港币344，其余156（人民币）
        /// </summary>
        protected static string CuryId(CurrencyType type)
        {
            // Any type other than USD and GANGB, including the enum's zero value, gets the RMB
            // code.
            return type == CurrencyType.USD ? "840" : type == CurrencyType.GANGB ? "344" : "156";
        }

        /// <summary>
        /// 去掉商品名称中表单和报文不能带的字符
        /// </summary>
        public static string FixString(string str)
        {
            if (str == null) return null;
            // Removes CR, LF, tab, both quote marks, angle brackets and ampersand, then trims,
            // e.g. "  A&B\n" becomes "AB".
            return Regex.Replace(str, "[\\r\\n\\t'\"<>&]", "").Trim();
        }

        /// <summary>
        /// 从 name=value&amp;... 形式的文本中取出 name 的值，没有时返回空字符串
        /// </summary>
        public static string GetTransIdValue(string text, string name)
        {
            if (string.IsNullOrEmpty(text)) return "";
            // The name must start the text or follow "?" or "&", and it is regex-escaped, so in
            // "a=1&trans_id=99" the name trans_id gives "99" but "xtrans_id=5" does not match; the
            // value is not URL-decoded.
            Match m = Regex.Match(text, "(?:^|[?&])" + Regex.Escape(name) + "=([^&]*)");
            return m.Success ? m.Groups[1].Value : "";
        }

        /// <summary>
        /// POST表单数据
        /// </summary>
        public static HttpWebResponse GetResponse(string url, string data, Encoding encoding)
        {
            return GetResponse(url, data, "application/x-www-form-urlencoded", encoding);
        }

        /// <summary>
        /// POST数据
        /// </summary>
        public static HttpWebResponse GetResponse(string url, string data, string contentType, Encoding encoding)
        {
            // A null body is sent as an empty POST.
            byte[] bytes = encoding.GetBytes(data ?? "");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            // ContentLength is the encoded byte count, not the character count, e.g. two Chinese
            // characters are 6 bytes in UTF-8.
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            // The caller owns the response and must dispose it; HttpWebRequest throws WebException
            // for error status codes, so this returns only on success.
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
