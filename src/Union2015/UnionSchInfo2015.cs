/*
 * Base data holder for the fields shared by order queries, payments and refunds; UnionPayInfo2015
 * and UnionRefoundInfo2015 inherit from it. Every property is a plain stored value with no
 * validation or conversion.
 */
using System;

namespace PaymentLib.Union2015
{
    /// <summary>
    /// 消费查询
    /// </summary>
    public class UnionSchInfo2015
    {
        private string _bizType;
        /// <summary>
        /// 产品类型
        /// </summary>
        public string BizType
        {
            // Codes such as the business, transaction and channel types are kept as the strings
            // given, not as enumerations.
            set { _bizType = value; }
            get { return this._bizType; }
        }

        private DateTime _txnTime;
        /// <summary>
        /// 订单发送时间
        /// </summary>
        public DateTime TxnTime
        {
            // An unset time is DateTime.MinValue, because DateTime is a value type.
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

        private string _accessType;
        /// <summary>
        /// 接入类型
        /// </summary>
        public string AccessType
        {
            set { _accessType = value; }
            get { return this._accessType; }
        }

        private string _signMethod;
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

        private string _orderId;
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string OrderId
        {
            // The string fields default to null until set; none of these accessors replace null or
            // trim input.
            set { _orderId = value; }
            get { return this._orderId; }
        }
    }
}
