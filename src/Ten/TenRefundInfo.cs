/*
 * Holds one refund request for the wallet service: the merchant order number, the service's
 * transaction id, the merchant refund number, the original and refunded amounts, and the operator
 * account and password. Properties are plain get/set with no checks.
 */
namespace PaymentLib.Ten
{
    /// <summary>
    /// 退款实体
    /// </summary>
    public class TenRefundInfo
    {
        private string _out_trade_no;
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string Out_trade_no
        {
            set { _out_trade_no = value; }
            get { return this._out_trade_no; }
        }
        
        private string _transaction_id;
        /// <summary>
        /// 财付通交易单号
        /// </summary>
        public string Transaction_id
        {
            set { _transaction_id = value; }
            get { return this._transaction_id; }
        }

        private string _out_refund_no;
        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string Out_refund_no
        {
            set { _out_refund_no = value; }
            get { return this._out_refund_no; }
        }

        private int _total_fee;
        /// <summary>
        /// 订单总金额
        /// </summary>
        public int Total_fee
        {
            set { _total_fee = value; }
            get { return this._total_fee; }
        }

        /// <summary>
        /// Both amounts are ints and nothing here compares them, so a zero refund or one larger
        /// than Total_fee is kept as given.
        /// </summary>
        private int _refund_fee;
        /// <summary>
        /// 退款总金额
        /// </summary>
        public int Refund_fee
        {
            set { _refund_fee = value; }
            get { return this._refund_fee; }
        }

        /// <summary>
        /// Nothing here fills Op_user_id with the merchant number; it stays null until set.
        /// </summary>
        private string _op_user_id;
        /// <summary>
        /// 操作员帐号,默认为商户号
        /// </summary>
        public string Op_user_id
        {
            set { _op_user_id = value; }
            get { return this._op_user_id; }
        }

        private string _op_user_passwd;
        /// <summary>
        /// 操作员密码
        /// </summary>
        public string Op_user_passwd
        {
            set { _op_user_passwd = value; }
            get { return this._op_user_passwd; }
        }
    }
}
