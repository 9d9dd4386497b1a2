namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信申请退款
    /// </summary>
    public class WxPay_RefundInfo
    {
        private string _nonce_str;
        private string _device_info;
        private string _op_user_id;
        private string _out_refund_no;
        private int _refund_fee;
        private int _total_fee;
        private string _transaction_id;
        private string _refund_Account;
        /// <summary>
        /// 随机字符串
        /// </summary>
        public string Nonce_str
        {
            get { return _nonce_str; }
            set { _nonce_str = value; }
        }
        /// <summary>
        /// 设备号
        /// </summary>
        public string Device_info
        {
            get { return _device_info; }
            set { _device_info = value; }
        }
        /// <summary>
        /// 操作员
        /// </summary>
        public string Op_user_id
        {
            get { return _op_user_id; }
            set { _op_user_id = value; }
        }
        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string Out_refund_no
        {
            get { return _out_refund_no; }
            set { _out_refund_no = value; }
        }
        /// <summary>
        /// 退款金额(分)
        /// </summary>
        public int Refund_fee
        {
            get { return _refund_fee; }
            set { _refund_fee = value; }
        }
        /// <summary>
        /// 订单总金额(分)
        /// </summary>
        public int Total_fee
        {
            get { return _total_fee; }
            set { _total_fee = value; }
        }
        /// <summary>
        /// 微信订单号
        /// </summary>
        public string Transaction_id
        {
            get { return _transaction_id; }
            set { _transaction_id = value; }
        }
        /// <summary>
        /// 退款资金来源
        /// </summary>
        public string Refund_Account
        {
            get { return _refund_Account; }
            set { _refund_Account = value; }
        }
    }
}
