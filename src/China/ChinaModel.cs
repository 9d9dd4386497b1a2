/*
 * Plain data holders for one payment gateway's merchant settings and its pay, query and refund
 * requests. ChinaBaseInfo carries the merchant's endpoint addresses, merchant number and key
 * strings, while ChinaPayInfo, ChinaPaySchInfo and ChinaPayRefoundInfo each describe one request.
 * Every member is a get/set pair over a private field with no validation, so null strings and
 * default DateTime values pass through unchanged. Amounts are whole integers in hundredths of the
 * order amount rather than decimals, and each request type keys on the merchant order number plus
 * the original transaction date.
 */
using System;

namespace PaymentLib.China
{
    /// <summary>
    /// 商户基本信息
    /// </summary>
    public class ChinaBaseInfo
    {
        /// <summary>
        /// 支付地址
        /// </summary>
        private string _payuri;
        /// <summary>
        /// Read/write access to _payuri with no checks; the value is stored exactly as given, null
        /// included.
        /// </summary>
        public string Payuri
        {
            get { return _payuri; }
            set { _payuri = value; }
        }
        /// <summary>
        /// 查询地址
        /// </summary>
        private string _schuri;
        public string Schuri
        {
            get { return _schuri; }
            set { _schuri = value; }
        }
        /// <summary>
        /// 退款地址
        /// </summary>
        private string _refounduri;
        public string Refounduri
        {
            get { return _refounduri; }
            set { _refounduri = value; }
        }
        /// <summary>
        /// 退款返回通知
        /// </summary>
        private string _fountbackuri;
        public string Fountbackuri
        {
            get { return _fountbackuri; }
            set { _fountbackuri = value; }
        }
        /// <summary>
        /// 银联后台地址
        /// </summary>
        private string _backuri;
        public string Backuri
        {
            get { return _backuri; }
            set { _backuri = value; }
        }
        /// <summary>
        /// 银联通知前台地址
        /// </summary>
        private string _GateId;
        public string GateId
        {
            get { return _GateId; }
            set { _GateId = value; }
        }
        /// <summary>
        /// 商户号
        /// </summary>
        private string _merid;
        public string Merid
        {
            get { return _merid; }
            set { _merid = value; }
        }

        /// <summary>
        /// Holds the private key text next to Pubkey; like the other members it is stored as given
        /// and never checked.
        /// </summary>
        private string _pirkey;

        /// <summary>
        /// Plain accessor for _pirkey; no copy or validation is made on set.
        /// </summary>
        public string Pirkey
        {
            get { return _pirkey; }
            set { _pirkey = value; }
        }
        /// <summary>
        /// 银联通持证答签返回
        /// </summary>
        private string _pubkey;
        public string Pubkey
        {
            get { return _pubkey; }
            set { _pubkey = value; }
        }
    }

    /// <summary>
    /// 支付实体类
    /// </summary>
    public class ChinaPayInfo
    {
        /// <summary>
        /// 交易序号
        /// </summary>
        private string _orderid;
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }
        /// <summary>
        /// 交易总额为下单金额*100
        /// </summary>
        private int _je;
        /// <summary>
        /// Integer amount already multiplied by 100, so an order of 12.34 is stored as 1234;
        /// fractions below one hundredth cannot be represented.
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }
        /// <summary>
        /// 交易币种
        /// </summary>
        private CurrencyType _currtype;
        /// <summary>
        /// Currency of the payment as a CurrencyType value; when never set it keeps the enum's
        /// default value.
        /// </summary>
        public CurrencyType Currtype
        {
            get { return _currtype; }
            set { _currtype = value; }
        }
        /// <summary>
        /// 商户交易时间
        /// </summary>
        private DateTime _transTime;
        /// <summary>
        /// Merchant-side transaction time; an unset value stays at default(DateTime).
        /// </summary>
        public DateTime TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }
        /// <summary>
        /// 用于后端接收日志
        /// </summary>
        private string _Priv;
        public string Priv
        {
            get { return _Priv; }
            set { _Priv = value; }
        }
    }

    /// <summary>
    /// Query request: locates an earlier transaction by its original order number and the date it
    /// was made, plus a reserved string.
    /// </summary>
    public class ChinaPaySchInfo
    {
        /// <summary>
        /// 原始订单号
        /// </summary>
        private string _OrderID;
        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; }
        }
        /// <summary>
        /// 原始交易日期
        /// </summary>
        private DateTime _transDate;
        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }
        /// <summary>
        /// 交易保留域
        /// </summary>
        private string _Resv;
        public string Resv
        {
            get { return _Resv; }
            set { _Resv = value; }
        }
    }


    /// <summary>
    /// Refund request: identifies the original order by number, amount and date, and carries one
    /// more order-number string.
    /// </summary>
    public class ChinaPayRefoundInfo
    {
        /// <summary>
        /// 原商户订单号
        /// </summary>
        private string _orderid;
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }
        /// <summary>
        /// 原交易总额为下单金额*100
        /// </summary>
        private int _je;
        /// <summary>
        /// Original order total in hundredths, e.g. 99.50 becomes 9950, the same scale as
        /// ChinaPayInfo.Je.
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }
        /// <summary>
        /// 原交易日期
        /// </summary>
        private DateTime _TransDate;
        /// <summary>
        /// Date of the original transaction being refunded; default(DateTime) if the caller never
        /// sets it.
        /// </summary>
        public DateTime TransDate
        {
            get { return _TransDate; }
            set { _TransDate = value; }
        }
        /// <summary>
        /// 交易保留域
        /// </summary>
        private string _refoundorderid;
        /// <summary>
        /// Free string stored as given; nothing here derives it from Orderid.
        /// </summary>
        public string Refoundorderid
        {
            get { return _refoundorderid; }
            set { _refoundorderid = value; }
        }


    }
}
