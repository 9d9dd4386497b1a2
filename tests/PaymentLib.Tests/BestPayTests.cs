/*
 * Tests the BestPay path of PayLib against the in-process gateway, covering these cases: a pay
 * link built after the gateway creates the order, a query of a paid order, a signed notification
 * and the answer to it, and refusals for bad signatures, unknown orders and orders that already
 * exist. Each test builds its merchant settings with Shop and seeds orders through gateway.Orders
 * before it calls the library. Md5 signs notifications the way the library is expected to verify
 * them: the field string, then "&KEY=" and the data key, hashed and written as upper-case hex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class BestPayTests
    {
        readonly GatewayFixture gateway;
        public BestPayTests(GatewayFixture gateway) { this.gateway = gateway; }

        /// <summary>
        /// Read from the keys directory on every access; Trim drops a trailing newline so the key
        /// text matches the gateway's key exactly.
        /// </summary>
        static string DataKey { get { return File.ReadAllText(GatewayFixture.Key("bestpay_datakey.txt")).Trim(); } }

        /// <summary>
        /// A non-null dataKey replaces the file key, so the library signs and verifies with a key
        /// the gateway does not share.
        /// </summary>
        PayBaseInfo Shop(string dataKey = null)
        {
            return new PayBaseInfo
            {
                BankType = BankType.BestPay, MerId = "M100", Sign = dataKey ?? DataKey, Charset = "UTF-8",
                FrontPayUri = gateway.Url + "/bestpay/pay", FrontEndUrl = "http://shop/return", BackEndUrl = "http://shop/notify",
                SchUri = gateway.Url + "/bestpay/query",
                AppPram = new Dictionary<string, string> { { "tradeKey", "TK" }, { "submitUrl", gateway.Url + "/bestpay/createorder" } },
            };
        }

        static string Md5(string text)
        {
            // Upper-case hex with the dashes removed gives 32 characters, the form the SIGN
            // assertion below expects.
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }

        [Fact]
        public void PayCreatesTheOrderAndGivesTheSignedPayLink()
        {
            // Je is in fen, so 1234 becomes ORDERAMOUNT "12.34"; the validity time is the order
            // time plus the timeout, 10:00 plus 30 minutes giving 20261201103000.
            string link = new PayLib(Shop()).Pay(new PayInfo { OrderNumber = "BP1", OrderTime = new DateTime(2026, 12, 1, 10, 0, 0), Je = 1234, SpName = "书", TimeOut = TimeSpan.FromMinutes(30) });
            Assert.StartsWith(gateway.Url + "/bestpay/pay?", link);
            var q = HttpUtility.ParseQueryString(new Uri(link).Query);
            Assert.Equal("BP1", q["ORDERSEQ"]);
            Assert.Equal("12.34", q["ORDERAMOUNT"]);
            Assert.Equal("20261201103000", q["ORDERVALIDITYTIME"]);
            Assert.Equal("http://shop/notify", q["BACKMERCHANTURL"]);
            // Only the shape of SIGN is checked here, not its value.
            Assert.Matches("^[0-9A-F]{32}$", q["SIGN"]);
        }

        [Fact]
        public void SchReadsAPaidOrder()
        {
            // 500 fen is seeded as paid; the gateway reports the bank serial as "Q" plus the order
            // number.
            gateway.Orders.AddPaid("BP2", 500);
            CallBackInfo cbi = new PayLib(Shop()).Sch(new SchInfo { OrderNumber = "BP2", OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(500, cbi.OrderAmount);
            Assert.Equal("QBP2", cbi.Qid);
        }

        [Fact]
        public void GetPostReadsASignedNotificationAndTheAnswerNamesTheOrder()
        {
            // Field names are in alphabetical order; the signature covers exactly this string plus
            // "&KEY=" and the key. ORDERAMOUNT 12.30 must come back as 1230 fen, and TRANDATE must
            // come back as RespTime.
            string fields = "ORDERAMOUNT=12.30&ORDERSEQ=BP3&RETNCODE=0000&RETNINFO=OK&TRANDATE=20261201101500&UPTRANSEQ=U77";
            StringWriter output = new StringWriter();
            PayLib pay = new PayLib(Shop());
            // The StringWriter passed to Web.Post captures whatever the library writes back to the
            // bank.
            CallBackInfo cbi = pay.GetPost(Web.Post(fields + "&SIGN=" + Md5(fields + "&KEY=" + DataKey), Encoding.UTF8, output), BankType.BestPay);
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal("BP3", cbi.OrderNumber);
            Assert.Equal("U77", cbi.Qid);
            Assert.Equal(1230, cbi.OrderAmount);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 15, 0), cbi.RespTime);

            // The reply written to the bank must be "SUCCESS_" followed by the order number.
            pay.NotifyBankProcessResult(true, "", cbi);
            Assert.Equal("SUCCESS_BP3", output.ToString());
        }

        [Theory]
        [InlineData("badMac", SuccessType.Error)]
        [InlineData("unknown", SuccessType.NotFound)]
        [InlineData("badNotify", SuccessType.Error)]
        public void BadMacsAndUnknownOrdersAreNotBelieved(string kind, SuccessType expected)
        {
            // badNotify signs a notification with key "other". badMac queries with the library
            // holding key "other". unknown uses the real key with an order the gateway never saw,
            // which must give NotFound rather than Error.
            CallBackInfo cbi = kind == "badNotify"
                ? new PayLib(Shop()).GetPost(Web.Post("ORDERSEQ=BP4&RETNCODE=0000&SIGN=" + Md5("ORDERSEQ=BP4&RETNCODE=0000&KEY=other"), Encoding.UTF8), BankType.BestPay)
                : new PayLib(Shop(kind == "badMac" ? "other" : null)).Sch(new SchInfo { OrderNumber = "BP-none", OrderTime = DateTime.Now });
            Assert.Equal(expected, cbi.Type);
            // Both signature failures must carry the E1003 message for BestPay.
            if (expected == SuccessType.Error) Assert.Equal(ErrorMsg.E1003(BankType.BestPay), cbi.Msg);
        }

        [Fact]
        public void AnOrderTheGatewayRefusesToCreateGivesNoPayLink()
        {
            // BP5 already exists in the order book, so the create-order step is refused, and Pay
            // returns the E1002 text with the gateway's reason instead of a link.
            gateway.Orders.AddPaid("BP5", 100);
            string answer = new PayLib(Shop()).Pay(new PayInfo { OrderNumber = "BP5", OrderTime = DateTime.Now, Je = 100 });
            Assert.StartsWith("E1002:", answer);
            Assert.Contains("订单已存在", answer);
        }
    }
}
