/*
 * Implements Alipay's older MD5-signed interface. It builds a self-submitting payment form, posts
 * signed query and refund requests, and checks signed notifications. Every outgoing request passes
 * through Signed, which adds partner and charset and then signs the sorted non-empty parameters.
 * The signature is the MD5 of that text with the secret key appended. Verification rebuilds the
 * same text from what came back and compares digests. Query replies are parsed as XML, refund
 * replies are returned raw, and notifications are read from the form body or the query string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

namespace PaymentLib.Ali
{
    /// <summary>
    /// 支付宝(即时到账，MD5签名)
    /// </summary>
    public class ALiPay : PayBase
    {
        /// <summary>
        /// Shared by every call. It holds the MD5 secret key, which is appended when signing but
        /// never sent.
        /// </summary>
        AliBaseInfo baseinfo;
        public ALiPay(AliBaseInfo info)
        {
            baseinfo = info;
        }

        /// <summary>
        /// The encoding is resolved on each use. A null or unknown Input_charset makes every method
        /// that encodes throw.
        /// </summary>
        Encoding Charset { get { return Encoding.GetEncoding(baseinfo.Input_charset); } }

        /// <summary>
        /// 待签名串：除sign、sign_type外的非空参数按名称排序，以&amp;连接
        /// </summary>
        internal static string SignContent(IDictionary<string, string> p)
        {
            // Values are not URL-encoded here. For example {b=2, a=1, sign=x, c=""} gives
            // "a=1&b=2". The ordinal sort puts upper-case keys before lower-case ones.
            return string.Join("&", p.Where(kv => kv.Key != "sign" && kv.Key != "sign_type" && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
        }

        /// <summary>
        /// MD5(待签名串+密钥)，小写十六进制
        /// </summary>
        internal static string Md5Sign(string content, string key, Encoding encoding)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The key is appended with no separator, and the result is 32 lower-case hex
                // characters. Comparisons against it are case-sensitive.
                return BitConverter.ToString(md5.ComputeHash(encoding.GetBytes(content + key))).Replace("-", "").ToLower();
            }
        }

        internal static Dictionary<string, string> ToDictionary(NameValueCollection nv)
        {
            // Null keys, which come from pairs without a name, are dropped. A name sent twice
            // arrives as its values joined by commas, and that joined text is what gets signed.
            return nv.AllKeys.Where(k => k != null).ToDictionary(k => k, k => nv[k]);
        }

        /// <summary>
        /// 加上公共参数和签名
        /// </summary>
        Dictionary<string, string> Signed(Dictionary<string, string> p)
        {
            // This changes the caller's dictionary. Partner and charset are added before signing
            // so the signature covers them. sign_type is added afterwards, and SignContent skips
            // it anyway.
            p["partner"] = baseinfo.Partner;
            p["_input_charset"] = baseinfo.Input_charset;
            p["sign"] = Md5Sign(SignContent(p), baseinfo.Sign, Charset);
            p["sign_type"] = baseinfo.Sign_type;
            return p;
        }

        string Query(Dictionary<string, string> p)
        {
            // Empty values are dropped here just as they are in SignContent, so the fields sent
            // are exactly the fields signed.
            return string.Join("&", p.Where(kv => !string.IsNullOrEmpty(kv.Value)).Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Charset)));
        }

        string Post(string uri, Dictionary<string, string> p)
        {
            // Posts the signed, URL-encoded parameters and reads the whole reply body in the
            // configured charset.
            using (StreamReader sr = new StreamReader(GetResponse(uri, Query(Signed(p)), Charset).GetResponseStream(), Charset))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// 支付：跳转到支付宝网关的表单
        /// </summary>
        public string Ali_Pay(AliPayInfo info)
        {
            // Unset properties put null values in the map, and they are dropped later. Total_fee
            // is formatted with two decimals, so 12.5 becomes "12.50". For it_b_pay, a timeout of
            // 90.7 minutes becomes "90m" because the minutes are truncated. A zero or negative
            // timeout gives an empty value, so that field is left out.
            Dictionary<string, string> p = new Dictionary<string, string>
            {
                { "service", baseinfo.Service }, { "seller_id", baseinfo.Seller_id }, { "seller_email", baseinfo.Seller_email },
                { "seller_account_name", baseinfo.Seller_account_name }, { "default_login", baseinfo.Default_login },
                { "need_ctu_check", baseinfo.Need_ctu_check }, { "paymethod", baseinfo.Paymethod },
                { "out_trade_no", info.Out_trade_no }, { "subject", info.Subject }, { "body", info.Body },
                { "total_fee", info.Total_fee.ToString("F2") }, { "payment_type", info.Payment_type },
                { "notify_url", info.Notify_url }, { "return_url", info.Return_url }, { "error_notify_url", info.Error_notify_url },
                { "show_url", info.Show_url }, { "anti_phishing_key", info.Anti_phishing_key }, { "exter_invoke_ip", info.Exter_invoke_ip },
                { "extra_common_param", info.Extra_common_param }, { "extend_param", info.Extend_param },
                { "it_b_pay", info.It_b_pa > TimeSpan.Zero ? ((int)info.It_b_pa.TotalMinutes) + "m" : "" },
                { "item_orders_info", info.Item_orders_info }, { "buyer_account_name", info.Buyer_account_name },
                { "buyer_email", info.Buyer_email }, { "buyer_id", info.Buyer_id }, { "product_type", info.Product_type },
                { "qr_pay_mode", info.Qr_pay_mode }, { "sign_id_ext", info.Sign_id_ext }, { "sign_name_ext", info.Sign_name_ext },
                { "token", info.Token },
            };
            // An empty request type falls back to "post". Any other value is copied into the
            // form's method attribute as given.
            string method = string.IsNullOrEmpty(baseinfo.AliPayRequestType) ? "post" : baseinfo.AliPayRequestType;
            // The charset also goes in the action's query string, in addition to the signed
            // _input_charset field.
            StringBuilder sb = new StringBuilder("<form id='alipaysubmit' name='alipaysubmit' action='" + baseinfo.GateUri + "?_input_charset=" + baseinfo.Input_charset + "' method='" + method + "'>");
            // Only non-empty pairs become fields, which matches what SignContent signed. sign and
            // sign_type are always included here.
            foreach (KeyValuePair<string, string> kv in Signed(p).Where(kv => !string.IsNullOrEmpty(kv.Value)))
            {
                // Values are attribute-encoded. Keys are not, since they come from the fixed set
                // of names above.
                sb.Append("<input type='hidden' name='" + kv.Key + "' value='" + HttpUtility.HtmlAttributeEncode(kv.Value) + "'/>");
            }
            // The hidden submit button and the inline script post the form as soon as the browser
            // loads it.
            sb.Append("<input type='submit' value='确认' style='display:none;'></form><script>document.forms['alipaysubmit'].submit();</script>");
            return sb.ToString();
        }

        /// <summary>
        /// 查询订单(single_trade_query)，验证返回的签名
        /// </summary>
        public CallBackInfo Ali_Sch(AliSchInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            // Either identifier may be null, and Query then leaves it out. The service name is
            // fixed, unlike the payment service taken from settings.
            string back = Post(baseinfo.SchUri, new Dictionary<string, string> { { "service", "single_trade_query" }, { "out_trade_no", info.Out_trade_no }, { "trade_no", info.Trade_no } });
            log.Info("支付宝查询返回", back);
            XmlDocument doc = new XmlDocument();
            // LoadXml throws if the reply is not well-formed XML.
            doc.LoadXml(back);
            // Only the text "T" counts as success. Otherwise the error node's text becomes the
            // message.
            if (doc.SelectSingleNode("/alipay/is_success").InnerText != "T")
            {
                cbi.Type = SuccessType.Fail;
                cbi.Msg = doc.SelectSingleNode("/alipay/error").InnerText;
                return cbi;
            }
            // Only the direct children of trade are collected. Two children with the same name
            // would make ToDictionary throw.
            Dictionary<string, string> trade = doc.SelectNodes("/alipay/response/trade/*").Cast<XmlNode>().ToDictionary(n => n.Name, n => n.InnerText);
            XmlNode sign = doc.SelectSingleNode("/alipay/sign");
            // The signature is checked over the trade fields alone, with the same sort and
            // empty-value rules used for requests. A missing sign node is treated as a mismatch.
            if (sign == null || sign.InnerText != Md5Sign(SignContent(trade), baseinfo.Sign, Charset))
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(BankType.AliPay);
                return cbi;
            }
            string status = GetDicKey(trade, "trade_status");
            // Only TRADE_SUCCESS and TRADE_FINISHED count as Success. Any other status is Fail,
            // and the raw status text becomes the message.
            cbi.Type = status == "TRADE_SUCCESS" || status == "TRADE_FINISHED" ? SuccessType.Success : SuccessType.Fail;
            cbi.Msg = status;
            cbi.OrderNumber = GetDicKey(trade, "out_trade_no");
            cbi.Qid = GetDicKey(trade, "trade_no");
            // Yuan are turned into cents: "12.34" gives 1234. Convert.ToInt32 rounds half to even,
            // so 12.345 gives 1234. A missing fee gives 0.
            cbi.OrderAmount = Convert.ToInt32(Convert.ToDecimal(GetDicKey(trade, "total_fee", "0")) * 100);
            cbi.OrderCurrency = CurrencyType.RMB;
            DateTime resptime;
            // If gmt_payment cannot be parsed, RespTime keeps its default.
            if (DateTime.TryParse(GetDicKey(trade, "gmt_payment"), out resptime)) cbi.RespTime = resptime;
            return cbi;
        }

        /// <summary>
        /// 退款(refund_fastpay_by_platform_nopwd)，返回支付宝的应答
        /// </summary>
        public string Ali_Refund(AliRefundInfo info)
        {
            // batch_num is fixed at 1, so detail_data holds exactly one row. That row has the form
            // trade number^amount^reason, for example "Qid_old^5.00^Msg".
            string back = Post(baseinfo.RefundUri, new Dictionary<string, string>
            {
                { "service", "refund_fastpay_by_platform_nopwd" }, { "notify_url", info.Notify_url }, { "batch_no", info.Batch_no },
                { "refund_date", info.Refund_date.ToString("yyyy-MM-dd HH:mm:ss") }, { "batch_num", "1" },
                { "detail_data", info.Detail_data.Qid_old + "^" + info.Detail_data.Je.ToString("F2") + "^" + info.Detail_data.Msg },
            });
            log.Info("支付宝退款返回", back);
            // The reply is returned as received. It is not parsed and its signature is not
            // checked.
            return back;
        }

        /// <summary>
        /// 解析支付宝的通知(GET页面跳转或POST异步通知)
        /// </summary>
        public CallBackInfo Ali_GetPost(HttpContext context)
        {
            CallBackInfo ret = new CallBackInfo();
            // The method test ignores case. Any request that is not POST is read from the query
            // string.
            bool isPost = context.Request.RequestType.ToUpper() == "POST";
            Dictionary<string, string> p = ToDictionary(isPost ? context.Request.Form : context.Request.QueryString);
            // The logged text is the signing text, so the sign value itself is not in the log.
            log.Info("支付宝返回数据", SignContent(p));
            // A missing or mismatched sign stops processing with Error, before any field is
            // trusted.
            if (GetDicKey(p, "sign") != Md5Sign(SignContent(p), baseinfo.Sign, Charset))
            {
                ret.Type = SuccessType.Error;
                ret.Msg = ErrorMsg.E1003(BankType.AliPay);
                return ret;
            }
            string status = GetDicKey(p, "trade_status");
            ret.Type = status == "TRADE_SUCCESS" || status == "TRADE_FINISHED" ? SuccessType.Success : SuccessType.Fail;
            ret.Msg = status;
            ret.OrderNumber = GetDicKey(p, "out_trade_no");
            ret.Qid = GetDicKey(p, "trade_no");
            // Amounts are converted and rounded the same way as in Ali_Sch. The time, however,
            // comes from notify_time rather than gmt_payment.
            ret.OrderAmount = Convert.ToInt32(Convert.ToDecimal(GetDicKey(p, "total_fee", "0")) * 100);
            ret.OrderCurrency = CurrencyType.RMB;
            DateTime resptime;
            if (DateTime.TryParse(GetDicKey(p, "notify_time"), out resptime)) ret.RespTime = resptime;
            // "success" is written only for POST notifications that pass the signature check,
            // whatever the trade status was.
            if (isPost) context.Response.Write("success");
            return ret;
        }
    }
}
