/*
 * Tests a WxPay client (PayLib) against a local gateway fixture: placing native and JSAPI orders,
 * querying, refunding, closing, and reading and answering notifications. Each test builds a fresh
 * PayLib through Shop, pointed at the fixture's endpoints and signing with the key read from a
 * file. Paid orders are seeded in the fixture's order store, and the fixture's WxSign and WxXml
 * build the signed XML a notification would carry. Web.Get sets HttpContext.Current for calls that
 * read the current request or write a response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PaymentLib.Gateway;
using Xunit;

namespace PaymentLib.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, and the constructor receives the
    /// shared GatewayFixture.
    /// </summary>
    [Collection("Gateway")]
    public class WxPayTests
    {
        readonly GatewayFixture gateway;
        public WxPayTests(GatewayFixture gateway) { this.gateway = gateway; }

        /// <summary>
        /// The key is read from the file on each access and trimmed, so a trailing newline in the
        /// file does not change any signature.
        /// </summary>
        static string Key { get { return File.ReadAllText(GatewayFixture.Key("wx_key.txt")).Trim(); } }

        /// <summary>
        /// A non-null key lets a test sign with a different key while keeping every endpoint on the
        /// fixture.
        /// </summary>
        PayLib Shop(string key = null)
        {
            PayBaseInfo bi = new PayBaseInfo
            {
                BankType = BankType.WxPay, MerId = "1900000109", Sign = key ?? Key, FrontEndUrl = "http://127.0.0.1/wx/notify.aspx",
                FrontPayUri = gateway.Url + "/wx/unifiedorder", SchUri = gateway.Url + "/wx/orderquery", RefoundUri = gateway.Url + "/wx/refund",
                CloseOrderUri = gateway.Url + "/wx/closeorder", SchRefundUri = gateway.Url + "/wx/refundquery",
            };
            bi.AppPram["Appid"] = "wx2421b1c4370ec43b";
            bi.AppPram["SignCertPath"] = GatewayFixture.Key("wx_merchant.pfx");
            bi.AppPram["SignCertPwd"] = "wxtest";
            return new PayLib(bi);
        }

        /// <summary>
        /// Order numbers come from clock ticks, so tests sharing the fixture's order store use
        /// different numbers.
        /// </summary>
        static string No() { return "WX" + DateTime.Now.Ticks; }

        static EwmInfo Ewm(string no, string tradeType)
        {
            EwmInfo info = new EwmInfo();
            info.AppPram["Body"] = "商品";
            info.AppPram["Out_trade_no"] = no;
            info.AppPram["Total_fee"] = "100";
            info.AppPram["Spbill_create_ip"] = "127.0.0.1";
            info.AppPram["Trade_type"] = tradeType;
            return info;
        }

        /// <summary>
        /// The refund number is "R" plus the order number, and the old number is the gateway's Qid;
        /// Total_fee carries the order's full amount and Je the part to refund.
        /// </summary>
        static RefundInfo RefundOf(Order o, int fen)
        {
            RefundInfo info = new RefundInfo { OrderNumber = "R" + o.OrderNumber, OrderNumber_Old = o.Qid, Je = fen };
            info.AppPram["Total_fee"] = o.Amount.ToString();
            return info;
        }

        [Fact]
        public void GetEwmGivesTheQrCodeLinkForNative()
        {
            string no = No();
            CallBackInfo cbi = Shop().GetEwm(Ewm(no, "NATIVE"));
            Assert.Equal(SuccessType.Success, cbi.Type);
            // The fixture derives both the QR link and the prepay id from the order number, so
            // they can be predicted here.
            Assert.Equal("weixin://wxpay/bizpayurl?pr=" + no, cbi.Msg);
            Assert.Equal("wx" + no, cbi.Qid);
        }

        [Fact]
        public void GetEwmGivesASignedJsSdkScriptCallingTheShopsFunctions()
        {
            string no = No();
            EwmInfo info = Ewm(no, "JSAPI");
            info.AppPram["Openid"] = "oUpF8uMuAJO_M2pxb1Q9zNjWeS6o";
            info.AppPram["Jsapi_ticket"] = "TICKET";
            info.AppPram["SuccessJsFunc"] = "paid";
            info.AppPram["CancelJsFunc"] = "cancelled";
            // The script's signature covers the page URL, which comes from the current request
            // that Web.Get installs.
            Web.Get("");
            string js = Shop().GetEwm(info).Msg;
            // Pulls the value after "name:" from the script, skipping an opening quote and
            // stopping at a quote, comma or closing brace.
            Func<string, string> get = name => Regex.Match(js, name + ":'?([^',}]+)").Groups[1].Value;
            // The signed string lists jsapi_ticket, noncestr, timestamp and url in alphabetical
            // order; the expected signature is its SHA1 in lowercase hex.
            string toSign = "jsapi_ticket=TICKET&noncestr=" + get("nonceStr") + "&timestamp=" + get("timestamp") + "&url=http://127.0.0.1/notify.aspx";
            using (SHA1 sha = SHA1.Create())
            {
                Assert.Equal(BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(toSign))).Replace("-", "").ToLower(), get("signature"));
            }
            // paySign must be the merchant-key signature over the same timestamp and nonce plus
            // the prepay package and MD5 sign type.
            Dictionary<string, string> pay = new Dictionary<string, string>
            {
                { "appId", "wx2421b1c4370ec43b" }, { "timeStamp", get("timestamp") }, { "nonceStr", get("nonceStr") }, { "package", "prepay_id=wx" + no }, { "signType", "MD5" }
            };
            Assert.Equal(GatewayServer.WxSign(pay, Key), get("paySign"));
            Assert.Contains(",success:paid,cancel:cancelled});", js);
        }

        [Fact]
        public void SchReadsAPaidOrder()
        {
            Order o = gateway.Orders.AddPaid(No(), 250);
            CallBackInfo cbi = Shop().Sch(new SchInfo { OrderNumber = o.OrderNumber });
            Assert.Equal(SuccessType.Success, cbi.Type);
            // The fields are compared as arrays so a single assert shows every mismatch, with
            // times compared to the second.
            Assert.Equal(new object[] { o.OrderNumber, o.Qid, 250, o.PaidTime.ToString("yyyyMMddHHmmss") },
                new object[] { cbi.OrderNumber, cbi.Qid, cbi.OrderAmount, cbi.RespTime.ToString("yyyyMMddHHmmss") });
        }

        [Fact]
        public void RefundThenSchRefund()
        {
            Order o = gateway.Orders.AddPaid(No(), 300);
            CallBackInfo cbi = Shop().Refund(RefundOf(o, 120));
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(120, cbi.OrderAmount);
            // Refunded is the fixture's own record, so this checks that the gateway really applied
            // the refund.
            Assert.Equal(120, o.Refunded);
            cbi = Shop().SchRefund(new SchRefundInfo { OrderNumber = o.OrderNumber });
            Assert.Equal(SuccessType.Success, cbi.Type);
            // The fixture answers with its own refund id, one more "R" in front of the refund
            // number, e.g. order WX5 gives RRWX5.
            Assert.Equal(new object[] { o.OrderNumber, "RR" + o.OrderNumber, 120 }, new object[] { cbi.OrderNumber, cbi.Qid, cbi.OrderAmount });
        }

        [Fact]
        public void CloseOrderClosesAPlacedOrder()
        {
            string no = No();
            // Placing the order first means the gateway knows it when CloseOrder is sent.
            Shop().GetEwm(Ewm(no, "NATIVE"));
            Assert.Equal(SuccessType.Success, Shop().CloseOrder(new CloseOrderInfo { OrderNumber = no }).Type);
            CallBackInfo cbi = Shop().Sch(new SchInfo { OrderNumber = no });
            // Once closed, a query reports Fail with the gateway's state CLOSED as the message.
            Assert.Equal(new object[] { SuccessType.Fail, "CLOSED" }, new object[] { cbi.Type, cbi.Msg });
        }

        /// <summary>
        /// resultCode simulates a failed payment, and key lets a test sign the notification with a
        /// key the shop does not hold.
        /// </summary>
        static Stream Notification(string resultCode, string key)
        {
            Dictionary<string, string> f = new Dictionary<string, string>
            {
                { "return_code", "SUCCESS" }, { "result_code", resultCode }, { "appid", "wx2421b1c4370ec43b" }, { "mch_id", "1900000109" },
                { "out_trade_no", "WX1" }, { "transaction_id", "4200000001" }, { "total_fee", "888" }, { "time_end", "20261218103000" }, { "attach", "a" }
            };
            f["sign"] = GatewayServer.WxSign(f, key);
            return new MemoryStream(Encoding.UTF8.GetBytes(GatewayServer.WxXml(f)));
        }

        [Fact]
        public void GetPostReadsASignedNotification()
        {
            // time_end 20261218103000 parses to 2026-12-18 10:30:00, and attach comes back as
            // CupReserved.
            CallBackInfo cbi = Shop().GetPost(Notification("SUCCESS", Key), BankType.WxPay);
            Assert.Equal(new object[] { SuccessType.Success, BankType.WxPay, "WX1", "4200000001", 888, new DateTime(2026, 12, 18, 10, 30, 0), "a" },
                new object[] { cbi.Type, cbi.BankType, cbi.OrderNumber, cbi.Qid, cbi.OrderAmount, cbi.RespTime, cbi.CupReserved });
        }

        [Theory]
        [InlineData(true, "", "<xml><return_code><![CDATA[SUCCESS]]></return_code></xml>")]
        [InlineData(false, "bad", "<xml><return_code><![CDATA[FAIL]]></return_code><return_msg><![CDATA[bad]]></return_msg></xml>")]
        public void NotifyBankProcessResultAnswersInXml(bool ok, string msg, string expected)
        {
            StringWriter output = new StringWriter();
            HttpContext ctx = Web.Get("", output);
            Shop().NotifyBankProcessResult(ok, msg);
            // The response reaches output only once it is flushed; on success only return_code is
            // sent, and on failure return_msg carries msg.
            ctx.Response.Flush();
            Assert.Equal(expected, output.ToString());
        }

        [Theory]
        [InlineData("notify-bad-sign", SuccessType.Error, "E1003:WxPay签名验证失败")]
        [InlineData("notify-result-fail", SuccessType.Fail, ":")]
        [InlineData("wrong-key", SuccessType.Error, "签名错误")]
        [InlineData("unknown-order", SuccessType.NotFound, "ORDERNOTEXIST:此交易订单号不存在")]
        [InlineData("refund-too-much", SuccessType.Fail, "INVALID_REQUEST:退款金额大于支付金额")]
        public void AnswersAreBelievedOnlyWhenSignedAndSuccessful(string scenario, SuccessType type, string msg)
        {
            Order o = gateway.Orders.AddPaid(No(), 100);
            // Messages pair a code and a text around a colon; the failed notification carries
            // neither, leaving ":". Refunding 101 of an order worth 100 is the over-refund case.
            CallBackInfo cbi =
                scenario == "notify-bad-sign" ? Shop().GetPost(Notification("SUCCESS", "other"), BankType.WxPay) :
                scenario == "notify-result-fail" ? Shop().GetPost(Notification("FAIL", Key), BankType.WxPay) :
                scenario == "wrong-key" ? Shop("other").Sch(new SchInfo { OrderNumber = o.OrderNumber }) :
                scenario == "unknown-order" ? Shop().Sch(new SchInfo { OrderNumber = No() }) :
                Shop().Refund(RefundOf(o, 101));
            Assert.Equal(new object[] { type, msg }, new object[] { cbi.Type, cbi.Msg });
            // No scenario may change the seeded order, so the rejected refund must leave Refunded
            // at zero.
            Assert.Equal(0, o.Refunded);
        }
    }
}
