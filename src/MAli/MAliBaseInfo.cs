/*
 * Holds the merchant settings that MALiPay reads when it creates a mobile Alipay trade and its
 * redirect URL.
 */
namespace PaymentLib.MAli
{
    /// <summary>支付宝手机网站支付商户配置</summary>
    public class MAliBaseInfo
    {
        /// <summary>
        /// Used twice: as the address the create request goes to and as the base of the returned
        /// redirect URL.
        /// </summary>
        private string _gateway_new;
        /// <summary>
        /// Notify_url, Call_back_url, Seller_email and Merchant_url go into the create XML as
        /// notify_url, call_back_url, seller_account_name and merchant_url, each left out when
        /// empty.
        /// </summary>
        private string _call_back_url;
        private string _notify_url;
        private string _merchant_url;
        private string _seller_email;
        private string _alipayrequesttype;
        /// <summary>手机网站支付网关地址</summary>
        public string GATEWAY_NEW
        {
            get { return _gateway_new; }
            set { _gateway_new = value; }
        }
        /// <summary>支付完成后跳转的地址</summary>
        public string Call_back_url
        {
            get { return _call_back_url; }
            set { _call_back_url = value; }
        }
        /// <summary>异步通知地址</summary>
        public string Notify_url
        {
            get { return _notify_url; }
            set { _notify_url = value; }
        }
        /// <summary>用户中途退出时返回的地址</summary>
        public string Merchant_url
        {
            get { return _merchant_url; }
            set { _merchant_url = value; }
        }
        /// <summary>卖家支付宝账号</summary>
        public string Seller_email
        {
            get { return _seller_email; }
            set { _seller_email = value; }
        }
        /// <summary>请求方式</summary>
        public string AliPayRequestType
        {
            get { return _alipayrequesttype; }
            set { _alipayrequesttype = value; }
        }
    }
}
