/*
 * Handles ChinaPay payment, order query, refund and incoming notifications, taking the merchant
 * ID, URLs and PEM key paths from the ChinaBaseInfo given to the constructor. Outgoing requests
 * are signed by joining chosen field values in a fixed order and signing that string with the
 * private key. Each reply or notification is checked the same way against the public key before
 * any of its fields are used. Pay returns an auto-submitting form built by CreateForm, while the
 * query and refund POST through Post, extract fields with Fields and map status codes onto a
 * CallBackInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace PaymentLib.China
{
    /// <summary>
    /// ChinaPay支付：字段串用商户私钥签名(SHA1withRSA，十六进制)，ChinaPay的应答和通知用其公钥验签
    /// </summary>
    public class ChinaPay : PayBase
    {
        ChinaBaseInfo baseInfo;

        public ChinaPay(ChinaBaseInfo info)
        {
            baseInfo = info;
        }

        /// <summary>
        /// 支付：自动提交到Payuri的表单
        /// </summary>
        public string Pay(ChinaPayInfo info)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["MerId"] = baseInfo.Merid;
            param["OrdId"] = info.Orderid;
            // The amount in fen is padded to twelve digits, so Je 12345 becomes "000000012345".
            // The same padded text is what gets signed.
            param["TransAmt"] = info.Je.ToString("D12");//分
            param["CuryId"] = CuryId(info.Currtype);
            param["TransDate"] = info.TransTime.ToString("yyyyMMdd");
            param["TransType"] = "0001";
            param["Version"] = "20070129";
            param["BgRetUrl"] = baseInfo.Backuri;
            param["PageRetUrl"] = baseInfo.Fountbackuri;
            param["GateId"] = baseInfo.GateId;
            param["Priv1"] = info.Priv;
            // The signed string is the values alone, joined in this order with no separators.
            // BgRetUrl, PageRetUrl, GateId and Version are sent but not signed, and the order must
            // match the one the receiver checks.
            param["ChkValue"] = Sign(param["MerId"] + param["OrdId"] + param["TransAmt"] + param["CuryId"] + param["TransDate"] + param["TransType"] + param["Priv1"]);
            return CreateForm(baseInfo.Payuri, param);
        }

        /// <summary>
        /// 查询
        /// </summary>
        public CallBackInfo ChinaPay_Sch(ChinaPaySchInfo info)
        {
            string transDate = info.TransDate.ToString("yyyyMMdd");
            // The query signs a different order from Pay: MerId, date, OrdId, then the fixed type
            // 0001. Resv is URL-encoded, while the other values are sent raw.
            string data = "MerId=" + baseInfo.Merid + "&TransType=0001&OrdId=" + info.OrderID + "&TransDate=" + transDate
                + "&Version=20060831&Resv=" + HttpUtility.UrlEncode(info.Resv, BaseEncoding)
                + "&ChkValue=" + Sign(baseInfo.Merid + transDate + info.OrderID + "0001");
            string rep = Post(baseInfo.Schuri, data);
            CallBackInfo call = new CallBackInfo();
            // Any code other than "0" stops before the signature check and returns Fail, with the
            // whole reply in Msg.
            if (GetTransIdValue(rep, "ResponeseCode") != "0")
            {
                call.Type = SuccessType.Fail;
                call.Msg = "查询失败,返回报文=[" + rep + "]";
                return call;
            }
            // Values come back URL-decoded in the listed order, so f[1] is OrdId, f[2] TransAmt,
            // f[3] CuryId, f[4] TransDate and f[6] TransStat. Verification joins them in that same
            // order.
            string[] f = Fields(rep, "MerId", "OrdId", "TransAmt", "CuryId", "TransDate", "TransType", "TransStat");
            if (!Verify(string.Concat(f), GetTransIdValue(rep, "ChkValue")))
            {
                call.Type = SuccessType.Error;
                call.Msg = ErrorMsg.E1003(BankType.ChinaPay);
                return call;
            }
            // Only TransStat 1001 counts as paid. Msg carries the raw status in either case.
            call.Type = f[6] == "1001" ? SuccessType.Success : SuccessType.Fail;
            call.Msg = f[6];
            call.OrderNumber = f[1];
            call.OrderAmount = GetInt(f[2]);
            call.OrderCurrency = Currency(f[3]);
            call.RespTime = DateTime.ParseExact(f[4], "yyyyMMdd", CultureInfo.InvariantCulture);
            call.CupReserved = GetTransIdValue(rep, "Priv1");
            return call;
        }

        /// <summary>
        /// 退款
        /// </summary>
        public CallBackInfo ChinaPay_Refound(ChinaPayRefoundInfo info)
        {
            string transDate = info.TransDate.ToString("yyyyMMdd");
            string amount = info.Je.ToString("D12");
            // The refund is signed in this order: MerID, date, 0002, OrderId, the twelve-digit
            // amount, then Refoundorderid, which is also sent as Priv1.
            string data = "MerID=" + baseInfo.Merid + "&TransDate=" + transDate + "&TransType=0002&OrderId=" + info.Orderid
                + "&RefundAmount=" + amount + "&Priv1=" + info.Refoundorderid + "&Version=20070129"
                + "&ReturnURL=" + HttpUtility.UrlEncode(baseInfo.Fountbackuri, BaseEncoding)
                + "&ChkValue=" + Sign(baseInfo.Merid + transDate + "0002" + info.Orderid + amount + info.Refoundorderid);
            string rep = Post(baseInfo.Refounduri, data);
            CallBackInfo call = new CallBackInfo();
            // The refund reply reads its code from ResponseCode and its signature from CheckValue,
            // which are different keys from the ones the query reads.
            if (GetTransIdValue(rep, "ResponseCode") != "0")
            {
                call.Type = SuccessType.Fail;
                call.Msg = ErrorMsg.E1005(BankType.ChinaPay) + ",返回报文=[" + rep + "]";
                return call;
            }
            // Seven values in signing order: f[1] ProcessDate, f[3] OrderId, f[4] RefundAmount,
            // f[5] Status and f[6] Priv1.
            string[] f = Fields(rep, "MerID", "ProcessDate", "TransType", "OrderId", "RefundAmount", "Status", "Priv1");
            if (!Verify(string.Concat(f), GetTransIdValue(rep, "CheckValue")))
            {
                call.Type = SuccessType.Error;
                call.Msg = ErrorMsg.E1003(BankType.ChinaPay);
                return call;
            }
            // For refunds, success is Status "1", not the 1001 used for payments.
            call.Type = f[5] == "1" ? SuccessType.Success : SuccessType.Fail;
            call.Msg = f[5];
            call.OrderNumber = f[3];
            call.CupReserved = f[6];
            call.OrderAmount = GetInt(f[4]);
            call.RespTime = DateTime.ParseExact(f[1], "yyyyMMdd", CultureInfo.InvariantCulture);
            return call;
        }

        /// <summary>
        /// 读取并验证ChinaPay的通知
        /// </summary>
        public CallBackInfo ChinaPay_GetPost(HttpContext context)
        {
            HttpRequest r = context.Request;
            CallBackInfo call = new CallBackInfo();
            // The lower-case notification form fields are joined in this order and checked before
            // any value is read. Priv1 is read afterwards but is not covered by the signature.
            if (!Verify(r.Form["merid"] + r.Form["orderno"] + r.Form["amount"] + r.Form["currencycode"] + r.Form["transdate"]
                + r.Form["transtype"] + r.Form["status"], r.Form["checkvalue"]))
            {
                call.Type = SuccessType.Error;
                call.Msg = ErrorMsg.E1003(BankType.ChinaPay);
                return call;
            }
            call.Type = r.Form["status"] == "1001" ? SuccessType.Success : SuccessType.Fail;
            call.Msg = r.Form["status"];
            call.OrderNumber = r.Form["orderno"];
            call.OrderAmount = GetInt(r.Form["amount"]);
            call.OrderCurrency = Currency(r.Form["currencycode"]);
            call.RespTime = DateTime.ParseExact(r.Form["transdate"], "yyyyMMdd", CultureInfo.InvariantCulture);
            call.CupReserved = r.Form["Priv1"];
            return call;
        }

        static CurrencyType Currency(string curyId)
        {
            // Maps numeric currency codes: 840 to USD, 344 to GANGB and 156 to RMB. Anything else,
            // including null, maps to Other.
            return curyId == "840" ? CurrencyType.USD : curyId == "344" ? CurrencyType.GANGB : curyId == "156" ? CurrencyType.RMB : CurrencyType.Other;
        }

        static string[] Fields(string rep, params string[] names)
        {
            // Each value is looked up in the raw reply and URL-decoded, so signatures are checked
            // over the decoded text. The result keeps the order of names.
            return Array.ConvertAll(names, n => HttpUtility.UrlDecode(GetTransIdValue(rep, n), BaseEncoding));
        }

        /// <summary>
        /// POST到ChinaPay并读出应答
        /// </summary>
        internal static string Post(string url, string data)
        {
            // The reply is decoded with BaseEncoding and trimmed, so trailing whitespace does not
            // end up in the last field.
            using (StreamReader sr = new StreamReader(GetResponse(url, data, BaseEncoding).GetResponseStream(), BaseEncoding))
            {
                return sr.ReadToEnd().Trim();
            }
        }

        /// <summary>
        /// 自动提交的表单
        /// </summary>
        internal static string CreateForm(string action, Dictionary<string, string> param)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + BaseEncoding.WebName + "\" /></head>");
            sb.Append("<body onload=\"document.forms[0].submit();\"><form action=\"" + action + "\" method=\"post\">");
            foreach (KeyValuePair<string, string> p in param)
            {
                // Values are attribute-encoded so that quotes or ampersands in the data cannot end
                // the value early. Keys and the action are written as is.
                sb.Append("<input type=\"hidden\" name=\"" + p.Key + "\" value=\"" + HttpUtility.HtmlAttributeEncode(p.Value) + "\" />");
            }
            sb.Append("</form></body></html>");
            return sb.ToString();
        }

        string Sign(string text)
        {
            object key;
            // The PEM file is reread on every call. It may hold a key pair, in which case its
            // private half is used, or a bare private key.
            using (StreamReader sr = new StreamReader(baseInfo.Pirkey))
            {
                key = new PemReader(sr).ReadObject();
            }
            ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
            signer.Init(true, key is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)key).Private : (AsymmetricKeyParameter)key);
            byte[] b = BaseEncoding.GetBytes(text);
            signer.BlockUpdate(b, 0, b.Length);
            // Returns the signature as upper-case hex, for example 256 characters for a 1024-bit
            // key.
            return Hex.ToHexString(signer.GenerateSignature()).ToUpper();
        }

        bool Verify(string text, string chkValue)
        {
            AsymmetricKeyParameter key;
            using (StreamReader sr = new StreamReader(baseInfo.Pubkey))
            {
                key = (AsymmetricKeyParameter)new PemReader(sr).ReadObject();
            }
            ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
            signer.Init(false, key);
            byte[] b = BaseEncoding.GetBytes(text);
            signer.BlockUpdate(b, 0, b.Length);
            // Malformed or missing hex in chkValue makes decoding throw; this is reported as a
            // failed check rather than an exception.
            try
            {
                return signer.VerifySignature(Hex.Decode(chkValue));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
