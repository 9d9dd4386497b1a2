/*
 * Holds a merchant's setup for the card-network gateway: version, encoding, channel, merchant
 * code, notification and transaction addresses, and the certificate files and password. Every
 * property keeps its value per object, so two merchants set up in one process keep their own
 * settings. No property validates, trims or defaults its value, so a null stays null.
 */
using System;
using System.Text;
using System.Web;

namespace PaymentLib.UnionPayB2B
{
    /// <summary>
    /// 商户基础信息实体
    /// </summary>
    public class UnionBaseInfoB2B
    {
        private string _version;
        public string Version
        {
            set { _version = value; }
            get { return this._version; }
        }

        private string _frontUrl;
        public string FrontUrl
        {
            set { _frontUrl = value; }
            get { return this._frontUrl; }
        }

        private string _frontTransUrl;
        /// <summary>
        /// 前台交易
        /// </summary>
        public string FrontTransUrl
        {
            set { _frontTransUrl = value; }
            get { return this._frontTransUrl; }
        }
        private string _encoding;
        /// <summary>
        /// 签名类型
        /// </summary>
        public string Encoding
        {
            set { _encoding = value; }
            get { return this._encoding; }
        }
        private string _channelType;
        /// <summary>
        /// 渠道类型
        /// </summary>
        public string ChannelType
        {
            set { _channelType = value; }
            get { return this._channelType; }
        }

        private string _merId;
        /// <summary>
        /// 商户的商户代码.
        /// </summary>
        public string MerId
        {
            set { _merId = value; }
            get { return this._merId; }
        }
        /// <summary>
        /// BackUrl and the similarly named BackTransUrl below are independent values.
        /// </summary>
        private string _backUrl;
        /// <summary>
        /// 返回商户后台的地址
        /// </summary>
        public string BackUrl
        {
            set { _backUrl = value; }
            get { return this._backUrl; }
        }

        /// <summary>
        ///商户签名证书
        /// </summary>
        private string _signCertPath;
        /// <summary>
        /// Like the password, the path belongs to this object, so each merchant signs with its own
        /// certificate.
        /// </summary>
        public string SignCertPath
        {
            get { return _signCertPath; }
            set { _signCertPath = value; }
        }
        /// <summary>
        /// 商户签名证书密码
        /// </summary>
        private string _signCertPwd;
        public string SignCertPwd
        {
            get { return _signCertPwd; }
            set { _signCertPwd = value; }
        }
        /// <summary>
        ///银联验证签名证书目录
        /// </summary>
        private string _validateCertDir;

        public string ValidateCertDir
        {
            get { return _validateCertDir; }
            set { _validateCertDir = value; }
        }
        /// <summary>
        /// 银联加密公钥证书
        /// </summary>
        private string _encryptCert;

        public string EncryptCert
        {
            get { return _encryptCert; }
            set { _encryptCert = value; }
        }
        /// <summary>
        /// 加密公钥证书（中级）
        /// </summary>
        private string _middleCert;
        public string MiddleCert
        {
            set { _middleCert = value; }
            get { return _middleCert; }
        }
        /// <summary>
        /// 加密公钥证书（根证书）
        /// </summary>
        private string _rootCert;
        public string RootCert
        {
            set { _rootCert = value; }
            get { return _rootCert; }
        }
        /// <summary>
        /// 单笔查询地址
        /// </summary>
        private string _singleQueryUrl;
        /// <summary>
        /// The query and back-transaction addresses can differ between instances, like FrontUrl,
        /// FrontTransUrl and BackUrl.
        /// </summary>
        public string SingleQueryUrl
        {
            set { _singleQueryUrl = value; }
            get { return _singleQueryUrl; }
        }
        /// <summary>
        /// 后台交易地址
        /// </summary>
        private string _backTransUrl;
        public string BackTransUrl
        {
            set { _backTransUrl = value; }
            get { return _backTransUrl; }
        }

    }
}
