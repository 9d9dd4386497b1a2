namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信查询退款
    /// </summary>
    public class WxSchRefund_Info
    {
        private string _nonce_str;
        private string _out_trade_no;
        private string _transaction_id;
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
        /// <summary>
        /// 微信订单号
        /// </summary>
        public string Transaction_id
        {
            get { return _transaction_id; }
            set { _transaction_id = value; }
        }
    }
}
