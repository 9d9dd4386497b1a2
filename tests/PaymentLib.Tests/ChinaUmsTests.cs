using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class ChinaUmsTests
    {
        readonly GatewayFixture gateway;
        public ChinaUmsTests(GatewayFixture gateway) { this.gateway = gateway; }

        PayBaseInfo Shop(string privateKey = "chinaums_merchant_private.pem", string publicKey = "chinaums_bank_public.pem")
        {
            return new PayBaseInfo
            {
                BankType = BankType.MChinaUms, MerId = "898310", FrontPayUri = gateway.Url + "/chinaums/pay", SchUri = gateway.Url + "/chinaums/query",
                FrontEndUrl = "http://shop/return", BackEndUrl = "http://shop/notify",
                AppPram = new Dictionary<string, string> { { "PrivateKeyUrl", GatewayFixture.Key(privateKey) }, { "PublicKeyUrl", GatewayFixture.Key(publicKey) }, { "MerTermId", "T01" }, { "TransCode", "201201" }, { "TransType", "NoticePay" }, { "EffectiveTime", "1800" } },
            };
        }

        /// <summary>A notification as ChinaUMS signs it, with the given key file.</summary>
        static string Notification(string fields, string keyFile)
        {
            object key = new PemReader(new StringReader(File.ReadAllText(GatewayFixture.Key(keyFile)))).ReadObject();
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, (AsymmetricKeyParameter)key);
            byte[] text = Encoding.UTF8.GetBytes(string.Join("&", fields.Split('&').OrderBy(f => f, StringComparer.Ordinal)));
            signer.BlockUpdate(text, 0, text.Length);
            return fields + "&sign=" + HttpUtility.UrlEncode(Convert.ToBase64String(signer.GenerateSignature()));
        }

        [Fact]
        public void PayPlacesTheSignedOrderAndGivesItsTranId()
        {
            string zfdbh;
            string ret = Pay(Shop(), new PayInfo { OrderNumber = "UMS1", OrderTime = DateTime.Now, Je = 1234, SpName = "书" }, out zfdbh);
            Assert.Matches("^[0-9a-f]{32}$", zfdbh);
            Assert.Equal(zfdbh, HttpUtility.ParseQueryString(ret)["tranId"]);
            Assert.Equal("00", HttpUtility.ParseQueryString(ret)["respCode"]);
        }

        [Fact]
        public void SchReadsAPaidOrder()
        {
            gateway.Orders.AddPaid("UMS2", 500);
            CallBackInfo cbi = Sch(Shop(), new SchInfo { OrderNumber = "UMS2", OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(500, cbi.OrderAmount);
            Assert.Equal("QUMS2", cbi.Qid);
        }

        [Fact]
        public void GetPostReadsASignedNotification()
        {
            CallBackInfo cbi = GetPost(Shop(), Web.Post(Notification("merOrderId=UMS3&payTime=20261201101500&status=PAID&tranId=T77&transAmt=1230", "chinaums_bank_private.pem"), Encoding.UTF8));
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal("UMS3", cbi.OrderNumber);
            Assert.Equal("T77", cbi.Qid);
            Assert.Equal(1230, cbi.OrderAmount);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 15, 0), cbi.RespTime);
        }

        [Theory]
        [InlineData("badAnswer", SuccessType.Error)]
        [InlineData("badRequest", SuccessType.Error)]
        [InlineData("unknown", SuccessType.NotFound)]
        [InlineData("badNotify", SuccessType.Error)]
        public void BadSignaturesAndUnknownOrdersAreNotBelieved(string kind, SuccessType expected)
        {
            CallBackInfo cbi = kind == "badNotify"
                ? GetPost(Shop(), Web.Post(Notification("merOrderId=UMS4&payTime=20261201101500&status=PAID&tranId=T78&transAmt=1", "chinaums_merchant_private.pem"), Encoding.UTF8))
                : Sch(kind == "badAnswer" ? Shop(publicKey: "chinaums_merchant_public.pem") : kind == "badRequest" ? Shop("chinaums_bank_private.pem") : Shop(), new SchInfo { OrderNumber = "UMS-none", OrderTime = DateTime.Now });
            Assert.Equal(expected, cbi.Type);
            Assert.Equal(kind == "badRequest" ? "签名错误" : expected == SuccessType.Error ? ErrorMsg.E1003(BankType.MChinaUms) : "订单不存在", cbi.Msg);
        }

        [Fact]
        public void PayWithABadMerchantSignatureGivesNoTranId()
        {
            string zfdbh;
            Exception e = Assert.Throws<Exception>(() => Pay(Shop("chinaums_bank_private.pem"), new PayInfo { OrderNumber = "UMS5", OrderTime = DateTime.Now, Je = 1 }, out zfdbh));
            Assert.Contains("签名错误", e.Message);
        }

        // Until PayLib builds: the steps of PayLib's InitMChinaUmsPay, MChinaUms_pay (with Pay's tranId), MChinaUmsPay_sch and GetPost.
        static MChinaUms.MChinaUmsPay InitMChinaUmsPay(PayBaseInfo bi)
        {
            string privateKeyUrl = PayBase.GetDicKey(bi.AppPram, "PrivateKeyUrl");
            string publicKeyUrl = PayBase.GetDicKey(bi.AppPram, "PublicKeyUrl");
            if (!File.Exists(privateKeyUrl)) throw new Exception("未能找到银联支付对应【private_key.pem】商户私钥文件。");
            string privateKey = MChinaUms.Common.ReadFile(privateKeyUrl);
            if (!File.Exists(publicKeyUrl)) throw new Exception("未能找到银联支付对应【public_key.pem】银商公钥文件。");
            string publicKey = MChinaUms.Common.ReadFile(publicKeyUrl);
            return new MChinaUms.MChinaUmsPay(new MChinaUms.MChinaUmsBaseInfo
            {
                MerId = bi.MerId, MerTermId = PayBase.GetDicKey(bi.AppPram, "MerTermId"), NotifyUrl = bi.BackEndUrl, FrontEndUrl = bi.FrontEndUrl,
                URL = bi.FrontPayUri, TransCode = PayBase.GetDicKey(bi.AppPram, "TransCode"), TransType = PayBase.GetDicKey(bi.AppPram, "TransType"),
                SchUri = bi.SchUri, EffectiveTime = PayBase.GetDicKey(bi.AppPram, "EffectiveTime"), PrivateKey = privateKey, PublicKey = publicKey,
            });
        }

        static string Pay(PayBaseInfo bi, PayInfo info, out string zfdbh)
        {
            info.SpName = PayBase.FixString(info.SpName);
            string ret = InitMChinaUmsPay(bi).Pay(new MChinaUms.MChinaUmsPayInfo { Currtype = info.Currency, Je = info.Je, Orderid = info.OrderNumber, TransTime = info.OrderTime, Priv = info.SpName });
            zfdbh = PayBase.GetTransIdValue(ret, "tranId");
            return ret;
        }

        static CallBackInfo Sch(PayBaseInfo bi, SchInfo info)
        {
            CallBackInfo cbi = InitMChinaUmsPay(bi).MChinaUms_Sch(new MChinaUms.MChinaUmsPaySchInfo { OrderID = info.OrderNumber, Resv = info.Prev ?? "", TransDate = info.OrderTime, transid = info.Qid });
            cbi.BankType = BankType.MChinaUms;
            return cbi;
        }

        static CallBackInfo GetPost(PayBaseInfo bi, HttpContext context)
        {
            CallBackInfo cbi = InitMChinaUmsPay(bi).MChinaUms_GetPost(context);
            cbi.BankType = BankType.MChinaUms;
            return cbi;
        }
    }
}
