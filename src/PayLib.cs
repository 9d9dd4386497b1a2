/*
 * Sends payment, query, refund, QR-code, order-closing and notification calls to one of many
 * payment-provider clients, chosen by the BankType in the PayBaseInfo given to the constructor.
 * Each public entry point switches on BaseInfo.BankType and calls a private helper for that
 * provider. The helper first builds a fresh client through the provider's Init method, from
 * BaseInfo's URLs, merchant id, sign key and AppPram dictionary, then maps the caller's PayInfo,
 * SchInfo, RefundInfo or similar request onto that provider's request type. Pay returns a string,
 * while the other entry points return a CallBackInfo stamped with a BankType; exceptions are
 * logged and turned into an error string or an Error result instead of being thrown. No client is
 * cached between calls; besides BaseInfo, the MAli setup writes static MAli.Config values, and
 * several helpers write back into the caller's info object.
 */
using System;
using System.Text;
using System.Web;
using PaymentLib.Union2015;
using PaymentLib.ICBC;
using PaymentLib.China;
using PaymentLib.ALiPay2;
using PaymentLib.CCB;
using PaymentLib.MTen;
using PaymentLib.CMB;
using PaymentLib.MChinaUms;
using PaymentLib.ChinaPay2016;
using PaymentLib.PosCScanB;
using PaymentLib.UnionPayB2B;
using PaymentLib.MCCB;
using PaymentLib.BestPay;
using PaymentLib.BestPay.Model;

namespace PaymentLib
{
    /// <summary>
    /// 支付类
    /// </summary>
    public class PayLib : PayBase
    {
        /// <summary>
        /// Configuration for the provider chosen at construction: BankType picks the branch in
        /// every entry point, and each Init method reads its URLs, MerId, Sign, Charset and AppPram
        /// from here. It is assigned only in the constructor and stays null when the constructor
        /// receives null; the first BaseInfo access inside an entry point then throws, and that
        /// entry point's catch turns it into its error result.
        /// </summary>
        PayBaseInfo BaseInfo;
        /// <summary>
        /// 支付宝的出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string Ali_pay(PayInfo info)
        {
            // The client is built before the request, so gateway, partner and signing settings
            // come from BaseInfo, while the per-order values below come from info and
            // info.AppPram.
            Ali.ALiPay ap = InitAliPay();

            // Most optional buyer, seller-sign, token and QR fields are read by name from the
            // order's own AppPram, so a key missing there leaves that field with whatever
            // GetDicKey returns for it.
            Ali.AliPayInfo api = new Ali.AliPayInfo();
            api.Anti_phishing_key = GetDicKey(info.AppPram, "Anti_phishing_key");
            //商品名称不能为空
            if (string.IsNullOrEmpty(info.SpName))
            {
                info.SpName = "商品";
            }
            // Names longer than 20 characters are cut to 17 characters plus three dots, so a
            // 25-character name becomes exactly 20. The encoding step that follows runs afterwards
            // and can lengthen it again, and every change is written back into info.SpName, so the
            // caller's object sees the altered name.
            if (info.SpName.Length > 20) info.SpName = info.SpName.Substring(0, 17) + "...";
            //由于支付宝网关不能解析换行、空格等转义符，因此替换成带#前缀的值
            info.SpName = HttpUtility.HtmlEncode(info.SpName.Replace("'", ""));
            // Body and Subject both receive the cleaned name: single quotes were removed and
            // HtmlEncode turned characters such as <, > and & into entity text before this point.
            api.Body = info.SpName;
            api.Buyer_account_name = GetDicKey(info.AppPram, "Buyer_account_name");
            api.Buyer_email = GetDicKey(info.AppPram, "Buyer_email");
            api.Buyer_id = GetDicKey(info.AppPram, "Buyer_id");
            // Error notifications and asynchronous notifications (Notify_url below) both go to
            // BackEndUrl; only Return_url uses the front-end URL.
            api.Error_notify_url = BaseInfo.BackEndUrl;
            api.Extend_param = GetDicKey(info.AppPram, "Extend_param");
            api.Exter_invoke_ip = info.Ip;
            api.Extra_common_param = GetDicKey(info.AppPram, "Extra_common_param");
            api.It_b_pa = info.TimeOut;
            api.Item_orders_info = GetDicKey(info.AppPram, "Item_orders_info");
            api.Notify_url = BaseInfo.BackEndUrl;
            api.Out_trade_no = info.OrderNumber;
            // Payment_type is a fixed literal; the other optional settings around it are read from
            // info.AppPram.
            api.Payment_type = "1";
            api.Product_type = GetDicKey(info.AppPram, "Product_type");
            api.Qr_pay_mode = GetDicKey(info.AppPram, "Qr_pay_mode");
            api.Return_url = this.BaseInfo.FrontEndUrl;
            // Show_url is the product link from the order, not a configured value.
            api.Show_url = info.SpUri;
            api.Sign_id_ext = GetDicKey(info.AppPram, "Sign_id_ext");
            api.Sign_name_ext = GetDicKey(info.AppPram, "Sign_name_ext");
            api.Subject = info.SpName;
            api.Token = GetDicKey(info.AppPram, "Token");
            // Je is divided by 100 as a decimal, so an order of 12345 is sent as 123.45.
            api.Total_fee = info.Je / 100.00m;

            // Returns the string the Ali client builds for this request; Pay hands it straight
            // back to its caller.
            return ap.Ali_Pay(api);
        }
        /// <summary>
        /// 支付宝查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo Ali_sch(SchInfo info)
        {
            Ali.ALiPay ap = InitAliPay();

            // The query is built against a fresh client, so it uses the same SchUri and signing
            // settings as the payment path.
            Ali.AliSchInfo asi = new Ali.AliSchInfo();
            asi.Out_trade_no = info.OrderNumber;
            // Trade_no is left empty, so the lookup is keyed on the merchant order number alone.
            asi.Trade_no = "";
            return ap.Ali_Sch(asi);
        }
        /// <summary>
        /// 支付宝退款
        /// </summary>
        /// <returns></returns>
        string Ali_refund(RefundInfo info)
        {
            Ali.ALiPay ap = InitAliPay();
            Ali.AliRefundInfo ari = new Ali.AliRefundInfo();
            // The batch number is the eight-digit yyyyMMdd form of info.OrderTime followed by
            // OrderNumber, so two refunds with the same order number and order day share one batch
            // number.
            ari.Batch_no = info.OrderTime.ToString("yyyyMMdd") + info.OrderNumber;
            // The refund date is the local clock at call time, not the order time.
            ari.Refund_date = DateTime.Now;

            // One detail item: Je divided by 100 (a refund of 500 becomes 5.00), the original
            // order number from OrderNumber_Old, and info.Prev as the message text.
            ari.Detail_data = new Ali.AliRefundItemInfo()
            {
                Je = info.Je / 100.00m,
                Qid_old = info.OrderNumber_Old,
                Msg = info.Prev,
            };
            // Refund results are notified to RefundBackEndUrl, kept separate from the payment
            // BackEndUrl.
            ari.Notify_url = BaseInfo.RefundBackEndUrl;
            // The result is a string; Refund wraps it into a CallBackInfo marked Success without
            // inspecting it.
            return ap.Ali_Refund(ari);
        }
        /// <summary>
        /// 支付宝交易创建。
        /// </summary>
        /// <returns></returns>
        Ali.ALiPay InitAliPay()
        {
            // Builds a new client on every call from BaseInfo: MerId becomes the partner, Sign and
            // SignMethod drive signing, FrontPayUri, SchUri and RefoundUri serve as the gateway,
            // query and refund endpoints, and the remaining options come from BaseInfo.AppPram.
            Ali.AliBaseInfo info = new Ali.AliBaseInfo();
            info.Default_login = GetDicKey(BaseInfo.AppPram, "Default_login");
            info.GateUri = BaseInfo.FrontPayUri;
            info.SchUri = BaseInfo.SchUri;
            info.Input_charset = BaseInfo.Charset;
            // Need_ctu_check is lower-cased before use, so the configuration may store it in any
            // letter case.
            info.Need_ctu_check = GetDicKey(BaseInfo.AppPram, "Need_ctu_check").ToLower();
            info.Partner = BaseInfo.MerId;
            info.Paymethod = GetDicKey(BaseInfo.AppPram, "Paymethod");
            // The service name comes from the AppPram key Pay_Service, not from a key named
            // Service.
            info.Service = GetDicKey(BaseInfo.AppPram, "Pay_Service");
            info.Seller_account_name = GetDicKey(BaseInfo.AppPram, "Seller_account_name");
            info.Seller_email = GetDicKey(BaseInfo.AppPram, "Seller_email");
            info.Seller_id = GetDicKey(BaseInfo.AppPram, "Seller_id");
            info.Sign_type = BaseInfo.SignMethod;
            info.Sign = BaseInfo.Sign;
            info.RefundUri = BaseInfo.RefoundUri;
            info.AliPayRequestType = GetDicKey(BaseInfo.AppPram, "AliPayRequestType");

            return new Ali.ALiPay(info);
        }


        #region 支付宝2.0
        /// <summary>
        /// 支付宝的出款2.0
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string Ali_pay2(PayInfo info)
        {
            // Builds a fresh 2.0 client; compared with the classic path, the request carries far
            // fewer fields, and only Store_id is read from info.AppPram.
            ALiPay2.ALiPay2 ap = InitAliPay2();

            ALiPay2.AliPayInfo api = new ALiPay2.AliPayInfo();
            #region api参数
            //商品名称不能为空
            if (string.IsNullOrEmpty(info.SpName))
            {
                info.SpName = "商品";
            }
            // Same 20-character rule as the classic path: longer names keep their first 17
            // characters plus three dots, and the result is written back into info.SpName.
            if (info.SpName.Length > 20) info.SpName = info.SpName.Substring(0, 17) + "...";
            //由于支付宝网关不能解析换行、空格等转义符，因此替换成带#前缀的值
            info.SpName = HttpUtility.HtmlEncode(info.SpName.Replace("'", ""));
            api.Body = info.SpName;
            // TimeOut is forwarded unchanged as Timeout_express.
            api.Timeout_express = info.TimeOut;
            api.Out_trade_no = info.OrderNumber;

            api.Subject = info.SpName;
            // Total_amount uses the same division by 100, so 990 becomes 9.90.
            api.Total_amount = info.Je / 100.00m;
            api.Store_id = GetDicKey(info.AppPram, "Store_id");

            #endregion
            return ap.Ali2_Pay(api);
        }
        /// <summary>
        /// 支付宝查询2.0
        /// </summary>
        /// <returns></returns>
        CallBackInfo Ali2_sch(SchInfo info)
        {
            // Each query builds its own client from the current BaseInfo.
            ALiPay2.ALiPay2 ap = InitAliPay2();

            ALiPay2.AliSchInfo asi = new ALiPay2.AliSchInfo();
            asi.Out_trade_no = info.OrderNumber;
            // An empty Trade_no leaves the query keyed only on the merchant's Out_trade_no.
            asi.Trade_no = "";
            return ap.Ali2_Sch(asi);
        }
        /// <summary>
        /// 支付宝退款2.0
        /// </summary>
        /// <returns></returns>
        CallBackInfo Ali_refund2(RefundInfo info)
        {
            ALiPay2.ALiPay2 ap = InitAliPay2();
            ALiPay2.AliRefundInfo ari = new ALiPay2.AliRefundInfo();
            // TradeNo is the old order number being refunded and OutRequestNo is the new refund
            // order number, so the pair names one refund request against one payment.
            ari.TradeNo = info.OrderNumber_Old;
            ari.OutRequestNo = info.OrderNumber;
            // Formatted with F2 to two decimals: a Je of 500 gives "5.00", and 1234 gives "12.34".
            ari.RefundAmount = (info.Je / 100.00m).ToString("F2");
            ari.StoreId = GetDicKey(info.AppPram, "Store_id");
            // Store, terminal and operator ids come from the refund's own AppPram.
            ari.TerminalId = GetDicKey(info.AppPram, "TerminalId");
            ari.OperatorId = GetDicKey(info.AppPram, "OperatorId");
            return ap.Ali2_Refund(ari);
        }
        /// <summary>
        /// 支付宝退款查询2.0
        /// </summary>
        /// <returns></returns>
        CallBackInfo Ali_schRefund2(SchRefundInfo info)
        {
            ALiPay2.ALiPay2 ap = InitAliPay2();
            ALiPay2.AliRefundInfo api = new ALiPay2.AliRefundInfo();
            // Refund status lookups reuse the refund request type: Qid fills the trade number and
            // OrderNumber the refund request number, the two fields Ali_refund2 filled from
            // OrderNumber_Old and OrderNumber.
            api.TradeNo = info.Qid;
            api.OutRequestNo = info.OrderNumber;

            return ap.Ali2_SchRefund(api);
        }
        /// <summary>
        /// 支付宝交易创建2.0。
        /// </summary>
        /// <returns></returns>
        ALiPay2.ALiPay2 InitAliPay2()
        {
            // Creates a new 2.0 client per call; the key values are whatever AppPram holds under
            // PrivateKeyUrl and PublicKeyUrl, and asynchronous notifications go to FrontEndUrl
            // rather than BackEndUrl.
            ALiPay2.AliBaseInfo info = new ALiPay2.AliBaseInfo();
            info.Appid = GetDicKey(BaseInfo.AppPram, "Appid");
            info.GateUri = BaseInfo.FrontPayUri;
            info.SchUri = BaseInfo.SchUri;
            info.Input_charset = BaseInfo.Charset;
            info.Method = GetDicKey(BaseInfo.AppPram, "Method");
            info.Sign_type = BaseInfo.SignMethod;
            info.Notify_url = this.BaseInfo.FrontEndUrl;
            info.Version = GetDicKey(BaseInfo.AppPram, "Version");
            info.PrivateKey = GetDicKey(BaseInfo.AppPram, "PrivateKeyUrl");
            info.PublicKey = GetDicKey(BaseInfo.AppPram, "PublicKeyUrl");
            info.RefundUri = BaseInfo.RefoundUri;
            info.AliPayRequestType = GetDicKey(BaseInfo.AppPram, "AliPayRequestType");
            // Trade_type, Method and Version come from AppPram, so one PayLib configuration fixes
            // them for all 2.0 calls.
            info.Trade_type = GetDicKey(BaseInfo.AppPram, "Trade_type");

            return new ALiPay2.ALiPay2(info);
        }

        /// <summary>
        /// 支付宝通知确认
        /// </summary>
        void Alipay_NogifyBankProcessResult(bool successFlag, string rMsg)
        {
            // A client is built only to send the acknowledgement; NotifyBankProcessResult routes
            // AliPay2 here after the caller has handled a notification.
            ALiPay2.ALiPay2 ap = InitAliPay2();
            ap.NotifyAlipayProcessResult(successFlag, rMsg);
        }

        #endregion


        #region 翼支付
		
		 /// <summary>
        /// 翼支付出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string BestPay_Pay(PayInfo info)
        {

            // The BestPay call needs two request objects built from the same PayInfo, an
            // order-creation request and a payment request, which are handed together to
            // BestPay_Pay at the end.
            BestPay.BestPay bp = InitBestPay();
            CreateOrderParamInfo createOrderParamInfo = new CreateOrderParamInfo();
            #region 创建订单
            // ORDERSEQ and ORDERREQTRANSEQ both carry OrderNumber, and the payment request below
            // reuses the same values, so both steps refer to one order.
            createOrderParamInfo.ORDERSEQ = info.OrderNumber;
            createOrderParamInfo.ORDERREQTRANSEQ = info.OrderNumber;
            // ORDERAMT is the raw Je as a string, whereas the payment request sends a two-decimal
            // amount: a Je of 1999 goes out as "1999" here and "19.99" below.
            createOrderParamInfo.ORDERAMT = info.Je.ToString();
            createOrderParamInfo.ORDERREQTIME = info.OrderTime.ToString("yyyyMMddHHmmss");
            // The description defaults to a fixed product word and is capped at 128 characters:
            // longer names keep 125 characters plus three dots, giving exactly 128. It is reused
            // for the risk-control subject and for the payment request's PRODUCTDESC and SUBJECT.
            string prutectDesc = "商品";
            if(info.SpName!=null){
                prutectDesc=info.SpName.Length<=128?info.SpName:(info.SpName.Substring(0,125)+"...");
            }
            createOrderParamInfo.PRODUCTDESC = prutectDesc;
            // The remaining order-creation fields come from info.AppPram; those with defaults are
            // filled in below when the lookup gives null or empty.
            createOrderParamInfo.SUBMERCHANTID = GetDicKey(info.AppPram,"SUBMERCHANTID");
            createOrderParamInfo.TRANSCODE=GetDicKey(info.AppPram,"TRANSCODE");
            createOrderParamInfo.ORDERCCY=GetDicKey(info.AppPram,"ORDERCCY");
            createOrderParamInfo.SERVICECODE=GetDicKey(info.AppPram,"SERVICECODE");
            createOrderParamInfo.PRODUCTID=GetDicKey(info.AppPram,"PRODUCTID");
            createOrderParamInfo.LOGINNO=GetDicKey(info.AppPram,"LOGINNO");
            createOrderParamInfo.PROVINCECODE=GetDicKey(info.AppPram,"PROVINCECODE");
            createOrderParamInfo.CITYCODE=GetDicKey(info.AppPram,"CITYCODE");
            createOrderParamInfo.DIVDETAILS=GetDicKey(info.AppPram,"DIVDETAILS");
            createOrderParamInfo.ENCODETYPE=GetDicKey(info.AppPram,"ENCODETYPE");
            createOrderParamInfo.SESSIONKEY=GetDicKey(info.AppPram,"SESSIONKEY");
            createOrderParamInfo.ENCODE=GetDicKey(info.AppPram,"ENCODE");
            createOrderParamInfo.ATTACH=GetDicKey(info.AppPram,"ATTACH");
            createOrderParamInfo.REQUESTSYSTEM=GetDicKey(info.AppPram,"REQUESTSYSTEM");
            //创建商户订单的时候根据需要创建风控信息
            createOrderParamInfo.RISKCONTROLINFO=GetDicKey(info.AppPram,"RISKCONTROLINFO");
            //门店编码
            createOrderParamInfo.MCHNT_BR_CODE=GetDicKey(info.AppPram,"MCHNT_BR_CODE");
            // Defaults apply only when the configured value is null or empty, so any non-empty
            // AppPram value is sent unchanged.
            if(string.IsNullOrEmpty(createOrderParamInfo.TRANSCODE)){
                createOrderParamInfo.TRANSCODE="01";
            }
            if(string.IsNullOrEmpty(createOrderParamInfo.SERVICECODE)){
                createOrderParamInfo.SERVICECODE="05";
            }
            if(string.IsNullOrEmpty(createOrderParamInfo.PRODUCTID)){
                createOrderParamInfo.PRODUCTID="04";
            }
            if(string.IsNullOrEmpty(createOrderParamInfo.ENCODETYPE)){
                createOrderParamInfo.ENCODETYPE="1";
            }
            if(string.IsNullOrEmpty(createOrderParamInfo.REQUESTSYSTEM)){
                createOrderParamInfo.REQUESTSYSTEM="1";
            }
            // When no risk-control JSON was configured, one is built from fixed values plus the
            // product description and SpUri, then serialized with Json.NET into RISKCONTROLINFO.
            if(string.IsNullOrEmpty(createOrderParamInfo.RISKCONTROLINFO)){
              RISKCONTROLINFO riskControlInfo = new RISKCONTROLINFO();
            riskControlInfo.service_identify="103";
            riskControlInfo.subject=prutectDesc;
            riskControlInfo.product_type="3";
            riskControlInfo.boby=""; 
            riskControlInfo.goods_count="1";
            riskControlInfo.show_url=info.SpUri;
            riskControlInfo.comm_type="01";
            riskControlInfo.comm_name="自营";
            riskControlInfo.shipping_way="01";
            createOrderParamInfo.RISKCONTROLINFO = Newtonsoft.Json.JsonConvert.SerializeObject(riskControlInfo);
            }
            #endregion
            PayOrderParamInfo payOrderParamInfo = new PayOrderParamInfo();
            #region 创建支付
            // The payment request repeats OrderNumber as both request sequence and order sequence,
            // tying it to the order created above.
            payOrderParamInfo.ORDERREQTRANSEQ = info.OrderNumber;
            //创建订单成功后回的订单号码
            payOrderParamInfo.ORDERSEQ=info.OrderNumber;
            payOrderParamInfo.ORDERTIME=info.OrderTime.ToString("yyyyMMddHHmmss");
            // The validity end is OrderTime plus the TimeOut span: an order stamped 10:00:00 with
            // a 30-minute TimeOut ends at 10:30:00 the same day.
            payOrderParamInfo.ORDERVALIDITYTIME=info.OrderTime.Add(info.TimeOut).ToString("yyyyMMddHHmmss");
            payOrderParamInfo.PRODUCTDESC=prutectDesc;
            payOrderParamInfo.SUBJECT=prutectDesc;
            // Je divided by 100 and formatted to two decimals: 1999 becomes "19.99". The same
            // string fills both ORDERAMOUNT and PRODUCTAMOUNT.
            decimal jinE=info.Je/100m;
            string paySum=jinE.ToString("F2");
            payOrderParamInfo.ORDERAMOUNT=paySum;
            payOrderParamInfo.PRODUCTAMOUNT=paySum;
            payOrderParamInfo.USERIP=info.Ip;
            // SERVICE is fixed; the fields after it are read from info.AppPram, and several
            // receive defaults below.
            payOrderParamInfo.SERVICE="mobile.securitypay.pay";
            payOrderParamInfo.ATTACHAMOUNT=GetDicKey(info.AppPram,"ATTACHAMOUNT");
            payOrderParamInfo.SIGNTYPE=GetDicKey(info.AppPram,"SIGNTYPE");
            payOrderParamInfo.USERLANGUAGE=GetDicKey(info.AppPram,"USERLANGUAGE");
            payOrderParamInfo.CURTYPE=GetDicKey(info.AppPram,"CURTYPE");
            payOrderParamInfo.PRODUCTID=GetDicKey(info.AppPram,"PRODUCTID");
            payOrderParamInfo.BUSITYPE=GetDicKey(info.AppPram,"BUSITYPE");
            payOrderParamInfo.SWTICHACC=GetDicKey(info.AppPram,"SWTICHACC");
            payOrderParamInfo.ACCOUNTID=GetDicKey(info.AppPram,"ACCOUNTID");
            payOrderParamInfo.CUSTOMERID=GetDicKey(info.AppPram,"CUSTOMERID");
            payOrderParamInfo.SUBMERCHANTID=GetDicKey(info.AppPram,"SUBMERCHANTID");
            payOrderParamInfo.WAPCHANNEL=GetDicKey(info.AppPram,"WAPCHANNEL");
            payOrderParamInfo.REMARK=GetDicKey(info.AppPram,"REMARK");
            payOrderParamInfo.ATTACH=GetDicKey(info.AppPram,"ATTACH");
            payOrderParamInfo.DIVDETAILS=GetDicKey(info.AppPram,"DIVDETAILS");
            payOrderParamInfo.CITYCODE=GetDicKey(info.AppPram,"CITYCODE");
            payOrderParamInfo.PROVINCECODE=GetDicKey(info.AppPram,"PROVINCECODE");
            payOrderParamInfo.tid=GetDicKey(info.AppPram,"tid");
            payOrderParamInfo.key_index=GetDicKey(info.AppPram,"key_index");
            payOrderParamInfo.key_tid=GetDicKey(info.AppPram,"key_tid");
            // Defaults for the payment request, each applied only on null or empty input.
            if(string.IsNullOrEmpty(payOrderParamInfo.ATTACHAMOUNT)){
                payOrderParamInfo.ATTACHAMOUNT="0";
            }
            if(string.IsNullOrEmpty(payOrderParamInfo.SIGNTYPE)){
                payOrderParamInfo.SIGNTYPE="MD5";
            }
            if(string.IsNullOrEmpty(payOrderParamInfo.USERLANGUAGE)){
                payOrderParamInfo.USERLANGUAGE="zh";
            }
            if(string.IsNullOrEmpty(payOrderParamInfo.CURTYPE)){
                payOrderParamInfo.CURTYPE="RMB";
            }
            if(string.IsNullOrEmpty(payOrderParamInfo.PRODUCTID)){
                payOrderParamInfo.PRODUCTID="04";
            }
            if(string.IsNullOrEmpty(payOrderParamInfo.BUSITYPE)){
                payOrderParamInfo.BUSITYPE="04";
            }
            if(string.IsNullOrEmpty(payOrderParamInfo.SWTICHACC)){
                payOrderParamInfo.SWTICHACC="true";
            }
            // ACCOUNTID falls back to CUSTOMERID, so configuring only CUSTOMERID fills both
            // fields; if both are missing, ACCOUNTID takes CUSTOMERID's null or empty value.
            if(string.IsNullOrEmpty(payOrderParamInfo.ACCOUNTID)){
                payOrderParamInfo.ACCOUNTID=payOrderParamInfo.CUSTOMERID;
            }
            #endregion
            return bp.BestPay_Pay(createOrderParamInfo, payOrderParamInfo);
        }
        /// <summary>
        /// 翼支付查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo BestPay_sch(SchInfo info)
        {
            BestPay.BestPay bp = InitBestPay();
            SearchOrderPayParamInfo soInfo = new SearchOrderPayParamInfo();
            // The order is looked up with OrderNumber as both order number and request number,
            // matching how BestPay_Pay set ORDERSEQ and ORDERREQTRANSEQ, plus the eight-digit date
            // of OrderTime.
            soInfo.orderNo = info.OrderNumber;
            soInfo.orderReqNo = info.OrderNumber;
            soInfo.orderDate=info.OrderTime.ToString("yyyyMMdd");
            return bp.BestPay_Search(soInfo);
        }
        /// <summary>
        /// 翼支付异步通知确认
        /// </summary>
        public void BestPay_ResponeBankPayAsyncResult(bool successFlag, string rMsg, CallBackInfo call)
        {
            // Public, so callers can acknowledge a BestPay notification directly;
            // NotifyBankProcessResult also routes BestPay here with the CallBackInfo it received,
            // which is null when the two-argument overload is used.
            BestPay.BestPay bp = InitBestPay();
            bp.BestPay_ResponeBankPayAsyncResult(successFlag, rMsg, call);
        }
        /// <summary>
        /// 翼支付交易创建。
        /// </summary>
        /// <returns></returns>
        BestPay.BestPay InitBestPay()
        {
            // Maps BaseInfo onto the BestPay settings: Sign serves as dataKey, FrontPayUri,
            // FrontEndUrl and BackEndUrl become the pay, before-pay and callback URLs, and the
            // trade key, submit URL, public-key URL and refund-cancel URL come from AppPram.
            BestPay.BestePayBaseInfo info = new BestPay.BestePayBaseInfo();
            info.merchantId = BaseInfo.MerId;
            info.dataKey = BaseInfo.Sign;
            info.tradeKey = GetDicKey(BaseInfo.AppPram,"tradeKey");
            info.input_charset = BaseInfo.Charset;
            info.submitUrl = GetDicKey(BaseInfo.AppPram,"submitUrl");
            info.pubKeyUrl = GetDicKey(BaseInfo.AppPram,"pubKeyUrl");
            info.payUrl = BaseInfo.FrontPayUri;
            info.payBeforeUrl = BaseInfo.FrontEndUrl;
            info.payBackUrl = BaseInfo.BackEndUrl;
            info.searchPayUrl = BaseInfo.SchUri;
            // Refund and refund-callback URLs are set up here as well, although Refund has no
            // BestPay branch.
            info.refundUrl = BaseInfo.RefoundUri;
            info.refundBackUrl = BaseInfo.RefundBackEndUrl;
            info.refundCancelUrl=GetDicKey(BaseInfo.AppPram,"refundCancelUrl");
            return new BestPay.BestPay(info);
        }
		
        #endregion
	
		#region ChinaPay2016

        /// <summary>
        /// ChinaPay2016出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string ChinaPay2016(PayInfo info)
        {
            // Builds a fresh ChinaPay2016 client and passes order data through unchanged,
            // including the raw Je, the timeout and the SpName already processed by Pay.
            PaymentLib.ChinaPay2016.ChinaPay cp = InitChinaPay2016();

            ChinaPay2016.ChinaPayInfo cpi = new ChinaPay2016.ChinaPayInfo()
            {
                Currtype = info.Currency,
                Je = info.Je,
                Orderid = info.OrderNumber,
                TransTime = info.OrderTime,
                CommodityMsg= info.SpName,
                RemoteAddr=info.Ip,
                TimeOut=info.TimeOut,
                Priv = info.Prev
            };

            return cp.Pay(cpi);
        }
        /// <summary>
        /// ChinaPay2016查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo ChinaPay2016_sch(SchInfo info)
        {
            PaymentLib.ChinaPay2016.ChinaPay cp = InitChinaPay2016();

            // Queries by order id, the Prev reserve value and the order time; the same three
            // inputs feed the CMB and CCB query helpers.
            ChinaPay2016.ChinaPaySchInfo cpsi = new ChinaPay2016.ChinaPaySchInfo()
            {
                OrderID = info.OrderNumber,
                Resv = info.Prev,
                TransDate = info.OrderTime
            };
            return cp.ChinaPay_Sch(cpsi);
        }

        /// <summary>
        /// ChinaPay2016交易创建。
        /// </summary>
        /// <returns></returns>
        PaymentLib.ChinaPay2016.ChinaPay InitChinaPay2016()
        {
            // ConfigDir and PirkeyPwd come from AppPram; the URLs, merchant id and gateway id map
            // from BaseInfo as they do in InitChinaPay.
            PaymentLib.ChinaPay2016.ChinaBaseInfo info = new ChinaPay2016.ChinaBaseInfo()
            {
                Schuri = BaseInfo.SchUri,
                Backuri = BaseInfo.BackEndUrl,
                Fountbackuri = BaseInfo.FrontEndUrl,
                GateId = GetDicKey(BaseInfo.AppPram, "GateId"),
                Merid = BaseInfo.MerId,
                Payuri = BaseInfo.FrontPayUri,
                Refounduri = BaseInfo.RefoundUri,
                ConfigDir = GetDicKey(BaseInfo.AppPram, "ConfigDir"),
                PirkeyPwd=GetDicKey(BaseInfo.AppPram,"PirkeyPwd")
            };
            return new ChinaPay2016.ChinaPay(info);
        }
        #endregion

        #region 建行微信

        /// <summary>
        /// Builds the QR client: notifications go to FrontPayUri, returns to FrontEndUrl and QR
        /// queries to SchUri, with AppKey and the message-source settings read from
        /// BaseInfo.AppPram. Only SchQR uses this client, and Sch reaches it for the CScanbB type.
        /// </summary>
        PaymentLib.PosCScanB.CScanBPay initCScanB()
        {
            CScanBBaseInfo bi = new CScanBBaseInfo();
            bi.AppKey = GetDicKey(BaseInfo.AppPram, "AppKey");
            bi.MsgSrc = GetDicKey(BaseInfo.AppPram, "MsgSrc");
            bi.MsgSrcId = GetDicKey(BaseInfo.AppPram, "MsgSrcId");
            bi.MsgType = GetDicKey(BaseInfo.AppPram, "MsgType");
            bi.NotifyUrl = BaseInfo.FrontPayUri;
            bi.ReturnUrl = BaseInfo.FrontEndUrl;
            bi.QRUrl = BaseInfo.SchUri;
            return new CScanBPay(bi);
        }
        /// <summary>
        /// 二维码查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        CallBackInfo SchQR(SchInfo info)
        {
            PaymentLib.PosCScanB.CScanBPay cp = initCScanB();

            // InstMid is a constant from CScanBInstMid; Tid, Mid and Sign come from the query's
            // own AppPram, and OrderTime supplies both the request timestamp and the bill date.
            QRSch qi = new QRSch()
            {
                InstMid = CScanBInstMid.InstMind,
                Tid = GetDicKey(info.AppPram, "Tid"),
                Mid = GetDicKey(info.AppPram, "Mid"),
                RequestTimeStamp = info.OrderTime,
                Sign = GetDicKey(info.AppPram, "Sign"),
                BillNo = info.OrderNumber,
                BillDate = info.OrderTime
            };
            return cp.SchQR(qi);
        }

        #endregion

        #region 建行B2C（建行模式2）

        /// <summary>
        /// Public entry for the JSON-style CCB flow; Pay routes MCCBPay here. The client gets only
        /// the sign key, while merchant id, URLs and amounts travel in the submit request and the
        /// pay URL is passed as a separate argument.
        /// </summary>
        public string CCB2Pay(PayInfo info)
        {
            string SignKey = this.BaseInfo.Sign;
            string MerId = this.BaseInfo.MerId;
            string pay_uri = this.BaseInfo.FrontPayUri;
            string back_end_uri = this.BaseInfo.BackEndUrl;
            string end_uri = this.BaseInfo.FrontEndUrl;
            string BankNumber = GetDicKey(this.BaseInfo.AppPram, "DefaultBankNumber");
            // AgentAmount is read from the order's AppPram, while the default bank number comes
            // from BaseInfo.AppPram.
            string AgentAmount = GetDicKey(info.AppPram, "AgentAmount");

            MCCB.MCCBPay mccb = new MCCBPay(
                new CCB2BaseInfo()
                {
                    SignKey = SignKey
                });

            // OrderAmount is Je turned into a string without scaling, so 1999 is sent as "1999".
            return mccb.CCB2_pay(
                new CCB2SubmitInfo()
                {
                    BackEndUrl = back_end_uri,
                    FrontEndUrl = end_uri,
                    MerId = MerId,
                    OrderAmount = info.Je.ToString(),
                    DefaultBankNumber = BankNumber,
                    AgentAmount = AgentAmount,
                    OrderNumber = info.OrderNumber
                },
            pay_uri
            );
        }
        /// <summary>
        /// 建行B2C查询(兼容)
        /// </summary>
        /// <returns></returns>
        public CallBackInfo CCB2PaySrch(SchInfo info)
        {
            string SignKey = this.BaseInfo.Sign;
            string MerId = this.BaseInfo.MerId;
            string sch_uri = this.BaseInfo.SchUri;

            MCCB.MCCBPay mccb = new MCCBPay(
                new CCB2BaseInfo()
                {
                    SignKey = SignKey
                });
            // isSaveTrans is filled by the client; when it comes back false the method returns an
            // Error result with E1003 and ignores result.
            bool isSaveTrans;
            CCB2PaySrchResult result = mccb.CCB2_PaySrch(
                new CCB2PaySrch()
                {
                    MerId = MerId,
                    OrderNumber = info.OrderNumber,
                    OrderTime = info.OrderTime.ToString("yyyyMMddHHmmss"),
                    Qid = info.Qid
                },
                sch_uri,
                out isSaveTrans
            );
            CallBackInfo rev = new CallBackInfo();
            if (!isSaveTrans)
            {
                rev.Type = SuccessType.Error;
                rev.Msg = ErrorMsg.E1003(BankType.MCCBPay);
                return rev;
            }
            // A response code of "00" means records were returned; any other code yields a Fail
            // result carrying respMsg.
            if (result.respCode == "00")
            {
                // recordCount is parsed with int.Parse, so a non-numeric count throws and Sch
                // turns it into an Error result. The loop picks the first record whose state is
                // "1"; if none matches, position stays 0 and the first record is reported.
                // Example: three records with states "0", "1", "0" select index 1.
                int tranCount = int.Parse(result.recordCount);
                int position = 0;
                for (int i = 0; i < tranCount; i++)
                {
                    if (result.queryorders[i].state.Equals("1"))
                    {
                        position = i;
                        break;
                    }
                }
                // The chosen record supplies qid, order time parsed exactly as yyyyMMddHHmmss,
                // amount and currency; currency code "156" maps to CNY and any other code to USD.
                rev.Qid = result.queryorders[position].qid;
                rev.RespTime = DateTime.ParseExact(result.queryorders[position].orderTime, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
                rev.OrderAmount = int.Parse(result.queryorders[position].orderAmount);
                rev.OrderCurrency = (result.queryorders[position].orderCurrency.Equals("156")) ? CurrencyType.CNY : CurrencyType.USD;
                // Type is Success only when the chosen record has state "1"; when the loop found
                // no such record this becomes Fail for record 0.
                rev.Type = result.queryorders[position].state == "1" ? SuccessType.Success : SuccessType.Fail;
                // VoucherNo carries the record's merId field.
                rev.VoucherNo = result.queryorders[position].merId;
                rev.Msg = result.respMsg;
            }
            else
            {
                rev.Msg = result.respMsg;
                rev.Type = SuccessType.Fail;
            }
            return rev;
        }

        /// <summary>
        /// 建行B2C
        /// </summary>
        /// <returns></returns>
        private MCCBPay InitMCCBPay()
        {
            // Builds the JSON-style CCB client with only the sign key, the same way CCB2Pay and
            // CCB2PaySrch do inline; GetPost uses it to parse MCCBPay results.
            string SignKey = this.BaseInfo.Sign;
            return new MCCB.MCCBPay(
                new CCB2BaseInfo()
                {
                    SignKey = SignKey
                });
        }
        #endregion

        #region 建行B2C

        /// <summary>
        /// 建行B2C
        /// </summary>
        /// <returns></returns>
        private CCBPay InitCCBPay()
        {
            // Apart from MERCHANTID, every field is either a literal fixed here or, for URL,
            // SIGNIP and SIGNPORT, an AppPram value with the literal as the third-argument
            // fallback; SIGNPORT is converted with GetInt. CCB_pay and CCBPay_sch both build their
            // client through this method, so payment and query share these settings.
            CCBBaseInfo info = new CCBBaseInfo()
            {
                MERCHANTID = BaseInfo.MerId,
                BRANCHID = "130000000",
                CLIENTIP = "192.168.111.161",
                POSID = "512903566",
                CURCODE = "01",
                TYPE = "3",
                GATEWAY = "",
                MAC = "",
                ORDERID = "",
                PROINFO = "",
                PUB = "3ddde184fab4de00d4957f7d020111",
                REFERER = "",
                REGINFO = "",
                REMARK1 = "",
                REMARK2 = "",
                TXCODE = "520100",
                PAYMENT = 0,//不为空
                URL = GetDicKey(BaseInfo.AppPram, "CCBUrl", "https://ibsbjstar.ccb.com.cn/app/ccbMain"),
                SIGNIP = GetDicKey(BaseInfo.AppPram, "CCBSignIP", "10.0.48.31"),
                SIGNPORT = GetInt(GetDicKey(BaseInfo.AppPram, "CCBSignPort", "55533")),
                BEGORDERTIME = "00:00:00",
                ENDORDERTIME = "23:59:59",
                KIND = "0",
                PAGE = "1",
                ORDERDATE = "20141210",
                QUPWD = "QUERY_PASSWORD",
                SEL_TYPE = "3",
                STATUS = "1",
                OPERATOR = "",
                CHANNEL = "",

            };
            return new CCBPay(info);
        }
        /// <summary>
        /// 建行B2C
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string CCB_pay(PayInfo info)
        {
            // Order data is passed through unchanged, including the raw Je; all fixed settings
            // come from InitCCBPay.
            PaymentLib.CCB.CCBPay cp = InitCCBPay();

            CCB.CCBPayInfo cpi = new CCB.CCBPayInfo()
            {
                Currtype = info.Currency,
                Je = info.Je,
                Orderid = info.OrderNumber,
                TransTime = info.OrderTime,
                Priv = info.Prev
            };

            return cp.Pay(cpi);
        }
        /// <summary>
        /// 建行B2C
        /// </summary>
        /// <returns></returns>
        CallBackInfo CCBPay_sch(SchInfo info)
        {
            PaymentLib.CCB.CCBPay cp = InitCCBPay();

            // Queries use order id, Prev and order time, mirroring the payment fields.
            CCB.CCBPaySchInfo cpsi = new CCB.CCBPaySchInfo()
            {
                OrderID = info.OrderNumber,
                Resv = info.Prev,
                TransDate = info.OrderTime
            };
            return cp.CCBPay_Sch(cpsi);
        }
        #endregion

        #region ChinaPay

        /// <summary>
        /// ChinaPay出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string ChinaPay(PayInfo info)
        {
            PaymentLib.China.ChinaPay cp = InitChinaPay();

            // Order ids are left-padded with zeros to 16 characters, so "123" becomes
            // "0000000000000123"; ids of 16 or more characters are unchanged. ChinaPay_sch and
            // China_refound pad the same way, so later calls address the same order.
            PaymentLib.China.ChinaPayInfo cpi = new PaymentLib.China.ChinaPayInfo()
            {
                Currtype = info.Currency,
                Je = info.Je,
                Orderid = info.OrderNumber.PadLeft(16, '0'),
                TransTime = info.OrderTime,
                Priv = info.Prev
            };

            return cp.Pay(cpi);
        }
        /// <summary>
        /// ChinaPay退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        CallBackInfo China_refound(RefundInfo info)
        {
            PaymentLib.China.ChinaPay cp = InitChinaPay();

            // Refoundorderid is the new refund order number, unpadded, while Orderid is the
            // original order number padded to 16 as at payment time; TransDate takes the refund's
            // OrderTime.
            PaymentLib.China.ChinaPayRefoundInfo cpri = new PaymentLib.China.ChinaPayRefoundInfo()
            {
                Refoundorderid = info.OrderNumber,
                Orderid = info.OrderNumber_Old.PadLeft(16, '0'),
                Je = info.Je,
                TransDate = info.OrderTime
            };
            return cp.ChinaPay_Refound(cpri);
        }
        /// <summary>
        /// ChinaPay查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo ChinaPay_sch(SchInfo info)
        {
            PaymentLib.China.ChinaPay cp = InitChinaPay();

            PaymentLib.China.ChinaPaySchInfo cpsi = new PaymentLib.China.ChinaPaySchInfo()
            {
                OrderID = info.OrderNumber.PadLeft(16, '0'),
                Resv = info.Prev,
                TransDate = info.OrderTime
            };
            return cp.ChinaPay_Sch(cpsi);
        }
        /// <summary>
        /// ChinaPay交易创建。
        /// </summary>
        /// <returns></returns>
        PaymentLib.China.ChinaPay InitChinaPay()
        {
            // Keys are given as the AppPram values Pirkey and Pubkey; the remaining settings map
            // from BaseInfo the same way as in InitChinaPay2016.
            PaymentLib.China.ChinaBaseInfo info = new PaymentLib.China.ChinaBaseInfo()
            {
                Schuri = BaseInfo.SchUri,
                Backuri = BaseInfo.BackEndUrl,
                Fountbackuri = BaseInfo.FrontEndUrl,
                GateId = GetDicKey(BaseInfo.AppPram, "GateId"),
                Merid = BaseInfo.MerId,
                Payuri = BaseInfo.FrontPayUri,
                Refounduri = BaseInfo.RefoundUri,
                Pirkey = GetDicKey(BaseInfo.AppPram, "Pirkey"),
                Pubkey = GetDicKey(BaseInfo.AppPram, "Pubkey")
            };
            return new PaymentLib.China.ChinaPay(info);
        }
        #endregion

        #region 银联
        /// <summary>
        /// 银联出款。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string Union_Pay2015(PayInfo info)
        {
            // Consume request for the web channel with fixed codes; TxnAmt is the raw Je and the
            // order timeout is forwarded. Only the order number, currency, Prev, amount and times
            // vary per order.
            UnionPayInfo2015 upi = new UnionPayInfo2015()
            {
                AccessType = "0",
                BizType = Union_BizType2015.Consume,
                ChannelType = Union_ChannelType2015.Web,
                CurrencyCode = info.Currency,
                OrderId = info.OrderNumber,
                ReqReserved = info.Prev,
                SignMethod = "01",
                TxnAmt = info.Je,
                TxnType = Union_TxnType2015.Consume,
                TxnSubType = "01",
                TxnTime = info.OrderTime,
                TimeOut = info.TimeOut
            };

            PaymentLib.Union2015.UnionPay2015 up = InitUnionPay2015();
            return up.pay(upi);
        }
        /// <summary>
        /// 银联查询。
        /// </summary>
        /// <returns></returns>
        CallBackInfo Union_sch2015(SchInfo info)
        {
            // The query identifies the order by OrderNumber and OrderTime, the same two inputs
            // Union_Pay2015 sent as OrderId and TxnTime.
            UnionSchInfo2015 usi = new UnionSchInfo2015()
            {
                AccessType = "0",
                BizType = Union_BizType2015.Query,
                ChannelType = Union_ChannelType2015.Web,
                OrderId = info.OrderNumber,
                SignMethod = "01",
                TxnSubType = "00",
                TxnType = Union_TxnType2015.Query,
                TxnTime = info.OrderTime
            };
            PaymentLib.Union2015.UnionPay2015 up = InitUnionPay2015();
            return up.UnionPay_Sch(usi);
        }

        /// <summary>
        /// Refunds against the original transaction named by info.OrigQryId under a new OrderId;
        /// the amount is the raw Je and the business type is given as a literal code.
        /// </summary>
        CallBackInfo Union_Refound2015(RefundInfo info)
        {
            UnionRefoundInfo2015 unionRefoundInfo2015 = new UnionRefoundInfo2015()
            {
                AccessType = "0",
                BizType = "000201",
                ChannelType = Union_ChannelType2015.Web,
                CurrencyCode = info.Currency,
                OrderId = info.OrderNumber,
                OrigQryId = info.OrigQryId,
                SignMethod = "01",
                TxnAmt = info.Je,
                TxnType = Union_TxnType2015.Refund,
                TxnSubType = "04",
                TxnTime = info.OrderTime
            };
            PaymentLib.Union2015.UnionPay2015 up = InitUnionPay2015();
            return up.refound(unionRefoundInfo2015);
        }
        /// <summary>
        /// 银联交易创建。
        /// </summary>
        /// <returns></returns>
        PaymentLib.Union2015.UnionPay2015 InitUnionPay2015()
        {
            // Per-call client setup: certificate paths and password, the encryption cert, channel
            // type and version come from AppPram, while URLs map from BaseInfo, with
            // RefundBackEndUrl feeding BackTransUrl.
            UnionBaseInfo2015 info = new UnionBaseInfo2015();
            info.Version = GetDicKey(BaseInfo.AppPram, "Version");
            info.ValidateCertDir = GetDicKey(BaseInfo.AppPram, "ValidateCertDir");
            info.SingleQueryUrl = BaseInfo.SchUri;
            info.SignCertPwd = GetDicKey(BaseInfo.AppPram, "SignCertPwd");
            info.SignCertPath = GetDicKey(BaseInfo.AppPram, "SignCertPath");
            info.MerId = BaseInfo.MerId;
            info.FrontUrl = BaseInfo.FrontEndUrl;
            info.FrontTransUrl = BaseInfo.FrontPayUri;
            info.ChannelType = GetDicKey(BaseInfo.AppPram, "ChannelType");
            info.EncryptCert = GetDicKey(BaseInfo.AppPram, "EncryptCert");
            info.Encoding = BaseInfo.Charset;
            info.BackUrl = BaseInfo.BackEndUrl;
            info.BackTransUrl = BaseInfo.RefundBackEndUrl;
            return new PaymentLib.Union2015.UnionPay2015(info);
        }

        #endregion

        #region 银联B2B
        /// <summary>
        /// 银联出款。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string Union_PayB2B(PayInfo info)
        {

            // B2B consume request with literal codes for business type, transaction type, subtype,
            // sign method and channel; TxnAmt is Je as an unscaled string.
            UnionPayInfoB2B upi = new UnionPayInfoB2B()
            {
                AccessType = 0,
                BizType = "000202",
                TxnTime = info.OrderTime,
                CurrencyCode = info.Currency,
                TxnAmt = info.Je.ToString(),
                TxnType = "01",
                TxnSubType = "01",
                SignMethod = "01",
                ChannelType = "07",
                OrderId = info.OrderNumber,
                ReqReserved = info.Prev,
                TimeOut = info.TimeOut,

            };

            PaymentLib.UnionPayB2B.UnionB2BPay up = InitUnionPayB2B();
            return up.pay(upi);
        }
        /// <summary>
        /// 银联查询。
        /// </summary>
        /// <returns></returns>
        CallBackInfo Union_SchB2B(SchInfo info)
        {
            // The B2B query names the order by OrderNumber and OrderTime, the values sent at
            // payment.
            UnionSchInfoB2B usi = new UnionSchInfoB2B()
            {
                AccessType = 0,
                BizType = "000802",
                TxnTime = info.OrderTime,
                TxnType = "00",
                TxnSubType = "00",
                OrderId = info.OrderNumber,
                SignMethod = "01",
            };
            PaymentLib.UnionPayB2B.UnionB2BPay up = InitUnionPayB2B();
            return up.UnionPay_SchB2B(usi);
        }

        CallBackInfo Union_RefoundB2B(RefundInfo info)
        {
            // B2B refund: OrigOrdId takes info.OrigQryId, and the amount is again the raw Je as
            // text.
            UnionRefoundInfoB2B unionRefoundInfoB2B = new UnionRefoundInfoB2B()
            {
                AccessType = 0,
                BizType = "000201",
                TxnType = "04",
                TxnSubType = "04",
                SignMethod = "01",
                OrderId = info.OrderNumber,
                ChannelType = "07",
                TxnAmt = info.Je.ToString(),
                OrigOrdId = info.OrigQryId,
                TxnTime = info.OrderTime
            };
            PaymentLib.UnionPayB2B.UnionB2BPay up = InitUnionPayB2B();
            return up.UnionRefoundB2B(unionRefoundInfoB2B);
        }

        /// <summary>
        /// 银联B2B交易创建。
        /// </summary>
        /// <returns></returns>
        PaymentLib.UnionPayB2B.UnionB2BPay InitUnionPayB2B()
        {
            // Same settings as InitUnionPay2015 plus the middle and root certificate values from
            // AppPram.
            UnionBaseInfoB2B info = new UnionBaseInfoB2B();
            info.Version = GetDicKey(BaseInfo.AppPram, "Version");
            info.ValidateCertDir = GetDicKey(BaseInfo.AppPram, "ValidateCertDir");
            info.MiddleCert = GetDicKey(BaseInfo.AppPram, "MiddleCert");
            info.RootCert = GetDicKey(BaseInfo.AppPram, "RootCert");
            info.SingleQueryUrl = BaseInfo.SchUri;
            info.SignCertPwd = GetDicKey(BaseInfo.AppPram, "SignCertPwd");
            info.SignCertPath = GetDicKey(BaseInfo.AppPram, "SignCertPath");
            info.MerId = BaseInfo.MerId;
            info.FrontUrl = BaseInfo.FrontEndUrl;
            info.FrontTransUrl = BaseInfo.FrontPayUri;
            info.ChannelType = GetDicKey(BaseInfo.AppPram, "ChannelType");
            info.EncryptCert = GetDicKey(BaseInfo.AppPram, "EncryptCert");
            info.Encoding = BaseInfo.Charset;
            info.BackUrl = BaseInfo.BackEndUrl;
            info.BackTransUrl = BaseInfo.RefundBackEndUrl;
            return new PaymentLib.UnionPayB2B.UnionB2BPay(info);
        }

        /// <summary>
        /// 银联出款。
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string Union_pay(PayInfo info)
        {
            // Older UnionPay front-end request: card fields and the price and quantity values come
            // from info.AppPram, the numeric ones converted through GetInt, while URLs come from
            // BaseInfo.
            PaymentLib.Union.UnionPayInfo upi = new PaymentLib.Union.UnionPayInfo();
            upi.BackEndUrl = BaseInfo.BackEndUrl;
            upi.CardCvn2 = GetDicKey(info.AppPram, "CardCvn2");
            upi.CardExpire = GetDicKey(info.AppPram, "CardExpire");
            upi.CardNumber = GetDicKey(info.AppPram, "CardNumber");
            upi.CurrencyType = info.Currency;
            upi.FrontEndUrl = BaseInfo.FrontEndUrl;
            upi.Ip = info.Ip;
            upi.OrderAmount = info.Je;
            upi.OrderNumber = info.OrderNumber;
            upi.OrderTime = info.OrderTime;
            upi.Price = GetInt(GetDicKey(info.AppPram, "Price"));
            upi.SPDJ = GetInt(GetDicKey(info.AppPram, "SPDJ"));
            upi.SPname = info.SpName;
            upi.SPSL = GetInt(GetDicKey(info.AppPram, "SPSL"));
            upi.SPuri = info.SpUri;
            upi.TimeOut=info.TimeOut;

            PaymentLib.Union.UnionPay up = InitUnionPay();
            return up.Union_PayFront(upi);
        }
        /// <summary>
        /// 银联退款
        /// </summary>
        /// <returns></returns>
        CallBackInfo Union_refund(RefundInfo info)
        {
            PaymentLib.Union.UnionPay up = InitUnionPay();
            // The original amount and time come from info.AppPram; when parsing fails, the
            // defaults 0 and DateTime.MinValue remain.
            int oldAmount = 0;
            int.TryParse(info.AppPram["OrderAmount"], out oldAmount);
            DateTime oldOrderTime;
            DateTime.TryParse(info.AppPram["OrigOrderTime"], out oldOrderTime);
            // A refund on a different calendar day, or for a different amount than the original,
            // goes to Union_Refund; only a same-day, full-amount request goes to Union_PayCancel.
            // Example: an original of 10000 on the refund's own date with Je 10000 is cancelled,
            // while Je 5000 is refunded. Unparsable AppPram values normally lead to the refund
            // branch because the defaults do not match.
            if (info.OrderTime.Date != oldOrderTime.Date || oldAmount != info.Je)
            {
                PaymentLib.Union.UnionPayInfo refundInfo = new PaymentLib.Union.UnionPayInfo();
                refundInfo.CurrencyType = info.Currency;
                refundInfo.OrderAmount = info.Je;
                refundInfo.OrderNumber = info.OrderNumber;
                refundInfo.OrderTime = info.OrderTime;
                refundInfo.OrigQid = info.OrderNumber_Old;
                refundInfo.Ip = info.Ip;
                refundInfo.BackEndUrl = this.BaseInfo.BackEndUrl;
                refundInfo.FrontEndUrl = this.BaseInfo.FrontEndUrl;
                return up.Union_Refund(refundInfo);
            }
            else
            {
                PaymentLib.Union.UnionPayInfo refundInfo = new PaymentLib.Union.UnionPayInfo();
                refundInfo.CurrencyType = info.Currency;
                refundInfo.OrderAmount = info.Je;
                refundInfo.OrderNumber = info.OrderNumber;
                refundInfo.OrderTime = info.OrderTime;
                refundInfo.OrigQid = info.OrderNumber_Old;
                refundInfo.Ip = info.Ip;
                refundInfo.BackEndUrl = this.BaseInfo.BackEndUrl;
                refundInfo.FrontEndUrl = this.BaseInfo.FrontEndUrl;
                return up.Union_PayCancel(refundInfo);
            }
        }
        /// <summary>
        /// 银联查询。
        /// </summary>
        /// <returns></returns>
        CallBackInfo Union_sch(SchInfo info)
        {
            PaymentLib.Union.UnionPay up = InitUnionPay();
            PaymentLib.Union.UnionSchInfo usi = new PaymentLib.Union.UnionSchInfo();
            usi.OrderNumber = info.OrderNumber;
            usi.OrderTime = info.OrderTime;
            //支付
            usi.TransType = PaymentLib.Union.Union_transType.Pay;
            // Tries the lookup as a payment first, then as a refund and finally as a cancel,
            // moving on only while the previous attempt reports NotFound. Up to three queries go
            // out, and the last result is returned even if it is still NotFound.
            CallBackInfo cbi = up.Union_Sch(usi);
            if (cbi.Type == SuccessType.NotFound)
            {
                //退款
                usi.TransType = PaymentLib.Union.Union_transType.Refund;
                cbi = up.Union_Sch(usi);
            }
            if (cbi.Type == SuccessType.NotFound)
            {
                //撤销
                usi.TransType = PaymentLib.Union.Union_transType.PayCancel;
                cbi = up.Union_Sch(usi);
            }
            return cbi;
        }

        /// <summary>
        /// 银联交易创建。
        /// </summary>
        /// <returns></returns>
        PaymentLib.Union.UnionPay InitUnionPay()
        {
            // BackPayURL takes RefoundUri and Sign serves as the security key; Version, Acqcode
            // and MerCode come from AppPram.
            PaymentLib.Union.UnionBaseInfo info = new PaymentLib.Union.UnionBaseInfo();
            info.Acqcode = GetDicKey(BaseInfo.AppPram, "Acqcode");
            info.Charset = BaseInfo.Charset;
            info.FrontPayURL = BaseInfo.FrontPayUri;
            info.BackPayURL = BaseInfo.RefoundUri;
            info.MerCode = GetDicKey(BaseInfo.AppPram, "MerCode");
            info.MerId = BaseInfo.MerId;
            info.Mername = BaseInfo.MerName;
            info.QueryURL = BaseInfo.SchUri;
            info.SecurityKey = BaseInfo.Sign;
            info.SignMethod = BaseInfo.SignMethod;
            info.Version = GetDicKey(BaseInfo.AppPram, "Version");
            return new PaymentLib.Union.UnionPay(info);
        }
        #endregion

        #region 网团扎
        /// <summary>
        /// 网团扎前台取值实现
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string WTZPay(PayInfo info)
        {
            // Consume request built like the 2015 one, but with the amount as Je in string form
            // and no timeout field.
            WTZPay.WTZPayInfo upi = new WTZPay.WTZPayInfo()
            {
                AccessType = "0",
                BizType = PaymentLib.WTZPay.WTZ_bizType.Consume,
                TxnTime = info.OrderTime,
                CurrencyCode = info.Currency,
                TxnAmt = info.Je.ToString(),
                TxnType = PaymentLib.WTZPay.WTZ_txnType.Consume,
                TxnSubType = "01",
                SignMethod = "01",
                ChannelType = PaymentLib.WTZPay.WTZ_ChannelType.Web,
                OrderId = info.OrderNumber,
                ReqReserved = info.Prev

            };

            WTZPay.WTZPays up = InitWTZPay();
            return up.WTZPay(upi);
        }

        /// <summary>
        /// 网团扎查询实现方法
        /// </summary>
        /// <returns></returns>
        CallBackInfo WTZSch(SchInfo info)
        {
            // The query names the order by OrderNumber and OrderTime with fixed query codes.
            WTZPay.WTZSchInfo usi = new WTZPay.WTZSchInfo()
            {
                AccessType = 0,
                BizType = PaymentLib.WTZPay.WTZ_bizType.Query,
                OrderId = info.OrderNumber,
                SignMethod = "01",
                TxnSubType = "00",
                TxnType = PaymentLib.WTZPay.WTZ_txnType.Query,
                TxnTime = info.OrderTime
            };

            WTZPay.WTZPays up = InitWTZPay();
            return up.WTZSch(usi);
        }
        /// <summary>
        /// 初始化网团扎支付接口
        /// </summary>
        /// <returns></returns>
        WTZPay.WTZPays InitWTZPay()
        {
            // Same certificate and URL mapping as InitUnionPayB2B.
            WTZPay.WTZBaseInfo info = new WTZPay.WTZBaseInfo();
            info.Version = GetDicKey(BaseInfo.AppPram, "Version");
            info.ValidateCertDir = GetDicKey(BaseInfo.AppPram, "ValidateCertDir");
            info.MiddleCert = GetDicKey(BaseInfo.AppPram, "MiddleCert");
            info.RootCert = GetDicKey(BaseInfo.AppPram, "RootCert");
            info.SingleQueryUrl = BaseInfo.SchUri;
            info.SignCertPwd = GetDicKey(BaseInfo.AppPram, "SignCertPwd");
            info.SignCertPath = GetDicKey(BaseInfo.AppPram, "SignCertPath");
            info.MerId = BaseInfo.MerId;
            info.FrontUrl = BaseInfo.FrontEndUrl;
            info.FrontTransUrl = BaseInfo.FrontPayUri;
            info.ChannelType = GetDicKey(BaseInfo.AppPram, "ChannelType");
            info.EncryptCert = GetDicKey(BaseInfo.AppPram, "EncryptCert");
            info.Encoding = BaseInfo.Charset;
            info.BackUrl = BaseInfo.BackEndUrl;
            info.BackTransUrl = BaseInfo.RefundBackEndUrl;
            return new PaymentLib.WTZPay.WTZPays(info);
        }
        #endregion

        #region 微信

        /// <summary>
        /// 微信交易创建。
        /// </summary>
        /// <returns></returns>
        PaymentLib.Wx.WxPay InitWxPay()
        {
            // Every WeChat helper builds its client here: MerId is the merchant id, Sign the app
            // key, and the pay, query, refund, close-order and refund-query URLs come from
            // BaseInfo; notifications go to FrontEndUrl.
            PaymentLib.Wx.WxBaseInfo info = new PaymentLib.Wx.WxBaseInfo();
            info.Appid = GetDicKey(BaseInfo.AppPram, "Appid");
            info.Mch_id = BaseInfo.MerId;
            info.Sub_Mch_id = GetDicKey(BaseInfo.AppPram, "SubMerId");
            info.Sub_Appid = GetDicKey(BaseInfo.AppPram, "SubAppid");
            info.Appkey = BaseInfo.Sign;
            info.Notify_url = this.BaseInfo.FrontEndUrl;
            info.Pay_url = BaseInfo.FrontPayUri;
            info.Sch_url = BaseInfo.SchUri;
            info.Refund_url = BaseInfo.RefoundUri;
            info.CloseOrder_url = BaseInfo.CloseOrderUri;
            info.SchRefund_url = BaseInfo.SchRefundUri;
            info.SignCertPwd = GetDicKey(BaseInfo.AppPram, "SignCertPwd");
            info.SignCertPath = GetDicKey(BaseInfo.AppPram, "SignCertPath");
            info.Trade_type = GetDicKey(BaseInfo.AppPram, "Trade_type");
            info.AppSecret = GetDicKey(BaseInfo.AppPram, "AppSecret");
            info.UsedType = GetDicKey(BaseInfo.AppPram, "UsedType");
            // UsedType defaults to "JS-SDK" when the AppPram lookup is null or empty.
            if (string.IsNullOrEmpty(info.UsedType))
            {
                info.UsedType = "JS-SDK";
            }
            return new PaymentLib.Wx.WxPay(info);
        }

        /// <summary>
        /// 微信主动查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo WxPay_sch(SchInfo info)
        {
            PaymentLib.Wx.WxPay up = InitWxPay();
            PaymentLib.Wx.WxSch_Info wsInfo = new PaymentLib.Wx.WxSch_Info();

            wsInfo.Out_trade_no = info.OrderNumber;
            // A nonce from AppPram is used when present; otherwise CommonUtil.CreateNoncestr
            // supplies a new one. Transaction_id is left empty, so the query is keyed on
            // Out_trade_no.
            wsInfo.Nonce_str = GetDicKey(info.AppPram, "Nonce_str");
            if (string.IsNullOrEmpty(wsInfo.Nonce_str))
            {
                wsInfo.Nonce_str = PaymentLib.Wx.CommonUtil.CreateNoncestr();
            }
            wsInfo.Transaction_id = "";
            return up.Wx_Sch(wsInfo);
        }

        /// <summary>
        /// 微信退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        CallBackInfo WxPay_refund(RefundInfo info)
        {
            PaymentLib.Wx.WxPay up = InitWxPay();
            PaymentLib.Wx.WxPay_RefundInfo wpri = new PaymentLib.Wx.WxPay_RefundInfo();

            // Out_refund_no is the new refund order number and Transaction_id the old order
            // number; Refund_fee is the raw Je, and the nonce is taken from AppPram as read, with
            // no generated fallback as in the query.
            wpri.Nonce_str = GetDicKey(info.AppPram, "Nonce_str");
            wpri.Device_info = GetDicKey(info.AppPram, "Device_info");
            wpri.Op_user_id = GetDicKey(info.AppPram, "Op_user_id");
            wpri.Out_refund_no = info.OrderNumber;
            wpri.Refund_fee = info.Je;
            // Total_fee is parsed from AppPram with Convert.ToInt32; a non-numeric value throws
            // FormatException, which Refund turns into an Error result.
            wpri.Total_fee = Convert.ToInt32(GetDicKey(info.AppPram, "Total_fee"));
            wpri.Transaction_id = info.OrderNumber_Old;
            wpri.Refund_Account = GetDicKey(info.AppPram, "refund_account");
            return up.Wx_Refund(wpri);
        }

        /// <summary>
        /// 微信申请二维码
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        CallBackInfo WxPay_Ewm(EwmInfo info)
        {
            PaymentLib.Wx.WxPay up = InitWxPay();
            PaymentLib.Wx.WxPay_EwmInfo wpei = new PaymentLib.Wx.WxPay_EwmInfo();


            // Every QR field, including amount, order number, client IP and the JS callback names,
            // is read by name from info.AppPram; Total_fee goes through Convert.ToInt32 as in
            // refunds.
            wpei.Body = GetDicKey(info.AppPram, "Body");
            wpei.Openid = GetDicKey(info.AppPram, "Openid");
            wpei.Sub_openid = GetDicKey(info.AppPram, "SubOpenid");
            wpei.Nonce_str = GetDicKey(info.AppPram, "Nonce_str");
            wpei.Out_trade_no = GetDicKey(info.AppPram, "Out_trade_no");
            wpei.Productid = GetDicKey(info.AppPram, "Productid");
            wpei.Spbill_create_ip = GetDicKey(info.AppPram, "Spbill_create_ip");
            wpei.Total_fee = Convert.ToInt32(GetDicKey(info.AppPram, "Total_fee"));
            wpei.Trade_type = GetDicKey(info.AppPram, "Trade_type");
            wpei.CancelJsFunc = GetDicKey(info.AppPram, "CancelJsFunc");
            wpei.SuccessJsFunc = GetDicKey(info.AppPram, "SuccessJsFunc");
            wpei.FailJsFunc = GetDicKey(info.AppPram, "FailJsFunc");
            wpei.CompleteJsFunc = GetDicKey(info.AppPram, "CompleteJsFunc");
            wpei.Access_token = GetDicKey(info.AppPram, "Access_token");
            wpei.Jsapi_ticket = GetDicKey(info.AppPram, "Jsapi_ticket");
            wpei.Store_id = GetDicKey(info.AppPram, "Store_id");
            wpei.Store_name = GetDicKey(info.AppPram, "Store_name");
            return up.Wx_GetEwm(wpei);
        }

        /// <summary>
        /// 关闭订单支付
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        CallBackInfo WxPay_CloseOrder(CloseOrderInfo info)
        {

            PaymentLib.Wx.WxPay_CloseOrderInfo wco = new PaymentLib.Wx.WxPay_CloseOrderInfo();
            // Closing names the order by OrderNumber with the nonce from AppPram.
            wco.Nonce_str = GetDicKey(info.AppPram, "Nonce_str");
            wco.Out_trade_no = info.OrderNumber;
            PaymentLib.Wx.WxPay up = InitWxPay();
            return up.Wx_CloseOrder(wco);
        }

        /// <summary>
        /// 微信查询退款
        /// </summary>
        /// <returns></returns>
        CallBackInfo WxPay_schRefund(SchRefundInfo info)
        {

            PaymentLib.Wx.WxSchRefund_Info wri = new PaymentLib.Wx.WxSchRefund_Info();

            // Refund queries are keyed on OrderNumber, with Transaction_id left empty and the
            // nonce from AppPram.
            wri.Nonce_str = GetDicKey(info.AppPram, "Nonce_str");
            wri.Out_trade_no = info.OrderNumber;
            wri.Transaction_id = "";
            PaymentLib.Wx.WxPay up = InitWxPay();
            return up.Wc_SchRefund(wri);
        }

        /// <summary>
        /// 微信通知确认
        /// </summary>
        void WxPay_NogifyBankProcessResult(bool successFlag, string rMsg)
        {
            // Builds a client only to send the acknowledgement; NotifyBankProcessResult routes
            // WxPay here.
            PaymentLib.Wx.WxPay wp = InitWxPay();
            wp.NotifyWxProcessResult(successFlag, rMsg);
        }

        #endregion

        #region 支付宝扫码付


        /// <summary>
        /// 支付宝的出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string MAli_pay(PayInfo info)
        {
            // Payment goes through the MAli client, whose setup also writes the static MAli.Config
            // partner and key.
            MAli.MALiPay ap = InitMAliPay();

            MAli.MAliPayInfo payInfo = new MAli.MAliPayInfo();
            payInfo.Out_trade_no = info.OrderNumber;
            // Req_id is the order time in yyyyMMddHHmmss form, so two payments with the same order
            // time share one request id.
            payInfo.Req_id = info.OrderTime.ToString("yyyyMMddHHmmss");
            payInfo.Subject = info.SpName;
            // Total_fee is Je divided by 100 turned into a string with default decimal formatting,
            // unlike the fixed F2 format used in the 2.0 and BestPay paths.
            payInfo.Total_fee = (info.Je / 100.00m).ToString();
            payInfo.It_b_pay = info.TimeOut;
            return ap.MAli_Pay(payInfo);
        }

        /// <summary>
        /// 支付宝查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        CallBackInfo MAli_sch(SchInfo info)
        {
            // The scan-pay query goes through the classic Ali client built by InitAliPay, not the
            // MAli client, so it relies on the classic settings such as SchUri, Pay_Service and
            // the signing values.
            Ali.ALiPay ap = InitAliPay();

            Ali.AliSchInfo asi = new Ali.AliSchInfo();
            asi.Out_trade_no = info.OrderNumber;
            asi.Trade_no = "";
            return ap.Ali_Sch(asi);
        }

        /// <summary>
        /// 支付宝移动支付交易创建。
        /// </summary>
        /// <returns></returns>
        MAli.MALiPay InitMAliPay()
        {
            // Call_back_url takes BackEndUrl and Notify_url takes FrontEndUrl. Partner and key are
            // written to the static MAli.Config, shared by every PayLib instance in the process,
            // so the values from the most recent InitMAliPay call are the ones in force.
            MAli.MAliBaseInfo info = new MAli.MAliBaseInfo();
            info.Call_back_url = BaseInfo.BackEndUrl;
            info.Notify_url = BaseInfo.FrontEndUrl;
            info.Seller_email = GetDicKey(BaseInfo.AppPram, "Seller_email");
            info.GATEWAY_NEW = BaseInfo.FrontPayUri;
            info.Merchant_url = GetDicKey(BaseInfo.AppPram, "Merchant_url");
            info.AliPayRequestType = GetDicKey(BaseInfo.AppPram, "AliPayRequestType");
            MAli.Config.Partner = BaseInfo.MerId;
            MAli.Config.Key = BaseInfo.Sign;
            return new MAli.MALiPay(info);
        }

        #endregion

        #region 工行

        string ICBC_pay(PayInfo info)
        {
            // Assembles the ICBC request from four parts: the message form, the delivery flag, the
            // order header and a single sub-order. Many fields take a default given as the third
            // GetDicKey argument when the key is absent.
            PaymentLib.ICBC.ICBCPayInfo payInfo = new PaymentLib.ICBC.ICBCPayInfo();
            PaymentLib.ICBC.ICBCPay icbc_pay = InitICBCPay();

            //订单表单信息
            PaymentLib.ICBC.message msg = new PaymentLib.ICBC.message();
            msg.CreditType = GetDicKey(info.AppPram, "CreditType", "2");
            msg.GoodsAddress = GetDicKey(info.AppPram, "GoodsAddress");
            msg.GoodsType = GetDicKey(info.AppPram, "GoodsType", "1");
            msg.MerCustomID = GetDicKey(info.AppPram, "MerCustomID");
            msg.MerCustomIp = "";//不填
            msg.MerCustomPhone = GetDicKey(info.AppPram, "MerCustomPhone");
            // MerReference comes from BaseInfo.AppPram, while most neighbouring fields come from
            // the order's own AppPram.
            msg.MerReference = GetDicKey(BaseInfo.AppPram, "MerReference");
            msg.MerHint = GetDicKey(info.AppPram, "MerHint");
            msg.MerOrderRemark = GetDicKey(info.AppPram, "MerOrderRemark");
            // MerURL, the merchant's result URL, is BackEndUrl.
            msg.MerURL = this.BaseInfo.BackEndUrl;
            msg.MerVAR = GetDicKey(info.AppPram, "MerVAR");
            msg.NotifyType = GetDicKey(info.AppPram, "NotifyType", "HS");
            msg.Remark1 = GetDicKey(info.AppPram, "Remark1");
            msg.Remark2 = GetDicKey(info.AppPram, "Remark2");
            msg.ResultType = GetDicKey(info.AppPram, "ResultType", "0");
            payInfo.Message = msg;

            //配送信息
            PaymentLib.ICBC.custom cus = new PaymentLib.ICBC.custom();
            cus.VerifyJoinFlag = GetDicKey(info.AppPram, "VerifyJoinFlag", "0");

            payInfo.Custom = cus;

            //订单
            PaymentLib.ICBC.orderInfo order = new PaymentLib.ICBC.orderInfo();
            order.MerID = BaseInfo.MerId;
            // The order date is OrderTime in yyyyMMddHHmmss form.
            order.OrderDate = info.OrderTime.ToString("yyyyMMddHHmmss");
            payInfo.OrderInfo = order;

            //订单详情
            PaymentLib.ICBC.subOrderInfo suborder = new PaymentLib.ICBC.subOrderInfo();
            // Amount is the raw Je.
            suborder.Amount = info.Je;
            suborder.CarriageAmt = GetDicKey(info.AppPram, "CarriageAmt", "0");
            suborder.GoodsID = GetDicKey(info.AppPram, "GoodsID");
            // Empty names become the fixed product word; names of 27 characters or more keep 26
            // characters plus three dots, so a 30-character name is sent as 29 characters.
            suborder.GoodsName = string.IsNullOrEmpty(info.SpName) ? "商品" : info.SpName;
            if (suborder.GoodsName.Length >= 27)
            {
                suborder.GoodsName = suborder.GoodsName.Substring(0, 26) + "...";
            }
            suborder.GoodsNum = GetDicKey(info.AppPram, "GoodsNum");
            suborder.InstallmentTimes = GetDicKey(info.AppPram, "InstallmentTimes", "1");
            suborder.MerAcct = GetDicKey(BaseInfo.AppPram, "MerAcct");
            // Order ids shorter than 12 characters are zero-padded to 12, so "4567" becomes
            // "000000004567". ICBC_sch and ICBC_refund apply the same rule, so later calls name
            // the same order.
            suborder.Orderid = info.OrderNumber.Length >= 12 ? info.OrderNumber : info.OrderNumber.PadLeft(12, '0');
            payInfo.SubOrderInfo = suborder;

            return icbc_pay.ICBC_Pay(payInfo);
        }

        CallBackInfo ICBC_sch(SchInfo info)
        {
            PaymentLib.ICBC.ICBCPay icbc_pay = InitICBCPay();
            // Each query gets a new PackageID from GetRandom(35, true); the serial number is
            // info.Qid and the date is the order time.
            PaymentLib.ICBC.ICBCSchInfo schInfo = new PaymentLib.ICBC.ICBCSchInfo()
             {
                 QryOrderNum = info.OrderNumber.Length >= 12 ? info.OrderNumber : info.OrderNumber.PadLeft(12, '0'),
                 QrySerialNo = info.Qid,
                 TranData = info.OrderTime,
                 PackageID = GetRandom(35, true),
             };

            return icbc_pay.ICBC_Sch(schInfo);
        }
        /// <summary>
        /// 工商退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        CallBackInfo ICBC_refund(RefundInfo info)
        {
            PaymentLib.ICBC.ICBCPay icbc_pay = InitICBCPay();
            PaymentLib.ICBC.ICBCRefundInfo icbcRefundInfo = new PaymentLib.ICBC.ICBCRefundInfo();
            // Refunds name the original order, padded the same way as at payment; PayDate is the
            // original order date as yyyyMMdd and PayAmt is the raw Je.
            icbcRefundInfo.OrderNum = info.OrderNumber_Old.Length >= 12 ? info.OrderNumber_Old : info.OrderNumber_Old.PadLeft(12, '0');
            icbcRefundInfo.PackageID = GetRandom(35, true);
            icbcRefundInfo.PayAmt = info.Je;
            icbcRefundInfo.SignTime = DateTime.Now.AddDays(23);
            icbcRefundInfo.TranDate = DateTime.Now.AddDays(23);
            icbcRefundInfo.PayDate = info.OrderTime.ToString("yyyyMMdd");
            return icbc_pay.ICBC_Refund(icbcRefundInfo);
        }
        PaymentLib.ICBC.ICBCPay InitICBCPay()
        {
            // Key, certificate and signing-service settings come from AppPram; ShopCode is MerId
            // and ShopAcct is the MerAcct value also used in ICBC_pay's sub-order.
            PaymentLib.ICBC.ICBCBaseInfo info = new PaymentLib.ICBC.ICBCBaseInfo();

            info.PayUri = BaseInfo.FrontPayUri;
            info.KeyFN = GetDicKey(BaseInfo.AppPram, "KeyFN");
            info.CertFNM = GetDicKey(BaseInfo.AppPram, "CertFNM");
            info.CertFN = GetDicKey(BaseInfo.AppPram, "CertFN");
            info.Key = GetDicKey(BaseInfo.AppPram, "Key");
            info.NCuri = GetDicKey(BaseInfo.AppPram, "NCuri");
            info.Id = GetDicKey(BaseInfo.AppPram, "ID");
            info.Cis = GetDicKey(BaseInfo.AppPram, "Cis");
            info.Bankcode = GetDicKey(BaseInfo.AppPram, "Bankcode");
            info.ShopAcct = GetDicKey(BaseInfo.AppPram, "MerAcct");
            info.ShopCode = BaseInfo.MerId;
            info.SignUri = GetDicKey(BaseInfo.AppPram, "SignUri");
            return new PaymentLib.ICBC.ICBCPay(info);
        }
        #endregion

        #region 网上支付(2.2.0版)

        PaymentLib.Ten.TenPay InitTenPay()
        {
            // The bargainor id is MerId, Sign is the key, and the key index is fixed at -1.
            PaymentLib.Ten.TenBaseInfo info = new PaymentLib.Ten.TenBaseInfo();
            info.Bargainor_id = BaseInfo.MerId;
            info.Key = BaseInfo.Sign;
            info.GateUri = BaseInfo.FrontPayUri;
            info.GateSchUri = BaseInfo.SchUri;
            info.GateRefundUri = BaseInfo.RefoundUri;
            info.Sign_key_index = -1;
            return new PaymentLib.Ten.TenPay(info);
        }


        /// <summary>
        /// 财付通出款
        /// </summary>
        /// <returns></returns>
        string Ten_pay(PayInfo info)
        {
            PaymentLib.Ten.TenPay tenPay = InitTenPay();

            // Transaction_id joins MerId, today's date as yyyyMMdd and the order number
            // zero-padded to 10 characters; an order number "42" contributes "0000000042". The
            // date comes from the clock at call time, and Date is the current time too, not
            // OrderTime.
            PaymentLib.Ten.TenPayInfo payInfo = new PaymentLib.Ten.TenPayInfo()
            {
                Total_fee = info.Je,
                Sp_billno = info.OrderNumber,
                Fee_type = "1",
                Date = DateTime.Now,
                Attach = info.Prev,
                Return_url = BaseInfo.BackEndUrl,
                Cs = BaseInfo.Charset,
                Bank_type = "0",
                Transaction_id = BaseInfo.MerId + DateTime.Now.ToString("yyyyMMdd") + info.OrderNumber.PadLeft(10, '0'),
                Desc = info.SpName,
            };

            return tenPay.Ten_PayFront(payInfo);
        }

        /// <summary>
        /// 财付通查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo TenPay_sch(SchInfo info)
        {
            PaymentLib.Ten.TenPay tenPay = InitTenPay();

            // The query rebuilds Transaction_id the same way but from OrderTime's date, so it
            // matches the id sent at payment only when OrderTime falls on the day the payment call
            // ran.
            PaymentLib.Ten.TenSchInfo schInfo = new PaymentLib.Ten.TenSchInfo()
            {
                Sp_billno = info.OrderNumber,
                Date = info.OrderTime,
                Transaction_id = BaseInfo.MerId + info.OrderTime.ToString("yyyyMMdd") + info.OrderNumber.PadLeft(10, '0'),
                Charset = BaseInfo.Charset,
                Attach = info.Prev,
            };

            return tenPay.Ten_Sch(schInfo);
        }
        #endregion

        #region 财付通(H5)
        PaymentLib.MTen.MTenPay InitMTenPay()
        {
            PaymentLib.MTen.MTenPayBaseInfo info = new PaymentLib.MTen.MTenPayBaseInfo();
            // Most MTen settings are fixed literals; MerId, Sign and the URLs come from BaseInfo,
            // and FrontPayUriInit is read with the AppPram indexer rather than GetDicKey.
            info.ver = "2.0";
            info.bargainor_id = this.BaseInfo.MerId;
            info.charset = "1";
            info.notify_url = this.BaseInfo.BackEndUrl;
            info.callback_url = this.BaseInfo.FrontEndUrl;
            info.bank_type = "0";
            info.fee_type = "1";
            info.key = this.BaseInfo.Sign;
            info.SchUri = BaseInfo.SchUri;
            info.FrontPayUriInit = BaseInfo.AppPram["FrontPayUriInit"];
            info.FrontPayUri = this.BaseInfo.FrontPayUri;
            return new PaymentLib.MTen.MTenPay(info);
        }
        /// <summary>
        /// 财付通(H5)出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string MTen_pay(PayInfo info)
        {
            PaymentLib.MTen.MTenPay mTenPay = InitMTenPay();

            // Priv carries the product name, not info.Prev as in the CMB and CCB helpers.
            PaymentLib.MTen.MTenPayInfo payInfo = new PaymentLib.MTen.MTenPayInfo()
            {
                Currtype = info.Currency,
                Je = info.Je,
                Orderid = info.OrderNumber,
                TransTime = info.OrderTime,
                Priv = info.SpName

            };

            return mTenPay.Pay(payInfo);
        }
        /// <summary>
        /// 财付通(H5)查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo MTenPay_sch(SchInfo info)
        {
            PaymentLib.MTen.MTenPay mTenPay = InitMTenPay();

            // A null Prev is replaced by an empty string, and Qid is sent as transid.
            PaymentLib.MTen.MTenPaySchInfo schInfo = new PaymentLib.MTen.MTenPaySchInfo()
            {
                OrderID = info.OrderNumber,
                Resv = info.Prev == null ? "" : info.Prev,
                TransDate = info.OrderTime,
                transid = info.Qid,
            };
            return mTenPay.MTen_Sch(schInfo);
        }
        #endregion

        #region 招商银行
        PaymentLib.CMB.CMBPay InitCMBPay()
        {
            // The CMB client takes MerId and MerName as corporate id and name, and its return URL
            // is BackEndUrl.
            PaymentLib.CMB.CMBBaseInfo info = new PaymentLib.CMB.CMBBaseInfo()
            {
                corpID = this.BaseInfo.MerId,
                corpName = this.BaseInfo.MerName,
                retUrl = this.BaseInfo.BackEndUrl,
                URL = this.BaseInfo.FrontPayUri,
                RefoundUri = this.BaseInfo.RefoundUri,
                SchUri = this.BaseInfo.SchUri

            };
            return new PaymentLib.CMB.CMBPay(info);
        }
        /// <summary>
        /// 招商银行出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string CMB_pay(PayInfo info)
        {
            PaymentLib.CMB.CMBPay cp = InitCMBPay();

            // Order data is passed through unchanged, including the raw Je and Prev.
            CMB.CMBPayInfo cpi = new CMB.CMBPayInfo()
            {
                Currtype = info.Currency,
                Je = info.Je,
                Orderid = info.OrderNumber,
                TransTime = info.OrderTime,
                Priv = info.Prev
            };

            return cp.Pay(cpi);
        }
        /// <summary>
        /// 招商银行查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo CMBPay_sch(SchInfo info)
        {
            PaymentLib.CMB.CMBPay cp = InitCMBPay();

            CMB.CMBPaySchInfo cpsi = new CMB.CMBPaySchInfo()
            {
                OrderID = info.OrderNumber,
                Resv = info.Prev,
                TransDate = info.OrderTime
            };

            return cp.CMBPay_Sch(cpsi);
        }


        #endregion

        #region 银商

        PaymentLib.MChinaUms.MChinaUmsPay InitMChinaUmsPay()
        {
            // Key paths come from the AppPram values PrivateKeyUrl and PublicKeyUrl, with null
            // turned into an empty string; an empty or missing path fails File.Exists and throws,
            // which the calling entry point turns into its error result.
            string privateKeyStr = GetDicKey(BaseInfo.AppPram, "PrivateKeyUrl");
            string publicKeyStr = GetDicKey(BaseInfo.AppPram, "PublicKeyUrl");
            string privateKeyUrl = privateKeyStr == null ? string.Empty : privateKeyStr;
            string publicKeyUrl = publicKeyStr == null ? string.Empty : publicKeyStr;

            string filePath = privateKeyUrl;
            if (!System.IO.File.Exists(filePath)) throw new Exception("未能找到银联支付对应【private_key.pem】商户私钥文件。");
            // Both key files are read in full on every call before the client is built, so a
            // changed key file is picked up by the next request.
            string privateKey = MChinaUms.Common.ReadFile(filePath);
            filePath = publicKeyUrl;
            if (!System.IO.File.Exists(filePath)) throw new Exception("未能找到银联支付对应【public_key.pem】银商公钥文件。");
            string publicKey = MChinaUms.Common.ReadFile(filePath);
            PaymentLib.MChinaUms.MChinaUmsBaseInfo info = new MChinaUms.MChinaUmsBaseInfo()
            {
                MerId = BaseInfo.MerId,
                MerTermId = GetDicKey(BaseInfo.AppPram, "MerTermId"),
                NotifyUrl = BaseInfo.BackEndUrl,
                FrontEndUrl = BaseInfo.FrontEndUrl,
                URL = BaseInfo.FrontPayUri,
                TransCode = GetDicKey(BaseInfo.AppPram, "TransCode"),
                TransType = GetDicKey(BaseInfo.AppPram, "TransType"),
                SchUri = BaseInfo.SchUri,
                EffectiveTime = GetDicKey(BaseInfo.AppPram, "EffectiveTime"),
                PrivateKey = privateKey,
                PublicKey = publicKey
            };
            return new PaymentLib.MChinaUms.MChinaUmsPay(info);
        }
        /// <summary>
        /// 银商的出款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        string MChinaUms_pay(PayInfo info)
        {
            MChinaUms.MChinaUmsPay ap = InitMChinaUmsPay();

            // Priv carries SpName. Pay afterwards pulls the tranId value out of the returned
            // string to report it through its out parameter.
            MChinaUms.MChinaUmsPayInfo payInfo = new MChinaUms.MChinaUmsPayInfo()
            {
                Currtype = info.Currency,
                Je = info.Je,
                Orderid = info.OrderNumber,
                TransTime = info.OrderTime,
                Priv = info.SpName,

            };
            return ap.Pay(payInfo);
        }

        /// <summary>
        /// 银商支付查询
        /// </summary>
        /// <returns></returns>
        CallBackInfo MChinaUmsPay_sch(SchInfo info)
        {
            PaymentLib.MChinaUms.MChinaUmsPay umsPay = InitMChinaUmsPay();

            // A null Prev becomes an empty string and Qid is sent as transid, as in the MTen
            // query.
            PaymentLib.MChinaUms.MChinaUmsPaySchInfo schInfo = new PaymentLib.MChinaUms.MChinaUmsPaySchInfo()
            {
                OrderID = info.OrderNumber,
                Resv = info.Prev == null ? "" : info.Prev,
                TransDate = info.OrderTime,
                transid = info.Qid,
            };
            return umsPay.MChinaUms_Sch(schInfo);
        }

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="info"></param>
        public PayLib(PayBaseInfo info)
        {
            // Construction never throws: a failure is logged and swallowed. With null input
            // BaseInfo stays unset, and later entry points fail inside their own try blocks.
            try
            {
                log.Debug("初始化银行信息", info);
                if (info != null)
                {
                    this.BaseInfo = info;
                    // BaseEncoding is taken from the configuration together with BaseInfo.
                    BaseEncoding = info.Encoding;
                }
            }
            catch (Exception err)
            {
                log.Error("初始化银行信息", err);
            }
        }

        public string Pay(PayInfo info)
        {
            // The order number seeds zfdbh only to satisfy the out parameter; the value reported
            // by the two-argument overload is discarded.
            string zfdbh = info.OrderNumber;
            return Pay(info, out zfdbh);
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Pay(PayInfo info, out string zfdbh)
        {
            //输出zfdbh的值
            zfdbh = info.OrderNumber;
            //添加对商品名称输入进行处理函数
            info.SpName = FixString(info.SpName);
            // zfdbh and SpName are set before the try block, so a null info throws to the caller
            // rather than becoming an error string. FixString's result is written back into
            // info.SpName, which the helpers then read and may shorten further.
            try
            {
                log.Info("支付", info);
                // Dispatch is on the configured BankType; types with no payment case, such as
                // WxPay or CScanbB, fall to default and return E1001.
                switch (this.BaseInfo.BankType)
                {
                    case BankType.UnionPay:
                        //银联
                        return Union_pay(info);
                    case BankType.UnionPay2015:
                        //银联2015
                        return Union_Pay2015(info);
                    case BankType.UnionPayB2B:
                        //银联B2B
                        return Union_PayB2B(info);
                    case BankType.WTZPay:
                        return WTZPay(info);
                    case BankType.AliPay:
                        return Ali_pay(info);
                    case BankType.AliPay2:
                        return Ali_pay2(info);
                    case BankType.ICBCPay:
                        return ICBC_pay(info);
                    case BankType.ChinaPay:
                        return ChinaPay(info);
                    case BankType.ChinaPay2016:
                        return ChinaPay2016(info);
                    case BankType.MAliPay:
                        return MAli_pay(info);
                    case BankType.CCBPay:
                        return CCB_pay(info);
                    case BankType.TenPay:
                        return Ten_pay(info);
                    case BankType.CMBPay:
                        return CMB_pay(info);
                    case BankType.MChinaUms:
                        // For MChinaUms the out value is replaced with the tranId taken from the
                        // provider's response string; every other type reports the original
                        // OrderNumber.
                        string ret = MChinaUms_pay(info);
                        zfdbh = GetTransIdValue(ret, "tranId");
                        return ret;
                    case BankType.MTenPay:
                        //财付通(H5)
                        return MTen_pay(info);
                    case BankType.MCCBPay:
                        //建行B2C(CCB_json)
                        return CCB2Pay(info);
                    case BankType.BestPay:
                        //翼支付
                        return BestPay_Pay(info);
                    default:
                        return ErrorMsg.E1001();
                }
            }
            catch (Exception err)
            {
                // Any exception from a helper, such as a missing key file or a parse failure,
                // becomes an E1002 string instead of propagating.
                log.Error("支付", err);
                return ErrorMsg.E1002("支付", err);
            }
        }
        /// <summary>
        /// 退款2.0
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Refund(RefundInfo info)
        {
            try
            {
                log.Info("退款", info);
                switch (this.BaseInfo.BankType)
                {
                    case BankType.UnionPay:
                        // Each provider result is stamped with the matching BankType before it is
                        // returned.
                        CallBackInfo cbi = Union_refund(info);
                        cbi.BankType = BankType.UnionPay;
                        
                        return cbi;
                    case BankType.UnionPay2015:
                        //银联
                        CallBackInfo cb2n = Union_Refound2015(info);
                        cb2n.BankType = BankType.UnionPay2015;
                        return cb2n;
                    case BankType.UnionPayB2B:
                        CallBackInfo cbB2B = Union_RefoundB2B(info);
                        cbB2B.BankType = BankType.UnionPayB2B;
                        return cbB2B;
                    case BankType.AliPay:
                        // The classic Ali refund returns a string, so the result is wrapped as
                        // Success with that string as Msg; no provider-side success check happens
                        // here.
                        CallBackInfo cbi_ali = new CallBackInfo();
                        cbi_ali.BankType = BankType.AliPay;
                        cbi_ali.Type = SuccessType.Success;
                        cbi_ali.Msg = Ali_refund(info);
                        return cbi_ali;
                    case BankType.MAliPay:
                        // MAliPay refunds also go through Ali_refund, and the result is stamped
                        // AliPay.
                        CallBackInfo cbi_mali = new CallBackInfo();
                        cbi_mali.BankType = BankType.AliPay;
                        cbi_mali.Type = SuccessType.Success;
                        cbi_mali.Msg = this.Ali_refund(info);
                        return cbi_mali;
                    case BankType.AliPay2:
                        //支付宝2.0
                        CallBackInfo cb_aly2 = Ali_refund2(info);
                        cb_aly2.BankType = BankType.AliPay2;
                        return cb_aly2;
                    case BankType.ICBCPay:
                        CallBackInfo refoundcb = ICBC_refund(info);
                        refoundcb.BankType = BankType.ICBCPay;
                        return refoundcb;
                    case BankType.ChinaPay:
                        CallBackInfo refoundCx = China_refound(info);
                        refoundCx.BankType = BankType.ChinaPay;
                        
                        return refoundCx;
                    case BankType.WxPay:
                        CallBackInfo refund_wx = WxPay_refund(info);
                        refund_wx.BankType = BankType.WxPay;
                        return refund_wx;             
                    default:
                        // Types without a refund case, such as BestPay, TenPay or MChinaUms, get
                        // an Error result with E1001.
                        CallBackInfo cbiE = new CallBackInfo();
                        cbiE.Type = SuccessType.Error;
                        cbiE.Msg = ErrorMsg.E1001();
                        return cbiE;
                }
            }
            catch (Exception err)
            {
                // The failing request is logged with the error, and an Error result with E1002 is
                // returned.
                log.Error("退款", err, info);
                CallBackInfo cbiE = new CallBackInfo();
                cbiE.Type = SuccessType.Error;
                cbiE.Msg = ErrorMsg.E1002("退款", err);
                return cbiE;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo Sch(SchInfo info)
        {
            try
            {
                log.Info("查询", info);
                // cbi starts as an empty result so the default branch can fill it; every named
                // branch replaces it with the helper's result and stamps the BankType.
                CallBackInfo cbi = new CallBackInfo();
                switch (this.BaseInfo.BankType)
                {
                    case BankType.UnionPay:
                        cbi = Union_sch(info);
                        cbi.BankType = BankType.UnionPay;
                        break;
                    case BankType.UnionPay2015:
                        cbi = Union_sch2015(info);
                        cbi.BankType = BankType.UnionPay2015;
                        break;
                    case BankType.UnionPayB2B:
                        cbi = Union_SchB2B(info);
                        cbi.BankType = BankType.UnionPayB2B;
                        break;
                    case BankType.WTZPay:
                        cbi = WTZSch(info);
                        cbi.BankType = BankType.WTZPay;
                        break;
                    case BankType.CScanbB:
                        cbi = SchQR(info);
                        cbi.BankType = BankType.CScanbB;
                        break;
                    case BankType.CMBPay:
                        cbi = CMBPay_sch(info);
                        cbi.BankType = BankType.CMBPay;
                        break;
                    case BankType.AliPay:
                        cbi = Ali_sch(info);
                        cbi.BankType = BankType.AliPay;
                        break;
                    case BankType.AliPay2:
                        //支付宝2.0
                        cbi =  Ali2_sch(info);
                        cbi.BankType = BankType.AliPay2;
                        break;
                    case BankType.MAliPay:
                        cbi = MAli_sch(info);
                        cbi.BankType = BankType.MAliPay;
                        break;
                    case BankType.ICBCPay:
                        cbi = ICBC_sch(info);
                        cbi.BankType = BankType.ICBCPay;
                        break;
                    case BankType.ChinaPay:
                        cbi = ChinaPay_sch(info);
                        cbi.BankType = BankType.ChinaPay;
                        break;
                    case BankType.ChinaPay2016:
                        cbi = ChinaPay2016_sch(info);
                        cbi.BankType = BankType.ChinaPay2016;
                        break;
                    case BankType.CCBPay:
                        cbi = CCBPay_sch(info);
                        cbi.BankType = BankType.CCBPay;
                        break;
                    case BankType.TenPay:
                        cbi = TenPay_sch(info);
                        cbi.BankType = BankType.TenPay;
                        break;
                    case BankType.WxPay:
                        cbi = WxPay_sch(info);
                        cbi.BankType = BankType.WxPay;
                        break;
                    case BankType.MChinaUms:
                        cbi = MChinaUmsPay_sch(info);
                        cbi.BankType = BankType.MChinaUms;
                        break;
                    case BankType.MTenPay:
                        //财付通(H5)
                        cbi = MTenPay_sch(info);
                        cbi.BankType = BankType.MTenPay;
                        break;
                    case BankType.MCCBPay:
                        //建行支付2.0
                        cbi = CCB2PaySrch(info);
                        cbi.BankType = BankType.MCCBPay;
                        break;
                    case BankType.BestPay://翼支付
                        cbi = BestPay_sch(info);
                        cbi.BankType = BankType.BestPay;
                        break;
                    default:
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = ErrorMsg.E1001();
                        break;
                }
                // Only successful dispatches reach this log call; the catch below logs failures
                // separately.
                log.Info("银行查询返回", cbi);
                return cbi;
            }
            catch (Exception err)
            {
                // Any exception, including a null BaseInfo, becomes an Error result with E1002.
                log.Error("查询", err);
                CallBackInfo cbi = new CallBackInfo();
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1002("查询", err);
                return cbi;
            }

        }


        /// <summary>
        /// 取得银行通知过来的内容
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public CallBackInfo GetPost(HttpContext context, BankType banktype)
        {
            CallBackInfo cbi = new CallBackInfo();
            try
            {
                // Dispatch uses the configured BaseInfo.BankType, not the banktype argument, which
                // only labels the result afterwards.
                switch (this.BaseInfo.BankType)
                {
                    case BankType.UnionPay:
                        //银联
                        PaymentLib.Union.UnionPay up = InitUnionPay();
                        cbi = up.Union_GetPost(context);
                        break;
                    case BankType.UnionPay2015:
                        //银联 2015
                        PaymentLib.Union2015.UnionPay2015 up1 = InitUnionPay2015();
                        cbi = up1.UnionPay2015_GetPost(context);
                        break;
                    case BankType.UnionPayB2B:
                        //B2B银联 
                        PaymentLib.UnionPayB2B.UnionB2BPay upp = InitUnionPayB2B();
                        cbi = upp.UnionPay_GetPost(context);
                        break;
                    case BankType.WTZPay:
                        PaymentLib.WTZPay.WTZPays wtz = InitWTZPay();
                        cbi = wtz.WTZPay_GetPost(context);
                        break;
                    case BankType.AliPay:
                        PaymentLib.Ali.ALiPay ali = InitAliPay();
                        cbi = ali.Ali_GetPost(context);
                        break;
                    case BankType.AliPay2:
                        //支付宝2.0
                        PaymentLib.ALiPay2.ALiPay2 ali2 = InitAliPay2();
                        cbi = ali2.Ali2_GetPost(context);
                        break;
                    case BankType.ICBCPay:
                        PaymentLib.ICBC.ICBCPay icbc = InitICBCPay();
                        cbi = icbc.ICBC_GetPost(context);
                        break;
                    case BankType.ChinaPay:
                        PaymentLib.China.ChinaPay china = InitChinaPay();
                        cbi = china.ChinaPay_GetPost(context);
                        break;
                    case BankType.ChinaPay2016:
                        //ChinaPay2016
                        PaymentLib.ChinaPay2016.ChinaPay chinaP2016 = InitChinaPay2016();
                        cbi = chinaP2016.ChinaPay2016_GetPost(context);
                        break;
                    case BankType.MAliPay:
                        PaymentLib.MAli.MALiPay mali = InitMAliPay();
                        cbi = mali.MAli_GetPost(context);
                        break;
                    case BankType.CCBPay:
                        PaymentLib.CCB.CCBPay ccb = InitCCBPay();
                        cbi = ccb.CCB_GetPost(context);
                        break;
                    case BankType.MCCBPay:
                        //建行支付2.0
                        PaymentLib.MCCB.MCCBPay mccbp = InitMCCBPay();
                        cbi =
                            mccbp.CCB2_PayResult(context);
                        break;
                    case BankType.TenPay:
                        PaymentLib.Ten.TenPay ten = InitTenPay();
                        cbi = ten.Ten_GetPost(context);
                        break;
                    case BankType.MChinaUms:
                        PaymentLib.MChinaUms.MChinaUmsPay ums = InitMChinaUmsPay();
                        cbi = ums.MChinaUms_GetPost(context);
                        break;
                    case BankType.MTenPay:
                        //财付通（H5）
                        PaymentLib.MTen.MTenPay mten = InitMTenPay();
                        cbi = mten.MTenPay_GetPost(context);
                        break;
                    case BankType.BestPay:
                        //翼支付
                        PaymentLib.BestPay.BestPay bestPay = InitBestPay();
                        cbi = bestPay.BestPay_GetPost(context);
                        break;
                    default:
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = ErrorMsg.E1001();
                        break;
                }
                // Overwrites any BankType the parser set with the caller's banktype, on the
                // default branch as well.
                cbi.BankType = banktype;
                log.Info("解析报文", cbi);
            }
            catch (Exception err)
            {
                // Unlike the other entry points, the exception message itself becomes Msg rather
                // than an E1002 text; Type and Msg are written onto the result created at the top.
                cbi.Type = SuccessType.Error;
                cbi.Msg = err.Message;
                log.Error("解析报文", err);
            }
            return cbi;
        }

        /// <summary>
        /// Stream variant used only for WxPay notifications, which are parsed from the raw request
        /// body; any other configured type yields E1001.
        /// </summary>
        public CallBackInfo GetPost(System.IO.Stream stream, BankType banktype)
        {
            CallBackInfo cbi = new CallBackInfo();
            try
            {
                switch (this.BaseInfo.BankType)
                {
                    case BankType.WxPay: //微信扫码处理
                        PaymentLib.Wx.WxPay up = InitWxPay();
                        cbi = up.Wx_GetPost(stream);
                        break;
                    default:
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = ErrorMsg.E1001();
                        break;
                }
                cbi.BankType = banktype;
                log.Info("解析报文", cbi);
            }
            catch (Exception err)
            {
                cbi.Type = SuccessType.Error;
                cbi.Msg = err.Message;
                log.Error("解析报文", err);
            }
            return cbi;
        }

        #region 微信扫码（支付宝扫码）
        /// <summary>
        /// 生成二维码
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo GetEwm(EwmInfo info)
        {
            try
            {
                log.Info("二维码", info);
                CallBackInfo cbi = new CallBackInfo();
                // Only WxPay produces QR codes through this entry point; other types return E1001.
                switch (this.BaseInfo.BankType)
                {
                    case BankType.WxPay:
                        cbi = WxPay_Ewm(info);
                        cbi.BankType = BankType.WxPay;
                        break;
                    default:
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = ErrorMsg.E1001();
                        break;

                }
                return cbi;
            }
            catch (Exception err)
            {
                log.Error("生成二维码", err);
                CallBackInfo cbi = new CallBackInfo();
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1002("生成二维码", err);
                return cbi;
            }

        }
        /// <summary>
        /// 调用关闭订单支付接口
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo CloseOrder(CloseOrderInfo info)
        {
            try
            {
                log.Info("关闭订单支付", info);
                CallBackInfo cbi = new CallBackInfo();
                // For types other than WxPay no provider is contacted, and the result reports
                // Success with E1000.
                switch (this.BaseInfo.BankType)
                {
                    case BankType.WxPay:
                        cbi = WxPay_CloseOrder(info);
                        cbi.BankType = BankType.WxPay;
                        break;
                    default:
                        cbi.Type = SuccessType.Success;
                        cbi.Msg = ErrorMsg.E1000();
                        break;
                }
                return cbi;
            }
            catch (Exception err)
            {
                log.Error("关闭订单支付", err);
                CallBackInfo cbi = new CallBackInfo();
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1002("关闭订单支付", err);
                return cbi;
            }

        }

        /// <summary>
        /// 查询退款
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public CallBackInfo SchRefund(SchRefundInfo info)
        {
            try
            {
                log.Info("查询退款结果", info);
                CallBackInfo cbi = new CallBackInfo();
                // Refund queries exist for WxPay and AliPay2 only; any other type returns E1001.
                switch (this.BaseInfo.BankType)
                {
                    //微信扫码模式
                    case BankType.WxPay:
                        cbi = WxPay_schRefund(info);
                        cbi.BankType = BankType.WxPay;
                        break;
                    case BankType.AliPay2:
                        //支付宝扫码支付模式
                        cbi = Ali_schRefund2(info);
                        cbi.BankType = BankType.AliPay2;
                        break;
                    default:
                        cbi.Type = SuccessType.Error;
                        cbi.Msg = ErrorMsg.E1001();
                        break;
                }
                return cbi;
            }
            catch (Exception err)
            {
                log.Error("查询退款结果", err);
                CallBackInfo cbi = new CallBackInfo();
                cbi.Type = SuccessType.Error;
                cbi.Msg = ErrorMsg.E1002("查询退款结果", err);
                return cbi;
            }

        }
        #endregion

        /// <summary>
        /// 通知银行前台请求受理结果
        /// </summary>
        /// <param name="successFlag">成功返回值为TRUE</param>
        /// <param name="rMsg"></param>
        public void NotifyBankProcessResult(bool successFlag, string rMsg)
        {
            // Passes null as the CallBackInfo, which only the BestPay branch uses.
            this.NotifyBankProcessResult(successFlag, rMsg, null);
        }

        /// <summary>
        /// 通知银行前台请求受理结果
        /// </summary>
        /// <param name="successFlag">成功返回值为TRUE</param>
        /// <param name="rMsg"></param>
        public void NotifyBankProcessResult(bool successFlag, string rMsg, PaymentLib.CallBackInfo info)
        {
            try
            {
                log.Info("通知银行服务器", BaseInfo.BankType, successFlag, rMsg, info);
                // Only WxPay, AliPay2 and BestPay send an acknowledgement; there is no default
                // branch, so other types do nothing. Exceptions are logged and not rethrown, so
                // the caller gets no signal of a failed acknowledgement.
                switch (this.BaseInfo.BankType)
                {
                    case BankType.WxPay:
                        WxPay_NogifyBankProcessResult(successFlag, rMsg);
                        break;
                    case BankType.AliPay2:
                        //支付宝的前台解析
                        this.Alipay_NogifyBankProcessResult(successFlag, rMsg);
                        break;
                    case BankType.BestPay:
                        //翼支付异步结果确认
                        BestPay_ResponeBankPayAsyncResult(successFlag, rMsg, info);
                        break;
                }
            }
            catch (Exception err)
            {
                log.Error("通知银行服务器", err);
            }

        }
    }
}
