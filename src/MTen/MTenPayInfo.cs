using System;

namespace PaymentLib.MTen
{
    /// <summary>
    /// 财付通(H5)支付参数
    /// </summary>
    public class MTenPayInfo
    {
        private CurrencyType _currtype;
        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType Currtype
        {
            set { _currtype = value; }
            get { return _currtype; }
        }

        private int _je;
        /// <summary>
        /// 金额(分)
        /// </summary>
        public int Je
        {
            set { _je = value; }
            get { return _je; }
        }

        private string _orderid;
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string Orderid
        {
            set { _orderid = value; }
            get { return _orderid; }
        }

        private DateTime _transTime;
        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime TransTime
        {
            set { _transTime = value; }
            get { return _transTime; }
        }

        private string _priv;
        /// <summary>
        /// 商品描述
        /// </summary>
        public string Priv
        {
            set { _priv = value; }
            get { return _priv; }
        }
    }

    /// <summary>
    /// 财付通(H5)查询参数
    /// </summary>
    public class MTenPaySchInfo
    {
        private string _orderID;
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string OrderID
        {
            set { _orderID = value; }
            get { return _orderID; }
        }

        private string _resv;
        /// <summary>
        /// 商户附加信息，原样返回
        /// </summary>
        public string Resv
        {
            set { _resv = value; }
            get { return _resv; }
        }

        private DateTime _transDate;
        /// <summary>
        /// 下单日期
        /// </summary>
        public DateTime TransDate
        {
            set { _transDate = value; }
            get { return _transDate; }
        }

        private string _transid;
        /// <summary>
        /// 财付通交易号
        /// </summary>
        public string transid
        {
            set { _transid = value; }
            get { return _transid; }
        }
    }
}
