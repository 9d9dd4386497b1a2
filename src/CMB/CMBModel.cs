/*
 * Holds the CMB merchant settings read by CMBPay. It also declares pay and query request types
 * that inherit the China request types without adding members, so CMBPay reads the same Orderid,
 * Je, TransTime, Priv, OrderID, TransDate and Resv properties.
 */
using System;

namespace PaymentLib.CMB
{
    /// <summary>
    /// 招商银行商户设置
    /// </summary>
    public class CMBBaseInfo
    {
        /// <summary>
        /// corpID is sent both as a hidden form field when paying and as the first field of the
        /// URL-encoded query body.
        /// </summary>
        private string _corpID;
        private string _corpName;
        /// <summary>
        /// Sent as the retUrl hidden field in the pay form.
        /// </summary>
        private string _retUrl;
        /// <summary>
        /// URL becomes the action of the auto-submitting pay form; SchUri is the target of the
        /// query POST.
        /// </summary>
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
    public class CMBPayInfo : China.ChinaPayInfo
    {
    }
    /// <summary>
    /// 招商银行查询信息
    /// </summary>
    public class CMBPaySchInfo : China.ChinaPaySchInfo
    {
    }
}
