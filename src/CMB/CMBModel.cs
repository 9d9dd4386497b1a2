using System;

namespace PaymentLib.CMB
{
    /// <summary>
    /// 招商银行商户设置
    /// </summary>
    public class CMBBaseInfo
    {
        private string _corpID;
        private string _corpName;
        private string _retUrl;
        private string _URL;
        private string _refoundUri;
        private string _schUri;
        /// <summary>
        /// 商户号
        /// </summary>
        public string corpID
        {
            get { return _corpID; }
            set { _corpID = value; }
        }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string corpName
        {
            get { return _corpName; }
            set { _corpName = value; }
        }
        /// <summary>
        /// 支付结果返回地址
        /// </summary>
        public string retUrl
        {
            get { return _retUrl; }
            set { _retUrl = value; }
        }
        /// <summary>
        /// 支付地址
        /// </summary>
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }
        /// <summary>
        /// 退款地址
        /// </summary>
        public string RefoundUri
        {
            get { return _refoundUri; }
            set { _refoundUri = value; }
        }
        /// <summary>
        /// 查询地址
        /// </summary>
        public string SchUri
        {
            get { return _schUri; }
            set { _schUri = value; }
        }
    }
    /// <summary>
    /// 招商银行支付信息
    /// </summary>
    public class CMBPayInfo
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
        /// 预留字段
        /// </summary>
        public string Priv
        {
            get { return _Priv; }
            set { _Priv = value; }
        }
    }
    /// <summary>
    /// 招商银行查询信息
    /// </summary>
    public class CMBPaySchInfo
    {
        private string _OrderID;
        private DateTime _transDate;
        private string _Resv;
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
    }
}
