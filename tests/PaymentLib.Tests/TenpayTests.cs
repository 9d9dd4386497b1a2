/*
 * Runs Pay, Sch and GetPost for BankType.TenPay and BankType.MTenPay against the fixture, each
 * with the right MD5 key from the key directory and with a wrong one. Pay output is followed as
 * far as the cashier page: Submit posts TenPay's form, and MTenPay's answer is fetched as a URL.
 * GetPost notifications are signed here by hashing the field string plus a key, so only the key
 * choice decides whether the client should trust them.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class TenpayTests
    {
        const string MerId = "1900000109";
        readonly GatewayFixture gateway;
        public TenpayTests(GatewayFixture gateway) { this.gateway = gateway; }

        /// <summary>
        /// Trim drops trailing whitespace such as a final newline, which would otherwise become
        /// part of every MD5 signature.
        /// </summary>
        static string Key { get { return File.ReadAllText(GatewayFixture.Key("tenpay.key")).Trim(); } }

        PayBaseInfo Bank(BankType bank, bool rightKey)
        {
            // Each bank type has its own path on the fixture, and the pay, query and init
            // addresses are all built from it.
            string uri = gateway.Url + (bank == BankType.TenPay ? "/tenpay/" : "/mtenpay/");
            PayBaseInfo bi = new PayBaseInfo { BankType = bank, MerId = MerId, Sign = rightKey ? Key : "wrongkey", Charset = "UTF-8", FrontPayUri = uri + "pay", SchUri = uri + "query", BackEndUrl = "http://127.0.0.1/notify.aspx", FrontEndUrl = "http://127.0.0.1/return.aspx" };
            // AppPram is written without being created here, so PayBaseInfo must already provide
            // it.
            bi.AppPram["FrontPayUriInit"] = uri + "init";
            return bi;
        }

        /// <summary>Posts the pay form's fields to its action, as the shopper's browser does.</summary>
        static string Submit(string html)
        {
            StringBuilder body = new StringBuilder();
            // Pairs are read only where name comes directly before value; each value is
            // HTML-decoded from the form and URL-encoded for the body.
            foreach (Match m in Regex.Matches(html, "name=\"([^\"]*)\" value=\"([^\"]*)\""))
                body.Append(m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)) + "&");
            string action = HttpUtility.HtmlDecode(Regex.Match(html, "action=\"([^\"]*)\"").Groups[1].Value);
            // TrimEnd removes the '&' left after the last pair, and a form without fields posts an
            // empty body.
            using (HttpWebResponse res = PayBase.GetResponse(action, body.ToString().TrimEnd('&'), Encoding.UTF8)) return new StreamReader(res.GetResponseStream(), Encoding.UTF8).ReadToEnd();
        }

        [Theory]
        [InlineData(BankType.TenPay, true)]
        [InlineData(BankType.TenPay, false)]
        [InlineData(BankType.MTenPay, true)]
        [InlineData(BankType.MTenPay, false)]
        public void PayReachesTheCashierOnlyWithTheRightKey(BankType bank, bool rightKey)
        {
            // The random nine-digit suffix keeps order numbers apart between tests that share the
            // fixture.
            string no = "P" + PayBase.GetRandom(9, true);
            string ret = new PayLib(Bank(bank, rightKey)).Pay(new PayInfo { OrderNumber = no, OrderTime = DateTime.Now, Je = 1234, SpName = "测试商品", Prev = "p1" });
            // MTenPay's Pay returns either a URL to fetch or an E1002 message, which is then
            // checked as the page itself.
            string page = bank == BankType.TenPay ? Submit(ret)
                : ret.StartsWith("E1002") ? ret : new WebClient { Encoding = Encoding.UTF8 }.DownloadString(ret);
            // With the right key the cashier page must echo the order number and total_fee 1234;
            // with a wrong one it must show the signature-error text.
            Assert.Contains(rightKey ? "sp_billno=" + no + " total_fee=1234" : "签名错误", page);
        }

        [Theory]
        [InlineData(BankType.TenPay, true, true, SuccessType.Success)]
        [InlineData(BankType.TenPay, false, true, SuccessType.Fail)]
        [InlineData(BankType.TenPay, true, false, SuccessType.Error)]
        [InlineData(BankType.MTenPay, true, true, SuccessType.Success)]
        [InlineData(BankType.MTenPay, false, true, SuccessType.Fail)]
        [InlineData(BankType.MTenPay, true, false, SuccessType.Error)]
        public void SchReadsTheOrderFromASignedAnswer(BankType bank, bool paid, bool rightKey, SuccessType expected)
        {
            string no = "S" + PayBase.GetRandom(9, true);
            // An unpaid order is simply never registered with the fixture.
            if (paid) gateway.Orders.AddPaid(no, 2500);
            CallBackInfo cbi = new PayLib(Bank(bank, rightKey)).Sch(new SchInfo { OrderNumber = no, OrderTime = DateTime.Today, Prev = "p1" });
            Assert.Equal(expected, cbi.Type);
            Assert.Equal(bank, cbi.BankType);
            // A wrong key is expected to end as Error and an unregistered order as Fail, each with
            // the fixture's message as Msg.
            if (expected == SuccessType.Error) Assert.Equal("签名错误", cbi.Msg);
            if (expected == SuccessType.Fail) Assert.Equal("订单不存在或未支付", cbi.Msg);
            if (expected != SuccessType.Success) return;
            Assert.Equal(no, cbi.OrderNumber);
            Assert.Equal(2500, cbi.OrderAmount);
            Assert.Equal("p1", cbi.CupReserved);
            // TenPay's Qid joins MerId, today's yyyyMMdd and the order number left-padded with
            // zeros to ten characters; S plus nine digits is already ten long, so no zeros are
            // added here. MTenPay's Qid is Q followed by the order number.
            Assert.Equal(bank == BankType.TenPay ? MerId + DateTime.Today.ToString("yyyyMMdd") + no.PadLeft(10, '0') : "Q" + no, cbi.Qid);
        }

        [Theory]
        [InlineData(BankType.TenPay, "0", true, SuccessType.Success)]
        [InlineData(BankType.TenPay, "1", true, SuccessType.Fail)]
        [InlineData(BankType.TenPay, "0", false, SuccessType.Error)]
        [InlineData(BankType.MTenPay, "0", true, SuccessType.Success)]
        [InlineData(BankType.MTenPay, "1", true, SuccessType.Fail)]
        [InlineData(BankType.MTenPay, "0", false, SuccessType.Error)]
        public void GetPostTrustsOnlyASignedNotification(BankType bank, string payResult, bool rightKey, SuccessType expected)
        {
            // Fields are listed in ascending key order, the order the signature text is built in;
            // the two bank types send different field sets.
            string fields = bank == BankType.TenPay
                ? "attach=p1&bargainor_id=" + MerId + "&cmdno=1&date=20261218&fee_type=1&pay_info=OK&pay_result=" + payResult + "&sp_billno=N1&total_fee=100&transaction_id=T1"
                : "attach=p1&bargainor_id=" + MerId + "&charset=1&fee_type=1&pay_info=OK&pay_result=" + payResult + "&sp_billno=N1&time_end=20261218101500&total_fee=100&transaction_id=T1&ver=2.0";
            string sign;
            // MD5 over the fields, "&key=" and the key, written as uppercase hex: BitConverter
            // gives pairs such as "AB-CD" and Replace drops the dashes.
            using (MD5 md5 = MD5.Create()) sign = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(fields + "&key=" + (rightKey ? Key : "wrongkey")))).Replace("-", "");
            // The client always gets the right key, so rightKey only decides how the notification
            // was signed; pay_result 0 is expected as Success and 1 as Fail.
            CallBackInfo cbi = new PayLib(Bank(bank, true)).GetPost(Web.Get(fields + "&sign=" + sign), bank);
            Assert.Equal(expected, cbi.Type);
            if (expected == SuccessType.Error) Assert.Equal(ErrorMsg.E1003(bank), cbi.Msg);
            if (expected == SuccessType.Error) return;
            Assert.Equal("N1", cbi.OrderNumber);
            Assert.Equal("T1", cbi.Qid);
            Assert.Equal(100, cbi.OrderAmount);
        }
    }
}
