/*
 * Handles payments through a form-post gateway in three ways: it builds an auto-submitting HTML
 * payment form, runs a signed query that returns XML, and checks the signed callback sent back
 * through the browser. TenPay keeps one TenBaseInfo with the merchant key, merchant id and gateway
 * URLs. Ten_Sch sends an MD5-signed query string and reads the XML answer. Only when pay_result is
 * 0 does it recompute the signature over fixed fields, through BulidPram and CheckXML, before
 * reporting success. TenpayUtil supplies URL coding with a GB2312 fallback, a Unix timestamp and a
 * random digit string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Net;
using System.Web;
using System.IO;
using System.Globalization;

namespace PaymentLib.Ten
{
    /// <summary>
    /// Query input for Ten_Sch. Charset names the encoding used for the MD5 signature, the request
    /// and the reply, so it must be a name Encoding.GetEncoding accepts.
    /// </summary>
    public class TenSchInfo
    {

        private DateTime _date;

        /// <summary>
        /// 日期 查询日期
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
            }
        }

        private string _transaction_id;

        /// <summary>
        /// 号订单号。
        /// </summary>
        public string Transaction_id
        {
            get { return _transaction_id; }
            set { _transaction_id = value; }
        }

        private string _sp_billno;

        /// <summary>
        /// 商户系生成的订单号接口中原样返回。
        /// </summary>
        public string Sp_billno
        {
            get { return _sp_billno; }
            set { _sp_billno = value; }
        }

        private string _attach;
        /// <summary>
        /// 可选参数 根据需求确定 商户系统回调时原样回传给商户。
        /// </summary>
        public string Attach
        {
            // A null or empty attach is returned as "0", so the query always carries a non-empty
            // attach value.
            get {if(string.IsNullOrEmpty(_attach)){
                return "0";}    
            return _attach; }
            set { _attach = value; }
        }

        private string _charset;

        public string Charset
        {
            get { return _charset; }
            set { _charset = value; }
        }

        private string _sign;
        /// <summary>
        ///MD5签名结果
        /// </summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
    }

    public class TenPay:PayBase
    {
        /// <summary>
        /// Supplies Key, Bargainor_id, GateUri and GateSchUri to every method; the constructor
        /// replaces this default instance with the caller's.
        /// </summary>
        private TenBaseInfo baseinfo = new TenBaseInfo();

        public TenPay(TenBaseInfo info)
        {
            this.baseinfo = info;
        }

        /// <summary>
        /// 财付通支付的表单生成
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Ten_PayFront(TenPayInfo info)
        {
            // The form's fields come from info and baseinfo, and sign is set from info.Sign as
            // given rather than computed here.
            string key = baseinfo.Key;
            //创建支付请求对象
            PayRequestHandler reqHandler = new PayRequestHandler();
            //初始化
            reqHandler.setKey(key);
            // init runs before any parameter is set. cmdno 1 marks a payment; Ten_Sch sends 2, and
            // Ten_GetPost only fills results when it sees 1.
            reqHandler.init();
            //根据需求设置相关参数
            reqHandler.setParameter("cmdno", "1");
            reqHandler.setGateUrl(baseinfo.GateUri);
            reqHandler.setParameter("date", info.Date.ToString("yyyyMMdd"));//订单时间。8 位数字，精确到天 //必填项
            reqHandler.setParameter("bargainor_id", baseinfo.Bargainor_id);//商户号 ，由财付通统一分配 //必填项
            reqHandler.setParameter("transaction_id", info.Transaction_id);//交易号，28 位长度的数字字符串。前10 位为商户号（ bargainor_id ）， //必填项
            reqHandler.setParameter("sp_billno", info.Sp_billno);//商户订单号，长度若超过32 位， 取后32 位。财付通只记录商户订单号 ， //必填项
            reqHandler.setParameter("total_fee", info.Total_fee.ToString());//总金额，以分为单位 //必填项
            reqHandler.setParameter("fee_type", info.Fee_type);//现金支付币种 //必填项 （1）币种支持RMB，HKD，USD，GBP，CAD，JPY，EUR，AUD，SGD，KRW
            reqHandler.setParameter("return_url", info.Return_url);//页面跳转同步通知页面url //必填项
            reqHandler.setParameter("attach", info.Attach);//商户自定义数据包，在支付完成通知和对账文件中会返回该数据包。
            reqHandler.setParameter("desc", info.Desc);//交易说明，显示在财付通系统的帐单描述字段中  //可填（UTF8编码，长度200）
            reqHandler.setParameter("bank_type", info.Bank_type);//银行类型，参见银行列表  //必填项 （1）支持直接支付(借记卡)、财付通余额、网行银、信用卡
            reqHandler.setParameter("cs", info.Cs);//客户端操作系统。 //必填项
            reqHandler.setParameter("sign", info.Sign);

            string sHtmlText = "";
            //************************财付通支付信 返回提交 JS*********************
            sHtmlText += "<body onload=\"javascript:document.getElementById('pay_form').submit();\">";

            // The gate URL and every field are HTML-attribute-encoded, so quotes or angle brackets
            // in values cannot break the markup.
            sHtmlText += "<form id=\"pay_form\" method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(reqHandler.getGateUrl()) + "\" >\n";
            //创建xml请求字符串
            Hashtable parameters = reqHandler.getAllParameters();
            // Fields come out in Hashtable enumeration order, which need not match the order of
            // the setParameter calls.
            foreach (DictionaryEntry element in parameters)
            {
                sHtmlText += "<input type=\"hidden\" name=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(element.Key)) + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(element.Value)) + "\" >\n";
            }
            // The body's onload handler submits the form as soon as the page loads, with no user
            // action needed.
            sHtmlText += "<input type=\"submit\" style=\"display:none;\" />";
            sHtmlText += "</form>\n";
            sHtmlText += "</body>";

            return sHtmlText;
        }
        /// <summary>
        /// Checks a query reply's signature. It collects every child of root, then copies ten fixed
        /// fields into signpram, which keeps them sorted by key. It joins them as key=value pairs
        /// with &amp;, appends &amp;key= and the merchant key, and MD5-hashes the result using the
        /// reply's charset. The hash must equal the reply's sign. A missing field throws
        /// KeyNotFoundException, and signpram must arrive empty or Add throws on a repeated key.
        /// </summary>
        private bool CheckXML(XmlNode xml, ref SortedDictionary<string, string> signpram)
        {
            SortedDictionary<string, string> pram = new SortedDictionary<string, string>();
            BulidPram(xml, ref pram);
            pram.Add("key", baseinfo.Key);
            signpram.Add("cmdno", pram["cmdno"]);
            signpram.Add("pay_result", pram["pay_result"]);
            signpram.Add("date", pram["date"]);
            signpram.Add("bargainor_id", pram["bargainor_id"]);
            signpram.Add("transaction_id", pram["transaction_id"]);
            signpram.Add("sp_billno", pram["sp_billno"]);
            signpram.Add("total_fee", pram["total_fee"]);
            signpram.Add("fee_type", pram["fee_type"]);
            signpram.Add("attach", pram["attach"]);
            signpram.Add("pay_info", pram["pay_info"]);

            StringBuilder strsb = new StringBuilder();
            foreach (KeyValuePair<string, string> item in signpram)
            {
                strsb.Append(item.Key + "=" + item.Value + "&");
            }
            // Removes the trailing & left by the loop: pairs a=1 and b=2 become a=1&b=2.
            strsb.Remove(strsb.Length - 1, 1);
            // The charset is taken from the reply itself, so the hash uses the same encoding the
            // gateway declared.
            string expectedSign = MD5Util.GetMD5(strsb.ToString() + "&key=" + baseinfo.Key, pram["charset"]);

            // Case-sensitive comparison, so MD5Util's digest and the reply's sign must also agree
            // in letter case.
            return expectedSign == pram["sign"];

        }

        /// <summary>
        /// Adds one entry per child element, name mapped to InnerText. A second child with the same
        /// name makes Add throw ArgumentException.
        /// </summary>
        private void BulidPram(XmlNode xml, ref SortedDictionary<string, string> pram)
        {
            foreach (XmlNode child in xml.ChildNodes)
            {
                pram.Add(child.Name, child.InnerText);
            }
        }

        /// <summary>
        /// 财付通查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Ten_Sch(TenSchInfo info)
        {

            // Built by hand in ascending key order. The text up to this point, without sign, is
            // exactly what gets hashed, so any key appended after the sign line would be sent
            // unsigned.
            string param = "";
            param += "attach=" + info.Attach;
            param += "&bargainor_id=" + baseinfo.Bargainor_id;
            param += "&charset=" + info.Charset;
            param += "&cmdno=2";
            param += "&date=" + info.Date.ToString("yyyyMMdd");
            param += "&output_xml=" + "1";
            param += "&sp_billno=" + info.Sp_billno;
            param += "&transaction_id=" + info.Transaction_id;
            // The hash covers the query so far plus &key= and the merchant key, in info.Charset.
            // Values are not URL-encoded, so they are signed and sent as raw text.
            param += "&sign=" + MD5Util.GetMD5(param + "&key=" + baseinfo.Key, info.Charset);
            HttpWebResponse webReponse = GetResponse(baseinfo.GateSchUri, param, System.Text.Encoding.GetEncoding(info.Charset));
            StreamReader Reader = new StreamReader(webReponse.GetResponseStream(), System.Text.Encoding.GetEncoding(info.Charset));
            string responseString = Reader.ReadToEnd();
            webReponse.Close();
            CallBackInfo cbinfo = new CallBackInfo();

            // An empty reply skips all parsing and returns a CallBackInfo in its default state.
            if (!string.IsNullOrEmpty(responseString))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(responseString);
                XmlNode root = xmlDoc.SelectSingleNode("root");
                XmlNode pay_node = root.SelectSingleNode("pay_result");
                // A reply without pay_result is treated as an Error, with Msg taken from retmsg.
                if (pay_node == null)
                {
                    cbinfo.Type = SuccessType.Error;
                    cbinfo.Msg = root.SelectSingleNode("retmsg").InnerText;

                }
                else
                {
                    // Only pay_result 0 goes through the signature check. Any other value becomes
                    // Fail with pay_info as the message, without verification.
                    if (pay_node.InnerText == "0")
                    {
                        SortedDictionary<string, string> parma = new SortedDictionary<string, string>();
                        if (CheckXML(root, ref parma))
                        {
                            cbinfo.Type = SuccessType.Success;
                            cbinfo.OrderNumber = parma["sp_billno"];
                            cbinfo.Qid = parma["transaction_id"];
                            cbinfo.CupReserved = parma["attach"];
                            // fee_type "1" maps to RMB; every other code maps to Other.
                            cbinfo.OrderCurrency = parma["fee_type"] == "1" ? CurrencyType.RMB : CurrencyType.Other;
                            // Convert.ToInt32 throws FormatException if total_fee holds anything
                            // but an integer.
                            cbinfo.OrderAmount = Convert.ToInt32(parma["total_fee"]);
                            // date is parsed as yyyyMMdd, so RespTime has no time of day.
                            cbinfo.RespTime = DateTime.ParseExact(parma["date"], "yyyyMMdd", CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            cbinfo.Type = SuccessType.Error;
                            cbinfo.Msg = ErrorMsg.E1003(BankType.TenPay);
                        }
                    }
                    else
                    {
                        cbinfo.Type = SuccessType.Fail;
                        cbinfo.Msg = root.SelectSingleNode("pay_info").InnerText;
                    }
                }

            }
            return cbinfo;
        }

        public CallBackInfo Ten_Refund(TenRefundInfo info)
        {

                throw new Exception("网址连不上!");
        }

        /// <summary>
        /// Handles the gateway's redirect back to the site. The query string must be non-empty and
        /// pass PayResponseHandler's sign check, or the result is Error. Only cmdno 1 fills fields;
        /// a signed callback with any other cmdno returns the default CallBackInfo.
        /// </summary>
        public CallBackInfo Ten_GetPost(HttpContext context)
        {
            CallBackInfo cbinfo = new CallBackInfo();
            PayResponseHandler payHandler = new PayResponseHandler(context);
            payHandler.setKey(baseinfo.Key);
            if (context.Request.QueryString.Count > 0 && payHandler.isTenpaySign())
            {

                if (context.Request.QueryString["cmdno"] == "1")
                {
                    // pay_result 0 means Success; any other value, a missing one included, means
                    // Fail.
                    cbinfo.Type = context.Request.QueryString["pay_result"] == "0" ? SuccessType.Success : SuccessType.Fail;
                    cbinfo.OrderCurrency = context.Request.QueryString["fee_type"] == "1" ? CurrencyType.RMB : CurrencyType.Other;
                    cbinfo.OrderNumber = context.Request.QueryString["sp_billno"];
                    cbinfo.Qid = context.Request.QueryString["transaction_id"];
                    cbinfo.OrderAmount = Convert.ToInt32(context.Request.QueryString["total_fee"]);
                    // RespTime is the moment this callback is handled, not a time sent by the
                    // gateway.
                    cbinfo.RespTime = DateTime.Now;
                    if (cbinfo.Type == SuccessType.Success)
                    {
                        // On success, Msg carries attach; on failure it is pay_result followed
                        // directly by pay_info, with no separator.
                        cbinfo.Msg = context.Request.QueryString["attach"];
                    }
                    else
                    {
                        cbinfo.Msg = context.Request.QueryString["pay_result"] + context.Request.QueryString["pay_info"];
                    }
                }

            }
            else
            {
                cbinfo.Type = SuccessType.Error;
                cbinfo.Msg = ErrorMsg.E1003(BankType.TenPay);
            }
            return cbinfo;
        }
    }

    public class TenpayUtil
    {
        public TenpayUtil()
        {
        }

        #region UrlEncode与UrlDecode
        /// <summary>
        /// URL转码与解码
        /// </summary>
        public static string UrlEncode(string instr, string charset)
        {
            // Null, empty and whitespace-only input all return "", so blanks are never encoded.
            if (instr == null || instr.Trim() == "")
                return "";
            else
            {
                string res;
                // An unknown charset name makes GetEncoding throw; the catch retries with GB2312,
                // so the caller gets an encoded string instead of an exception.
                try
                {
                    res = HttpUtility.UrlEncode(instr, System.Text.Encoding.GetEncoding(charset));
                }
                catch (Exception ex)
                {

                    res = HttpUtility.UrlEncode(instr, System.Text.Encoding.GetEncoding("GB2312"));
                }
                return res;
            }
        }

        public static string UrlDecode(string instr, string charset)
        {
            // Follows the same rules as UrlEncode: blank input gives "", and an unknown charset
            // falls back to GB2312.
            if (instr == null || instr.Trim() == "")
                return "";
            else
            {
                string res;
                try
                {
                    res = HttpUtility.UrlDecode(instr, System.Text.Encoding.GetEncoding(charset));
                }
                catch (Exception ex)
                {
                    res = HttpUtility.UrlDecode(instr, System.Text.Encoding.GetEncoding("GB2312"));
                }
                return res;
            }
        }
        #endregion

        #region 时间函数
        /// <summary>
        /// 取得Unix时间戳
        /// 以秒为单位，用10个数字表示
        /// </summary>
        /// <returns></returns>
        public static uint UnixStamp()
        {
            // Subtracts the epoch, converted through the current time zone, from the local clock.
            // Convert.ToUInt32 rounds the seconds to the nearest whole number.
            return Convert.ToUInt32((DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalSeconds);
        }
        #endregion

        #region 随机函数
        /// <summary>
        /// 生成随机字符串
        /// </summary>
        /// <param name="length">需要长度</param>
        /// <returns>满足长度的随机字符串</returns>
        public static string BuildRandomStr(int length)
        {
            // Four bytes from the cryptographic generator become one int. Masking with
            // int.MaxValue clears the sign bit, so the value runs from 0 to 2147483647 and has at
            // most 10 digits.
            byte[] bytes = new byte[4];
            using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
            {
                rand.GetBytes(bytes);
            }

            //生成随机数字
            int num = BitConverter.ToInt32(bytes, 0) & int.MaxValue;

            //为了防止生成的数字太小而进行补0
            string str = num.ToString();

            // Short values are left-padded with zeros: with length 8, 12345 becomes 00012345. For
            // any length above 10, the result always starts with a zero.
            if (str.Length < length)
            {
                int n = length - str.Length;

                while (n > 0)
                {
                    str = str.Insert(0, "0");
                    n--;
                }

            }

            //如果长度太长从左边开始取需要长度
            if (str.Length > length)
            {
                // Long values keep their leftmost digits: with length 4, 1234567 becomes 1234.
                // Length 0 gives an empty string, and a negative length makes Substring throw.
                str = str.Substring(0, length);
            }
            return str;
        }
        #endregion


    }
}
