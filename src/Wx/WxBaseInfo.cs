/*
 * Merchant settings read by WxPay: the ids and signing key, one endpoint URL per operation, the
 * client certificate for refunds, and two defaults for unified orders. The properties store values
 * exactly as given. WxPay copies Appid, Mch_id, Appkey and Pay_url into the static WxPayConfig
 * when it is constructed, so changing those four on this object afterwards does not reach its
 * requests. The other settings are read from the instance at call time.
 */
namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信商户设置
    /// </summary>
    public class WxBaseInfo
    {
        private string _appid;
        private string _mch_id;
        private string _sub_Mch_id;
        private string _sub_Appid;
        private string _appkey;
        private string _notify_url;
        private string _pay_url;
        private string _sch_url;
        private string _refund_url;
        private string _closeOrder_url;
        private string _schRefund_url;
        private string _signCertPwd;
        private string _signCertPath;
        private string _trade_type;
        private string _appSecret;
        private string _usedType;
        /// <summary>
        /// 公众账号ID
        /// </summary>
        public string Appid
        {
            get { return _appid; }
            set { _appid = value; }
        }
        /// <summary>
        /// 商户号
        /// </summary>
        public string Mch_id
        {
            get { return _mch_id; }
            set { _mch_id = value; }
        }
        /// <summary>
        /// 子商户号，有时送出
        /// </summary>
        public string Sub_Mch_id
        {
            // When null or empty it is left out of both the XML and the signature, so the same
            // settings class serves direct merchants and sub-merchants.
            get { return _sub_Mch_id; }
            set { _sub_Mch_id = value; }
        }
        /// <summary>
        /// 子商户公众账号ID，有时送出
        /// </summary>
        public string Sub_Appid
        {
            // Handled like Sub_Mch_id: sent only when it is non-empty.
            get { return _sub_Appid; }
            set { _sub_Appid = value; }
        }
        /// <summary>
        /// 签名密钥
        /// </summary>
        public string Appkey
        {
            // Appended as key=... to the sorted field string before MD5 hashing. This applies to
            // requests, replies, notifications and the JS-SDK pay signature alike.
            get { return _appkey; }
            set { _appkey = value; }
        }
        /// <summary>
        /// 支付结果通知地址
        /// </summary>
        public string Notify_url
        {
            // Sent only with unified orders.
            get { return _notify_url; }
            set { _notify_url = value; }
        }
        /// <summary>
        /// 统一下单地址
        /// </summary>
        public string Pay_url
        {
            get { return _pay_url; }
            set { _pay_url = value; }
        }
        /// <summary>
        /// 查询订单地址
        /// </summary>
        public string Sch_url
        {
            get { return _sch_url; }
            set { _sch_url = value; }
        }
        /// <summary>
        /// 申请退款地址
        /// </summary>
        public string Refund_url
        {
            get { return _refund_url; }
            set { _refund_url = value; }
        }
        /// <summary>
        /// 关闭订单地址
        /// </summary>
        public string CloseOrder_url
        {
            get { return _closeOrder_url; }
            set { _closeOrder_url = value; }
        }
        /// <summary>
        /// 查询退款地址
        /// </summary>
        public string SchRefund_url
        {
            get { return _schRefund_url; }
            set { _schRefund_url = value; }
        }
        /// <summary>
        /// 商户证书密码
        /// </summary>
        public string SignCertPwd
        {
            get { return _signCertPwd; }
            set { _signCertPwd = value; }
        }
        /// <summary>
        /// 商户证书(PFX)路径，退款时使用
        /// </summary>
        public string SignCertPath
        {
            // Loaded with its password on every refund, into the machine key set, and attached as
            // the client certificate.
            get { return _signCertPath; }
            set { _signCertPath = value; }
        }
        /// <summary>
        /// 交易类型
        /// </summary>
        public string Trade_type
        {
            // Used when a unified order's own Trade_type is empty. The value NATIVE makes the
            // order return a QR code link.
            get { return _trade_type; }
            set { _trade_type = value; }
        }
        /// <summary>
        /// 公众号密钥
        /// </summary>
        public string AppSecret
        {
            get { return _appSecret; }
            set { _appSecret = value; }
        }
        /// <summary>
        /// 使用方式，JS-SDK时返回支付脚本
        /// </summary>
        public string UsedType
        {
            // Compared exactly with JS-SDK. Any other value, and any NATIVE order, returns a
            // result other than the script.
            get { return _usedType; }
            set { _usedType = value; }
        }
    }
}
