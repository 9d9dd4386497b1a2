using System;
using System.Text.RegularExpressions;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class CMBTests
    {
        readonly GatewayFixture gateway;
        public CMBTests(GatewayFixture gateway) { this.gateway = gateway; }

        PayBaseInfo Shop()
        {
            return new PayBaseInfo
            {
                BankType = BankType.CMBPay, MerId = "0755C1", MerName = "小店", FrontPayUri = gateway.Url + "/cmb/pay",
                BackEndUrl = "http://shop/return", SchUri = gateway.Url + "/cmb/query",
            };
        }

        static string Field(string form, string name) { return Regex.Match(form, "name='" + name + "' value='([^']*)'").Groups[1].Value; }

        [Fact]
        public void PayGivesTheFormForTheBanksPayAddress()
        {
            string form = Pay(Shop(), new PayInfo { OrderNumber = "CMB1", OrderTime = new DateTime(2026, 12, 1, 10, 5, 0), Je = 1234, Prev = "p" });
            Assert.Contains("action='" + gateway.Url + "/cmb/pay'", form);
            Assert.Equal("0755C1", Field(form, "corpID"));
            Assert.Equal("小店", Field(form, "corpName"));
            Assert.Equal("http://shop/return", Field(form, "retUrl"));
            Assert.Equal("CMB1", Field(form, "orderID"));
            Assert.Equal("12.34", Field(form, "amount"));
            Assert.Equal("20261201100500", Field(form, "transTime"));
            Assert.Equal("p", Field(form, "priv"));
        }

        [Theory]
        [InlineData("CMB2", SuccessType.Success)]
        [InlineData("CMB-none", SuccessType.NotFound)]
        public void SchReadsAPaidOrderAndAnUnknownOne(string no, SuccessType expected)
        {
            if (expected == SuccessType.Success) gateway.Orders.AddPaid(no, 1005);
            CallBackInfo cbi = Sch(Shop(), new SchInfo { OrderNumber = no, OrderTime = DateTime.Now });
            Assert.Equal(expected, cbi.Type);
            Assert.Equal(no, cbi.OrderNumber);
            if (expected != SuccessType.Success) return;
            Assert.Equal(1005, cbi.OrderAmount);
            Assert.Equal("Q" + no, cbi.Qid);
            Assert.Equal(gateway.Orders.Find(no).PaidTime.ToString("yyyyMMddHHmmss"), cbi.RespTime.ToString("yyyyMMddHHmmss"));
        }

        // Until PayLib builds: the steps of PayLib's InitCMBPay, CMB_pay and CMBPay_sch.
        static CMB.CMBPay InitCMBPay(PayBaseInfo bi)
        {
            return new CMB.CMBPay(new CMB.CMBBaseInfo { corpID = bi.MerId, corpName = bi.MerName, retUrl = bi.BackEndUrl, URL = bi.FrontPayUri, RefoundUri = bi.RefoundUri, SchUri = bi.SchUri });
        }

        static string Pay(PayBaseInfo bi, PayInfo info)
        {
            info.SpName = PayBase.FixString(info.SpName);
            return InitCMBPay(bi).Pay(new CMB.CMBPayInfo { Currtype = info.Currency, Je = info.Je, Orderid = info.OrderNumber, TransTime = info.OrderTime, Priv = info.Prev });
        }

        static CallBackInfo Sch(PayBaseInfo bi, SchInfo info)
        {
            CallBackInfo cbi = InitCMBPay(bi).CMBPay_Sch(new CMB.CMBPaySchInfo { OrderID = info.OrderNumber, Resv = info.Prev, TransDate = info.OrderTime });
            cbi.BankType = BankType.CMBPay;
            return cbi;
        }
    }
}
