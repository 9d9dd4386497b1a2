/*
 * Talks to the UnionPay B2B gateway for one merchant configuration that is fixed at construction.
 * pay builds and signs a payment message and returns an auto-submitting HTML form aimed at the
 * front transaction URL. The query and refund methods sign a message and send it over HTTP. They
 * then parse the reply into key-value pairs, verify it with B2BUtil.Validate against the
 * configured certificate chain, and map it to a CallBackInfo. UnionPay_GetPost does the same
 * verification and mapping for a posted background notification. Every message takes version,
 * encoding, certId and merId from the base info, and all signing and form building use UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web;

namespace PaymentLib.UnionPayB2B
{
    /// <summary>
    /// 银联B2B
    /// </summary>
    public class UnionB2BPay : PayBase
    {
        /// <summary>
        /// Merchant-wide settings shared by every call on this instance: URLs, certificate paths
        /// and password, and merchant id.
        /// </summary>
        private UnionBaseInfoB2B _baseInfo;

        public UnionB2BPay(UnionBaseInfoB2B info)
        {
            _baseInfo = info;
        }

        /// <summary>
        /// 支付：返回自动提交的表单
        /// </summary>
        public string pay(UnionPayInfoB2B info)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["version"] = this._baseInfo.Version;//版本号
            param["encoding"] = this._baseInfo.Encoding;//编码方式
            // certId is read from the same signing certificate and password that B2BUtil.Sign uses
            // below, so the two describe one certificate.
            param["certId"] = UnionPayLib.CertUtil.GetSignCertId(this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd); //证书ID
            param["txnType"] = info.TxnType;//交易类型
            param["txnSubType"] = info.TxnSubType;//交易子类
            param["bizType"] = info.BizType;//业务类型
            param["frontUrl"] = this._baseInfo.FrontUrl;  //前台通知地址
            param["backUrl"] = this._baseInfo.BackUrl;    //后台通知地址
            param["signMethod"] = info.SignMethod;  //签名方法
            // A non-empty ChannelType in the base info overrides the one on the order.
            param["channelType"] = string.IsNullOrEmpty(this._baseInfo.ChannelType) ? info.ChannelType : this._baseInfo.ChannelType;// 渠道类型
            param["accessType"] = info.AccessType.ToString();//接入类型
            param["merId"] = this._baseInfo.MerId;  //商户代码
            param["orderId"] = info.OrderId;     //商户订单号
            param["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss");// 订单发送时间
            param["txnAmt"] = info.TxnAmt;   //交易金额
            param["currencyCode"] = CuryId(info.CurrencyCode);   //交易币种
            // reqReserved is sent only when it is non-empty; replies copy it back into
            // CupReserved.
            if (!string.IsNullOrEmpty(info.ReqReserved))
            {
                param["reqReserved"] = info.ReqReserved;     //请求方保留域
            }
            // payTimeout is the order time plus the span. A TxnTime of 10:00:00 with a 15-minute
            // TimeOut gives 10:15:00 of the same day. A zero or negative span sends no timeout at
            // all.
            if (info.TimeOut.TotalSeconds > 0)
            {
                param["payTimeout"] = info.TxnTime.Add(info.TimeOut).ToString("yyyyMMddHHmmss");
            }

            // Signing and the form always use UTF-8, whatever the Encoding value placed in the
            // message says.
            B2BUtil.Sign(param, this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd, Encoding.UTF8);
            return UnionPayLib.SDKUtil.CreateAutoSubmitForm(this._baseInfo.FrontTransUrl, param, Encoding.UTF8);
        }

        /// <summary>
        /// 消费查询
        /// </summary>
        public CallBackInfo UnionPay_SchB2B(UnionSchInfoB2B info)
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
            param["accessType"] = info.AccessType.ToString();//接入类型
            param["orderId"] = info.OrderId;     //商户订单号
            param["merId"] = this._baseInfo.MerId;  //商户代码
            param["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss"); //请求时间

            B2BUtil.Sign(param, this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd, Encoding.UTF8);
            UnionPayLib.HttpClient hc = new UnionPayLib.HttpClient(this._baseInfo.SingleQueryUrl);
            int status = hc.Send(param, Encoding.UTF8);
            string rep = hc.Result;
            // Only HTTP 200 leads to parsing; any other status is reported as Error together with
            // the raw reply.
            if (status == 200)
            {
                Dictionary<string, string> respParam = UnionPayLib.SDKUtil.CoverstringToDictionary(rep);
                // A query's outcome is the original transaction's code. Only 00 counts as paid,
                // and a missing origRespCode reads as an empty string and therefore as Fail.
                string origRespCode = respParam.ContainsKey("origRespCode") ? respParam["origRespCode"] : "";
                if (B2BUtil.Validate(respParam, this._baseInfo.ValidateCertDir, this._baseInfo.RootCert, this._baseInfo.MiddleCert, Encoding.UTF8))
                {
                    call.Type = origRespCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    // orderId, queryId, txnAmt and txnTime are read with the indexer, so a
                    // verified reply that lacks one throws KeyNotFoundException instead of
                    // returning a result.
                    call.OrderNumber = respParam["orderId"];
                    if (call.Type == SuccessType.Success)
                    {
                        call.Qid = respParam["queryId"];
                        call.OrderAmount = Convert.ToInt32(respParam["txnAmt"]);
                        call.CupReserved = respParam.ContainsKey("reqReserved") ? respParam["reqReserved"] : "";
                        call.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        call.Msg = "支付未成功,返回报文=[" + rep + "]";
                    }
                }
                else
                {
                    call.Type = SuccessType.Error;
                    call.Msg = "商户端验证返回报文签名失败,返回报文=[" + rep + "]";
                }
            }
            else
            {
                call.Type = SuccessType.Error;
                call.Msg = "请求失败,返回报文=[" + rep + "]";
            }
            // Every outcome other than success logs the raw reply before returning.
            if (call.Type != SuccessType.Success)
            {
                log.Info("UnionPayB2B返回结果", rep);
            }
            return call;
        }

        /// <summary>
        /// 退款：发往后台交易地址
        /// </summary>
        public CallBackInfo UnionRefoundB2B(UnionRefoundInfoB2B info)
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
            param["accessType"] = info.AccessType.ToString();//接入类型
            param["channelType"] = info.ChannelType;// 渠道类型
            param["orderId"] = info.OrderId;     //商户订单号
            param["merId"] = this._baseInfo.MerId;  //商户代码
            param["origQryId"] = info.OrigOrdId;    //原消费的queryId
            param["txnTime"] = info.TxnTime.ToString("yyyyMMddHHmmss"); //请求时间
            param["txnAmt"] = info.TxnAmt;   //交易金额
            param["backUrl"] = this._baseInfo.BackUrl;   //后台通知地址

            B2BUtil.Sign(param, this._baseInfo.SignCertPath, this._baseInfo.SignCertPwd, Encoding.UTF8);
            UnionPayLib.HttpClient hc = new UnionPayLib.HttpClient(this._baseInfo.BackTransUrl);
            int status = hc.Send(param, Encoding.UTF8);
            string rep = hc.Result;
            // Unlike the query, an empty body with status 200 also counts as a failed request.
            // Failures here are reported as Fail rather than Error.
            if (status == 200 && !string.IsNullOrEmpty(rep))
            {
                Dictionary<string, string> respParam = UnionPayLib.SDKUtil.CoverstringToDictionary(rep);
                // respCode is read before verification, so a reply without it throws before the
                // signature is checked.
                string appCode = respParam["respCode"];
                if (B2BUtil.Validate(respParam, this._baseInfo.ValidateCertDir, this._baseInfo.RootCert, this._baseInfo.MiddleCert, Encoding.UTF8))
                {
                    // Here the reply's own respCode decides: 00 is Success and any other code is
                    // Fail. The ids, amount and time are filled in for both outcomes.
                    call.Type = appCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    call.OrderNumber = respParam["orderId"];
                    call.Qid = respParam["queryId"];
                    call.OrderAmount = Convert.ToInt32(respParam["txnAmt"]);
                    call.CupReserved = respParam.ContainsKey("reqReserved") ? respParam["reqReserved"] : "";
                    call.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                }
                else
                {
                    call.Type = SuccessType.Fail;
                    call.Msg = "商户端验证返回报文签名失败,返回报文=[" + rep + "]";
                }
            }
            else
            {
                call.Type = SuccessType.Fail;
                call.Msg = "请求失败,返回报文=[" + rep + "]";
            }
            if (call.Type != SuccessType.Success)
            {
                log.Info("UnionPayB2B返回结果", rep);
            }
            return call;
        }

        /// <summary>
        /// 后台通知
        /// </summary>
        public CallBackInfo UnionPay_GetPost(HttpContext context)
        {
            CallBackInfo call = new CallBackInfo();
            // Any request that is not a POST yields Fail, and no form is read.
            if (context.Request.HttpMethod == "POST")
            {
                Dictionary<string, string> respParam = new Dictionary<string, string>();
                NameValueCollection coll = context.Request.Form;
                // Every form field is copied, so B2BUtil.Validate sees the full posted set. A key
                // posted twice arrives as one comma-joined value from NameValueCollection.
                foreach (string key in coll.AllKeys)
                {
                    respParam.Add(key, coll[key]);
                }
                string appCode = respParam["respCode"];
                if (B2BUtil.Validate(respParam, this._baseInfo.ValidateCertDir, this._baseInfo.RootCert, this._baseInfo.MiddleCert, Encoding.UTF8))
                {
                    // The message joins code and text, for example [00] followed by respMsg.
                    call.Msg = "[" + appCode + "]" + respParam["respMsg"];
                    // The amount recorded is the settled amount, settleAmt, not txnAmt.
                    call.OrderAmount = Convert.ToInt32(respParam["settleAmt"]);
                    // Only the settlement code 156 maps to RMB; every other code is recorded as
                    // USDollar.
                    call.OrderCurrency = respParam["settleCurrencyCode"] == "156" ? CurrencyType.RMB : CurrencyType.USDollar;
                    call.OrderNumber = respParam["orderId"];
                    call.Qid = respParam["queryId"];
                    call.RespTime = DateTime.ParseExact(respParam["txnTime"], "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                    call.Type = appCode == "00" ? SuccessType.Success : SuccessType.Fail;
                    call.CupReserved = respParam.ContainsKey("reqReserved") ? respParam["reqReserved"] : "";
                }
                else
                {
                    // When the signature check fails, the posted fields are logged before
                    // returning Fail.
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
