/*
 * Works with BestPay over form-encoded HTTP. It creates an order and returns a signed redirect
 * address for the payment page, queries orders, checks payment notifications and writes the reply
 * to them. Mac signs the sorted non-empty fields followed by "&KEY=" and a key, as upper-case MD5
 * hex. dataKey covers order creation, query and notification, while tradeKey signs only the
 * payment address. Request fields are built by reflection over the model objects' properties, so
 * property names become parameter names. Replies are parsed as query strings into dictionaries
 * before they are checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using PaymentLib.BestPay.Model;

namespace PaymentLib.BestPay
{
    /// <summary>
    /// 翼支付商户设置
    /// </summary>
    public class BestePayBaseInfo
    {
        private string _merchantId;
        private string _dataKey;
        private string _tradeKey;
        /// <summary>
        /// When null or empty, BestPay.Charset falls back to UTF-8.
        /// </summary>
        private string _input_charset;
        /// <summary>
        /// BestPay_Pay first creates the order here, then builds the address to payUrl.
        /// </summary>
        private string _submitUrl;
        private string _pubKeyUrl;
        private string _payUrl;
        /// <summary>
        /// Sent as MERCHANTURL in the signed payment address.
        /// </summary>
        private string _payBeforeUrl;
        /// <summary>
        /// Sent as BACKMERCHANTURL in the signed payment address.
        /// </summary>
        private string _payBackUrl;
        /// <summary>
        /// BestPay_Search posts its query here.
        /// </summary>
        private string _searchPayUrl;
        private string _refundUrl;
        private string _refundBackUrl;
        private string _refundCancelUrl;
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantId
        {
            get { return _merchantId; }
            set { _merchantId = value; }
        }
        /// <summary>
        /// 数据密钥，订单创建、查询和通知的MAC
        /// </summary>
        public string dataKey
        {
            get { return _dataKey; }
            set { _dataKey = value; }
        }
        /// <summary>
        /// 交易密钥，支付请求的签名
        /// </summary>
        public string tradeKey
        {
            get { return _tradeKey; }
            set { _tradeKey = value; }
        }
        /// <summary>
        /// 字符集
        /// </summary>
        public string input_charset
        {
            get { return _input_charset; }
            set { _input_charset = value; }
        }
        /// <summary>
        /// 创建订单地址
        /// </summary>
        public string submitUrl
        {
            get { return _submitUrl; }
            set { _submitUrl = value; }
        }
        /// <summary>
        /// 公钥地址
        /// </summary>
        public string pubKeyUrl
        {
            get { return _pubKeyUrl; }
            set { _pubKeyUrl = value; }
        }
        /// <summary>
        /// 支付地址
        /// </summary>
        public string payUrl
        {
            get { return _payUrl; }
            set { _payUrl = value; }
        }
        /// <summary>
        /// 支付后前台返回地址
        /// </summary>
        public string payBeforeUrl
        {
            get { return _payBeforeUrl; }
            set { _payBeforeUrl = value; }
        }
        /// <summary>
        /// 支付结果通知地址
        /// </summary>
        public string payBackUrl
        {
            get { return _payBackUrl; }
            set { _payBackUrl = value; }
        }
        /// <summary>
        /// 订单查询地址
        /// </summary>
        public string searchPayUrl
        {
            get { return _searchPayUrl; }
            set { _searchPayUrl = value; }
        }
        /// <summary>
        /// 退款地址
        /// </summary>
        public string refundUrl
        {
            get { return _refundUrl; }
            set { _refundUrl = value; }
        }
        /// <summary>
        /// 退款通知地址
        /// </summary>
        public string refundBackUrl
        {
            get { return _refundBackUrl; }
            set { _refundBackUrl = value; }
        }
        /// <summary>
        /// 退款撤销地址
        /// </summary>
        public string refundCancelUrl
        {
            get { return _refundCancelUrl; }
            set { _refundCancelUrl = value; }
        }
    }
    /// <summary>
    /// 翼支付
    /// </summary>
    public class BestPay : PayBase
    {
        /// <summary>
        /// Shared by every call. dataKey and tradeKey must both be set, because payment uses both
        /// of them.
        /// </summary>
        private BestePayBaseInfo baseinfo;

        public BestPay(BestePayBaseInfo info)
        {
            baseinfo = info;
        }

        Encoding Charset
        {
            // A null or empty charset means UTF-8. An unknown name throws.
            get { return Encoding.GetEncoding(string.IsNullOrEmpty(baseinfo.input_charset) ? "UTF-8" : baseinfo.input_charset); }
        }

        /// <summary>
        /// 按字段名排序的非空字段加KEY做MD5，大写
        /// </summary>
        string Mac(IDictionary<string, string> fields, string key)
        {
            // Names are compared case-sensitively and in ordinal order. For example {ORDERNO=1,
            // AMT="", MERCHANTID=M} with key K signs "MERCHANTID=M&ORDERNO=1&KEY=K". MAC and SIGN
            // are skipped, so a dictionary that already holds its own signature can be checked
            // directly.
            string text = string.Join("&", fields.Where(f => !string.IsNullOrEmpty(f.Value) && f.Key != "MAC" && f.Key != "SIGN")
                .OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value)) + "&KEY=" + key;
            using (MD5 md5 = MD5.Create())
            {
                // The hex is upper-case and the comparison is exact, so a lower-case MAC from the
                // other side would not match.
                return BitConverter.ToString(md5.ComputeHash(Charset.GetBytes(text))).Replace("-", "");
            }
        }

        /// <summary>
        /// 对象的字符串属性
        /// </summary>
        static Dictionary<string, string> Fields(object info)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // Every public property must be a string, or the cast throws. Null values are kept and
            // later skipped by Mac. Property names are used unchanged as field names.
            foreach (PropertyInfo p in info.GetType().GetProperties())
            {
                fields[p.Name] = (string)p.GetValue(info, null);
            }
            return fields;
        }

        static Dictionary<string, string> ToDictionary(NameValueCollection values)
        {
            // Null keys are dropped. A repeated name yields its values joined by commas.
            return values.AllKeys.Where(k => k != null).ToDictionary(k => k, k => values[k]);
        }

        Dictionary<string, string> Post(string url, Dictionary<string, string> fields)
        {
            // Every field is sent, with null sent as an empty value. Mac, by contrast, skips empty
            // fields, so they are sent but not signed.
            string body = string.Join("&", fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value ?? "", Charset)));
            using (HttpWebResponse response = GetResponse(url, body, Charset))
            {
                string text = new StreamReader(response.GetResponseStream(), Charset).ReadToEnd();
                log.Info("翼支付返回", text);
                // The reply body is parsed as a query string, so field names come back exactly as
                // BestPay wrote them.
                return ToDictionary(HttpUtility.ParseQueryString(text, Charset));
            }
        }

        /// <summary>
        /// 在submitUrl创建订单，成功后返回去payUrl支付的地址
        /// </summary>
        public string BestPay_Pay(CreateOrderParamInfo createInfo, PayOrderParamInfo payInfo)
        {
            Dictionary<string, string> order = Fields(createInfo);
            // This overrides any property named MERCHANTID and is set before signing, so the MAC
            // covers it.
            order["MERCHANTID"] = baseinfo.merchantId;
            order["MAC"] = Mac(order, baseinfo.dataKey);
            Dictionary<string, string> ret = Post(baseinfo.submitUrl, order);
            // The reply's MAC is checked with dataKey before RESULTCODE is trusted. A failure
            // throws rather than returning a result.
            if (GetDicKey(ret, "MAC") != Mac(ret, baseinfo.dataKey))
            {
                throw new Exception(ErrorMsg.E1003(BankType.BestPay));
            }
            // Only "00" lets the payment address be built. Any other code throws with RESULTMSG.
            if (GetDicKey(ret, "RESULTCODE") != "00")
            {
                throw new Exception("翼支付创建订单失败:" + GetDicKey(ret, "RESULTMSG"));
            }

            Dictionary<string, string> pay = Fields(payInfo);
            pay["MERCHANTID"] = baseinfo.merchantId;
            pay["MERCHANTURL"] = baseinfo.payBeforeUrl;
            pay["BACKMERCHANTURL"] = baseinfo.payBackUrl;
            // The merchant ID and both return addresses are added before signing with tradeKey, so
            // the signature covers them.
            pay["SIGN"] = Mac(pay, baseinfo.tradeKey);
            // Only non-empty fields go into the address, matching what Mac signed. SIGN is
            // included because it is already in the map.
            return baseinfo.payUrl + "?" + string.Join("&", pay.Where(f => !string.IsNullOrEmpty(f.Value)).Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value, Charset)));
        }

        /// <summary>
        /// 在searchPayUrl查询订单
        /// </summary>
        public CallBackInfo BestPay_Search(SearchOrderPayParamInfo info)
        {
            Dictionary<string, string> req = new Dictionary<string, string>();
            req["MERCHANTID"] = baseinfo.merchantId;
            // Null request values are still posted as empty fields but stay out of the MAC.
            req["ORDERNO"] = info.orderNo;
            req["ORDERREQNO"] = info.orderReqNo;
            req["ORDERDATE"] = info.orderDate;
            req["MAC"] = Mac(req, baseinfo.dataKey);
            Dictionary<string, string> ret = Post(baseinfo.searchPayUrl, req);

            CallBackInfo cbi = new CallBackInfo();
            // The order number comes from the request, not the reply, so it is filled in even on
            // failure.
            cbi.OrderNumber = info.orderNo;
            // Set first, then replaced with the signature error if the MAC check fails.
            cbi.Msg = GetDicKey(ret, "RESULTMSG");
            if (GetDicKey(ret, "MAC") != Mac(ret, baseinfo.dataKey))
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(BankType.BestPay);
            }
            else if (GetDicKey(ret, "RESULTCODE") == "01")
            {
                // RESULTCODE "01" means the order was not found. Any other code that is not "00"
                // is Error.
                cbi.Type = SuccessType.NotFound;
            }
            else if (GetDicKey(ret, "RESULTCODE") != "00")
            {
                cbi.Type = SuccessType.Error;
            }
            else
            {
                // Any TRANSSTATUS other than SUCCESS is reported as Wait, not Fail.
                cbi.Type = GetDicKey(ret, "TRANSSTATUS") == "SUCCESS" ? SuccessType.Success : SuccessType.Wait;
                cbi.Qid = GetDicKey(ret, "OURTRANSNO");
                // ORDERAMT is passed to GetInt unscaled. BestPay_GetPost, by contrast, multiplies
                // ORDERAMOUNT by 100.
                cbi.OrderAmount = GetInt(GetDicKey(ret, "ORDERAMT"));
                cbi.OrderCurrency = CurrencyType.RMB;
                // ParseExact throws if TRANSDATE is missing or not exactly 14 digits in
                // "yyyyMMddHHmmss".
                cbi.RespTime = DateTime.ParseExact(GetDicKey(ret, "TRANSDATE"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            return cbi;
        }

        /// <summary>
        /// 读取并验证支付结果通知
        /// </summary>
        public CallBackInfo BestPay_GetPost(HttpContext context)
        {
            // The method test is exact, so only upper-case "POST" reads the form. Anything else
            // reads the query string.
            Dictionary<string, string> data = ToDictionary(context.Request.HttpMethod == "POST" ? context.Request.Form : context.Request.QueryString);
            log.Info("翼支付通知", data);
            CallBackInfo cbi = new CallBackInfo();
            // The notification is checked through its SIGN field, but with dataKey rather than
            // tradeKey.
            if (GetDicKey(data, "SIGN") != Mac(data, baseinfo.dataKey))
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(BankType.BestPay);
                return cbi;
            }
            // Only RETNCODE "0000" is Success. Anything else is Fail.
            cbi.Type = GetDicKey(data, "RETNCODE") == "0000" ? SuccessType.Success : SuccessType.Fail;
            cbi.Msg = GetDicKey(data, "RETNINFO");
            cbi.OrderNumber = GetDicKey(data, "ORDERSEQ");
            cbi.Qid = GetDicKey(data, "UPTRANSEQ");
            // Yuan are turned into cents and the cast truncates: "12.34" gives 1234 and "12.345"
            // also gives 1234. A missing amount gives 0.
            cbi.OrderAmount = (int)(decimal.Parse(GetDicKey(data, "ORDERAMOUNT", "0"), CultureInfo.InvariantCulture) * 100);
            cbi.OrderCurrency = CurrencyType.RMB;
            // Throws if TRANDATE is missing or not in "yyyyMMddHHmmss" form.
            cbi.RespTime = DateTime.ParseExact(GetDicKey(data, "TRANDATE"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            return cbi;
        }

        /// <summary>
        /// 回复翼支付的异步通知：SUCCESS_订单号，或 FAIL_订单号_原因
        /// </summary>
        public void BestPay_ResponeBankPayAsyncResult(bool successFlag, string rMsg, CallBackInfo call)
        {
            // Reads the response from HttpContext.Current, so it needs an active request.
            HttpResponse response = HttpContext.Current.Response;
            // Clearing first drops anything already buffered, so the body holds only this reply.
            response.Clear();
            // For example, a failure for order A1 with reason x writes "FAIL_A1_x", and a success
            // writes "SUCCESS_A1".
            response.Write(successFlag ? "SUCCESS_" + call.OrderNumber : "FAIL_" + call.OrderNumber + "_" + rMsg);
            response.Flush();
        }
    }
}
