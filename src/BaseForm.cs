using System.Security.Permissions;


namespace PaymentLib
{
    /// <summary>
    /// 支付平台
    /// </summary>
    public enum BankType
    {
        /// <summary>
        /// 未定义
        /// </summary>
        UnDefine = 0,
        /// <summary>
        /// 银联
        /// </summary>
        UnionPay = 1,
        ChinaPay = 2,
        ICBCPay = 3,
        TenPay = 5,
        BOCPay = 6,
        AliPay = 7,
        MAliPay = 9,
        WxPay = 10,
        CMBPay = 11,
        ABCPay = 12,
        MChinaUms = 13,
        MTenPay = 14,
        /// <summary>
        /// 银联2015新版 改版部分未定
        /// </summary>
        UnionPay2015 = 15,
        /// <summary>
        /// 农业银行
        /// </summary>
        ABChina = 8,
        MCCBPay = 16,
        ChinaPay2016 = 17,
        BestPay = 18,
        AliPay2 = 19,
        UnionPayB2B = 20,
        WTZPay = 21,
        CScanbB = 22,
        EBSPay = 23,
        /// <summary>
        /// 建行
        /// </summary>
        CCBPay = 4,
    }
    /// <summary>
    /// 支付币种
    /// </summary>
    public enum CurrencyType
    {
        /// <summary>
        /// 人民币
        /// </summary>
        RMB = 0,
        Other = 1,
        CNY = RMB,
        USD = 2,
        USDollar = USD,
        /// <summary>
        /// 港币
        /// </summary>
        GANGB = 3,
    }


    /// <summary>
    /// 文件存在是的文件操作
    /// </summary>
    public enum FileExistsAction
    {
        /// <summary>
        /// 覆盖原文件
        /// </summary>
        Overwrite,
        /// <summary>
        /// 将信息加入到使用当前编码的原文件的末尾。
        /// </summary>
        Append,
        /// <summary>
        /// 取消操作
        /// </summary>
        Cancel,
    }

    /// <summary>
    /// 访问Http类型
    /// </summary>
    public enum HttpVerb
    {
        /// <summary>
        /// 获取由Request-URI标识的信息.
        /// </summary>
        GET,

        /// <summary>
        /// 向指定资源提交数据进行处理请求(例如提交表单或者上传文件）。
        /// 数据被包含在请求体中。POST请求可能会导致新的资源的建立和/或已有资源的修改。
        /// </summary>
        POST,
        /// <summary>
        /// 与GET相同，但是没有响应的主体。
        /// </summary>
        HEAD,
    }
}
