/*
 * Handles CCB B2C payments by reflection over parameter models. GetPram reads each property of a
 * model and names it by its ParamModel attribute or property name. It returns the values in
 * ordinal key order without sign, and MakeSign hashes that set with the merchant SignKey. CCB2_pay
 * signs a request and renders an auto-posting form. CCB2_PaySrch signs and sends a query, then
 * checks its XML reply order by order. CCB2_PayResult fills a result model from the form and
 * checks its sign.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Serialization;

namespace PaymentLib.MCCB
{
    /// <summary>
    /// 建行B2C（建行模式2）
    /// </summary>
    public class MCCBPay : PayBase
    {
        CCB2BaseInfo baseInfo;

        public MCCBPay(CCB2BaseInfo info)
        {
            baseInfo = info;
        }

        /// <summary>
        /// 支付：自动提交到 uri 的表单
        /// </summary>
        public string CCB2_pay(CCB2SubmitInfo info, string uri)
        {
            // With check set, an empty required field throws ArgumentException before any HTML is
            // built.
            SortedDictionary<string, string> pram = GetPram(info, true);
            StringBuilder html = new StringBuilder();
            html.Append("<html>\r\n<head>\r\n<meta http-equiv='Content-Type' content='text/html; charset=utf-8' />\r\n<title>建行支付</title>\r\n</head>\r\n");
            html.Append("<body onload=\"javascript:document.getElementById('ccb2paysubmit').submit();\">\r\n");
            html.Append("<form id='ccb2paysubmit' action='" + uri + "' method='post'>\r\n");
            // sign is hashed over the other fields first; as a SortedDictionary key it then takes
            // its sorted place among them.
            pram.Add("sign", MakeSign(pram));
            foreach (KeyValuePair<string, string> kv in pram)
            {
                // Values are attribute-encoded; keys are written as they are.
                html.Append("<input type='hidden' name='" + kv.Key + "' value='" + HttpUtility.HtmlAttributeEncode(kv.Value) + "' />\r\n");
            }
            html.Append("</form>\r\n</body>\r\n</html>");
            return html.ToString();
        }

        /// <summary>
        /// 查询；isSaveTrans 为 false 时返回结果不可信
        /// </summary>
        public CCB2PaySrchResult CCB2_PaySrch(CCB2PaySrch info, string uri, out bool isSaveTrans)
        {
            SortedDictionary<string, string> pram = GetPram(info, true);
            StringBuilder data = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in pram)
            {
                // Each value is URL-encoded for transport while MakeSign hashes the raw values;
                // sign goes last.
                data.Append(kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Encoding.UTF8) + "&");
            }
            data.Append("sign=" + MakeSign(pram));
            string xml;
            using (HttpWebResponse response = GetResponse(uri, data.ToString(), Encoding.UTF8))
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                xml = sr.ReadToEnd();
            }
            // Stays false unless the XML deserializes and every returned order's sign matches.
            isSaveTrans = false;
            CCB2PaySrchResult result = null;
            try
            {
                result = (CCB2PaySrchResult)new XmlSerializer(typeof(CCB2PaySrchResult)).Deserialize(new StringReader(xml));
                isSaveTrans = true;
                // With no orders the loop does nothing and isSaveTrans stays true.
                foreach (queryorder order in result.queryorders ?? new queryorder[0])
                {
                    // &= keeps the flag false once any order fails its check.
                    isSaveTrans &= order.sign == MakeSign(GetPram(order, false));
                }
            }
            catch (Exception err)
            {
                // If parsing fails, result stays null; a failure inside the loop returns the
                // parsed result flagged false.
                isSaveTrans = false;
                log.Error("建行B2C查询", err, xml);
            }
            return result;
        }

        /// <summary>
        /// 支付结果通知
        /// </summary>
        public CallBackInfo CCB2_PayResult(HttpContext context)
        {
            CCB2ResultInfo info = new CCB2ResultInfo();
            foreach (PropertyInfo p in typeof(CCB2ResultInfo).GetProperties())
            {
                // Every property of CCB2ResultInfo gets the form value under its parameter name;
                // absent fields become null.
                p.SetValue(info, context.Request.Form[ParamName(p)]);
            }
            if (info.Sign != MakeSign(GetPram(info, false)))
            {
                return new CallBackInfo() { Type = SuccessType.Error, Msg = ErrorMsg.E1003(BankType.MCCBPay) };
            }
            // State "1" is Success and anything else Fail. Currency "156" is CNY and any other
            // code is taken as USD. OrderTime must be exactly yyyyMMddHHmmss or ParseExact throws.
            return new CallBackInfo()
            {
                Type = info.State == "1" ? SuccessType.Success : SuccessType.Fail,
                Msg = info.State,
                OrderNumber = info.OrderNumber,
                Qid = info.Qid,
                OrderAmount = GetInt(info.OrderAmount),
                OrderCurrency = info.OrderCurrency == "156" ? CurrencyType.CNY : CurrencyType.USD,
                RespTime = DateTime.ParseExact(info.OrderTime, "yyyyMMddHHmmss", CultureInfo.CurrentCulture),
                CupReserved = info.MerReserved1
            };
        }

        static string ParamName(PropertyInfo p)
        {
            ParamModelAttribute attr = (ParamModelAttribute)Attribute.GetCustomAttribute(p, typeof(ParamModelAttribute));
            return attr == null ? p.Name : attr.ParamName;
        }

        /// <summary>
        /// 参数名和值（不含sign）；check 时不可为空的参数为空则拒绝
        /// </summary>
        static SortedDictionary<string, string> GetPram(object info, bool check)
        {
            SortedDictionary<string, string> pram = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (PropertyInfo p in info.GetType().GetProperties())
            {
                ParamModelAttribute attr = (ParamModelAttribute)Attribute.GetCustomAttribute(p, typeof(ParamModelAttribute));
                // Null reads as ""; the cast throws if a property is not a string.
                string value = (string)p.GetValue(info) ?? "";
                if (check && !attr.IsCanBeEmpty && value == "")
                {
                    throw new ArgumentException(attr.ParamName + "不能为空");
                }
                // Keys use ParamName, and the sign property is skipped so it never signs itself;
                // two properties with the same name would make Add throw.
                if (ParamName(p) != "sign") pram.Add(ParamName(p), value);
            }
            return pram;
        }

        /// <summary>
        /// MD5(key1=value1&amp;key2=value2&amp;...&amp;SignKey)
        /// </summary>
        string MakeSign(SortedDictionary<string, string> pram)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in pram)
            {
                // Every pair is included, empty ones too, each followed by '&', and SignKey comes
                // right after the last '&': {a=1, b=""} hashes "a=1&b=&" + SignKey.
                sb.Append(kv.Key + "=" + kv.Value + "&");
            }
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(sb + baseInfo.SignKey));
            // Lower-case hex without dashes, 32 characters.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }

    /// <summary>
    /// 退款查询记录（CCB2BackSrchResult.lists）
    /// </summary>
    public class list
    {
    }
}
