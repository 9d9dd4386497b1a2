/*
 * Merchant configuration that ICBCPay reads for every call it makes. The certificate file,
 * certificate password, key file and key strings are passed together to B2CUtilClass.init when
 * signing pay forms and verifying notifications. PayUri, NCuri and SignUri are the three
 * endpoints: the browser form target, the base of the refund/query servlet URL, and the signing
 * service. Cis, Bankcode, Id, ShopCode and ShopAcct are copied verbatim into the refund and query
 * messages.
 */
namespace PaymentLib.ICBC
{
    /// <summary>
    /// 商户基本信息
    /// </summary>
    public class ICBCBaseInfo
    {
        /// <summary>
        /// 私钥Key名称
        /// </summary>
        private string _keyFN;
        /// <summary>
        /// File name of the merchant key; passed as the third argument to B2CUtilClass.init.
        /// </summary>
        public string KeyFN
        {
            get { return _keyFN; }
            set { _keyFN = value; }
        }

        /// <summary>
        /// 工行验签证书的地址
        /// </summary>
        private string _certFN;
        /// <summary>
        /// Certificate file location; the first argument to B2CUtilClass.init in both signing and
        /// verification.
        /// </summary>
        public string CertFN
        {
            get { return _certFN; }
            set { _certFN = value; }
        }

        /// <summary>
        /// 工行验签证书的密码
        /// </summary>
        private string _certFNM;
        /// <summary>
        /// Certificate password; the second argument to B2CUtilClass.init.
        /// </summary>
        public string CertFNM
        {
            get { return _certFNM; }
            set { _certFNM = value; }
        }

        /// <summary>
        /// 工行Key
        /// </summary>
        private string _key;
        /// <summary>
        /// Key string passed as the fourth argument to B2CUtilClass.init; a wrong value makes init
        /// return non-zero.
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        /// <summary>
        /// 网银接入系统代码
        /// </summary>
        private string _cis;
        /// <summary>
        /// Written both as the CIS element of refund and query XML and as the GroupCIS field of
        /// their request bodies.
        /// </summary>
        public string Cis
        {
            get { return _cis; }
            set { _cis = value; }
        }
        /// <summary>
        /// 银行分配代码
        /// </summary>
        private string _bankcode;
        /// <summary>
        /// Used only inside the XML BankCode element; the BankCode field of the outer request body
        /// is the fixed literal 102.
        /// </summary>
        public string Bankcode
        {
            get { return _bankcode; }
            set { _bankcode = value; }
        }
        /// <summary>
        /// 银行分配个人网银注册号
        /// </summary>
        private string _id;
        /// <summary>
        /// Sent as userID in the servlet URL and as ID in both the request body and the XML.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 支付地址
        /// </summary>
        private string _PayUri;
        /// <summary>
        /// Target of the auto-submitting HTML form built for payments.
        /// </summary>
        public string PayUri
        {
            get { return _PayUri; }
            set { _PayUri = value; }
        }
        /// <summary>
        /// 企业操作员接口URL
        /// </summary>
        private string _NCuri;
        /// <summary>
        /// Base address; ICBCPay appends /servlet/ICBCCMPAPIReqServlet plus query parameters to it.
        /// </summary>
        public string NCuri
        {
            get { return _NCuri; }
            set { _NCuri = value; }
        }
        /// <summary>
        /// 商户代码
        /// </summary>
        private string _ShopCode;
        /// <summary>
        /// Inserted as ShopCode in refund and query messages without escaping.
        /// </summary>
        public string ShopCode
        {
            get { return _ShopCode; }
            set { _ShopCode = value; }
        }
        /// <summary>
        /// 商户账号
        /// </summary>
        private string _ShopAcct;
        /// <summary>
        /// Inserted as ShopAcct in refund and query messages without escaping.
        /// </summary>
        public string ShopAcct
        {
            get { return _ShopAcct; }
            set { _ShopAcct = value; }
        }

        /// <summary>
        /// 获取签名URi
        /// </summary>
        private string _signUri;
        /// <summary>
        /// Address that getsign posts the refund XML to before sending it on.
        /// </summary>
        public string SignUri
        {
            get { return _signUri; }
            set { _signUri = value; }
        }
    }
}
