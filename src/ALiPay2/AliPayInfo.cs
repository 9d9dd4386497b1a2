/*
 * Carries one 2.0 Alipay payment request as plain properties. Unset strings stay null, the amount
 * defaults to 0 and the timeout to TimeSpan.Zero.
 */
using System;

namespace PaymentLib.ALiPay2
{
    /// <summary>支付宝2.0支付请求</summary>
    public class AliPayInfo
    {
        private string _body;
        /// <summary>
        /// Kept as a TimeSpan, so it has to be turned into the gateway's text format wherever the
        /// request is built.
        /// </summary>
        private TimeSpan _timeout_express;
        private string _out_trade_no;
        private string _subject;
        /// <summary>
        /// The amount is in yuan as a decimal, for example 12.5 for twelve and a half yuan. It is
        /// not in cents.
        /// </summary>
        private decimal _total_amount;
        private string _store_id;
        /// <summary>
        /// The product code is passed through as text. Nothing here checks it.
        /// </summary>
        private string _product_code;
        /// <summary>商品描述</summary>
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }
        /// <summary>超时时间</summary>
        public TimeSpan Timeout_express
        {
            get { return _timeout_express; }
            set { _timeout_express = value; }
        }
        /// <summary>商户订单号</summary>
        public string Out_trade_no
        {
            get { return _out_trade_no; }
            set { _out_trade_no = value; }
        }
        /// <summary>商品名称</summary>
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        /// <summary>金额(元)</summary>
        public decimal Total_amount
        {
            get { return _total_amount; }
            set { _total_amount = value; }
        }
        /// <summary>门店编号</summary>
        public string Store_id
        {
            get { return _store_id; }
            set { _store_id = value; }
        }
        /// <summary>销售产品码</summary>
        public string Product_code
        {
            get { return _product_code; }
            set { _product_code = value; }
        }
    }
}
