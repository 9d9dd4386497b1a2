// Replaces UnionPayLib, the card network's certificate SDK (no registry serves it): only the members
// PaymentLib calls. Signs the sorted key=value text with the merchant PFX (SHA256withRSA), checks
// answers with the bank certificate named by certId, builds the auto-submit form and posts requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace UnionPayLib
{
    /// <summary>
    /// 证书工具
    /// </summary>
    public class CertUtil
    {
        /// <summary>
        /// 签名证书ID（证书序列号）
        /// </summary>
        public static string GetSignCertId(string certPath, string certPwd)
        {
            AsymmetricKeyParameter key;
            return ReadPfx(certPath, certPwd, out key).SerialNumber.ToString();
        }

        internal static X509Certificate ReadPfx(string certPath, string certPwd, out AsymmetricKeyParameter key)
        {
            using (FileStream fs = File.OpenRead(certPath))
            {
                Pkcs12Store store = new Pkcs12Store(fs, (certPwd ?? "").ToCharArray());
                string alias = store.Aliases.Cast<string>().First(store.IsKeyEntry);
                key = store.GetKey(alias).Key;
                return store.GetCertificate(alias).Certificate;
            }
        }
    }

    /// <summary>
    /// 报文工具：签名、验签、表单、解析
    /// </summary>
    public class SDKUtil
    {
        /// <summary>
        /// 签名：按键排序的 key=value 串，签名写入 signature
        /// </summary>
        public static void Sign(Dictionary<string, string> data, string certPath, string certPwd, Encoding encoding)
        {
            AsymmetricKeyParameter key;
            CertUtil.ReadPfx(certPath, certPwd, out key);
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, key);
            byte[] text = encoding.GetBytes(SignText(data));
            signer.BlockUpdate(text, 0, text.Length);
            data["signature"] = Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// 验签：用目录中序列号等于 certId 的证书
        /// </summary>
        public static bool Validate(Dictionary<string, string> data, string validateCertDir, Encoding encoding)
        {
            string certId, signature;
            if (!data.TryGetValue("certId", out certId) || !data.TryGetValue("signature", out signature)) return false;
            foreach (string file in Directory.GetFiles(validateCertDir, "*.cer"))
            {
                X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(file));
                if (cert == null || cert.SerialNumber.ToString() != certId) continue;
                ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
                signer.Init(false, cert.GetPublicKey());
                byte[] text = encoding.GetBytes(SignText(data));
                signer.BlockUpdate(text, 0, text.Length);
                try { return signer.VerifySignature(Convert.FromBase64String(signature)); }
                catch (FormatException) { return false; }
            }
            return false;
        }

        static string SignText(Dictionary<string, string> data)
        {
            return string.Join("&", data.Where(p => p.Key != "signature").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>
        /// 自动提交的表单
        /// </summary>
        public static string CreateAutoSubmitForm(string url, Dictionary<string, string> data, Encoding encoding)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + encoding.WebName + "\"/></head>");
            html.Append("<body onload=\"document.forms[0].submit();\"><form id=\"pay_form\" action=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" method=\"post\">");
            foreach (KeyValuePair<string, string> p in data)
            {
                html.Append("<input type=\"hidden\" name=\"" + HttpUtility.HtmlAttributeEncode(p.Key) + "\" value=\"" + HttpUtility.HtmlAttributeEncode(p.Value) + "\"/>");
            }
            html.Append("</form></body></html>");
            return html.ToString();
        }

        /// <summary>
        /// key=value&amp;... 转为字典，{...} 中的值整体保留
        /// </summary>
        public static Dictionary<string, string> CoverstringToDictionary(string text)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            int i = 0;
            while (!string.IsNullOrEmpty(text) && i < text.Length)
            {
                int eq = text.IndexOf('=', i);
                if (eq < 0) break;
                int end = eq + 1, depth = 0;
                for (; end < text.Length && (depth > 0 || text[end] != '&'); end++)
                {
                    if (text[end] == '{') depth++;
                    else if (text[end] == '}') depth--;
                }
                data[text.Substring(i, eq - i)] = text.Substring(eq + 1, end - eq - 1);
                i = end + 1;
            }
            return data;
        }
    }

    /// <summary>
    /// 后台请求：POST 表单，应答正文在 Result
    /// </summary>
    public class HttpClient
    {
        private string _url;
        private string _result;

        public HttpClient(string url)
        {
            _url = url;
        }

        /// <summary>
        /// 应答正文
        /// </summary>
        public string Result
        {
            get { return _result; }
        }

        /// <summary>
        /// 发送，返回 HTTP 状态码
        /// </summary>
        public int Send(Dictionary<string, string> data, Encoding encoding)
        {
            string body = string.Join("&", data.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value ?? "", encoding)));
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(_url);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded;charset=" + encoding.WebName;
            byte[] bytes = encoding.GetBytes(body);
            using (Stream s = req.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e)
            {
                resp = e.Response as HttpWebResponse;
                if (resp == null) { _result = e.Message; return 0; }
            }
            using (resp)
            using (StreamReader r = new StreamReader(resp.GetResponseStream(), encoding))
            {
                _result = r.ReadToEnd();
                return (int)resp.StatusCode;
            }
        }
    }
}
