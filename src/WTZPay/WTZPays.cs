/*
 * Builds signed request fields for a certificate-signed payment gateway and maps its replies into
 * CallBackInfo. WTZPays keeps a WTZBaseInfo with the merchant settings, certificate paths and
 * URLs, while WTZPayInfo and WTZSchInfo carry per-transaction values. WTZPay fills a dictionary,
 * signs it with the signing certificate and returns an auto-submitting HTML form aimed at
 * FrontTransUrl. WTZSch signs a query, posts it to SingleQueryUrl and checks the reply's signature
 * before reading it. WTZPay_GetPost reads a posted form and checks its signature the same way.
 */
using PaymentLib;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web;

namespace PaymentLib.WTZPay
{
    /// <summary>
    /// Values for WTZPayInfo.TxnType and WTZSchInfo.TxnType. WTZPays sends whatever the caller sets
    /// and never reads these constants itself.
    /// </summary>
    public class WTZ_txnType
    {
        /// <summary>
        /// 消费
        /// </summary>
        public const string Consume = "01";
        /// <summary>
        /// 退款
        /// </summary>
        public const string Refund = "04";
        /// <summary>
        /// 查询
        /// </summary>
        public const string Query = "00";
    }

    /// <summary>
    /// Consume and Query hold the same code, so either constant produces the same bizType.
    /// </summary>
    public class WTZ_bizType
    {
        /// <summary>
        /// 消费
        /// </summary>
        public const string Consume = "000301";
        /// <summary>
        /// 查询
        /// </summary>
        public const string Query = "000301";
    }

    /// <summary>
    /// 渠道类型
    /// </summary>
    public class WTZ_ChannelType
    {
        /// <summary>
        /// PC
        /// </summary>
        public const string Web = "07";
        /// <summary>
        /// 手机
        /// </summary>
        public const string Mobile = "08";
    }

    /// <summary>
    /// 基本信息
    /// </summary>
    public class WTZBaseInfo
    {
        /// <summary>
        /// Sent unchanged as version. Unlike UnionBaseInfo there is no default, so an unset value
        /// is stored as null in the request dictionary.
        /// </summary>
        private string _version;
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        private string _encoding;
        private string _merId;

        /// <summary>
        /// WTZPay posts its form to FrontTransUrl, not to this value.
        /// </summary>
        private string _frontUrl;
        /// <summary>
        /// 前台请求地址
        /// </summary>
        public string FrontUrl
        {
            get { return _frontUrl; }
            set { _frontUrl = value; }
        }

        /// <summary>
        /// The signing certificate path and password are passed together to CertUtil.GetSignCertId
        /// for certId, and to B2BUtil.Sign in both request methods.
        /// </summary>
        private string _signCertPath;
        private string _signCertPwd;
        /// <summary>
        /// Used with RootCert and MiddleCert by B2BUtil.Validate to check both query replies and
        /// posted notifications.
        /// </summary>
        private string _validateCertDir;

        /// <summary>
        /// Path of the encryption certificate. WTZUtil caches the first certificate it loads, so a
        /// later WTZBaseInfo with a different path still receives the first certificate's id.
        /// </summary>
        private string _encryptCert;
        private string _middleCert;
        private string _rootCert;
        /// <summary>
        /// WTZSch creates an HttpClient for this URL on every call.
        /// </summary>
        private string _singleQueryUrl;

        /// <summary>
        /// When non-empty, this overrides WTZPayInfo.ChannelType in WTZPay.
        /// </summary>
        private string _channelType;

        private string _frontTransUrl;
        /// <summary>
        /// Sent as backUrl on every WTZPay request.
        /// </summary>
        private string _backUrl;
        private string _backTransUrl;
        /// <summary>
        /// 前台请求地址
        /// </summary>
        public string FrontTransUrl
        {
            get { return _frontTransUrl; }
            set { _frontTransUrl = value; }
        }
        /// <summary>
        /// 参数编码
        /// </summary>
        public string Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }
        /// <summary>
        /// 渠道类型
        /// </summary>
        public string ChannelType
        {
            get { return _channelType; }
            set { _channelType = value; }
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
        /// 后台请求地址
        /// </summary>
        public string BackUrl
        {
            get { return _backUrl; }
            set { _backUrl = value; }
        }
        /// <summary>
        /// 签名证书
        /// </summary>
        public string SignCertPath
        {
            get { return _signCertPath; }
            set { _signCertPath = value; }
        }
        /// <summary>
        /// 签名证书密码
        /// </summary>
        public string SignCertPwd
        {
            get { return _signCertPwd; }
            set { _signCertPwd = value; }
        }
        /// <summary>
        /// 验签证书路径
        /// </summary>
        public string ValidateCertDir
        {
            get { return _validateCertDir; }
            set { _validateCertDir = value; }
        }
        /// <summary>
        /// 加密证书
        /// </summary>
        public string EncryptCert
        {
            get { return _encryptCert; }
            set { _encryptCert = value; }
        }
        /// <summary>
        /// 中级证书
        /// </summary>
        public string MiddleCert
        {
            get { return _middleCert; }
            set { _middleCert = value; }
        }
        /// <summary>
        /// 根级证书
        /// </summary>
        public string RootCert
        {
            get { return _rootCert; }
            set { _rootCert = value; }
        }
        /// <summary>
        /// 查询URL
        /// </summary>
        public string SingleQueryUrl
        {
            get { return _singleQueryUrl; }
            set { _singleQueryUrl = value; }
        }

        /// <summary>
        /// 后台请求地址
        /// </summary>
        public string BackTransUrl
        {
            get { return _backTransUrl; }
            set { _backTransUrl = value; }
        }
         
    }

    /// <summary>
    /// 支付信息
    /// </summary>
    public class WTZPayInfo
    {
        /// <summary>
        /// Defaults to RMB. CuryId is called for every value, with no separate case for
        /// CurrencyType.Other.
        /// </summary>
        private CurrencyType _currencyCode = CurrencyType.RMB;

        private string _bizType;
        /// <summary>
        /// 业务类型
        /// </summary>
        public string BizType
        {
            get { return _bizType; }
            set { _bizType = value; }
        }

        private DateTime _txnTime;
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TxnTime
        {
            get { return _txnTime; }
            set { _txnTime = value; }
        }

        private string _backUrl;
        /// <summary>
        /// 交易币种
        /// </summary>
        public CurrencyType CurrencyCode
        {
            get { return _currencyCode; }
            set { _currencyCode = value; }
        }

        /// <summary>
        /// Kept as a string and sent exactly as given, so its format is the caller's choice. For
        /// example, "1200" stays "1200".
        /// </summary>
        private string _txnAmt;
        /// <summary>
        /// 交易金额
        /// </summary>
        public string TxnAmt
        {
            get { return _txnAmt; }
            set { _txnAmt = value; }
        }
        private string _txnType;
        /// <summary>
        /// 交易类型
        /// </summary>
        public string TxnType
        {
            get { return _txnType; }
            set { _txnType = value; }
        }
        private string _txnSubType;
        /// <summary>
        /// 交易子类型
        /// </summary>
        public string TxnSubType
        {
            get { return _txnSubType; }
            set { _txnSubType = value; }
        }
        /// <summary>
        /// Must be set, because WTZPay calls ToString on it and that throws NullReferenceException
        /// on null.
        /// </summary>
        private string _accessType;
        /// <summary>
        /// 接入类型
        /// </summary>
        public string AccessType
        {
            get { return _accessType; }
            set { _accessType = value; }
        }

        /// <summary>
        /// Copied into data["signature"] before B2BUtil.Sign is called on the same dictionary.
        /// </summary>
        private string _signature;
        /// <summary>
        /// 签名
        /// </summary>
        public string Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }
        private string _signMethod;
        /// <summary>
        /// 签名方法
        /// </summary>
        public string SignMethod
        {
            get { return _signMethod; }
            set { _signMethod = value; }
        }

        private string _channelType;
        /// <summary>
        /// 渠道类型
        /// </summary>
        public string ChannelType
        {
            get { return _channelType; }
            set { _channelType = value; }
        }
        private string _merId;
        /// <summary>
        /// 商户ID
        /// </summary>
        public string MerId
        {
            get { return _merId; }
            set { _merId = value; }
        }
        private string _orderId;
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }

        /// <summary>
        /// Sent only when non-empty. A returned reqReserved is copied into CallBackInfo.CupReserved
        /// by WTZSch and WTZPay_GetPost.
        /// </summary>
        private string _reqReserved;
        /// <summary>
        /// 请求方保留域,透传字段,返回时原样返回
        /// </summary>
        public string ReqReserved
        {
            get { return _reqReserved; }
            set { _reqReserved = value; }
        }

        private TimeSpan _orderTimeout;
        /// <summary>
        /// 订单超时
        /// </summary>
        public TimeSpan OrderTimeout
        {
            get { return _orderTimeout; }
            set { _orderTimeout = value; }
        }

    }

    /// <summary>
    /// 订单查询
    /// </summary>
    public class WTZSchInfo
    {
        private string _bizType;
        /// <summary>
        /// 业务类型
        /// </summary>
        public string BizType
        {
            get { return _bizType; }
            set { _bizType = value; }
        }

        private DateTime _txnTime;
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TxnTime
        {
            get { return _txnTime; }
            set { _txnTime = value; }
        }

        private string _txnType;
        /// <summary>
        /// 交易类型
        /// </summary>
        public string TxnType
        {
            get { return _txnType; }
            set { _txnType = value; }
        }
        private string _txnSubType;
        /// <summary>
        /// 交易子类型
        /// </summary>
        public string TxnSubType
        {
            get { return _txnSubType; }
            set { _txnSubType = value; }
        }
        /// <summary>
        /// An int here, unlike the string in WTZPayInfo. WTZSch sends its decimal text, so 0 goes
        /// out as "0".
        /// </summary>
        private int _accessType;
        /// <summary>
        /// 接入类型
        /// </summary>
        public int AccessType
        {
            get { return _accessType; }
            set { _accessType = value; }
        }

        private string _signature;
        /// <summary>
        /// 签名
        /// </summary>
        public string Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }
        private string _signMethod;
        /// <summary>
        /// 签名方法
        /// </summary>
        public string SignMethod
        {
            get { return _signMethod; }
            set { _signMethod = value; }
        }


        private string _merId;
        /// <summary>
        /// 商户ID
        /// </summary>
        public string MerId
        {
            get { return _merId; }
            set { _merId = value; }
        }
        private string _orderId;
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderId
        {
            get { return _orderId; }
            set { _orderId = value; }
        }
    }

    /// <summary>
    /// 网银在线
    /// </summary>
    public class WTZPays : PayBase
    {
        /// <summary>
        /// Read on every call, so changes to this WTZBaseInfo after construction affect later
        /// requests.
        /// </summary>
        WTZBaseInfo _baseInfo;
        public WTZPays(WTZBaseInfo info)
        {
            this._baseInfo = info;
        }

        /// <summary>
        /// 正常支付
        /// </summary>
        public string WTZPay(WTZPayInfo info)
        {
            // Builds the form fields for a front-end payment. The return value is an HTML form
            // from SDKUtil.CreateAutoSubmitForm, and no gateway reply is read here.
            System.Collections.Generic.Dictionary<string, string> data = new System.Collections.Generic.Dictionary<string, string>();

            data["version"] = _baseInfo.Version;
            data["encoding"] = _baseInfo.Encoding;

            // certId is derived from the signing certificate on each call. encryptCertId comes
            // from WTZUtil's static cached certificate.
            data["certId"] = UnionPayLib.CertUtil.GetSignCertId(this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd);     //证书ID
            data["encryptCertId"] = WTZUtil.GetEncryptCertId(this._baseInfo.EncryptCert);                                     //加密证书ID

            //业务类型
            data["bizType"] = info.BizType;

            // yyyyMMddHHmmss of the caller's DateTime, with no time-zone conversion.
            data["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");        //订单发送时间
            //异步通知地址  
            data["backUrl"] = _baseInfo.BackUrl;

            data["currencyCode"] = CuryId(info.CurrencyCode);   //交易币种（境内商户一般是156 人民币）
            data["txnAmt"] = info.TxnAmt;                                                     //交易金额，单位分

            data["txnType"] = info.TxnType;
            data["txnSubType"] = info.TxnSubType;                                          //交易子类型， 01:自助消费

            data["accessType"] = info.AccessType.ToString();                                               //接入类型

            data["signature"] = info.Signature;                           //签名
            data["signMethod"] = info.SignMethod;                                       //签名方法
            // A non-empty base value wins. For example, base "07" with info "08" sends "07", while
            // an empty base sends "08".
            data["channelType"] = string.IsNullOrEmpty(this._baseInfo.ChannelType) ? info.ChannelType : this._baseInfo.ChannelType;                                      //渠道类型，07-互联网，08-移动互联网
            data["merId"] = _baseInfo.MerId;                                              //商户ID
            data["orderId"] = info.OrderId;                   //商户订单号，8-32位数字字母
            // The key is left out entirely when the value is empty, rather than sent as "".
            if (!string.IsNullOrEmpty(info.ReqReserved))
            {
                data["reqReserved"] = info.ReqReserved;                                   //请求方保留域，透传字段
            }

            /**
             * 签名 
             * */
            UnionPayB2B.B2BUtil.Sign(data, this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd, Encoding.UTF8);

            //创建自动提交的网页
            return UnionPayLib.SDKUtil.CreateAutoSubmitForm(_baseInfo.FrontTransUrl, data, Encoding.UTF8);
        }


        /// <summary>
        /// Webservice 查询
        /// </summary>
        /// <returns></returns>
        public CallBackInfo WTZSch(WTZSchInfo info)
        {
            // Queries one transaction. A non-200 HTTP status or a failed signature check gives
            // Error. A verified reply gives Success only when origRespCode is "00", and Fail
            // otherwise.
            CallBackInfo callInfo = new CallBackInfo();
            System.Collections.Generic.Dictionary<string, string> data = new System.Collections.Generic.Dictionary<string, string>();

            data["version"] = this._baseInfo.Version;
            data["encoding"] = this._baseInfo.Encoding;

            // Unlike WTZPay, this request sends no encryptCertId, backUrl, currencyCode, txnAmt or
            // channelType.
            data["certId"] = UnionPayLib.CertUtil.GetSignCertId(this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd);     //证书ID
            data["bizType"] = info.BizType;
            data["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");        
            data["txnType"] = info.TxnType;
            data["txnSubType"] = info.TxnSubType;                                          //交易子类型， 01:自助消费
            data["accessType"] = info.AccessType.ToString();   
            data["signature"] = info.Signature;                           //签名
            data["signMethod"] = info.SignMethod;                                       //签名方法
            data["merId"] = _baseInfo.MerId;
            data["orderId"] = info.OrderId;


            /**
             * 签名 
             * */
            UnionPayB2B.B2BUtil.Sign(data, this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd, Encoding.UTF8);   
            // Send returns the HTTP status and leaves the reply body in Result. Every non-success
            // branch quotes that body in Msg.
            UnionPayLib.HttpClient hc = new UnionPayLib.HttpClient(this._baseInfo.SingleQueryUrl);
            int status = hc.Send(data, Encoding.UTF8);
            string resData = hc.Result;
            if (status == 200)
            {
 
                System.Collections.Generic.Dictionary<string, string> rspData = UnionPayLib.SDKUtil.CoverstringToDictionary(resData);
                // A reply without origRespCode is treated as "" and ends as Fail. The code is read
                // before validation but used only after validation passes.
                string respCode = rspData.ContainsKey("origRespCode") ? rspData["origRespCode"] : "";
                if (UnionPayB2B.B2BUtil.Validate(rspData,  this._baseInfo.ValidateCertDir,  this._baseInfo.RootCert,  this._baseInfo.MiddleCert, Encoding.UTF8))
                {
                    callInfo.Type = respCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    // orderId must be present in any verified reply. queryId, txnAmt and txnTime
                    // are read only on success, and txnAmt must be a whole-number string such as
                    // "1200".
                    callInfo.OrderNumber = rspData["orderId"];
                    if (callInfo.Type == SuccessType.Success)
                    {
                        callInfo.Qid = rspData["queryId"];
                        callInfo.OrderAmount = Convert.ToInt32(rspData["txnAmt"]);
                        callInfo.CupReserved = rspData.ContainsKey("reqReserved") ? rspData["reqReserved"] : "";
                        // txnTime must be exactly yyyyMMddHHmmss or ParseExact throws.
                        callInfo.RespTime = DateTime.ParseExact(rspData["txnTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        callInfo.Msg = "支付未成功,返回报文=[" + resData + "]";
                    }
                }
                else
                {
                    callInfo.Type = SuccessType.Error;
                    callInfo.Msg = "商户端验证返回报文签名失败,返回报文=[" + resData + "]";
                }
            }
            else
            {

                callInfo.Type = SuccessType.Error;
                callInfo.Msg = "请求失败,返回报文=[" + resData + "]";
            }
            // Every Fail or Error outcome logs the raw reply text.
            if (callInfo.Type != SuccessType.Success)
                log.Info("UnionPayB2B返回结果", resData);
            return callInfo;

        }

        /// <summary>
        /// 异步通知 和 同步通知
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo WTZPay_GetPost(HttpContext context)
        {
            // Serves both the browser return and the server notification. Only POST is read; any
            // other method gives Fail with a message and no field values.
            CallBackInfo callInfo = new CallBackInfo();
            if (context.Request.HttpMethod == "POST")
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                NameValueCollection coll = context.Request.Form;
                String[] requestItem = coll.AllKeys;
                // NameValueCollection keys are unique, so Add does not meet duplicates. A field
                // posted more than once arrives as Form's comma-joined value.
                for (int i = 0; i < requestItem.Length; i++)
                {
                    dic.Add(requestItem[i], context.Request.Form[requestItem[i]]);
                }
                // Read before validation, so respCode must exist even in a form that fails the
                // signature check, or the indexer throws.
                string respCode = dic["respCode"];
                if (UnionPayB2B.B2BUtil.Validate(dic, this._baseInfo.ValidateCertDir, this._baseInfo.RootCert, this._baseInfo.MiddleCert, Encoding.UTF8))
                {
                    callInfo.Msg = "[" + respCode + "]" + dic["respMsg"];
                    // The amount and currency come from settleAmt and settleCurrencyCode, not from
                    // txnAmt. settleAmt must be a whole-number string, and only "156" maps to RMB.
                    callInfo.OrderAmount = Convert.ToInt32(dic["settleAmt"]);
                    callInfo.OrderCurrency = dic["settleCurrencyCode"] == "156" ? CurrencyType.RMB : CurrencyType.USD;
                    callInfo.OrderNumber = dic["orderId"];
                    callInfo.Qid = dic["queryId"];
                    // txnTime must match yyyyMMddHHmmss exactly, or ParseExact throws
                    // FormatException.
                    callInfo.RespTime = DateTime.ParseExact(dic["txnTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    callInfo.Type = respCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    callInfo.CupReserved = dic.ContainsKey("reqReserved") ?dic["reqReserved"] : "";
                }
                else
                {
                    // Logs every posted field when the signature check fails.
                    log.Info("验证签名参数", dic);
                    callInfo.Type = SuccessType.Fail;
                    callInfo.Msg = "验证签名失败";
                }
            }
            else
            {
                callInfo.Type = SuccessType.Fail;
                callInfo.Msg = "未获取到付款信息";
            }
            return callInfo;
        }


    }
}
