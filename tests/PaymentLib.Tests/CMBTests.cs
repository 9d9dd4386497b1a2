/*
 * Tests the CMB pay form and query against the gateway. Shop sets no keys, only the merchant id
 * and name and the pay and query addresses. Field reads an input value out of the returned form,
 * and the tests compare each mapped field.
 */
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

        /// <summary>
        /// Matches single-quoted name and value attributes; when no input has the name, the failed
        /// match gives an empty string.
        /// </summary>
        static string Field(string form, string name) { return Regex.Match(form, "name='" + name + "' value='([^']*)'").Groups[1].Value; }

        [Fact]
        public void PayGivesTheFormForTheBanksPayAddress()
        {
            // Je 1234 fen must become amount "12.34"; BackEndUrl must map to retUrl and Prev to
            // priv.
            string form = new PayLib(Shop()).Pay(new PayInfo { OrderNumber = "CMB1", OrderTime = new DateTime(2026, 12, 1, 10, 5, 0), Je = 1234, Prev = "p" });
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
            // Only the success case seeds the order; CMB-none is never added, so the gateway
            // reports it unknown, and the order number is still echoed back.
            if (expected == SuccessType.Success) gateway.Orders.AddPaid(no, 1005);
            CallBackInfo cbi = new PayLib(Shop()).Sch(new SchInfo { OrderNumber = no, OrderTime = DateTime.Now });
            Assert.Equal(expected, cbi.Type);
            Assert.Equal(no, cbi.OrderNumber);
            if (expected != SuccessType.Success) return;
            Assert.Equal(1005, cbi.OrderAmount);
            Assert.Equal("Q" + no, cbi.Qid);
            // Compared at whole-second precision through the format string.
            Assert.Equal(gateway.Orders.Find(no).PaidTime.ToString("yyyyMMddHHmmss"), cbi.RespTime.ToString("yyyyMMddHHmmss"));
        }
    }
}
