// Stand-in for the card network's 2015 / B2B / WTZPay back services (query, txnType 00, and, at the
// refund addresses only, refund, txnType 04): checks the merchant's signature (union_merchant.cer),
// answers from the order book in key=value form signed with the bank test certificate (union_bank.pfx).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        [Route("/union2015/query")]
        [Route("/union2015/refund")]
        [Route("/unionb2b/query")]
        [Route("/unionb2b/refund")]
        [Route("/wtz/query")]
        string Union2015Trans(GatewayRequest req)
        {
            NameValueCollection form = req.Form(Encoding.UTF8);
            Dictionary<string, string> f = form.AllKeys.ToDictionary(k => k, k => form[k]);
            Dictionary<string, string> a = new Dictionary<string, string>();
            foreach (string k in new[] { "version", "encoding", "signMethod", "txnType", "txnSubType", "bizType", "accessType", "merId", "orderId", "txnTime", "txnAmt", "reqReserved" })
            {
                if (f.ContainsKey(k)) a[k] = f[k];
            }
            X509Certificate2 merchant = new X509Certificate2(Path.Combine(KeysDir, "union_merchant.cer"));
            string signature;
            // Verifies SHA256withRSA over the sorted text itself, whereas the card network's 5.1.0
            // signature is taken over that text's hex SHA-256 digest; answers are signed the same
            // way here.
            bool signed = f.TryGetValue("signature", out signature) && f.ContainsKey("certId") && f["certId"] == UnionCertId(merchant)
                && merchant.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(UnionSignText(f)), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            if (!signed)
            {
                a["respCode"] = "11";
                a["respMsg"] = "验证签名失败";
            }
            else if (f["txnType"] == "04" && req.Raw.Url.AbsolutePath.EndsWith("/refund"))
            {
                string qid = f.ContainsKey("origQryId") ? f["origQryId"] : "";
                Order o = qid.StartsWith("Q") ? Orders.Find(qid.Substring(1)) : null;
                int amount;
                // The refund is settled here at once, whereas the card network only accepts it in
                // this answer and reports the result to the backUrl later.
                bool ok = o != null && o.Qid == qid && int.TryParse(f["txnAmt"], out amount) && Orders.Refund(o.OrderNumber, amount);
                a["origQryId"] = qid;
                a["queryId"] = "R" + f["orderId"];
                a["respCode"] = ok ? "00" : "35";
                a["respMsg"] = ok ? "成功" : "原交易不存在或状态不正确";
            }
            else
            {
                Order o = Orders.Find(f["orderId"]);
                bool paid = o != null && o.Paid;
                a["respCode"] = paid ? "00" : "34";
                a["respMsg"] = paid ? "成功" : "查无此交易";
                if (paid)
                {
                    a["origRespCode"] = "00";
                    a["queryId"] = o.Qid;
                    a["txnAmt"] = o.Amount.ToString();
                    a["txnTime"] = o.PaidTime.ToString("yyyyMMddHHmmss");
                }
            }
            UnionSign(a, KeysDir);
            return string.Join("&", a.Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>Signs the fields with the bank test certificate (test code signs notifications with it too).</summary>
        public static void UnionSign(Dictionary<string, string> a, string keysDir)
        {
            X509Certificate2 bank = new X509Certificate2(Path.Combine(keysDir, "union_bank.pfx"), "000000", X509KeyStorageFlags.Exportable);
            a["certId"] = UnionCertId(bank);
            a["signature"] = Convert.ToBase64String(bank.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes(UnionSignText(a)), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        static string UnionCertId(X509Certificate2 cert)
        {
            return Convert.ToInt64(cert.SerialNumber, 16).ToString();
        }

        static string UnionSignText(Dictionary<string, string> f)
        {
            return string.Join("&", f.Where(p => p.Key != "signature").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }
    }
}
