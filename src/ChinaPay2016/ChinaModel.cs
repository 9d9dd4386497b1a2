/*
 * Extends the shared China payment models with what the 2016 ChinaPay class needs: a certificate
 * folder and key password on the merchant info, and goods text, client IP and a timeout on the pay
 * request.
 */
using System;

namespace PaymentLib.ChinaPay2016
{
    /// <summary>
    /// 商户基本信息，另有证书目录和私钥密码
    /// </summary>
    public class ChinaBaseInfo : China.ChinaBaseInfo
    {
        /// <summary>
        /// 证书目录：商户签名证书(.pfx)和ChinaPay验签证书(.cer)
        /// </summary>
        private string _configDir;
        /// <summary>
        /// ChinaPay.Sign opens the first *.pfx and Verify the first *.cer that Directory.GetFiles
        /// returns from this folder.
        /// </summary>
        public string ConfigDir
        {
            get { return _configDir; }
            set { _configDir = value; }
        }
        /// <summary>
        /// 商户签名证书密码
        /// </summary>
        private string _pirkeyPwd;
        /// <summary>
        /// A null password is passed to the PKCS#12 store as an empty one.
        /// </summary>
        public string PirkeyPwd
        {
            get { return _pirkeyPwd; }
            set { _pirkeyPwd = value; }
        }
    }

    /// <summary>
    /// 支付实体类，另有商品信息、客户端IP和超时
    /// </summary>
    public class ChinaPayInfo : China.ChinaPayInfo
    {
        /// <summary>
        /// 商品信息
        /// </summary>
        private string _commodityMsg;
        public string CommodityMsg
        {
            get { return _commodityMsg; }
            set { _commodityMsg = value; }
        }
        /// <summary>
        /// 客户端IP
        /// </summary>
        private string _remoteAddr;
        public string RemoteAddr
        {
            get { return _remoteAddr; }
            set { _remoteAddr = value; }
        }
        /// <summary>
        /// 支付超时
        /// </summary>
        private TimeSpan _timeOut;
        /// <summary>
        /// Sent only when it is at least one minute, cut to whole minutes: 90 seconds becomes "1".
        /// </summary>
        public TimeSpan TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }
    }

    /// <summary>
    /// 查询实体类
    /// </summary>
    public class ChinaPaySchInfo : China.ChinaPaySchInfo
    {
    }
}
