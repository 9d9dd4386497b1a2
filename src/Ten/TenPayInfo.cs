/*
 * Holds one order's values for a wallet-service payment: transaction and buyer ids, description,
 * date, the merchant's bill number, amount, return address, attach text, bank and fee type,
 * charset, requesting IP and signature. Properties are plain get/set with no checks. Only
 * Bank_type, Fee_type and Cs start with values; the rest are null, zero or DateTime's default
 * until set.
 */
using System;

namespace PaymentLib.Ten
{
    /// <summary>
    /// 支付参数
    /// </summary>
    public class TenPayInfo
    {
        private string _transaction_id;
        /// <summary>
        /// 唯一对应的交易凭证
        /// </summary>
        public string Transaction_id
        {
            set { _transaction_id = value; }
            get { return this._transaction_id; }
        }
        private string _purchaser_id;
        /// <summary>
        /// 买方账号
        /// </summary>
        public string Purchaser_id
        {
            set { _purchaser_id = value; }
            get { return this._purchaser_id; }
        }
        private string _desc;
        /// <summary>
        /// 商品描述
        /// </summary>
        public string Desc
        {
            set { _desc = value; }
            get { return this._desc; }
        }
        /// <summary>
        /// An unset Date is DateTime.MinValue, a valid value, so it cannot be told apart from a
        /// date that was filled.
        /// </summary>
        private DateTime _date;
        /// <summary>
        /// 交易日期
        /// </summary>
        public DateTime Date
        {
            set { _date = value; }
            get { return this._date; }
        }

        private string _sp_billno;
        /// <summary>
        /// 商户系统内部的订单号
        /// </summary>
        public string Sp_billno
        {
            set { _sp_billno = value; }
            get { return this._sp_billno; }
        }

        /// <summary>
        /// Held as an int, so it can carry only whole numbers.
        /// </summary>
        private int _total_fee;
        /// <summary>
        /// 总金额
        /// </summary>
        public int Total_fee
        {
            set { _total_fee = value; }
            get { return this._total_fee; }
        }

        private string _return_url;
        /// <summary>
        /// 返回商户
        /// </summary>
        public string Return_url
        {
            set { _return_url = value; }
            get { return this._return_url; }
        }

        private string _attach;
        /// <summary>
        /// 商户附加信息
        /// </summary>
        public string Attach
        {
            set { _attach = value; }
            get { return this._attach; }
        }

        private string _bank_type="0";
        /// <summary>
        /// 银行类型
        /// 0- 财付通支付
        /// 1 - 支持信用卡支付
        /// </summary>
        public string Bank_type
        {
            set { _bank_type = value; }
            get { return this._bank_type; }
        }

        private string _fee_type="1";
        /// <summary>
        /// 币种
        /// 1-人民币
        /// 2-美圆
        /// </summary>
        public string Fee_type
        {
            set { _fee_type = value; }
            get { return _fee_type; }
        }
        /// <summary>
        /// Defaults to "utf8" and is kept as a plain name with no parsing or check here.
        /// </summary>
        private string _cs = "utf8";
        public string Cs
        {
            get { return _cs; }
            set { _cs = value; }
        }
        private string _spbill_create_ip;
        /// <summary>
        /// 支付方ip 商户系统所在服务器的IP
        /// </summary>
        public string Spbill_create_ip
        {
            get { return _spbill_create_ip; }
            set { _spbill_create_ip = value; }
        }

        /// <summary>
        /// Sign is stored as given; nothing here computes it from the other properties, so changing
        /// one of them afterwards leaves it unchanged.
        /// </summary>
        private string _sign;
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
    }
}
