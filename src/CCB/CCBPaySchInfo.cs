/*
 * Plain holder for one queried order; with no initializers, OrderID and Resv start null and
 * TransDate starts at DateTime.MinValue.
 */
using System;

namespace PaymentLib.CCB
{
    public class CCBPaySchInfo
    {
        private string _OrderID;
        /// <summary>
        /// A DateTime keeps the time of day as well; nothing here strips it down to the date.
        /// </summary>
        private DateTime _transDate;
        private string _Resv;
        public string Resv
        {
            get { return _Resv; }
            set { _Resv = value; }
        }

        /// <summary>
        /// 交易日期
        /// </summary>
        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }

        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; }
        }
    }
}
