/*
 * Carries one mobile Alipay payment request for MALiPay.MAli_Pay.
 */
using System;

namespace PaymentLib.MAli
{
    /// <summary>支付宝手机网站支付请求</summary>
    public class MAliPayInfo
    {
        /// <summary>
        /// Sent as out_trade_no and read back from notifications.
        /// </summary>
        private string _out_trade_no;
        /// <summary>
        /// Sent as req_id in both the create request and the redirect URL.
        /// </summary>
        private string _req_id;
        private string _subject;
        /// <summary>
        /// A yuan amount as text, put unchanged into total_fee.
        /// </summary>
        private string _total_fee;
        /// <summary>
        /// Sent as pay_expire in whole minutes when positive; zero leaves it out.
        /// </summary>
        private TimeSpan _it_b_pay;
        /// <summary>商户订单号</summary>
        public string Out_trade_no
        {
            get { return _out_trade_no; }
            set { _out_trade_no = value; }
        }
        /// <summary>请求号</summary>
        public string Req_id
        {
            get { return _req_id; }
            set { _req_id = value; }
        }
        /// <summary>商品名称</summary>
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        /// <summary>金额(元)</summary>
        public string Total_fee
        {
            get { return _total_fee; }
            set { _total_fee = value; }
        }
        /// <summary>超时时间</summary>
        public TimeSpan It_b_pay
        {
            get { return _it_b_pay; }
            set { _it_b_pay = value; }
        }
    }
}
