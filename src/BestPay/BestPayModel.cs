/*
 * Plain data holders for BestPay requests: order-creation parameters, a risk-control description,
 * payment parameters and order-query parameters. Every member is a string backed by a private
 * field with a pass-through getter and setter, so nothing here validates, formats or defaults a
 * value. Amounts, times and codes must already be in the text form the receiver expects when they
 * are set. The four classes share no state and call nothing; a caller fills one instance per
 * request and reads the properties back when building the outgoing message.
 */
namespace PaymentLib.BestPay.Model
{
    /// <summary>
    /// 创建订单参数
    /// </summary>
    public class CreateOrderParamInfo
    {
        /// <summary>
        /// Backing fields start as null. A property that is never set reads back as null rather
        /// than an empty string, so any code that joins or signs these values must handle null
        /// itself.
        /// </summary>
        private string _ORDERSEQ;
        private string _ORDERREQTRANSEQ;
        /// <summary>
        /// Held as text in fen, with no decimal point: 12.34 yuan is stored as "1234". Nothing here
        /// converts the value or checks that it is numeric.
        /// </summary>
        private string _ORDERAMT;
        /// <summary>
        /// Expected as fourteen digits. The DateTime format string "yyyyMMddHHmmss" produces that
        /// shape; formatting the value is left to the caller.
        /// </summary>
        private string _ORDERREQTIME;
        private string _PRODUCTDESC;
        private string _SUBMERCHANTID;
        private string _TRANSCODE;
        private string _ORDERCCY;
        private string _SERVICECODE;
        private string _PRODUCTID;
        private string _LOGINNO;
        private string _PROVINCECODE;
        private string _CITYCODE;
        private string _DIVDETAILS;
        private string _ENCODETYPE;
        private string _SESSIONKEY;
        private string _ENCODE;
        private string _ATTACH;
        private string _REQUESTSYSTEM;
        /// <summary>
        /// Typed as string, although a RISKCONTROLINFO class of the same name exists in this
        /// namespace. An instance of that class cannot be assigned here; the caller has to render
        /// it to text first.
        /// </summary>
        private string _RISKCONTROLINFO;
        private string _MCHNT_BR_CODE;
        /// <summary>
        /// 订单号
        /// </summary>
        public string ORDERSEQ
        {
            get { return _ORDERSEQ; }
            set { _ORDERSEQ = value; }
        }
        /// <summary>
        /// 订单请求流水号
        /// </summary>
        public string ORDERREQTRANSEQ
        {
            get { return _ORDERREQTRANSEQ; }
            set { _ORDERREQTRANSEQ = value; }
        }
        /// <summary>
        /// 订单金额(分)
        /// </summary>
        public string ORDERAMT
        {
            get { return _ORDERAMT; }
            set { _ORDERAMT = value; }
        }
        /// <summary>
        /// 订单请求时间 yyyyMMddHHmmss
        /// </summary>
        public string ORDERREQTIME
        {
            get { return _ORDERREQTIME; }
            set { _ORDERREQTIME = value; }
        }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string PRODUCTDESC
        {
            get { return _PRODUCTDESC; }
            set { _PRODUCTDESC = value; }
        }
        /// <summary>
        /// 子商户号
        /// </summary>
        public string SUBMERCHANTID
        {
            get { return _SUBMERCHANTID; }
            set { _SUBMERCHANTID = value; }
        }
        /// <summary>
        /// 交易代码
        /// </summary>
        public string TRANSCODE
        {
            get { return _TRANSCODE; }
            set { _TRANSCODE = value; }
        }
        /// <summary>
        /// 币种
        /// </summary>
        public string ORDERCCY
        {
            get { return _ORDERCCY; }
            set { _ORDERCCY = value; }
        }
        /// <summary>
        /// 业务类型
        /// </summary>
        public string SERVICECODE
        {
            get { return _SERVICECODE; }
            set { _SERVICECODE = value; }
        }
        /// <summary>
        /// 产品代码
        /// </summary>
        public string PRODUCTID
        {
            get { return _PRODUCTID; }
            set { _PRODUCTID = value; }
        }
        /// <summary>
        /// 登录号
        /// </summary>
        public string LOGINNO
        {
            get { return _LOGINNO; }
            set { _LOGINNO = value; }
        }
        /// <summary>
        /// 省份代码
        /// </summary>
        public string PROVINCECODE
        {
            get { return _PROVINCECODE; }
            set { _PROVINCECODE = value; }
        }
        /// <summary>
        /// 城市代码
        /// </summary>
        public string CITYCODE
        {
            get { return _CITYCODE; }
            set { _CITYCODE = value; }
        }
        /// <summary>
        /// 分账明细
        /// </summary>
        public string DIVDETAILS
        {
            get { return _DIVDETAILS; }
            set { _DIVDETAILS = value; }
        }
        /// <summary>
        /// 加密方式
        /// </summary>
        public string ENCODETYPE
        {
            get { return _ENCODETYPE; }
            set { _ENCODETYPE = value; }
        }
        /// <summary>
        /// 会话密钥
        /// </summary>
        public string SESSIONKEY
        {
            get { return _SESSIONKEY; }
            set { _SESSIONKEY = value; }
        }
        /// <summary>
        /// 加密串
        /// </summary>
        public string ENCODE
        {
            get { return _ENCODE; }
            set { _ENCODE = value; }
        }
        /// <summary>
        /// 附加信息
        /// </summary>
        public string ATTACH
        {
            get { return _ATTACH; }
            set { _ATTACH = value; }
        }
        /// <summary>
        /// 请求系统
        /// </summary>
        public string REQUESTSYSTEM
        {
            get { return _REQUESTSYSTEM; }
            set { _REQUESTSYSTEM = value; }
        }
        /// <summary>
        /// 风控信息
        /// </summary>
        public string RISKCONTROLINFO
        {
            get { return _RISKCONTROLINFO; }
            set { _RISKCONTROLINFO = value; }
        }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string MCHNT_BR_CODE
        {
            get { return _MCHNT_BR_CODE; }
            set { _MCHNT_BR_CODE = value; }
        }
    }
    /// <summary>
    /// 风控信息
    /// </summary>
    public class RISKCONTROLINFO
    {
        /// <summary>
        /// Member names here are lower case, unlike the upper-case members of the request classes.
        /// Renaming one, including boby, changes the public property name that callers bind to.
        /// </summary>
        private string _service_identify;
        private string _subject;
        private string _product_type;
        private string _boby;
        /// <summary>
        /// The count is kept as text, so a non-numeric value is accepted without error.
        /// </summary>
        private string _goods_count;
        private string _show_url;
        private string _comm_type;
        private string _comm_name;
        private string _shipping_way;
        /// <summary>
        /// 业务标识
        /// </summary>
        public string service_identify
        {
            get { return _service_identify; }
            set { _service_identify = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string product_type
        {
            get { return _product_type; }
            set { _product_type = value; }
        }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string boby
        {
            get { return _boby; }
            set { _boby = value; }
        }
        /// <summary>
        /// 商品数量
        /// </summary>
        public string goods_count
        {
            get { return _goods_count; }
            set { _goods_count = value; }
        }
        /// <summary>
        /// 商品地址
        /// </summary>
        public string show_url
        {
            get { return _show_url; }
            set { _show_url = value; }
        }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string comm_type
        {
            get { return _comm_type; }
            set { _comm_type = value; }
        }
        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string comm_name
        {
            get { return _comm_name; }
            set { _comm_name = value; }
        }
        /// <summary>
        /// 配送方式
        /// </summary>
        public string shipping_way
        {
            get { return _shipping_way; }
            set { _shipping_way = value; }
        }
    }
    /// <summary>
    /// 支付参数
    /// </summary>
    public class PayOrderParamInfo
    {
        /// <summary>
        /// Several members repeat names from CreateOrderParamInfo, such as ORDERSEQ,
        /// ORDERREQTRANSEQ, PRODUCTDESC, SUBMERCHANTID, ATTACH, DIVDETAILS, CITYCODE, PROVINCECODE
        /// and PRODUCTID. The two classes share no storage, so a value set on one is not seen by
        /// the other.
        /// </summary>
        private string _ORDERREQTRANSEQ;
        private string _ORDERSEQ;
        private string _ORDERTIME;
        /// <summary>
        /// Uses the same fourteen-digit shape as ORDERTIME. Nothing here checks that the validity
        /// time falls after the order time.
        /// </summary>
        private string _ORDERVALIDITYTIME;
        private string _PRODUCTDESC;
        private string _SUBJECT;
        /// <summary>
        /// This amount is in yuan, while CreateOrderParamInfo.ORDERAMT is in fen. An order of 12.34
        /// yuan is "12.34" here and "1234" there, so copying one field into the other unchanged is
        /// off by a factor of 100.
        /// </summary>
        private string _ORDERAMOUNT;
        /// <summary>
        /// Also in yuan, like ORDERAMOUNT, and likewise not checked against it.
        /// </summary>
        private string _PRODUCTAMOUNT;
        private string _USERIP;
        private string _SERVICE;
        private string _ATTACHAMOUNT;
        private string _SIGNTYPE;
        private string _USERLANGUAGE;
        private string _CURTYPE;
        private string _PRODUCTID;
        private string _BUSITYPE;
        /// <summary>
        /// A yes/no setting held as free text. This class applies no boolean parsing and no
        /// allowed-value check.
        /// </summary>
        private string _SWTICHACC;
        private string _ACCOUNTID;
        private string _CUSTOMERID;
        private string _SUBMERCHANTID;
        private string _WAPCHANNEL;
        private string _REMARK;
        private string _ATTACH;
        private string _DIVDETAILS;
        private string _CITYCODE;
        private string _PROVINCECODE;
        /// <summary>
        /// These three key-related members are lower case, unlike the rest of this class, and are
        /// plain strings like the others.
        /// </summary>
        private string _tid;
        private string _key_index;
        private string _key_tid;
        /// <summary>
        /// 订单请求流水号
        /// </summary>
        public string ORDERREQTRANSEQ
        {
            get { return _ORDERREQTRANSEQ; }
            set { _ORDERREQTRANSEQ = value; }
        }
        /// <summary>
        /// 订单号
        /// </summary>
        public string ORDERSEQ
        {
            get { return _ORDERSEQ; }
            set { _ORDERSEQ = value; }
        }
        /// <summary>
        /// 订单时间 yyyyMMddHHmmss
        /// </summary>
        public string ORDERTIME
        {
            get { return _ORDERTIME; }
            set { _ORDERTIME = value; }
        }
        /// <summary>
        /// 订单有效期 yyyyMMddHHmmss
        /// </summary>
        public string ORDERVALIDITYTIME
        {
            get { return _ORDERVALIDITYTIME; }
            set { _ORDERVALIDITYTIME = value; }
        }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string PRODUCTDESC
        {
            get { return _PRODUCTDESC; }
            set { _PRODUCTDESC = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string SUBJECT
        {
            get { return _SUBJECT; }
            set { _SUBJECT = value; }
        }
        /// <summary>
        /// 订单金额(元)
        /// </summary>
        public string ORDERAMOUNT
        {
            get { return _ORDERAMOUNT; }
            set { _ORDERAMOUNT = value; }
        }
        /// <summary>
        /// 产品金额(元)
        /// </summary>
        public string PRODUCTAMOUNT
        {
            get { return _PRODUCTAMOUNT; }
            set { _PRODUCTAMOUNT = value; }
        }
        /// <summary>
        /// 用户IP
        /// </summary>
        public string USERIP
        {
            get { return _USERIP; }
            set { _USERIP = value; }
        }
        /// <summary>
        /// 接口名称
        /// </summary>
        public string SERVICE
        {
            get { return _SERVICE; }
            set { _SERVICE = value; }
        }
        /// <summary>
        /// 附加金额
        /// </summary>
        public string ATTACHAMOUNT
        {
            get { return _ATTACHAMOUNT; }
            set { _ATTACHAMOUNT = value; }
        }
        /// <summary>
        /// 签名方式
        /// </summary>
        public string SIGNTYPE
        {
            get { return _SIGNTYPE; }
            set { _SIGNTYPE = value; }
        }
        /// <summary>
        /// 语言
        /// </summary>
        public string USERLANGUAGE
        {
            get { return _USERLANGUAGE; }
            set { _USERLANGUAGE = value; }
        }
        /// <summary>
        /// 币种
        /// </summary>
        public string CURTYPE
        {
            get { return _CURTYPE; }
            set { _CURTYPE = value; }
        }
        /// <summary>
        /// 产品代码
        /// </summary>
        public string PRODUCTID
        {
            get { return _PRODUCTID; }
            set { _PRODUCTID = value; }
        }
        /// <summary>
        /// 业务类型
        /// </summary>
        public string BUSITYPE
        {
            get { return _BUSITYPE; }
            set { _BUSITYPE = value; }
        }
        /// <summary>
        /// 是否可切换账号
        /// </summary>
        public string SWTICHACC
        {
            get { return _SWTICHACC; }
            set { _SWTICHACC = value; }
        }
        /// <summary>
        /// 账号
        /// </summary>
        public string ACCOUNTID
        {
            get { return _ACCOUNTID; }
            set { _ACCOUNTID = value; }
        }
        /// <summary>
        /// 用户号
        /// </summary>
        public string CUSTOMERID
        {
            get { return _CUSTOMERID; }
            set { _CUSTOMERID = value; }
        }
        /// <summary>
        /// 子商户号
        /// </summary>
        public string SUBMERCHANTID
        {
            get { return _SUBMERCHANTID; }
            set { _SUBMERCHANTID = value; }
        }
        /// <summary>
        /// WAP渠道
        /// </summary>
        public string WAPCHANNEL
        {
            get { return _WAPCHANNEL; }
            set { _WAPCHANNEL = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string REMARK
        {
            get { return _REMARK; }
            set { _REMARK = value; }
        }
        /// <summary>
        /// 附加信息
        /// </summary>
        public string ATTACH
        {
            get { return _ATTACH; }
            set { _ATTACH = value; }
        }
        /// <summary>
        /// 分账明细
        /// </summary>
        public string DIVDETAILS
        {
            get { return _DIVDETAILS; }
            set { _DIVDETAILS = value; }
        }
        /// <summary>
        /// 城市代码
        /// </summary>
        public string CITYCODE
        {
            get { return _CITYCODE; }
            set { _CITYCODE = value; }
        }
        /// <summary>
        /// 省份代码
        /// </summary>
        public string PROVINCECODE
        {
            get { return _PROVINCECODE; }
            set { _PROVINCECODE = value; }
        }
        /// <summary>
        /// 终端号
        /// </summary>
        public string tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// 密钥索引
        /// </summary>
        public string key_index
        {
            get { return _key_index; }
            set { _key_index = value; }
        }
        /// <summary>
        /// 密钥终端号
        /// </summary>
        public string key_tid
        {
            get { return _key_tid; }
            set { _key_tid = value; }
        }
    }
    /// <summary>
    /// 订单查询参数
    /// </summary>
    public class SearchOrderPayParamInfo
    {
        /// <summary>
        /// Unlike the other classes, query parameters use camel-case names.
        /// </summary>
        private string _orderNo;
        /// <summary>
        /// Holds the same kind of request serial number as ORDERREQTRANSEQ in the request classes,
        /// while orderNo corresponds to ORDERSEQ.
        /// </summary>
        private string _orderReqNo;
        /// <summary>
        /// Only the day, in eight digits (yyyyMMdd), not the fourteen-digit time used for creation
        /// and payment.
        /// </summary>
        private string _orderDate;
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo
        {
            get { return _orderNo; }
            set { _orderNo = value; }
        }
        /// <summary>
        /// 订单请求流水号
        /// </summary>
        public string orderReqNo
        {
            get { return _orderReqNo; }
            set { _orderReqNo = value; }
        }
        /// <summary>
        /// 订单日期 yyyyMMdd
        /// </summary>
        public string orderDate
        {
            get { return _orderDate; }
            set { _orderDate = value; }
        }
    }
}
