/*
 * Input for ICBCPay.ICBC_Sch: the order to look up plus the package id and send time used to build
 * the query request.
 */
using System;

namespace PaymentLib.ICBC
{
    /// <summary>
    /// 查询实体
    /// </summary>
    public class ICBCSchInfo
    {
        /// <summary>
        /// 交易序号
        /// </summary>
        private string _QrySerialNo;
        /// <summary>
        /// Sent as QrySerialNo without escaping; it may be left empty when QryOrderNum is given.
        /// </summary>
        public string QrySerialNo
        {
            get { return _QrySerialNo; }
            set { _QrySerialNo = value; }
        }

        /// <summary>
        /// 请求方商户的订单号
        /// </summary>
        private string _QryOrderNum;
        public string QryOrderNum
        {
            get { return _QryOrderNum; }
            set { _QryOrderNum = value; }
        }
        /// <summary>
        /// 报文流水号
        /// </summary>
        private string _PackageID;
        public string PackageID
        {
            get { return _PackageID; }
            set { _PackageID = value; }
        }

        /// <summary>
        /// 发送时间
        /// </summary>
        private DateTime _tranData;
        /// <summary>
        /// Formatted as yyyyMMdd for TranDate and HHmmssfff (9 characters) for TranTime in the
        /// query header.
        /// </summary>
        public DateTime TranData
        {
            get { return _tranData; }
            set { _tranData = value; }
        }


    }
}
