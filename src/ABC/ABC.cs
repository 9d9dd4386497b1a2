/*
 * Plain data holders for one bank's payment order, optional sub-order item, request-wide flags,
 * refund and order query. Every value is a string behind a property with no validation and no
 * conversion. Callers must produce the exact text formats given in the property comments, such as
 * yyyy/MM/dd dates, HH:mm:ss times and "120.00" amounts, before filling these objects. ABCPayInfo
 * links to ABCDHDitemInfo through SubOrderInfo. ABCBaseInfo carries settings that are not tied to
 * one order and is kept apart from ABCPayInfo.
 */
using System.Web;

namespace PaymentLib.ABC
{
    #region 实体部分
    /// <summary>
    /// 农行支付信息
    /// </summary>
    public class ABCPayInfo
    {
        /// <summary>
        /// Backs PayTypeId. Like every field here it is raw text, so nothing checks it against the
        /// documented 0 or 1 before it reaches whoever sends the request.
        /// </summary>
        private string _paytypeid;
        /// <summary>
        /// OrderDate and OrderTime are kept as two separate strings. No DateTime is converted here,
        /// so the caller must write yyyy/MM/dd and HH:mm:ss itself.
        /// </summary>
        private string _orderdate;
        private string _ordertime;
        private string _currencycode;
        /// <summary>
        /// The 30-character limit named on OrderNo is not enforced on set, so a longer value is
        /// stored unchanged.
        /// </summary>
        private string _orderno;
        /// <summary>
        /// Backs OrderAmoument. A numeric amount such as 120 must already be formatted by the
        /// caller as "120.00" in yuan.
        /// </summary>
        private string _orderamount;
        /// <summary>
        /// The installment mark, code and number are independent strings. No rule tying them
        /// together, and none tying them to PayTypeId, is applied in this class.
        /// </summary>
        private string _installmentmark;
        private string _installmentcode;
        private string _commoditytype;
        private string _installmentnum;
        /// <summary>
        /// Optional item details. It stays null until SubOrderInfo is assigned, so code reading it
        /// must handle a missing item.
        /// </summary>
        private ABCDHDitemInfo _subOrderInfo;

        public ABCDHDitemInfo SubOrderInfo { get { return _subOrderInfo; } set { _subOrderInfo = value; } }
        /// <summary>
        /// 支付方式0－纯借记卡交易（缺省值） 1－纯信用卡交易
        /// </summary>
        public string PayTypeId { get { return _paytypeid; } set { _paytypeid = value; } }
        /// <summary>
        /// 订单日期yyyy/MM/dd
        /// </summary>
        public string OrderDate { get { return _orderdate; } set { _orderdate = value; } }
        /// <summary>
        /// 订单时间HH:mm:ss
        /// </summary>
        public string OrderTime { get { return _ordertime; } set { _ordertime = value; } }
        /// <summary>
        /// 人民币缺省值为156本系统只处理人民币做交易
        /// </summary>
        public string CurrencyCode { get { return _currencycode; } set { _currencycode = value; } }
        /// <summary>
        /// 订单号最大长度30
        /// </summary>
        public string OrderNo { get { return _orderno; } set { _orderno = value; } }
        /// <summary>
        /// 人名币的交易金额需按照两位小数格式化，以“元”为单位，例如：120.00
        /// </summary>
        public string OrderAmoument { get { return _orderamount; } set { _orderamount = value; } }
        /// <summary>
        /// 分期标志ABCPayType=0是分期不可以用，ABCPayType=0是分期可以用
        /// </summary>
        public string InstallmentMark { get { return _installmentmark; } set { _installmentmark = value; } }
        /// <summary>
        /// 缺省值:0     系统检测如果不为0，则返回“错误的分期付款标识”如果ABCPayType=1（信用卡）时，则InstallmentMark必须为0。
        /// </summary>
        public string InstallmentCode { get { return _installmentcode; } set { _installmentcode = value; } }
        /// <summary>
        /// 商品种类1–实物商品交易2–虚拟商品交易3–服务类商品交易
        /// </summary>
        public string CommodityType { get { return _commoditytype; } set { _commoditytype = value; } }
        /// <summary>
        /// 分期期数，仅当InstallmentMark=0，才检测分几期，InstallmentCode的值目前有： 3、6、12
        /// </summary>
        public string InstallmentNum { get { return _installmentnum; } set { _installmentnum = value; } }

    }
    /// <summary>
    /// 附属订单信息
    /// </summary>
    public class ABCDHDitemInfo
    {
        /// <summary>
        /// The sub-order item carries only a product name.
        /// </summary>
        private string _productname;
        public string ProductName { get { return _productname; } set { _productname = value; } }
    }
    /// <summary>
    /// 农行请求标志位
    /// </summary>
    public class ABCBaseInfo
    {
        /// <summary>
        /// Settings here describe how the request is handled (channel, notification, account
        /// splitting), not the order itself, which lives in ABCPayInfo.
        /// </summary>
        private string _paymenttype;
        private string _paymentliketype;
        private string _unionpaylinktype;
        private string _notifytype;
        /// <summary>
        /// Callback address for notifications. The setter accepts any value, including null, even
        /// when NotifyType asks for URL callbacks.
        /// </summary>
        private string _resultnotifyurl;
        /// <summary>
        /// Y or N flag. ReceiveAccount and ReceiveAccName below are only meaningful when this is Y.
        /// </summary>
        private string _isbreakaccount;
        private string _receiveaccount;//被分帐的银行帐号
        private string _receiveaccname;//被分帐的银行户名
        /// <summary>
        /// 支付方式Y—全功能，默认值
        /// </summary>
        public string PaymentType { get { return _paymenttype; } set { _paymenttype = value; } }
        /// <summary>
        /// 支付方式1 - 银联支付 2-农行支付
        /// </summary>
        public string PaymentlikeType { get { return _paymentliketype; } set { _paymentliketype = value; } }
        /// <summary>
        /// 银联支付方式0—银联无界面3—银联手机网站支付4—ApplePay
        /// </summary>
        public string UnionpaylinkType { get { return _unionpaylinktype; } set { _unionpaylinktype = value; } }
        /// <summary>
        /// 通知商户类型1- URL页面回调通知2- 服务器间通知Y- 两种通知方式
        /// </summary>
        public string NotifyType { get { return _notifytype; } set { _notifytype = value; } }
        /// <summary>
        /// 通知页面路径，最大长度是200,如果ResultNotifyFlag为1或Y时本字段必须有被通知方的URL地址
        /// </summary>
        public string ResultNotifyUrl { get { return _resultnotifyurl; } set { _resultnotifyurl = value; } }
        /// <summary>
        /// Y : 分帐N : 非分帐，缺省值
        /// </summary>
        public string IsBreakAccount { get { return _isbreakaccount; } set { _isbreakaccount = value; } }
        /// <summary>
        /// 被分帐的银行帐号
        /// </summary>
        public string ReceiveAccount { get { return _receiveaccount; } set { _receiveaccount = value; } }
        /// <summary>
        /// 被分帐的银行户名
        /// </summary>
        public string ReceiveAccName { get { return _receiveaccname; } set { _receiveaccname = value; } }
    }
    /// <summary>
    /// 农行退货信息
    /// </summary>
    public class ABCRefundInfo
    {
        /// <summary>
        /// Date, time and order number must repeat the original order exactly so the refund can be
        /// matched to it. NewOrderNo is the fresh number for the refund itself.
        /// </summary>
        private string _orderdate;
        /// <summary>
        /// Backs OrderTime despite its spelling.
        /// </summary>
        private string _ordertiem;
        private string _orderno;
        private string _neworderno;
        private string _currencycode;
        /// <summary>
        /// Refund amount as text. Its documented format differs from ABCPayInfo's amount, so each
        /// must be produced by its own rule.
        /// </summary>
        private string _trxamount;
        /// <summary>
        /// 订单日期必须与原订单日期相同yyyy/MM/dd
        /// </summary>
        public string OrderDate { get { return _orderdate; } set { _orderdate = value; } }
        /// <summary>
        /// 订单时间必须与原订单时间相同HH:mm:ss
        /// </summary>
        public string OrderTime { get { return _ordertiem; } set { _ordertiem = value; } }
        /// <summary>
        /// 订单号必须与原订单号相同
        /// </summary>
        public string OrderNo { get { return _orderno; } set { _orderno = value; } }
        /// <summary>
        /// 退货交易号新生成的退货订单号
        /// </summary>
        public string NewOrderNo { get { return _neworderno; } set { _neworderno = value; } }
        /// <summary>
        /// 退货交易货币代码需与原订单交易币种相同人民币缺省值为156。
        /// </summary>
        public string CurrencyCode { get { return _currencycode; } set { _currencycode = value; } }
        /// <summary>
        /// 退货交易金额需转换成1位小数表示的字符串，单位为元
        /// </summary>
        public string TrxAmount { get { return _trxamount; } set { _trxamount = value; } }
    }

    /// <summary>
    /// 农行查询请求信息
    /// </summary>
    public class ABCPaySchInfo
    {
        /// <summary>
        /// PayTypeID must repeat the value used when the order was placed. QueryDetail chooses
        /// between simple (1) and detailed (2) results.
        /// </summary>
        private string _paytypeid;
        private string _orderno;
        private string _querydetail;
        /// <summary>
        /// 支付方式与下单时提交一致
        /// </summary>
        public string PayTypeID { get { return _paytypeid; } set { _paytypeid = value; } }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderNo { get { return _orderno; } set { _orderno = value; } }
        /// <summary>
        /// 查询类型1- 简单查询2- 详细查询
        /// </summary>
        public string QueryDetail { get { return _querydetail; } set { _querydetail = value; } }

    }
    #endregion

}
