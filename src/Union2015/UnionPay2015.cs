/*
 * Builds and sends signed card-network messages and reads the replies. pay returns an auto-submit
 * form, UnionPay_Sch and refound post a request and turn the signed answer into a CallBackInfo,
 * and UnionPay2015_GetPost does the same for a notification posted back to the merchant. Every
 * request follows one order: fill a string dictionary from the shared base info and the per-call
 * info, add certId, sign the whole dictionary, then submit it. Replies are split into a dictionary
 * and checked against the certificates in ValidateCertDir before their fields are copied into the
 * result; outcomes other than success are logged with the raw text.
 */
using PaymentLib.UnionPayB2B;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace PaymentLib.Union2015
{
    public class UnionPay2015 : PayBase
    {
        /// <summary>
        /// Set once by the constructor and read by every method, so one instance serves one
        /// merchant configuration.
        /// </summary>
        private UnionBaseInfo2015 _baseInfo;

        public UnionPay2015(UnionBaseInfo2015 info)
        {
            _baseInfo = info;
        }

        /// <summary>
        /// 该方法目前用于获取 表单跳转URL
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string pay(UnionPayInfo2015 info)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();

            ///参数设置
            param["version"] = this._baseInfo.Version;//版本号
            param["encoding"] = this._baseInfo.Encoding;//编码方式

            // certId comes from the same certificate path and password that Sign uses below, so
            // the id sent matches the certificate that signs the message.
            param["certId"] = UnionPayLib.CertUtil.GetSignCertId(this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd); //证书ID
            param["txnType"] = info.TxnType;//交易类型
            param["txnSubType"] = info.TxnSubType;//交易子类
            param["bizType"] = info.BizType;//业务类型
            param["frontUrl"] = this._baseInfo.FrontUrl;  //前台通知地址
            param["backUrl"] = _baseInfo.BackUrl;    //后台通知地址
            param["signMethod"] = info.SignMethod;  //签名方法
            // A non-empty ChannelType in the base info overrides the order's; info.ChannelType is
            // sent only when the base value is null or empty. For example, a base value of "07"
            // and an order value of "08" sends "07".
            param["channelType"] = string.IsNullOrEmpty(this._baseInfo.ChannelType) ? info.ChannelType : this._baseInfo.ChannelType;// 渠道类型
            param["accessType"] = info.AccessType;//接入类型
            param["merId"] = this._baseInfo.MerId;  //商户代码
            param["orderId"] = info.OrderId;     //商户订单号
            // The 14-digit yyyyMMddHHmmss form is the same pattern the replies' txnTime is parsed
            // back with.
            param["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");// 订单发送时间
            param["txnAmt"] = info.TxnAmt.ToString();   //交易金额
            // 156 (RMB) unless the order is in US dollars (840) or Hong Kong dollars (344); the
            // notification handler below maps 156 back to RMB.
            param["currencyCode"] = CuryId(info.CurrencyCode);   //交易币种

            if (!string.IsNullOrEmpty(info.ReqReserved))
            {
                param["reqReserved"] = info.ReqReserved;     //请求方保留域
            }

            // payTimeout is sent only for a positive TimeOut and is counted from TxnTime, not from
            // now. A 30-minute TimeOut on an order stamped 10:00:00 yields 10:30:00 in the
            // 14-digit form; a zero or negative span leaves the field out.
            if (info.TimeOut.TotalSeconds > 0)
            {
                param["payTimeout"] = info.TxnTime.Add(info.TimeOut).ToString("yyyyMMddHHmmss");

            }

            // Signing must follow the last assignment, because the signature covers the dictionary
            // as it stands; a field added afterwards would not be covered.
            UnionPayLib.SDKUtil.Sign(param, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);

            // What comes back is the form text built from FrontTransUrl and the signed fields, not
            // a bare URL.
            return UnionPayLib.SDKUtil.CreateAutoSubmitForm(_baseInfo.FrontTransUrl, param, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// 消费查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo UnionPay_Sch(UnionSchInfo2015 info)
        {
            // Each branch below sets Type: Success or Fail for a reply whose signature checks out,
            // and Error for a bad signature or a status other than 200.
            CallBackInfo call = new CallBackInfo();

            Dictionary<string, string> param = new Dictionary<string, string>();

            param["version"] = this._baseInfo.Version;//版本号
            param["encoding"] = this._baseInfo.Encoding;//编码方式
            param["certId"] = UnionPayLib.CertUtil.GetSignCertId(this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd); //证书ID
            param["signMethod"] = info.SignMethod;
            param["txnType"] = info.TxnType;//交易类型
            param["txnSubType"] = info.TxnSubType;//交易子类
            param["bizType"] = info.BizType;//业务类型
            param["accessType"] = info.AccessType;//接入类型
            param["channelType"] = info.ChannelType;// 渠道类型
            param["orderId"] = info.OrderId;     //商户订单号
            param["merId"] = this._baseInfo.MerId;  //商户代码
            param["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss"); //请求时间


            UnionPayLib.SDKUtil.Sign(param, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);

            UnionPayLib.HttpClient hc = new UnionPayLib.HttpClient(this._baseInfo.SingleQueryUrl);

            // Only status 200 leads to parsing; the text in hc.Result is kept either way so it can
            // be quoted in Msg and in the log.
            int status = hc.Send(param, Encoding.UTF8);

            string rep = hc.Result;

            if (status == 200)
            {
                Dictionary<string, string> respParam = UnionPayLib.SDKUtil.CoverstringToDictionary(rep);
                // The outcome of the original payment comes from origRespCode, not respCode; a
                // reply without that field counts as "" and so as Fail.
                string origRespCode = respParam.ContainsKey("origRespCode") ? respParam["origRespCode"] : "";
                Boolean isValidate = UnionPayLib.SDKUtil.Validate(respParam, this._baseInfo.ValidateCertDir, Encoding.UTF8);

                // For example, origRespCode "00" gives Success, while any other code or a missing
                // one gives Fail; the value is applied only if the signature check passes.
                SuccessType success = origRespCode == "00" ? SuccessType.Success : SuccessType.Fail;
               
                if (isValidate)
                {

                    call.Type = success;
                    // These indexers throw KeyNotFoundException if the reply lacks orderId, or, on
                    // success, lacks queryId, txnAmt or txnTime.
                    call.OrderNumber = respParam["orderId"];
                    if (call.Type == SuccessType.Success)
                    {
                        call.Qid = respParam["queryId"];
                        // Convert.ToInt32 needs txnAmt as a whole number; a decimal point or a
                        // value beyond int range throws.
                        call.OrderAmount = Convert.ToInt32(respParam["txnAmt"]);
                        call.CupReserved = respParam.ContainsKey("reqReserved") ? respParam["reqReserved"] : "";
                        call.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        call.Msg = "支付未成功,返回报文=[" + rep + "]";
                    }
                }
                else
                {
                    // Error here, not Fail, separates a reply that could not be verified from a
                    // payment that did not succeed.
                    call.Type = SuccessType.Error;
                    call.Msg = "商户端验证返回报文签名失败,返回报文=[" + rep + "]";
                }
            }
            else
            {
                //其他应答码为失败请排查原因 
                call.Type = SuccessType.Error;
                call.Msg = "请求失败,返回报文=[" + rep + "]";
            }

            if (call.Type != SuccessType.Success)
            {
                log.Info("UnionPay2015返回结果", rep);
            }

            return call;
        }


        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo refound(UnionRefoundInfo2015 info)
        {
            CallBackInfo call = new CallBackInfo();

            Dictionary<string, string> param = new Dictionary<string, string>();

            param["version"] = this._baseInfo.Version;//版本号
            param["encoding"] = this._baseInfo.Encoding;//编码方式
            param["certId"] = UnionPayLib.CertUtil.GetSignCertId(this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd); //证书ID
            param["signMethod"] = info.SignMethod;
            param["txnType"] = info.TxnType;//交易类型
            param["txnSubType"] = info.TxnSubType;//交易子类
            param["bizType"] = info.BizType;//业务类型
            param["accessType"] = info.AccessType;//接入类型
            param["channelType"] = info.ChannelType;// 渠道类型
            param["orderId"] = info.OrderId;     //商户订单号
            param["merId"] = this._baseInfo.MerId;  //商户代码
            param["origQryId"] = info.OrigQryId;    //原消费的queryId
            // Unlike the query, txnTime is the current local time at the moment of the call rather
            // than a value taken from info.
            param["txnTime"] = DateTime.Now.ToString("yyyyMMddHHmmss"); //请求时间
            param["txnAmt"] = info.TxnAmt.ToString();   //交易金额
            param["backUrl"] = this._baseInfo.BackUrl;   //后台通知地址

            UnionPayLib.SDKUtil.Sign(param, _baseInfo.SignCertPath, _baseInfo.SignCertPwd, System.Text.Encoding.UTF8);

            UnionPayLib.HttpClient hc = new UnionPayLib.HttpClient(this._baseInfo.BackTransUrl);

            int status = hc.Send(param, Encoding.UTF8);

            string rep = hc.Result;

            if (status == 200)
            {
                if (rep != null && !string.IsNullOrEmpty(rep))
                {
                    Dictionary<string, string> respParam = UnionPayLib.SDKUtil.CoverstringToDictionary(rep);
                    // respCode is read before the signature check and throws KeyNotFoundException
                    // if absent; for a refund it is respCode, not origRespCode, that decides
                    // Success or Fail.
                    string appCode = respParam["respCode"];
                    Boolean isValidate = UnionPayLib.SDKUtil.Validate(respParam, this._baseInfo.ValidateCertDir, Encoding.UTF8);
                    SuccessType success = appCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    if (isValidate)
                    {
                        // With a valid signature every field is copied whatever respCode said, so
                        // a Fail result still carries orderId, queryId, txnAmt and txnTime, and a
                        // missing one throws.
                        call.Type = success;
                        call.OrderNumber = respParam["orderId"];
                        call.Qid = respParam["queryId"];
                        call.OrderAmount = Convert.ToInt32(respParam["txnAmt"]);
                        call.CupReserved = respParam.ContainsKey("reqReserved") ? respParam["reqReserved"] : "";

                        call.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        // Unlike the query, a failed signature check is reported as Fail, so
                        // refund callers see only Success or Fail.
                        call.Type = SuccessType.Fail;
                        call.Msg = "商户端验证返回报文签名失败,返回报文=[" + rep + "]";
                    }
                }
                else
                {
                    rep = hc.Result;
                    call.Type = SuccessType.Fail;
                    call.Msg = "请求失败,返回报文=[" + rep + "]";
                }
            }
            else
            {
                //其他应答码为失败请排查原因 
                call.Type = SuccessType.Fail;
                call.Msg = "请求失败,返回报文=[" + rep + "]";
            }

            if (call.Type != SuccessType.Success)
            {
                log.Info("UnionPay2015返回结果", rep);
            }

            return call;
        }

        /// <summary>
        /// 获取返回异步通知按钮返回通知
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo UnionPay2015_GetPost(System.Web.HttpContext context)
        {
            CallBackInfo call = new CallBackInfo();
            // Any method other than POST yields Fail without reading the form.
            if (context.Request.HttpMethod == "POST")
            {
                Dictionary<String, String> respParam = new Dictionary<string, string>();
                // All posted fields are copied rather than a chosen subset, so the dictionary
                // given to Validate holds exactly what was received.
                NameValueCollection coll = context.Request.Form;
                String[] requestItem = coll.AllKeys;
                for (int i = 0; i < requestItem.Length; i++)
                {
                    respParam.Add(requestItem[i], context.Request.Form[requestItem[i]]);
                }
                // Read before validation; a post without respCode throws KeyNotFoundException.
                string appCode = respParam["respCode"];

                Boolean isValidate = UnionPayLib.SDKUtil.Validate(respParam, this._baseInfo.ValidateCertDir, Encoding.UTF8);
                if (isValidate)
                {
                    call.Msg = "["+appCode+"]"+respParam["respMsg"];
                    // Amount and currency come from the settle fields, not txnAmt; settleAmt must
                    // be a whole number within int range.
                    call.OrderAmount = Convert.ToInt32(respParam["settleAmt"]);
                    // Only "156" maps to RMB; any other code is recorded as USDollar.
                    call.OrderCurrency = respParam["settleCurrencyCode"] == "156" ? CurrencyType.RMB : CurrencyType.USDollar;
                    call.OrderNumber = respParam["orderId"];
                    call.Qid = respParam["queryId"];
                    call.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                    // respCode "00" gives Success and anything else gives Fail, while Msg holds
                    // the code in brackets followed by respMsg, such as "[00]" and then the
                    // message.
                    call.Type = appCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    call.CupReserved = respParam.ContainsKey("reqReserved") ? respParam["reqReserved"] : "";
                }
                else
                {
                    log.Info("验证签名参数", respParam);
                    call.Type = SuccessType.Fail;
                    call.Msg = "验证签名失败";
                }
            }
            else
            {
                call.Type = SuccessType.Fail;
                call.Msg = "未获取到付款信息";
            }
            return call;
        }
    }
}
