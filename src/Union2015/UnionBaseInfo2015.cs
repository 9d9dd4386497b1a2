/*
 * Defines the fixed code strings placed in card-network requests: business types, transaction
 * types and channel types. Each group is a class of string constants rather than an enum, so the
 * values can be assigned straight into string request fields.
 */
using PaymentLib.UnionPayB2B;

namespace PaymentLib.Union2015
{
    /// <summary>
    /// 商户基础信息实体（与B2B相同）
    /// </summary>
    public class UnionBaseInfo2015 : UnionBaseInfoB2B
    {
    }

    #region  交易类型
    public class Union_BizType2015
    {

        /// <summary>
        /// 消费
        /// </summary>
        public const string Consume = "000201";
        /// <summary>
        /// 查询，包括单笔查询，对账等
        /// </summary>
        public const string Query = "000000";
    }
    #endregion

    #region  交易子类型
    /// <summary>
    /// 交易类型
    /// </summary>
    public class Union_TxnType2015
    {
        /// <summary>
        /// 消费
        /// </summary>
        public const string Consume = "01";
        /// <summary>
        /// 消费撤销
        /// </summary>
        public const string ConsumeUndo = "31";
        /// <summary>
        /// 退货
        /// </summary>
        public const string Refund = "04";
        /// <summary>
        /// 查询，包括单笔查询，对账等
        /// </summary>
        public const string Query = "00";

    }
    #endregion

    #region  渠道类型
    /// <summary>
    /// In UnionPay2015.pay, a channel set in the merchant setup takes precedence over the one given
    /// on the order.
    /// </summary>
    public class Union_ChannelType2015
    {
        /// <summary>
        /// pc接入
        /// </summary>
        public const string Web = "07";

        /// <summary>
        /// 手机、平板等接入（wap）
        /// </summary>
        public const string Mobile = "08";
    }

    #endregion
}
