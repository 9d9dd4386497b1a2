using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PaymentLib.Gateway;
using PaymentLib.Wx;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class WxPayTests
    {
        readonly GatewayFixture gateway;
        public WxPayTests(GatewayFixture gateway) { this.gateway = gateway; }

        static string Key { get { return File.ReadAllText(GatewayFixture.Key("wx_key.txt")).Trim(); } }

        PayBaseInfo Shop(string key = null)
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
            return bi;
        }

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
            CallBackInfo cbi = GetEwm(Shop(), Ewm(no, "NATIVE"));
            Assert.Equal(SuccessType.Success, cbi.Type);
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
            Web.Get("");
            string js = GetEwm(Shop(), info).Msg;
            Func<string, string> get = name => Regex.Match(js, name + ":'?([^',}]+)").Groups[1].Value;
            string toSign = "jsapi_ticket=TICKET&noncestr=" + get("nonceStr") + "&timestamp=" + get("timestamp") + "&url=http://127.0.0.1/notify.aspx";
            using (SHA1 sha = SHA1.Create())
            {
                Assert.Equal(BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(toSign))).Replace("-", "").ToLower(), get("signature"));
            }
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
            CallBackInfo cbi = Sch(Shop(), new SchInfo { OrderNumber = o.OrderNumber });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(new object[] { o.OrderNumber, o.Qid, 250, o.PaidTime.ToString("yyyyMMddHHmmss") },
                new object[] { cbi.OrderNumber, cbi.Qid, cbi.OrderAmount, cbi.RespTime.ToString("yyyyMMddHHmmss") });
        }

        [Fact]
        public void RefundThenSchRefund()
        {
            Order o = gateway.Orders.AddPaid(No(), 300);
            CallBackInfo cbi = Refund(Shop(), RefundOf(o, 120));
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(120, cbi.OrderAmount);
            Assert.Equal(120, o.Refunded);
            cbi = SchRefund(Shop(), new SchRefundInfo { OrderNumber = o.OrderNumber });
            Assert.Equal(SuccessType.Success, cbi.Type);
            Assert.Equal(new object[] { o.OrderNumber, "RR" + o.OrderNumber, 120 }, new object[] { cbi.OrderNumber, cbi.Qid, cbi.OrderAmount });
        }

        [Fact]
        public void CloseOrderClosesAPlacedOrder()
        {
            string no = No();
            GetEwm(Shop(), Ewm(no, "NATIVE"));
            Assert.Equal(SuccessType.Success, CloseOrder(Shop(), new CloseOrderInfo { OrderNumber = no }).Type);
            CallBackInfo cbi = Sch(Shop(), new SchInfo { OrderNumber = no });
            Assert.Equal(new object[] { SuccessType.Fail, "CLOSED" }, new object[] { cbi.Type, cbi.Msg });
        }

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
            CallBackInfo cbi = GetPost(Shop(), Notification("SUCCESS", Key));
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
            NotifyBankProcessResult(Shop(), ok, msg);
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
            CallBackInfo cbi =
                scenario == "notify-bad-sign" ? GetPost(Shop(), Notification("SUCCESS", "other")) :
                scenario == "notify-result-fail" ? GetPost(Shop(), Notification("FAIL", Key)) :
                scenario == "wrong-key" ? Sch(Shop("other"), new SchInfo { OrderNumber = o.OrderNumber }) :
                scenario == "unknown-order" ? Sch(Shop(), new SchInfo { OrderNumber = No() }) :
                Refund(Shop(), RefundOf(o, 101));
            Assert.Equal(new object[] { type, msg }, new object[] { cbi.Type, cbi.Msg });
            Assert.Equal(0, o.Refunded);
        }

        // Until PayLib builds: the steps of PayLib's InitWxPay, WxPay_Ewm, WxPay_sch, WxPay_refund,
        // WxPay_CloseOrder, WxPay_schRefund, GetPost(Stream) and WxPay_NogifyBankProcessResult
        static WxPay InitWxPay(PayBaseInfo BaseInfo)
        {
            WxBaseInfo info = new WxBaseInfo();
            info.Appid = PayBase.GetDicKey(BaseInfo.AppPram, "Appid");
            info.Mch_id = BaseInfo.MerId;
            info.Sub_Mch_id = PayBase.GetDicKey(BaseInfo.AppPram, "SubMerId");
            info.Sub_Appid = PayBase.GetDicKey(BaseInfo.AppPram, "SubAppid");
            info.Appkey = BaseInfo.Sign;
            info.Notify_url = BaseInfo.FrontEndUrl;
            info.Pay_url = BaseInfo.FrontPayUri;
            info.Sch_url = BaseInfo.SchUri;
            info.Refund_url = BaseInfo.RefoundUri;
            info.CloseOrder_url = BaseInfo.CloseOrderUri;
            info.SchRefund_url = BaseInfo.SchRefundUri;
            info.SignCertPwd = PayBase.GetDicKey(BaseInfo.AppPram, "SignCertPwd");
            info.SignCertPath = PayBase.GetDicKey(BaseInfo.AppPram, "SignCertPath");
            info.Trade_type = PayBase.GetDicKey(BaseInfo.AppPram, "Trade_type");
            info.AppSecret = PayBase.GetDicKey(BaseInfo.AppPram, "AppSecret");
            info.UsedType = PayBase.GetDicKey(BaseInfo.AppPram, "UsedType");
            if (string.IsNullOrEmpty(info.UsedType)) info.UsedType = "JS-SDK";
            return new WxPay(info);
        }

        static CallBackInfo GetEwm(PayBaseInfo bi, EwmInfo info)
        {
            Dictionary<string, string> p = info.AppPram;
            WxPay_EwmInfo wpei = new WxPay_EwmInfo();
            wpei.Body = PayBase.GetDicKey(p, "Body");
            wpei.Openid = PayBase.GetDicKey(p, "Openid");
            wpei.Sub_openid = PayBase.GetDicKey(p, "SubOpenid");
            wpei.Nonce_str = PayBase.GetDicKey(p, "Nonce_str");
            wpei.Out_trade_no = PayBase.GetDicKey(p, "Out_trade_no");
            wpei.Productid = PayBase.GetDicKey(p, "Productid");
            wpei.Spbill_create_ip = PayBase.GetDicKey(p, "Spbill_create_ip");
            wpei.Total_fee = Convert.ToInt32(PayBase.GetDicKey(p, "Total_fee"));
            wpei.Trade_type = PayBase.GetDicKey(p, "Trade_type");
            wpei.CancelJsFunc = PayBase.GetDicKey(p, "CancelJsFunc");
            wpei.SuccessJsFunc = PayBase.GetDicKey(p, "SuccessJsFunc");
            wpei.FailJsFunc = PayBase.GetDicKey(p, "FailJsFunc");
            wpei.CompleteJsFunc = PayBase.GetDicKey(p, "CompleteJsFunc");
            wpei.Access_token = PayBase.GetDicKey(p, "Access_token");
            wpei.Jsapi_ticket = PayBase.GetDicKey(p, "Jsapi_ticket");
            wpei.Store_id = PayBase.GetDicKey(p, "Store_id");
            wpei.Store_name = PayBase.GetDicKey(p, "Store_name");
            CallBackInfo cbi = InitWxPay(bi).Wx_GetEwm(wpei);
            cbi.BankType = BankType.WxPay;
            return cbi;
        }

        static CallBackInfo Sch(PayBaseInfo bi, SchInfo info)
        {
            WxSch_Info wsInfo = new WxSch_Info();
            wsInfo.Out_trade_no = info.OrderNumber;
            wsInfo.Nonce_str = PayBase.GetDicKey(info.AppPram, "Nonce_str");
            if (string.IsNullOrEmpty(wsInfo.Nonce_str)) wsInfo.Nonce_str = CommonUtil.CreateNoncestr();
            wsInfo.Transaction_id = "";
            CallBackInfo cbi = InitWxPay(bi).Wx_Sch(wsInfo);
            cbi.BankType = BankType.WxPay;
            return cbi;
        }

        static CallBackInfo Refund(PayBaseInfo bi, RefundInfo info)
        {
            WxPay_RefundInfo wpri = new WxPay_RefundInfo();
            wpri.Nonce_str = PayBase.GetDicKey(info.AppPram, "Nonce_str");
            wpri.Device_info = PayBase.GetDicKey(info.AppPram, "Device_info");
            wpri.Op_user_id = PayBase.GetDicKey(info.AppPram, "Op_user_id");
            wpri.Out_refund_no = info.OrderNumber;
            wpri.Refund_fee = info.Je;
            wpri.Total_fee = Convert.ToInt32(PayBase.GetDicKey(info.AppPram, "Total_fee"));
            wpri.Transaction_id = info.OrderNumber_Old;
            wpri.Refund_Account = PayBase.GetDicKey(info.AppPram, "refund_account");
            return InitWxPay(bi).Wx_Refund(wpri);
        }

        static CallBackInfo CloseOrder(PayBaseInfo bi, CloseOrderInfo info)
        {
            WxPay_CloseOrderInfo wco = new WxPay_CloseOrderInfo();
            wco.Nonce_str = PayBase.GetDicKey(info.AppPram, "Nonce_str");
            wco.Out_trade_no = info.OrderNumber;
            CallBackInfo cbi = InitWxPay(bi).Wx_CloseOrder(wco);
            cbi.BankType = BankType.WxPay;
            return cbi;
        }

        static CallBackInfo SchRefund(PayBaseInfo bi, SchRefundInfo info)
        {
            WxSchRefund_Info wri = new WxSchRefund_Info();
            wri.Nonce_str = PayBase.GetDicKey(info.AppPram, "Nonce_str");
            wri.Out_trade_no = info.OrderNumber;
            wri.Transaction_id = "";
            CallBackInfo cbi = InitWxPay(bi).Wc_SchRefund(wri);
            cbi.BankType = BankType.WxPay;
            return cbi;
        }

        static CallBackInfo GetPost(PayBaseInfo bi, Stream stream)
        {
            CallBackInfo cbi = InitWxPay(bi).Wx_GetPost(stream);
            cbi.BankType = BankType.WxPay;
            return cbi;
        }

        static void NotifyBankProcessResult(PayBaseInfo bi, bool successFlag, string rMsg)
        {
            InitWxPay(bi).NotifyWxProcessResult(successFlag, rMsg);
        }
    }
}
