using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PaymentLib.MTen;
using PaymentLib.Ten;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class TenpayTests
    {
        const string MerId = "1900000109";
        readonly GatewayFixture gateway;
        public TenpayTests(GatewayFixture gateway) { this.gateway = gateway; }

        static string Key { get { return File.ReadAllText(GatewayFixture.Key("tenpay.key")).Trim(); } }

        PayBaseInfo Bank(BankType bank, bool rightKey)
        {
            string uri = gateway.Url + (bank == BankType.TenPay ? "/tenpay/" : "/mtenpay/");
            PayBaseInfo bi = new PayBaseInfo { BankType = bank, MerId = MerId, Sign = rightKey ? Key : "wrongkey", Charset = "UTF-8", FrontPayUri = uri + "pay", SchUri = uri + "query", BackEndUrl = "http://127.0.0.1/notify.aspx", FrontEndUrl = "http://127.0.0.1/return.aspx" };
            bi.AppPram["FrontPayUriInit"] = uri + "init";
            return bi;
        }

        /// <summary>Posts the pay form's fields to its action, as the shopper's browser does.</summary>
        static string Submit(string html)
        {
            StringBuilder body = new StringBuilder();
            foreach (Match m in Regex.Matches(html, "name=\"([^\"]*)\" value=\"([^\"]*)\""))
                body.Append(m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)) + "&");
            string action = HttpUtility.HtmlDecode(Regex.Match(html, "action=\"([^\"]*)\"").Groups[1].Value);
            using (HttpWebResponse res = PayBase.GetResponse(action, body.ToString().TrimEnd('&'), Encoding.UTF8)) return new StreamReader(res.GetResponseStream(), Encoding.UTF8).ReadToEnd();
        }

        [Theory]
        [InlineData(BankType.TenPay, true)]
        [InlineData(BankType.TenPay, false)]
        [InlineData(BankType.MTenPay, true)]
        [InlineData(BankType.MTenPay, false)]
        public void PayReachesTheCashierOnlyWithTheRightKey(BankType bank, bool rightKey)
        {
            string no = "P" + PayBase.GetRandom(9, true);
            string ret = Pay(Bank(bank, rightKey), new PayInfo { OrderNumber = no, OrderTime = DateTime.Now, Je = 1234, SpName = "测试商品", Prev = "p1" });
            string page = bank == BankType.TenPay ? Submit(ret)
                : ret.StartsWith("E1002") ? ret : new WebClient { Encoding = Encoding.UTF8 }.DownloadString(ret);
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
            if (paid) gateway.Orders.AddPaid(no, 2500);
            CallBackInfo cbi = Sch(Bank(bank, rightKey), new SchInfo { OrderNumber = no, OrderTime = DateTime.Today, Prev = "p1" });
            Assert.Equal(expected, cbi.Type);
            Assert.Equal(bank, cbi.BankType);
            if (expected == SuccessType.Error) Assert.Equal("签名错误", cbi.Msg);
            if (expected == SuccessType.Fail) Assert.Equal("订单不存在或未支付", cbi.Msg);
            if (expected != SuccessType.Success) return;
            Assert.Equal(no, cbi.OrderNumber);
            Assert.Equal(2500, cbi.OrderAmount);
            Assert.Equal("p1", cbi.CupReserved);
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
            string fields = bank == BankType.TenPay
                ? "attach=p1&bargainor_id=" + MerId + "&cmdno=1&date=20261218&fee_type=1&pay_info=OK&pay_result=" + payResult + "&sp_billno=N1&total_fee=100&transaction_id=T1"
                : "attach=p1&bargainor_id=" + MerId + "&charset=1&fee_type=1&pay_info=OK&pay_result=" + payResult + "&sp_billno=N1&time_end=20261218101500&total_fee=100&transaction_id=T1&ver=2.0";
            string sign;
            using (MD5 md5 = MD5.Create()) sign = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(fields + "&key=" + (rightKey ? Key : "wrongkey")))).Replace("-", "");
            CallBackInfo cbi = GetPost(Bank(bank, true), Web.Get(fields + "&sign=" + sign), bank);
            Assert.Equal(expected, cbi.Type);
            if (expected == SuccessType.Error) Assert.Equal(ErrorMsg.E1003(bank), cbi.Msg);
            if (expected == SuccessType.Error) return;
            Assert.Equal("N1", cbi.OrderNumber);
            Assert.Equal("T1", cbi.Qid);
            Assert.Equal(100, cbi.OrderAmount);
        }

        // Until PayLib builds: the steps of PayLib's Pay, Sch and GetPost for TenPay and MTenPay
        // (InitTenPay, Ten_pay, TenPay_sch, InitMTenPay, MTen_pay, MTenPay_sch).
        static TenPay InitTenPay(PayBaseInfo bi)
        {
            return new TenPay(new TenBaseInfo { Bargainor_id = bi.MerId, Key = bi.Sign, GateUri = bi.FrontPayUri, GateSchUri = bi.SchUri, GateRefundUri = bi.RefoundUri, Sign_key_index = -1 });
        }

        static MTenPay InitMTenPay(PayBaseInfo bi)
        {
            return new MTenPay(new MTenPayBaseInfo { ver = "2.0", bargainor_id = bi.MerId, charset = "1", notify_url = bi.BackEndUrl, callback_url = bi.FrontEndUrl, bank_type = "0", fee_type = "1", key = bi.Sign, SchUri = bi.SchUri, FrontPayUriInit = bi.AppPram["FrontPayUriInit"], FrontPayUri = bi.FrontPayUri });
        }

        static string Pay(PayBaseInfo bi, PayInfo info)
        {
            info.SpName = PayBase.FixString(info.SpName);
            try
            {
                if (bi.BankType == BankType.TenPay)
                    return InitTenPay(bi).Ten_PayFront(new TenPayInfo { Total_fee = info.Je, Sp_billno = info.OrderNumber, Fee_type = "1", Date = DateTime.Now, Attach = info.Prev, Return_url = bi.BackEndUrl, Cs = bi.Charset, Bank_type = "0", Transaction_id = bi.MerId + DateTime.Now.ToString("yyyyMMdd") + info.OrderNumber.PadLeft(10, '0'), Desc = info.SpName });
                return InitMTenPay(bi).Pay(new MTenPayInfo { Currtype = info.Currency, Je = info.Je, Orderid = info.OrderNumber, TransTime = info.OrderTime, Priv = info.SpName });
            }
            catch (Exception err)
            {
                return ErrorMsg.E1002("支付", err);
            }
        }

        static CallBackInfo Sch(PayBaseInfo bi, SchInfo info)
        {
            try
            {
                CallBackInfo cbi = bi.BankType == BankType.TenPay
                    ? InitTenPay(bi).Ten_Sch(new TenSchInfo { Sp_billno = info.OrderNumber, Date = info.OrderTime, Transaction_id = bi.MerId + info.OrderTime.ToString("yyyyMMdd") + info.OrderNumber.PadLeft(10, '0'), Charset = bi.Charset, Attach = info.Prev })
                    : InitMTenPay(bi).MTen_Sch(new MTenPaySchInfo { OrderID = info.OrderNumber, Resv = info.Prev == null ? "" : info.Prev, TransDate = info.OrderTime, transid = info.Qid });
                cbi.BankType = bi.BankType;
                return cbi;
            }
            catch (Exception err)
            {
                return new CallBackInfo { Type = SuccessType.Error, Msg = ErrorMsg.E1002("查询", err) };
            }
        }

        static CallBackInfo GetPost(PayBaseInfo bi, HttpContext context, BankType banktype)
        {
            CallBackInfo cbi = new CallBackInfo();
            try
            {
                cbi = bi.BankType == BankType.TenPay ? InitTenPay(bi).Ten_GetPost(context) : InitMTenPay(bi).MTenPay_GetPost(context);
                cbi.BankType = banktype;
            }
            catch (Exception err)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = err.Message;
            }
            return cbi;
        }
    }
}
