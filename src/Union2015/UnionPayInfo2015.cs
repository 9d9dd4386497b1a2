/*
 * Holds the data for a payment request. It adds currency, amount, a requester reserved field and a
 * validity span to the inherited query fields. The accessors only store and return values.
 */
using System;

namespace PaymentLib.Union2015
{
    /// <summary>
    /// 银联支付参数
    /// </summary>
    public class UnionPayInfo2015 : UnionSchInfo2015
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
        /// 交易金额（分）
        /// </summary>
        public int TxnAmt
        {
            // The amount is in whole fen, so 12.34 yuan is stored as 1234.
            set { _txnAmt = value; }
            get { return this._txnAmt; }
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

        private TimeSpan _timeOut;
        /// <summary>
        /// 有效时间，从 TxnTime 起算
        /// </summary>
        public TimeSpan TimeOut
        {
            // Defaults to TimeSpan.Zero when it is never set.
            set { _timeOut = value; }
            get { return this._timeOut; }
        }
    }
}
