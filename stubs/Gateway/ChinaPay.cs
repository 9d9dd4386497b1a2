// Stand-in for ChinaPay's query and refund services and ChinaPay 2016's query service (not the
// bank): checks the merchant's signature with stubs/keys/chinapay_merchant.cer and answers from the
// order book, signed with the bank-side test key stubs/keys/chinapay_bank.pfx.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace PaymentLib.Gateway
{
    /// <summary>ChinaPay's signatures: SHA1withRSA in hex over joined fields; 2016: SHA512withRSA in Base64 over sorted k=v&amp;...</summary>
    public static class ChinaPaySigner
    {
        public static string Sign(string pfx, string text)
        {
            // The bank-side test key is opened with the fixed password "123456", and every
            // signature made here comes from that one key file.
            using (RSA rsa = new X509Certificate2(pfx, "123456").GetRSAPrivateKey())
            {
                return BitConverter.ToString(rsa.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)).Replace("-", "");
            }
        }

        public static bool Verify(string cer, string text, string hex)
        {
            byte[] sig = new byte[(hex ?? "").Length / 2];
            for (int i = 0; i < sig.Length; i++) sig[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            using (RSA rsa = new X509Certificate2(cer).GetRSAPublicKey())
            {
                return rsa.VerifyData(Encoding.UTF8.GetBytes(text), sig, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }

        static byte[] Text2016(NameValueCollection f)
        {
            return Encoding.UTF8.GetBytes(string.Join("&", f.AllKeys.Where(k => k != "Signature" && !string.IsNullOrEmpty(f[k]))
                .OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + f[k])));
        }

        /// <summary>Adds Signature and returns the fields url-encoded as k=v&amp;...</summary>
        public static string Sign2016(string pfx, NameValueCollection f)
        {
            using (RSA rsa = new X509Certificate2(pfx, "123456").GetRSAPrivateKey())
            {
                f["Signature"] = Convert.ToBase64String(rsa.SignData(Text2016(f), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1));
            }
            return string.Join("&", f.AllKeys.Select(k => k + "=" + HttpUtility.UrlEncode(f[k], Encoding.UTF8)));
        }

        public static bool Verify2016(string cer, NameValueCollection f)
        {
            using (RSA rsa = new X509Certificate2(cer).GetRSAPublicKey())
            {
                try { return rsa.VerifyData(Text2016(f), Convert.FromBase64String(f["Signature"] ?? ""), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1); }
                catch (FormatException) { return false; }
            }
        }
    }

    public partial class GatewayServer
    {
        string ChinaPayBank { get { return Path.Combine(KeysDir, "chinapay_bank.pfx"); } }
        string ChinaPayMerchant { get { return Path.Combine(KeysDir, "chinapay_merchant.cer"); } }

        [Route("/chinapay/query")]
        string ChinaPayQuery(GatewayRequest req)
        {
            NameValueCollection f = req.Form(Encoding.UTF8);
            if (!ChinaPaySigner.Verify(ChinaPayMerchant, f["MerId"] + f["TransDate"] + f["OrdId"] + f["TransType"], f["ChkValue"]))
                return "ResponeseCode=1&Message=ChkValue error";
            Order o = Orders.Find(f["OrdId"]);
            if (o == null || !o.Paid) return "ResponeseCode=2&Message=order not found";
            // In this stub TransStat 1001 and CuryId 156 are fixed, and only a paid order from the
            // order book is answered; an unknown or unpaid order gives ResponeseCode=2.
            string s = f["MerId"] + o.OrderNumber + o.Amount.ToString("D12") + "156" + o.PaidTime.ToString("yyyyMMdd") + f["TransType"] + "1001";
            return "ResponeseCode=0&MerId=" + f["MerId"] + "&OrdId=" + o.OrderNumber + "&TransAmt=" + o.Amount.ToString("D12") + "&CuryId=156&TransDate="
                + o.PaidTime.ToString("yyyyMMdd") + "&TransType=" + f["TransType"] + "&TransStat=1001&GateId=&Priv1="
                + HttpUtility.UrlEncode(f["Resv"]) + "&ChkValue=" + ChinaPaySigner.Sign(ChinaPayBank, s);
        }

        [Route("/chinapay/refund")]
        string ChinaPayRefund(GatewayRequest req)
        {
            NameValueCollection f = req.Form(Encoding.UTF8);
            if (!ChinaPaySigner.Verify(ChinaPayMerchant, f["MerID"] + f["TransDate"] + f["TransType"] + f["OrderId"] + f["RefundAmount"] + f["Priv1"], f["ChkValue"]))
                return "ResponseCode=1&Message=ChkValue error";
            if (!Orders.Refund(f["OrderId"], int.Parse(f["RefundAmount"]))) return "ResponseCode=2&Message=refund refused";
            // ProcessDate and SendTime come from this stub's clock, and Status is fixed at 1 once
            // the order book accepts the refund.
            string date = DateTime.Now.ToString("yyyyMMdd");
            string s = f["MerID"] + date + f["TransType"] + f["OrderId"] + f["RefundAmount"] + "1" + f["Priv1"];
            return "ResponseCode=0&MerID=" + f["MerID"] + "&ProcessDate=" + date + "&SendTime=" + DateTime.Now.ToString("HHmmss") + "&TransType=" + f["TransType"]
                + "&OrderId=" + f["OrderId"] + "&RefundAmount=" + f["RefundAmount"] + "&Status=1&Priv1=" + f["Priv1"] + "&CheckValue=" + ChinaPaySigner.Sign(ChinaPayBank, s);
        }

        [Route("/chinapay2016/query")]
        string ChinaPay2016Query(GatewayRequest req)
        {
            NameValueCollection f = req.Form(Encoding.UTF8);
            NameValueCollection a = new NameValueCollection();
            Order o = Orders.Find(f["MerOrderNo"]);
            if (!ChinaPaySigner.Verify2016(ChinaPayMerchant, f)) { a["respCode"] = "9004"; a["respMsg"] = "Signature error"; }
            else if (o == null || !o.Paid) { a["respCode"] = "1003"; a["respMsg"] = "order not found"; }
            else
            {
                a["respCode"] = "0000";
                a["MerId"] = f["MerId"];
                a["MerOrderNo"] = o.OrderNumber;
                a["TranDate"] = o.PaidTime.ToString("yyyyMMdd");
                a["TranTime"] = o.PaidTime.ToString("HHmmss");
                a["OrderAmt"] = o.Amount.ToString();
                a["CurryNo"] = "CNY";
                // OrderStatus is fixed at 0000 for any paid order, whatever amount has been
                // refunded from it.
                a["OrderStatus"] = "0000";
                a["AcqSeqId"] = o.Qid;
                a["TranReserved"] = f["TranReserved"];
            }
            return ChinaPaySigner.Sign2016(ChinaPayBank, a);
        }
    }
}
