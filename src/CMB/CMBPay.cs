/*
 * Builds the CMB payment page and runs the CMB order query, both driven by the CMBBaseInfo passed
 * to the constructor. Pay returns an HTML page whose form posts merchant and order fields to URL
 * as soon as the page loads. CMBPay_Sch posts a URL-encoded body to SchUri, parses the
 * query-string reply and maps its codes onto a CallBackInfo.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;

namespace PaymentLib.CMB
{
    /// <summary>
    /// 招商银行
    /// </summary>
    public class CMBPay : PayBase
    {
        CMBBaseInfo baseInfo;

        public CMBPay(CMBBaseInfo info)
        {
            baseInfo = info;
        }

        /// <summary>
        /// Encodes the value for an HTML attribute and turns a null into an empty value. The name
        /// is inserted as is, so only fixed field names are passed in.
        /// </summary>
        static string Input(string name, string value)
        {
            return "<input type='hidden' name='" + name + "' value='" + HttpUtility.HtmlAttributeEncode(value ?? "") + "' />\r\n";
        }

        /// <summary>
        /// 招商银行支付：自动提交到URL的表单
        /// </summary>
        public string Pay(CMBPayInfo info)
        {
            // Je is in fen, but the form sends yuan with two decimals: Je 12345 gives "123.45" and
            // Je 5 gives "0.05". The invariant culture keeps the dot as the decimal separator on
            // any system locale.
            return "<html>\r\n<head><meta http-equiv='Content-Type' content='text/html; charset=" + BaseEncoding.WebName + "' /><title>招商银行支付</title></head>\r\n" +
                "<body onload=\"javascript:document.getElementById('cmbpaysubmit').submit();\">\r\n" +
                "<form id='cmbpaysubmit' action='" + baseInfo.URL + "' method='post'>\r\n" +
                Input("corpID", baseInfo.corpID) +
                Input("corpName", baseInfo.corpName) +
                Input("retUrl", baseInfo.retUrl) +
                Input("orderID", info.Orderid) +
                Input("amount", (info.Je / 100m).ToString("F2", CultureInfo.InvariantCulture)) +
                Input("transTime", info.TransTime.ToString("yyyyMMddHHmmss")) +
                Input("priv", info.Priv) +
                "</form>\r\n</body>\r\n</html>";
        }

        /// <summary>
        /// 招商银行查询：向SchUri提交商户号、订单号和交易日期
        /// </summary>
        public CallBackInfo CMBPay_Sch(CMBPaySchInfo info)
        {
            // Only the values are URL-encoded. transDate is eight digits, and a null Resv is sent
            // as an empty resv field.
            string body = "corpID=" + HttpUtility.UrlEncode(baseInfo.corpID, BaseEncoding) +
                "&orderID=" + HttpUtility.UrlEncode(info.OrderID, BaseEncoding) +
                "&transDate=" + info.TransDate.ToString("yyyyMMdd") +
                "&resv=" + HttpUtility.UrlEncode(info.Resv ?? "", BaseEncoding);
            NameValueCollection ret;
            // The reply is read and parsed inside the using block, so nothing touches the stream
            // after the response is disposed.
            using (HttpWebResponse response = GetResponse(baseInfo.SchUri, body, BaseEncoding))
            {
                string text = new StreamReader(response.GetResponseStream(), BaseEncoding).ReadToEnd();
                log.Info("招商银行查询返回", text);
                ret = HttpUtility.ParseQueryString(text, BaseEncoding);
            }

            CallBackInfo cbi = new CallBackInfo();
            cbi.OrderNumber = info.OrderID;
            cbi.Msg = ret["retMsg"];
            // retCode 1001 is reported separately as NotFound. Any other code except 0000 is
            // Error, and only a 0000 reply goes on to read payment details.
            if (ret["retCode"] == "1001")
            {
                cbi.Type = SuccessType.NotFound;
            }
            else if (ret["retCode"] != "0000")
            {
                cbi.Type = SuccessType.Error;
            }
            else
            {
                // Only payStatus "Y" counts as Success. Any other status under a 0000 reply is
                // treated as still waiting.
                cbi.Type = ret["payStatus"] == "Y" ? SuccessType.Success : SuccessType.Wait;
                cbi.Qid = ret["bankSerial"];
                // Converts back to fen: "123.45" × 100 gives 12345. The int cast drops anything
                // past the second decimal, and a missing amount makes decimal.Parse throw.
                cbi.OrderAmount = (int)(decimal.Parse(ret["amount"], CultureInfo.InvariantCulture) * 100);
                cbi.OrderCurrency = CurrencyType.RMB;
                // payTime must be exactly fourteen digits, or ParseExact throws and no
                // CallBackInfo is returned.
                cbi.RespTime = DateTime.ParseExact(ret["payTime"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            return cbi;
        }
    }
}
