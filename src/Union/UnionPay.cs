/*
 * Builds request parameter sets for a card-payment gateway SDK (UPOPSDK) and turns its responses
 * into CallBackInfo results. The UnionPay constructor copies the merchant settings in
 * UnionBaseInfo into a UPOPSrv.ConfigInf and hands it to UPOPSrv.LoadConf, so an instance must be
 * constructed before any request method is used. For payment, refund and cancel, union_LoadPayInfo
 * turns a UnionPayInfo into a string dictionary. The caller then adds a transType from
 * Union_transType and passes the dictionary to FrontPaySrv or BackPaySrv. Union_Sch builds its own
 * smaller dictionary for QuerySrv, and Union_GetPost parses a body posted back to the web app into
 * the same CallBackInfo shape.
 */
using System;
using System.Collections.Generic;
using UPOPSDK.Util;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

using UPOPSDK;

namespace PaymentLib.Union
{
    /// <summary>
    /// Codes written into the transType field: Pay by Union_PayFront and Union_PayBack, PayCancel
    /// by Union_PayCancel and Refund by Union_Refund. Union_Sch does not use them and sends
    /// UnionSchInfo.TransType instead.
    /// </summary>
    public class Union_transType
    {
        /// <summary>
        /// 消费
        /// </summary>
        public const string Pay = "01";
        /// <summary>
        ///  消费撤销
        /// </summary>
        public const string PayCancel = "31";
        /// <summary>
        /// 退款
        /// </summary>
        public const string Refund = "04";
    }

    /// <summary>
    /// Per-order input for payment, refund and cancel. union_LoadPayInfo reads the order, goods,
    /// address and IP fields. The card fields are sent only by Union_PayBack, and TimeOut only by
    /// Union_PayFront.
    /// </summary>
    public class UnionPayInfo 
    {
        private string _cardExpire;
        private string _cardCvn2;
        private string _cardNumber;
        private string _orderNumber;
        private decimal _price;
        /// <summary>
        /// Sent as orderAmount through decimal.ToString(), which keeps the value's scale. For
        /// example, 1200m goes out as "1200" but 1200.00m as "1200.00", and the decimal separator
        /// follows the current culture.
        /// </summary>
        private decimal _orderAmount;

        /// <summary>
        /// Defaults to RMB, so an order that never sets CurrencyType gets the code CuryId returns
        /// for RMB. CurrencyType.Other sends an empty orderCurrency instead.
        /// </summary>
        private CurrencyType _currencyType = CurrencyType.RMB;

        private DateTime _orderTime;
        private TimeSpan _timeOut;
        private string _frontEndUrl;
        private string _backEndUrl;
        private string _SPuri;
        private string _SPname;
        /// <summary>
        /// Sent as commodityUnitPrice via decimal.ToString(), with the same scale and culture
        /// behaviour as the order amount.
        /// </summary>
        private decimal _SPDJ;
        private int _SPSL;
        private string _ip;

        /// <summary>
        /// Copied into origQid as-is, so an unset value is stored as null in the request dictionary
        /// rather than as "".
        /// </summary>
        private string _origQid;
        /// <summary>
        /// 卡有效期
        /// </summary>
        public string CardExpire
        {
            get { return _cardExpire; }
            set { _cardExpire = value; }
        }
        /// <summary>
        /// 卡安全码
        /// </summary>
        public string CardCvn2
        {
            get { return _cardCvn2; }
            set { _cardCvn2 = value; }
        }
        public string CardNumber
        {
            get { return _cardNumber; }
            set { _cardNumber = value; }
        }
        /// <summary>
        /// 交易流水号。退货撤销时填写
        /// </summary>
        public string OrigQid
        {
            get { return _origQid; }
            set { _origQid = value; }
        }
        /// <summary>
        ///  用户操作者IP
        /// </summary>
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        /// <summary>
        /// 商品数量
        /// </summary>
        public int SPSL
        {
            get { return _SPSL; }
            set { _SPSL = value; }
        }
        /// <summary>
        ///  商品单价
        /// </summary>
        public decimal SPDJ
        {
            get { return _SPDJ; }
            set { _SPDJ = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string SPname
        {
            get { return _SPname; }
            set { _SPname = value; }
        }
        /// <summary>
        /// 商品地址
        /// </summary>
        public string SPuri
        {
            get { return _SPuri; }
            set { _SPuri = value; }
        }
        /// <summary>
        /// 后台通知交易地址
        /// </summary>
        public string BackEndUrl
        {
            get { return _backEndUrl; }
            set { _backEndUrl = value; }
        }
        /// <summary>
        /// 前台通知交易地址
        /// </summary>
        public string FrontEndUrl
        {
            get { return _frontEndUrl; }
            set { _frontEndUrl = value; }
        }
        /// <summary>
        /// Only Union_PayFront reads this, sending the whole milliseconds as transTimeout. For
        /// example, 15 minutes becomes "900000" and an unset TimeSpan becomes "0".
        /// </summary>
        public TimeSpan TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }
        /// <summary>
        /// Formatted as yyyyMMddHHmmss with no time-zone conversion, so the caller's local or UTC
        /// choice is sent unchanged.
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
            set { _orderTime = value; }
        }

        public CurrencyType CurrencyType
        {
            get { return _currencyType; }
            set { _currencyType = value; }
        }
        /// <summary>
        /// 订单金额 整数
        /// </summary>
        public decimal OrderAmount
        {
            get { return _orderAmount; }
            set { _orderAmount = value; }
        }
        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal Price
        {
            get { return _price; }
            set { _price = value; }
        }
        /// <summary>
        /// 订单号码
        /// </summary>
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }
    }


    /// <summary>
    /// 银联查询信息
    /// </summary>
    public class UnionSchInfo
    {
        /// <summary>
        /// Sent unchanged as transType by Union_Sch, and there is no default.
        /// </summary>
        private string _transType;
        /// <summary>
        ///  交易类型：01	消费。退货03、前台消费撤销31	调用支付前台撤销接口；后台消费撤销32	调用支付后台撤销接口；查询39
        /// </summary>
        public string TransType
        {
            get { return _transType; }
            set { _transType = value; }
        }

        private string _orderNumber;
        public string OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }

        /// <summary>
        /// Formatted with the same yyyyMMddHHmmss pattern that union_LoadPayInfo uses. Passing the
        /// OrderTime of the original UnionPayInfo therefore reproduces the orderTime that was sent
        /// with that order.
        /// </summary>
        private DateTime _orderTime;
        /// <summary>
        /// 原始订单的时间
        /// </summary>
        public DateTime OrderTime
        {
            get { return _orderTime; }
            set { _orderTime = value; }
        }

        /// <summary>
        /// Sent as merReserved without a null check. It is one of the names listed in
        /// conf.queryParams.
        /// </summary>
        private string _merReserved;
        /// <summary>
        /// 订单自行扩展
        /// </summary>
        public string MerReserved
        {
            get { return _merReserved; }
            set { _merReserved = value; }
        }
        
    }

    /// <summary>
    /// 基础信息
    /// </summary>
    public class UnionBaseInfo 
    {
        private string _version;
        private string _charset;
        private string _merId;
        private string _acqcode;
        private string _merCode;
        private string _mername;
        private string _frontPayURL;
        private string _backPayURL;
        private string _queryURL;
        /// <summary>
        /// Copied into conf.securityKey together with SignMethod, and read only when UnionPay is
        /// constructed.
        /// </summary>
        private string _securityKey;
        private string _signMethod;
        /// <summary>
        /// 签名方法
        /// </summary>
        public string SignMethod
        {
            get { return _signMethod; }
            set { _signMethod = value; }
        }
        /// <summary>
        /// 签名密钥
        /// </summary>
        public string SecurityKey
        {
            get { return _securityKey; }
            set { _securityKey = value; }
        }
        /// <summary>
        /// 后台查询地址
        /// </summary>
        public string QueryURL
        {
            get { return _queryURL; }
            set { _queryURL = value; }
        }
        /// <summary>
        /// 后台支付地址
        /// </summary>
        public string BackPayURL
        {
            get { return _backPayURL; }
            set { _backPayURL = value; }
        }
        /// <summary>
        /// 前台支付地址
        /// </summary>
        public string FrontPayURL
        {
            get { return _frontPayURL; }
            set { _frontPayURL = value; }
        }
        /// <summary>
        /// 商户简称
        /// </summary>
        public string Mername
        {
            get { return _mername; }
            set { _mername = value; }
        }
        /// <summary>
        /// 商户类别
        /// </summary>
        public string MerCode
        {
            get { return _merCode; }
            set { _merCode = value; }
        }
        /// <summary>
        /// 国际卡收单机构代码
        /// </summary>
        public string Acqcode
        {
            get { return _acqcode; }
            set { _acqcode = value; }
        }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string MerId
        {
            get { return _merId; }
            set { _merId = value; }
        }
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            get
            {
                // A null or empty version falls back to "1.0.0", so predef["version"] is never
                // empty.
                if (!string.IsNullOrEmpty(_version))
                    return _version;
                else
                    return "1.0.0";
            }
            set { 
                _version = value; 
            }
        }
        /// <summary>
        /// 字符编码
        /// </summary>
        public string Charset
        {
            get { return _charset; }
            set { _charset = value; }
        }
    }


    /// <summary>
    /// 银联支付
    /// </summary>
    public class UnionPay : PayBase
    {
        

        /// <summary>
        /// Read only in the constructor. Its values are copied into the SDK configuration there, so
        /// changing this object afterwards does not alter the requests made by this class.
        /// </summary>
        private UnionBaseInfo baseinfo;

        public UnionPay(UnionBaseInfo info)
        {
            baseinfo = info;

             // predef holds the merchant fields that the per-request dictionaries never set
             // themselves (version, charset, merId, acqCode, merCode, merAbbr). conf holds the
             // gateway URLs and signing settings.
             UPOPSrv.ConfigInf conf = new UPOPSrv.ConfigInf();
            StrDictSerializable predef = new StrDictSerializable();
            predef["version"] = baseinfo.Version;
            predef["charset"] = baseinfo.Charset;
            predef["merId"] = baseinfo.MerId;
            predef["acqCode"] = baseinfo.Acqcode;
            predef["merCode"] = baseinfo.MerCode;
            predef["merAbbr"] = baseinfo.Mername;

            conf.backPayURL = baseinfo.BackPayURL;
            conf.frontPayURL = baseinfo.FrontPayURL;
            conf.queryURL = baseinfo.QueryURL;
            conf.securityKey = baseinfo.SecurityKey;
            conf.signMethod = baseinfo.SignMethod;
            conf.payParamsPredef = predef;


            // These are the field names for payment requests. union_LoadPayInfo and the pay
            // methods fill only part of them; commodityDiscount, transferFee, customerName,
            // defaultPayType and defaultBankNumber are never set in this file.
            conf.payParams = new String[] { "version", "charset", "transType", "origQid", "merId", "merAbbr", "acqCode", "merCode", "commodityUrl", 
                "commodityName", "commodityUnitPrice", "commodityQuantity", "commodityDiscount", "transferFee", "orderNumber", "orderAmount", 
                "orderCurrency", "orderTime", "customerIp", "customerName", "defaultPayType", "defaultBankNumber", "transTimeout", 
                "frontEndUrl", "backEndUrl", "merReserved" };
            // union_LoadPayInfo turns null into "" for orderNumber, customerIp, frontEndUrl and
            // backEndUrl. A missing value therefore reaches these required names as an empty
            // string, not as null.
            conf.payParamsNotEmpty = new String[] { "version", "charset", "transType", "merId", "merAbbr", "orderNumber", "orderAmount", "orderCurrency", 
                        "orderTime", "customerIp", "frontEndUrl", "backEndUrl"};
            // Besides the predef keys version, charset and merId, these are exactly the four keys
            // Union_Sch puts into its dictionary.
            conf.queryParams = new String[] { "version", "charset", "transType", "merId", "orderNumber", "orderTime", "merReserved" };
            // Union_PayBack adds cardNumber, cardCvn2 and cardExpire to its request. Those names
            // appear in this list rather than in payParams.
            conf.merReservedParams = new String[] { "cardNumber", "pan", // 磁道数据（银行卡号、有效期、CVN）
                    "cardPasswd", "password", // 卡片密码
                    "credentialType", "idType", // 证件类型
                    "cardCvn2", "cvn",
                    "cardExpire", "expire", "credentialNumber", "idNo", "credentialName", "name", // 持卡人证件证件号码，姓名
                    "phoneNumber", "mobile", // 手机号
                    "merAbstract", "orderTimeoutDate",//订单失效时间
                    "origOrderNumber","origOrderTime"   //原始订单信息
            };
            // The configuration is passed through a static call on UPOPSrv. The FrontPaySrv,
            // BackPaySrv and QuerySrv objects created later receive only the per-request
            // dictionary.
            UPOPSrv.LoadConf(conf);
        }

        /// <summary>
        /// Returns the HTML from FrontPaySrv.CreateHtml for the caller to send to the browser. No
        /// gateway response is read here, so the payment outcome has to be obtained through
        /// Union_GetPost or Union_Sch.
        /// </summary>
        public string Union_PayFront(UnionPayInfo info)
        {
            Dictionary<string, string> oriParams = union_LoadPayInfo(info);

            oriParams["transType"] = Union_transType.Pay;
            oriParams["transTimeout"] = ((int)info.TimeOut.TotalMilliseconds).ToString();


            UPOPSDK.FrontPaySrv payrv = new FrontPaySrv(oriParams);
            return payrv.CreateHtml();

        }

        /// <summary>
        /// Server-to-server consume that sends the card number, CVN2 and expiry on top of the
        /// common pay fields. ResponseCode "00" gives Success, and any other code gives Error with
        /// the gateway's code and message in Msg.
        /// </summary>
        public CallBackInfo Union_PayBack(UnionPayInfo info)
        {
            Dictionary<string, string> oriParams = union_LoadPayInfo(info);
            oriParams["transType"] = Union_transType.Pay;
            oriParams["cardNumber"] = info.CardNumber;
            oriParams["cardCvn2"] = info.CardCvn2;
            oriParams["cardExpire"] = info.CardExpire;


           UPOPSDK.BackPaySrv payrv = new BackPaySrv(oriParams);
            // No exception is caught in this method, so a thrown timeout or transport error
            // reaches the caller.
            UPOPSDK.SrvResponse resp = payrv.Request(); //超时抛异常
            CallBackInfo callInfo = new CallBackInfo();
            string status = resp.ResponseCode; //00 表示请求成功，其它表示失败


            callInfo.Type = SuccessType.Success;
            // cupReserved and qid are read before the status check, so they are filled on failures
            // too. Fields is indexed directly, so a response missing either key throws
            // KeyNotFoundException.
            callInfo.CupReserved = resp.Fields["cupReserved"];
            callInfo.Qid = resp.Fields["qid"];
            if (status == "00")
            {

                callInfo.Type = SuccessType.Success;

            }
            else
            {
                // respMsg is optional and checked with HasField, while respCode is read
                // unconditionally. If respMsg is missing, Msg ends right after the colon.
                String msg = resp.HasField("respMsg") ? resp.Fields["respMsg"] : "";
                callInfo.Msg = string.Format("银联: [{0}] : {1} ", resp.Fields["respCode"], msg);
                callInfo.Type = SuccessType.Error;
            }
            return callInfo;
        }

        /// <summary>
        /// 退款 应该返回成功
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Union_Refund(UnionPayInfo info)
        {
            // Same pay fields with transType Refund. The original transaction is identified
            // through OrigQid, which union_LoadPayInfo carries as origQid.
            Dictionary<string, string> oriParams = union_LoadPayInfo(info);
            oriParams["transType"] = Union_transType.Refund;

            UPOPSDK.BackPaySrv payrv = new BackPaySrv(oriParams);
            UPOPSDK.SrvResponse resp = payrv.Request();
            CallBackInfo callInfo = new CallBackInfo();
            string status = resp.ResponseCode; //00 表示请求成功，其它表示失败
            callInfo.Type = SuccessType.Success;
            callInfo.CupReserved = resp.Fields["cupReserved"];
            callInfo.Qid = resp.Fields["qid"];
            callInfo.OrderNumber = resp.Fields["orderNumber"];
            if (status == "00")
            {
                callInfo.Type = SuccessType.Success;
                // respTime must be exactly 14 digits in yyyyMMddHHmmss or ParseExact throws
                // FormatException. The parsed value has DateTimeKind.Unspecified.
                callInfo.RespTime = DateTime.ParseExact(resp.Fields["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                // Convert.ToInt32 accepts only a whole-number string such as "1200"; "12.00" or an
                // empty string throws FormatException.
                callInfo.OrderAmount = Convert.ToInt32(resp.Fields["orderAmount"]);
                // Only "156" maps to RMB. Every other code, including an empty one, is reported as
                // USD.
                callInfo.OrderCurrency = resp.Fields["orderCurrency"] == "156" ? CurrencyType.RMB : CurrencyType.USD;

            }
            else
            {
                String msg = resp.HasField("respMsg") ? resp.Fields["respMsg"] : "";
                callInfo.Msg = string.Format("银联: [{0}] : {1} ", resp.Fields["respCode"], msg);
                callInfo.Type = SuccessType.Error;
            }
            return callInfo;
        }

        /// <summary>
        ///  消费撤销 返回成功
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Union_PayCancel(UnionPayInfo info)
        {
            // Cancels a consume with transType PayCancel. Unlike Union_Refund and Union_PayBack,
            // the cupReserved, qid and orderNumber fields are filled only when ResponseCode is
            // "00", so an error result carries just Msg and Type.
            Dictionary<string, string> oriParams = union_LoadPayInfo(info);

            oriParams["transType"] = Union_transType.PayCancel;
            UPOPSDK.BackPaySrv payrv = new BackPaySrv(oriParams);
            UPOPSDK.SrvResponse resp = payrv.Request();
            CallBackInfo callInfo = new CallBackInfo();
            string status = resp.ResponseCode; //00 表示请求成功，其它表示失败
            if (status == "00")
            {
                callInfo.Type = SuccessType.Success;
                callInfo.CupReserved = resp.Fields["cupReserved"];
                callInfo.Qid = resp.Fields["qid"];
                callInfo.RespTime = DateTime.ParseExact(resp.Fields["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                callInfo.OrderAmount = Convert.ToInt32(resp.Fields["orderAmount"]);
                callInfo.OrderCurrency = resp.Fields["orderCurrency"] == "156" ? CurrencyType.RMB : CurrencyType.USD;
                callInfo.OrderNumber = resp.Fields["orderNumber"];

            }
            else
            {
                String msg = resp.HasField("respMsg") ? resp.Fields["respMsg"] : "";
                callInfo.Msg = string.Format("银联: [{0}] : {1} ", resp.Fields["respCode"], msg);
                callInfo.Type = SuccessType.Error;
            }
            return callInfo;
        }

        /// <summary>
        /// 查询
        /// 如果查询失败 返回内容中没有任何时间
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Union_Sch(UnionSchInfo info)
        {
            // Built directly rather than through union_LoadPayInfo. It holds only the four
            // per-request keys listed in conf.queryParams.
            Dictionary<string, string> oriParams = new Dictionary<string, string>();
            oriParams["orderNumber"] = info.OrderNumber;
            oriParams["transType"] = info.TransType;
            oriParams["orderTime"] = info.OrderTime.ToString("yyyyMMddHHmmss");
            oriParams["merReserved"] = info.MerReserved;

            UPOPSDK.QuerySrv srv = new QuerySrv(oriParams);
            UPOPSDK.SrvResponse resp = srv.Request(); //超时抛异常


            CallBackInfo callInfo = new CallBackInfo();
            // 00 表示请求成功，其它表示失败 与订单支付状态意义不同

            string state = resp.Fields["queryResult"];
            // Type is overwritten by every branch below. The outcome comes from queryResult, not
            // from ResponseCode. queryResult, cupReserved and qid must all be present in the
            // response or the indexer throws.
            callInfo.Type = SuccessType.Success;
            callInfo.CupReserved = resp.Fields["cupReserved"];
            callInfo.Qid = resp.Fields["qid"];
            callInfo.OrderNumber = info.OrderNumber;
            if (state == "0") //查询成功
            {
                callInfo.Type = SuccessType.Success;
                // The amount is parsed out of the cupReserved text by getje, not taken from an
                // orderAmount field. When getje finds no single match, OrderAmount is 0.
                callInfo.OrderAmount = getje(resp.Fields["cupReserved"]);
                callInfo.RespTime = DateTime.ParseExact(resp.Fields["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);

            }
            else if (state == "1")//交易失败
            {
                callInfo.Type = SuccessType.Fail;
            }
            else if (state == "2")//交易等待。这种情况1小时后该通知为交易失败
            {
                callInfo.Type = SuccessType.Wait;
            }
            else if (state == "3")//查询结果不存在
            {
                callInfo.Type = SuccessType.NotFound;
            }
            else
            {
                // Reached for any queryResult other than "0" to "3". respCode must then exist in
                // Fields.
                String msg = resp.HasField("respMsg") ? resp.Fields["respMsg"] : "";
                callInfo.Msg = string.Format("银联: [{0}] : {1} ", resp.Fields["respCode"], msg);
                callInfo.Type = SuccessType.Error;
            }

            return callInfo;
        }
        /// <summary>
        /// Extracts the amount from text shaped like key=value&amp;key=value: the regex takes the
        /// digits and dots that follow "orderAmount=" and are followed by "&amp;". For example,
        /// "{orderAmount=1200&amp;orderCurrency=156}" returns 1200. It returns 0 when nothing
        /// matches, when there are two or more matches, or when the amount is the last pair with no
        /// "&amp;" after it. A match such as "12.00" makes Convert.ToInt32 throw, and a null str
        /// throws in Regex.Matches.
        /// </summary>
        private int getje(string str)
        {
            String reg = @"(?<=orderAmount=)[\d\.]+(?=&)";
            MatchCollection mc = Regex.Matches(str, reg);
            if (mc != null && mc.Count == 1)
            {
                return Convert.ToInt32(mc[0].Value);
            }
            return 0;
        }

        /// <summary>
        /// 获取银联返回状态
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo Union_GetPost(System.Web.HttpContext context)
        {

            // Reads the whole request body with BaseEncoding and URL-unescapes it once.
            // SrvResponse then splits it into Fields. Uri.UnescapeDataString decodes %XX sequences
            // but leaves '+' as '+'.
            Stream instream = context.Request.InputStream;
            StreamReader sr = new StreamReader(instream, BaseEncoding);
            String resp = sr.ReadToEnd();
            resp = Uri.UnescapeDataString(resp);
            UPOPSDK.SrvResponse resp1 = new SrvResponse(resp);
            CallBackInfo cb = new CallBackInfo();

            // Every key read below must be present or the indexer throws. Unlike the request
            // methods, respMsg is not guarded with HasField here.
            Dictionary<string, string> data = resp1.Fields;
            cb.Msg = data["respMsg"] ;
            cb.OrderAmount = Convert.ToInt32(data["orderAmount"]);
            cb.OrderCurrency = data["orderCurrency"] == "156" ? CurrencyType.RMB : CurrencyType.USD;
            cb.OrderNumber = data["orderNumber"];

            cb.Qid = data["qid"];
            cb.RespTime = DateTime.ParseExact(data["respTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
            // A ResponseCode other than "00" gives Fail here, while the request methods use Error
            // for the same case.
            cb.Type = resp1.ResponseCode == "00" ? SuccessType.Success : SuccessType.Fail;

            return cb;
        }

        ///<summary>
        ///正常支付
        ///</summary>
        private Dictionary<string, string> union_LoadPayInfo(UnionPayInfo info)
        {
            // Shared by Union_PayFront, Union_PayBack, Union_Refund and Union_PayCancel, which add
            // transType and any extra keys afterwards. Null strings become "", except origQid.
            Dictionary<string, string> oriParams = new Dictionary<string, string>();
            oriParams["origQid"] = info.OrigQid;

            oriParams["commodityUrl"] = info.SPuri == null ? "" : info.SPuri;
            oriParams["commodityName"] = info.SPname == null ? "" : info.SPname;
            oriParams["commodityUnitPrice"] = info.SPDJ.ToString();

            oriParams["commodityQuantity"] = info.SPSL.ToString();
            oriParams["orderNumber"] = info.OrderNumber == null ? "" : info.OrderNumber;

            oriParams["orderAmount"] = info.OrderAmount.ToString();
            // CuryId is not declared in this file, and CurrencyType.Other bypasses it to send an
            // empty value.
            oriParams["orderCurrency"] = info.CurrencyType == CurrencyType.Other ? "" : CuryId(info.CurrencyType);

            oriParams["orderTime"] = info.OrderTime.ToString("yyyyMMddHHmmss");
            //用户自定义
            oriParams["customerIp"] = info.Ip == null ? "" : info.Ip;

            oriParams["frontEndUrl"] = info.FrontEndUrl == null ? "" : info.FrontEndUrl;
            oriParams["backEndUrl"] = info.BackEndUrl == null ? "" : info.BackEndUrl;

            return oriParams;

        }


    }
}
