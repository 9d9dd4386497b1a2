/*
 * These are static fields, so one set of values is shared across the whole process. Setting them
 * for one merchant replaces them for every caller.
 */
namespace PaymentLib.ALiPay2
{
    /// <summary>
    /// 支付宝2.0配置，由ALiPay2构造时填入
    /// </summary>
    public static class Config
    {
        public static string app_id;
        public static string gatewayUrl;
        public static string private_key;
        public static string alipay_public_key;
        public static string sign_type;
        public static string charset;
        public static string format;
    }
}
