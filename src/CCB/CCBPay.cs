/*
 * Connects to the CCB payment gateway in three ways, and all of them read their merchant settings
 * from baseInfo. Pay builds a parameter string, signs it with a hex MD5 digest and returns an HTML
 * page that posts it to baseInfo.URL as soon as it loads. CCB_GetPost reads a bank callback from
 * the query string and accepts it only when util.exeSign, called with SIGNIP and SIGNPORT, replies
 * with a leading 'Y'. CCBPay_Sch posts a GBK-encoded order query; MakeSchCall then parses the XML
 * reply and CheckXML rebuilds the signed field string for the same exeSign check. Pay divides Je
 * by 100 before sending (12345 becomes 123.45), and both return paths multiply the amount back by
 * 100 into an int OrderAmount. A failed signature check is reported as a CallBackInfo of type
 * Error rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Xml;
using System.Security.Cryptography;
using System.Globalization;

namespace PaymentLib.CCB
{
    /// <summary>
    /// Holds a single merchant configuration for the instance's whole life; every request string
    /// and both verification calls read from baseInfo.
    /// </summary>
    public class CCBPay: PayBase
    {
        /// <summary>
        /// Set once by the constructor and never replaced; a null info makes each method fail at
        /// its first property read.
        /// </summary>
        CCBBaseInfo baseInfo;

        public CCBPay(CCBBaseInfo info)
        {
            baseInfo = info;
        }
        /// <summary>
        /// 建行支付
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Pay(CCBPayInfo info)
        {
            // Prefix shared by the sent and the digested strings. Je is divided by 100.00m, so a
            // Je of 12345 is written as 123.45 and a Je of 5 as 0.05. Key order is part of the
            // digested text, so reordering keys changes the MAC.
            string oif = "MERCHANTID=" + baseInfo.MERCHANTID +
                    "&POSID=" + baseInfo.POSID +
                    "&BRANCHID=" + baseInfo.BRANCHID +
                    "&ORDERID=" +info.Orderid+
                    "&PAYMENT=" + info.Je / 100.00m +//元 
                    "&CURCODE=" + baseInfo.CURCODE +
                    "&TXCODE=" + baseInfo.TXCODE +
                    "&REMARK1=" + baseInfo.REMARK1 +
                    "&REMARK2=" + baseInfo.REMARK2;
            // strParam is what the bank receives and macStr is what gets digested; both start as
            // the same prefix and only differ in case "3".
            string strParam = oif;

            string macStr = oif;

            // Only TYPE "3" appends fields; "0", "1" and any other value leave both strings as the
            // bare prefix. In case "3" the TYPE written out is the literal 1, not baseInfo.TYPE.
            switch (baseInfo.TYPE)
            {
                case "0":
                    break;
                case "1":
                    break;
                case "3":
                    // The digest input carries PUB between TYPE and GATEWAY, but strParam below
                    // leaves PUB out, so PUB affects the MAC without being transmitted; the
                    // remaining fields appear in the same order in both strings.
                    macStr = oif + "&TYPE=" + 1 +
                                "&PUB=" + baseInfo.PUB +  //该客户经建设银行认可的公钥校验串
                                "&GATEWAY=" + baseInfo.GATEWAY +  //生成银行账号内容中可送空值
                                "&CLIENTIP=" + baseInfo.CLIENTIP +    //客户端的IP地址
                                "&REGINFO=" + baseInfo.REGINFO +
                                "&PROINFO=" + baseInfo.PROINFO +
                                "&REFERER=" + baseInfo.REFERER;   //银行账号内容中的一个字段 
                    strParam = oif + "&TYPE=" + 1 +                //交易类型  0或1
                             "&GATEWAY=" + baseInfo.GATEWAY +  //生成银行账号内容中可送空值
                             "&CLIENTIP=" + baseInfo.CLIENTIP +    //客户端的IP地址
                             "&REGINFO=" + baseInfo.REGINFO +     //用户自理中内容中可送空值
                             "&PROINFO=" + baseInfo.PROINFO +    //银行账号内容中可送空值 
                             "&REFERER=" + baseInfo.REFERER;   //银行账号内容中可送空值
                    break;
                default:
                    break;
            }


            // The MAC is taken over macStr, not over strParam, so in case "3" it covers more text
            // than is sent.
            string CCBSign = Hex_MD5(macStr);                          //MAC字符串校验值
            // The whole signed parameter list goes into the query of the form's action URL, with
            // MAC appended last.
            string strURL = baseInfo.URL + "?" + strParam + "&MAC=" + CCBSign;     //建行页面  
            // The form has no input fields, so the browser POSTs to the action URL as the body
            // loads and all data travels in the URL; the page declares gb2312 as its charset.
            return "<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN'>\r\n" +
                             "<html>\r\n" +
                                 "<head>\r\n" +
                                    "<meta http-equiv='Content-Type' content='text/html; charset=gb2312' />\r\n" +
                                    "<title>建行支付</title>\r\n" +
                                 "</head>\r\n" +
                                 "<body onload=\"javascript:document.getElementById('ccbpaysubmit').submit();\">\r\n" +
                                      "<form id='ccbpaysubmit' name='form1' runat='server' action='"+strURL+"' method='post'>\r\n" +
                                      "</form>\r\n" +
                                 "</body>\r\n" +
                            "</html>";
        }


        /// <summary>
        /// md5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private String Hex_MD5(String str)
        {
            // Encoding.Default is the process's default code page, so any non-ASCII value turns
            // into bytes that depend on the server's settings.
            Byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
            bytes = new MD5CryptoServiceProvider().ComputeHash(bytes);
            String strResult = "";
            // Each byte becomes two lowercase hex digits, so the result is always 32 characters; a
            // byte 0x0A, for example, becomes "0a".
            for (int i = 0; i < bytes.Length; i++)
                strResult += bytes[i].ToString("x2");
            return strResult;
        }

        //回执数据验签
        public CallBackInfo CCB_GetPost(HttpContext context)
        {
            CallBackInfo model = null;
            // Values come only from the request's query string; any key that is not present yields
            // null.
            string POSID = context.Request.QueryString["POSID"];
            string BRANCHID = context.Request.QueryString["BRANCHID"];
            string ORDERID = context.Request.QueryString["ORDERID"];
            string PAYMENT = context.Request.QueryString["PAYMENT"];
            string CURCODE = context.Request.QueryString["CURCODE"];
            string REMARK1 = context.Request.QueryString["REMARK1"];
            string REMARK2 = context.Request.QueryString["REMARK2"];
            string ACC_TYPE = context.Request.QueryString["ACC_TYPE"];
            string SUCCESS = context.Request.QueryString["SUCCESS"];
            string TYPE = context.Request.QueryString["TYPE"];
            string REFERER = context.Request.QueryString["REFERER"];
            string CLIENTIP = context.Request.QueryString["CLIENTIP"];
            string ACCDATE = context.Request.QueryString["ACCDATE"];
            string USRMSG = context.Request.QueryString["USRMSG"];
            string CCBSign = context.Request.QueryString["SIGN"];          //MAC字符串校验值
            // Verification input is the text of the request URL after its first '?'; if there is
            // no '?', IndexOf gives -1, the +1 makes it 0, and the whole URL is sent.
            bool isCheckOk = CheckSign(context.Request.Url.ToString().Substring(context.Request.Url.ToString().IndexOf("?") + 1), context.Request.Url.ToString().Substring(context.Request.Url.ToString().LastIndexOf("=") + 1));
			if (isCheckOk)
            {
                // Only the exact string "Y" counts as paid; any other SUCCESS value, including
                // null, becomes a Fail result that carries that value as Msg.
                if (SUCCESS == "Y")
                {
                   // PAYMENT is read as a decimal and scaled: "123.45" gives 1234500, divided by
                   // 100 gives 12345. OrderNumber drops leading zeros ("000123" becomes "123")
                   // while Qid keeps ORDERID intact. ACCDATE must be exactly yyyyMMdd or
                   // ParseExact throws.
                   model = new CallBackInfo(){ 
                        CupReserved = CURCODE,
                        OrderAmount = (int)(Convert.ToDecimal(PAYMENT)*10000 / 100),
                        OrderCurrency = CurrencyType.RMB,
                        OrderNumber = ORDERID.TrimStart('0'),
                        Qid = ORDERID,
                        RespTime = DateTime.ParseExact(ACCDATE, @"yyyyMMdd",CultureInfo.CurrentCulture),
                        Type = SuccessType.Success
                    };                    
                }
                else
                {
                    model = new CallBackInfo  //详细信息
                    {
                        Type = SuccessType.Fail,
                        Msg = SUCCESS
                    };
                }
            }
            else
            {
                // SUCCESS is not looked at once verification fails, so even a "Y" callback is
                // reported as Error.
                model = new CallBackInfo()
                {
                    Type = SuccessType.Error,
                    Msg = ErrorMsg.E1003(BankType.CCBPay)
                };
             }
            return model;
        }

        #region 验签
        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="notifyData"></param>
        /// <param name="signMsg"></param>
        /// <returns></returns>
        private bool CheckSign(string notifyData, string signMsg)
        {
            // Verification is handed to util.exeSign with the configured SIGNIP and SIGNPORT; the
            // whole notify string is sent and only the reply is examined.
            NetPaySocketUtil util = new NetPaySocketUtil();
            // 验签
            string rlt = util.exeSign(baseInfo.SIGNIP, baseInfo.SIGNPORT, notifyData);
            // A 'Y' as the reply's first character means verified; any other first character means
            // not verified.
            if (rlt.Substring(0, 1) == "Y")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion



        /// <summary>
        /// 建行查询
        /// </summary>
        /// <param name="info"></param>
        public CallBackInfo CCBPay_Sch(CCBPaySchInfo info)
        {

            // oif is the digest input and carries an empty QUPWD, while str below is the body
            // actually sent and carries baseInfo.QUPWD; otherwise the two are identical. TXCODE
            // 410408 and TYPE 0 are fixed here, whereas Pay takes TXCODE from baseInfo.
            string oif = "MERCHANTID=" + baseInfo.MERCHANTID +
                    "&BRANCHID=" + baseInfo.BRANCHID +
                    "&POSID=" + baseInfo.POSID +
                    "&ORDERDATE=" + info.TransDate.ToString("yyyyMMdd") +
                    "&BEGORDERTIME=" + baseInfo.BEGORDERTIME +
                    "&ENDORDERTIME=" + baseInfo.ENDORDERTIME +
                    "&ORDERID=" + info.OrderID +
                    "&QUPWD=" +
                    "&TXCODE=" + "410408" +
                    "&TYPE=" + "0" +
                    "&KIND=" + baseInfo.KIND +
                    "&STATUS=" + baseInfo.STATUS +
                    "&SEL_TYPE=" + baseInfo.SEL_TYPE +
                    "&PAGE=" + baseInfo.PAGE +
                    "&OPERATOR=" + baseInfo.OPERATOR +
                    "&CHANNEL=" + baseInfo.CHANNEL;

            string str = "MERCHANTID=" + baseInfo.MERCHANTID +
                    "&BRANCHID=" + baseInfo.BRANCHID +
                    "&POSID=" + baseInfo.POSID +
                    "&ORDERDATE=" + info.TransDate.ToString("yyyyMMdd") +
                    "&BEGORDERTIME=" + baseInfo.BEGORDERTIME +
                    "&ENDORDERTIME=" + baseInfo.ENDORDERTIME +
                    "&ORDERID=" + info.OrderID +
                    "&QUPWD=" + baseInfo.QUPWD +
                    "&TXCODE=" + "410408" +
                    "&TYPE=" + "0" +
                    "&KIND=" + baseInfo.KIND +
                    "&STATUS=" + baseInfo.STATUS +
                    "&SEL_TYPE=" + baseInfo.SEL_TYPE +
                    "&PAGE=" + baseInfo.PAGE +
                    "&OPERATOR=" + baseInfo.OPERATOR +
                    "&CHANNEL=" + baseInfo.CHANNEL;



            // The MAC is computed over oif, so QUPWD's value never enters the digest.
            string pSign = Hex_MD5(oif);  //签名域

            // The query goes to the same baseInfo.URL that Pay uses as its form target.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(baseInfo.URL);
            httpWebRequest.AllowAutoRedirect = true;
            httpWebRequest.Method = "POST"; //传输方法为POST
            httpWebRequest.ContentType = "application/x-www-form-urlencoded"; //内容类型
            httpWebRequest.UserAgent = "Mozilla/5.0 (X11; U; Linux i686; zh-CN; rv:1.9.1.2) Gecko/20090803 Fedora/3.5.2-2.fc11 Firefox/3.5.2";
            string strParam = str + "&MAC=" + pSign;
            // GBK encodes the body and also decodes the reply; ContentLength is the encoded byte
            // count, which for Chinese text is larger than the string length.
            Encoding encoding = Encoding.GetEncoding("GBK");
            byte[] bytes = encoding.GetBytes(strParam);
            httpWebRequest.ContentLength = bytes.Length;  //设置长度
            // 30000 ms is 30 seconds, and it applies to both GetRequestStream and GetResponse.
            httpWebRequest.Timeout = 30000;   //获取或设置请求的超时时间(以毫秒为单位)
            using (Stream reqStream = httpWebRequest.GetRequestStream()) //获取请求的数据
            {
                reqStream.Write(bytes, 0, bytes.Length);   //发送数据        
            }

            string responseText = "";
            // GetResponse runs outside the try, so network failures and non-success HTTP statuses
            // reach the caller as WebException.
            var response = (HttpWebResponse)httpWebRequest.GetResponse();   //返回httpWebRequest 对象发送数据后所获得的响应，可强制转换  
            // An error while reading the body is caught and leaves responseText empty, which
            // MakeSchCall turns into a CallBackInfo with no fields set.
            try
            {
                Stream answerStream = response.GetResponseStream();  //返回答案流
                StreamReader sr = new StreamReader(answerStream, encoding);
                responseText = sr.ReadToEnd();     //返回的所有xml数据,直接读取   
            }
            catch (Exception) { }
            response.Close();
			return MakeSchCall(responseText);
        }

        //构造回执报文
        private CallBackInfo MakeSchCall(string retstr)
        {
            // Returned unchanged when the reply is empty, so the caller sees default Type and Msg
            // values.
            CallBackInfo model = new CallBackInfo();
            if (!string.IsNullOrEmpty(retstr))
            {
                XmlDocument retxml = new XmlDocument();
                // LoadXml throws XmlException on malformed text; a reply without DOCUMENT or
                // QUERYORDER leaves a null node, and the next SelectSingleNode call throws.
                retxml.LoadXml(retstr);

                XmlNode responsexml = retxml.SelectSingleNode("DOCUMENT");
                XmlNode qOrderXML = responsexml.SelectSingleNode("QUERYORDER");//返回结果节点

                XmlNode statusnode = qOrderXML.SelectSingleNode("STATUS");
                // A missing STATUS node is treated as an error, and the message comes from a
                // lowercase retmsg child of QUERYORDER.
                if (statusnode == null)
                {
                    model.Type = SuccessType.Error;
                    model.Msg = qOrderXML.SelectSingleNode("retmsg").InnerText;
                }
                else
                {
                    // Only the exact text 成功 counts as success, and only then is the signature
                    // checked; any other status is reported as Fail without verification.
                    if (statusnode.InnerText.Equals("成功"))
                    {
                        // CheckXML fills respramtmap even when verification fails, but the map is
                        // only read on the success branch.
                        SortedDictionary<string, string> respramtmap = new SortedDictionary<string, string>();
                        if (CheckXML(qOrderXML, ref respramtmap))
                        {
                            model.Type = SuccessType.Success;
                            model.OrderNumber = respramtmap["ORDERID"];
                            // ORDERDATE here includes time of day (yyyyMMddHHmmss), whereas
                            // ACCDATE in the callback is date only.
                            model.RespTime = DateTime.ParseExact(respramtmap["ORDERDATE"],
                                                    "yyyyMMddHHmmss",
                                                    CultureInfo.CurrentCulture);
                            // The cast to int happens before the division, so "123.45" gives
                            // 1234500 and then 12345; digits past two decimals are dropped, so
                            // "1.239" gives 12390 and then 123.
                            model.OrderAmount = (int)(Convert.ToDecimal(respramtmap["AMOUNT"]) * 10000) / 100;
                            model.CupReserved = "";
                        }
                        else
                        {
                            //验签错误
                            model.Type = SuccessType.Error;
                            model.Msg = ErrorMsg.E1003(BankType.CCBPay);
                        }
                    }
                    else
                    {
                        model.Type = SuccessType.Fail;
                        // Msg receives the concatenated text of every node under DOCUMENT, not a
                        // single message field.
                        model.Msg = retxml.SelectSingleNode("DOCUMENT").InnerText;
                    }
                }
            }
            return model;
        }



        //验证回执数据签名
        private bool CheckXML(XmlNode xml, ref SortedDictionary<string, string> signpram)
        {
            // allFields maps each direct child of QUERYORDER by element name; each of the eleven
            // keys read below must be present or the indexer throws KeyNotFoundException.
            SortedDictionary<string, string> allFields = new SortedDictionary<string, string>();
            BulidPram(xml, ref allFields);
            //构建签名验证map
            signpram.Add("SIGN", allFields["SIGN"]);
            signpram.Add("MERCHANTID", allFields["MERCHANTID"]);
            signpram.Add("BRANCHID", allFields["BRANCHID"]);
            signpram.Add("POSID", allFields["POSID"]);
            signpram.Add("ORDERID", allFields["ORDERID"]);
            signpram.Add("ORDERDATE", allFields["ORDERDATE"]);
            signpram.Add("ACCDATE", allFields["ACCDATE"]);
            signpram.Add("AMOUNT", allFields["AMOUNT"]);
            signpram.Add("STATUSCODE", allFields["STATUSCODE"]);
            signpram.Add("STATUS", allFields["STATUS"]);
            signpram.Add("REFUND", allFields["REFUND"]);

            StringBuilder pramstr = new StringBuilder();
            // The verification string follows this fixed key order with SIGN last, not the
            // alphabetical order of the SortedDictionary, e.g.
            // MERCHANTID=…&BRANCHID=…&…&REFUND=…&SIGN=….
            pramstr.Append("MERCHANTID=" + allFields["MERCHANTID"] + "&");
            pramstr.Append("BRANCHID=" + allFields["BRANCHID"] + "&");
            pramstr.Append("POSID=" + allFields["POSID"] + "&");
            pramstr.Append("ORDERID=" + allFields["ORDERID"] + "&");
            pramstr.Append("ORDERDATE=" + allFields["ORDERDATE"] + "&");
            pramstr.Append("ACCDATE=" + allFields["ACCDATE"] + "&");
            pramstr.Append("AMOUNT=" + allFields["AMOUNT"] + "&");
            pramstr.Append("STATUSCODE=" + allFields["STATUSCODE"] + "&");
            pramstr.Append("STATUS=" + allFields["STATUS"] + "&");
            pramstr.Append("REFUND=" + allFields["REFUND"] + "&");
            pramstr.Append("SIGN=" + allFields["SIGN"] + "&");

            pramstr.Remove(pramstr.Length - 1, 1);
            //去掉最后的&符号。

            NetPaySocketUtil util = new NetPaySocketUtil();
            // 验签
            string rlt = util.exeSign(baseInfo.SIGNIP, baseInfo.SIGNPORT, pramstr.ToString());
            // Same rule as CheckSign: only a leading 'Y' in the reply counts as a valid signature.
            if (rlt.Substring(0, 1) == "Y")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Add throws ArgumentException if two child nodes share a name; text or comment children
        /// are also added, under names such as #text.
        /// </summary>
        private void BulidPram(XmlNode xml, ref SortedDictionary<string, string> pram)
        {
            //建立map关系
            foreach (XmlNode node in xml.ChildNodes)
            {
                pram.Add(node.Name, node.InnerText);
            }
        }
        private string GetValueFormStrs(string str, string key)
        {
            string[] pramstr = str.Split('&');
            foreach (string pram in pramstr)
            {
                if (pram.ToLower().StartsWith(key.ToLower()))
                    return pram.Substring(pram.IndexOf('=') + 1);
            }
            return null;
        }
    }
}
