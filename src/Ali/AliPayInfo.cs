/*
 * Carries one payment request for the older Alipay interface. ALiPay.Ali_Pay copies every property
 * into the payment form under a lower-case parameter name. Strings that are null or empty are left
 * out of both the form and the signature, so every optional property can stay unset. Only the
 * amount and the timeout are reformatted; every other value is sent as given.
 */
using System;

namespace PaymentLib.Ali
{
    /// <summary>支付宝支付请求</summary>
    public class AliPayInfo
    {
        /// <summary>
        /// Sent as out_trade_no. Queries and notifications report it back as the order number.
        /// </summary>
        private string _out_trade_no;
        /// <summary>
        /// Sent as subject. The value is HTML attribute-encoded in the form, but it is otherwise
        /// passed through.
        /// </summary>
        private string _subject;
        private string _body;
        /// <summary>
        /// The amount is formatted with two decimals as total_fee, so 100 is sent as "100.00".
        /// Notifications and queries report it back in cents.
        /// </summary>
        private decimal _total_fee;
        /// <summary>
        /// Sent as payment_type, and left out when empty.
        /// </summary>
        private string _payment_type;
        /// <summary>
        /// Sent as notify_url. Alipay's asynchronous notification comes back to this address as a
        /// POST.
        /// </summary>
        private string _notify_url;
        /// <summary>
        /// Sent as return_url, the page the buyer's browser returns to. Ali_GetPost reads a GET
        /// request from its query string.
        /// </summary>
        private string _return_url;
        private string _error_notify_url;
        private string _show_url;
        /// <summary>
        /// Sent as anti_phishing_key unchanged. Nothing here generates or checks it.
        /// </summary>
        private string _anti_phishing_key;
        /// <summary>
        /// Sent as exter_invoke_ip.
        /// </summary>
        private string _exter_invoke_ip;
        /// <summary>
        /// Sent as extra_common_param unchanged.
        /// </summary>
        private string _extra_common_param;
        private string _extend_param;
        /// <summary>
        /// The timeout is sent as whole minutes with an "m" suffix, so 2 hours becomes "120m". The
        /// default TimeSpan.Zero leaves the field out.
        /// </summary>
        private TimeSpan _it_b_pa;
        /// <summary>
        /// Sent as item_orders_info without any reformatting.
        /// </summary>
        private string _item_orders_info;
        private string _buyer_account_name;
        private string _buyer_email;
        /// <summary>
        /// Sent as buyer_id. Like the other buyer fields, it is left out when unset.
        /// </summary>
        private string _buyer_id;
        private string _product_type;
        /// <summary>
        /// Sent as qr_pay_mode, unchecked.
        /// </summary>
        private string _qr_pay_mode;
        private string _sign_id_ext;
        private string _sign_name_ext;
        /// <summary>
        /// Sent as token, and left out when empty.
        /// </summary>
        private string _token;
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
        /// <summary>商品描述</summary>
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }
        /// <summary>金额(元)</summary>
        public decimal Total_fee
        {
            get { return _total_fee; }
            set { _total_fee = value; }
        }
        /// <summary>支付类型</summary>
        public string Payment_type
        {
            get { return _payment_type; }
            set { _payment_type = value; }
        }
        /// <summary>异步通知地址</summary>
        public string Notify_url
        {
            get { return _notify_url; }
            set { _notify_url = value; }
        }
        /// <summary>页面跳转地址</summary>
        public string Return_url
        {
            get { return _return_url; }
            set { _return_url = value; }
        }
        /// <summary>请求出错时的通知地址</summary>
        public string Error_notify_url
        {
            get { return _error_notify_url; }
            set { _error_notify_url = value; }
        }
        /// <summary>商品展示地址</summary>
        public string Show_url
        {
            get { return _show_url; }
            set { _show_url = value; }
        }
        /// <summary>防钓鱼时间戳</summary>
        public string Anti_phishing_key
        {
            get { return _anti_phishing_key; }
            set { _anti_phishing_key = value; }
        }
        /// <summary>客户端IP</summary>
        public string Exter_invoke_ip
        {
            get { return _exter_invoke_ip; }
            set { _exter_invoke_ip = value; }
        }
        /// <summary>公用回传参数</summary>
        public string Extra_common_param
        {
            get { return _extra_common_param; }
            set { _extra_common_param = value; }
        }
        /// <summary>公用业务扩展参数</summary>
        public string Extend_param
        {
            get { return _extend_param; }
            set { _extend_param = value; }
        }
        /// <summary>超时时间(it_b_pay)</summary>
        public TimeSpan It_b_pa
        {
            get { return _it_b_pa; }
            set { _it_b_pa = value; }
        }
        /// <summary>商品明细</summary>
        public string Item_orders_info
        {
            get { return _item_orders_info; }
            set { _item_orders_info = value; }
        }
        /// <summary>买家账号</summary>
        public string Buyer_account_name
        {
            get { return _buyer_account_name; }
            set { _buyer_account_name = value; }
        }
        /// <summary>买家支付宝账号</summary>
        public string Buyer_email
        {
            get { return _buyer_email; }
            set { _buyer_email = value; }
        }
        /// <summary>买家支付宝用户号</summary>
        public string Buyer_id
        {
            get { return _buyer_id; }
            set { _buyer_id = value; }
        }
        /// <summary>商户业务类型</summary>
        public string Product_type
        {
            get { return _product_type; }
            set { _product_type = value; }
        }
        /// <summary>扫码支付方式</summary>
        public string Qr_pay_mode
        {
            get { return _qr_pay_mode; }
            set { _qr_pay_mode = value; }
        }
        /// <summary>商户买家签约号</summary>
        public string Sign_id_ext
        {
            get { return _sign_id_ext; }
            set { _sign_id_ext = value; }
        }
        /// <summary>商户买家签约名</summary>
        public string Sign_name_ext
        {
            get { return _sign_name_ext; }
            set { _sign_name_ext = value; }
        }
        /// <summary>快捷登录授权令牌</summary>
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }
    }
}
