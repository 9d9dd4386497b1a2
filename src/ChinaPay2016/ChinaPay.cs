/*
 * Builds, signs and checks ChinaPay messages that are flat name/value sets. Pay and ChinaPay_Sch
 * fill a dictionary and add Signature from Sign. Pay then renders an auto-posting form, while
 * ChinaPay_Sch sends the set and hands the reply to Read. ChinaPay2016_GetPost passes a
 * notification form straight to Read, which runs Verify before touching any field. Sign and Verify
 * hash the same SignText string, and both load their certificate from ConfigDir on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace PaymentLib.ChinaPay2016
{
    /// <summary>
    /// ChinaPay 2016版：字段按名排序成 k=v&amp;... 用ConfigDir中的商户证书签名(SHA512withRSA，Base64)，用ChinaPay证书验签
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
            param["Version"] = "20140728";
            param["MerId"] = baseInfo.Merid;
            param["MerOrderNo"] = info.Orderid;
            param["TranDate"] = info.TransTime.ToString("yyyyMMdd");
            param["TranTime"] = info.TransTime.ToString("HHmmss");
            param["OrderAmt"] = info.Je.ToString();//分
            // USD maps to "USD", GANGB to "HKD", and every other currency to "CNY".
            param["CurryNo"] = info.Currtype == CurrencyType.USD ? "USD" : info.Currtype == CurrencyType.GANGB ? "HKD" : "CNY";
            param["TranType"] = "0001";
            param["BusiType"] = "0001";
            param["AccessType"] = "0";
            param["BankInstNo"] = baseInfo.GateId;
            param["MerPageUrl"] = baseInfo.Fountbackuri;
            param["MerBgUrl"] = baseInfo.Backuri;
            param["CommodityMsg"] = info.CommodityMsg;
            param["RemoteAddr"] = info.RemoteAddr;
            param["MerResv"] = info.Priv;
            // A TimeOut below one minute leaves PayTimeOut out; 150 seconds is sent as "2".
            if (info.TimeOut.TotalMinutes >= 1)
            {
                param["PayTimeOut"] = ((int)info.TimeOut.TotalMinutes).ToString();//分钟
            }
            // Must run after every other field is set, since SignText covers the whole dictionary
            // except Signature itself.
            param["Signature"] = Sign(param);
            return China.ChinaPay.CreateForm(baseInfo.Payuri, param);
        }

        /// <summary>
        /// 查询
        /// </summary>
        public CallBackInfo ChinaPay_Sch(ChinaPaySchInfo info)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["Version"] = "20140728";
            param["MerId"] = baseInfo.Merid;
            param["MerOrderNo"] = info.OrderID;
            param["TranDate"] = info.TransDate.ToString("yyyyMMdd");
            param["TranType"] = "0502";
            param["BusiType"] = "0001";
            param["TranReserved"] = info.Resv;
            param["Signature"] = Sign(param);
            // Values are signed raw but sent URL-encoded in BaseEncoding; a null value goes as an
            // empty string.
            string data = string.Join("&", param.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value ?? "", BaseEncoding)));
            string rep = China.ChinaPay.Post(baseInfo.Schuri, data);
            // The reply is a query string and gets the same signature check as a notification.
            CallBackInfo call = Read(HttpUtility.ParseQueryString(rep, BaseEncoding));
            if (call.Type != SuccessType.Success)
            {
                log.Info("ChinaPay2016返回结果", rep);
            }
            return call;
        }

        /// <summary>
        /// 读取并验证ChinaPay的通知
        /// </summary>
        public CallBackInfo ChinaPay2016_GetPost(HttpContext context)
        {
            return Read(context.Request.Form);
        }

        CallBackInfo Read(NameValueCollection form)
        {
            // Null keys, such as a bare token with no '=', are dropped so ToDictionary does not
            // throw.
            Dictionary<string, string> rep = form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]);
            CallBackInfo call = new CallBackInfo();
            if (!Verify(rep))
            {
                call.Type = SuccessType.Error;
                call.Msg = ErrorMsg.E1003(BankType.ChinaPay2016);
                return call;
            }
            // respCode is looked up with "0000" as the fallback, so a reply without it goes on to
            // the order fields.
            string respCode = GetDicKey(rep, "respCode", "0000");
            if (respCode != "0000")
            {
                call.Type = SuccessType.Fail;
                call.Msg = "[" + respCode + "]" + GetDicKey(rep, "respMsg");
                return call;
            }
            // OrderStatus "0000" means Success; any other status is Wait, not Fail. OrderStatus,
            // MerOrderNo, OrderAmt, CurryNo and TranDate are read by indexer, so a verified reply
            // lacking one throws KeyNotFoundException.
            call.Type = rep["OrderStatus"] == "0000" ? SuccessType.Success : SuccessType.Wait;
            call.Msg = rep["OrderStatus"];
            call.OrderNumber = rep["MerOrderNo"];
            call.Qid = GetDicKey(rep, "AcqSeqId");
            call.OrderAmount = GetInt(rep["OrderAmt"]);
            call.OrderCurrency = rep["CurryNo"] == "CNY" ? CurrencyType.RMB : rep["CurryNo"] == "USD" ? CurrencyType.USD : rep["CurryNo"] == "HKD" ? CurrencyType.GANGB : CurrencyType.Other;
            // TranDate and TranTime are joined and parsed as yyyyMMddHHmmss; a missing TranTime
            // falls back to "000000", giving midnight of TranDate.
            call.RespTime = DateTime.ParseExact(rep["TranDate"] + GetDicKey(rep, "TranTime", "000000"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // MerResv from a pay notification comes first; otherwise TranReserved, which the query
            // sends, is used.
            call.CupReserved = GetDicKey(rep, "MerResv", GetDicKey(rep, "TranReserved"));
            return call;
        }

        static byte[] SignText(Dictionary<string, string> param)
        {
            // Drops Signature and null or empty values, sorts by key with ordinal comparison and
            // joins raw key=value pairs with '&': {MerId=1, CurryNo=CNY, MerResv=""} gives
            // "CurryNo=CNY&MerId=1". Ordinal order puts every upper-case initial before any
            // lower-case one.
            return BaseEncoding.GetBytes(string.Join("&", param.Where(p => p.Key != "Signature" && !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)));
        }

        string Sign(Dictionary<string, string> param)
        {
            Pkcs12Store store;
            // Throws IndexOutOfRangeException when the folder holds no .pfx file.
            using (FileStream fs = File.OpenRead(Directory.GetFiles(baseInfo.ConfigDir, "*.pfx")[0]))
            {
                store = new Pkcs12Store(fs, (baseInfo.PirkeyPwd ?? "").ToCharArray());
            }
            // Signs with the key of the first alias that has a key entry; First throws if none
            // has.
            string alias = store.Aliases.Cast<string>().First(a => store.IsKeyEntry(a));
            ISigner signer = SignerUtilities.GetSigner("SHA512withRSA");
            signer.Init(true, store.GetKey(alias).Key);
            byte[] b = SignText(param);
            signer.BlockUpdate(b, 0, b.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        bool Verify(Dictionary<string, string> param)
        {
            X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Directory.GetFiles(baseInfo.ConfigDir, "*.cer")[0]));
            ISigner signer = SignerUtilities.GetSigner("SHA512withRSA");
            signer.Init(false, cert.GetPublicKey());
            byte[] b = SignText(param);
            signer.BlockUpdate(b, 0, b.Length);
            // Any failure here, such as a missing Signature (KeyNotFoundException) or bad Base64,
            // counts as a failed check, which Read reports as Error.
            try
            {
                return signer.VerifySignature(Convert.FromBase64String(param["Signature"]));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
