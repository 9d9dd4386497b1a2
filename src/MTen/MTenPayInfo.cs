/*
 * Input types for the H5 pay and query calls; MTenPaySchInfo adds transid, which MTen_Sch sends as
 * transaction_id.
 */
using System;

namespace PaymentLib.MTen
{
    /// <summary>
    /// 财付通(H5)支付参数
    /// </summary>
    public class MTenPayInfo : China.ChinaPayInfo
    {
    }

    /// <summary>
    /// 财付通(H5)查询参数
    /// </summary>
    public class MTenPaySchInfo : China.ChinaPaySchInfo
    {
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
