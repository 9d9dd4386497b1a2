using System;

namespace PaymentLib
{
    /// <summary>
    /// 返回的错误信息
    /// </summary>
    public static class ErrorMsg
    {
        /// <summary>
        /// 无需操作
        /// </summary>
        public static string E1000() { return "E1000:该支付平台无需此操作"; }
        /// <summary>
        /// 不支持的支付平台
        /// </summary>
        public static string E1001() { return "E1001:不支持该支付平台"; }
        /// <summary>
        /// 操作时发生异常
        /// </summary>
        public static string E1002(string operation, Exception err) { return "E1002:" + operation + "时发生异常:" + (err == null ? "" : err.Message); }
        /// <summary>
        /// 银行签名验证失败
        /// </summary>
        public static string E1003(BankType bank) { return "E1003:" + bank + "签名验证失败"; }
        /// <summary>
        /// 退款失败
        /// </summary>
        public static string E1005(BankType bank) { return "E1005:" + bank + "退款失败"; }
    }
}
