// Replacement for UPOPSDK, the card network's merchant SDK (UPOP) that src/Union/UnionPay.cs calls; no
// registry serves it. Only the members UnionPay.cs calls: builds the fields from the loaded configuration,
// signs them with signMethod and securityKey, posts them, and checks the signature of the key=value reply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using UPOPSDK.Util;

namespace UPOPSDK.Util
{
    /// <summary>
    /// 字符串字典
    /// </summary>
    [Serializable]
    public class StrDictSerializable : Dictionary<string, string>
    {
    }
}

namespace UPOPSDK
{
    /// <summary>
    /// 配置与报文签名
    /// </summary>
    public static class UPOPSrv
    {
        /// <summary>
        /// 配置
        /// </summary>
        public class ConfigInf
        {
            public string frontPayURL;
            public string backPayURL;
            public string queryURL;
            public string securityKey;
            public string signMethod;
            /// <summary>
            /// 预设字段(版本、商户号...)
            /// </summary>
            public StrDictSerializable payParamsPredef;
            public string[] payParams;
            public string[] payParamsNotEmpty;
            public string[] queryParams;
            /// <summary>
            /// 放入merReserved的字段
            /// </summary>
            public string[] merReservedParams;
        }

        internal static ConfigInf Conf;

        public static void LoadConf(ConfigInf conf)
        {
            Conf = conf;
        }

        internal static Encoding Charset
        {
            get
            {
                string charset;
                return Conf.payParamsPredef.TryGetValue("charset", out charset) && !string.IsNullOrEmpty(charset) ? Encoding.GetEncoding(charset) : Encoding.UTF8;
            }
        }

        /// <summary>
        /// 签名: 除signature、signMethod外的字段按名排序，name=value用&amp;连接，再接&amp;与密钥，取摘要的十六进制
        /// </summary>
        internal static string Sign(IDictionary<string, string> fields)
        {
            string text = string.Join("&", fields.Where(f => f.Key != "signature" && f.Key != "signMethod")
                .OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value)) + "&" + Conf.securityKey;
            using (HashAlgorithm hash = HashAlgorithm.Create(Conf.signMethod))
            {
                return string.Concat(hash.ComputeHash(Charset.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// 报文: names中的字段(给定值、预设值或空)，merReservedParams字段并入merReserved，required不能为空，加签名
        /// </summary>
        internal static Dictionary<string, string> Build(Dictionary<string, string> given, string[] names, string[] required)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string name in names)
            {
                string value;
                if (!given.TryGetValue(name, out value) || value == null) Conf.payParamsPredef.TryGetValue(name, out value);
                fields[name] = value ?? "";
            }
            string[] reserved = Conf.merReservedParams.Where(n => given.ContainsKey(n) && !string.IsNullOrEmpty(given[n])).Select(n => n + "=" + given[n]).ToArray();
            if (reserved.Length > 0) fields["merReserved"] = "{" + string.Join("&", reserved) + "}";
            foreach (string name in required ?? new string[0])
            {
                if (fields[name] == "") throw new ArgumentException("UPOP: " + name + " is required", name);
            }
            fields["signMethod"] = Conf.signMethod;
            fields["signature"] = Sign(fields);
            return fields;
        }

        internal static SrvResponse Post(string url, Dictionary<string, string> fields)
        {
            Encoding enc = Charset;
            string body = string.Join("&", fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value, enc)));
            using (WebClient client = new WebClient { Encoding = enc })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded; charset=" + enc.WebName;
                return new SrvResponse(client.UploadString(url, body));
            }
        }
    }

    /// <summary>
    /// 前台支付: 提交到frontPayURL的表单
    /// </summary>
    public class FrontPaySrv
    {
        private Dictionary<string, string> fields;

        public FrontPaySrv(Dictionary<string, string> oriParams)
        {
            fields = UPOPSrv.Build(oriParams, UPOPSrv.Conf.payParams, UPOPSrv.Conf.payParamsNotEmpty);
        }

        /// <summary>
        /// 自动提交的表单
        /// </summary>
        public string CreateHtml()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<form id=\"upop_pay\" action=\"{0}\" method=\"post\">", HttpUtility.HtmlAttributeEncode(UPOPSrv.Conf.frontPayURL));
            foreach (KeyValuePair<string, string> f in fields)
            {
                sb.AppendFormat("<input type=\"hidden\" name=\"{0}\" value=\"{1}\" />", f.Key, HttpUtility.HtmlAttributeEncode(f.Value));
            }
            sb.Append("</form><script>document.getElementById('upop_pay').submit();</script>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// 后台交易(消费、退货、撤销): 提交到backPayURL
    /// </summary>
    public class BackPaySrv
    {
        private Dictionary<string, string> fields;

        public BackPaySrv(Dictionary<string, string> oriParams)
        {
            fields = UPOPSrv.Build(oriParams, UPOPSrv.Conf.payParams, UPOPSrv.Conf.payParamsNotEmpty);
        }

        public SrvResponse Request()
        {
            return UPOPSrv.Post(UPOPSrv.Conf.backPayURL, fields);
        }
    }

    /// <summary>
    /// 查询: 提交到queryURL
    /// </summary>
    public class QuerySrv
    {
        private Dictionary<string, string> fields;

        public QuerySrv(Dictionary<string, string> oriParams)
        {
            fields = UPOPSrv.Build(oriParams, UPOPSrv.Conf.queryParams, null);
        }

        public SrvResponse Request()
        {
            return UPOPSrv.Post(UPOPSrv.Conf.queryURL, fields);
        }
    }

    /// <summary>
    /// 应答或通知: name=value用&amp;连接，含&amp;或=的值用{}括起；签名不符时抛出SecurityException
    /// </summary>
    public class SrvResponse
    {
        private Dictionary<string, string> _fields = new Dictionary<string, string>();

        public SrvResponse(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length && text[i] == '{') depth++;
                else if (i < text.Length && text[i] == '}') depth--;
                else if (i == text.Length || (text[i] == '&' && depth == 0))
                {
                    string part = text.Substring(start, i - start);
                    int eq = part.IndexOf('=');
                    if (eq > 0)
                    {
                        string value = part.Substring(eq + 1);
                        _fields[part.Substring(0, eq)] = value.StartsWith("{") && value.EndsWith("}") ? value.Substring(1, value.Length - 2) : value;
                    }
                    start = i + 1;
                }
            }
            if (!HasField("signature") || UPOPSrv.Sign(_fields) != _fields["signature"])
                throw new SecurityException("UPOP: signature check failed");
        }

        /// <summary>
        /// 应答码，00为成功
        /// </summary>
        public string ResponseCode
        {
            get { return HasField("respCode") ? _fields["respCode"] : null; }
        }

        public Dictionary<string, string> Fields
        {
            get { return _fields; }
        }

        public bool HasField(string name)
        {
            return _fields.ContainsKey(name);
        }
    }
}
