// Replacement for the Alipay open-platform SDK (Aop.Api), with only the members PaymentLib.ALiPay2 calls:
// requests signed with the merchant's RSA private key (RSA2 = SHA256withRSA, RSA = SHA1withRSA),
// answers and notifications checked with Alipay's public key; keys are PEM files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Aop.Api.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Aop.Api
{
    /// <summary>A biz_content model.</summary>
    public abstract class AopObject { }

    /// <summary>An answer: the common fields and the raw text.</summary>
    public abstract class AopResponse
    {
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() } };
        public string Code { get; set; }
        public string Msg { get; set; }
        public string SubCode { get; set; }
        public string SubMsg { get; set; }
        /// <summary>The raw answer (form, order string or JSON).</summary>
        public string Body { get; set; }
        public bool IsError { get { return !string.IsNullOrEmpty(SubCode); } }
    }

    /// <summary>A request for one API method.</summary>
    public abstract class AopRequest<T> where T : AopResponse, new()
    {
        internal string returnUrl, notifyUrl;
        internal AopObject bizModel;
        internal abstract string ApiName { get; }
        public void SetReturnUrl(string url) { returnUrl = url; }
        public void SetNotifyUrl(string url) { notifyUrl = url; }
        public void SetBizModel(AopObject model) { bizModel = model; }
    }

    public interface IAopClient
    {
        T Execute<T>(AopRequest<T> request) where T : AopResponse, new();
    }

    public class DefaultAopClient : IAopClient
    {
        readonly string serverUrl, appId, privateKey, format, version, signType, alipayPublicKey, charset;
        readonly bool keyFromFile;

        public DefaultAopClient(string serverUrl, string appId, string privateKey, string format, string version, string signType, string alipayPublicKey, string charset, bool keyFromFile)
        {
            this.serverUrl = serverUrl; this.appId = appId; this.privateKey = privateKey; this.format = format; this.version = version;
            this.signType = signType; this.alipayPublicKey = alipayPublicKey; this.charset = charset; this.keyFromFile = keyFromFile;
        }

        Encoding Enc { get { return Encoding.GetEncoding(charset); } }

        /// <summary>The request's parameters with their sign.</summary>
        SortedDictionary<string, string> Signed<T>(AopRequest<T> request) where T : AopResponse, new()
        {
            SortedDictionary<string, string> p = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "app_id", appId }, { "method", request.ApiName }, { "format", format }, { "charset", charset }, { "sign_type", signType },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "version", version },
                { "notify_url", request.notifyUrl }, { "return_url", request.returnUrl },
                { "biz_content", JsonConvert.SerializeObject(request.bizModel, AopResponse.Json) },
            };
            p["sign"] = AlipaySignature.RSASign(AlipaySignature.GetSignContent(p), privateKey, charset, signType, keyFromFile);
            return p;
        }

        string Query(IDictionary<string, string> p)
        {
            return string.Join("&", p.Where(kv => !string.IsNullOrEmpty(kv.Value)).Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Enc)));
        }

        /// <summary>POSTs the signed request to the gateway and reads the answer, whose sign is checked.</summary>
        public T Execute<T>(AopRequest<T> request) where T : AopResponse, new()
        {
            string body;
            using (WebClient wc = new WebClient { Encoding = Enc })
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded;charset=" + charset;
                body = wc.UploadString(serverUrl + "?charset=" + charset, Query(Signed(request)));
            }
            JObject json = JObject.Parse(body);
            string root = request.ApiName.Replace('.', '_') + "_response";
            if (json[root] == null) root = "error_response";
            int signAt = body.LastIndexOf("\"sign\"");
            if (json[root] == null || signAt < 0) throw new Exception("no answer or no sign: " + body);
            int start = body.IndexOf('{', body.IndexOf("\"" + root + "\""));
            int end = body.LastIndexOf('}', signAt);
            // Failures throw a plain Exception here, whereas the Alipay SDK throws its
            // AopException.
            if (!AlipaySignature.RSACheckContent(body.Substring(start, end - start + 1), (string)json["sign"], alipayPublicKey, charset, signType, keyFromFile))
                throw new Exception("sign check fail: " + body);
            T rsp = json[root].ToObject<T>(JsonSerializer.Create(AopResponse.Json));
            rsp.Body = body;
            return rsp;
        }

        /// <summary>The self-submitting form that sends the shopper to the gateway.</summary>
        public T pageExecute<T>(AopRequest<T> request, string accessToken, string httpmethod) where T : AopResponse, new()
        {
            // accessToken is ignored and a form is built even for GET, whereas the Alipay SDK adds
            // the token as auth_token and, for GET, gives back a URL instead of a form.
            StringBuilder sb = new StringBuilder("<form id='alipaysubmit' name='alipaysubmit' action='" + serverUrl + "?charset=" + charset + "' method='" + httpmethod + "'>");
            foreach (KeyValuePair<string, string> kv in Signed(request).Where(kv => !string.IsNullOrEmpty(kv.Value)))
            {
                sb.Append("<input type='hidden' name='" + kv.Key + "' value='" + HttpUtility.HtmlAttributeEncode(kv.Value) + "'/>");
            }
            sb.Append("<input type='submit' value='submit' style='display:none;'></form><script>document.forms['alipaysubmit'].submit();</script>");
            return new T { Body = sb.ToString() };
        }

        /// <summary>The signed order string an app hands to the Alipay SDK.</summary>
        public T SdkExecute<T>(AopRequest<T> request) where T : AopResponse, new()
        {
            return new T { Body = Query(Signed(request)) };
        }
    }
}

namespace Aop.Api.Util
{
    public static class AlipaySignature
    {
        /// <summary>k=v pairs of the non-empty values but sign, sorted by name, joined by &amp;.</summary>
        public static string GetSignContent(IDictionary<string, string> p)
        {
            return string.Join("&", p.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
        }

        /// <summary>A signer for the sign type, given the key and the content.</summary>
        static ISigner Signer(string content, string key, string charset, string signType, bool keyFromFile, bool forSigning)
        {
            ISigner s = SignerUtilities.GetSigner(signType == "RSA2" ? "SHA256withRSA" : "SHA1withRSA");
            // The key must be PEM text with its BEGIN/END lines, or a path to such a file, whereas
            // the Alipay SDK, given the key as a string, takes the bare base64 body.
            object o = new PemReader(new StringReader(keyFromFile ? File.ReadAllText(key) : key)).ReadObject();
            s.Init(forSigning, (ICipherParameters)(o is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)o).Private : o));
            byte[] data = Encoding.GetEncoding(charset).GetBytes(content);
            s.BlockUpdate(data, 0, data.Length);
            return s;
        }

        public static string RSASign(string content, string privateKey, string charset, string signType, bool keyFromFile)
        {
            return Convert.ToBase64String(Signer(content, privateKey, charset, signType, keyFromFile, true).GenerateSignature());
        }

        public static bool RSACheckContent(string content, string sign, string publicKey, string charset, string signType, bool keyFromFile)
        {
            try
            {
                return Signer(content, publicKey, charset, signType, keyFromFile, false).VerifySignature(Convert.FromBase64String(sign));
            }
            catch (FormatException) { return false; }
            catch (ArgumentNullException) { return false; }
        }

        /// <summary>Checks a notification: all its fields but sign and sign_type.</summary>
        public static bool RSACheckV1(IDictionary<string, string> parameters, string publicKeyPem, string charset, string signType, bool keyFromFile)
        {
            string sign;
            parameters.TryGetValue("sign", out sign);
            return RSACheckContent(GetSignContent(parameters.Where(kv => kv.Key != "sign_type").ToDictionary(kv => kv.Key, kv => kv.Value)), sign, publicKeyPem, charset, signType, keyFromFile);
        }
    }
}

namespace Aop.Api.Domain
{
    public class AlipayTradeWapPayModel : AlipayTradeAppPayModel
    {
        public string QuitUrl { get; set; }
    }

    public class AlipayTradeAppPayModel : AopObject
    {
        public string Body { get; set; }
        public string Subject { get; set; }
        public string TotalAmount { get; set; }
        public string OutTradeNo { get; set; }
        public string ProductCode { get; set; }
        public string TimeoutExpress { get; set; }
        public string StoreId { get; set; }
    }

    public class AlipayTradeQueryModel : AopObject
    {
        public string OutTradeNo { get; set; }
        public string TradeNo { get; set; }
    }

    public class AlipayTradeRefundModel : AlipayTradeFastpayRefundQueryModel
    {
        public string RefundAmount { get; set; }
        public string RefundReason { get; set; }
        public string StoreId { get; set; }
        public string TerminalId { get; set; }
        public string OperatorId { get; set; }
    }

    public class AlipayTradeFastpayRefundQueryModel : AlipayTradeQueryModel
    {
        public string OutRequestNo { get; set; }
    }
}

namespace Aop.Api.Response
{
    public class AlipayTradeWapPayResponse : AopResponse { }
    public class AlipayTradeAppPayResponse : AopResponse { }
    public class AlipayTradeRefundResponse : AopResponse { }
    public class AlipayTradeFastpayRefundQueryResponse : AopResponse { }

    public class AlipayTradeQueryResponse : AopResponse
    {
        public string TradeNo { get; set; }
        public string OutTradeNo { get; set; }
        public string TradeStatus { get; set; }
        public string TotalAmount { get; set; }
        public string SendPayDate { get; set; }
    }
}

namespace Aop.Api.Request
{
    using Aop.Api.Response;

    public class AlipayTradeWapPayRequest : AopRequest<AlipayTradeWapPayResponse> { internal override string ApiName { get { return "alipay.trade.wap.pay"; } } }
    public class AlipayTradeAppPayRequest : AopRequest<AlipayTradeAppPayResponse> { internal override string ApiName { get { return "alipay.trade.app.pay"; } } }
    public class AlipayTradeQueryRequest : AopRequest<AlipayTradeQueryResponse> { internal override string ApiName { get { return "alipay.trade.query"; } } }
    public class AlipayTradeRefundRequest : AopRequest<AlipayTradeRefundResponse> { internal override string ApiName { get { return "alipay.trade.refund"; } } }
    public class AlipayTradeFastpayRefundQueryRequest : AopRequest<AlipayTradeFastpayRefundQueryResponse> { internal override string ApiName { get { return "alipay.trade.fastpay.refund.query"; } } }
}
