/*
 * Tests the MChinaUms path, where requests, answers and notifications are RSA-signed with PEM
 * keys. Shop takes key file names so a test can swap in the wrong private or public key.
 * Notification signs as the bank does: SHA256withRSA over the fields sorted ordinally and joined
 * by '&', with the Base64 signature URL-encoded and appended. Pay returns the gateway's answer as
 * a query string and gives the tranId through its out parameter.
 */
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

        /// <summary>
        /// The defaults are the matching keys. Passing the bank private key as the merchant key
        /// makes the gateway reject the request; passing the merchant public key keeps the library
        /// from verifying the answer.
        /// </summary>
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
            // The fields are sorted before signing, but the unsorted original is what gets sent.
            byte[] text = Encoding.UTF8.GetBytes(string.Join("&", fields.Split('&').OrderBy(f => f, StringComparer.Ordinal)));
            signer.BlockUpdate(text, 0, text.Length);
            // URL-encoding keeps '+', '/' and '=' of the Base64 signature intact in the form body.
            return fields + "&sign=" + HttpUtility.UrlEncode(Convert.ToBase64String(signer.GenerateSignature()));
        }

        [Fact]
        public void PayPlacesTheSignedOrderAndGivesItsTranId()
        {
            string zfdbh;
            string ret = new PayLib(Shop()).Pay(new PayInfo { OrderNumber = "UMS1", OrderTime = DateTime.Now, Je = 1234, SpName = "书" }, out zfdbh);
            // The out value must be 32 lower-case hex characters and equal tranId in the answer,
            // with respCode "00".
            Assert.Matches("^[0-9a-f]{32}$", zfdbh);
            Assert.Equal(zfdbh, HttpUtility.ParseQueryString(ret)["tranId"]);
            Assert.Equal("00", HttpUtility.ParseQueryString(ret)["respCode"]);
        }

        [Fact]
        public void SchReadsAPaidOrder()
        {
            gateway.Orders.AddPaid("UMS2", 500);
            CallBackInfo cbi = new PayLib(Shop()).Sch(new SchInfo { OrderNumber = "UMS2", OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(500, cbi.OrderAmount);
            Assert.Equal("QUMS2", cbi.Qid);
        }

        [Fact]
        public void GetPostReadsASignedNotification()
        {
            // transAmt 1230 fen and payTime must come back as OrderAmount and RespTime.
            CallBackInfo cbi = new PayLib(Shop()).GetPost(Web.Post(Notification("merOrderId=UMS3&payTime=20261201101500&status=PAID&tranId=T77&transAmt=1230", "chinaums_bank_private.pem"), Encoding.UTF8), BankType.MChinaUms);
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
            // badNotify is signed with the merchant's private key, not the bank's; the other cases
            // query an order the gateway does not know.
            CallBackInfo cbi = kind == "badNotify"
                ? new PayLib(Shop()).GetPost(Web.Post(Notification("merOrderId=UMS4&payTime=20261201101500&status=PAID&tranId=T78&transAmt=1", "chinaums_merchant_private.pem"), Encoding.UTF8), BankType.MChinaUms)
                : new PayLib(kind == "badAnswer" ? Shop(publicKey: "chinaums_merchant_public.pem") : kind == "badRequest" ? Shop("chinaums_bank_private.pem") : Shop()).Sch(new SchInfo { OrderNumber = "UMS-none", OrderTime = DateTime.Now });
            Assert.Equal(expected, cbi.Type);
            // badRequest carries the gateway's own message "签名错误". The other Error case carries
            // E1003, and NotFound carries the gateway's message "订单不存在".
            Assert.Equal(kind == "badRequest" ? "签名错误" : expected == SuccessType.Error ? ErrorMsg.E1003(BankType.MChinaUms) : "订单不存在", cbi.Msg);
        }

        [Fact]
        public void PayWithABadMerchantSignatureGivesNoTranId()
        {
            string zfdbh;
            // The bank private key used as the merchant key makes the gateway refuse the order.
            // Pay then returns the E1002 text with the gateway's message, and the out value is the
            // order number.
            string ret = new PayLib(Shop("chinaums_bank_private.pem")).Pay(new PayInfo { OrderNumber = "UMS5", OrderTime = DateTime.Now, Je = 1 }, out zfdbh);
            Assert.StartsWith(ErrorMsg.E1002("支付", null), ret);
            Assert.Contains("签名错误", ret);
            Assert.Equal("UMS5", zfdbh);
        }
    }
}
