/*
 * Wraps the Alipay Open API SDK to build payment requests, check and map incoming notifications,
 * query trades, request refunds and query refunds. The constructor copies an AliBaseInfo into
 * Config. Ali2_Pay, Ali2_Sch, Ali2_Refund and Ali2_SchRefund each build a fresh DefaultAopClient
 * from Config on every call. Ali2_GetPost reads the key, charset and sign type from the stored
 * AliBaseInfo instead. Every result except the payment body is mapped into a CallBackInfo, and
 * yuan amounts from Alipay become integer fen, so 12.34 becomes 1234. Refund calls return Error
 * results instead of throwing, while payment and trade query rethrow SDK exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Aop.Api;
using Aop.Api.Domain;
using Aop.Api.Request;
using Aop.Api.Response;
using Aop.Api.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaymentLib;

namespace PaymentLib.ALiPay2
{
    /// <summary>
    /// 退款请求实体
    /// </summary>
    public class AliRefundInfo
    {
        /// <summary>
        /// The backing fields are public. Ali2_Refund reads _refundreason directly rather than
        /// going through RefundReason.
        /// </summary>
        public string _tradeno;
        public string _outtradeno;
        public string _outrequestno;
        public string _refundamount;
        public string _refundreason;
        public string _storeid;
        public string _terminalid;
        public string _operatorid;
        /// <summary>
        /// 支付宝交易号，和商户订单号不能同时为空
        /// </summary>
        public string TradeNo
        {
            get { return _tradeno; }
            set { _tradeno = value; }
        }
        /// <summary>
        /// 订单支付时传入的商户订单号，和支付宝交易号不能同时为空。 trade_no,out_trade_no如果同时存在优先取trade_no
        /// </summary>
        public string OutTradeNo
        {
            get { return _outtradeno; }
            set { _outtradeno = value; }
        }
        /// <summary>
        /// 本次退款请求流水号，部分退款时必传
        /// </summary>
        public string OutRequestNo
        {
            get { return _outrequestno; }
            set { _outrequestno = value; }
        }
        /// <summary>
        /// 退款金额
        /// </summary>
        public string RefundAmount
        {
            get { return _refundamount; }
            set { _refundamount = value; }
        }
        /// <summary>
        /// 退款原因
        /// </summary>
        public string RefundReason
        {
            get { return _refundreason; }
            set { _refundreason = value; }
        }
        /// <summary>
        /// 商户的门店编号
        /// </summary>
        public string StoreId
        {
            get { return _storeid; }
            set { _storeid = value; }
        }
        /// <summary>
        /// 商户的终端编号
        /// </summary>
        public string TerminalId
        {
            get { return _terminalid; }
            set { _terminalid = value; }
        }
        /// <summary>
        /// 商户操作员编号
        /// </summary>
        public string OperatorId
        {
            get { return _operatorid; }
            set { _operatorid = value; }
        }
    }


    /// <summary>
    /// A single instance is tied to the account settings passed to its constructor.
    /// </summary>
    public class ALiPay2 : PayBase
    {
        /// <summary>
        /// Kept for values read after construction. Ali2_Pay reads Trade_type and Notify_url, and
        /// Ali2_GetPost reads PublicKey, Input_charset and Sign_type for signature checking.
        /// </summary>
        AliBaseInfo baseinfo;
        /// <summary>
        /// Must run before any API method, because clients are built from Config, not from the
        /// AliBaseInfo directly. The format is fixed to json regardless of the settings passed in.
        /// </summary>
        public ALiPay2(AliBaseInfo info)
        {
            baseinfo = info;
            Config.alipay_public_key = info.PublicKey;
            Config.app_id = info.Appid;
            Config.charset = info.Input_charset;
            Config.format = "json";
            Config.gatewayUrl = info.GateUri;
            Config.private_key = info.PrivateKey;
            Config.sign_type = info.Sign_type;
        }

        /// <summary>
        /// Does not send the payment itself; it returns the SDK-built Body. For WAP this is a page
        /// produced by pageExecute with POST; otherwise it is a signed order string from SdkExecute
        /// for an app client. Only a Trade_type of exactly "WAP" takes the first path. Any other
        /// value, including null, takes the app path.
        /// </summary>
        public String Ali2_Pay(AliPayInfo info)
        {

            DefaultAopClient client = new DefaultAopClient(Config.gatewayUrl, Config.app_id, Config.private_key, "json", "1.0", Config.sign_type, Config.alipay_public_key, Config.charset, true);
            string outtradeno = info.Out_trade_no;
            string subject = info.Subject;
            // Two decimals in yuan, e.g. an amount of 12.5 becomes "12.50".
            string totalamount = info.Total_amount.ToString("F2");
            string body = info.Body;
            var timeout_express = info.Timeout_express;
            string timeoutText = "";
            // A zero or negative timeout falls back to one hour, written "1h".
            if (timeout_express <= TimeSpan.Zero)
            {
                timeoutText = "1h";
            }
            else
            {
                // Whole minutes with fractions dropped, e.g. 90 minutes 30 seconds gives "90m",
                // and a span under one minute gives "0m".
                timeoutText = ((int)timeout_express.TotalMinutes).ToString() + "m";
                // Exact multiples of an hour switch to the hour form, e.g. 120 minutes becomes
                // "2h", while 90 minutes stays "90m".
                if ((int)(timeout_express.TotalMinutes) >= 60 && (int)(timeout_express.TotalMinutes) % 60 == 0)
                {
                    timeoutText = ((int)timeout_express.TotalHours).ToString() + "h";
                }
            }
            if (baseinfo.Trade_type == "WAP")
            {
                //构造请求参数以调用接口
                string reurl = baseinfo.Notify_url;
                AlipayTradeWapPayModel model = new AlipayTradeWapPayModel();
                model.Body = body;
                model.Subject = subject;
                model.TotalAmount = totalamount;
                model.OutTradeNo = outtradeno;
                model.ProductCode = info.Product_code;
                // The notify URL is reused as quit URL, return URL and notify URL, so all three
                // point at the same address.
                model.QuitUrl = reurl;
                model.TimeoutExpress = timeoutText;
                model.StoreId = info.Store_id;

                //实例化具体API对应的request类,类名称和接口名称对应,当前调用接口名称：alipay.trade.wap.pay
                AlipayTradeWapPayRequest request = new AlipayTradeWapPayRequest();
                request.SetReturnUrl(reurl);
                request.SetNotifyUrl(reurl);
                request.SetBizModel(model);
                AlipayTradeWapPayResponse response = null;
                //通过alipayClient调用API，获得对应的response类
                try
                {
                    // With "post", the returned Body is page content the client must load to
                    // continue to the payment page.
                    response = client.pageExecute(request, null, "post");
                    return response.Body;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                //构造请求参数以调用接口
                AlipayTradeAppPayModel model = new AlipayTradeAppPayModel()
                {
                    Body = body,
                    Subject = subject,
                    TotalAmount = totalamount,
                    OutTradeNo = outtradeno,
                    ProductCode = info.Product_code,
                    TimeoutExpress = timeoutText,
                    StoreId = info.Store_id,
                };
                //实例化具体API对应的request类,类名称和接口名称对应,当前调用接口名称：alipay.trade.app.pay
                AlipayTradeAppPayRequest request = new AlipayTradeAppPayRequest();
                // As in the WAP branch, the same notify URL serves as both return and notify
                // address.
                request.SetReturnUrl(baseinfo.Notify_url);
                request.SetNotifyUrl(baseinfo.Notify_url);
                request.SetBizModel(model);
                AlipayTradeAppPayResponse response = null;
                //通过alipayClient调用API，获得对应的response类
                try
                {
                    // SdkExecute produces the signed request string in Body for the app client to
                    // submit.
                    response = client.SdkExecute(request);
                    return response.Body;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Handles an Alipay notification. It collects every parameter, verifies the signature and
        /// then maps either a trade_status_sync or a batch_refund_notify notice into CallBackInfo.
        /// It writes "success" to the response itself only for a trade sync. A valid notice of any
        /// other type comes back with CallBackInfo defaults.
        /// </summary>
        public CallBackInfo Ali2_GetPost(HttpContext context)
        {
            CallBackInfo ret = new CallBackInfo();

            bool isGetReuqest = false;
            // The verb decides whether every later field is read from QueryString or Form. ToLower
            // makes GET match in any letter case.
            if (context.Request.RequestType.ToLower() == "get")
            {
                isGetReuqest = true;
            }
            Dictionary<String, String> dic = GetRequestNameValueCollection(context, isGetReuqest);


            // An empty parameter set is reported as Error without any signature check.
            if (dic.Count > 0)
            {
                // The signature is checked over the whole dictionary, so the parameters must reach
                // RSACheckV1 exactly as received. Nothing is read for business use until this
                // passes.
                bool verifyResult = AlipaySignature.RSACheckV1(dic, baseinfo.PublicKey, baseinfo.Input_charset, baseinfo.Sign_type, true);

                if (verifyResult)
                {
                    string notify_type = isGetReuqest ? context.Request.QueryString["notify_type"] : context.Request.Form["notify_type"];

                    if (notify_type == "trade_status_sync")
                    {
                        DateTime resptime;
                        string notifyTime = isGetReuqest ? context.Request.QueryString["notify_time"] : context.Request.Form["notify_time"];
                        if (DateTime.TryParse(notifyTime, out resptime))
                        {
                            ret.RespTime = resptime;
                        }
                        string trade_status = isGetReuqest ? context.Request.QueryString["trade_status"] : context.Request.Form["trade_status"];
                        // Only TRADE_SUCCESS and TRADE_FINISHED count as paid. Any other status,
                        // or a missing one, becomes Fail.
                        if (trade_status == "TRADE_SUCCESS" || trade_status == "TRADE_FINISHED")
                        {
                            ret.Type = SuccessType.Success;
                        }
                        else
                        {
                            ret.Type = SuccessType.Fail;
                        }
                        ret.OrderNumber = isGetReuqest ? context.Request.QueryString["out_trade_no"] : context.Request.Form["out_trade_no"];
                        ret.Qid = isGetReuqest ? context.Request.QueryString["trade_no"] : context.Request.Form["trade_no"];
                        ret.Msg = isGetReuqest ? context.Request.QueryString["trade_status"] : context.Request.Form["trade_status"];
                        // Yuan text becomes integer fen, e.g. "12.34" gives 1234. A missing
                        // total_amount converts to 0, while non-numeric text throws out of this
                        // method.
                        ret.OrderAmount = Convert.ToInt32(Convert.ToDecimal(isGetReuqest ? context.Request.QueryString["total_amount"] : context.Request.Form["total_amount"]) * 100);

                        // Written only after all fields are filled, so an exception above leaves
                        // the response without the acknowledgement.
                        context.Response.Write("success");
                    }
                    if (notify_type == "batch_refund_notify")
                    {
                        var sn = (isGetReuqest ? context.Request.QueryString["success_num"] : context.Request.Form["success_num"]);
                        // Only a success_num of exactly "1" starts as Success. This branch handles
                        // the notice as a single refund.
                        ret.Type = sn == "1" ? SuccessType.Success : SuccessType.Fail;
                        DateTime resptime;
                        string notifyTime = isGetReuqest ? context.Request.QueryString["notify_time"] : context.Request.Form["notify_time"];
                        if (DateTime.TryParse(notifyTime, out resptime))
                        {
                            ret.RespTime = resptime;
                        }
                        ret.RespTime = resptime;
                        ret.OrderNumber = isGetReuqest ? context.Request.QueryString["batch_no"] : context.Request.Form["batch_no"];
                        ret.Msg = isGetReuqest ? context.Request.QueryString["result_details"] : context.Request.Form["result_details"];
                        // result_details is split on '^'. Part 0 is the trade number, part 1 the
                        // amount in yuan and part 2 the result. For example, "T1^5.00^SUCCESS"
                        // gives Qid T1 and OrderAmount 500 and keeps Success. Fewer than three
                        // parts throws.
                        var msgs = ret.Msg.Split('^');
                        ret.OrderAmount = Convert.ToInt32(Convert.ToDecimal(msgs[1]) * 100);
                        ret.Qid = msgs[0];
                        // A batch_no longer than 8 characters loses its first 8, so a 12-character
                        // value keeps only its last 4. Values of 8 characters or fewer are kept
                        // whole.
                        if (ret.OrderNumber.Length > 8)
                        {
                            ret.OrderNumber = ret.OrderNumber.Substring(8);
                        }
                        // A third part other than SUCCESS, in any letter case, forces Fail even
                        // when success_num was 1.
                        if (msgs[2].ToUpper() != "SUCCESS")
                        {
                            ret.Type = SuccessType.Fail;
                        }
                    }
                }
                else
                {
                    // A failed signature check gives Error, and no notice fields are read.
                    ret.Type = SuccessType.Error;
                    ret.Msg = ErrorMsg.E1003(BankType.AliPay2);
                }
            }
            else
            {
                ret.Type = SuccessType.Error;
                ret.Msg = "支付宝:没有报文";
            }
            return ret;
        }

        /// <summary>
        /// Queries one trade by merchant order number and/or Alipay trade number. It reports
        /// Success only for a successful or finished trade and then fills the trade number, amount
        /// in fen, order number and payment time.
        /// </summary>
        public CallBackInfo Ali2_Sch(AliSchInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();

            DefaultAopClient client = new DefaultAopClient(Config.gatewayUrl, Config.app_id, Config.private_key, "json", "1.0", Config.sign_type, Config.alipay_public_key, Config.charset, true);

            string outtradeno = info.Out_trade_no;
            string tradeno = info.Trade_no;
            //构造请求参数以调用接口
            AlipayTradeQueryModel model = new AlipayTradeQueryModel();
            model.OutTradeNo = outtradeno;
            model.TradeNo = tradeno;
            //实例化具体API对应的request类,类名称和接口名称对应,当前调用接口名称：alipay.trade.query
            AlipayTradeQueryRequest request = new AlipayTradeQueryRequest();
            request.SetBizModel(model);
            AlipayTradeQueryResponse response = null;
            //通过alipayClient调用API，获得对应的response类
            string responstr = "";
            try
            {
                response = client.Execute(request);
                responstr = response.Body;
                log.Info("支付宝2查询返回", responstr);

                // Code 10000 is a normal reply and 40004 a business failure. Any other code is
                // Error. Inside the business failure, ACQ.TRADE_NOT_EXIST becomes Fail, so an
                // unknown trade is told apart from other gateway errors.
                if (response.Code == "40004" || response.Code == "10000")
                {
                    if (!response.IsError)
                    {
                        if (response.TradeStatus == "TRADE_SUCCESS" || response.TradeStatus == "TRADE_FINISHED")
                        {
                            cbi.Type = SuccessType.Success;
                            cbi.Qid = response.TradeNo;
                            cbi.OrderAmount = Convert.ToInt32(Convert.ToDecimal(response.TotalAmount) * 100);
                            cbi.OrderNumber = response.OutTradeNo;
                            // A SendPayDate that cannot be converted throws. Because the catch
                            // below rethrows, the caller then gets an exception, not an Error
                            // result.
                            cbi.RespTime = Convert.ToDateTime(response.SendPayDate);
                        }
                        else
                        {
                            cbi.Type = SuccessType.Fail;
                            cbi.Msg = response.TradeStatus;
                        }
                    }
                    else
                    {
                        if (response.SubCode == "ACQ.TRADE_NOT_EXIST")
                        {
                            cbi.Type = SuccessType.Fail;
                            // msg, sub code and sub message are joined with '#' so the caller can
                            // see why the trade was not found.
                            cbi.Msg = response.Msg + "#" + response.SubCode + "#" + response.SubMsg;
                        }
                        else
                        {
                            cbi.Type = SuccessType.Error;
                            cbi.Msg = ErrorMsg.E1003(BankType.AliPay2);
                        }
                    }
                }
                else
                {
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = ErrorMsg.E1003(BankType.AliPay2);
                }


            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return cbi;


        }
        /// <summary>
        /// 退款
        /// </summary>
        public CallBackInfo Ali2_Refund(AliRefundInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            cbi.BankType = BankType.AliPay2;

            string backstr = string.Empty;

            IAopClient client = new DefaultAopClient(Config.gatewayUrl, Config.app_id, Config.private_key, "json", "1.0", Config.sign_type, Config.alipay_public_key, Config.charset, true);

            AlipayTradeRefundModel model = new AlipayTradeRefundModel();
            model.TradeNo = info.TradeNo;
            model.OutTradeNo = info.OutTradeNo;
            model.OutRequestNo = info.OutRequestNo;
            model.RefundAmount = info.RefundAmount;
            // A null or empty reason is replaced with a fixed default text.
            model.RefundReason = string.IsNullOrEmpty(info._refundreason) ? "正常退货" : info._refundreason;
            model.StoreId = info.StoreId;
            model.TerminalId = info.TerminalId;
            model.OperatorId = info.OperatorId;
            try
            {
                AlipayTradeRefundRequest request = new AlipayTradeRefundRequest();
                request.SetBizModel(model);
                AlipayTradeRefundResponse response = client.Execute(request);
                backstr = response.Body;
            }
            catch (System.Exception ex)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款请求异常#" + ex.Message;
                return cbi;
            }

            #region 解析退款返回

            try
            {
                JObject responseJson = JsonConvert.DeserializeObject<JObject>(backstr);
                JToken responseRoot;
                // The payload must sit under alipay_trade_refund_response. If it is missing, the
                // method returns Error straight away after logging the body once.
                if (!responseJson.TryGetValue("alipay_trade_refund_response", out responseRoot) || responseRoot == null)
                {
                    //错误响应返回
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款结果解析";
                    log.Error("Ali2_Refund_BackStr", backstr);
                    return cbi;
                }

                string code = string.Empty;
                string msg = string.Empty;
                string sub_code = string.Empty;
                string sub_msg = string.Empty;
                code = responseRoot.Value<string>("code");
                msg = responseRoot.Value<string>("msg");
                sub_code = responseRoot.Value<string>("sub_code");
                sub_msg = responseRoot.Value<string>("sub_msg");

                // Only code 10000 is success. For any other code, sub_code and sub_msg are put
                // into the message, and a null one shows as empty text.
                if (code == "10000") //交易成功---退货成功
                {
                    string trade_no = string.Empty;
                    string out_trade_no = string.Empty;
                    string refund_fee = string.Empty;
                    decimal refundamt = 0;
                    string gmt_refund_pay = string.Empty;
                    trade_no = responseRoot.Value<string>("trade_no");
                    out_trade_no = responseRoot.Value<string>("out_trade_no");
                    refund_fee = responseRoot.Value<string>("refund_fee");
                    gmt_refund_pay = responseRoot.Value<string>("gmt_refund_pay");
                    // trade_no, out_trade_no, refund_fee and gmt_refund_pay must all be present,
                    // and refund_fee must parse as a decimal. Otherwise the reply is treated as
                    // malformed.
                    if (!string.IsNullOrEmpty(trade_no) && !string.IsNullOrEmpty(out_trade_no) && !string.IsNullOrEmpty(refund_fee) && !string.IsNullOrEmpty(gmt_refund_pay) && decimal.TryParse(refund_fee, out refundamt))
                    {
                        cbi.Type = SuccessType.Success;
                        cbi.Msg = "退款申请成功";
                        // Yuan to fen through F0 text, e.g. a refund_fee of 8.80 gives 880.
                        cbi.OrderAmount = Convert.ToInt32((refundamt * 100).ToString("F0"));
                        cbi.OrderCurrency = CurrencyType.RMB;
                        cbi.OrderNumber = out_trade_no;
                        cbi.Qid = trade_no;
                        DateTime resptime = DateTime.Now;
                        DateTime.TryParse(gmt_refund_pay, out resptime);
                        cbi.RespTime = resptime;
                    }
                    else
                    {
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = "退款结果参数异常";
                    }

                }
                else //交易失败
                {
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = string.Format("退款失败,代码{0},原因{1}", sub_code, sub_msg);
                }


            }
            catch (System.Exception ex)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款结果解析#" + ex.Message + "";
            }
            #endregion

            if (cbi.Type != SuccessType.Success)
            {
                log.Error("Ali2_Refund_BackStr", backstr);
            }

            return cbi;
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        public CallBackInfo Ali2_SchRefund(AliRefundInfo info)
        {
            CallBackInfo cbi = new CallBackInfo();
            cbi.BankType = BankType.AliPay2;

            string backstr = string.Empty;

            IAopClient client = new DefaultAopClient(Config.gatewayUrl, Config.app_id, Config.private_key, "json", "1.0", Config.sign_type, Config.alipay_public_key, Config.charset, true);

            AlipayTradeFastpayRefundQueryModel model = new AlipayTradeFastpayRefundQueryModel();
            model.TradeNo = info.TradeNo;
            model.OutTradeNo = info.OutTradeNo;
            model.OutRequestNo = info.OutRequestNo;
            try
            {
                AlipayTradeFastpayRefundQueryRequest request = new AlipayTradeFastpayRefundQueryRequest();
                request.SetBizModel(model);
                AlipayTradeFastpayRefundQueryResponse response = client.Execute(request);
                Console.WriteLine(response.Body);
                backstr = response.Body;
            }
            catch (System.Exception ex)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款查询请求异常#" + ex.Message;
                return cbi;
            }

            #region 解析退款返回

            try
            {
                JObject responseJson = JsonConvert.DeserializeObject<JObject>(backstr);
                JToken responseRoot;
                // The payload must sit under alipay_trade_fastpay_refund_query_response, the root
                // key used by this query.
                if (!responseJson.TryGetValue("alipay_trade_fastpay_refund_query_response", out responseRoot) || responseRoot == null)
                {
                    //错误响应返回
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款查询结果解析";
                    log.Error("Ali2_SchRefund_BackStr", backstr);
                    return cbi;
                }

                string code = string.Empty;
                string msg = string.Empty;
                string sub_code = string.Empty;
                string sub_msg = string.Empty;
                code = responseRoot.Value<string>("code");
                msg = responseRoot.Value<string>("msg");
                sub_code = responseRoot.Value<string>("sub_code");
                sub_msg = responseRoot.Value<string>("sub_msg");

                if (code == "10000") //交易成功---退货成功
                {
                    string trade_no = string.Empty;
                    string out_trade_no = string.Empty;
                    string refund_fee = string.Empty;
                    decimal refundamt = 0;
                    trade_no = responseRoot.Value<string>("trade_no");
                    out_trade_no = responseRoot.Value<string>("out_trade_no");
                    refund_fee = responseRoot.Value<string>("refund_amount");
                    // Unlike Ali2_Refund, no refund time is required here. Only the two numbers
                    // and a parsable amount are needed.
                    if (!string.IsNullOrEmpty(trade_no) && !string.IsNullOrEmpty(out_trade_no) && !string.IsNullOrEmpty(refund_fee) && decimal.TryParse(refund_fee, out refundamt))
                    {
                        cbi.Type = SuccessType.Success;
                        cbi.OrderAmount = Convert.ToInt32((refundamt * 100).ToString("F0"));
                        cbi.OrderCurrency = CurrencyType.RMB;
                        cbi.OrderNumber = out_trade_no;
                        cbi.Qid = trade_no;
                        cbi.RespTime = DateTime.Now;
                    }
                    else
                    {
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = "退款查询结果参数异常";
                    }
                }
                else //交易失败
                {
                    // Uses the same failure wording as Ali2_Refund, built from sub_code and
                    // sub_msg.
                    cbi.Type = SuccessType.Error;
                    cbi.Msg = string.Format("退款失败,代码{0},原因{1}", sub_code, sub_msg);
                }


            }
            catch (System.Exception ex)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1005(BankType.AliPay2) + "#退款查询结果解析#" + ex.Message + "";
            }
            #endregion

            if (cbi.Type != SuccessType.Success)
            {
                log.Error("Ali2_SchRefund_BackStr", backstr);
            }

            return cbi;

        }
        /// <summary>
        /// 通知支付宝处理结果
        /// </summary>
        /// <param name="successFlag">是否处理成功，传入True则通知成功结果，传入False则通知失败结果</param>
        /// <param name="rMsg">通知结果附言信息</param>
        public void NotifyAlipayProcessResult(bool successFlag, string rMsg)
        {
            string resultText = successFlag ? "success" : "fail";
            HttpContext.Current.Response.Write(resultText);
        }

        #region 公共部分
        /// <summary>
        /// Copies every key of the chosen collection into a dictionary and logs the verb and
        /// parameters, e.g. "POST#a=1&amp;b=2&amp;". A key sent more than once appears once, with
        /// its values joined by commas by the collection indexer.
        /// </summary>
        private Dictionary<String, String> GetRequestNameValueCollection(HttpContext context, Boolean isGetRequest)
        {
            String[] requestItem = null;
            if (isGetRequest)
            {
                requestItem = context.Request.QueryString.AllKeys;
            }
            else
            {
                requestItem = context.Request.Form.AllKeys;
            }
            StringBuilder strTemp = new StringBuilder();
            Dictionary<String, String> sArray = new Dictionary<string, string>();
            for (int i = 0; i < requestItem.Length; i++)
            {
                if (isGetRequest)
                {
                    sArray.Add(requestItem[i], context.Request.QueryString[requestItem[i]]);
                }
                else
                {
                    sArray.Add(requestItem[i], context.Request.Form[requestItem[i]]);
                }

                strTemp.Append(requestItem[i] + "=" + sArray[requestItem[i]] + "&");
            }
            String url = context.Request.RequestType + "#" + strTemp.ToString();

            log.Info("支付宝返回数据", url);
            return sArray;
        }
        #endregion
    }
}
