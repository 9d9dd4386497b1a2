// Stand-in for BestPay's order creation and order query services (not the real service): checks the
// MAC made with the merchant's data key (stubs/keys/bestpay_datakey.txt) and answers from the order book.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        /// <summary>MD5 of the non-empty fields sorted by name, then "&amp;KEY=" and the data key; upper-case hex.</summary>
        string BestPayMac(IDictionary<string, string> fields)
        {
            string key = File.ReadAllText(Path.Combine(KeysDir, "bestpay_datakey.txt")).Trim();
            string text = string.Join("&", fields.Where(f => !string.IsNullOrEmpty(f.Value) && f.Key != "MAC")
                .OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value)) + "&KEY=" + key;
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        string BestPayAnswer(Dictionary<string, string> fields)
        {
            fields["MAC"] = BestPayMac(fields);
            return string.Join("&", fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value ?? "")));
        }

        Dictionary<string, string> BestPayRequest(GatewayRequest req)
        {
            NameValueCollection form = req.Form(Encoding.UTF8);
            return form.AllKeys.ToDictionary(k => k, k => form[k]);
        }

        [Route("/bestpay/createorder")]
        string BestPayCreateOrder(GatewayRequest req)
        {
            Dictionary<string, string> f = BestPayRequest(req);
            Dictionary<string, string> ret = new Dictionary<string, string> { { "ORDERSEQ", f["ORDERSEQ"] } };
            if (f["MAC"] != BestPayMac(f)) { ret["RESULTCODE"] = "MACERR"; ret["RESULTMSG"] = "MAC校验失败"; }
            else if (Orders.Find(f["ORDERSEQ"]) != null) { ret["RESULTCODE"] = "02"; ret["RESULTMSG"] = "订单已存在"; }
            else { ret["RESULTCODE"] = "00"; ret["RESULTMSG"] = "成功"; }
            return BestPayAnswer(ret);
        }

        [Route("/bestpay/query")]
        string BestPayQuery(GatewayRequest req)
        {
            Dictionary<string, string> f = BestPayRequest(req);
            Dictionary<string, string> ret = new Dictionary<string, string> { { "ORDERNO", f["ORDERNO"] } };
            Order o = Orders.Find(f["ORDERNO"]);
            if (f["MAC"] != BestPayMac(f)) { ret["RESULTCODE"] = "MACERR"; ret["RESULTMSG"] = "MAC校验失败"; }
            else if (o == null) { ret["RESULTCODE"] = "01"; ret["RESULTMSG"] = "订单不存在"; }
            else
            {
                ret["RESULTCODE"] = "00";
                ret["RESULTMSG"] = "成功";
                ret["TRANSSTATUS"] = o.Paid ? "SUCCESS" : "WAIT";
                ret["ORDERAMT"] = o.Amount.ToString();
                ret["OURTRANSNO"] = o.Qid;
                ret["TRANSDATE"] = o.PaidTime.ToString("yyyyMMddHHmmss");
            }
            return BestPayAnswer(ret);
        }
    }
}
