/*
 * Checks a notification's query string. It rebuilds the signature with PayRequestHandler.Sign over
 * every query parameter except sign, using the key from setKey and the charset from
 * PayBase.BaseEncoding, and compares the result with the sign parameter.
 */
using System.Collections.Specialized;
using System.Web;

namespace PaymentLib.Ten
{
    /// <summary>
    /// 财付通通知：验证地址栏参数的MD5签名
    /// </summary>
    public class PayResponseHandler
    {
        private HttpContext _context;
        private string _key;

        public PayResponseHandler(HttpContext context)
        {
            _context = context;
        }

        /// <summary>
        /// 设置密钥
        /// </summary>
        public void setKey(string key)
        {
            _key = key;
        }

        /// <summary>
        /// 字符集取PayBase.BaseEncoding；sign是否为按参数名排序的“参数=值&amp;”串加“key=密钥”的MD5
        /// </summary>
        public bool isTenpaySign()
        {
            NameValueCollection query = _context.Request.QueryString;
            // The match is exact and case-sensitive; when sign is missing it reads as null, so the
            // result is false.
            return PayRequestHandler.Sign(query, _key, PayBase.BaseEncoding.WebName) == query["sign"];
        }
    }
}
