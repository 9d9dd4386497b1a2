namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信统一下单(二维码或JS-SDK)
    /// </summary>
    public class WxPay_EwmInfo
    {
        private string _body;
        private string _openid;
        private string _sub_openid;
        private string _nonce_str;
        private string _out_trade_no;
        private string _productid;
        private string _spbill_create_ip;
        private int _total_fee;
        private string _trade_type;
        private string _cancelJsFunc;
        private string _successJsFunc;
        private string _failJsFunc;
        private string _completeJsFunc;
        private string _access_token;
        private string _jsapi_ticket;
        private string _store_id;
        private string _store_name;
        /// <summary>
        /// 商品描述
        /// </summary>
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }
        /// <summary>
        /// 用户标识
        /// </summary>
        public string Openid
        {
            get { return _openid; }
            set { _openid = value; }
        }
        /// <summary>
        /// 子商户用户标识，有时送出
        /// </summary>
        public string Sub_openid
        {
            get { return _sub_openid; }
            set { _sub_openid = value; }
        }
        /// <summary>
        /// 随机字符串
        /// </summary>
        public string Nonce_str
        {
            get { return _nonce_str; }
            set { _nonce_str = value; }
        }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string Out_trade_no
        {
            get { return _out_trade_no; }
            set { _out_trade_no = value; }
        }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string Productid
        {
            get { return _productid; }
            set { _productid = value; }
        }
        /// <summary>
        /// 终端IP
        /// </summary>
        public string Spbill_create_ip
        {
            get { return _spbill_create_ip; }
            set { _spbill_create_ip = value; }
        }
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int Total_fee
        {
            get { return _total_fee; }
            set { _total_fee = value; }
        }
        /// <summary>
        /// 交易类型，空时用商户设置的
        /// </summary>
        public string Trade_type
        {
            get { return _trade_type; }
            set { _trade_type = value; }
        }
        /// <summary>
        /// 取消支付时调用的JS函数名
        /// </summary>
        public string CancelJsFunc
        {
            get { return _cancelJsFunc; }
            set { _cancelJsFunc = value; }
        }
        /// <summary>
        /// 支付成功时调用的JS函数名
        /// </summary>
        public string SuccessJsFunc
        {
            get { return _successJsFunc; }
            set { _successJsFunc = value; }
        }
        /// <summary>
        /// 支付失败时调用的JS函数名
        /// </summary>
        public string FailJsFunc
        {
            get { return _failJsFunc; }
            set { _failJsFunc = value; }
        }
        /// <summary>
        /// 支付结束时调用的JS函数名
        /// </summary>
        public string CompleteJsFunc
        {
            get { return _completeJsFunc; }
            set { _completeJsFunc = value; }
        }
        /// <summary>
        /// 公众号access_token，没有jsapi_ticket时用它取得
        /// </summary>
        public string Access_token
        {
            get { return _access_token; }
            set { _access_token = value; }
        }
        /// <summary>
        /// JS-SDK的jsapi_ticket，用于wx.config签名
        /// </summary>
        public string Jsapi_ticket
        {
            get { return _jsapi_ticket; }
            set { _jsapi_ticket = value; }
        }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string Store_id
        {
            get { return _store_id; }
            set { _store_id = value; }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string Store_name
        {
            get { return _store_name; }
            set { _store_name = value; }
        }
    }
}
