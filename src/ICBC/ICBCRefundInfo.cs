/*
 * Input for ICBCPay.ICBC_Refund, which copies these fields into a refund message and uses
 * PackageID to tag the request. TranDate supplies both the date and time elements of the message
 * header, while SignTime is written separately with milliseconds. PayDate and the reserved fields
 * are passed through as text, and PayAmt is written as a plain integer.
 */
using System;

namespace PaymentLib.ICBC
{
    /// <summary>
    /// 工行退款信息
    /// </summary>
    public class ICBCRefundInfo
    {
        /// <summary>
        /// 日期
        /// </summary>
        private DateTime _TranDate;
        /// <summary>
        /// Formatted twice: yyyyMMdd for TranDate and HHmmss plus milliseconds and 000 for
        /// TranTime.
        /// </summary>
        public DateTime TranDate
        {
            get { return _TranDate; }
            set { _TranDate = value; }
        }

        /// <summary>
        /// 订单号
        /// </summary>
        private string _OrderNum;
        public string OrderNum
        {
            get { return _OrderNum; }
            set { _OrderNum = value; }
        }

        /// <summary>
        /// 工行交易流水日期
        /// </summary>
        private string _PayDate;
        /// <summary>
        /// Copied into PayDate as given; no date formatting is applied.
        /// </summary>
        public string PayDate
        {
            get { return _PayDate; }
            set { _PayDate = value; }
        }
        /// <summary>
        /// 退款金额
        /// </summary>
        private int _PayAmt;
        /// <summary>
        /// Written with int.ToString, so no decimal point ever appears in the refund amount.
        /// </summary>
        public int PayAmt
        {
            get { return _PayAmt; }
            set { _PayAmt = value; }
        }

        /// <summary>
        /// 报文上送时间
        /// </summary>
        private DateTime _SignTime;
        /// <summary>
        /// Written as 17 digits (yyyyMMddHHmmssfff).
        /// </summary>
        public DateTime SignTime
        {
            get { return _SignTime; }
            set { _SignTime = value; }
        }

        /// <summary>
        /// 备用字段
        /// </summary>
        private string _ReqReserved1;
        /// <summary>
        /// Copied unescaped into ReqReserved1.
        /// </summary>
        public string ReqReserved1
        {
            get { return _ReqReserved1; }
            set { _ReqReserved1 = value; }
        }
        /// <summary>
        /// 备用字段
        /// </summary>
        private string _ReqReserved2;
        public string ReqReserved2
        {
            get { return _ReqReserved2; }
            set { _ReqReserved2 = value; }
        }
        /// <summary>
        /// 报文流水号
        /// </summary>
        private string _PackageID;
        /// <summary>
        /// Appears three times in the request: in the URL, in the form body and as fSeqno in the
        /// XML.
        /// </summary>
        public string PackageID
        {
            get { return _PackageID; }
            set { _PackageID = value; }
        }
    }
}
