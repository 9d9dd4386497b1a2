using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PaymentLib.ICBC;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class ICBCTests
    {
        readonly GatewayFixture gateway;
        public ICBCTests(GatewayFixture gateway) { this.gateway = gateway; }

        PayBaseInfo Bank()
        {
            PayBaseInfo bi = new PayBaseInfo { BankType = BankType.ICBCPay, MerId = "0200EC20001119", Encoding = Encoding.GetEncoding("GBK"), FrontPayUri = "http://127.0.0.1/icbc/pay", BackEndUrl = "http://127.0.0.1/notify.aspx" };
            bi.AppPram = new Dictionary<string, string> { { "CertFN", GatewayFixture.Key("icbc_merchant.crt") }, { "CertFNM", GatewayFixture.Key("icbc_bank.crt") }, { "KeyFN", GatewayFixture.Key("icbc_merchant.key") },
                { "Key", "12345678" }, { "NCuri", gateway.Url + "/icbc" }, { "SignUri", gateway.Url + "/icbc/sign" }, { "ID", "shop.y.0200" }, { "Cis", "020090001234567" }, { "Bankcode", "102" }, { "MerAcct", "0200004519000100173" } };
            return bi;
        }

        static string Field(string html, string name) { return Regex.Match(html, "NAME=\"" + name + "\" TYPE=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value; }

        static bool Rsa(ICipherParameters key, string data, ref string sign)
        {
            ISigner s = SignerUtilities.GetSigner("SHA1withRSA");
            s.Init(sign == null, key);
            byte[] bytes = Encoding.Default.GetBytes(data);
            s.BlockUpdate(bytes, 0, bytes.Length);
            if (sign != null) return s.VerifySignature(Convert.FromBase64String(sign));
            sign = Convert.ToBase64String(s.GenerateSignature());
            return true;
        }

        /// <summary>ICBC's notification form, signed with the bank key; forged: the amount changed after signing.</summary>
        static string Notification(string tranStat, bool forged)
        {
            string xml = "<?xml version=\"1.0\" encoding=\"GBK\" standalone=\"no\"?><B2CRes><interfaceName>ICBC_PERBANK_B2C</interfaceName><orderInfo><curType>001</curType><subOrderInfoList><subOrderInfo>"
                + "<orderid>000000012345</orderid><amount>1000</amount></subOrderInfo></subOrderInfoList></orderInfo><bank><TranBatchNo>B77</TranBatchNo><notifyDate>20261218103000</notifyDate><tranStat>" + tranStat + "</tranStat><comment>ok</comment></bank></B2CRes>";
            string sign = null;
            Rsa(PrivateKeyFactory.CreateKey(File.ReadAllBytes(GatewayFixture.Key("icbc_bank.key"))), xml, ref sign);
            if (forged) xml = xml.Replace("1000", "1");
            return "notifyData=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.Default.GetBytes(xml))) + "&signMsg=" + HttpUtility.UrlEncode(sign) + "&merVAR=v1";
        }

        [Fact]
        public void PayGivesTheFormWithTheOrderSignedByTheMerchant()
        {
            string html = Pay(Bank(), new PayInfo { OrderNumber = "12345", Je = 1000, OrderTime = DateTime.Now, SpName = "书" });
            string tranData = Encoding.Default.GetString(Convert.FromBase64String(Field(html, "tranData"))), sign = Field(html, "merSignMsg");
            X509Certificate cert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(GatewayFixture.Key("icbc_merchant.crt")));
            Assert.Contains("action='http://127.0.0.1/icbc/pay'", html);
            Assert.Contains("<orderid>000000012345</orderid><amount>1000</amount>", tranData);
            Assert.True(Rsa(cert.GetPublicKey(), tranData, ref sign));
            Assert.Equal(Convert.ToBase64String(cert.GetEncoded()), Field(html, "merCert"));
        }

        [Fact]
        public void SchReadsThePaidOrderFromTheNCGateway()
        {
            Gateway.Order o = gateway.Orders.AddPaid("000000012345", 1000);
            CallBackInfo cb = Sch(Bank(), new SchInfo { OrderNumber = "12345", OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal(1000, cb.OrderAmount);
            Assert.Equal(o.Qid, cb.Qid);
            Assert.Equal(o.PaidTime.ToString("yyyyMMddHHmmssfff"), cb.RespTime.ToString("yyyyMMddHHmmssfff"));
        }

        [Fact]
        public void RefundIsSignedBySigningServerAndTakenByTheNCGateway()
        {
            gateway.Orders.AddPaid("000000012346", 1000);
            CallBackInfo cb = Refund(Bank(), new RefundInfo { OrderNumber_Old = "12346", Je = 400, OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal("000000012346", cb.OrderNumber);
            Assert.Equal(400, gateway.Orders.Find("000000012346").Refunded);
        }

        [Fact]
        public void GetPostReadsTheBanksSignedNotification()
        {
            CallBackInfo cb = GetPost(Bank(), Web.Post(Notification("1", false), Encoding.ASCII));
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal("12345", cb.OrderNumber);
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
            CallBackInfo cb = GetPost(Bank(), Web.Post(Notification(tranStat, forged), Encoding.ASCII));
            Assert.Equal(expected, cb.Type);
            Assert.Equal(forged ? ErrorMsg.E1003(BankType.ICBCPay) : "ok", cb.Msg);
        }

        [Fact]
        public void AnAnswerWithoutReqDataIsAnErrorWithTheAnswerAsMsg()
        {
            CallBackInfo cb = Sch(Bank(), new SchInfo { OrderNumber = "12345", OrderTime = DateTime.Now, Qid = "<" });
            Assert.Equal(SuccessType.Error, cb.Type);
            Assert.StartsWith("errorCode=", cb.Msg);
        }

        // Until PayLib builds: the steps of PayLib's ICBC_pay, ICBC_sch, ICBC_refund, InitICBCPay and GetPost
        static string D(Dictionary<string, string> d, string key, string fallback = "") { return PayBase.GetDicKey(d, key, fallback); }

        static ICBCPay Init(PayBaseInfo bi)
        {
            PayBase.BaseEncoding = bi.Encoding;
            Dictionary<string, string> p = bi.AppPram;
            return new ICBCPay(new ICBCBaseInfo { PayUri = bi.FrontPayUri, KeyFN = D(p, "KeyFN"), CertFNM = D(p, "CertFNM"), CertFN = D(p, "CertFN"), Key = D(p, "Key"), NCuri = D(p, "NCuri"), Id = D(p, "ID"),
                Cis = D(p, "Cis"), Bankcode = D(p, "Bankcode"), ShopAcct = D(p, "MerAcct"), ShopCode = bi.MerId, SignUri = D(p, "SignUri") });
        }

        static string Pay(PayBaseInfo bi, PayInfo info)
        {
            ICBCPay icbc = Init(bi);
            info.SpName = PayBase.FixString(info.SpName);
            Dictionary<string, string> p = info.AppPram;
            ICBCPayInfo fd = new ICBCPayInfo();
            fd.Message = new message { CreditType = D(p, "CreditType", "2"), GoodsAddress = D(p, "GoodsAddress"), GoodsType = D(p, "GoodsType", "1"), MerCustomID = D(p, "MerCustomID"), MerCustomIp = "",
                MerCustomPhone = D(p, "MerCustomPhone"), MerReference = D(bi.AppPram, "MerReference"), MerHint = D(p, "MerHint"), MerOrderRemark = D(p, "MerOrderRemark"), MerURL = bi.BackEndUrl,
                MerVAR = D(p, "MerVAR"), NotifyType = D(p, "NotifyType", "HS"), Remark1 = D(p, "Remark1"), Remark2 = D(p, "Remark2"), ResultType = D(p, "ResultType", "0") };
            fd.Custom = new custom { VerifyJoinFlag = D(p, "VerifyJoinFlag", "0") };
            fd.OrderInfo = new orderInfo { MerID = bi.MerId, OrderDate = info.OrderTime.ToString("yyyyMMddHHmmss") };
            subOrderInfo s = new subOrderInfo { Amount = info.Je, CarriageAmt = D(p, "CarriageAmt", "0"), GoodsID = D(p, "GoodsID"), GoodsName = string.IsNullOrEmpty(info.SpName) ? "商品" : info.SpName };
            if (s.GoodsName.Length >= 27) s.GoodsName = s.GoodsName.Substring(0, 26) + "...";
            s.GoodsNum = D(p, "GoodsNum");
            s.InstallmentTimes = D(p, "InstallmentTimes", "1");
            s.MerAcct = D(bi.AppPram, "MerAcct");
            s.Orderid = info.OrderNumber.Length >= 12 ? info.OrderNumber : info.OrderNumber.PadLeft(12, '0');
            fd.SubOrderInfo = s;
            return icbc.ICBC_Pay(fd);
        }

        static CallBackInfo Sch(PayBaseInfo bi, SchInfo info)
        {
            return Init(bi).ICBC_Sch(new ICBCSchInfo { QryOrderNum = info.OrderNumber.Length >= 12 ? info.OrderNumber : info.OrderNumber.PadLeft(12, '0'), QrySerialNo = info.Qid, TranData = info.OrderTime, PackageID = PayBase.GetRandom(35, true) });
        }

        static CallBackInfo Refund(PayBaseInfo bi, RefundInfo info)
        {
            return Init(bi).ICBC_Refund(new ICBCRefundInfo { OrderNum = info.OrderNumber_Old.Length >= 12 ? info.OrderNumber_Old : info.OrderNumber_Old.PadLeft(12, '0'), PackageID = PayBase.GetRandom(35, true),
                PayAmt = info.Je, SignTime = DateTime.Now.AddDays(23), TranDate = DateTime.Now.AddDays(23), PayDate = info.OrderTime.ToString("yyyyMMdd") });
        }

        static CallBackInfo GetPost(PayBaseInfo bi, HttpContext ctx)
        {
            return Init(bi).ICBC_GetPost(ctx);
        }
    }
}
