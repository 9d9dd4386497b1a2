/*
 * Holds the values for refunding one earlier card-network order: types, send time, the refund's
 * own back address, amount, access type, signature fields, channel, merchant code, the new order
 * number and the original transaction's id. Properties are plain get/set with no checks;
 * AccessType starts at 0 and SignMethod at "01".
 */
using System;
using System.Web;

namespace PaymentLib.UnionPayB2B
{
    public class UnionRefoundInfoB2B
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
        private DateTime _txnTime;
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime TxnTime
        {
            set { _txnTime = value; }
            get { return this._txnTime; }
        }
        /// <summary>
        /// This BackUrl belongs to the refund object itself and is separate from any address kept
        /// in the merchant setup.
        /// </summary>
        private string _backUrl;
        public string BackUrl
        {
            set { _backUrl = value; }
            get { return this._backUrl; }
        }
        /// <summary>
        /// The amount is text and is not compared with the original order's amount here.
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
        private int _accessType = 0;
        /// <summary>
        /// 接入类型
        /// </summary>
        public int AccessType
        {
            set { _accessType = value; }
            get { return this._accessType; }
        }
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
        /// <summary>
        /// OrderId is the number of this request, distinct from OrigOrdId, which holds the original
        /// transaction's id.
        /// </summary>
        private string _orderId;

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string OrderId
        {
            set { _orderId = value; }
            get { return this._orderId; }
        }
        private string _origQryId;

        /// <summary>
        /// 原始交易流水号(queryId)
        /// </summary>
        public string OrigOrdId
        {
            set { _origQryId = value; }
            get { return this._origQryId; }
        }
    }
}
