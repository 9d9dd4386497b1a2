namespace PaymentLib
{
    public enum SuccessType
    {
        /// <summary>
        /// 发生异常
        /// </summary>
        Error=0,
        /// <summary>
        /// 付款成功
        /// </summary>
        Success=1,
        /// <summary>
        /// 失败,需要查单或重新发起交易
        /// </summary>
        Fail=2,
        /// <summary>
        /// 尚未付款
        /// </summary>
        Wait = 3,
        /// <summary>
        /// 订单不存在
        /// </summary>
        NotFound=4
    }
}
