namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信关闭订单
    /// </summary>
    public class WxPay_CloseOrderInfo
    {
        private string _nonce_str;
        private string _out_trade_no;
        /// <summary>
        /// 随机字符串
        /// </summary>
        public string Nonce_str
        {
            get { return _nonce_str; }
            set { _nonce_str = value; }
        }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string Out_trade_no
        {
            get { return _out_trade_no; }
            set { _out_trade_no = value; }
        }
    }
}
