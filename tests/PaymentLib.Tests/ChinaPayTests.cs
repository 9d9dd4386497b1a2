/*
 * Tests the two ChinaPay variants, ChinaPay and ChinaPay2016, through one Lib factory that picks
 * the gateway path by bank type. Pay forms are parsed back with Inputs, and their signatures are
 * checked with ChinaPaySigner against the merchant certificate. Notify builds bank notifications,
 * signed with the bank key, or with the merchant pfx to make a forged one. The older ChinaPay pads
 * order numbers to 16 digits and amounts to 12, so orders it reaches are seeded in the gateway
 * under padded numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PaymentLib.Gateway;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class ChinaPayTests
    {
        readonly GatewayFixture gw;
        public ChinaPayTests(GatewayFixture gw) { this.gw = gw; }

        /// <summary>
        /// The bank pfx signs notifications as the bank; the merchant certificate verifies forms
        /// the library signs.
        /// </summary>
        static readonly string Bank = GatewayFixture.Key("chinapay_bank.pfx");
        static readonly string Merchant = GatewayFixture.Key("chinapay_merchant.cer");

        PayLib Lib(BankType type)
        {
            // The path prefix is the only part of the addresses that changes with the type.
            string b = type == BankType.ChinaPay ? "/chinapay/" : "/chinapay2016/";
            return new PayLib(new PayBaseInfo
            {
                BankType = type,
                MerId = "808080000000001",
                FrontPayUri = gw.Url + b + "pay",
                SchUri = gw.Url + b + "query",
                RefoundUri = gw.Url + b + "refund",
                FrontEndUrl = "http://127.0.0.1/shop/return",
                BackEndUrl = "http://127.0.0.1/shop/notify",
                AppPram = new Dictionary<string, string>
                {
                    { "GateId", "8607" },
                    { "Pirkey", GatewayFixture.Key("chinapay_merchant.key") },
                    { "Pubkey", GatewayFixture.Key("chinapay_bank.pub") },
                    { "ConfigDir", GatewayFixture.Key("chinapay_config") },
                    { "PirkeyPwd", "123456" }
                }
            });
        }

        /// <summary>
        /// Matches double-quoted attributes, unlike CMB's single quotes; values are HTML-decoded,
        /// and a repeated name keeps its last value.
        /// </summary>
        static NameValueCollection Inputs(string form)
        {
            NameValueCollection f = new NameValueCollection();
            foreach (Match m in Regex.Matches(form, "name=\"(\\w+)\" value=\"([^\"]*)\""))
                f[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
            return f;
        }

        static string Notify(BankType type, string no, int fen, string signer)
        {
            if (type == BankType.ChinaPay)
            {
                // D12 pads the fen amount, so 1500 becomes "000000001500".
                string amount = fen.ToString("D12");
                // checkvalue signs merid, order number, padded amount, currency 156, date,
                // transtype and status joined with no separators; GateId and Priv1 are not
                // covered.
                return "merid=808080000000001&orderno=" + no + "&transdate=20261218&amount=" + amount + "&currencycode=156&transtype=0001&status=1001&GateId=8607&Priv1=p1&checkvalue="
                    + ChinaPaySigner.Sign(signer, "808080000000001" + no + amount + "15620261218" + "0001" + "1001");
            }
            // The 2016 form carries the amount unpadded in fen; Sign2016 returns the signed form
            // as a string.
            NameValueCollection f = new NameValueCollection
            {
                { "MerId", "808080000000001" }, { "MerOrderNo", no }, { "OrderAmt", fen.ToString() }, { "CurryNo", "CNY" }, { "TranDate", "20261218" },
                { "TranTime", "101500" }, { "OrderStatus", "0000" }, { "AcqSeqId", "Q" + no }, { "MerResv", "p1" }
            };
            return ChinaPaySigner.Sign2016(signer, f);
        }

        [Fact]
        public void ChinaPay_Pay_SignsTheFormForPayuri()
        {
            PayInfo info = new PayInfo { OrderNumber = "1234", Je = 12345, Currency = CurrencyType.RMB, OrderTime = new DateTime(2026, 12, 18, 10, 0, 0), Prev = "p1" };
            string form = Lib(BankType.ChinaPay).Pay(info);
            NameValueCollection f = Inputs(form);
            Assert.Contains("action=\"" + gw.Url + "/chinapay/pay\"", form);
            // "1234" padded to 16 digits gives "0000000000001234"; 12345 fen padded to 12 gives
            // "000000012345".
            Assert.Equal("0000000000001234", f["OrdId"]);
            Assert.Equal("000000012345", f["TransAmt"]);
            Assert.Equal("20261218", f["TransDate"]);
            Assert.Equal("http://127.0.0.1/shop/notify", f["BgRetUrl"]);
            // The signed text is these seven fields concatenated in this order.
            Assert.True(ChinaPaySigner.Verify(Merchant, f["MerId"] + f["OrdId"] + f["TransAmt"] + f["CuryId"] + f["TransDate"] + f["TransType"] + f["Priv1"], f["ChkValue"]));
        }

        [Fact]
        public void ChinaPay2016_Pay_SignsTheFormForPayuri()
        {
            PayInfo info = new PayInfo { OrderNumber = "2016001", Je = 990, Currency = CurrencyType.RMB, OrderTime = new DateTime(2026, 12, 18, 10, 5, 9), SpName = "书", Ip = "10.1.2.3", TimeOut = TimeSpan.FromMinutes(30), Prev = "p1" };
            NameValueCollection f = Inputs(Lib(BankType.ChinaPay2016).Pay(info));
            Assert.Equal("2016001", f["MerOrderNo"]);
            Assert.Equal("990", f["OrderAmt"]);
            Assert.Equal("20261218", f["TranDate"]);
            // 10:05:09 becomes TranTime "100509"; the 30-minute timeout becomes PayTimeOut "30".
            Assert.Equal("100509", f["TranTime"]);
            Assert.Equal("书", f["CommodityMsg"]);
            Assert.Equal("30", f["PayTimeOut"]);
            Assert.True(ChinaPaySigner.Verify2016(Merchant, f));
        }

        [Theory]
        [InlineData(BankType.ChinaPay, "0000000000002001")]
        [InlineData(BankType.ChinaPay2016, "2001")]
        public void Sch_PaidOrder_IsSuccess(BankType type, string known)
        {
            // Both cases query "2001". ChinaPay pads it to 16 digits and 2016 sends it as is, so
            // each seeds the number its gateway route will look up.
            gw.Orders.AddPaid(known, 4200);
            CallBackInfo cbi = Lib(type).Sch(new SchInfo { OrderNumber = "2001", OrderTime = DateTime.Today, Prev = "r" });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(known, cbi.OrderNumber);
            Assert.Equal(4200, cbi.OrderAmount);
            Assert.Equal(type, cbi.BankType);
        }

        [Fact]
        public void ChinaPay_Refund_RefundsThePaddedOrder()
        {
            gw.Orders.AddPaid("0000000000003001", 1000);
            // OrderNumber_Old is padded to find the paid order; the new refund number must come
            // back in CupReserved, with 400 of 1000 fen recorded.
            CallBackInfo cbi = Lib(BankType.ChinaPay).Refund(new RefundInfo { OrderNumber = "R3001", OrderNumber_Old = "3001", Je = 400, OrderTime = DateTime.Today });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal("R3001", cbi.CupReserved);
            Assert.Equal(400, gw.Orders.Find("0000000000003001").Refunded);
        }

        [Theory]
        [InlineData(BankType.ChinaPay)]
        [InlineData(BankType.ChinaPay2016)]
        public void GetPost_BankSignedNotification_IsSuccess(BankType type)
        {
            // 1500 fen in, 1500 out for both variants; the date 20261218 must become the RespTime
            // date.
            CallBackInfo cbi = Lib(type).GetPost(Web.Post(Notify(type, "4001", 1500, Bank), Encoding.UTF8), type);
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal("4001", cbi.OrderNumber);
            Assert.Equal(1500, cbi.OrderAmount);
            Assert.Equal(new DateTime(2026, 12, 18), cbi.RespTime.Date);
            Assert.Equal("p1", cbi.CupReserved);
        }

        [Theory]
        [InlineData(BankType.ChinaPay)]
        [InlineData(BankType.ChinaPay2016)]
        public void GetPost_NotSignedByChinaPay_IsE1003(BankType type)
        {
            // Signed with the merchant's pfx from the config directory instead of the bank's key,
            // so verification must give E1003.
            string forged = Notify(type, "4002", 1500, GatewayFixture.Key("chinapay_config/chinapay_merchant.pfx"));
            CallBackInfo cbi = Lib(type).GetPost(Web.Post(forged, Encoding.UTF8), type);
            Assert.Equal(SuccessType.Error, cbi.Type);
            Assert.Equal(ErrorMsg.E1003(type), cbi.Msg);
        }

        [Theory]
        [InlineData(BankType.ChinaPay)]
        [InlineData(BankType.ChinaPay2016)]
        public void Sch_UnknownOrder_Fails(BankType type)
        {
            // 5999 is never seeded; ChinaPay reports this as Fail, not NotFound.
            CallBackInfo cbi = Lib(type).Sch(new SchInfo { OrderNumber = "5999", OrderTime = DateTime.Today });
            Assert.Equal(SuccessType.Fail, cbi.Type);
        }

        [Theory]
        [InlineData("6001", 700)]
        [InlineData("6999", 100)]
        public void ChinaPay_RefundRefusedByGateway_Fails(string old, int fen)
        {
            // 6001 asks for 700 fen against 500 paid, and 6999 names no paid order; both must fail
            // and leave Refunded at 0.
            gw.Orders.AddPaid("0000000000006001", 500);
            CallBackInfo cbi = Lib(BankType.ChinaPay).Refund(new RefundInfo { OrderNumber = "R" + old, OrderNumber_Old = old, Je = fen, OrderTime = DateTime.Today });
            Assert.Equal(SuccessType.Fail, cbi.Type);
            Assert.Equal(0, gw.Orders.Find("0000000000006001").Refunded);
        }
    }
}
