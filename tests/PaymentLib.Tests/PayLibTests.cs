/*
 * PayLib answers a call for a bank type without that operation by returning the E1001 message
 * string instead of throwing.
 */
using Xunit;

namespace PaymentLib.Tests
{
    public class PayLibTests
    {
        [Fact]
        public void ABankTypeTheCallDoesNotSupportAnswersE1001()
        {
            Assert.Equal(ErrorMsg.E1001(), new PayLib(new PayBaseInfo { BankType = BankType.ABCPay }).Pay(new PayInfo { OrderNumber = "1" }));
        }
    }
}
