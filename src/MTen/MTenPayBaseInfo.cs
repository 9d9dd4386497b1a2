/*
 * Settings object for one H5 Tenpay merchant, handed to the MTenPay constructor and read on every
 * call; every property is a plain get/set with no defaults or checks.
 */
namespace PaymentLib.MTen
{
    /// <summary>
    /// 财付通(H5)基本参数
    /// </summary>
    public class MTenPayBaseInfo
    {
        /// <summary>
        /// Sent as ver by both Pay and MTen_Sch, along with charset and bargainor_id.
        /// </summary>
        private string _ver;
        /// <summary>
        /// 版本号
        /// </summary>
        public string ver
        {
            set { _ver = value; }
            get { return _ver; }
        }

        private string _bargainor_id;
        /// <summary>
        /// 商户号
        /// </summary>
        public string bargainor_id
        {
            set { _bargainor_id = value; }
            get { return _bargainor_id; }
        }

        /// <summary>
        /// Sent only as a parameter; Post always encodes, URL-encodes and signs in UTF-8 whatever
        /// this value says.
        /// </summary>
        private string _charset;
        /// <summary>
        /// 字符集，1为UTF-8
        /// </summary>
        public string charset
        {
            set { _charset = value; }
            get { return _charset; }
        }

        /// <summary>
        /// notify_url and callback_url are sent unchanged in Pay and URL-encoded only when Post
        /// builds the body.
        /// </summary>
        private string _notify_url;
        /// <summary>
        /// 后台通知地址
        /// </summary>
        public string notify_url
        {
            set { _notify_url = value; }
            get { return _notify_url; }
        }

        private string _callback_url;
        /// <summary>
        /// 支付后返回的页面地址
        /// </summary>
        public string callback_url
        {
            set { _callback_url = value; }
            get { return _callback_url; }
        }

        /// <summary>
        /// Used only by Pay; the query does not send it.
        /// </summary>
        private string _bank_type;
        /// <summary>
        /// 银行类型，0为财付通
        /// </summary>
        public string bank_type
        {
            set { _bank_type = value; }
            get { return _bank_type; }
        }

        /// <summary>
        /// Sent in Pay; Read checks the fee_type in the reply against "1" to choose RMB.
        /// </summary>
        private string _fee_type;
        /// <summary>
        /// 币种，1为人民币
        /// </summary>
        public string fee_type
        {
            set { _fee_type = value; }
            get { return _fee_type; }
        }

        /// <summary>
        /// Signs every outgoing request in Post and checks the signature of query replies and
        /// notifications.
        /// </summary>
        private string _key;
        /// <summary>
        /// 密钥
        /// </summary>
        public string key
        {
            set { _key = value; }
            get { return _key; }
        }

        /// <summary>
        /// Target of MTen_Sch's Post.
        /// </summary>
        private string _schUri;
        /// <summary>
        /// 查询地址
        /// </summary>
        public string SchUri
        {
            set { _schUri = value; }
            get { return _schUri; }
        }

        /// <summary>
        /// Pay posts here first and needs token_id in the XML reply.
        /// </summary>
        private string _frontPayUriInit;
        /// <summary>
        /// 支付初始化地址，应答token_id
        /// </summary>
        public string FrontPayUriInit
        {
            set { _frontPayUriInit = value; }
            get { return _frontPayUriInit; }
        }

        /// <summary>
        /// Prefix of the URL returned by Pay, to which "?token_id=" and the encoded token are
        /// appended.
        /// </summary>
        private string _frontPayUri;
        /// <summary>
        /// 支付地址，带token_id
        /// </summary>
        public string FrontPayUri
        {
            set { _frontPayUri = value; }
            get { return _frontPayUri; }
        }
    }
}
