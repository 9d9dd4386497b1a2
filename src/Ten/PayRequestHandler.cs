/*
 * Builds a signed payment request. After setKey and setGateUrl, init clears the parameters,
 * setParameter fills them, and getAllParameters adds a sign entry and returns the table. Sign is
 * also used by PayResponseHandler. It joins every parameter other than sign as name=value& in
 * ordinal name order, appends key=<key>, and hashes the result with MD5Util in a charset chosen by
 * the caller.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace PaymentLib.Ten
{
    /// <summary>
    /// 财付通支付请求：网关地址、参数及其MD5签名
    /// </summary>
    public class PayRequestHandler
    {
        private string _key;
        private string _gateUrl;
        private Hashtable _parameters = new Hashtable();

        /// <summary>
        /// 设置密钥
        /// </summary>
        public void setKey(string key)
        {
            _key = key;
        }

        /// <summary>
        /// 初始化，清空参数
        /// </summary>
        public void init()
        {
            // Only the parameters are cleared; the key and the gateway address stay.
            _parameters.Clear();
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        public void setParameter(string parameter, string parameterValue)
        {
            _parameters[parameter] = parameterValue;
        }

        /// <summary>
        /// 设置网关地址
        /// </summary>
        public void setGateUrl(string gateUrl)
        {
            _gateUrl = gateUrl;
        }

        /// <summary>
        /// 网关地址
        /// </summary>
        public string getGateUrl()
        {
            return _gateUrl;
        }

        /// <summary>
        /// 全部参数，sign取Sign（字符集取cs）
        /// </summary>
        public Hashtable getAllParameters()
        {
            NameValueCollection signpram = new NameValueCollection();
            foreach (DictionaryEntry item in _parameters)
            {
                signpram.Add((string)item.Key, Convert.ToString(item.Value));
            }
            // The charset is the cs parameter, or an empty string when cs is absent. Because Sign
            // skips sign, calling this twice gives the same value.
            _parameters["sign"] = Sign(signpram, _key, Convert.ToString(_parameters["cs"]));
            return _parameters;
        }

        /// <summary>
        /// 按参数名排序的“参数=值&amp;”串加“key=密钥”的MD5，不含sign
        /// </summary>
        public static string Sign(NameValueCollection pram, string key, string charset)
        {
            string[] names = pram.AllKeys;
            // Ordinal order puts upper case before lower case, so the keys bank_type, Attach and
            // total_fee sort as Attach, bank_type, total_fee.
            Array.Sort(names, StringComparer.Ordinal);
            StringBuilder strsb = new StringBuilder();
            foreach (string name in names)
            {
                if (name != "sign")
                {
                    // Empty values are kept: {total_fee=100, attach=} with key K hashes
                    // attach=&total_fee=100&key=K.
                    strsb.Append(name + "=" + pram[name] + "&");
                }
            }
            return MD5Util.GetMD5(strsb.ToString() + "key=" + key, charset);
        }
    }
}
