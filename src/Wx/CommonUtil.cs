namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信支付公用方法
    /// </summary>
    public static class CommonUtil
    {
        /// <summary>
        /// 随机字符串(32位)
        /// </summary>
        public static string CreateNoncestr()
        {
            return PayBase.GetRandom(32, false);
        }
    }
}
