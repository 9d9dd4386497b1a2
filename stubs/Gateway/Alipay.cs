// Stand-in for Alipay's servers, not Alipay: the MD5 gateway (trade query, refund), the mobile
// website gateway (creating a trade's request_token) and the open-platform gateway (trade query,
// refund, refund query), answering from the order book, signed with the test keys in stubs/keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        /// <summary>Open-platform refunds by out_request_no: order number and amount in fen.</summary>
        readonly Dictionary<string, KeyValuePair<string, int>> aliRefunds = new Dictionary<string, KeyValuePair<string, int>>();

        string AliMd5Key { get { return File.ReadAllText(Path.Combine(KeysDir, "ali_md5_key.txt")).Trim(); } }

        static string AliContent(IDictionary<string, string> p, string skip = "sign_type")
        {
            return string.Join("&", p.Where(kv => kv.Key != "sign" && kv.Key != skip && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
        }

        static string AliMd5(string content, string key, Encoding enc)
        {
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(enc.GetBytes(content + key))).Replace("-", "").ToLower();
        }

        static Dictionary<string, string> AliForm(GatewayRequest req, Encoding enc)
        {
            var nv = req.Form(enc);
            return nv.AllKeys.Where(k => k != null).ToDictionary(k => k, k => nv[k]);
        }

        /// <summary>The order by out_trade_no, or by trade_no (the book's Qid, "Q" + order number).</summary>
        Order AliOrder(string outTradeNo, string tradeNo)
        {
            Order o = Orders.Find(outTradeNo) ?? (tradeNo != null && tradeNo.StartsWith("Q") ? Orders.Find(tradeNo.Substring(1)) : null);
            return o != null && o.Paid && (string.IsNullOrEmpty(tradeNo) || o.Qid == tradeNo) ? o : null;
        }

        static string AliXml(string inner) { return "<?xml version=\"1.0\" encoding=\"utf-8\"?><alipay>" + inner + "</alipay>"; }

        /// <summary>MD5 gateway: single_trade_query and refund_fastpay_by_platform_nopwd.</summary>
        [Route("/alipay/gateway.do")]
        string AlipayGateway(GatewayRequest req)
        {
            Encoding enc = Encoding.GetEncoding(req.Form(Encoding.UTF8)["_input_charset"] ?? "utf-8");
            Dictionary<string, string> p = AliForm(req, enc);
            req.ContentType = "text/xml";
            req.ResponseEncoding = enc;
            string key = AliMd5Key;
            if (AliValue(p, "sign") != AliMd5(AliContent(p), key, enc)) return AliXml("<is_success>F</is_success><error>ILLEGAL_SIGN</error>");
            if (p["service"] == "single_trade_query")
            {
                Order o = AliOrder(AliValue(p, "out_trade_no"), AliValue(p, "trade_no"));
                if (o == null) return AliXml("<is_success>F</is_success><error>TRADE_NOT_EXIST</error>");
                Dictionary<string, string> t = new Dictionary<string, string>
                {
                    { "out_trade_no", o.OrderNumber }, { "trade_no", o.Qid }, { "trade_status", "TRADE_SUCCESS" },
                    { "total_fee", (o.Amount / 100m).ToString("F2") }, { "gmt_payment", o.PaidTime.ToString("yyyy-MM-dd HH:mm:ss") },
                };
                return AliXml("<is_success>T</is_success><response><trade>" + string.Concat(t.Select(kv => "<" + kv.Key + ">" + kv.Value + "</" + kv.Key + ">"))
                    + "</trade></response><sign>" + AliMd5(AliContent(t), key, enc) + "</sign><sign_type>MD5</sign_type>");
            }
            if (p["service"] == "refund_fastpay_by_platform_nopwd")
            {
                string[] d = p["detail_data"].Split('^');
                Order o = AliOrder(null, d[0]);
                if (o == null) return AliXml("<is_success>F</is_success><error>TRADE_NOT_EXIST</error>");
                return AliXml(Orders.Refund(o.OrderNumber, (int)(decimal.Parse(d[1]) * 100)) ? "<is_success>T</is_success>" : "<is_success>F</is_success><error>REFUND_AMOUNT_NOT_VALID</error>");
            }
            return AliXml("<is_success>F</is_success><error>ILLEGAL_SERVICE</error>");
        }

        /// <summary>Mobile website gateway: alipay.wap.trade.create.direct gives a request_token.</summary>
        [Route("/malipay/rest")]
        string MAlipayRest(GatewayRequest req)
        {
            Dictionary<string, string> p = AliForm(req, Encoding.UTF8);
            Dictionary<string, string> a = new Dictionary<string, string> { { "partner", p["partner"] }, { "req_id", p["req_id"] }, { "sec_id", "MD5" }, { "service", p["service"] }, { "v", "2.0" } };
            if (AliValue(p, "sign") != AliMd5(AliContent(p), AliMd5Key, Encoding.UTF8) || p["service"] != "alipay.wap.trade.create.direct")
            {
                a["res_error"] = "<?xml version=\"1.0\" encoding=\"utf-8\"?><err><code>0005</code><msg>illegal sign or service</msg></err>";
            }
            else
            {
                a["res_data"] = "<?xml version=\"1.0\" encoding=\"utf-8\"?><direct_trade_create_res><request_token>" + Guid.NewGuid().ToString("N") + "</request_token></direct_trade_create_res>";
                a["sign"] = AliMd5(AliContent(a), AliMd5Key, Encoding.UTF8);
            }
            return string.Join("&", a.Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Encoding.UTF8)));
        }

        ISigner AliSigner(string signType, bool forSigning, string keyFile, byte[] content)
        {
            ISigner s = SignerUtilities.GetSigner(signType == "RSA2" ? "SHA256withRSA" : "SHA1withRSA");
            object k = new PemReader(new StringReader(File.ReadAllText(Path.Combine(KeysDir, keyFile)))).ReadObject();
            s.Init(forSigning, (ICipherParameters)(k is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)k).Private : k));
            s.BlockUpdate(content, 0, content.Length);
            return s;
        }

        /// <summary>Open-platform gateway: alipay.trade.query, alipay.trade.refund, alipay.trade.fastpay.refund.query.</summary>
        [Route("/alipay2/gateway.do")]
        string Alipay2Gateway(GatewayRequest req)
        {
            Encoding enc = Encoding.GetEncoding(req.Raw.QueryString["charset"] ?? "utf-8");
            Dictionary<string, string> p = AliForm(req, enc);
            req.ContentType = "application/json";
            req.ResponseEncoding = enc;
            string signType = AliValue(p, "sign_type") ?? "RSA2", method = AliValue(p, "method") ?? "";
            string root = method.Replace('.', '_') + "_response";
            JObject r;
            bool signed = false;
            try
            {
                signed = AliSigner(signType, false, "ali_merchant_public.pem", enc.GetBytes(AliContent(p, null))).VerifySignature(Convert.FromBase64String(AliValue(p, "sign") ?? ""));
            }
            catch (FormatException) { }
            JObject biz = JObject.Parse(AliValue(p, "biz_content") ?? "{}");
            Order o = AliOrder((string)biz["out_trade_no"], (string)biz["trade_no"]);
            string requestNo = (string)biz["out_request_no"];
            if (string.IsNullOrEmpty(AliValue(p, "app_id")))
            {
                root = "error_response";
                r = Ali2Code("40001", "Missing Required Arguments", "isv.missing-app-id", "缺少AppID参数");
            }
            else if (!signed) r = Ali2Code("40002", "Invalid Arguments", "isv.invalid-signature", "验签出错");
            else if (method == "alipay.trade.fastpay.refund.query")
            {
                r = Ali2Code("10000", "Success");
                KeyValuePair<string, int> rf;
                if (requestNo != null && aliRefunds.TryGetValue(requestNo, out rf) && (o = Orders.Find(rf.Key)) != null)
                {
                    r["trade_no"] = o.Qid; r["out_trade_no"] = o.OrderNumber; r["out_request_no"] = requestNo;
                    r["refund_amount"] = (rf.Value / 100m).ToString("F2"); r["total_amount"] = (o.Amount / 100m).ToString("F2");
                }
            }
            else if (o == null) r = Ali2Code("40004", "Business Failed", "ACQ.TRADE_NOT_EXIST", "交易不存在");
            else if (method == "alipay.trade.query")
            {
                r = Ali2Code("10000", "Success");
                r["trade_no"] = o.Qid; r["out_trade_no"] = o.OrderNumber; r["trade_status"] = "TRADE_SUCCESS";
                r["total_amount"] = (o.Amount / 100m).ToString("F2"); r["send_pay_date"] = o.PaidTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else if (method == "alipay.trade.refund")
            {
                int fen = (int)(decimal.Parse((string)biz["refund_amount"]) * 100);
                if (!Orders.Refund(o.OrderNumber, fen)) r = Ali2Code("40004", "Business Failed", "ACQ.REFUND_AMT_NOT_EQUAL_TOTAL", "退款金额超限");
                else
                {
                    lock (aliRefunds) aliRefunds[requestNo ?? o.OrderNumber] = new KeyValuePair<string, int>(o.OrderNumber, fen);
                    r = Ali2Code("10000", "Success");
                    r["trade_no"] = o.Qid; r["out_trade_no"] = o.OrderNumber; r["fund_change"] = "Y";
                    r["refund_fee"] = (o.Refunded / 100m).ToString("F2"); r["gmt_refund_pay"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            else r = Ali2Code("40004", "Business Failed", "isv.invalid-method", "不存在的方法名");
            string json = r.ToString(Formatting.None);
            string sign = Convert.ToBase64String(AliSigner(signType, true, "ali_alipay_private.pem", enc.GetBytes(json)).GenerateSignature());
            return "{\"" + root + "\":" + json + ",\"sign\":\"" + sign + "\"}";
        }

        static string AliValue(Dictionary<string, string> p, string key)
        {
            string v;
            return p.TryGetValue(key, out v) ? v : null;
        }

        static JObject Ali2Code(string code, string msg, string subCode = null, string subMsg = null)
        {
            JObject r = new JObject { { "code", code }, { "msg", msg } };
            if (subCode != null) { r["sub_code"] = subCode; r["sub_msg"] = subMsg; }
            return r;
        }
    }
}
