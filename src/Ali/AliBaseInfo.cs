/*
 * Holds the merchant settings for the older MD5 Alipay interface as plain get/set properties with
 * no defaults. ALiPay reads them on every call, so a change takes effect on the next request.
 */
namespace PaymentLib.Ali
{
    /// <summary>支付宝商户配置</summary>
    public class AliBaseInfo
    {
        /// <summary>
        /// Added to every request as "partner" before signing.
        /// </summary>
        private string _partner;
        /// <summary>
        /// The MD5 key is appended to the signing text and is never sent.
        /// </summary>
        private string _sign;
        /// <summary>
        /// Sent as sign_type after signing and excluded from the signed text. Signing itself is
        /// always MD5, whatever this says.
        /// </summary>
        private string _sign_type;
        /// <summary>
        /// This is used as the .NET encoding name and is also sent as _input_charset. It must be a
        /// name Encoding.GetEncoding accepts.
        /// </summary>
        private string _input_charset;
        /// <summary>
        /// Used only for the payment form. Query and refund use fixed service names.
        /// </summary>
        private string _service;
        /// <summary>
        /// The payment form posts to this address, with _input_charset appended to it.
        /// </summary>
        private string _gateuri;
        /// <summary>
        /// Query requests are posted here, and the reply is expected to be XML.
        /// </summary>
        private string _schuri;
        /// <summary>
        /// Refund requests are posted here, and the reply is returned to the caller unparsed.
        /// </summary>
        private string _refunduri;
        /// <summary>
        /// This and the fields below are copied into the payment form under their lower-case
        /// parameter names. Any that are null or empty are left out.
        /// </summary>
        private string _default_login;
        private string _need_ctu_check;
        private string _paymethod;
        private string _seller_account_name;
        private string _seller_email;
        private string _seller_id;
        /// <summary>
        /// An empty value means the form uses "post".
        /// </summary>
        private string _alipayrequesttype;
        /// <summary>合作者身份ID</summary>
        public string Partner
        {
            get { return _partner; }
            set { _partner = value; }
        }
        /// <summary>安全校验码(MD5密钥)</summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>签名方式(MD5)</summary>
        public string Sign_type
        {
            get { return _sign_type; }
            set { _sign_type = value; }
        }
        /// <summary>字符集</summary>
        public string Input_charset
        {
            get { return _input_charset; }
            set { _input_charset = value; }
        }
        /// <summary>支付接口名称</summary>
        public string Service
        {
            get { return _service; }
            set { _service = value; }
        }
        /// <summary>支付网关地址</summary>
        public string GateUri
        {
            get { return _gateuri; }
            set { _gateuri = value; }
        }
        /// <summary>查询地址</summary>
        public string SchUri
        {
            get { return _schuri; }
            set { _schuri = value; }
        }
        /// <summary>退款地址</summary>
        public string RefundUri
        {
            get { return _refunduri; }
            set { _refunduri = value; }
        }
        /// <summary>是否默认登录</summary>
        public string Default_login
        {
            get { return _default_login; }
            set { _default_login = value; }
        }
        /// <summary>是否需要风控校验</summary>
        public string Need_ctu_check
        {
            get { return _need_ctu_check; }
            set { _need_ctu_check = value; }
        }
        /// <summary>默认支付方式</summary>
        public string Paymethod
        {
            get { return _paymethod; }
            set { _paymethod = value; }
        }
        /// <summary>卖家账号</summary>
        public string Seller_account_name
        {
            get { return _seller_account_name; }
            set { _seller_account_name = value; }
        }
        /// <summary>卖家支付宝账号</summary>
        public string Seller_email
        {
            get { return _seller_email; }
            set { _seller_email = value; }
        }
        /// <summary>卖家支付宝用户号</summary>
        public string Seller_id
        {
            get { return _seller_id; }
            set { _seller_id = value; }
        }
        /// <summary>支付请求方式(post/get)，空时为post</summary>
        public string AliPayRequestType
        {
            get { return _alipayrequesttype; }
            set { _alipayrequesttype = value; }
        }
    }
}
