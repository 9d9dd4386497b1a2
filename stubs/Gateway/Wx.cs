// Stand-in for WeChat Pay's merchant API (unified order, order query, refund, close order, refund
// query), not the real service: XML in and out, MD5-signed over the sorted non-empty fields with the
// merchant's API key (keys/wx_key.txt), answering from the order book.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        /// <summary>Orders placed and not paid: out_trade_no -> NOTPAY or CLOSED.</summary>
        readonly Dictionary<string, string> wxStates = new Dictionary<string, string>();
        /// <summary>Refunds per order: out_refund_no, refund_id, refund_fee.</summary>
        readonly Dictionary<string, List<string[]>> wxRefunds = new Dictionary<string, List<string[]>>();

        [Route("/wx/unifiedorder")]
        string WxUnifiedOrder(GatewayRequest req)
        {
            return WxHandle(req, (f, a) =>
            {
                string no = WxF(f, "out_trade_no");
                Order o = Orders.Find(no);
                if (o != null && o.Paid) return "ORDERPAID:订单已支付";
                // Only these three fields are required here, whereas WeChat Pay's unified order
                // also needs body, notify_url and spbill_create_ip, among others.
                if (no == "" || WxF(f, "trade_type") == "" || !(int.Parse("0" + WxF(f, "total_fee")) > 0)) return "PARAM_ERROR:参数错误";
                // An order closed earlier is reopened here as NOTPAY, whereas WeChat Pay refuses a
                // closed out_trade_no with ORDERCLOSED.
                lock (wxStates) wxStates[no] = "NOTPAY";
                a["trade_type"] = f["trade_type"];
                a["prepay_id"] = "wx" + no;
                if (f["trade_type"] == "NATIVE") a["code_url"] = "weixin://wxpay/bizpayurl?pr=" + no;
                return null;
            });
        }

        [Route("/wx/orderquery")]
        string WxOrderQuery(GatewayRequest req)
        {
            return WxHandle(req, (f, a) =>
            {
                Order o = WxFind(f);
                string state;
                lock (wxStates) wxStates.TryGetValue(WxF(f, "out_trade_no"), out state);
                if (o != null && o.Paid)
                {
                    WxPaid(o, a);
                    a["trade_state"] = "SUCCESS";
                    return null;
                }
                if (state == null) return "ORDERNOTEXIST:此交易订单号不存在";
                a["out_trade_no"] = f["out_trade_no"];
                a["trade_state"] = state;
                return null;
            });
        }

        [Route("/wx/closeorder")]
        string WxCloseOrder(GatewayRequest req)
        {
            return WxHandle(req, (f, a) =>
            {
                Order o = Orders.Find(WxF(f, "out_trade_no"));
                if (o != null && o.Paid) return "ORDERPAID:订单已支付";
                lock (wxStates)
                {
                    if (!wxStates.ContainsKey(WxF(f, "out_trade_no"))) return "ORDERNOTEXIST:此交易订单号不存在";
                    wxStates[f["out_trade_no"]] = "CLOSED";
                }
                return null;
            });
        }

        [Route("/wx/refund")]
        string WxRefund(GatewayRequest req)
        {
            // No client certificate is asked for here, unlike WeChat Pay's refund API, which needs
            // the merchant's API certificate on the connection.
            return WxHandle(req, (f, a) =>
            {
                Order o = WxFind(f);
                if (o == null || !o.Paid) return "ORDERNOTEXIST:此交易订单号不存在";
                if (WxF(f, "total_fee") != o.Amount.ToString()) return "INVALID_REQUEST:订单金额与支付金额不一致";
                // Each call refunds again, even with an out_refund_no already used, whereas WeChat
                // Pay treats a repeated out_refund_no as the same refund.
                if (WxF(f, "out_refund_no") == "" || !Orders.Refund(o.OrderNumber, int.Parse("0" + WxF(f, "refund_fee")))) return "INVALID_REQUEST:退款金额大于支付金额";
                string[] refund = { f["out_refund_no"], "R" + f["out_refund_no"], f["refund_fee"] };
                lock (wxRefunds)
                {
                    if (!wxRefunds.ContainsKey(o.OrderNumber)) wxRefunds[o.OrderNumber] = new List<string[]>();
                    wxRefunds[o.OrderNumber].Add(refund);
                }
                WxPaid(o, a);
                a["out_refund_no"] = refund[0];
                a["refund_id"] = refund[1];
                a["refund_fee"] = refund[2];
                return null;
            });
        }

        [Route("/wx/refundquery")]
        string WxRefundQuery(GatewayRequest req)
        {
            return WxHandle(req, (f, a) =>
            {
                // Refunds are found here only through transaction_id or out_trade_no, whereas
                // WeChat Pay also takes out_refund_no or refund_id.
                Order o = WxFind(f);
                List<string[]> refunds = null;
                lock (wxRefunds) { if (o != null) wxRefunds.TryGetValue(o.OrderNumber, out refunds); }
                if (refunds == null) return "REFUNDNOTEXIST:退款订单查询失败";
                WxPaid(o, a);
                a["refund_count"] = refunds.Count.ToString();
                a["refund_fee"] = o.Refunded.ToString();
                for (int i = 0; i < refunds.Count; i++)
                {
                    a["out_refund_no_" + i] = refunds[i][0];
                    a["refund_id_" + i] = refunds[i][1];
                    a["refund_fee_" + i] = refunds[i][2];
                    // Each refund reads SUCCESS at once, whereas WeChat Pay may show PROCESSING
                    // first.
                    a["refund_status_" + i] = "SUCCESS";
                }
                return null;
            });
        }

        /// <summary>Checks the sign; job fills the answer and gives null or "ERR_CODE:description".</summary>
        string WxHandle(GatewayRequest req, Func<Dictionary<string, string>, Dictionary<string, string>, string> job)
        {
            req.ContentType = "text/xml";
            Dictionary<string, string> f = WxFromXml(req.Text(Encoding.UTF8));
            Dictionary<string, string> a = new Dictionary<string, string>();
            // Only MD5 is checked here, whatever sign_type says, whereas WeChat Pay also accepts
            // HMAC-SHA256.
            if (WxF(f, "appid") == "" || WxF(f, "mch_id") == "" || WxF(f, "nonce_str") == "" || WxF(f, "sign") != WxSign(f, WxKey()))
            {
                a["return_code"] = "FAIL";
                a["return_msg"] = "签名错误";
                return WxXml(a);
            }
            a["return_code"] = "SUCCESS";
            a["return_msg"] = "OK";
            a["appid"] = f["appid"];
            a["mch_id"] = f["mch_id"];
            a["sub_mch_id"] = WxF(f, "sub_mch_id");
            a["nonce_str"] = Guid.NewGuid().ToString("N");
            string err = job(f, a);
            a["result_code"] = err == null ? "SUCCESS" : "FAIL";
            if (err != null)
            {
                a["err_code"] = err.Split(':')[0];
                a["err_code_des"] = err.Split(':')[1];
            }
            a["sign"] = WxSign(a, WxKey());
            return WxXml(a);
        }

        /// <summary>The order by transaction_id (the book's Qid, "Q" + order number) or out_trade_no.</summary>
        Order WxFind(Dictionary<string, string> f)
        {
            string tid = WxF(f, "transaction_id");
            Order o = Orders.Find(tid == "" ? WxF(f, "out_trade_no") : tid.Substring(1));
            return o != null && (tid == "" || o.Qid == tid) ? o : null;
        }

        static void WxPaid(Order o, Dictionary<string, string> a)
        {
            a["out_trade_no"] = o.OrderNumber;
            a["transaction_id"] = o.Qid;
            a["total_fee"] = o.Amount.ToString();
            a["fee_type"] = "CNY";
            a["time_end"] = o.PaidTime.ToString("yyyyMMddHHmmss");
        }

        string WxKey() { return File.ReadAllText(Path.Combine(KeysDir, "wx_key.txt")).Trim(); }

        static string WxF(Dictionary<string, string> f, string name)
        {
            string v;
            return f.TryGetValue(name, out v) ? v : "";
        }

        /// <summary>MD5 of the sorted non-empty fields (sign left out) followed by key=..., upper-case hex.</summary>
        public static string WxSign(Dictionary<string, string> f, string key)
        {
            List<string> names = new List<string>(f.Keys);
            names.Sort(string.CompareOrdinal);
            StringBuilder sb = new StringBuilder();
            foreach (string n in names)
            {
                if (n != "sign" && f[n] != "") sb.Append(n).Append('=').Append(f[n]).Append('&');
            }
            sb.Append("key=").Append(key);
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "");
            }
        }

        public static string WxXml(Dictionary<string, string> f)
        {
            StringBuilder sb = new StringBuilder("<xml>");
            foreach (KeyValuePair<string, string> kv in f)
            {
                if (kv.Value != "") sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", kv.Key, kv.Value);
            }
            return sb.Append("</xml>").ToString();
        }

        public static Dictionary<string, string> WxFromXml(string xml)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            Dictionary<string, string> f = new Dictionary<string, string>();
            foreach (XmlNode n in doc.DocumentElement.ChildNodes) f[n.Name] = n.InnerText;
            return f;
        }
    }
}
