// Stand-in for Tenpay's servers, for PaymentLib's TenPay (pay gateway, order query) and MTenPay
// (H5 init, pay link, query). It is not Tenpay. Requests and answers are signed with MD5 over the
// fields sorted by name ("name=value&...") plus "key=" and the merchant key in keys/tenpay.key.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        readonly Dictionary<string, NameValueCollection> tenTokens = new Dictionary<string, NameValueCollection>();

        /// <summary>The charset a Tenpay request names; an unknown name means GB2312.</summary>
        static Encoding TenEncoding(string name)
        {
            try { return Encoding.GetEncoding(name); }
            catch (Exception) { return Encoding.GetEncoding("GB2312"); }
        }

        string TenSign(NameValueCollection f, Encoding enc)
        {
            string[] names = f.AllKeys;
            Array.Sort(names, StringComparer.Ordinal);
            StringBuilder sb = new StringBuilder();
            foreach (string n in names) if (n != "sign") sb.Append(n).Append('=').Append(f[n]).Append('&');
            sb.Append("key=").Append(File.ReadAllText(Path.Combine(KeysDir, "tenpay.key")).Trim());
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(enc.GetBytes(sb.ToString()))).Replace("-", "");
        }

        static string TenXml(NameValueCollection f)
        {
            StringBuilder sb = new StringBuilder("<root>");
            foreach (string n in f.AllKeys) sb.Append('<').Append(n).Append('>').Append(SecurityElement.Escape(f[n])).Append("</").Append(n).Append('>');
            return sb.Append("</root>").ToString();
        }

        static NameValueCollection TenSignError()
        {
            return new NameValueCollection { { "retcode", "88" }, { "retmsg", "签名错误" } };
        }

        static string TenCashier(NameValueCollection f)
        {
            return "<html><body>财付通收银台 sp_billno=" + SecurityElement.Escape(f["sp_billno"]) + " total_fee=" + SecurityElement.Escape(f["total_fee"]) + "</body></html>";
        }

        /// <summary>The pay gateway the shopper's browser posts the form to: the cashier page, or the sign error.</summary>
        [Route("/tenpay/pay")]
        string TenPayGate(GatewayRequest req)
        {
            Encoding enc = TenEncoding(req.Form(Encoding.UTF8)["cs"]);
            NameValueCollection f = req.Form(enc);
            req.ContentType = "text/html";
            req.ResponseEncoding = enc;
            return f["sign"] == TenSign(f, enc) ? TenCashier(f) : "<html><body>签名错误</body></html>";
        }

        /// <summary>Order query (cmdno=2): the order's fields, signed as the query answer is checked.</summary>
        [Route("/tenpay/query")]
        string TenQuery(GatewayRequest req)
        {
            Encoding enc = TenEncoding(req.Form(Encoding.UTF8)["charset"]);
            NameValueCollection f = req.Form(enc);
            req.ContentType = "text/xml";
            req.ResponseEncoding = enc;
            if (f["sign"] != TenSign(f, enc)) return TenXml(TenSignError());
            Order o = Orders.Find(f["sp_billno"]);
            bool paid = o != null && o.Paid;
            NameValueCollection a = new NameValueCollection
            {
                { "cmdno", "2" }, { "pay_result", paid ? "0" : "1" }, { "pay_info", paid ? "OK" : "订单不存在或未支付" },
                { "date", f["date"] }, { "bargainor_id", f["bargainor_id"] }, { "transaction_id", f["transaction_id"] },
                { "sp_billno", f["sp_billno"] }, { "total_fee", paid ? o.Amount.ToString() : "0" }, { "fee_type", "1" }, { "attach", f["attach"] }
            };
            a["sign"] = TenSign(a, enc);
            a["charset"] = f["charset"];
            return TenXml(a);
        }

        /// <summary>H5 init: checks the sign and answers a token_id for the pay link.</summary>
        [Route("/mtenpay/init")]
        string MTenInit(GatewayRequest req)
        {
            NameValueCollection f = req.Form(Encoding.UTF8);
            req.ContentType = "text/xml";
            if (f["sign"] != TenSign(f, Encoding.UTF8)) return "<root><err_info>签名错误</err_info></root>";
            string token = Guid.NewGuid().ToString("N");
            lock (tenTokens) tenTokens[token] = f;
            return "<root><token_id>" + token + "</token_id></root>";
        }

        /// <summary>H5 pay link: the cashier page of the order the token was made for.</summary>
        [Route("/mtenpay/pay")]
        string MTenPayGate(GatewayRequest req)
        {
            NameValueCollection f;
            req.ContentType = "text/html";
            lock (tenTokens) tenTokens.TryGetValue(req.Form(Encoding.UTF8)["token_id"] ?? "", out f);
            return f == null ? "<html><body>token_id无效</body></html>" : TenCashier(f);
        }

        /// <summary>H5 query: the order's state, signed.</summary>
        [Route("/mtenpay/query")]
        string MTenQuery(GatewayRequest req)
        {
            NameValueCollection f = req.Form(Encoding.UTF8);
            req.ContentType = "text/xml";
            if (f["sign"] != TenSign(f, Encoding.UTF8)) return TenXml(TenSignError());
            Order o = Orders.Find(f["sp_billno"]);
            bool paid = o != null && o.Paid;
            NameValueCollection a = new NameValueCollection
            {
                { "ver", f["ver"] }, { "charset", f["charset"] }, { "bargainor_id", f["bargainor_id"] },
                { "pay_result", paid ? "0" : "1" }, { "pay_info", paid ? "OK" : "订单不存在或未支付" }, { "sp_billno", f["sp_billno"] },
                { "transaction_id", paid ? o.Qid : "" }, { "total_fee", paid ? o.Amount.ToString() : "0" }, { "fee_type", "1" },
                { "time_end", paid ? o.PaidTime.ToString("yyyyMMddHHmmss") : "" }, { "attach", f["attach"] }
            };
            a["sign"] = TenSign(a, Encoding.UTF8);
            return TenXml(a);
        }
    }
}
