/*
 * Holds a merchant's fixed setup for the wallet service: merchant number, secret key, the payment,
 * query and refund gateway addresses, and the key index. Every property is a plain get/set with no
 * checks, so null or empty values are kept as given.
 */
namespace PaymentLib.Ten
{
    /// <summary>
    /// 财付通基本参数
    /// </summary>
    public class TenBaseInfo
    {
        private string _bargainor_id;
        /// <summary>
        /// 商户号
        /// </summary>
        public string Bargainor_id
        {
            set { _bargainor_id = value; }
            get { return this._bargainor_id; }
        }

        private string _key;
        /// <summary>
        /// 密钥附加在上传参赛后面的签名
        /// </summary>
        public string Key
        {
            set { _key = value; }
            get { return 
                this._key; }
        }

        /// <summary>
        /// The three gateway addresses are separate properties, so payment, query and refund can
        /// each point somewhere different.
        /// </summary>
        private string _GateUri;
        /// <summary>
        /// 交易网关
        /// </summary>
        public string GateUri
        {
            set { _GateUri = value; }
            get { return _GateUri; }
        }

        private string _gateSchUri;
        /// <summary>
        /// 查询交易
        /// </summary>
        public string GateSchUri
        {
            set { _gateSchUri = value; }
            get { return _gateSchUri; }
        }

        private string _gateRefundUri;
        /// <summary>
        /// 财付通退款
        /// </summary>
        public string GateRefundUri
        {
            set { _gateRefundUri = value; }
            get { return _gateRefundUri; }
        }

        /// <summary>
        /// An int, so it reads 0 until set and can never be absent.
        /// </summary>
        private int _sign_key_index;
        /// <summary>
        /// 密钥序号
        /// </summary>
        public int Sign_key_index
        {
            set { _sign_key_index = value; }
            get { return _sign_key_index; }
        }
    }
}
