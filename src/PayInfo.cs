/*
 * Data holders passed between callers and the payment classes. PayBaseInfo holds a merchant's
 * settings for one platform. PayInfo, SchInfo, RefundInfo, SchRefundInfo, CloseOrderInfo and
 * EwmInfo hold the inputs for payment, query, refund, refund query, order closing and QR code
 * requests. CallBackInfo holds a parsed result. No class validates or converts anything, since
 * each property only reads or writes its backing field. Every class except CallBackInfo starts
 * with an empty AppPram dictionary for platform-specific extras, which PayBase.GetDicKey can read
 * with a default.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PaymentLib
{
    /// <summary>
    /// 商户在一个支付平台的设置
    /// </summary>
    public class PayBaseInfo
    {
        /// <summary>
        /// Only _encoding and _appPram are initialised, so every other setting is null, or the zero
        /// value for _bankType, until the caller assigns it.
        /// </summary>
        private BankType _bankType;
        private string _merId;
        private string _merName;
        private string _sign;
        private string _signMethod;
        /// <summary>
        /// _charset is a free string kept apart from _encoding; nothing here keeps the two
        /// consistent.
        /// </summary>
        private string _charset;
        /// <summary>
        /// Defaults to UTF-8 independently of PayBase.BaseEncoding, and unlike that property the
        /// getter returns null if null is assigned.
        /// </summary>
        private Encoding _encoding = System.Text.Encoding.UTF8;
        private string _frontPayUri;
        private string _frontEndUrl;
        private string _backEndUrl;
        private string _schUri;
        private string _refoundUri;
        private string _refundBackEndUrl;
        private string _closeOrderUri;
        private string _schRefundUri;
        /// <summary>
        /// Starts empty so callers can Add without a null check; the setter accepts null, after
        /// which GetDicKey still returns its default but direct indexing would throw.
        /// </summary>
        private Dictionary<string, string> _appPram = new Dictionary<string, string>();
        /// <summary>
        /// 支付平台
        /// </summary>
        public BankType BankType
        {
            get { return _bankType; }
            set { _bankType = value; }
        }
        /// <summary>
        /// 商户号
        /// </summary>
        public string MerId
        {
            get { return _merId; }
            set { _merId = value; }
        }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string MerName
        {
            get { return _merName; }
            set { _merName = value; }
        }
        /// <summary>
        /// 签名密钥
        /// </summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>
        /// 签名方式
        /// </summary>
        public string SignMethod
        {
            get { return _signMethod; }
            set { _signMethod = value; }
        }
        /// <summary>
        /// 字符集
        /// </summary>
        public string Charset
        {
            get { return _charset; }
            set { _charset = value; }
        }
        /// <summary>
        /// 与银行通讯的编码
        /// </summary>
        public Encoding Encoding
        {
            // Returns whatever was assigned, with no fallback.
            get { return _encoding; }
            set { _encoding = value; }
        }
        /// <summary>
        /// 支付地址
        /// </summary>
        public string FrontPayUri
        {
            get { return _frontPayUri; }
            set { _frontPayUri = value; }
        }
        /// <summary>
        /// 前台返回地址
        /// </summary>
        public string FrontEndUrl
        {
            get { return _frontEndUrl; }
            set { _frontEndUrl = value; }
        }
        /// <summary>
        /// 后台通知地址
        /// </summary>
        public string BackEndUrl
        {
            get { return _backEndUrl; }
            set { _backEndUrl = value; }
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
        /// 退款地址
        /// </summary>
        public string RefoundUri
        {
            get { return _refoundUri; }
            set { _refoundUri = value; }
        }
        /// <summary>
        /// 退款通知地址
        /// </summary>
        public string RefundBackEndUrl
        {
            get { return _refundBackEndUrl; }
            set { _refundBackEndUrl = value; }
        }
        /// <summary>
        /// 关闭订单地址
        /// </summary>
        public string CloseOrderUri
        {
            get { return _closeOrderUri; }
            set { _closeOrderUri = value; }
        }
        /// <summary>
        /// 退款查询地址
        /// </summary>
        public string SchRefundUri
        {
            get { return _schRefundUri; }
            set { _schRefundUri = value; }
        }
        /// <summary>
        /// 各银行特有的参数
        /// </summary>
        public Dictionary<string, string> AppPram
        {
            // The dictionary is handed out by reference, so adding through the getter changes this
            // object's settings.
            get { return _appPram; }
            set { _appPram = value; }
        }
    }
    /// <summary>
    /// 支付信息
    /// </summary>
    public class PayInfo
    {
        private string _orderNumber;
        /// <summary>
        /// OrderTime defaults to DateTime.MinValue and TimeOut to TimeSpan.Zero, so an unset
        /// timeout cannot be told from a zero one.
        /// </summary>
        private DateTime _orderTime;
        /// <summary>
        /// An int of fen caps the amount at 2,147,483,647 fen, about 21,474,836.47 yuan; 12.30 yuan
        /// is stored as 1230.
        /// </summary>
        private int _je;
        /// <summary>
        /// Becomes a numeric code only through CuryId, which sends any value other than USD and
        /// GANGB, including the zero value, to the RMB code.
        /// </summary>
        private CurrencyType _currency;
        /// <summary>
        /// Stored as given; FixString can strip line breaks, quotes, angle brackets and &amp;
        /// before the name goes into a form or XML message.
        /// </summary>
        private string _spName;
        private string _spUri;
        /// <summary>
        /// Kept as a plain string, with no check on its format.
        /// </summary>
        private string _ip;
        private TimeSpan _timeOut;
        /// <summary>
        /// Free text; nothing here limits its length or content.
        /// </summary>
        private string _prev;
        private Dictionary<string, string> _appPram = new Dictionary<string, string>();
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
        /// <summary>
        /// 订单时间
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
            set { _orderTime = value; }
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
        public CurrencyType Currency
        {
            get { return _currency; }
            set { _currency = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string SpName
        {
            get { return _spName; }
            set { _spName = value; }
        }
        /// <summary>
        /// 商品地址
        /// </summary>
        public string SpUri
        {
            get { return _spUri; }
            set { _spUri = value; }
        }
        /// <summary>
        /// 客户IP
        /// </summary>
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        /// <summary>
        /// 支付超时
        /// </summary>
        public TimeSpan TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }
        /// <summary>
        /// 保留域
        /// </summary>
        public string Prev
        {
            get { return _prev; }
            set { _prev = value; }
        }
        /// <summary>
        /// 各银行特有的参数
        /// </summary>
        public Dictionary<string, string> AppPram
        {
            get { return _appPram; }
            set { _appPram = value; }
        }
    }
    /// <summary>
    /// 查询信息
    /// </summary>
    public class SchInfo
    {
        /// <summary>
        /// Neither OrderNumber nor Qid is required; nothing here checks that either is set.
        /// </summary>
        private string _orderNumber;
        /// <summary>
        /// Defaults to DateTime.MinValue when not assigned.
        /// </summary>
        private DateTime _orderTime;
        private string _qid;
        private string _prev;
        private Dictionary<string, string> _appPram = new Dictionary<string, string>();
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
        /// <summary>
        /// 订单时间
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
            set { _orderTime = value; }
        }
        /// <summary>
        /// 银行流水号
        /// </summary>
        public string Qid
        {
            get { return _qid; }
            set { _qid = value; }
        }
        /// <summary>
        /// 保留域
        /// </summary>
        public string Prev
        {
            get { return _prev; }
            set { _prev = value; }
        }
        /// <summary>
        /// 各银行特有的参数
        /// </summary>
        public Dictionary<string, string> AppPram
        {
            get { return _appPram; }
            set { _appPram = value; }
        }
    }
    /// <summary>
    /// 退款信息
    /// </summary>
    public class RefundInfo
    {
        /// <summary>
        /// OrderNumber names the new refund, while OrderNumber_Old and OrigQryId point back to the
        /// original payment; nothing here checks that they belong together.
        /// </summary>
        private string _orderNumber;
        private string _orderNumber_Old;
        private string _origQryId;
        private DateTime _orderTime;
        /// <summary>
        /// Same unit and range as PayInfo.Je, and nothing here compares it with the original
        /// amount.
        /// </summary>
        private int _je;
        private CurrencyType _currency;
        private string _ip;
        /// <summary>
        /// Here Prev holds the refund note rather than a reserved field.
        /// </summary>
        private string _prev;
        private Dictionary<string, string> _appPram = new Dictionary<string, string>();
        /// <summary>
        /// 退款单号
        /// </summary>
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
        /// <summary>
        /// 原订单号或原银行流水号
        /// </summary>
        public string OrderNumber_Old
        {
            get { return _orderNumber_Old; }
            set { _orderNumber_Old = value; }
        }
        /// <summary>
        /// 原交易查询流水号
        /// </summary>
        public string OrigQryId
        {
            get { return _origQryId; }
            set { _origQryId = value; }
        }
        /// <summary>
        /// 订单时间
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
            set { _orderTime = value; }
        }
        /// <summary>
        /// 退款金额(分)
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }
        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType Currency
        {
            get { return _currency; }
            set { _currency = value; }
        }
        /// <summary>
        /// 客户IP
        /// </summary>
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        /// <summary>
        /// 退款说明
        /// </summary>
        public string Prev
        {
            get { return _prev; }
            set { _prev = value; }
        }
        /// <summary>
        /// 各银行特有的参数
        /// </summary>
        public Dictionary<string, string> AppPram
        {
            get { return _appPram; }
            set { _appPram = value; }
        }
    }
    /// <summary>
    /// 退款查询信息
    /// </summary>
    public class SchRefundInfo
    {
        /// <summary>
        /// Refund-query input with only the refund number, the bank serial number and extras, so
        /// any other value travels in AppPram.
        /// </summary>
        private string _orderNumber;
        private string _qid;
        private Dictionary<string, string> _appPram = new Dictionary<string, string>();
        /// <summary>
        /// 退款单号
        /// </summary>
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
        /// <summary>
        /// 银行流水号
        /// </summary>
        public string Qid
        {
            get { return _qid; }
            set { _qid = value; }
        }
        /// <summary>
        /// 各银行特有的参数
        /// </summary>
        public Dictionary<string, string> AppPram
        {
            get { return _appPram; }
            set { _appPram = value; }
        }
    }
    /// <summary>
    /// 关闭订单信息
    /// </summary>
    public class CloseOrderInfo
    {
        /// <summary>
        /// Order-closing input with only the order number and extras.
        /// </summary>
        private string _orderNumber;
        private Dictionary<string, string> _appPram = new Dictionary<string, string>();
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
        /// <summary>
        /// 各银行特有的参数
        /// </summary>
        public Dictionary<string, string> AppPram
        {
            get { return _appPram; }
            set { _appPram = value; }
        }
    }
    /// <summary>
    /// 二维码信息
    /// </summary>
    public class EwmInfo
    {
        /// <summary>
        /// Holds nothing but AppPram, so every QR code setting travels as a string pair, and
        /// GetDicKey gives "" for a missing key.
        /// </summary>
        private Dictionary<string, string> _appPram = new Dictionary<string, string>();
        /// <summary>
        /// 各银行特有的参数
        /// </summary>
        public Dictionary<string, string> AppPram
        {
            get { return _appPram; }
            set { _appPram = value; }
        }
    }
    /// <summary>
    /// 银行返回的结果
    /// </summary>
    public class CallBackInfo
    {
        /// <summary>
        /// Starts with Type and BankType at the enum zero value, strings null, OrderAmount 0 and
        /// RespTime DateTime.MinValue; MTenPay.Read fills most fields but not BankType or
        /// VoucherNo.
        /// </summary>
        private SuccessType _type;
        /// <summary>
        /// MTenPay fills this from pay_info on a read, retmsg when a query reply has no pay_result,
        /// and ErrorMsg.E1003 on a signature failure.
        /// </summary>
        private string _msg;
        private BankType _bankType;
        private string _orderNumber;
        private string _qid;
        /// <summary>
        /// MTenPay fills this with GetInt, so an unparsable total_fee arrives as 0.
        /// </summary>
        private int _orderAmount;
        /// <summary>
        /// MTenPay sets RMB only when the reply's fee_type is "1", and Other for every other value.
        /// </summary>
        private CurrencyType _orderCurrency;
        /// <summary>
        /// Set by MTenPay only for successful payments; otherwise it stays DateTime.MinValue, so
        /// check Type before using it.
        /// </summary>
        private DateTime _respTime;
        /// <summary>
        /// MTenPay stores the attach field from the reply here.
        /// </summary>
        private string _cupReserved;
        private string _voucherNo;
        /// <summary>
        /// 结果
        /// </summary>
        public SuccessType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// 信息
        /// </summary>
        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
        /// <summary>
        /// 支付平台
        /// </summary>
        public BankType BankType
        {
            get { return _bankType; }
            set { _bankType = value; }
        }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
        /// <summary>
        /// 银行流水号
        /// </summary>
        public string Qid
        {
            get { return _qid; }
            set { _qid = value; }
        }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int OrderAmount
        {
            get { return _orderAmount; }
            set { _orderAmount = value; }
        }
        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType OrderCurrency
        {
            get { return _orderCurrency; }
            set { _orderCurrency = value; }
        }
        /// <summary>
        /// 银行处理时间
        /// </summary>
        public DateTime RespTime
        {
            get { return _respTime; }
            set { _respTime = value; }
        }
        /// <summary>
        /// 银行保留域
        /// </summary>
        public string CupReserved
        {
            get { return _cupReserved; }
            set { _cupReserved = value; }
        }
        /// <summary>
        /// 凭证号
        /// </summary>
        public string VoucherNo
        {
            get { return _voucherNo; }
            set { _voucherNo = value; }
        }
    }
}
