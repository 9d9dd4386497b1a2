/*
 * Exercises PayLib for BankType.ICBCPay against the shared gateway fixture. Pay must give a
 * hidden-field form whose base64 tranData XML is signed with the merchant key. Sch and Refund must
 * complete against the fixture's service addresses. GetPost must read a notification's status only
 * when its signature matches the bank key. Rsa both signs and verifies with SHA1withRSA, and
 * Notification uses it with the bank's private key to build notification bodies, optionally
 * altered after signing. Each test builds its own PayLib through Bank().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace PaymentLib.Tests
{
    /// <summary>
    /// Test classes in the same xUnit collection run one after another and share the one
    /// GatewayFixture instance handed to the constructor.
    /// </summary>
    [Collection("Gateway")]
    public class ICBCTests
    {
        readonly GatewayFixture gateway;
        public ICBCTests(GatewayFixture gateway) { this.gateway = gateway; }

        PayLib Bank()
        {
            PayBaseInfo bi = new PayBaseInfo { BankType = BankType.ICBCPay, MerId = "0200EC20001119", Encoding = Encoding.GetEncoding("GBK"), FrontPayUri = "http://127.0.0.1/icbc/pay", BackEndUrl = "http://127.0.0.1/notify.aspx" };
            // Certificate and key paths come from the fixture's key directory; NCuri and SignUri
            // point at the fixture's server, so calls that use them are answered locally.
            bi.AppPram = new Dictionary<string, string> { { "CertFN", GatewayFixture.Key("icbc_merchant.crt") }, { "CertFNM", GatewayFixture.Key("icbc_bank.crt") }, { "KeyFN", GatewayFixture.Key("icbc_merchant.key") },
                { "Key", "12345678" }, { "NCuri", gateway.Url + "/icbc" }, { "SignUri", gateway.Url + "/icbc/sign" }, { "ID", "shop.y.0200" }, { "Cis", "020090001234567" }, { "Bankcode", "102" }, { "MerAcct", "0200004519000100173" } };
            return new PayLib(bi);
        }

        /// <summary>
        /// Matches only the exact attribute order and casing NAME, TYPE="hidden", value; when
        /// nothing matches, Groups[1].Value is an empty string, so a missing field shows up as ""
        /// rather than as an exception.
        /// </summary>
        static string Field(string html, string name) { return Regex.Match(html, "NAME=\"" + name + "\" TYPE=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value; }

        /// <summary>
        /// Signs when sign is null (Init(true), so key must be a private key) and writes the base64
        /// signature back through the ref; otherwise verifies the given base64 signature with a
        /// public key and returns the result. After signing it always returns true.
        /// </summary>
        static bool Rsa(ICipherParameters key, string data, ref string sign)
        {
            ISigner s = SignerUtilities.GetSigner("SHA1withRSA");
            s.Init(sign == null, key);
            // Notification and the Pay test also use Encoding.Default to turn the XML into bytes
            // and back, so signer and verifier hash the same bytes.
            byte[] bytes = Encoding.Default.GetBytes(data);
            s.BlockUpdate(bytes, 0, bytes.Length);
            if (sign != null) return s.VerifySignature(Convert.FromBase64String(sign));
            sign = Convert.ToBase64String(s.GenerateSignature());
            return true;
        }

        /// <summary>ICBC's notification form, signed with the bank key; forged: the amount changed after signing.</summary>
        static string Notification(string tranStat, bool forged, string orderid = "000000012345")
        {
            // curType 001 and TranBatchNo B77 are expected back as CurrencyType.RMB and Qid,
            // notifyDate as RespTime, and merVAR as CupReserved.
            string xml = "<?xml version=\"1.0\" encoding=\"GBK\" standalone=\"no\"?><B2CRes><interfaceName>ICBC_PERBANK_B2C</interfaceName><orderInfo><curType>001</curType><subOrderInfoList><subOrderInfo>"
                + "<orderid>" + orderid + "</orderid><amount>1000</amount></subOrderInfo></subOrderInfoList></orderInfo><bank><TranBatchNo>B77</TranBatchNo><notifyDate>20261218103000</notifyDate><tranStat>" + tranStat + "</tranStat><comment>ok</comment></bank></B2CRes>";
            string sign = null;
            // The signature covers the unaltered XML text and is made before any forging.
            Rsa(PrivateKeyFactory.CreateKey(File.ReadAllBytes(GatewayFixture.Key("icbc_bank.key"))), xml, ref sign);
            // Replace changes every "1000" in the text; here only the amount contains it, so the
            // body still parses but no longer matches its signature.
            if (forged) xml = xml.Replace("1000", "1");
            // notifyData is the base64 of the XML bytes; both it and signMsg are URL-encoded
            // because base64 can contain '+', '/' and '='.
            return "notifyData=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.Default.GetBytes(xml))) + "&signMsg=" + HttpUtility.UrlEncode(sign) + "&merVAR=v1";
        }

        [Fact]
        public void PayGivesTheFormWithTheOrderSignedByTheMerchant()
        {
            // The remark holds '&', '<' and '>' so escaping can be checked, and order number 12345
            // is expected padded to twelve digits as orderid 000000012345.
            string html = Bank().Pay(new PayInfo { OrderNumber = "12345", Je = 1000, OrderTime = DateTime.Now, SpName = "书", AppPram = new Dictionary<string, string> { { "MerOrderRemark", "书 & <笔>" } } });
            string tranData = Encoding.Default.GetString(Convert.FromBase64String(Field(html, "tranData"))), sign = Field(html, "merSignMsg");
            X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(GatewayFixture.Key("icbc_merchant.crt")));
            Assert.Contains("action='http://127.0.0.1/icbc/pay'", html);
            Assert.Contains("<orderid>000000012345</orderid><amount>1000</amount>", tranData);
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on an unescaped '&' or '<', and InnerText gives the unescaped text
            // back, so together they show the remark was escaped exactly once.
            doc.LoadXml(tranData);
            Assert.Equal("书 & <笔>", doc.SelectSingleNode("//merOrderRemark").InnerText);
            // The signature is checked with the public key of the same certificate whose DER
            // bytes, base64-encoded, must appear in merCert.
            Assert.True(Rsa(cert.GetPublicKey(), tranData, ref sign));
            Assert.Equal(Convert.ToBase64String(cert.GetEncoded()), Field(html, "merCert"));
        }

        [Fact]
        public void SchReadsThePaidOrderFromTheNCGateway()
        {
            // Sch is asked for "12345" while the order is registered as 000000012345, so the
            // lookup only succeeds if Sch pads the number the way Pay does.
            Gateway.Order o = gateway.Orders.AddPaid("000000012345", 1000);
            CallBackInfo cb = Bank().Sch(new SchInfo { OrderNumber = "12345", OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal(1000, cb.OrderAmount);
            Assert.Equal(o.Qid, cb.Qid);
            // Comparing formatted strings to the millisecond ignores the sub-millisecond ticks
            // that a direct DateTime comparison would count.
            Assert.Equal(o.PaidTime.ToString("yyyyMMddHHmmssfff"), cb.RespTime.ToString("yyyyMMddHHmmssfff"));
        }

        [Fact]
        public void RefundIsSignedBySigningServerAndTakenByTheNCGateway()
        {
            gateway.Orders.AddPaid("000000012346", 1000);
            // Refunds 400 of the 1000 paid; the fixture's record for the padded order number must
            // then show exactly 400 refunded.
            CallBackInfo cb = Bank().Refund(new RefundInfo { OrderNumber_Old = "12346", Je = 400, OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal("000000012346", cb.OrderNumber);
            Assert.Equal(400, gateway.Orders.Find("000000012346").Refunded);
        }

        [Theory]
        [InlineData("000000012345", "12345")]
        [InlineData("202612180001", "202612180001")]
        public void GetPostReadsTheBanksSignedNotification(string orderid, string orderNumber)
        {
            // The two rows show the order number mapping: leading zeros are dropped from
            // 000000012345 to give 12345, while a twelve-digit number without leading zeros comes
            // back unchanged.
            CallBackInfo cb = Bank().GetPost(Web.Post(Notification("1", false, orderid), Encoding.ASCII), BankType.ICBCPay);
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal(orderNumber, cb.OrderNumber);
            Assert.Equal(1000, cb.OrderAmount);
            Assert.Equal(CurrencyType.RMB, cb.OrderCurrency);
            Assert.Equal("B77", cb.Qid);
            Assert.Equal(new DateTime(2026, 12, 18, 10, 30, 0), cb.RespTime);
            Assert.Equal("v1", cb.CupReserved);
        }

        [Theory]
        [InlineData("2", false, SuccessType.Fail)]
        [InlineData("3", false, SuccessType.Wait)]
        [InlineData("1", true, SuccessType.Error)]
        public void GetPostTakesTheTranStatOfAVerifiedNotificationOnly(string tranStat, bool forged, SuccessType expected)
        {
            // tranStat 2 is expected as Fail and 3 as Wait. A forged body is expected as Error
            // with the E1003 message even though its tranStat is 1, so the status only counts
            // after the signature passes. Unforged rows get the comment element's text as Msg.
            CallBackInfo cb = Bank().GetPost(Web.Post(Notification(tranStat, forged), Encoding.ASCII), BankType.ICBCPay);
            Assert.Equal(expected, cb.Type);
            Assert.Equal(forged ? ErrorMsg.E1003(BankType.ICBCPay) : "ok", cb.Msg);
        }

        [Fact]
        public void AnAnswerWithoutReqDataIsAnErrorWithTheAnswerAsMsg()
        {
            // A Qid of "<" is expected to make Sch report Error and put text beginning with
            // errorCode= into Msg.
            CallBackInfo cb = Bank().Sch(new SchInfo { OrderNumber = "12345", OrderTime = DateTime.Now, Qid = "<" });
            Assert.Equal(SuccessType.Error, cb.Type);
            Assert.StartsWith("errorCode=", cb.Msg);
        }
    }
}
