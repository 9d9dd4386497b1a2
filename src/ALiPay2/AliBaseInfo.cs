/*
 * Holds the merchant settings for the 2.0 Alipay interface as plain get/set properties. Nothing is
 * validated or defaulted here, so every setting stays null until the caller assigns it.
 */
namespace PaymentLib.ALiPay2
{
    /// <summary>支付宝2.0商户配置</summary>
    public class AliBaseInfo
    {
        /// <summary>
        /// Application ID issued for the 2.0 interface. It is kept as given, with no trimming.
        /// </summary>
        private string _appid;
        /// <summary>
        /// Base address of the open-platform gateway. Query and refund have their own addresses in
        /// SchUri and RefundUri.
        /// </summary>
        private string _gateuri;
        private string _schuri;
        private string _input_charset;
        private string _method;
        /// <summary>
        /// Holds the name of the signing algorithm as text. It is not checked against RSA2 or RSA
        /// here.
        /// </summary>
        private string _sign_type;
        private string _notify_url;
        private string _version;
        /// <summary>
        /// Per the property comment, this holds a file path rather than the key text. Whatever uses
        /// it must read the file first.
        /// </summary>
        private string _privatekey;
        /// <summary>
        /// This is also a path, to the platform's public key used to check responses. It is not the
        /// merchant's own key.
        /// </summary>
        private string _publickey;
        private string _refunduri;
        /// <summary>
        /// Unlike the older Ali settings class, this class has no documented fallback when the
        /// value is empty.
        /// </summary>
        private string _alipayrequesttype;
        /// <summary>
        /// Per the comment, only the value WAP selects mobile-web payment. Any other value,
        /// including null, means app payment.
        /// </summary>
        private string _trade_type;
        /// <summary>应用ID</summary>
        public string Appid
        {
            get { return _appid; }
            set { _appid = value; }
        }
        /// <summary>开放平台网关地址</summary>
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
        /// <summary>字符集</summary>
        public string Input_charset
        {
            get { return _input_charset; }
            set { _input_charset = value; }
        }
        /// <summary>接口名称</summary>
        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }
        /// <summary>签名方式(RSA2/RSA)</summary>
        public string Sign_type
        {
            get { return _sign_type; }
            set { _sign_type = value; }
        }
        /// <summary>通知地址</summary>
        public string Notify_url
        {
            get { return _notify_url; }
            set { _notify_url = value; }
        }
        /// <summary>接口版本</summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        /// <summary>商户私钥文件路径</summary>
        public string PrivateKey
        {
            get { return _privatekey; }
            set { _privatekey = value; }
        }
        /// <summary>支付宝公钥文件路径</summary>
        public string PublicKey
        {
            get { return _publickey; }
            set { _publickey = value; }
        }
        /// <summary>退款地址</summary>
        public string RefundUri
        {
            get { return _refunduri; }
            set { _refunduri = value; }
        }
        /// <summary>请求方式</summary>
        public string AliPayRequestType
        {
            get { return _alipayrequesttype; }
            set { _alipayrequesttype = value; }
        }
        /// <summary>交易类型，WAP为手机网站支付，其它为APP支付</summary>
        public string Trade_type
        {
            get { return _trade_type; }
            set { _trade_type = value; }
        }
    }
}
