/*
 * Holds one flat set of gateway parameters as read-write properties, each backed by a private
 * field with no validation, trimming or conversion in its getter or setter. Every string field
 * starts as the empty string and PAYMENT starts at zero, so a fresh instance reads back with no
 * nulls, and an unset value looks the same as one set to empty. No property is computed or checked
 * from another, so setting them in any order gives the same object.
 */
namespace PaymentLib.CCB
{
    /// <summary>
    /// No constructor is declared, so the default parameterless one leaves every field at its
    /// initializer value.
    /// </summary>
    public class CCBBaseInfo
    {
        /// <summary>
        /// Only the starting value is empty; assigning null through a setter stores null, so later
        /// readers can still see null.
        /// </summary>
        private string _MERCHANTID = "";

        public string MERCHANTID
        {
            get { return _MERCHANTID; }
            set { _MERCHANTID = value; }
        }
        private string _POSID = "";

        public string POSID
        {
            get { return _POSID; }
            set { _POSID = value; }
        }
        private string _BRANCHID = "";

        public string BRANCHID
        {
            get { return _BRANCHID; }
            set { _BRANCHID = value; }
        }
        private string _ORDERID = "";

        public string ORDERID
        {
            get { return _ORDERID; }
            set { _ORDERID = value; }
        }
        /// <summary>
        /// A decimal keeps an amount such as 12.50 exactly, with both decimal places, instead of
        /// rounding it as a binary fraction would.
        /// </summary>
        private decimal _PAYMENT = 0;

        public decimal PAYMENT
        {
            get { return _PAYMENT; }
            set { _PAYMENT = value; }
        }
        private string _CURCODE = "";

        public string CURCODE
        {
            get { return _CURCODE; }
            set { _CURCODE = value; }
        }
        private string _TXCODE = "";

        public string TXCODE
        {
            get { return _TXCODE; }
            set { _TXCODE = value; }
        }
        private string _REMARK1 = "";

        public string REMARK1
        {
            get { return _REMARK1; }
            set { _REMARK1 = value; }
        }
        private string _REMARK2 = "";

        public string REMARK2
        {
            get { return _REMARK2; }
            set { _REMARK2 = value; }
        }
        /// <summary>
        /// MAC is only stored here; no member of this class derives it from the other fields, so it
        /// stays empty until a caller assigns it.
        /// </summary>
        private string _MAC = "";

        public string MAC
        {
            get { return _MAC; }
            set { _MAC = value; }
        }
        private string _TYPE = "";

        public string TYPE
        {
            get { return _TYPE; }
            set { _TYPE = value; }
        }

        private string _PUB = "";

        public string PUB
        {
            get { return _PUB; }
            set { _PUB = value; }
        }

        private string _GATEWAY = "";

        public string GATEWAY
        {
            get { return _GATEWAY; }
            set { _GATEWAY = value; }
        }

        private string _CLIENTIP = "";

        public string CLIENTIP
        {
            get { return _CLIENTIP; }
            set { _CLIENTIP = value; }
        }

        private string _REGINFO = "";

        public string REGINFO
        {
            get { return _REGINFO; }
            set { _REGINFO = value; }
        }
        private string _PROINFO = "";

        public string PROINFO
        {
            get { return _PROINFO; }
            set { _PROINFO = value; }
        }
        private string _REFERER = "";

        public string REFERER
        {
            get { return _REFERER; }
            set { _REFERER = value; }
        }
        private string _URL = "";

        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }
        /// <summary>
        /// ORDERDATE, like BEGORDERTIME and ENDORDERTIME below, is a string, so any date format
        /// passes through unchanged and none is checked.
        /// </summary>
        private string _ORDERDATE = "";

        public string ORDERDATE
        {
            get { return _ORDERDATE; }
            set { _ORDERDATE = value; }
        }

        private string _QUPWD = "";
        public string QUPWD
        {
            get { return _QUPWD; }
            set { _QUPWD = value; }
        }
       
        private string _BEGORDERTIME = "";

        public string BEGORDERTIME
        {
            get { return _BEGORDERTIME; }
            set { _BEGORDERTIME = value; }
        }
        private string _ENDORDERTIME = "";

        public string ENDORDERTIME
        {
            get { return _ENDORDERTIME; }
            set { _ENDORDERTIME = value; }
        }
        private string _KIND = "";

        public string KIND
        {
            get { return _KIND; }
            set { _KIND = value; }
        }
        private string _STATUS = "";

        public string STATUS
        {
            get { return _STATUS; }
            set { _STATUS = value; }
        }
        
        private string _SEL_TYPE = "";

        public string SEL_TYPE
        {
            get { return _SEL_TYPE; }
            set { _SEL_TYPE = value; }
        }
        /// <summary>
        /// PAGE is a string rather than a number, so a value like "2" is kept as text and nothing
        /// requires a positive page.
        /// </summary>
        private string _PAGE = "";

        public string PAGE
        {
            get { return _PAGE; }
            set { _PAGE = value; }
        }

        private string _OPERATOR = "";

        public string OPERATOR
        {
            get { return _OPERATOR; }
            set { _OPERATOR = value; }
        }

        private string _CHANNEL = "";

        public string CHANNEL
        {
            get { return _CHANNEL; }
            set { _CHANNEL = value; }
        }

        private string _SIGNIP = "";
        /// <summary>
        /// 验签服务器地址
        /// </summary>
        public string SIGNIP
        {
            get { return _SIGNIP; }
            set { _SIGNIP = value; }
        }

        private int _SIGNPORT = 0;
        /// <summary>
        /// 验签服务器端口
        /// </summary>
        public int SIGNPORT
        {
            get { return _SIGNPORT; }
            set { _SIGNPORT = value; }
        }
    }
}
