/*
 * Exchanges form-encoded name/value messages with the 银商 gateway. Send signs a request with the
 * merchant private key and sends it. It then parses the name=value reply and checks it with the
 * gateway public key. Pay and MChinaUms_Sch build their fields and go through Send, while
 * MChinaUms_GetPost verifies an incoming notification directly. Sign and Verify hash the same
 * SignText string, and ReadResult maps the payment fields of a reply or notification onto a
 * CallBackInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace PaymentLib.MChinaUms
{
    /// <summary>
    /// 银商：请求用商户私钥签名(SHA256withRSA)，应答和通知用银商公钥验签
    /// </summary>
    public class MChinaUmsPay : PayBase
    {
        MChinaUmsBaseInfo baseInfo;

        public MChinaUmsPay(MChinaUmsBaseInfo info)
        {
            baseInfo = info;
        }

        /// <summary>
        /// 按字段名排序的非空字段(sign除外)，name=value以&amp;连接
        /// </summary>
        static byte[] SignText(IDictionary<string, string> fields)
        {
            // {merId=1, transAmt=100, orderDesc=""} gives "merId=1&transAmt=100"; values stay raw,
            // not URL-encoded.
            return Encoding.UTF8.GetBytes(string.Join("&", fields.Where(f => !string.IsNullOrEmpty(f.Value) && f.Key != "sign")
                .OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value)));
        }

        /// <summary>
        /// 读取PEM密钥(私钥可为PKCS#1或PKCS#8)
        /// </summary>
        static AsymmetricKeyParameter ReadKey(string pem)
        {
            object key = new PemReader(new StringReader(pem)).ReadObject();
            // A PKCS#1 private key PEM reads as a key pair and yields its private half; PKCS#8
            // private and public key PEMs read as a single key.
            return key is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)key).Private : (AsymmetricKeyParameter)key;
        }

        string Sign(IDictionary<string, string> fields)
        {
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, ReadKey(baseInfo.PrivateKey));
            byte[] text = SignText(fields);
            signer.BlockUpdate(text, 0, text.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        bool Verify(Dictionary<string, string> fields)
        {
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(false, ReadKey(baseInfo.PublicKey));
            byte[] text = SignText(fields);
            signer.BlockUpdate(text, 0, text.Length);
            // Nothing here catches errors, so a sign value that is not valid Base64 throws out of
            // Verify instead of returning false.
            return signer.VerifySignature(Convert.FromBase64String(GetDicKey(fields, "sign")));
        }

        static Dictionary<string, string> ToDictionary(NameValueCollection values)
        {
            // Null keys from the collection are dropped so ToDictionary does not throw.
            return values.AllKeys.Where(k => k != null).ToDictionary(k => k, k => values[k]);
        }

        /// <summary>
        /// 签名后提交，Data为应答字段，OtherData为应答原文，IsSuccess为银商签名是否正确
        /// </summary>
        PayMessage Send(string url, Dictionary<string, string> fields)
        {
            // Writes sign into the caller's dictionary; SignText skips that key, so it is not part
            // of what is signed.
            fields["sign"] = Sign(fields);
            // Null values are sent as empty strings.
            string body = string.Join("&", fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value ?? "", Encoding.UTF8)));
            using (HttpWebResponse response = GetResponse(url, body, Encoding.UTF8))
            {
                string text = new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                log.Info("银商返回", text);
                Dictionary<string, string> ret = ToDictionary(HttpUtility.ParseQueryString(text, Encoding.UTF8));
                // IsSuccess covers only the signature; callers check respCode themselves.
                return new PayMessage { IsSuccess = Verify(ret), Msg = GetDicKey(ret, "respMsg"), Data = ret, OtherData = text };
            }
        }

        /// <summary>
        /// 在URL下单，返回银商签名的应答(name=value&amp;...，其中tranId为银商交易号)
        /// </summary>
        public string Pay(MChinaUmsPayInfo info)
        {
            Dictionary<string, string> req = new Dictionary<string, string>();
            req["merId"] = baseInfo.MerId;
            req["merTermId"] = baseInfo.MerTermId;
            req["transCode"] = baseInfo.TransCode;
            req["transType"] = baseInfo.TransType;
            req["merOrderId"] = info.Orderid;
            req["transAmt"] = info.Je.ToString();
            req["orderTime"] = info.TransTime.ToString("yyyyMMddHHmmss");
            req["effectiveTime"] = baseInfo.EffectiveTime;
            req["orderDesc"] = info.Priv;
            req["notifyUrl"] = baseInfo.NotifyUrl;
            req["frontUrl"] = baseInfo.FrontEndUrl;
            PayMessage msg = Send(baseInfo.URL, req);
            if (!msg.IsSuccess)
            {
                // A reply that fails verification throws E1003 whatever its respCode.
                throw new Exception(ErrorMsg.E1003(BankType.MChinaUms));
            }
            // Only respCode "00" counts as an accepted order.
            if (GetDicKey((Dictionary<string, string>)msg.Data, "respCode") != "00")
            {
                throw new Exception("银商下单失败:" + msg.Msg);
            }
            // Returns the raw reply text, not the parsed fields.
            return (string)msg.OtherData;
        }

        /// <summary>
        /// 读取银商应答或通知中的支付结果
        /// </summary>
        static void ReadResult(Dictionary<string, string> data, CallBackInfo cbi)
        {
            // Only status PAID is Success; any other status is Wait here, and callers may change
            // it.
            cbi.Type = GetDicKey(data, "status") == "PAID" ? SuccessType.Success : SuccessType.Wait;
            cbi.OrderNumber = GetDicKey(data, "merOrderId");
            cbi.Qid = GetDicKey(data, "tranId");
            cbi.OrderAmount = GetInt(GetDicKey(data, "transAmt"));
            cbi.OrderCurrency = CurrencyType.RMB;
            // payTime must be exactly yyyyMMddHHmmss, or ParseExact throws.
            cbi.RespTime = DateTime.ParseExact(GetDicKey(data, "payTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 在SchUri查询订单
        /// </summary>
        public CallBackInfo MChinaUms_Sch(MChinaUmsPaySchInfo info)
        {
            Dictionary<string, string> req = new Dictionary<string, string>();
            req["merId"] = baseInfo.MerId;
            req["merTermId"] = baseInfo.MerTermId;
            req["merOrderId"] = info.OrderID;
            req["tranId"] = info.transid;
            req["orderDate"] = info.TransDate.ToString("yyyyMMdd");
            req["reserved"] = info.Resv;
            PayMessage msg = Send(baseInfo.SchUri, req);
            Dictionary<string, string> ret = (Dictionary<string, string>)msg.Data;

            CallBackInfo cbi = new CallBackInfo();
            // Taken from the request, so it is set even when the reply is rejected.
            cbi.OrderNumber = info.OrderID;
            cbi.Msg = msg.Msg;
            // Checked in order: a bad signature is Error with E1003, respCode "01" is NotFound,
            // and any other code but "00" is Error carrying respMsg. Only "00" reads the payment
            // fields.
            if (!msg.IsSuccess)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(BankType.MChinaUms);
            }
            else if (GetDicKey(ret, "respCode") == "01")
            {
                cbi.Type = SuccessType.NotFound;
            }
            else if (GetDicKey(ret, "respCode") != "00")
            {
                cbi.Type = SuccessType.Error;
            }
            else
            {
                ReadResult(ret, cbi);
            }
            return cbi;
        }

        /// <summary>
        /// 读取并验证银商的支付结果通知
        /// </summary>
        public CallBackInfo MChinaUms_GetPost(HttpContext context)
        {
            // Only the exact upper-case method "POST" reads the form; every other method reads the
            // query string.
            Dictionary<string, string> data = ToDictionary(context.Request.HttpMethod == "POST" ? context.Request.Form : context.Request.QueryString);
            log.Info("银商通知", data);
            CallBackInfo cbi = new CallBackInfo();
            if (!Verify(data))
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1003(BankType.MChinaUms);
                return cbi;
            }
            ReadResult(data, cbi);
            // A notification reports only Success or Fail: the Wait that ReadResult gives any
            // status but PAID becomes Fail.
            if (cbi.Type != SuccessType.Success) cbi.Type = SuccessType.Fail;
            // Msg is set from respMsg after the fields are read.
            cbi.Msg = GetDicKey(data, "respMsg");
            return cbi;
        }
    }
}
