/*
 * Plain property bag for a single payment record; the fields have no initializers, so a fresh
 * instance has null Orderid and Priv, Je of 0, TransTime of DateTime.MinValue and Currtype at the
 * default value of CurrencyType.
 */
using System;

namespace PaymentLib.CCB
{
    public class CCBPayInfo
    {
        private string _orderid;
        /// <summary>
        /// Je is an int, so it holds whole numbers only; a fractional value like the decimal
        /// PAYMENT in CCBBaseInfo needs conversion first.
        /// </summary>
        private int _je;
        private CurrencyType _currtype;
        private DateTime _transTime;
        private string _Priv;


        /// <summary>
        /// 预留字段
        /// </summary>
        public string Priv
        {
            get { return _Priv; }
            set { _Priv = value; }
        }

        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }

        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType Currtype
        {
            get { return _currtype; }
            set { _currtype = value; }
        }

        /// <summary>
        /// 金额
        /// </summary>
        public int Je
        {
            get { return _je; }
            set { _je = value; }
        }

        /// <summary>
        /// 订单号
        /// </summary>
        public string Orderid
        {
            get { return _orderid; }
            set { _orderid = value; }
        }
    }

}
