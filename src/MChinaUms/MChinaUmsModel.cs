using System;

namespace PaymentLib.MChinaUms
{
    /// <summary>
    /// 银商商户设置
    /// </summary>
    public class MChinaUmsBaseInfo
    {
        private string _merId;
        private string _merTermId;
        private string _notifyUrl;
        private string _frontEndUrl;
        private string _URL;
        private string _transCode;
        private string _transType;
        private string _schUri;
        private string _effectiveTime;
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
    public class MChinaUmsPayInfo
    {
        private string _orderid;
        private int _je;
        private CurrencyType _currtype;
        private DateTime _transTime;
        private string _Priv;
        /// <summary>
        /// 订单号
        /// </summary>
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }
        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType Currtype
        {
            get { return _currtype; }
            set { _currtype = value; }
        }
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }
        /// <summary>
        /// 订单描述
        /// </summary>
        public string Priv
        {
            get { return _Priv; }
            set { _Priv = value; }
        }
    }
    /// <summary>
    /// 银商查询信息
    /// </summary>
    public class MChinaUmsPaySchInfo
    {
        private string _OrderID;
        private DateTime _transDate;
        private string _Resv;
        private string _transid;
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; }
        }
        /// <summary>
        /// 交易日期
        /// </summary>
        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }
        /// <summary>
        /// 保留域
        /// </summary>
        public string Resv
        {
            get { return _Resv; }
            set { _Resv = value; }
        }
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
