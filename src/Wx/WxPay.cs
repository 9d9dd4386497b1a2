/*
 * Calls the WeChat Pay XML API and turns each reply into a CallBackInfo. Every operation starts
 * from NewRequest, which sets the app and merchant ids, optional sub-merchant ids and a nonce.
 * Each operation adds its own fields and goes through Post, which signs, serializes, posts, parses
 * and passes the reply to Check. Check records the outcome and returns null unless return_code,
 * signature and result_code all succeed. Incoming notifications take the same Check path. The
 * constructor writes the ids, key and order URL into the static WxPayConfig, which GetSign,
 * NewRequest and JsSdk read, so the most recently constructed WxPay sets these values for every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信支付：XML报文，MD5签名(排序后的非空字段加key)
    /// </summary>
    public class WxPay : PayBase
    {
        WxBaseInfo baseinfo;
        public WxPay(WxBaseInfo info)
        {
            baseinfo = info;
            WxPayConfig.Appid = info.Appid;
            WxPayConfig.Mch_id = info.Mch_id;
            WxPayConfig.Appkey = info.Appkey;
            WxPayConfig.Pay_url = info.Pay_url;
        }

        /// <summary>
        /// 统一下单：扫码(NATIVE)时返回二维码链接，JS-SDK时返回支付脚本
        /// </summary>
        public CallBackInfo Wx_GetEwm(WxPay_EwmInfo info)
        {
            // The order's own trade type takes precedence; the settings supply it only when it is
            // empty.
            string tradeType = string.IsNullOrEmpty(info.Trade_type) ? baseinfo.Trade_type : info.Trade_type;
            Dictionary<string, string> req = NewRequest(info.Nonce_str);
            req["body"] = info.Body;
            req["openid"] = info.Openid;
            req["sub_openid"] = info.Sub_openid;
            req["out_trade_no"] = info.Out_trade_no;
            req["product_id"] = info.Productid;
            req["spbill_create_ip"] = info.Spbill_create_ip;
            req["total_fee"] = info.Total_fee.ToString();
            req["trade_type"] = tradeType;
            req["notify_url"] = baseinfo.Notify_url;
            if (!string.IsNullOrEmpty(info.Store_id))
            {
                // scene_info is JSON inside the XML, for example
                // {"store_info":{"id":"S1","name":"Shop"}}. It is sent only when Store_id is set,
                // and a null name serializes as null.
                req["scene_info"] = JsonConvert.SerializeObject(new { store_info = new { id = info.Store_id, name = info.Store_name } });
            }
            CallBackInfo cbi = new CallBackInfo();
            Dictionary<string, string> res = Post(WxPayConfig.Pay_url, req, null, cbi);
            if (res == null) return cbi;
            // Success here means the prepay order was created, not that it was paid. The amount
            // and order number echo the request, not the reply.
            cbi.Type = SuccessType.Success;
            cbi.OrderNumber = info.Out_trade_no;
            cbi.OrderAmount = info.Total_fee;
            cbi.OrderCurrency = CurrencyType.RMB;
            cbi.RespTime = DateTime.Now;
            cbi.Qid = GetDicKey(res, "prepay_id");
            // What goes into Msg depends on the trade type: NATIVE returns code_url for a QR code,
            // JS-SDK usage returns a script, and anything else returns the prepay_id itself.
            if (tradeType == "NATIVE") cbi.Msg = GetDicKey(res, "code_url");
            else if (baseinfo.UsedType == "JS-SDK") cbi.Msg = JsSdk(info, cbi.Qid);
            else cbi.Msg = cbi.Qid;
            return cbi;
        }

        /// <summary>
        /// JS-SDK支付脚本：wx.config(用jsapi_ticket签名)后调用wx.chooseWXPay
        /// </summary>
        string JsSdk(WxPay_EwmInfo info, string prepayId)
        {
            // A ticket supplied with the order is used as given. Otherwise the ticket is fetched
            // from the getticket endpoint with the access token every time a script is built.
            string ticket = info.Jsapi_ticket;
            if (string.IsNullOrEmpty(ticket))
            {
                using (WebClient wc = new WebClient())
                {
                    ticket = JObject.Parse(wc.DownloadString("https://api.weixin.qq.com/cgi-bin/ticket/getticket?type=jsapi&access_token=" + info.Access_token)).Value<string>("ticket");
                }
            }
            string nonce = CommonUtil.CreateNoncestr();
            // Unix time in seconds, shared by wx.config and chooseWXPay.
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            // The signed URL is the current request's absolute URI, or an empty string outside a
            // request.
            string url = HttpContext.Current == null ? "" : HttpContext.Current.Request.Url.AbsoluteUri;
            string signature;
            using (SHA1 sha = SHA1.Create())
            {
                // SHA-1 over jsapi_ticket, noncestr, timestamp and url in that fixed order,
                // written as lowercase hex without dashes.
                signature = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("jsapi_ticket=" + ticket + "&noncestr=" + nonce + "&timestamp=" + timestamp + "&url=" + url))).Replace("-", "").ToLower();
            }
            Dictionary<string, string> pay = new Dictionary<string, string>();
            pay["appId"] = WxPayConfig.Appid;
            pay["timeStamp"] = timestamp;
            pay["nonceStr"] = nonce;
            pay["package"] = "prepay_id=" + prepayId;
            pay["signType"] = "MD5";
            StringBuilder js = new StringBuilder("<script>");
            js.AppendFormat("wx.config({{appId:'{0}',timestamp:{1},nonceStr:'{2}',signature:'{3}',jsApiList:['chooseWXPay']}});", pay["appId"], timestamp, nonce, signature);
            // paySign comes from GetSign over the five pay fields, sorted ordinally as appId,
            // nonceStr, package, signType, timeStamp and followed by key=Appkey.
            js.AppendFormat("wx.ready(function(){{wx.chooseWXPay({{timestamp:'{0}',nonceStr:'{1}',package:'{2}',signType:'MD5',paySign:'{3}'", timestamp, nonce, pay["package"], GetSign(pay));
            string[,] funcs = { { "success", info.SuccessJsFunc }, { "fail", info.FailJsFunc }, { "cancel", info.CancelJsFunc }, { "complete", info.CompleteJsFunc } };
            for (int i = 0; i < 4; i++)
            {
                // Callbacks are inserted as raw JavaScript, each only when it is non-empty, for
                // example success:onPaid.
                if (!string.IsNullOrEmpty(funcs[i, 1])) js.Append(',').Append(funcs[i, 0]).Append(':').Append(funcs[i, 1]);
            }
            return js.Append("});});</script>").ToString();
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        public CallBackInfo Wx_Sch(WxSch_Info info)
        {
            Dictionary<string, string> req = NewRequest(info.Nonce_str);
            req["out_trade_no"] = info.Out_trade_no;
            req["transaction_id"] = info.Transaction_id;
            CallBackInfo cbi = new CallBackInfo();
            Dictionary<string, string> res = Post(baseinfo.Sch_url, req, null, cbi);
            if (res == null) return cbi;
            Fill(cbi, res);
            string state = GetDicKey(res, "trade_state");
            // SUCCESS maps to Success, NOTPAY and USERPAYING map to Wait, and every other state
            // maps to Fail. The raw state is kept in Msg.
            cbi.Type = state == "SUCCESS" ? SuccessType.Success : state == "NOTPAY" || state == "USERPAYING" ? SuccessType.Wait : SuccessType.Fail;
            cbi.Msg = state;
            return cbi;
        }

        /// <summary>
        /// 申请退款(带商户证书)
        /// </summary>
        public CallBackInfo Wx_Refund(WxPay_RefundInfo info)
        {
            Dictionary<string, string> req = NewRequest(info.Nonce_str);
            req["device_info"] = info.Device_info;
            req["op_user_id"] = info.Op_user_id;
            req["transaction_id"] = info.Transaction_id;
            req["out_refund_no"] = info.Out_refund_no;
            req["total_fee"] = info.Total_fee.ToString();
            req["refund_fee"] = info.Refund_fee.ToString();
            req["refund_account"] = info.Refund_Account;
            CallBackInfo cbi = new CallBackInfo();
            // The merchant PFX is loaded from its path and password into the machine key set on
            // each refund.
            X509Certificate2 cert = new X509Certificate2(baseinfo.SignCertPath, baseinfo.SignCertPwd, X509KeyStorageFlags.MachineKeySet);
            Dictionary<string, string> res = Post(baseinfo.Refund_url, req, cert, cbi);
            if (res == null) return cbi;
            // Success here means the refund request was accepted; Wc_SchRefund reads its
            // processing status.
            cbi.Type = SuccessType.Success;
            cbi.OrderNumber = GetDicKey(res, "out_refund_no");
            cbi.Qid = GetDicKey(res, "refund_id");
            cbi.OrderAmount = GetInt(GetDicKey(res, "refund_fee"));
            cbi.OrderCurrency = CurrencyType.RMB;
            cbi.RespTime = DateTime.Now;
            return cbi;
        }

        /// <summary>
        /// 关闭订单
        /// </summary>
        public CallBackInfo Wx_CloseOrder(WxPay_CloseOrderInfo info)
        {
            Dictionary<string, string> req = NewRequest(info.Nonce_str);
            req["out_trade_no"] = info.Out_trade_no;
            CallBackInfo cbi = new CallBackInfo();
            // Only the outcome of the check matters; no field of the reply is read.
            if (Post(baseinfo.CloseOrder_url, req, null, cbi) == null) return cbi;
            cbi.Type = SuccessType.Success;
            cbi.OrderNumber = info.Out_trade_no;
            cbi.RespTime = DateTime.Now;
            return cbi;
        }

        /// <summary>
        /// 查询退款
        /// </summary>
        public CallBackInfo Wc_SchRefund(WxSchRefund_Info info)
        {
            Dictionary<string, string> req = NewRequest(info.Nonce_str);
            req["out_trade_no"] = info.Out_trade_no;
            req["transaction_id"] = info.Transaction_id;
            CallBackInfo cbi = new CallBackInfo();
            Dictionary<string, string> res = Post(baseinfo.SchRefund_url, req, null, cbi);
            if (res == null) return cbi;
            // Only the refund record with suffix _0 is read. SUCCESS is Success, PROCESSING is
            // Wait, and anything else is Fail.
            string status = GetDicKey(res, "refund_status_0");
            cbi.Type = status == "SUCCESS" ? SuccessType.Success : status == "PROCESSING" ? SuccessType.Wait : SuccessType.Fail;
            cbi.Msg = status;
            cbi.OrderNumber = GetDicKey(res, "out_trade_no");
            cbi.Qid = GetDicKey(res, "refund_id_0");
            cbi.OrderAmount = GetInt(GetDicKey(res, "refund_fee"));
            cbi.OrderCurrency = CurrencyType.RMB;
            cbi.RespTime = DateTime.Now;
            return cbi;
        }

        /// <summary>
        /// 解析并验证微信的支付结果通知(XML)
        /// </summary>
        public CallBackInfo Wx_GetPost(Stream stream)
        {
            CallBackInfo cbi = new CallBackInfo();
            // A notification passes the same return_code, signature and result_code checks as an
            // API reply before any of its fields are used.
            Dictionary<string, string> res = Check(FromXml(new StreamReader(stream, Encoding.UTF8).ReadToEnd()), cbi);
            if (res == null) return cbi;
            Fill(cbi, res);
            cbi.Type = SuccessType.Success;
            return cbi;
        }

        /// <summary>
        /// 向微信应答通知的处理结果
        /// </summary>
        public void NotifyWxProcessResult(bool successFlag, string rMsg)
        {
            Dictionary<string, string> ans = new Dictionary<string, string>();
            ans["return_code"] = successFlag ? "SUCCESS" : "FAIL";
            ans["return_msg"] = rMsg;
            // Writes the answer straight to the current response; ToXml drops an empty message
            // from the XML.
            HttpContext.Current.Response.Write(ToXml(ans));
        }

        #region 公共部分
        Dictionary<string, string> NewRequest(string nonce)
        {
            // Fields with empty values stay in this dictionary but are left out by both ToXml and
            // GetSign, so unset sub-merchant ids are simply omitted.
            Dictionary<string, string> req = new Dictionary<string, string>();
            req["appid"] = WxPayConfig.Appid;
            req["mch_id"] = WxPayConfig.Mch_id;
            req["sub_appid"] = baseinfo.Sub_Appid;
            req["sub_mch_id"] = baseinfo.Sub_Mch_id;
            // A nonce supplied by the caller is kept; otherwise a random 32-character one is
            // created.
            req["nonce_str"] = string.IsNullOrEmpty(nonce) ? CommonUtil.CreateNoncestr() : nonce;
            return req;
        }

        /// <summary>
        /// 签名后POST，返回验签通过且成功的应答，否则填好cbi返回null
        /// </summary>
        Dictionary<string, string> Post(string url, Dictionary<string, string> req, X509Certificate2 cert, CallBackInfo cbi)
        {
            // The sign is added to the caller's dictionary before serializing. GetSign skips any
            // existing sign, so posting the same dictionary again yields the same value.
            req["sign"] = GetSign(req);
            byte[] bytes = Encoding.UTF8.GetBytes(ToXml(req));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            // Within this class, only the refund passes a certificate.
            if (cert != null) request.ClientCertificates.Add(cert);
            using (Stream s = request.GetRequestStream())
            {
                s.Write(bytes, 0, bytes.Length);
            }
            string text;
            // Transport errors and HTTP error statuses throw WebException from GetResponse; they
            // are not turned into a CallBackInfo.
            using (WebResponse resp = request.GetResponse())
            {
                text = new StreamReader(resp.GetResponseStream(), Encoding.UTF8).ReadToEnd();
            }
            log.Debug("微信应答", url, text);
            return Check(FromXml(text), cbi);
        }

        Dictionary<string, string> Check(Dictionary<string, string> res, CallBackInfo cbi)
        {
            // Error is the default outcome and remains for return_code and signature failures.
            // Only a business failure changes it to Fail or NotFound.
            cbi.Type = SuccessType.Error;
            if (GetDicKey(res, "return_code") != "SUCCESS")
            {
                cbi.Msg = GetDicKey(res, "return_msg");
                return null;
            }
            // The reply's sign is recomputed over its own fields with the merchant key. A mismatch
            // stops processing before result_code is examined.
            if (GetDicKey(res, "sign") != GetSign(res))
            {
                cbi.Msg = ErrorMsg.E1003(BankType.WxPay);
                return null;
            }
            if (GetDicKey(res, "result_code") != "SUCCESS")
            {
                string err = GetDicKey(res, "err_code");
                // Error codes ending in NOTEXIST, such as ORDERNOTEXIST, become NotFound. Msg
                // joins the code and its description with a colon.
                cbi.Type = err.EndsWith("NOTEXIST") ? SuccessType.NotFound : SuccessType.Fail;
                cbi.Msg = err + ":" + GetDicKey(res, "err_code_des");
                return null;
            }
            return res;
        }

        static void Fill(CallBackInfo cbi, Dictionary<string, string> res)
        {
            DateTime t;
            cbi.OrderNumber = GetDicKey(res, "out_trade_no");
            cbi.Qid = GetDicKey(res, "transaction_id");
            cbi.OrderAmount = GetInt(GetDicKey(res, "total_fee"));
            cbi.OrderCurrency = CurrencyType.RMB;
            // time_end is parsed with the invariant culture; when it is missing or malformed, the
            // local current time is used instead.
            cbi.RespTime = DateTime.TryParseExact(GetDicKey(res, "time_end"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : DateTime.Now;
            cbi.CupReserved = GetDicKey(res, "attach");
        }

        static string GetSign(Dictionary<string, string> dic)
        {
            List<string> keys = new List<string>(dic.Keys);
            // Keys are sorted ordinally. The keys appid, mch_id, nonce_str, sign, total_fee with
            // key K give appid=..&mch_id=..&nonce_str=..&total_fee=..&key=K, leaving out sign and
            // any empty values.
            keys.Sort(string.CompareOrdinal);
            StringBuilder sb = new StringBuilder();
            foreach (string k in keys)
            {
                if (k != "sign" && !string.IsNullOrEmpty(dic[k])) sb.Append(k).Append('=').Append(dic[k]).Append('&');
            }
            sb.Append("key=").Append(WxPayConfig.Appkey);
            // Hashes with the same MD5Util helper that PayRequestHandler uses, in UTF-8.
            return PaymentLib.Ten.MD5Util.GetMD5(sb.ToString(), "utf-8");
        }

        static string ToXml(Dictionary<string, string> dic)
        {
            StringBuilder sb = new StringBuilder("<xml>");
            foreach (KeyValuePair<string, string> kv in dic)
            {
                // Values go into CDATA without escaping and keys become element names. Empty
                // values are skipped, matching GetSign.
                if (!string.IsNullOrEmpty(kv.Value)) sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", kv.Key, kv.Value);
            }
            return sb.Append("</xml>").ToString();
        }

        static Dictionary<string, string> FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities in the reply are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Only direct children of the root become entries. A repeated element name keeps its
            // last value, and nested elements flatten to their text.
            foreach (XmlNode n in doc.DocumentElement.ChildNodes) dic[n.Name] = n.InnerText;
            return dic;
        }
        #endregion
    }
}
