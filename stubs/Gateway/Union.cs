// Stand-in for UnionPay's (UPOP, BankType.UnionPay) back-end transaction address (pay 01, refund 04,
// cancel 31) and query address, so that src/Union/UnionPay.cs can run here. Requests are signed form
// posts, answers key=value texts (values holding & or = in {}), both signed with stubs/keys/union_md5.key.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        /// <summary>Refunds and cancels taken: transType + orderNumber -> amount in fen.</summary>
        readonly Dictionary<string, int> unionTrans = new Dictionary<string, int>();

        /// <summary>UnionPay's signature: fields but signature/signMethod sorted by name, name=value joined by &amp;, then &amp; and the key; MD5 in hex.</summary>
        public static string UnionSign(IDictionary<string, string> f, string key, Encoding enc)
        {
            string text = string.Join("&", f.Where(p => p.Key != "signature" && p.Key != "signMethod")
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&" + key;
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(enc.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        string UnionKey { get { return File.ReadAllText(Path.Combine(KeysDir, "union_md5.key")).Trim(); } }

        [Route("/union/back")]
        string UnionBack(GatewayRequest req)
        {
            Dictionary<string, string> f = UnionForm(req);
            string no = f["orderNumber"], code = "00", msg = "成功";
            int amount;
            int.TryParse(f["orderAmount"], out amount);
            if (!UnionSigned(f, req)) { code = "A0"; msg = "签名错误"; }
            else if (f["transType"] == "01")
            {
                // card payment taken for processing; its result comes by notification
                if (!f["merReserved"].Contains("cardNumber=")) { code = "14"; msg = "无效卡号"; }
            }
            else
            {
                // OrderBook gives each order the qid "Q" + its number
                string orig = f["origQid"];
                Order o = orig.StartsWith("Q") ? Orders.Find(orig.Substring(1)) : null;
                if (o == null || !Orders.Refund(o.OrderNumber, amount)) { code = "25"; msg = "原交易不存在或金额不符"; }
                else lock (unionTrans) unionTrans[f["transType"] + no] = amount;
            }
            return UnionAnswer(req, f["transType"], no, amount, DateTime.Now, code, msg, null);
        }

        [Route("/union/query")]
        string UnionQuery(GatewayRequest req)
        {
            Dictionary<string, string> f = UnionForm(req);
            string no = f["orderNumber"], type = f["transType"];
            if (!UnionSigned(f, req)) return UnionAnswer(req, type, no, 0, DateTime.Now, "A0", "签名错误", "");
            Order o = type == "01" ? Orders.Find(no) : null;
            int amount = o != null ? o.Amount : 0;
            bool found = o != null;
            if (!found) lock (unionTrans) found = unionTrans.TryGetValue(type + no, out amount);
            return UnionAnswer(req, type, no, amount, o != null ? o.PaidTime : DateTime.Now, "00", "成功", found ? "0" : "3");
        }

        Dictionary<string, string> UnionForm(GatewayRequest req)
        {
            NameValueCollection form = req.Form(req.Raw.ContentEncoding);
            return form.AllKeys.ToDictionary(k => k, k => form[k]);
        }

        bool UnionSigned(Dictionary<string, string> f, GatewayRequest req)
        {
            return f.ContainsKey("signature") && f["signature"] == UnionSign(f, UnionKey, req.Raw.ContentEncoding);
        }

        string UnionAnswer(GatewayRequest req, string type, string no, int amount, DateTime time, string code, string msg, string queryResult)
        {
            Dictionary<string, string> a = new Dictionary<string, string> {
                { "transType", type }, { "orderNumber", no }, { "orderAmount", amount.ToString() }, { "orderCurrency", "156" },
                { "qid", "Q" + no }, { "respCode", code }, { "respMsg", msg }, { "respTime", time.ToString("yyyyMMddHHmmss") },
                { "cupReserved", "orderAmount=" + amount + "&orderCurrency=156" }, { "signMethod", "MD5" } };
            if (queryResult != null) a["queryResult"] = queryResult;
            if (code != "00") a.Remove("respTime"); // a refused request's answer carries no time
            a["signature"] = UnionSign(a, UnionKey, req.Raw.ContentEncoding);
            req.ResponseEncoding = req.Raw.ContentEncoding;
            return string.Join("&", a.Select(p => p.Key + "=" + (p.Value.IndexOfAny(new[] { '&', '=' }) >= 0 ? "{" + p.Value + "}" : p.Value)));
        }
    }
}
