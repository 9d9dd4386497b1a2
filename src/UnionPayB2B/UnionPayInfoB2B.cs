/*
 * Holds the per-order values of a card-network payment: product and transaction types, send time,
 * amount, currency, access type, signature fields, channel, merchant code, order number, reserved
 * text and two timeout settings. Every property is a plain get/set over its own instance field
 * with no checks. CurrencyCode starts as RMB, AccessType as 0 and SignMethod as "01"; everything
 * else starts as null or its type's default.
 */
using System;
using PaymentLib.Union2015;

namespace PaymentLib.UnionPayB2B
{
    /// <summary>
    /// 银联支付参数参数
    /// </summary>
    public class UnionPayInfoB2B
    {
        private string _bizType;
        /// <summary>
        /// 产品类型
        /// </summary>
        public string BizType
        {
            set { _bizType = value; }
            get { return this._bizType; }
        }

        /// <summary>
        /// An unset TxnTime is DateTime.MinValue, which is a real value rather than an absent one,
        /// so nothing here can tell whether it was filled.
        /// </summary>
        private DateTime _txnTime;

        /// <summary>
        /// 订单发送时间
        /// </summary>
        public DateTime TxnTime
        {
            set { _txnTime = value; }
            get { return this._txnTime; }
        }

        private CurrencyType _currencyCode = CurrencyType.RMB;
        public CurrencyType CurrencyCode
        {
            set { _currencyCode = value; }
            get { return this._currencyCode; }
        }
        /// <summary>
        /// The amount is text, so whatever format the caller supplies is kept; nothing checks that
        /// it is numeric or positive.
        /// </summary>
        private string _txnAmt;

        /// <summary>
        /// 交易金额
        /// </summary>
        public string TxnAmt
        {
            set { _txnAmt = value; }
            get { return this._txnAmt; }
        }
        private string _txnType;

        /// <summary>
        /// 交易类型
        /// </summary>
        public string TxnType
        {
            set { _txnType = value; }
            get { return this._txnType; }
        }
        private string _txnSubType;

        /// <summary>
        /// 交易子类
        /// </summary>
        public string TxnSubType
        {
            set { _txnSubType = value; }
            get { return this._txnSubType; }
        }
        /// <summary>
        /// Stored as an int, so 0 is both the default and a value a caller can set.
        /// </summary>
        private int _accessType = 0;
        /// <summary>
        /// 接入类型
        /// </summary>
        public int AccessType
        {
            set { _accessType = value; }
            get { return this._accessType; }
        }
        /// <summary>
        /// Signature is only stored; this class neither computes nor checks it, and changing
        /// another property later leaves it as it was.
        /// </summary>
        private string _signature;

        /// <summary>
        /// 签名
        /// </summary>
        public string Signature
        {
            set { _signature = value; }
            get { return this._signature; }
        }
        private string _signMethod = "01";
        /// <summary>
        /// 签名方法
        /// </summary>
        public string SignMethod
        {
            set { _signMethod = value; }
            get { return this._signMethod; }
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
        /// 商户的商户代码
        /// </summary>
        public string MerId
        {
            set { _merId = value; }
            get { return this._merId; }
        }
        private string _orderId;

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string OrderId
        {
            set { _orderId = value; }
            get { return this._orderId; }
        }
        private string _reqReserved;

        /// <summary>
        /// 请求方保留域
        /// </summary>
        public string ReqReserved
        {
            set { _reqReserved = value; }
            get { return this._reqReserved; }
        }

        /// <summary>
        /// PayTimeout and TimeOut are independent: setting one does not change the other, and an
        /// unset TimeOut is TimeSpan.Zero.
        /// </summary>
        private DateTime _payTimeout;

        /// <summary>
        /// 支付超时时间
        /// </summary>
        public DateTime PayTimeout
        {
            set { _payTimeout = value; }
            get { return this._payTimeout; }
        }

        private TimeSpan _timeOut;
        /// <summary>
        /// 有效时间
        /// 支付超时时间
        /// </summary>
        public TimeSpan TimeOut
        {
            set { _timeOut = value; }
            get { return _timeOut; }
        }
      
    }
}
