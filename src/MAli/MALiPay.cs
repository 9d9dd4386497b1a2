/*
 * Runs the two-step Alipay mobile web payment and reads its results. MAli_Pay sends a signed
 * alipay.wap.trade.create.direct request, checks the reply's signature and pulls request_token
 * from its XML. It then returns a signed alipay.wap.auth.authAndExecute URL for the browser.
 * MAli_GetPost takes either a POSTed notify_data notification or a GET callback, checks its MD5
 * signature and fills a CallBackInfo. Signed and Query build both outgoing requests from the
 * static Config.Partner and Config.Key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using PaymentLib.Ali;

namespace PaymentLib.MAli
{
    /// <summary>
    /// 支付宝手机网站支付：先向网关创建交易取得request_token，再生成授权并执行的地址
    /// </summary>
    public class MALiPay : PayBase
    {
        static readonly Encoding charset = Encoding.UTF8;
        MAliBaseInfo baseinfo;
        public MALiPay(MAliBaseInfo info)
        {
            baseinfo = info;
        }

        /// <summary>
        /// The sign entry is added after the other seven, so it is not part of the content being
        /// signed.
        /// </summary>
        Dictionary<string, string> Signed(string service, string reqId, string reqData)
        {
            Dictionary<string, string> p = new Dictionary<string, string>
            {
                { "service", service }, { "format", "xml" }, { "v", "2.0" }, { "partner", Config.Partner },
                { "req_id", reqId }, { "sec_id", "MD5" }, { "req_data", reqData },
            };
            p["sign"] = ALiPay.Md5Sign(ALiPay.SignContent(p), Config.Key, charset);
            return p;
        }

        static string Query(Dictionary<string, string> p)
        {
            // Empty entries are left out and values are URL-encoded in UTF-8.
            return string.Join("&", p.Where(kv => !string.IsNullOrEmpty(kv.Value)).Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, charset)));
        }

        static string Xml(string element, XmlNode node)
        {
            XmlNode n = node.SelectSingleNode(element);
            // A missing element yields "" instead of null.
            return n == null ? "" : n.InnerText;
        }

        /// <summary>
        /// 支付：创建交易并返回跳转到支付宝的地址
        /// </summary>
        public string MAli_Pay(MAliPayInfo info)
        {
            XmlDocument req = new XmlDocument();
            XmlElement root = (XmlElement)req.AppendChild(req.CreateElement("direct_trade_create_req"));
            // pay_expire is whole minutes when It_b_pay is positive: 30 minutes gives "30" and 30
            // seconds gives "0"; zero or negative gives "", so the element is skipped.
            string[,] fields =
            {
                { "notify_url", baseinfo.Notify_url }, { "call_back_url", baseinfo.Call_back_url }, { "seller_account_name", baseinfo.Seller_email },
                { "out_trade_no", info.Out_trade_no }, { "subject", info.Subject }, { "total_fee", info.Total_fee },
                { "merchant_url", baseinfo.Merchant_url }, { "pay_expire", info.It_b_pay > TimeSpan.Zero ? ((int)info.It_b_pay.TotalMinutes).ToString() : "" },
            };
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                // Only non-empty fields become elements of the request XML.
                if (!string.IsNullOrEmpty(fields[i, 1])) root.AppendChild(req.CreateElement(fields[i, 0])).InnerText = fields[i, 1];
            }
            string back;
            // The create request goes to GATEWAY_NEW with the built XML as req_data.
            using (StreamReader sr = new StreamReader(GetResponse(baseinfo.GATEWAY_NEW, Query(Signed("alipay.wap.trade.create.direct", info.Req_id, req.OuterXml)), charset).GetResponseStream(), charset))
            {
                back = sr.ReadToEnd();
            }
            log.Info("支付宝手机支付创建交易返回", back);
            Dictionary<string, string> res = ALiPay.ToDictionary(HttpUtility.ParseQueryString(back, charset));
            // An error reply is raised before its signature is checked.
            if (res.ContainsKey("res_error")) throw new Exception("支付宝创建交易失败:" + res["res_error"]);
            // The reply's own sign must match the MD5 computed over it with Config.Key, or E1003
            // is thrown.
            if (GetDicKey(res, "sign") != ALiPay.Md5Sign(ALiPay.SignContent(res), Config.Key, charset)) throw new Exception(ErrorMsg.E1003(BankType.MAliPay));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res["res_data"]);
            // A reply without request_token gives "" here, which still goes into the next request.
            string token = Xml("/direct_trade_create_res/request_token", doc);
            // The second request is not sent; it becomes the redirect URL and is signed with the
            // same Req_id.
            return baseinfo.GATEWAY_NEW + "?" + Query(Signed("alipay.wap.auth.authAndExecute", info.Req_id, "<auth_and_execute_req><request_token>" + token + "</request_token></auth_and_execute_req>"));
        }

        /// <summary>
        /// 解析通知：POST异步通知(notify_data)或GET页面跳转(call_back_url)
        /// </summary>
        public CallBackInfo MAli_GetPost(HttpContext context)
        {
            CallBackInfo ret = new CallBackInfo();
            // Any method other than POST, in any letter case, is read as a callback from the query
            // string.
            bool isPost = context.Request.RequestType.ToUpper() == "POST";
            //notify_data是XML，不经ASP.NET的请求验证直接读取表单
            Dictionary<string, string> p = ALiPay.ToDictionary(isPost ? HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream, charset).ReadToEnd(), charset) : context.Request.QueryString);
            log.Info("支付宝手机支付返回数据", ALiPay.SignContent(p));
            bool notify = p.ContainsKey("notify_data");
            // A notification signs only service, v, sec_id and notify_data in that fixed order,
            // each read by indexer, so a missing one throws. A callback signs its whole parameter
            // set.
            string content = notify ? "service=" + p["service"] + "&v=" + p["v"] + "&sec_id=" + p["sec_id"] + "&notify_data=" + p["notify_data"] : ALiPay.SignContent(p);
            if (GetDicKey(p, "sign") != ALiPay.Md5Sign(content, Config.Key, charset))
            {
                ret.Type = SuccessType.Error;
                ret.Msg = ErrorMsg.E1003(BankType.MAliPay);
                return ret;
            }
            if (notify)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(p["notify_data"]);
                XmlNode n = doc.DocumentElement;
                ret.Msg = Xml("trade_status", n);
                // TRADE_SUCCESS and TRADE_FINISHED count as paid; any other status, even empty, is
                // Fail.
                ret.Type = ret.Msg == "TRADE_SUCCESS" || ret.Msg == "TRADE_FINISHED" ? SuccessType.Success : SuccessType.Fail;
                ret.OrderNumber = Xml("out_trade_no", n);
                ret.Qid = Xml("trade_no", n);
                // total_fee is in yuan: "12.34" becomes 1234 fen. Convert.ToInt32 rounds half to
                // even, and an empty value throws.
                ret.OrderAmount = Convert.ToInt32(Convert.ToDecimal(Xml("total_fee", n)) * 100);
                DateTime resptime;
                // An unparsable notify_time leaves RespTime unset.
                if (DateTime.TryParse(Xml("notify_time", n), out resptime)) ret.RespTime = resptime;
                // Written only after the signature passes, whatever trade_status says.
                context.Response.Write("success");
            }
            else
            {
                ret.Msg = GetDicKey(p, "result");
                // The callback carries no amount or time; only result "success" counts as paid.
                ret.Type = ret.Msg == "success" ? SuccessType.Success : SuccessType.Fail;
                ret.OrderNumber = GetDicKey(p, "out_trade_no");
                ret.Qid = GetDicKey(p, "trade_no");
            }
            // Both branches report RMB.
            ret.OrderCurrency = CurrencyType.RMB;
            return ret;
        }
    }
}
