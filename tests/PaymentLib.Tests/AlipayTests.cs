/*
 * Tests drive PayLib for the BankType values AliPay, AliPay2 and MAliPay against the shared
 * GatewayFixture, whose Url is the base of every gateway URI and whose Orders book holds the
 * orders the gateway answers about. Base builds the PayBaseInfo for each bank and reads every key
 * file through GatewayFixture.Key. Query and refund tests first register a paid order with
 * Orders.AddPaid, call PayLib, then compare the CallBackInfo with what was stored or read
 * Orders.Find to see the refunded amount. The helpers Md5, Sorted, F and Fields rebuild or parse
 * signed fields on their own, so signatures are checked independently of PayLib.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Aop.Api.Util;
using Xunit;

namespace PaymentLib.Tests
{
    /// <summary>
    /// xUnit runs test classes in the same named collection one after another and hands each the
    /// same fixture instance, so the Orders book is shared across tests.
    /// </summary>
    [Collection("Gateway")]
    public class AlipayTests
    {
        readonly GatewayFixture gateway;
        public AlipayTests(GatewayFixture gateway) { this.gateway = gateway; }

        /// <summary>
        /// The key is read on every use and trimmed, so a trailing newline in the file never enters
        /// an MD5 signature; the same text is also passed as PayBaseInfo.Sign.
        /// </summary>
        static string Md5Key { get { return File.ReadAllText(GatewayFixture.Key("ali_md5_key.txt")).Trim(); } }

        /// <summary>
        /// AliPay2 gets the /alipay2 path and RSA2, the others /alipay and MD5; only MAliPay pays
        /// through /malipay/rest while querying and refunding still use gw. alipayKey picks the
        /// public key used to check answers: "alipay" gives the gateway's key, and "merchant" gives
        /// a key that cannot verify them, which the error tests use to get "sign check fail".
        /// </summary>
        PayBaseInfo Base(BankType bank, string tradeType = "WAP", string alipayKey = "alipay", string appid = "2016001")
        {
            string gw = gateway.Url + (bank == BankType.AliPay2 ? "/alipay2/gateway.do" : "/alipay/gateway.do");
            return new PayBaseInfo
            {
                BankType = bank, MerId = "2088001", Sign = Md5Key, SignMethod = bank == BankType.AliPay2 ? "RSA2" : "MD5",
                Charset = "utf-8", Encoding = Encoding.UTF8, FrontPayUri = bank == BankType.MAliPay ? gateway.Url + "/malipay/rest" : gw,
                SchUri = gw, RefoundUri = gw, FrontEndUrl = "http://127.0.0.1/f", BackEndUrl = "http://127.0.0.1/b",
                AppPram = F("Pay_Service", "create_direct_pay_by_user", "Appid", appid, "Trade_type", tradeType,
                    "PrivateKeyUrl", GatewayFixture.Key("ali_merchant_private.pem"), "PublicKeyUrl", GatewayFixture.Key("ali_" + alipayKey + "_public.pem")),
            };
        }

        /// <summary>
        /// Numbers are unique only while DateTime ticks advance between calls; distinct numbers
        /// keep orders from different tests apart in the shared Orders book.
        /// </summary>
        static string No() { return "A" + DateTime.Now.Ticks; }

        /// <summary>
        /// Je 1234 appears as total_fee "12.34", and a 30-minute TimeOut as "30m".
        /// </summary>
        static PayInfo Order() { return new PayInfo { OrderNumber = No(), OrderTime = DateTime.Now, Je = 1234, SpName = "测试商品", TimeOut = TimeSpan.FromMinutes(30) }; }

        /// <summary>
        /// The key is appended with no separator, and the digest is lowercase hex over UTF-8: for
        /// "a=1&amp;b=2" the hash covers "a=1&amp;b=2" followed by the key.
        /// </summary>
        static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s + Md5Key))).Replace("-", "").ToLower();
        }

        /// <summary>
        /// For {b=2, a=1, sign=x, sign_type=MD5} this gives "a=1&amp;b=2"; ordinal order puts
        /// upper-case keys before lower-case ones.
        /// </summary>
        static string Sorted(Dictionary<string, string> f)
        {
            return string.Join("&", f.Where(kv => kv.Key != "sign" && kv.Key != "sign_type").OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
        }

        /// <summary>
        /// Arguments pair up as key, value: F("a","1","b","2") gives {a=1, b=2}; an odd last
        /// argument is dropped by the division, and a repeated key makes ToDictionary throw.
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            return Enumerable.Range(0, kv.Length / 2).ToDictionary(i => kv[2 * i], i => kv[2 * i + 1]);
        }

        /// <summary>
        /// Only single-quoted name='…' value='…' pairs are matched; values are HTML-decoded, names
        /// are not, and a repeated name throws.
        /// </summary>
        static Dictionary<string, string> Fields(string html)
        {
            return Regex.Matches(html, "name='([^']+)' value='([^']*)'").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
        }

        [Fact]
        public void AliPayPayGivesSignedForm()
        {
            string html = new PayLib(Base(BankType.AliPay)).Pay(Order());
            var f = Fields(html);
            Assert.Contains("action='" + gateway.Url + "/alipay/gateway.do?_input_charset=utf-8' method='post'", html);
            Assert.Equal(new[] { "12.34", "30m" }, new[] { f["total_fee"], f["it_b_pay"] });
            // The sign is recomputed over every form field except sign and sign_type, so any field
            // PayLib adds to the form must also be in its signature.
            Assert.Equal(Md5(Sorted(f)), f["sign"]);
        }

        [Theory]
        [InlineData(BankType.AliPay)]
        [InlineData(BankType.MAliPay)]
        [InlineData(BankType.AliPay2)]
        public void SchReportsAPaidOrder(BankType bank)
        {
            string no = No();
            gateway.Orders.AddPaid(no, 1234);
            CallBackInfo cbi = new PayLib(Base(bank)).Sch(new SchInfo { OrderNumber = no });
            Assert.Equal(SuccessType.Success, cbi.Type);
            // The gateway's trade number for an order is expected to be "Q" followed by the order
            // number, the same for all three banks.
            Assert.Equal(new object[] { no, "Q" + no, 1234, bank }, new object[] { cbi.OrderNumber, cbi.Qid, cbi.OrderAmount, cbi.BankType });
        }

        [Fact]
        public void AliPayRefund()
        {
            string no = No();
            gateway.Orders.AddPaid(no, 1234);
            // OrderNumber_Old takes the trade number, not the order number; Refunded reaching 1000
            // shows the gateway mapped "Q"+no back to the order and recorded a partial refund of
            // 1000 out of 1234.
            CallBackInfo cbi = new PayLib(Base(BankType.AliPay)).Refund(new RefundInfo { OrderNumber = "R" + no, OrderNumber_Old = "Q" + no, OrderTime = DateTime.Now, Je = 1000, Prev = "退货" });
            Assert.Contains("<is_success>T</is_success>", cbi.Msg);
            Assert.Equal(1000, gateway.Orders.Find(no).Refunded);
        }

        [Fact]
        public void AliPay2RefundAndSchRefund()
        {
            string no = No();
            gateway.Orders.AddPaid(no, 1234);
            CallBackInfo cbi = new PayLib(Base(BankType.AliPay2)).Refund(new RefundInfo { OrderNumber = "R" + no, OrderNumber_Old = "Q" + no, Je = 1000 });
            Assert.Equal(new object[] { SuccessType.Success, 1000, no, "Q" + no, 1000 }, new object[] { cbi.Type, cbi.OrderAmount, cbi.OrderNumber, cbi.Qid, gateway.Orders.Find(no).Refunded });
            // The refund is then looked up by its own number "R"+no together with the trade
            // number, and must report the 1000 refunded.
            cbi = new PayLib(Base(BankType.AliPay2)).SchRefund(new SchRefundInfo { OrderNumber = "R" + no, Qid = "Q" + no });
            Assert.Equal(new object[] { SuccessType.Success, 1000, no }, new object[] { cbi.Type, cbi.OrderAmount, cbi.OrderNumber });
        }

        [Theory]
        [InlineData("WAP", "alipay.trade.wap.pay", 30, "30m")]
        [InlineData("APP", "alipay.trade.app.pay", 0, "1h")]
        public void AliPay2PayGivesFormOrOrderString(string tradeType, string method, int timeoutMinutes, string timeoutExpress)
        {
            PayInfo order = Order();
            order.TimeOut = TimeSpan.FromMinutes(timeoutMinutes);
            string s = new PayLib(Base(BankType.AliPay2, tradeType)).Pay(order);
            // WAP returns an HTML form; APP returns a URL-encoded order string, which splits
            // safely on & and = because both are encoded inside values.
            var f = tradeType == "WAP" ? Fields(s) : s.Split('&').Select(kv => kv.Split('=')).ToDictionary(kv => kv[0], kv => HttpUtility.UrlDecode(kv[1]));
            Assert.Equal(method, f["method"]);
            Assert.Contains("\"total_amount\":\"12.34\"", f["biz_content"]);
            // A zero TimeOut yields "1h" and 30 minutes yields "30m".
            Assert.Contains("\"timeout_express\":\"" + timeoutExpress + "\"", f["biz_content"]);
            // The order is checked with the merchant's public key, the counterpart of the private
            // key set in Base.
            Assert.True(AlipaySignature.RSACheckContent(AlipaySignature.GetSignContent(f), f["sign"], GatewayFixture.Key("ali_merchant_public.pem"), "utf-8", "RSA2", true));
        }

        [Fact]
        public void MAliPayCreatesTradeAndGivesAuthUrl()
        {
            string url = new PayLib(Base(BankType.MAliPay)).Pay(Order());
            // MAliPay returns a redirect URL rather than a form, carrying the 32-hex-digit
            // request_token inside req_data.
            Assert.StartsWith(gateway.Url + "/malipay/rest?service=alipay.wap.auth.authAndExecute", url);
            var q = HttpUtility.ParseQueryString(new Uri(url).Query);
            var f = q.AllKeys.ToDictionary(k => k, k => q[k]);
            Assert.Matches("<request_token>[0-9a-f]{32}</request_token>", f["req_data"]);
            Assert.Equal(Md5(Sorted(f)), f["sign"]);
        }

        [Theory]
        [InlineData(BankType.AliPay, true, "trade", false)]
        [InlineData(BankType.AliPay2, false, "trade", false)]
        [InlineData(BankType.AliPay2, true, "trade", false)]
        [InlineData(BankType.AliPay2, true, "refund", false)]
        [InlineData(BankType.MAliPay, true, "trade", false)]
        [InlineData(BankType.MAliPay, false, "callback", false)]
        [InlineData(BankType.AliPay, true, "trade", true)]
        [InlineData(BankType.AliPay2, false, "trade", true)]
        [InlineData(BankType.MAliPay, true, "trade", true)]
        public void GetPostChecksNotificationSigns(BankType bank, bool post, string kind, bool tamper)
        {
            // The trade shape carries both total_fee and total_amount, so one set of fields serves
            // both the MD5 banks and AliPay2; in the refund shape only result_details holds the
            // trade number QN1 and the amount 12.34.
            var f = kind == "refund" ? F("notify_type", "batch_refund_notify", "batch_no", "20261218N1", "success_num", "1", "result_details", "QN1^12.34^SUCCESS")
                : kind == "callback" ? F("out_trade_no", "N1", "trade_no", "QN1", "result", "success")
                : F("notify_type", "trade_status_sync", "out_trade_no", "N1", "trade_no", "QN1", "trade_status", "TRADE_SUCCESS", "total_fee", "12.34", "total_amount", "12.34");
            // For MAliPay trade notices the fields move into notify_data as XML, and the sign
            // covers service, v, sec_id and notify_data in that fixed order, not sorted.
            if (bank == BankType.MAliPay && kind == "trade")
                f = F("service", "alipay.wap.trade.create.direct", "v", "1.0", "sec_id", "MD5", "notify_data", "<notify>" + string.Concat(f.Select(kv => "<" + kv.Key + ">" + kv.Value + "</" + kv.Key + ">")) + "</notify>");
            f["sign_type"] = bank == BankType.AliPay2 ? "RSA2" : "MD5";
            // AliPay2 notices are signed with the gateway's private key, which the public key
            // chosen in Base must verify.
            f["sign"] = bank == BankType.AliPay2 ? AlipaySignature.RSASign(Sorted(f), GatewayFixture.Key("ali_alipay_private.pem"), "utf-8", "RSA2", true)
                : f.ContainsKey("notify_data") ? Md5("service=" + f["service"] + "&v=" + f["v"] + "&sec_id=" + f["sec_id"] + "&notify_data=" + f["notify_data"]) : Md5(Sorted(f));
            // Tampering swaps every "12.34" after signing; UrlEncode leaves digits and dots
            // unchanged, so the replace finds the amount in the encoded text and the sign no
            // longer matches.
            string q = string.Join("&", f.Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value))).Replace("12.34", tamper ? "99.99" : "12.34");
            var output = new StringWriter();
            HttpContext ctx = post ? Web.Post(q, Encoding.UTF8, output) : Web.Get(q, output);
            CallBackInfo cbi = new PayLib(Base(bank)).GetPost(ctx, bank);
            // The response is flushed so that whatever GetPost wrote back reaches output before it
            // is asserted.
            ctx.Response.Flush();
            if (tamper)
            {
                Assert.Equal(new object[] { SuccessType.Error, ErrorMsg.E1003(bank) }, new object[] { cbi.Type, cbi.Msg });
                return;
            }
            // The callback shape carries no amount, hence 0; the refund shape still expects N1,
            // QN1 and 1234.
            Assert.Equal(new object[] { SuccessType.Success, "N1", "QN1", kind == "callback" ? 0 : 1234 }, new object[] { cbi.Type, cbi.OrderNumber, cbi.Qid, cbi.OrderAmount });
            // Only trade notices expect "success" written back; refund notices and callbacks write
            // nothing.
            Assert.Equal(kind == "trade" ? "success" : "", output.ToString());
        }

        [Fact]
        public void AliPay2NotifyBankProcessResult()
        {
            var output = new StringWriter();
            HttpContext ctx = Web.Post("a=1", Encoding.UTF8, output);
            // ctx is not passed in, yet the "fail" answer is expected in the output of the context
            // Web.Post created.
            new PayLib(Base(BankType.AliPay2)).NotifyBankProcessResult(false, "");
            ctx.Response.Flush();
            Assert.Equal("fail", output.ToString());
        }

        [Theory]
        [InlineData(BankType.AliPay, "alipay", "TRADE_NOT_EXIST")]
        [InlineData(BankType.AliPay2, "alipay", "ACQ.TRADE_NOT_EXIST")]
        [InlineData(BankType.AliPay2, "merchant", "sign check fail")]
        public void SchUnknownOrderOrBadAnswerSign(BankType bank, string alipayKey, string msg)
        {
            gateway.Orders.AddPaid("K1", 100);
            // With the gateway's key, the unknown X1 gives a not-exist answer (Fail); with the
            // merchant key, the registered K1 is answered but the answer's sign cannot be checked
            // (Error).
            CallBackInfo cbi = new PayLib(Base(bank, alipayKey: alipayKey)).Sch(new SchInfo { OrderNumber = alipayKey == "alipay" ? "X1" : "K1" });
            Assert.Equal(msg.StartsWith("sign") ? SuccessType.Error : SuccessType.Fail, cbi.Type);
            Assert.Contains(msg, cbi.Msg);
        }

        [Theory]
        [InlineData("alipay", "", "#退款结果解析")]
        [InlineData("merchant", "2016001", "#退款请求异常#sign check fail")]
        [InlineData("alipay", "2016001", "ACQ.TRADE_NOT_EXIST")]
        public void AliPay2RefundErrors(string alipayKey, string appid, string msg)
        {
            gateway.Orders.AddPaid("K2", 100);
            // The cases are: an empty appid, whose refund answer cannot be parsed; a public key
            // that cannot verify the answer; and the unknown trade QX. All three are Error,
            // whereas an unknown order in Sch is Fail.
            CallBackInfo cbi = new PayLib(Base(BankType.AliPay2, alipayKey: alipayKey, appid: appid)).Refund(new RefundInfo { OrderNumber = No(), OrderNumber_Old = msg.StartsWith("ACQ") ? "QX" : "QK2", Je = 100 });
            Assert.Equal(SuccessType.Error, cbi.Type);
            Assert.Contains(msg, cbi.Msg);
        }
    }
}
