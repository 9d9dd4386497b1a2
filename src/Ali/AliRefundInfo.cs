/*
 * Describes one refund for the older Alipay interface. ALiPay.Ali_Refund turns it into a
 * single-row batch. The date is sent as "yyyy-MM-dd HH:mm:ss", and the detail row is built from
 * the three item fields joined by "^".
 */
using System;

namespace PaymentLib.Ali
{
    /// <summary>支付宝退款请求</summary>
    public class AliRefundInfo
    {
        /// <summary>
        /// Sent as batch_no exactly as given.
        /// </summary>
        private string _batch_no;
        /// <summary>
        /// Sent as refund_date in the format "yyyy-MM-dd HH:mm:ss". The default DateTime would be
        /// sent as "0001-01-01 00:00:00".
        /// </summary>
        private DateTime _refund_date;
        /// <summary>
        /// Ali_Refund reads this object's members directly, so it must be set before the call.
        /// </summary>
        private AliRefundItemInfo _detail_data;
        private string _notify_url;
        /// <summary>退款批次号</summary>
        public string Batch_no
        {
            get { return _batch_no; }
            set { _batch_no = value; }
        }
        /// <summary>退款请求时间</summary>
        public DateTime Refund_date
        {
            get { return _refund_date; }
            set { _refund_date = value; }
        }
        /// <summary>退款明细</summary>
        public AliRefundItemInfo Detail_data
        {
            get { return _detail_data; }
            set { _detail_data = value; }
        }
        /// <summary>退款通知地址</summary>
        public string Notify_url
        {
            get { return _notify_url; }
            set { _notify_url = value; }
        }
    }
    /// <summary>支付宝退款明细</summary>
    public class AliRefundItemInfo
    {
        private string _qid_old;
        /// <summary>
        /// Formatted with two decimals, so 3 becomes "3.00" in the detail row.
        /// </summary>
        private decimal _je;
        /// <summary>
        /// The reason is joined into the row with "^" separators and is not escaped.
        /// </summary>
        private string _msg;
        /// <summary>原支付宝交易号</summary>
        public string Qid_old
        {
            get { return _qid_old; }
            set { _qid_old = value; }
        }
        /// <summary>退款金额(元)</summary>
        public decimal Je
        {
            get { return _je; }
            set { _je = value; }
        }
        /// <summary>退款理由</summary>
        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
    }
}
