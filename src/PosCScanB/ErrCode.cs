/*
 * Names integer error codes, with SUCCESS as 0 and failure kinds numbered 1 through 21.
 */
namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// Each member has an explicit value, so integer casts to or from ErrCode keep their meaning
    /// only while these numbers stay unchanged.
    /// </summary>
    public enum ErrCode
    {
        SUCCESS = 0, 
        INTERNAL_ERROR = 1, 
        BAD_REQUEST = 2, 
        NO_SERVICE = 3, 
        TIMEOUT = 4, 
        NO_ORDER = 5,   
        OPERATION_NOT_ALLOWED = 6, 
        TARGET_FAIL = 7, 
        DUP_ORDER = 8, 
        NET_ERROR = 9, 
        NO_MERCHANT = 10, 
        ORDER_PROCESSING = 11, 
        INACTIVE_MERCHANT = 12, 
        ABNORMAL_REQUEST_TIME = 13, 
        TXN_DISCARDED = 14, 
        BAD_SIGN = 15, 
        INVALID_MSGSRC = 16,
        INVALID_ORDER = 17,
        NO_CROSS_DAY_TRADING = 18, 
        DENIED_IP = 19, 
        INVLID_MERCHANT_CONFIG = 20, 
        INVALID_RESPONSE = 21
    }
}
