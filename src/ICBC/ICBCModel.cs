/*
 * Object graph for one ICBC B2C payment request, which ICBCPay.MakeXml flattens into the B2CReq
 * XML. ICBCPayInfo simply groups four parts: orderInfo (date, currency, merchant), subOrderInfo
 * (one order line with amount and goods), custom (join flag and language) and message
 * (notification, customer and return-address fields). MakeXml dereferences all four, so every one
 * must be set before calling ICBC_Pay or a NullReferenceException results. Several fields start
 * with defaults (currency "001", one installment, join flag "0", language "ZH_CN", credit type
 * "HS"), so a caller only has to set them when a different value is needed.
 */
namespace PaymentLib.ICBC
{
    /// <summary>
    /// 工行的支付实体类
    /// </summary>
    public class ICBCPayInfo
    {
        /// <summary>
        /// 订单信息实体
        /// </summary>
        private orderInfo _orderInfo;

        /// <summary>
        /// 订单细节实体
        /// </summary>
        private subOrderInfo _subOrderInfo;

        /// <summary>
        /// 认证客户实体
        /// </summary>
        private custom _custom;

        /// <summary>
        /// Notification, customer and return-address settings that become the message element of
        /// the request.
        /// </summary>
        private message _message;

        /// <summary>
        /// Must be non-null before ICBC_Pay; each of its properties is read while the XML is built.
        /// </summary>
        public message Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// 定单客户
        /// </summary>
        public custom Custom
        {
            // Must be non-null before ICBC_Pay; its two fields are written into the custom
            // element.
            get { return _custom; }
            set { _custom = value; }
        }

        /// <summary>
        /// B2C订单
        /// </summary>
        public subOrderInfo SubOrderInfo
        {
            // Must be non-null before ICBC_Pay; the payment XML holds exactly one subOrderInfo,
            // taken from here.
            get { return _subOrderInfo; }
            set { _subOrderInfo = value; }
        }

        /// <summary>
        /// 订单信息
        /// </summary>
        public orderInfo OrderInfo
        {
            // Must be non-null before ICBC_Pay; supplies the date, currency and merchant elements.
            get { return _orderInfo; }
            set { _orderInfo = value; }
        }
    }

    /// <summary>
    /// 订单信息
    /// </summary>
    public class orderInfo
    {
        /// <summary>
        /// 交易请求日期及时间
        /// </summary>
        private string _orderDate;
        /// <summary>
        /// Request date and time as preformatted text; it is written unescaped, so it must already
        /// be in the form the bank expects.
        /// </summary>
        public string OrderDate
        {
            get { return _orderDate; }
            set { _orderDate = value; }
        }

        /// <summary>
        /// 币种
        /// </summary>
        private string _curType = "001";
        /// <summary>
        /// Defaults to "001"; on incoming notifications BuildInfo maps "001" to RMB and any other
        /// code to GANGB.
        /// </summary>
        public string CurType
        {
            get { return _curType; }
            set { _curType = value; }
        }

        /// <summary>
        /// 商户代码
        /// </summary>
        private string _merID;
        /// <summary>
        /// Inserted as merID without escaping.
        /// </summary>
        public string MerID
        {
            get { return _merID; }
            set { _merID = value; }
        }

    }

    /// <summary>
    /// B2C订单
    /// </summary>
    public class subOrderInfo
    {
        /// <summary>
        /// 订单号
        /// </summary>
        private string _orderid;
        /// <summary>
        /// Inserted into the orderid element unescaped; notifications that echo it back have their
        /// leading zeros stripped.
        /// </summary>
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }

        /// <summary>
        /// 交易金额
        /// </summary>
        private int _amount;
        /// <summary>
        /// Whole-number amount written with int.ToString, so the caller decides its unit; no
        /// decimal point is ever emitted.
        /// </summary>
        public int Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        /// <summary>
        /// 分期付款期数
        /// </summary>
        private string _installmentTimes = "1";
        /// <summary>
        /// Defaults to "1" as a string; sent unescaped.
        /// </summary>
        public string InstallmentTimes
        {
            get { return _installmentTimes; }
            set { _installmentTimes = value; }
        }

        /// <summary>
        /// 商户账号信息
        /// </summary>
        private string _merAcct;
        /// <summary>
        /// Merchant account inserted as merAcct without escaping.
        /// </summary>
        public string MerAcct
        {
            get { return _merAcct; }
            set { _merAcct = value; }
        }

        /// <summary>
        /// 商品编号
        /// </summary>
        private string _goodsID;
        /// <summary>
        /// Escaped with SecurityElement.Escape, so characters such as &amp; or &lt; are safe to
        /// include.
        /// </summary>
        public string GoodsID
        {
            get { return _goodsID; }
            set { _goodsID = value; }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        private string _goodsName;
        public string GoodsName
        {
            get { return _goodsName; }
            set { _goodsName = value; }
        }

        /// <summary>
        /// 商品数量
        /// </summary>
        private string _goodsNum;
        /// <summary>
        /// Kept as a string and escaped before it is written.
        /// </summary>
        public string GoodsNum
        {
            get { return _goodsNum; }
            set { _goodsNum = value; }
        }

        /// <summary>
        /// 订单实际送货费用
        /// </summary>
        private string _carriageAmt;
        /// <summary>
        /// Written unescaped as carriageAmt, so it must be plain text with no XML special
        /// characters.
        /// </summary>
        public string CarriageAmt
        {
            get { return _carriageAmt; }
            set { _carriageAmt = value; }
        }
    }

    /// <summary>
    /// 认证客户信息
    /// </summary>
    public class custom
    {
        /// <summary>
        /// 是否需要用户填写联系信息
        /// </summary>
        private string _verifyJoinFlag = "0";
        /// <summary>
        /// Defaults to "0" and is written unescaped.
        /// </summary>
        public string VerifyJoinFlag
        {
            get { return _verifyJoinFlag; }
            set { _verifyJoinFlag = value; }
        }

        /// <summary>
        /// 语言
        /// </summary>
        private string _Language = "ZH_CN";
        /// <summary>
        /// Defaults to "ZH_CN" and is written unescaped.
        /// </summary>
        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }
    }

    /// <summary>
    /// Message section of the payment request; only some of its fields are escaped when written.
    /// </summary>
    public class message
    {
        /// <summary>
        /// 信用卡类型
        /// </summary>
        private string _creditType = "HS";
        /// <summary>
        /// Defaults to "HS"; written unescaped.
        /// </summary>
        public string CreditType
        {
            get { return _creditType; }
            set { _creditType = value; }
        }

        /// <summary>
        /// 指定返回方式
        /// </summary>
        private string _notifyType;
        /// <summary>
        /// Written unescaped as notifyType.
        /// </summary>
        public string NotifyType
        {
            get { return _notifyType; }
            set { _notifyType = value; }
        }

        /// <summary>
        /// Written unescaped as resultType; no default is set.
        /// </summary>
        private string _resultType;
        public string ResultType
        {
            get { return _resultType; }
            set { _resultType = value; }
        }

        /// <summary>
        /// Escaped before it is written as merReference.
        /// </summary>
        private string _merReference;
        public string MerReference
        {
            get { return _merReference; }
            set { _merReference = value; }
        }

        /// <summary>
        /// 客户端ip
        /// </summary>
        private string _merCustomIp;
        /// <summary>
        /// Escaped before insertion; stored as whatever string the caller supplies.
        /// </summary>
        public string MerCustomIp
        {
            get { return _merCustomIp; }
            set { _merCustomIp = value; }
        }

        /// <summary>
        /// 商品类型
        /// </summary>
        private string _goodsType;
        /// <summary>
        /// Goods type, written unescaped.
        /// </summary>
        public string GoodsType
        {
            get { return _goodsType; }
            set { _goodsType = value; }
        }

        /// <summary>
        /// 客户ID
        /// </summary>
        private string _merCustomID;
        public string MerCustomID
        {
            get { return _merCustomID; }
            set { _merCustomID = value; }
        }

        /// <summary>
        /// 订单联系手机号
        /// </summary>
        private string _merCustomPhone;
        public string MerCustomPhone
        {
            get { return _merCustomPhone; }
            set { _merCustomPhone = value; }
        }

        /// <summary>
        /// 商品发送送货地址
        /// </summary>
        private string _goodsAddress;
        public string GoodsAddress
        {
            get { return _goodsAddress; }
            set { _goodsAddress = value; }
        }

        /// <summary>
        /// 订单备注
        /// </summary>
        private string _merOrderRemark;
        public string MerOrderRemark
        {
            get { return _merOrderRemark; }
            set { _merOrderRemark = value; }
        }

        /// <summary>
        /// 商户提示用户信息
        /// </summary>
        private string _merHint;
        public string MerHint
        {
            get { return _merHint; }
            set { _merHint = value; }
        }

        /// <summary>
        /// 备用字段
        /// </summary>
        private string _remark1;
        public string Remark1
        {
            get { return _remark1; }
            set { _remark1 = value; }
        }

        /// <summary>
        /// 备用字段
        /// </summary>
        private string _remark2;
        public string Remark2
        {
            get { return _remark2; }
            set { _remark2 = value; }
        }

        /// <summary>
        /// 返回地址
        /// </summary>
        private string _merURL;
        /// <summary>
        /// Escaped before insertion, so &amp; in a query string becomes &amp;amp; inside the XML.
        /// </summary>
        public string MerURL
        {
            get { return _merURL; }
            set { _merURL = value; }
        }

        /// <summary>
        /// 商户私有变量,用于保存订单id
        /// </summary>
        private string _merVAR;
        /// <summary>
        /// Escaped into the request; when the bank posts back, ICBC_GetPost copies the form field
        /// merVAR into CallBackInfo.CupReserved.
        /// </summary>
        public string MerVAR
        {
            get { return _merVAR; }
            set { _merVAR = value; }
        }
    }
}
