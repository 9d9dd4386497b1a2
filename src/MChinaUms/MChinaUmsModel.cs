/*
 * Defines the settings and request models that MChinaUmsPay turns into name/value messages. The
 * settings hold the merchant and terminal numbers, addresses, codes and PEM keys. The query model
 * adds a transaction number to the shared China query model.
 */
using System;

namespace PaymentLib.MChinaUms
{
    /// <summary>
    /// 银商商户设置
    /// </summary>
    public class MChinaUmsBaseInfo
    {
        /// <summary>
        /// MerId and MerTermId go as merId and merTermId into both the order and the query.
        /// </summary>
        private string _merId;
        private string _merTermId;
        /// <summary>
        /// NotifyUrl and FrontEndUrl go as notifyUrl and frontUrl in orders.
        /// </summary>
        private string _notifyUrl;
        private string _frontEndUrl;
        /// <summary>
        /// Pay sends orders here; SchUri receives queries.
        /// </summary>
        private string _URL;
        /// <summary>
        /// TransCode and TransType are placed unchanged in every order.
        /// </summary>
        private string _transCode;
        private string _transType;
        private string _schUri;
        /// <summary>
        /// Text sent as effectiveTime with no parsing or check.
        /// </summary>
        private string _effectiveTime;
        /// <summary>
        /// Both keys hold PEM text, not file paths. MChinaUmsPay parses them on each sign or
        /// verify, and Common.ReadFile can load the text from a file.
        /// </summary>
        private string _privateKey;
        private string _publicKey;
        /// <summary>
        /// 商户号
        /// </summary>
        public string MerId
        {
            get { return _merId; }
            set { _merId = value; }
        }
        /// <summary>
        /// 终端号
        /// </summary>
        public string MerTermId
        {
            get { return _merTermId; }
            set { _merTermId = value; }
        }
        /// <summary>
        /// 支付结果通知地址
        /// </summary>
        public string NotifyUrl
        {
            get { return _notifyUrl; }
            set { _notifyUrl = value; }
        }
        /// <summary>
        /// 支付后前台返回地址
        /// </summary>
        public string FrontEndUrl
        {
            get { return _frontEndUrl; }
            set { _frontEndUrl = value; }
        }
        /// <summary>
        /// 下单地址
        /// </summary>
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }
        /// <summary>
        /// 交易代码
        /// </summary>
        public string TransCode
        {
            get { return _transCode; }
            set { _transCode = value; }
        }
        /// <summary>
        /// 交易类型
        /// </summary>
        public string TransType
        {
            get { return _transType; }
            set { _transType = value; }
        }
        /// <summary>
        /// 查询地址
        /// </summary>
        public string SchUri
        {
            get { return _schUri; }
            set { _schUri = value; }
        }
        /// <summary>
        /// 订单有效时间
        /// </summary>
        public string EffectiveTime
        {
            get { return _effectiveTime; }
            set { _effectiveTime = value; }
        }
        /// <summary>
        /// 商户私钥(PEM)，用于请求签名
        /// </summary>
        public string PrivateKey
        {
            get { return _privateKey; }
            set { _privateKey = value; }
        }
        /// <summary>
        /// 银商公钥(PEM)，用于验证应答和通知
        /// </summary>
        public string PublicKey
        {
            get { return _publicKey; }
            set { _publicKey = value; }
        }
    }
    /// <summary>
    /// 银商支付信息
    /// </summary>
    public class MChinaUmsPayInfo : China.ChinaPayInfo
    {
    }
    /// <summary>
    /// 银商查询信息
    /// </summary>
    public class MChinaUmsPaySchInfo : China.ChinaPaySchInfo
    {
        /// <summary>
        /// Sent as tranId alongside merOrderId in the query.
        /// </summary>
        private string _transid;
        /// <summary>
        /// 银商交易号
        /// </summary>
        public string transid
        {
            get { return _transid; }
            set { _transid = value; }
        }
    }
}
