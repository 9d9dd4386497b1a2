/*
 * Holds the identifiers for an order query on the older Alipay interface. ALiPay leaves out
 * whichever one is null or empty.
 */
namespace PaymentLib.Ali
{
    /// <summary>支付宝查询请求</summary>
    public class AliSchInfo
    {
        private string _out_trade_no;
        private string _trade_no;
        /// <summary>商户订单号</summary>
        public string Out_trade_no
        {
            get { return _out_trade_no; }
            set { _out_trade_no = value; }
        }
        /// <summary>支付宝交易号</summary>
        public string Trade_no
        {
            get { return _trade_no; }
            set { _trade_no = value; }
        }
    }
}
