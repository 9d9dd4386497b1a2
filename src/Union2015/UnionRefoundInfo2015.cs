/*
 * Holds the data for a refund request. It adds currency, the refund amount in fen and the original
 * consumption's queryId to the inherited query fields. The accessors do no checking.
 */
using System;

namespace PaymentLib.Union2015
{
    /// <summary>
    /// 退款
    /// </summary>
    public class UnionRefoundInfo2015 : UnionSchInfo2015
    {
        private CurrencyType _currencyCode;
        /// <summary>
        /// 交易币种
        /// </summary>
        public CurrencyType CurrencyCode
        {
            set { _currencyCode = value; }
            get { return this._currencyCode; }
        }

        private int _txnAmt;
        /// <summary>
        /// 退款金额（分）
        /// </summary>
        public int TxnAmt
        {
            set { _txnAmt = value; }
            get { return this._txnAmt; }
        }

        private string _origQryId;
        /// <summary>
        /// 原消费的queryId
        /// </summary>
        public string OrigQryId
        {
            // Links the refund to the payment being refunded; nothing here checks that it is set.
            set { _origQryId = value; }
            get { return this._origQryId; }
        }
    }
}
