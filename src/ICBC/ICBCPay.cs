/*
 * Handles ICBC payments, refunds, order queries and payment notifications for one merchant, using
 * the ICBCBaseInfo given at construction for every call. A payment becomes GBK-declared XML that
 * the B2CUtilClass component signs, wrapped in an HTML page whose form submits itself to the bank.
 * Refunds are first sent to a separate signing service through getsign, and the returned signature
 * is posted to the servlet URL; queries post a prebuilt body to that same URL. Both replies are
 * Base64 decoded after a "reqData=" prefix and walked recursively by BuildSchInfo. Notification
 * posts are verified with the bank certificate before BuildInfo fills a CallBackInfo from the
 * decoded XML.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Security;
using ICBCEBANKUTILLib;
using System.Web;
namespace PaymentLib.ICBC
{
    /// <summary>
    /// Uses GetResponse, BaseEncoding, GetInt and log, which this class does not declare.
    /// </summary>
    public class ICBCPay : PayBase
    {
        /// <summary>
        /// Shared read-only configuration; every method that builds URLs, XML or a B2CUtilClass
        /// reads it, so it must be fully populated before calling them.
        /// </summary>
        private ICBCBaseInfo baseinfo;
        public ICBCPay(ICBCBaseInfo info)
        {
            baseinfo = info;
        }

        /// <summary>
        /// 得到支付的一段html代码
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string ICBC_Pay(ICBCPayInfo info)
        {
            // Builds the B2CReq XML from the four parts of info; a null part throws here.
            string xml = MakeXml(info);

            // Returns HTML rather than a URL; the caller writes it to the browser, and its onload
            // script submits the form to PayUri.
            return GetBW(xml, "ICBC_PERBANK_B2C");

        }

        /// <summary>
        /// 进行退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo ICBC_Refund(ICBCRefundInfo info)
        {
            CallBackInfo entity = new CallBackInfo();

            // Selects the ICBCRefundInfo overload, which returns a CMS/eb document.
            string xml = MakeXml(info);

            // Makes a network round trip to SignUri; the signature it returns becomes reqData
            // below.
            string sign = getsign(xml);

            // SendTime uses yyyyMMddHHmmssfff followed by the literal characters 000, giving 20
            // digits, e.g. milliseconds 123 end in ...123000.
            string url = baseinfo.NCuri + "/servlet/ICBCCMPAPIReqServlet?userID=" + baseinfo.Id + "&PackageID=" + info.PackageID + "&SendTime=" + DateTime.Now.ToString("yyyyMMddHHmmssfff000");
            // Form body sent to the servlet; BankCode is fixed at 102 and Cert is left empty.
            string postdata = "Version=0.0.0.1&TransCode=EBUSCOM&BankCode=102&GroupCIS=" + baseinfo.Cis + "&ID=" + baseinfo.Id + "&PackageID=" + info.PackageID + "&Cert=&reqData=" + sign;
            HttpWebResponse response = GetResponse(url, postdata, BaseEncoding);

            StreamReader reader = new StreamReader(response.GetResponseStream(), BaseEncoding);
            string datastr = reader.ReadToEnd();
            response.Close();
            // A successful reply starts with "reqData="; anything else is treated as an error text
            // and returned as Msg.
            if (datastr.StartsWith("reqData"))
            {
                // Substring(8) skips the eight characters of "reqData=" and leaves only the Base64
                // payload, decoded with BaseEncoding.
                string xmlstr = DecodeBase64(BaseEncoding, datastr.Substring(8));
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // reply.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(xmlstr);
                // Refund replies are parsed with the same walker as queries, so they fill
                // OrderNumber, Qid, RespTime and Type from the same element names.
                BuildSchInfo(ref entity, xmldoc.DocumentElement);
            }
            else
            {
                entity.Type = SuccessType.Error;
                entity.Msg = datastr;
            }
            // Set on both branches so callers can always tell which bank produced the result.
            entity.BankType = BankType.ICBCPay;
            return entity;
        }

        /// <summary>
        /// 进行查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo ICBC_Sch(ICBCSchInfo info)
        {
            CallBackInfo entity = new CallBackInfo();

            // The ICBCSchInfo overload already returns the complete form body with the XML
            // appended after reqData=, so nothing else is added before posting.
            string xml = MakeXml(info);

            string url = baseinfo.NCuri + "/servlet/ICBCCMPAPIReqServlet?userID=" + baseinfo.Id + "&PackageID=" + info.PackageID + "&SendTime=" + DateTime.Now.ToString("yyyyMMddHHmmssfff000");

            // Unlike the refund path, the query body is not passed through getsign.
            HttpWebResponse response = GetResponse(url, xml, BaseEncoding);

            StreamReader reader = new StreamReader(response.GetResponseStream(), BaseEncoding);
            string datastr = reader.ReadToEnd();
            response.Close();
            // The reply is handled exactly as in ICBC_Refund: "reqData=" plus Base64 XML on
            // success, raw text otherwise.
            if (datastr.StartsWith("reqData"))
            {
                string xmlstr = DecodeBase64(BaseEncoding, datastr.Substring(8));
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(xmlstr);
                BuildSchInfo(ref entity, xmldoc.DocumentElement);
            }
            else
            {
                entity.Type = SuccessType.Error;
                entity.Msg = datastr;
            }
            entity.BankType = BankType.ICBCPay;
            return entity;


        }

        /// <summary>
        /// 接收处理工行Post回来的数据
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo ICBC_GetPost(HttpContext context)
        {
            CallBackInfo entity = new CallBackInfo();


            // Base64 XML of the notification as posted by the bank.
            string notifyData = context.Request.Form["notifyData"];
            // Signature over the decoded notifyData; CheckSign needs both values.
            string signMsg = context.Request.Form["signMsg"];

            // Parsing happens only after the signature checks out; on failure no field of the
            // posted data is read.
            if (CheckSign(notifyData, signMsg))
            {
                // Decoded a second time here because CheckSign keeps its decoded text to itself.
                byte[] bytes = Convert.FromBase64String(notifyData);

                // Uses the machine's Encoding.Default, the same choice CheckSign makes, so both
                // see the same text.
                string xmlstr = System.Text.Encoding.Default.GetString(bytes);

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;

                xmldoc.LoadXml(xmlstr);
                // Recursively copies known elements (amount, curType, orderid, notifyDate,
                // tranStat, comment, TranBatchNo) into entity.
                BuildInfo(ref entity, xmldoc.DocumentElement);
                // Echoes back the merVAR value the merchant set in the payment request.
                entity.CupReserved = context.Request.Form["merVAR"];
                entity.BankType = BankType.ICBCPay;
            }
            else
            {
                // Type is Error and Msg comes from ErrorMsg.E1003; OrderNumber and the other
                // fields are left unset.
                entity.Type = SuccessType.Error;
                entity.Msg = ErrorMsg.E1003(BankType.ICBCPay);
            }

            return entity;


        }

        #region 获取签名

        /// <summary>
        /// 获取工行加密后的结果
        /// </summary>
        /// <param name="signstr"></param>
        /// <returns></returns>
        private string getsign(string signstr)
        {
            // Posts the raw XML to the signing service, passing "INFOSEC_SIGN/1.0" as an extra
            // argument, and reads the reply with BaseEncoding.
            HttpWebResponse response = GetResponse(baseinfo.SignUri, signstr, "INFOSEC_SIGN/1.0", BaseEncoding);
            string datastr = new StreamReader(response.GetResponseStream(), BaseEncoding).ReadToEnd();
            response.Close();
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // The reply must be well-formed XML; LoadXml throws on anything else.
            document.LoadXml(datastr);
            string sign = "";
            // Pulls the text of the element named sign (any case) out of the reply; sign stays as
            // initialised when there is none.
            BuildInfo(ref sign, document.DocumentElement);
            return sign;
        }

        #endregion

        #region 验证签名


        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="notifyData">base64格式的工行返回的notifyData字符串</param>
        /// <param name="signMsg">工行返回的signMsg字符串</param>
        /// <returns></returns>
        private bool CheckSign(string notifyData, string signMsg)
        {
            B2CUtilClass b2cUtil = new B2CUtilClass();
            // Loads certificate, password, key file and key; a non-zero return means the component
            // could not start and verification fails.
            int result = b2cUtil.init(baseinfo.CertFN, baseinfo.CertFNM, baseinfo.KeyFN, baseinfo.Key);

            if (result != 0)
            {
                return false;
            }

            // Convert.FromBase64String throws FormatException on malformed input, and the
            // exception propagates to ICBC_GetPost.
            byte[] bytes = Convert.FromBase64String(notifyData);

            string tranData = System.Text.Encoding.Default.GetString(bytes);

            // Passes the decoded text and the signature with their character counts; 0 means the
            // signature matched.
            int verifyResult = b2cUtil.verifySignC(tranData, tranData.Length, signMsg, signMsg.Length);

            if (verifyResult == 0)
            {
                return true;
            }
            else
            {
                // Logs the component's return code with the decoded data before reporting failure.
                log.Woring("工行验签失败:" + verifyResult.ToString(), tranData);
                return false;
            }

        }
        #endregion

        #region 生成Xml

        /// <summary>
        /// 生成支付Xml
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string MakeXml(ICBCPayInfo info)
        {
            // Built by plain concatenation under a GBK declaration; only fields wrapped in
            // SecurityElement.Escape are escaped, the rest must already be XML-safe.
            string xml = "<?xml version=\"1.0\" encoding=\"GBK\" standalone=\"no\"?>";
            xml += "<B2CReq>";
            xml += "<interfaceName>ICBC_PERBANK_B2C</interfaceName>";
            xml += "<interfaceVersion>1.0.0.11</interfaceVersion>";

            xml += "<orderInfo>";
            xml += "<orderDate>" + info.OrderInfo.OrderDate + "</orderDate>";
            xml += "<curType>" + info.OrderInfo.CurType + "</curType>";
            xml += "<merID>" + info.OrderInfo.MerID + "</merID>";
            xml += "<subOrderInfoList>";
            xml += "<subOrderInfo>";
            xml += "<orderid>" + info.SubOrderInfo.Orderid + "</orderid>";
            // The int is appended with its default ToString, so 1500 becomes
            // <amount>1500</amount>.
            xml += "<amount>" + info.SubOrderInfo.Amount + "</amount>";
            xml += "<installmentTimes>" + info.SubOrderInfo.InstallmentTimes + "</installmentTimes>";
            xml += "<merAcct>" + info.SubOrderInfo.MerAcct + "</merAcct>";
            // Free-text goods and customer fields are escaped so & and < stay legal inside the
            // XML.
            xml += "<goodsID>" + SecurityElement.Escape(info.SubOrderInfo.GoodsID) + "</goodsID>";
            xml += "<goodsName>" + SecurityElement.Escape(info.SubOrderInfo.GoodsName) + "</goodsName>";
            xml += "<goodsNum>" + SecurityElement.Escape(info.SubOrderInfo.GoodsNum) + "</goodsNum>";
            xml += "<carriageAmt>" + info.SubOrderInfo.CarriageAmt + "</carriageAmt>";

            xml += "</subOrderInfo>";
            xml += "</subOrderInfoList>";
            xml += "</orderInfo>";

            xml += "<custom>";
            xml += "<verifyJoinFlag>" + info.Custom.VerifyJoinFlag + "</verifyJoinFlag>";
            xml += "<Language>" + info.Custom.Language + "</Language>";
            xml += "</custom>";

            xml += "<message>";
            xml += "<creditType>" + info.Message.CreditType + "</creditType>";
            xml += "<notifyType>" + info.Message.NotifyType + "</notifyType>";
            xml += "<resultType>" + info.Message.ResultType + "</resultType>";
            xml += "<merReference>" + SecurityElement.Escape(info.Message.MerReference) + "</merReference>";
            xml += "<merCustomIp>" + SecurityElement.Escape(info.Message.MerCustomIp) + "</merCustomIp>";
            xml += "<goodsType>" + info.Message.GoodsType + "</goodsType>";
            xml += "<merCustomID>" + SecurityElement.Escape(info.Message.MerCustomID) + "</merCustomID>";
            xml += "<merCustomPhone>" + SecurityElement.Escape(info.Message.MerCustomPhone) + "</merCustomPhone>";
            xml += "<goodsAddress>" + SecurityElement.Escape(info.Message.GoodsAddress) + "</goodsAddress>";
            xml += "<merOrderRemark>" + SecurityElement.Escape(info.Message.MerOrderRemark) + "</merOrderRemark>";
            xml += "<merHint>" + SecurityElement.Escape(info.Message.MerHint) + "</merHint>";
            xml += "<remark1>" + SecurityElement.Escape(info.Message.Remark1) + "</remark1>";
            xml += "<remark2>" + SecurityElement.Escape(info.Message.Remark2) + "</remark2>";
            xml += "<merURL>" + SecurityElement.Escape(info.Message.MerURL) + "</merURL>";
            xml += "<merVAR>" + SecurityElement.Escape(info.Message.MerVAR) + "</merVAR>";

            xml += "</message>";

            xml += "</B2CReq>";

            return xml;
        }

        /// <summary>
        /// 进行退款的Xml
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string MakeXml(ICBCRefundInfo info)
        {


            // Refund message: a pub header identifying the merchant and package, then an in body
            // with the order and amount.
            string xml = "<?xml version=\"1.0\" encoding=\"GBK\" ?>";
            xml += "<CMS>";
            xml += "<eb>";
            xml += "<pub>";
            xml += "<TransCode>EBUSCOM</TransCode>";
            xml += "<CIS>" + baseinfo.Cis + "</CIS>";
            xml += "<BankCode>" + baseinfo.Bankcode + "</BankCode>";
            xml += "<ID>" + baseinfo.Id + "</ID>";
            xml += "<TranDate>" + info.TranDate.ToString("yyyyMMdd") + "</TranDate>";
            // HHmmssfff plus a literal 000 yields 12 characters, e.g. 14:30:05.123 becomes
            // 143005123000.
            xml += "<TranTime>" + info.TranDate.ToString("HHmmssfff000") + "</TranTime>";
            // PackageID doubles as fSeqno, and the same value is also sent in the URL and the
            // request body.
            xml += "<fSeqno>" + info.PackageID + "</fSeqno>";
            xml += "</pub>";

            xml += "<in>";
            // TranType 0 and ShopType 2 are fixed; PayType, TransferName and TransferAccNo are
            // always empty.
            xml += "<TranType>0</TranType>";
            xml += "<ShopType>2</ShopType>";
            xml += "<ShopCode>" + baseinfo.ShopCode + "</ShopCode>";
            xml += "<ShopAcct>" + baseinfo.ShopAcct + "</ShopAcct>";
            xml += "<OrderNum>" + info.OrderNum + "</OrderNum>";
            xml += "<PayType></PayType>";
            xml += "<PayDate>" + info.PayDate + "</PayDate>";
            xml += "<TransferName></TransferName>";
            xml += "<TransferAccNo></TransferAccNo>";
            xml += "<PayAmt>" + info.PayAmt.ToString() + "</PayAmt>";
            // 17 characters: date, time and milliseconds with no separators.
            xml += "<SignTime>" + info.SignTime.ToString("yyyyMMddHHmmssfff") + "</SignTime>";
            xml += "<ReqReserved1>" + info.ReqReserved1 + "</ReqReserved1>";
            xml += "<ReqReserved2>" + info.ReqReserved2 + "</ReqReserved2>";
            xml += "</in>";
            xml += "</eb>";
            xml += "</CMS>";

            return xml;

        }

        /// <summary>
        /// 进行查询Xml
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private string MakeXml(ICBCSchInfo info)
        {
            // Returns the whole form body, not just XML: the fixed fields come first, then
            // reqData= followed by the unencoded XML text.
            string xml = "Version=0.0.0.1&TransCode=B2CPAYINF&BankCode=102&GroupCIS=" + baseinfo.Cis + "&ID=" + baseinfo.Id + "&PackageID=" + info.PackageID + "&Cert=&reqData=";
            xml += "<?xml version=\"1.0\" encoding = \"GBK\"?>";
            xml += "<CMS>";
            xml += "<eb>";
            xml += "<pub>";
            xml += "<TransCode>B2CPAYINF</TransCode>";
            xml += "<CIS>" + baseinfo.Cis + "</CIS>";
            xml += "<BankCode>" + baseinfo.Bankcode + "</BankCode>";
            xml += "<ID>" + baseinfo.Id + "</ID>";
            xml += "<TranDate>" + info.TranData.ToString("yyyyMMdd") + "</TranDate>";
            // HHmmssfff gives 9 characters, the same length BuildSchInfo requires before it
            // accepts a TranTime.
            xml += "<TranTime>" + info.TranData.ToString("HHmmssfff") + "</TranTime>";
            xml += "<fSeqno>" + info.PackageID + "</fSeqno>";
            xml += "</pub>";
            xml += "<in>";
            xml += "<ShopType>2</ShopType>";
            xml += "<ShopCode>" + baseinfo.ShopCode + "</ShopCode>";
            xml += "<ShopAcct>" + baseinfo.ShopAcct + "</ShopAcct>";
            xml += "<QrySerialNo>" + info.QrySerialNo + "</QrySerialNo>";
            xml += "<QryOrderNum>" + info.QryOrderNum + "</QryOrderNum>";
            // Date range, time range, result type and paging tag are sent empty, so the query is
            // narrowed only by QrySerialNo and QryOrderNum.
            xml += "<BeginDate></BeginDate>";
            xml += "<EndDate></EndDate>";
            xml += "<BeginTime></BeginTime>";
            xml += "<EndTime></EndTime>";
            xml += "<ResultType></ResultType>";
            xml += "<NextTag></NextTag>";
            xml += "<ReqReserved1></ReqReserved1>";
            xml += "<ReqReserved2></ReqReserved2>";
            xml += "</in>";
            xml += "</eb>";
            xml += "</CMS>";

            return xml;

        }


        #endregion

        #region 处理xml

        /// <summary>
        /// 查询返回对象
        /// </summary>
        /// <param name="call"></param>
        /// <param name="Node"></param>
        private void BuildSchInfo(ref CallBackInfo call, XmlNode Node)
        {
            string nodename = Node.Name;
            string nodevalue = Node.InnerText;
            // Matches on the element name only, wherever it sits in the tree, so a later element
            // with the same name overwrites an earlier one.
            switch (nodename)
            {
                case "OrderNum":
                    call.OrderNumber = nodevalue;
                    break;

                case "OrderAmt":
                    // GetInt converts the text; its handling of bad input decides what OrderAmount
                    // gets.
                    call.OrderAmount = GetInt(nodevalue);
                    break;
                case "SerialNo":
                    call.Qid = nodevalue;
                    break;
                case "TranDate":
                    // Reads digits 0-3 as year, 4-5 as month and 6-7 as day, and keeps the
                    // existing time of day; text shorter than 8 characters or not numeric throws.
                    call.RespTime = new DateTime(Convert.ToInt32(nodevalue.Substring(0, 4)), Convert.ToInt32(nodevalue.Substring(4, 2)), Convert.ToInt32(nodevalue.Substring(6, 2)), call.RespTime.Hour, call.RespTime.Minute, call.RespTime.Second, call.RespTime.Millisecond);
                    break;
                case "TranTime":
                    // Only a 9-character HHmmssfff value is used, e.g. 093015250 gives
                    // 09:30:15.250; any other length leaves RespTime untouched.
                    if (nodevalue.Length == 9)
                    {
                        call.RespTime = new DateTime(call.RespTime.Year, call.RespTime.Month, call.RespTime.Day, Convert.ToInt32(nodevalue.Substring(0, 2)), Convert.ToInt32(nodevalue.Substring(2, 2)), Convert.ToInt32(nodevalue.Substring(4, 2)), Convert.ToInt32(nodevalue.Substring(6, 3)));
                    }
                    break;
                case "Result":
                    // Maps the bank result code to SuccessType: 1 success, 2 fail, 3 wait.
                    switch (nodevalue)
                    {
                        case "1":
                            call.Type = SuccessType.Success;
                            break;
                        case "2":
                            call.Type = SuccessType.Fail;
                            break;
                        case "3":
                            call.Type = SuccessType.Wait;
                            break;
                            // 99 is also treated as pending.
                            case "99":
                            call.Type = SuccessType.Wait;
                            break;
                        // Any other code, including an empty one, counts as failure.
                        default:
                            call.Type = SuccessType.Fail;
                            break;
                    }
                    break;
                // Any RetMsg element forces Type to Error; because the walk follows document
                // order, whichever of Result or RetMsg comes later decides the final Type.
                case "RetMsg":
                    call.Msg = nodevalue;
                    call.Type = SuccessType.Error;
                    break;
            }

            // Depth-first recursion over every child, text nodes included; those are named #text
            // and match no case.
            if (Node.HasChildNodes)
            {
                foreach (XmlNode sub in Node.ChildNodes)
                {
                    BuildSchInfo(ref call, sub);
                }
            }
        }

        /// <summary>
        /// 处理工行返回回来的数据 生成实体
        /// </summary>
        /// <param name="call"></param>
        /// <param name="Node"></param>
        private void BuildInfo(ref CallBackInfo call, XmlNode Node)
        {
            string nodename = Node.Name;
            string nodevalue = Node.InnerText;

            // Same name-driven depth-first walk as BuildSchInfo, but over the element names of the
            // payment notification.
            switch (nodename)
            {
                case "comment":
                    call.Msg = nodevalue;
                    break;

                case "amount":
                    call.OrderAmount = GetInt(nodevalue);
                    break;

                case "curType":
                    // Only "001" maps to RMB; every other value, empty included, becomes GANGB.
                    call.OrderCurrency = nodevalue == "001" ? CurrencyType.RMB : CurrencyType.GANGB;
                    break;

                case "orderid":
                    // Leading zeros are removed, so "000123" becomes "123"; an id of only zeros
                    // becomes empty.
                    call.OrderNumber = nodevalue.TrimStart('0');
                    break;

                case "TranBatchNo"://退款使用
                    call.Qid = nodevalue;
                    break;

                case "notifyDate":
                    // Requires exactly 14 digits in yyyyMMddHHmmss form; anything else throws
                    // FormatException out of ICBC_GetPost.
                    call.RespTime = DateTime.ParseExact(nodevalue, "yyyyMMddHHmmss", null);
                    break;

                case "tranStat":
                    // Values other than 1, 2 or 3 leave Type as it was.
                    switch (nodevalue)
                    {
                        case "1":
                            call.Type = SuccessType.Success;
                            break;
                        case "2":
                            call.Type = SuccessType.Fail;
                            break;
                        case "3":
                            call.Type = SuccessType.Wait;
                            break;
                    }
                    break;
            }
            if (Node.HasChildNodes)
            {
                foreach (XmlNode sub in Node.ChildNodes)
                {
                    BuildInfo(ref call, sub);
                }
            }
        }

        /// <summary>
        /// 处理获取签名 xml
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="Node"></param>
        private void BuildInfo(ref string sign, XmlNode Node)
        {
            string nodename = Node.Name;
            string nodevalue = Node.InnerText;

            // The name comparison ignores case, and a matching node's children are not visited; if
            // several match, the last one in document order wins.
            if (nodename.ToLower() == "sign")
            {
                sign = nodevalue;
            }
            else
            {
                if (Node.HasChildNodes)
                {
                    foreach (XmlNode sub in Node.ChildNodes)
                    {
                        BuildInfo(ref sign, sub);
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// 获取支付地址
        /// </summary>
        /// <returns></returns>
        private string GetBW(string tranData, string interfacename)
        {
            B2CUtilClass b2cUtil = new B2CUtilClass();

            // Same init call as CheckSign, but a failure here throws with the return code instead
            // of returning a flag.
            int result = b2cUtil.init(baseinfo.CertFN, baseinfo.CertFNM, baseinfo.KeyFN, baseinfo.Key);

            if (result != 0)
            {
                throw new Exception("初始化失败！错误代码：" + result.ToString());
            }



            // The form carries the XML Base64-encoded from Encoding.Default bytes, while the
            // signature below is made over the raw string.
            string tranDataBase64 = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(tranData));

            // Signs the unencoded XML with its character count; an empty result means signing
            // failed, and getRC gives the reason.
            string signature = b2cUtil.signC(tranData, tranData.Length);

            if (string.IsNullOrEmpty(signature))
            {
                throw new Exception("签名失败！错误原因：" + b2cUtil.getRC());
            }

            // getCert(1) returns the merchant certificate that goes in the merCert field; empty
            // means it could not be read.
            string merCert = b2cUtil.getCert(1);
            if (string.IsNullOrEmpty(merCert))
            {
                throw new Exception("获取商户证书失败，错误原因：" + b2cUtil.getRC());
            }

            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            html.Append("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            html.Append("<head id=\"Head1\"  runat=\"server\">");
            html.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=GBK\" />");
            html.Append("<title>工商银行付款</title>");
            html.Append("</head>");
            // The onload handler submits the form at once, so the page sends the buyer straight to
            // the bank without any click.
            html.Append("<body onload=\"javascript:document.getElementById('icbcpaysubmit').submit();\">");
            // Posts to PayUri; the hidden inputs below are all the bank receives from this page.
            html.Append("<form id='icbcpaysubmit'  name=\"form1\"  runat=\"server\" action='" + baseinfo.PayUri + "' method='post'>");

            html.Append("<INPUT NAME=\"interfaceName\" TYPE=\"hidden\" value=\"" + interfacename + "\">");
            // The version is repeated as a literal and must match the interfaceVersion inside the
            // XML.
            html.Append("<INPUT NAME=\"interfaceVersion\" TYPE=\"hidden\" value=\"1.0.0.11\">");
            html.Append("<INPUT NAME=\"tranData\" TYPE=\"hidden\" value=\"" + tranDataBase64 + "\">");
            html.Append("<INPUT NAME=\"merSignMsg\" TYPE=\"hidden\" value=\"" + signature + "\">");
            html.Append("<INPUT NAME=\"merCert\" TYPE=\"hidden\" value=\"" + merCert + "\">");
            html.Append("<input type='submit' style=\" display:none\" ></form>");

            html.Append("</body>");
            html.Append("</html>");
            return html.ToString();
        }


        /// <summary>
        /// 解码base64方法
        /// </summary>
        /// <param name="encode"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static string DecodeBase64(System.Text.Encoding encode, string result)
        {
            // FromBase64String throws FormatException on malformed input; the bytes are then
            // decoded with the given encoding, which must match the sender's.
            return encode.GetString(Convert.FromBase64String(result));
            
        }
    }


}
