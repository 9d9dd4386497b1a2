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
    [Collection("Gateway")]
    public class AlipayTests
    {
        readonly GatewayFixture gateway;
        public AlipayTests(GatewayFixture gateway) { this.gateway = gateway; }

        static string Md5Key { get { return File.ReadAllText(GatewayFixture.Key("ali_md5_key.txt")).Trim(); } }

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

        static string No() { return "A" + DateTime.Now.Ticks; }

        static PayInfo Order() { return new PayInfo { OrderNumber = No(), OrderTime = DateTime.Now, Je = 1234, SpName = "测试商品", TimeOut = TimeSpan.FromMinutes(30) }; }

        static string Md5(string s)
        {
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s + Md5Key))).Replace("-", "").ToLower();
        }

        static string Sorted(Dictionary<string, string> f)
        {
            return string.Join("&", f.Where(kv => kv.Key != "sign" && kv.Key != "sign_type").OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
        }

        static Dictionary<string, string> F(params string[] kv)
        {
            return Enumerable.Range(0, kv.Length / 2).ToDictionary(i => kv[2 * i], i => kv[2 * i + 1]);
        }

        static Dictionary<string, string> Fields(string html)
        {
            return Regex.Matches(html, "name='([^']+)' value='([^']*)'").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
        }

        [Fact]
        public void AliPayPayGivesSignedForm()
        {
            string html = Pay(Base(BankType.AliPay), Order());
            var f = Fields(html);
            Assert.Contains("action='" + gateway.Url + "/alipay/gateway.do?_input_charset=utf-8' method='post'", html);
            Assert.Equal(new[] { "12.34", "30m" }, new[] { f["total_fee"], f["it_b_pay"] });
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
            CallBackInfo cbi = Sch(Base(bank), new SchInfo { OrderNumber = no });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(new object[] { no, "Q" + no, 1234, bank }, new object[] { cbi.OrderNumber, cbi.Qid, cbi.OrderAmount, cbi.BankType });
        }

        [Fact]
        public void AliPayRefund()
        {
            string no = No();
            gateway.Orders.AddPaid(no, 1234);
            CallBackInfo cbi = Refund(Base(BankType.AliPay), new RefundInfo { OrderNumber = "R" + no, OrderNumber_Old = "Q" + no, OrderTime = DateTime.Now, Je = 1000, Prev = "退货" });
            Assert.Contains("<is_success>T</is_success>", cbi.Msg);
            Assert.Equal(1000, gateway.Orders.Find(no).Refunded);
        }

        [Fact]
        public void AliPay2RefundAndSchRefund()
        {
            string no = No();
            gateway.Orders.AddPaid(no, 1234);
            CallBackInfo cbi = Refund(Base(BankType.AliPay2), new RefundInfo { OrderNumber = "R" + no, OrderNumber_Old = "Q" + no, Je = 1000 });
            Assert.Equal(new object[] { SuccessType.Success, 1000, no, "Q" + no, 1000 }, new object[] { cbi.Type, cbi.OrderAmount, cbi.OrderNumber, cbi.Qid, gateway.Orders.Find(no).Refunded });
            cbi = SchRefund(Base(BankType.AliPay2), new SchRefundInfo { OrderNumber = "R" + no, Qid = "Q" + no });
            Assert.Equal(new object[] { SuccessType.Success, 1000, no }, new object[] { cbi.Type, cbi.OrderAmount, cbi.OrderNumber });
        }

        [Theory]
        [InlineData("WAP", "alipay.trade.wap.pay")]
        [InlineData("APP", "alipay.trade.app.pay")]
        public void AliPay2PayGivesFormOrOrderString(string tradeType, string method)
        {
            string s = Pay(Base(BankType.AliPay2, tradeType), Order());
            var f = tradeType == "WAP" ? Fields(s) : s.Split('&').Select(kv => kv.Split('=')).ToDictionary(kv => kv[0], kv => HttpUtility.UrlDecode(kv[1]));
            Assert.Equal(method, f["method"]);
            Assert.Contains("\"total_amount\":\"12.34\"", f["biz_content"]);
            Assert.True(AlipaySignature.RSACheckContent(AlipaySignature.GetSignContent(f), f["sign"], GatewayFixture.Key("ali_merchant_public.pem"), "utf-8", "RSA2", true));
        }

        [Fact]
        public void MAliPayCreatesTradeAndGivesAuthUrl()
        {
            string url = Pay(Base(BankType.MAliPay), Order());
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
            var f = kind == "refund" ? F("notify_type", "batch_refund_notify", "batch_no", "20261218N1", "success_num", "1", "result_details", "QN1^12.34^SUCCESS")
                : kind == "callback" ? F("out_trade_no", "N1", "trade_no", "QN1", "result", "success")
                : F("notify_type", "trade_status_sync", "out_trade_no", "N1", "trade_no", "QN1", "trade_status", "TRADE_SUCCESS", "total_fee", "12.34", "total_amount", "12.34");
            if (bank == BankType.MAliPay && kind == "trade")
                f = F("service", "alipay.wap.trade.create.direct", "v", "1.0", "sec_id", "MD5", "notify_data", "<notify>" + string.Concat(f.Select(kv => "<" + kv.Key + ">" + kv.Value + "</" + kv.Key + ">")) + "</notify>");
            f["sign_type"] = bank == BankType.AliPay2 ? "RSA2" : "MD5";
            f["sign"] = bank == BankType.AliPay2 ? AlipaySignature.RSASign(Sorted(f), GatewayFixture.Key("ali_alipay_private.pem"), "utf-8", "RSA2", true)
                : f.ContainsKey("notify_data") ? Md5("service=" + f["service"] + "&v=" + f["v"] + "&sec_id=" + f["sec_id"] + "&notify_data=" + f["notify_data"]) : Md5(Sorted(f));
            string q = string.Join("&", f.Select(kv => kv.Key + "=" + HttpUtility.UrlEncode(kv.Value))).Replace("12.34", tamper ? "99.99" : "12.34");
            var output = new StringWriter();
            HttpContext ctx = post ? Web.Post(q, Encoding.UTF8, output) : Web.Get(q, output);
            CallBackInfo cbi = GetPost(Base(bank), ctx, bank);
            ctx.Response.Flush();
            if (tamper)
            {
                Assert.Equal(new object[] { SuccessType.Error, ErrorMsg.E1003(bank) }, new object[] { cbi.Type, cbi.Msg });
                return;
            }
            Assert.Equal(new object[] { SuccessType.Success, "N1", "QN1", kind == "callback" ? 0 : 1234 }, new object[] { cbi.Type, cbi.OrderNumber, cbi.Qid, cbi.OrderAmount });
            Assert.Equal(kind == "trade" ? "success" : "", output.ToString());
        }

        [Fact]
        public void AliPay2NotifyBankProcessResult()
        {
            var output = new StringWriter();
            HttpContext ctx = Web.Post("a=1", Encoding.UTF8, output);
            NotifyBankProcessResult(Base(BankType.AliPay2), false, "");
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
            CallBackInfo cbi = Sch(Base(bank, alipayKey: alipayKey), new SchInfo { OrderNumber = alipayKey == "alipay" ? "X1" : "K1" });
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
            CallBackInfo cbi = Refund(Base(BankType.AliPay2, alipayKey: alipayKey, appid: appid), new RefundInfo { OrderNumber = No(), OrderNumber_Old = msg.StartsWith("ACQ") ? "QX" : "QK2", Je = 100 });
            Assert.Equal(SuccessType.Error, cbi.Type);
            Assert.Contains(msg, cbi.Msg);
        }

        // Until PayLib builds: the steps of PayLib's Ali_pay, Ali_sch, Ali_refund, InitAliPay, Ali_pay2, Ali2_sch, Ali_refund2,
        // Ali_schRefund2, InitAliPay2, Alipay_NogifyBankProcessResult, MAli_pay, MAli_sch, InitMAliPay (settings left empty are left out).
        static string D(Dictionary<string, string> d, string k) { return PayBase.GetDicKey(d, k); }

        static Ali.ALiPay InitAliPay(PayBaseInfo b)
        {
            return new Ali.ALiPay(new Ali.AliBaseInfo
            {
                GateUri = b.FrontPayUri, SchUri = b.SchUri, Input_charset = b.Charset, Partner = b.MerId, Service = D(b.AppPram, "Pay_Service"),
                Sign_type = b.SignMethod, Sign = b.Sign, RefundUri = b.RefoundUri,
            });
        }

        static ALiPay2.ALiPay2 InitAliPay2(PayBaseInfo b)
        {
            return new ALiPay2.ALiPay2(new ALiPay2.AliBaseInfo
            {
                Appid = D(b.AppPram, "Appid"), GateUri = b.FrontPayUri, Input_charset = b.Charset, Sign_type = b.SignMethod, Notify_url = b.FrontEndUrl,
                PrivateKey = D(b.AppPram, "PrivateKeyUrl"), PublicKey = D(b.AppPram, "PublicKeyUrl"), Trade_type = D(b.AppPram, "Trade_type"),
            });
        }

        static MAli.MALiPay InitMAliPay(PayBaseInfo b)
        {
            MAli.Config.Partner = b.MerId;
            MAli.Config.Key = b.Sign;
            return new MAli.MALiPay(new MAli.MAliBaseInfo { Call_back_url = b.BackEndUrl, Notify_url = b.FrontEndUrl, GATEWAY_NEW = b.FrontPayUri });
        }

        static string Pay(PayBaseInfo bi, PayInfo info)
        {
            info.SpName = PayBase.FixString(info.SpName);
            if (info.SpName.Length > 20) info.SpName = info.SpName.Substring(0, 17) + "...";
            info.SpName = HttpUtility.HtmlEncode(info.SpName.Replace("'", ""));
            decimal yuan = info.Je / 100.00m;
            if (bi.BankType == BankType.AliPay)
                return InitAliPay(bi).Ali_Pay(new Ali.AliPayInfo
                {
                    It_b_pa = info.TimeOut, Notify_url = bi.BackEndUrl, Out_trade_no = info.OrderNumber, Payment_type = "1", Return_url = bi.FrontEndUrl, Subject = info.SpName, Total_fee = yuan,
                });
            if (bi.BankType == BankType.AliPay2)
                return InitAliPay2(bi).Ali2_Pay(new ALiPay2.AliPayInfo { Body = info.SpName, Timeout_express = info.TimeOut, Out_trade_no = info.OrderNumber, Subject = info.SpName, Total_amount = yuan });
            return InitMAliPay(bi).MAli_Pay(new MAli.MAliPayInfo { Out_trade_no = info.OrderNumber, Req_id = info.OrderTime.ToString("yyyyMMddHHmmss"), Subject = info.SpName, Total_fee = yuan.ToString(), It_b_pay = info.TimeOut });
        }

        static CallBackInfo Sch(PayBaseInfo bi, SchInfo info)
        {
            try
            {
                CallBackInfo cbi = bi.BankType == BankType.AliPay2 ? InitAliPay2(bi).Ali2_Sch(new ALiPay2.AliSchInfo { Out_trade_no = info.OrderNumber })
                    : InitAliPay(bi).Ali_Sch(new Ali.AliSchInfo { Out_trade_no = info.OrderNumber });
                cbi.BankType = bi.BankType;
                return cbi;
            }
            catch (Exception err)
            {
                return new CallBackInfo { Type = SuccessType.Error, Msg = ErrorMsg.E1002("查询", err) };
            }
        }

        static CallBackInfo Refund(PayBaseInfo bi, RefundInfo info)
        {
            if (bi.BankType == BankType.AliPay2)
            {
                CallBackInfo cbi = InitAliPay2(bi).Ali2_Refund(new ALiPay2.AliRefundInfo { TradeNo = info.OrderNumber_Old, OutRequestNo = info.OrderNumber, RefundAmount = (info.Je / 100.00m).ToString("F2") });
                cbi.BankType = BankType.AliPay2;
                return cbi;
            }
            string msg = InitAliPay(bi).Ali_Refund(new Ali.AliRefundInfo
            {
                Batch_no = info.OrderTime.ToString("yyyyMMdd") + info.OrderNumber, Refund_date = DateTime.Now, Notify_url = bi.RefundBackEndUrl,
                Detail_data = new Ali.AliRefundItemInfo { Je = info.Je / 100.00m, Qid_old = info.OrderNumber_Old, Msg = info.Prev },
            });
            return new CallBackInfo { BankType = BankType.AliPay, Type = SuccessType.Success, Msg = msg };
        }

        static CallBackInfo SchRefund(PayBaseInfo bi, SchRefundInfo info)
        {
            CallBackInfo cbi = InitAliPay2(bi).Ali2_SchRefund(new ALiPay2.AliRefundInfo { TradeNo = info.Qid, OutRequestNo = info.OrderNumber });
            cbi.BankType = BankType.AliPay2;
            return cbi;
        }

        static CallBackInfo GetPost(PayBaseInfo bi, HttpContext context, BankType banktype)
        {
            CallBackInfo cbi = bi.BankType == BankType.AliPay ? InitAliPay(bi).Ali_GetPost(context)
                : bi.BankType == BankType.AliPay2 ? InitAliPay2(bi).Ali2_GetPost(context) : InitMAliPay(bi).MAli_GetPost(context);
            cbi.BankType = banktype;
            return cbi;
        }

        static void NotifyBankProcessResult(PayBaseInfo bi, bool successFlag, string rMsg)
        {
            InitAliPay2(bi).NotifyAlipayProcessResult(successFlag, rMsg);
        }
    }
}
