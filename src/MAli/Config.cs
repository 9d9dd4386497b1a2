namespace PaymentLib.MAli
{
    /// <summary>
    /// 支付宝手机网站支付的合作者身份和密钥
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// 合作者身份ID
        /// </summary>
        public static string Partner;
        /// <summary>
        /// MD5密钥
        /// </summary>
        public static string Key;
    }
}
