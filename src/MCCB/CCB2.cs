/*
 * Declares request and response models for the CCB2 gateway. Each wire field is a string property
 * tagged with ParamModel, whose ParamName gives the field's key and whose IsCanBeEmpty flag marks
 * whether a blank value is allowed. The request models (CCB2SubmitInfo, CCB2PaySrch, CCB2BackInfo,
 * CCB2BackSrch) fix protocol values such as version, charset, signMethod, transType and currency
 * in getter-only properties and leave merchant and order data settable. The response models are
 * plain setters, except the two query results, which are shaped for XmlSerializer under a
 * "document" root with element names taken from their lowercase property names. Some getters read
 * live state on each access: OrderTime in CCB2SubmitInfo and CCB2BackInfo reads the clock, and
 * CustomerIP reads the current HTTP request.
 */
using System;
using System.Net;
using System.Globalization;
using PaymentLib;
using System.Web;
using System.Xml.Serialization;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// Allowed only on properties; AllowMultiple lets one property carry several ParamModel tags,
    /// and Inherited = false keeps inherited-attribute lookup from passing the tag on to overriding
    /// properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    class ParamModelAttribute : Attribute
    {
        /// <summary>
        /// Key for the property on the wire, which differs from the C# name, e.g. MerId maps to
        /// "merId" and SignMehtod to "signMethod".
        /// </summary>
        public string ParamName{get;set;}

        /// <summary>
        /// True marks an optional field. The same key can be flagged differently per model: payType
        /// is required in CCB2SubmitInfo but optional in CCB2PaySrch, and merReserved1 is optional
        /// when submitting but required in CCB2ResultInfo.
        /// </summary>
        public bool IsCanBeEmpty { get; set; }  
      
    }

    #region CCB2 基础信息
    /// <summary>
    /// CCB2 基础信息
    /// </summary>
    public class CCB2BaseInfo
    {
        /// <summary>
        /// Carries no ParamModel tag, so unlike the request fields it has no wire key of its own.
        /// </summary>
        public string SignKey { get; set; }
    }

    #endregion

    #region CCB2 提交
    /// <summary>
    /// 提交信息
    /// </summary>
    public class CCB2SubmitInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get { return "1.0.4"; } }

        /// <summary>
        /// 字符集
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get { return "UTF-8"; } }

        /// <summary>
        /// 加密方式
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get { return "MD5"; } }

        /// <summary>
        /// 支付类型
        /// </summary>
        [ParamModel(ParamName = "payType", IsCanBeEmpty = false)]
        public string PayType { get { return "B2C"; } }

        /// <summary>
        /// 交易类型
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "01"; } }

        /// <summary>
        /// Required and settable. In a submit, the other required fields the caller must set are
        /// OrderNumber, OrderAmount and DefaultBankNumber; the fixed ones above (version 1.0.4,
        /// charset UTF-8, signMethod MD5, payType B2C, transType 01) need no setting, and version
        /// here differs from the 1.0.0 used by the query and refund models.
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }
        /// <summary>
        /// 后台通知
        /// </summary>
        [ParamModel(ParamName = "backEndUrl", IsCanBeEmpty = true)]
        public string BackEndUrl
        {
            // Optional like frontEndUrl; both are plain auto-properties, and no URL format is
            // checked.
            get;
            set;
        }

        /// <summary>
        /// 返回页面
        /// </summary>
        [ParamModel(ParamName = "frontEndUrl", IsCanBeEmpty = true)]
        public string FrontEndUrl { get; set; }

        /// <summary>
        /// 订单时间
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get { return DateTime.Now.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo); } }

        /// <summary>
        /// 订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        [ParamModel(ParamName = "orderAmount", IsCanBeEmpty = false)]
        public string OrderAmount { get; set; }

        /// <summary>
        /// 订单币种
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get { return "156"; } }

        /// <summary>
        /// 默认银行编号
        /// </summary>
        [ParamModel(ParamName = "defaultBankNumber", IsCanBeEmpty = false)]
        public string DefaultBankNumber { get; set; }

        /// <summary>
        /// 客户端IP
        /// </summary>
        [ParamModel(ParamName = "customerIp", IsCanBeEmpty = false)]
        public string CustomerIP { 
            // Computed on every read from HttpContext.Current, so a value is only available while
            // a request is being handled; the address is read before the try block.
            get {
                // ToUpper only changes IPv6 hex letters, and IPAddress.ToString writes them in
                // lowercase again, so "FE80::1" comes back as "fe80::1".
                string ip=System.Web.HttpContext.Current.Request.UserHostAddress.ToUpper();
                
                try {
                    // Handled before parsing because "::1" would otherwise parse cleanly and come
                    // back unchanged as "::1" rather than as the IPv4 loopback text.
                    if (ip.Equals("::1"))
                        return "127.0.0.1";
                    IPAddress ipa=null;
                    if (IPAddress.TryParse(ip, out ipa)){
                        return ipa.ToString();
                    }
                    else
                        return "127.0.0.1";
                }
                catch (Exception)
                {
                    return "127.0.0.1";
                }
            }
        }

        /// <summary>
        /// 商户自定义保留域1 (通知时原样返回)
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }

        /// <summary>
        /// 商户自定义保留域2 (通知时原样返回)
        /// </summary>
        [ParamModel(ParamName = "merReserved2", IsCanBeEmpty = true)]
        public string MerReserved2 { get; set; }

        /// <summary>
        /// 商户自定义保留域3 (通知时原样返回)
        /// </summary>
        [ParamModel(ParamName = "merReserved3", IsCanBeEmpty = true)]
        public string MerReserved3 { get; set; }

        /// <summary>
        /// 商户回显IP
        /// </summary>
        [ParamModel(ParamName = "merSiteIP", IsCanBeEmpty = true)]
        public string MerSiteIP { get; set; }

        /// <summary>
        /// Optional, with no default, so it stays null unless set, like the other optional settable
        /// fields here.
        /// </summary>
        [ParamModel(ParamName = "gateWay", IsCanBeEmpty = true)]
        public string GateWay { get; set; }

        /// <summary>
        /// 终端类型
        /// </summary>
        [ParamModel(ParamName = "terType", IsCanBeEmpty = true)]
        public string TerType { get { return "00"; } }

        /// <summary>
        /// 银联人行账户代付金额
        /// </summary>
        [ParamModel(ParamName = "agentAmount", IsCanBeEmpty = true)]
        public string AgentAmount { get; set; }
    }
    #endregion

    #region CCB2 请求返回
    /// <summary>
    /// 支付返回信息
    /// </summary>
    public class CCB2ResultInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get; set; }

        /// <summary>
        /// 字符集
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get; set; }

        /// <summary>
        /// 加密方式
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get; set; }

        /// <summary>
        /// 支付类型
        /// </summary>
        [ParamModel(ParamName = "payType", IsCanBeEmpty = false)]
        public string PayType { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get; set; }

        /// <summary>
        /// 交易账号
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 支付流水号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = false)]
        public string Qid { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        [ParamModel(ParamName = "orderAmount", IsCanBeEmpty = false)]
        public string OrderAmount { get; set; }

        /// <summary>
        /// 实际支付金额
        /// </summary>
        [ParamModel(ParamName = "payAmount", IsCanBeEmpty = false)]
        public string PaymentAmount { get; set; }

        /// <summary>
        /// 交易状态
        /// </summary>
        [ParamModel(ParamName = "state", IsCanBeEmpty = false)]
        public string State { get; set; }

        /// <summary>
        /// 订单币种
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get; set; }

        /// <summary>
        /// 订单时间
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get; set; }

        /// <summary>
        /// 自定义数据1
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = false)]
        public string MerReserved1 { get; set; }

        /// <summary>
        /// 自定义数据2
        /// </summary>
        [ParamModel(ParamName = "merReserved2", IsCanBeEmpty = false)]
        public string MerReserved2 { get; set; }

        /// <summary>
        /// 自定义数据3
        /// </summary>
        [ParamModel(ParamName = "merReserved3", IsCanBeEmpty = false)]
        public string MerReserved3 { get; set; }

        /// <summary>
        /// 签名信息
        /// </summary>
        [ParamModel(ParamName = "sign", IsCanBeEmpty = true)]
        public string Sign { get; set; }
    }
    #endregion

    #region CCB2 条件查询
    /// <summary>
    /// 条件查询
    /// </summary>
    public class CCB2PaySrch
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get { return "1.0.0"; } }

        /// <summary>
        /// 字符集
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get { return "UTF-8"; } }

        /// <summary>
        /// 加密方式
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get { return "MD5"; } }

        /// <summary>
        /// 支付类型
        /// </summary>
        [ParamModel(ParamName = "payType", IsCanBeEmpty = true)]
        public string PayType { get { return "B2C"; } }

        /// <summary>
        /// 交易类型
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "01"; } }

        /// <summary>
        /// 交易账户
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = true)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 订单时间
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = true)]
        public string OrderTime { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = true)]
        public string Qid { get; set; }
    }
    /// <summary>
    /// 查询返回
    /// </summary>
    [XmlRoot("document")]
    public class CCB2PaySrchResult
    {
        public string version { get; set; }

        public string charset { get; set; }

        /// <summary>
        /// respCode and respMsg are kept as raw strings; no success code is checked inside this
        /// class.
        /// </summary>
        public string respCode { get; set; }

        public string respMsg { get; set; }

        /// <summary>
        /// recordCount stays text and is not compared with the length of queryorders.
        /// </summary>
        public string recordCount { get; set; }

        public string signMethod { get; set; }

        /// <summary>
        /// With no XmlArray attributes, the serializer expects a &lt;queryorders&gt; wrapper whose
        /// items are &lt;queryorder&gt; elements named after the item type; if the wrapper is
        /// absent the array stays null.
        /// </summary>
        public queryorder[] queryorders { get; set; }
    }

    /// <summary>
    /// Item type of CCB2PaySrchResult.queryorders; its lowercase class name is also the element
    /// name of each item, so renaming the class changes which elements are read.
    /// </summary>
    public class queryorder
    {
        public string payType { get; set; }

        public string transType { get; set; }

        public string merId { get; set; }

        public string orderNumber { get; set; }

        public string qid { get; set; }

        /// <summary>
        /// orderAmount and payAmount are separate fields, matching OrderAmount and PaymentAmount in
        /// CCB2ResultInfo, and both stay as text that callers must parse themselves.
        /// </summary>
        public string orderAmount { get; set; }

        public string payAmount { get; set; }

        public string state { get; set; }

        /// <summary>
        /// refundAmount appears only in this query item, not in CCB2ResultInfo.
        /// </summary>
        public string refundAmount { get; set; }

        public string orderCurrency { get; set; }

        /// <summary>
        /// Kept as text; the request models write orderTime as yyyyMMddHHmmss with the invariant
        /// culture.
        /// </summary>
        public string orderTime { get; set; }

        public string merReserved1 { get; set; }

        public string merReserved2 { get; set; }

        public string merReserved3 { get; set; }

        /// <summary>
        /// Each record in a query reply carries its own sign element, separate from the
        /// document-level fields.
        /// </summary>
        public string sign { get; set; }
    }
    #endregion

    #region CCB2 退款
    /// <summary>
    /// 退款信息接口
    /// </summary>
    public class CCB2BackInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get { return "1.0.0"; } }

        /// <summary>
        /// 字符集
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get { return "UTF-8"; } }

        /// <summary>
        /// 加密方式
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get { return "MD5"; } }

        /// <summary>
        /// 交易类型
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "02"; } }

        /// <summary>
        /// 交易账号
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 后台通知
        /// </summary>
        [ParamModel(ParamName = "backEndUrl", IsCanBeEmpty = true)]
        public string BackEndUrl { get; set; }

        /// <summary>
        /// 订单时间
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get { return DateTime.Now.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo); } }

        /// <summary>
        /// 订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = false)]
        public string Qid { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        [ParamModel(ParamName = "refAmount", IsCanBeEmpty = false)]
        public string RefAmount { get; set; }

        /// <summary>
        /// 订单币种
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get { return "156"; } }

        /// <summary>
        /// 退货备注
        /// </summary>
        [ParamModel(ParamName = "refInfo", IsCanBeEmpty = true)]
        public string RefInfo { get; set; }

        /// <summary>
        /// 商户自定义数据
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }

    }

    /// <summary>
    /// 退款返回信息
    /// </summary>
    public class CCB2BackResult
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get; set; }

        /// <summary>
        /// 字符集
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get; set; }

        /// <summary>
        /// 加密方式
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get; set; }

        /// <summary>
        /// 退款账号
        /// </summary>
        [ParamModel(ParamName = "refId", IsCanBeEmpty = false)]
        public string RefId { get; set; }

        /// <summary>
        /// 应答编码
        /// </summary>
        [ParamModel(ParamName = "respCode", IsCanBeEmpty = false)]
        public string RespCode { get; set; }

        /// <summary>
        /// 应答信息
        /// </summary>
        [ParamModel(ParamName = "respMsg", IsCanBeEmpty = false)]
        public string RespMsg { get; set; }

        /// <summary>
        /// 商户自定义数据
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }

        /// <summary>
        /// 签名信息
        /// </summary>
        [ParamModel(ParamName = "sign", IsCanBeEmpty = false)]
        public string Sign { get; set; }
    }

    /// <summary>
    /// 退款异步返回信息
    /// </summary>
    public class CCB2BackResultAsy
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get; set; }

        /// <summary>
        /// 字符集
        /// </summary>
        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get; set; }

        /// <summary>
        /// 加密方式
        /// </summary>
        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get; set; }

        /// <summary>
        /// 交易账号
        /// </summary>
        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        [ParamModel(ParamName = "qid", IsCanBeEmpty = false)]
        public string Qid { get; set; }

        /// <summary>
        /// 退款账号
        /// </summary>
        [ParamModel(ParamName = "refId", IsCanBeEmpty = false)]
        public string RefId { get; set; }

        /// <summary>
        /// 退款金额
        /// </summary>
        [ParamModel(ParamName = "refAmount", IsCanBeEmpty = false)]
        public string RefAmount { get; set; }

        /// <summary>
        /// 退款状态
        /// </summary>
        [ParamModel(ParamName = "state", IsCanBeEmpty = false)]
        public string State { get; set; }

        /// <summary>
        /// 订单描述
        /// </summary>
        [ParamModel(ParamName = "desp", IsCanBeEmpty = true)]
        public string Desp { get; set; }

        /// <summary>
        /// 币种
        /// </summary>
        [ParamModel(ParamName = "orderCurrency", IsCanBeEmpty = false)]
        public string OrderCurrency { get; set; }

        /// <summary>
        /// 订单时间
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get; set; }

        /// <summary>
        /// 退款确认日期
        /// </summary>
        [ParamModel(ParamName = "refConfTime", IsCanBeEmpty = false)]
        public string RefConfTime { get; set; }

        /// <summary>
        /// 商户自定义数据
        /// </summary>
        [ParamModel(ParamName = "merReserved1", IsCanBeEmpty = true)]
        public string MerReserved1 { get; set; }

        /// <summary>
        /// 签名信息
        /// </summary>
        [ParamModel(ParamName = "sign", IsCanBeEmpty = false)]
        public string Sign { get; set; }

    }

    /// <summary>
    /// 条件退款查询
    /// </summary>
    public class CCB2BackSrch
    {
        /// <summary>
        /// The four getter-only fields match CCB2BackInfo: version 1.0.0, charset UTF-8, signMethod
        /// MD5 and transType 02.
        /// </summary>
        [ParamModel(ParamName = "version", IsCanBeEmpty = false)]
        public string Version { get { return "1.0.0"; } }

        [ParamModel(ParamName = "charset", IsCanBeEmpty = false)]
        public string CharSet { get { return "UTF-8"; } }

        [ParamModel(ParamName = "signMethod", IsCanBeEmpty = false)]
        public string SignMehtod { get { return "MD5"; } }

        /// <summary>
        /// transType is 02 here and in CCB2BackInfo, against 01 in CCB2SubmitInfo and CCB2PaySrch.
        /// </summary>
        [ParamModel(ParamName = "transType", IsCanBeEmpty = false)]
        public string TransType { get { return "02"; } }

        [ParamModel(ParamName = "merId", IsCanBeEmpty = false)]
        public string MerId { get; set; }

        /// <summary>
        /// Unlike CCB2BackInfo, orderTime here is settable and required, so the caller must supply
        /// it; nothing fills it from the clock.
        /// </summary>
        [ParamModel(ParamName = "orderTime", IsCanBeEmpty = false)]
        public string OrderTime { get; set; }

        /// <summary>
        /// orderNumber is required here, whereas CCB2PaySrch marks it optional.
        /// </summary>
        [ParamModel(ParamName = "orderNumber", IsCanBeEmpty = false)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// refId and qid are the two optional fields of this query; either may stay null.
        /// </summary>
        [ParamModel(ParamName = "refId", IsCanBeEmpty = true)]
        public string RefId { get; set; }

        [ParamModel(ParamName = "qid", IsCanBeEmpty = true)]
        public string Qid { get; set; }
    }

    /// <summary>
    /// 条件退款查询返回
    /// </summary>
    [XmlRoot("document")]
    public class CCB2BackSrchResult
    {
        public string version { get; set; }

        public string charset { get; set; }

        public string respCode { get; set; }

        public string respMsg { get; set; }

        /// <summary>
        /// Kept as text, like recordCount in CCB2PaySrchResult.
        /// </summary>
        public string recordCount { get; set; }

        public string signMethod { get; set; }

        /// <summary>
        /// The records are read from a &lt;lists&gt; wrapper element; if it is absent the array
        /// stays null.
        /// </summary>
        public list[] lists { get; set; }


    }
    #endregion
}
