/*
 * Tests BankType.UnionPay, which signs with an MD5 key. Covered are Pay's form, Sch across paid,
 * refunded and cancelled records, Refund's choice of transaction type, GetPost on signed
 * notifications, Union_PayBack with and without a card, and the messages of several failure paths.
 * Notification signs a field set with GatewayServer.UnionSign to build notification bodies. Bank
 * builds the UnionPay class directly for Union_Sch and Union_PayBack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PaymentLib.Gateway;
using PaymentLib.Union;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class UnionPayTests
    {
        readonly GatewayFixture gateway;
        public UnionPayTests(GatewayFixture gateway) { this.gateway = gateway; }

        /// <summary>
        /// Trim keeps a trailing newline in the key file out of the signatures.
        /// </summary>
        static string Key { get { return File.ReadAllText(GatewayFixture.Key("union_md5.key")).Trim(); } }
        /// <summary>
        /// U plus twelve random digits gives each call a fresh order number.
        /// </summary>
        static string No() { return "U" + PayBase.GetRandom(12, true); }

        /// <summary>
        /// key lets a test sign with a wrong key; null means the real one.
        /// </summary>
        PayBaseInfo Base(string key = null)
        {
            return new PayBaseInfo
            {
                BankType = BankType.UnionPay, MerId = "898000000000001", MerName = "Shop", Sign = key ?? Key, SignMethod = "MD5",
                Charset = "UTF-8", FrontPayUri = gateway.Url + "/union/front", RefoundUri = gateway.Url + "/union/back",
                SchUri = gateway.Url + "/union/query", FrontEndUrl = "http://shop/return", BackEndUrl = "http://shop/notify"
            };
        }

        /// <summary>The bank class as PayLib's InitUnionPay builds it, for its own public calls.</summary>
        UnionPay Bank()
        {
            PayBaseInfo bi = Base();
            return new UnionPay(new UnionBaseInfo { Acqcode = "", MerCode = "", Version = "", Charset = bi.Charset, MerId = bi.MerId, Mername = bi.MerName,
                FrontPayURL = bi.FrontPayUri, BackPayURL = bi.RefoundUri, QueryURL = bi.SchUri, SecurityKey = bi.Sign, SignMethod = bi.SignMethod });
        }

        static PayInfo NewPay(string no, string ip = "10.1.2.3")
        {
            // ip defaults to a fixed address; passing null exercises the missing customerIp error.
            return new PayInfo { OrderNumber = no, OrderTime = DateTime.Now, Je = 1000, Ip = ip, SpName = "Book", TimeOut = TimeSpan.FromMinutes(30) };
        }

        /// <summary>A refund of je fen of the paid order qid (1500 fen, paid today).</summary>
        static RefundInfo NewRefund(string no, string qid, int je)
        {
            RefundInfo r = new RefundInfo { OrderNumber = no, OrderNumber_Old = qid, OrderTime = DateTime.Now, Je = je, Ip = "10.1.2.3" };
            r.AppPram["OrderAmount"] = "1500";
            r.AppPram["OrigOrderTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return r;
        }

        static string Notification(Dictionary<string, string> f)
        {
            // signMethod is set before signing so it is part of the signed fields; the caller's
            // dictionary is changed in place.
            f["signMethod"] = "MD5";
            f["signature"] = GatewayServer.UnionSign(f, Key, Encoding.UTF8);
            // Uri.EscapeDataString encodes spaces and non-ASCII text, such as the respMsg value,
            // for the body.
            return string.Join("&", f.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        }

        [Fact]
        public void Pay_GivesTheSignedFormForTheFrontAddress()
        {
            string html = new PayLib(Base()).Pay(NewPay("P1"));
            Assert.Contains("action=\"" + gateway.Url + "/union/front\"", html);
            // Names are matched as word characters only and values are HTML-decoded, giving the
            // field set the signature is recomputed on.
            Dictionary<string, string> f = Regex.Matches(html, "name=\"(\\w+)\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
            Assert.Equal("01", f["transType"]);
            Assert.Equal("1000", f["orderAmount"]);
            // The form's signature must equal UnionSign recomputed over the received fields with
            // the same key and UTF-8.
            Assert.Equal(GatewayServer.UnionSign(f, Key, Encoding.UTF8), f["signature"]);
        }

        /// <summary>
        /// For the refunded and cancelled rows the refund gets a new order number and Sch is asked
        /// for that number, so it must find the refund record; an unregistered number is NotFound
        /// with amount 0.
        /// </summary>
        [Theory]
        [InlineData("paid", SuccessType.Success, 1500)]
        [InlineData("refunded", SuccessType.Success, 500)]
        [InlineData("cancelled", SuccessType.Success, 1500)]
        [InlineData("unknown", SuccessType.NotFound, 0)]
        public void Sch_FallsBackFromPayToRefundToCancel(string state, SuccessType type, int amount)
        {
            string no = No(), asked = no;
            string qid = state != "unknown" ? gateway.Orders.AddPaid(no, 1500).Qid : null;
            // Refunding 500 of 1500 makes the refunded record, and refunding the full 1500 on the
            // same day makes the cancelled one, matching the Refund test's rows.
            if (state == "refunded" || state == "cancelled") new PayLib(Base()).Refund(NewRefund(asked = No(), qid, amount));
            CallBackInfo cb = new PayLib(Base()).Sch(new SchInfo { OrderNumber = asked, OrderTime = DateTime.Now });
            Assert.Equal(type, cb.Type);
            Assert.Equal(amount, cb.OrderAmount);
        }

        /// <summary>
        /// Each row pairs a refund size with the transType Union_Sch must use to find it: 500 of
        /// 1500 as 04, and all 1500 on the same day as 31.
        /// </summary>
        [Theory]
        [InlineData(500, "04")]
        [InlineData(1500, "31")]
        public void Refund_CancelsTheSameDaysFullAmountElseRefunds(int je, string transType)
        {
            string no = No(), r = No();
            CallBackInfo cb = new PayLib(Base()).Refund(NewRefund(r, gateway.Orders.AddPaid(no, 1500).Qid, je));
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal(je, cb.OrderAmount);
            // The fixture's paid record must show exactly the amount refunded.
            Assert.Equal(je, gateway.Orders.Find(no).Refunded);
            UnionSchInfo usi = new UnionSchInfo { OrderNumber = r, OrderTime = DateTime.Now, TransType = transType };
            // Querying with the expected transType shows which kind of transaction Refund sent.
            Assert.Equal(SuccessType.Success, Bank().Union_Sch(usi).Type);
        }

        [Fact]
        public void GetPost_ReadsTheSignedNotification()
        {
            string body = Notification(new Dictionary<string, string> { { "respCode", "00" }, { "respMsg", "成功 ok" }, { "orderNumber", "N1" },
                { "orderAmount", "1200" }, { "orderCurrency", "156" }, { "qid", "QN1" }, { "respTime", "20261218101500" } });
            CallBackInfo cb = new PayLib(Base()).GetPost(Web.Post(body, Encoding.UTF8), BankType.UnionPay);
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal("N1 1200 QN1 成功 ok", cb.OrderNumber + " " + cb.OrderAmount + " " + cb.Qid + " " + cb.Msg);
            // respTime is read in yyyyMMddHHmmss form, and Msg carries respMsg unchanged, with its
            // space and non-ASCII text.
            Assert.Equal(new DateTime(2026, 12, 18, 10, 15, 0), cb.RespTime);
        }

        [Theory]
        [InlineData("6222000011112222", SuccessType.Success)]
        [InlineData(null, SuccessType.Error)]
        public void PayBack_SendsTheCardInMerReserved(string card, SuccessType type)
        {
            PayInfo p = NewPay(No());
            UnionPayInfo upi = new UnionPayInfo { OrderNumber = p.OrderNumber, OrderAmount = p.Je, OrderTime = p.OrderTime, Ip = p.Ip,
                CardNumber = card, CardCvn2 = "123", CardExpire = "2812", FrontEndUrl = "http://shop/return", BackEndUrl = "http://shop/notify" };
            // A null card number is expected to end as Error; in both rows Qid is Q followed by
            // the order number.
            CallBackInfo cb = Bank().Union_PayBack(upi);
            Assert.Equal(type, cb.Type);
            Assert.Equal("Q" + p.OrderNumber, cb.Qid);
        }

        [Theory]
        [InlineData("wrongKey", "Error E1002:查询时发生异常:UPOP: signature check failed")]
        [InlineData("tampered", "Error UPOP: signature check failed")]
        [InlineData("noIp", "E1002:支付时发生异常:UPOP: customerIp is required")]
        [InlineData("unknownRefund", "Error 银联: [25]")]
        public void ErrorPaths(string what, string expected)
        {
            string got;
            // A null Ip makes Pay return an E1002 message string instead of form HTML.
            if (what == "noIp") got = new PayLib(Base()).Pay(NewPay(No(), null));
            else
            {
                // wrongKey queries with a bad key, and unknownRefund refunds against a Qid that
                // was never registered. The third case signs orderAmount=1 and then changes it to
                // 9 in the body.
                CallBackInfo cb = what == "wrongKey" ? new PayLib(Base("bad")).Sch(new SchInfo { OrderNumber = No(), OrderTime = DateTime.Now })
                    : what == "unknownRefund" ? new PayLib(Base()).Refund(NewRefund(No(), "Q" + No(), 100))
                    : new PayLib(Base()).GetPost(Web.Post(Notification(new Dictionary<string, string> { { "respCode", "00" }, { "orderNumber", "N2" },
                        { "orderAmount", "1" } }).Replace("orderAmount=1", "orderAmount=9"), Encoding.UTF8), BankType.UnionPay);
                got = cb.Type + " " + cb.Msg;
            }
            // StartsWith allows any text after the expected message.
            Assert.StartsWith(expected, got);
        }
    }
}
