/*
 * Holds the values for querying one earlier card-network order: types, send time, access type,
 * signature fields, merchant code, order number and a signing public-key certificate. It has no
 * amount or channel. Properties are plain get/set, and AccessType 0 and SignMethod "01" are the
 * only preset values.
 */
using System;
using System.Web;

namespace PaymentLib.UnionPayB2B
{
    /// <summary>
    /// 消费查询
    /// </summary>
    public class UnionSchInfoB2B
    {
        private string _bizType;
        /// <summary>
        /// 交易类型
        /// </summary>
        public string BizType
        {
            set { _bizType = value; }
            get { return this._bizType; }
        }
        /// <summary>
        /// An unset TxnTime is DateTime.MinValue rather than an absent value.
        /// </summary>
        private DateTime _txnTime;
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime TxnTime
        {
            set { _txnTime = value; }
            get { return this._txnTime; }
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
        /// Signature is only stored and is never derived from the other properties.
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

        /// <summary>
        /// Like the certificate settings of the base info, this is an ordinary instance field, so
        /// each query object holds its own value.
        /// </summary>
        private string _signPubKeyCert;
        public string SignPubKeyCert
        {
            get { return _signPubKeyCert; }
            set { _signPubKeyCert = value; }
        }
    }
}
