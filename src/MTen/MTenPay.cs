/*
 * Runs the H5 Tenpay flow: Pay, MTen_Sch and the notification handler combine the shared
 * MTenPayBaseInfo settings with per-call data. Pay and MTen_Sch send their parameters through
 * Post. Post signs them with the merchant key, form-posts them in UTF-8 and flattens the children
 * of the XML reply's root element into a NameValueCollection. Pay turns the returned token_id into
 * a redirect URL. The query and the query-string notification check a signature before Read maps
 * the fields onto a CallBackInfo, and a failed check gives the SignError result instead of an
 * exception.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using PaymentLib.Ten;

namespace PaymentLib.MTen
{
    /// <summary>
    /// 财付通(H5)：初始化取token_id后跳转支付，查询，通知；MD5签名，字符集UTF-8(charset=1)
    /// </summary>
    public class MTenPay : PayBase
    {
        /// <summary>
        /// Set once by the constructor and read by every call, so one instance always works for one
        /// merchant configuration.
        /// </summary>
        private MTenPayBaseInfo baseinfo;

        public MTenPay(MTenPayBaseInfo info)
        {
            this.baseinfo = info;
        }

        /// <summary>
        /// 财付通(H5)支付：向FrontPayUriInit初始化取得token_id，返回带token_id的支付链接
        /// </summary>
        public string Pay(MTenPayInfo info)
        {
            // Post writes entries in this insertion order and appends sign last, so the order here
            // is the order of the request body.
            NameValueCollection pram = new NameValueCollection();
            pram.Add("ver", baseinfo.ver);
            pram.Add("charset", baseinfo.charset);
            pram.Add("bank_type", baseinfo.bank_type);
            pram.Add("desc", info.Priv);
            pram.Add("bargainor_id", baseinfo.bargainor_id);
            pram.Add("sp_billno", info.Orderid);
            pram.Add("total_fee", info.Je.ToString());
            pram.Add("fee_type", baseinfo.fee_type);
            pram.Add("notify_url", baseinfo.notify_url);
            pram.Add("callback_url", baseinfo.callback_url);
            // Fourteen digits with a 24-hour clock; the same pattern is used to parse time_end in
            // Read.
            pram.Add("time_start", info.TransTime.ToString("yyyyMMddHHmmss"));
            NameValueCollection ret = Post(baseinfo.FrontPayUriInit, pram);
            // An absent or empty token_id means initialisation failed, and err_info from the reply
            // becomes the exception message, possibly null.
            if (string.IsNullOrEmpty(ret["token_id"]))
            {
                throw new Exception(ret["err_info"]);
            }
            // The token is URL-encoded again for the query string, and FrontPayUri gets "?"
            // appended, so it should carry no query of its own.
            return baseinfo.FrontPayUri + "?token_id=" + TenpayUtil.UrlEncode(ret["token_id"], "utf-8");
        }

        /// <summary>
        /// 财付通(H5)查询
        /// </summary>
        public CallBackInfo MTen_Sch(MTenPaySchInfo info)
        {
            NameValueCollection pram = new NameValueCollection();
            pram.Add("ver", baseinfo.ver);
            pram.Add("charset", baseinfo.charset);
            pram.Add("bargainor_id", baseinfo.bargainor_id);
            pram.Add("sp_billno", info.OrderID);
            pram.Add("transaction_id", info.transid);
            pram.Add("date", info.TransDate.ToString("yyyyMMdd"));
            pram.Add("attach", info.Resv);
            NameValueCollection ret = Post(baseinfo.SchUri, pram);
            // A reply with no pay_result is returned as Error with retmsg, without any signature
            // check.
            if (ret["pay_result"] == null)
            {
                CallBackInfo cbinfo = new CallBackInfo();
                cbinfo.Type = SuccessType.Error;
                cbinfo.Msg = ret["retmsg"];
                return cbinfo;
            }
            // Otherwise the reply's sign must equal the signature recomputed over the reply with
            // the merchant key, or the fields are not read.
            return ret["sign"] == PayRequestHandler.Sign(ret, baseinfo.key, "utf-8") ? Read(ret) : SignError();
        }

        /// <summary>
        /// 财付通(H5)通知（地址栏参数）
        /// </summary>
        public CallBackInfo MTenPay_GetPost(HttpContext context)
        {
            PayResponseHandler payHandler = new PayResponseHandler(context);
            payHandler.setKey(baseinfo.key);
            // The count test short-circuits, so a request without query parameters is rejected
            // before any signature work.
            if (context.Request.QueryString.Count > 0 && payHandler.isTenpaySign())
            {
                return Read(context.Request.QueryString);
            }
            return SignError();
        }

        private CallBackInfo Read(NameValueCollection ret)
        {
            CallBackInfo cbinfo = new CallBackInfo();
            // Only the exact string "0" is success; any other value, or a missing one, is Fail.
            cbinfo.Type = ret["pay_result"] == "0" ? SuccessType.Success : SuccessType.Fail;
            cbinfo.Msg = ret["pay_info"];
            cbinfo.OrderNumber = ret["sp_billno"];
            cbinfo.Qid = ret["transaction_id"];
            cbinfo.CupReserved = ret["attach"];
            cbinfo.OrderCurrency = ret["fee_type"] == "1" ? CurrencyType.RMB : CurrencyType.Other;
            // GetInt turns a missing or non-numeric total_fee into 0, e.g. "1230" gives 1230 but
            // "12.30" gives 0.
            cbinfo.OrderAmount = GetInt(ret["total_fee"]);
            if (cbinfo.Type == SuccessType.Success)
            {
                // time_end is parsed only on success and must be exactly yyyyMMddHHmmss, or
                // ParseExact throws; other results keep RespTime at DateTime.MinValue.
                cbinfo.RespTime = DateTime.ParseExact(ret["time_end"], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            return cbinfo;
        }

        private CallBackInfo SignError()
        {
            CallBackInfo cbinfo = new CallBackInfo();
            cbinfo.Type = SuccessType.Error;
            cbinfo.Msg = ErrorMsg.E1003(BankType.MTenPay);
            return cbinfo;
        }

        /// <summary>
        /// 签名后POST，返回应答XML根节点下的字段
        /// </summary>
        private NameValueCollection Post(string uri, NameValueCollection pram)
        {
            // Signing changes the caller's collection by adding sign, so each call passes a fresh
            // collection, as Pay and MTen_Sch do.
            pram.Add("sign", PayRequestHandler.Sign(pram, baseinfo.key, "utf-8"));
            StringBuilder body = new StringBuilder();
            foreach (string name in pram.AllKeys)
            {
                // Values are UTF-8 URL-encoded, while names are written raw; "&" goes before every
                // pair but the first.
                body.Append((body.Length > 0 ? "&" : "") + name + "=" + TenpayUtil.UrlEncode(pram[name], "utf-8"));
            }
            string responseString;
            using (HttpWebResponse webReponse = GetResponse(uri, body.ToString(), Encoding.UTF8))
            {
                // The body is read fully inside the using, so the response is disposed before the
                // XML is parsed.
                responseString = new StreamReader(webReponse.GetResponseStream(), Encoding.UTF8).ReadToEnd();
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(responseString);
            NameValueCollection ret = new NameValueCollection();
            // Expects a document element named root, and each child becomes one entry, e.g.
            // <root><token_id>abc</token_id></root> gives ret["token_id"] == "abc"; a repeated
            // child name is appended, so the indexer returns both values joined by a comma.
            foreach (XmlNode child in xmlDoc.SelectSingleNode("root").ChildNodes)
            {
                ret.Add(child.Name, child.InnerText);
            }
            return ret;
        }
    }
}
