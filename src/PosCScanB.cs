/*
 * Builds signed JSON requests for a QR-code payment gateway, posts them, and turns verified
 * replies into CallBackInfo results. A caller fills one CScanBBaseInfo and hands it to CScanBPay.
 * Each operation takes its own request object (RequestQR, ReflashQR, QRSch or QRRefund) and copies
 * selected fields into a string dictionary. It signs that dictionary with the AppKey through
 * CScanBUtil.MakeSign and sends the JSON to QRUrl. Each reply is read twice: first as a flat
 * dictionary for CScanBUtil.CheckSign, then as ResponseInfo for the result fields. The msgType
 * value taken from CScanBMsgType is what tells the gateway which operation a request is.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;


namespace PaymentLib
{
    namespace PosCScanB
    {
        /// <summary>
        /// String constants sent as the msgType field of a request. CScanBPay sends getQRCode,
        /// updateQRCode, query and refund, one per method, so a new operation needs both a value
        /// here and a method that sends it.
        /// </summary>
        public class CScanBMsgType
        {
            public const string getQRCode = "bills.getQRCode";
            public const string updateQRCode = "bills.updateQRCode";
            public const string closeQRCode = "bills.closeQRCode";
            public const string query = "bills.query";
            public const string refund = "bills.refund";
            public const string queryQRCodeInfo ="bills.queryQRCodeInfo";
            public const string secureCancel = "secureCancel";
            public const string secureComplete ="secureComplete";
        }

        public class CScanBInstMid
        {
            public const string InstMind = "QRPAYDEFAULT";
        }

        /// <summary>
        /// Connection and signing settings shared by every call made through one CScanBPay
        /// instance. CScanBPay keeps this object by reference, so changing it after construction
        /// affects later calls.
        /// </summary>
        public class CScanBBaseInfo
        {
            /// <summary>
            /// Secret passed both to MakeSign for outgoing requests and to CheckSign for replies,
            /// so requests and replies are signed with the same key.
            /// </summary>
            private string _appKey;

            public string AppKey
            {
                get { return _appKey; }
                set { _appKey = value; }
            }
            private string _msgId;

            public string MsgID
            {
                get { return _msgId; }
                set { _msgId = value; }
            }
            /// <summary>
            /// Copied into the msgSrc field of every request that CScanBPay builds.
            /// </summary>
            private string _msgSrc;

            public string MsgSrc
            {
                get { return _msgSrc; }
                set { _msgSrc = value; }
            }
            private string _msgType;

            public string MsgType
            {
                get { return _msgType; }
                set { _msgType = value; }
            }
            /// <summary>
            /// Passed to CScanBUtil.CreateBillNo when a refund builds its refundOrderId.
            /// </summary>
            private string _msgSrcId;

            public string MsgSrcId
            {
                get { return _msgSrcId; }
                set { _msgSrcId = value; }
            }
            private string _notifyUrl;

            public string NotifyUrl
            {
                get { return _notifyUrl; }
                set { _notifyUrl = value; }
            }
            private string _returnUrl;

            public string ReturnUrl
            {
                get { return _returnUrl; }
                set { _returnUrl = value; }
            }
            /// <summary>
            /// Endpoint that every CScanBPay operation posts to. The operation is chosen by msgType
            /// in the body, not by the URL.
            /// </summary>
            private string _qrURL;

            public string QRUrl
            {
                get { return _qrURL; }
                set { _qrURL = value; }
            }

            private DateTime _payInfoQueryAddr;

            public DateTime PayInfoQueryAddr
            {
                get { return _payInfoQueryAddr; }
                set { _payInfoQueryAddr = value; }
            }
        }

        /// <summary>
        /// Input for CScanBPay.RequsetQR, which reads Mid, Tid, BillNo, BillDate, TotalAmount and
        /// InstMid from it. The timestamp it sends is the current time at the moment of the call.
        /// </summary>
        public class RequestQR
        {
            private DateTime _requestTimeStamp;

            public DateTime RequestTimeStamp
            {
                get { return _requestTimeStamp; }
                set { _requestTimeStamp = value; }
            }

             private string _mid;
            //商户号

            public string Mid
            {
                get { return _mid; }
                set { _mid = value; }
            }

             private string _tid;
            //  终端号

            public string Tid
            {
                get { return _tid; }
                set { _tid = value; }
            }

             private string _instMid;
            //  业务类型
            public string InstMid
            {
                get { return _instMid; }
                set { _instMid = value; }
            }
            private string _sign;

            public string Sign
            {
                get { return _sign; }
                set { _sign = value; }
            }
            private string  _systemId;

            public string  SystemId
            {
                get { return _systemId; }
                set { _systemId = value; }
            }
            private string _qrCodeId;

            public string QrCodeId
            {
                get { return _qrCodeId; }
                set { _qrCodeId = value; }
            }

             private string _billNo;
            //  商户订单号
            /// <summary>
            /// 商户订单号
            /// </summary>
            public string BillNo
            {
                get { return _billNo; }
                set { _billNo = value; }
            }
             /// <summary>
             /// Only the date part is sent, formatted yyyy-MM-dd, so any time of day set here never
             /// reaches the gateway.
             /// </summary>
             private DateTime _billDate;
            //  订单日期
            public DateTime BillDate
            {
                get { return _billDate; }
                set { _billDate = value; }
            }

             /// <summary>
             /// Kept as a string and passed to the gateway unchanged, so this library does no
             /// numeric formatting or rounding of the amount.
             /// </summary>
             private string _totalAmount;
            /// <summary>
            /// 总金额

            /// </summary>
            public string TotalAmount
            {
                get { return _totalAmount; }
                set { _totalAmount = value; }
            }
        }

        /// <summary>
        /// Input for CScanBPay.ReflashQR. That method sends the same fields as a new QR request,
        /// only with the updateQRCode message type, so the same properties must be filled.
        /// </summary>
        public class ReflashQR
        {
            private DateTime _requestTimeStamp;

            public DateTime RequestTimeStamp
            {
                get { return _requestTimeStamp; }
                set { _requestTimeStamp = value; }
            }

            private string _mid;
            //商户号

            public string Mid
            {
                get { return _mid; }
                set { _mid = value; }
            }

            private string _tid;
            //  终端号

            public string Tid
            {
                get { return _tid; }
                set { _tid = value; }
            }

            private string _instMid;
            //  业务类型
            public string InstMid
            {
                get { return _instMid; }
                set { _instMid = value; }
            }
            private string _sign;

            public string Sign
            {
                get { return _sign; }
                set { _sign = value; }
            }
            private string _systemId;

            public string SystemId
            {
                get { return _systemId; }
                set { _systemId = value; }
            }
            private string _qrCodeId;

            public string QrCodeId
            {
                get { return _qrCodeId; }
                set { _qrCodeId = value; }
            }

            private string _billNo;
            //  商户订单号
            /// <summary>
            /// 商户订单号
            /// </summary>
            public string BillNo
            {
                get { return _billNo; }
                set { _billNo = value; }
            }
            private DateTime _billDate;
            //  订单日期
            public DateTime BillDate
            {
                get { return _billDate; }
                set { _billDate = value; }
            }

            private string _totalAmount;
            /// <summary>
            /// 总金额
            /// </summary>
            public string TotalAmount
            {
                get { return _totalAmount; }
                set { _totalAmount = value; }
            }
        }

        /// <summary>
        /// Holds member, counter and QR identifiers next to mid and tid. Unlike the other request
        /// types here, it carries no bill number or amount.
        /// </summary>
        public class QRPay
        {

            private string _srcReserve;

            public string SrcReserve
            {
                get { return _srcReserve; }
                set { _srcReserve = value; }
            }

             private DateTime _requestTimeStamp;

            public DateTime RequestTimeStamp
            {
                get { return _requestTimeStamp; }
                set { _requestTimeStamp = value; }
            }

            private string _mid;
            //商户号

            public string Mid
            {
                get { return _mid; }
                set { _mid = value; }
            }

            private string _tid;
            //  终端号

            public string Tid
            {
                get { return _tid; }
                set { _tid = value; }
            }

            
            private string _memberId;
            /// <summary>
            ///会员编号
            /// </summary>
            public string MemberId
            {
                get { return _memberId; }
                set { _memberId = value; }
            }

            private string _sign;

            public string Sign
            {
                get { return _sign; }
                set { _sign = value; }
            }
            private string _systemId;

            public string SystemId
            {
                get { return _systemId; }
                set { _systemId = value; }
            }
            private string _qrCodeId;

            public string QrCodeId
            {
                get { return _qrCodeId; }
                set { _qrCodeId = value; }
            }

            private string _counterNo;

            public string CounterNo
            {
                get { return _counterNo; }
                set { _counterNo = value; }
            }
        }

        /// <summary>
        /// Input for CScanBPay.SchQR. It has no amount because the query sends only mid, tid,
        /// billNo, billDate and instMid.
        /// </summary>
        public class QRSch
        {
            private DateTime _requestTimeStamp;

            public DateTime RequestTimeStamp
            {
                get { return _requestTimeStamp; }
                set { _requestTimeStamp = value; }
            }

            private string _mid;
            //商户号

            public string Mid
            {
                get { return _mid; }
                set { _mid = value; }
            }

            private string _tid;
            //  终端号

            public string Tid
            {
                get { return _tid; }
                set { _tid = value; }
            }

            private string _instMid;
            //  业务类型
            public string InstMid
            {
                get { return _instMid; }
                set { _instMid = value; }
            }
            private string _sign;

            public string Sign
            {
                get { return _sign; }
                set { _sign = value; }
            }

            private string _billNo;
            //  商户订单号
            /// <summary>
            /// 商户订单号
            /// </summary>
            public string BillNo
            {
                get { return _billNo; }
                set { _billNo = value; }
            }
            private DateTime _billDate;
            //  订单日期
            public DateTime BillDate
            {
                get { return _billDate; }
                set { _billDate = value; }
            }
        }

        /// <summary>
        /// Input for CScanBPay.QRRefund. It has no refund order number because that method
        /// generates one on each call.
        /// </summary>
        public class QRRefund
        {
            private DateTime _requestTimeStamp;

            public DateTime RequestTimeStamp
            {
                get { return _requestTimeStamp; }
                set { _requestTimeStamp = value; }
            }

            private string _mid;
            //商户号

            public string Mid
            {
                get { return _mid; }
                set { _mid = value; }
            }

            private string _tid;
            //  终端号

            public string Tid
            {
                get { return _tid; }
                set { _tid = value; }
            }

            private string _instMid;
            //  业务类型
            public string InstMid
            {
                get { return _instMid; }
                set { _instMid = value; }
            }
            private string _sign;

            public string Sign
            {
                get { return _sign; }
                set { _sign = value; }
            }
            private string _billNo;
            //  商户订单号
            /// <summary>
            /// 商户订单号
            /// </summary>
            public string BillNo
            {
                get { return _billNo; }
                set { _billNo = value; }
            }
            private DateTime _billDate;
            //  订单日期
            public DateTime BillDate
            {
                get { return _billDate; }
                set { _billDate = value; }
            }

            /// <summary>
            /// Sent as refundAmount exactly as given; nothing here compares it with the bill's
            /// total.
            /// </summary>
            private string _refundAmount;
            /// <summary>
            /// 退款金额
            /// </summary>
            public string RefundAmount
            {
                get { return _refundAmount; }
                set { _refundAmount = value; }
            }
            
        }

        /// <summary>
        /// 响应结果
        /// </summary>
        public class ResponseInfo
        {
            /// <summary>
            /// Field names match the reply's JSON keys, so Newtonsoft fills them by name. CScanBPay
            /// treats only an errCode of "SUCCESS" as success.
            /// </summary>
            public string errCode;
            public string errMsg;

            public string msgSrc;
            public string mid;
            public string tid;
            public string billNo;

            /// <summary>
            /// Filled from the reply's billDate and copied to CallBackInfo.RespTime on success. If
            /// the key is absent, it stays at DateTime.MinValue.
            /// </summary>
            public DateTime billDate;
            public string instMid;
            public string totalAmount;

            public DateTime responseTimeStamp;
            /// <summary>
            /// On success this is copied into CallBackInfo.CupReserved, which is where callers find
            /// the QR code content.
            /// </summary>
            public string billQRCode;

            public string systemId;
            public string qrCodeId;

            public string sign;
        }

        /// <summary>
        /// 支付结果返回参数
        /// </summary>
        public class ResultPayReturn
        {
            private string _mid;

            public string MidId
            {
                get { return _mid; }
                set { _mid = value; }
            }
            private string _tid;

            public string TidId
            {
                get { return _tid; }
                set { _tid = value; }
            }
            private string _instMid;

            public string InstMid
            {
                get { return _instMid; }
                set { _instMid = value; }
            }
            private string _billNo;

            public string BillNo
            {
                get { return _billNo; }
                set { _billNo = value; }
            }
            private string _billQRCode;

            public string BillQRCode
            {
                get { return _billQRCode; }
                set { _billQRCode = value; }
            }
            private DateTime _billDate;

            public DateTime BillDate
            {
                get { return _billDate; }
                set { _billDate = value; }
            }
            private DateTime _createTime;

            public DateTime CreateTime
            {
                get { return _createTime; }
                set { _createTime = value; }
            }
            private string _billStatus;

            public string BillStatus
            {
                get { return _billStatus; }
                set { _billStatus = value; }
            }
            private string _notifyId;

            public string NotifyId
            {
                get { return _notifyId; }
                set { _notifyId = value; }
            }
            private string _billBizType;

            public string BillBizType
            {
                get { return _billBizType; }
                set { _billBizType = value; }
            }
            /// <summary>
            /// InvoiceAmount, TotalAmount and CouponAmount are held as strings, as in the request
            /// classes, so turning them into numbers is left to the caller.
            /// </summary>
            private string _invoiceAmount;

            public string InvoiceAmount
            {
                get { return _invoiceAmount; }
                set { _invoiceAmount = value; }
            }
            private string _merOrderId;

            public string MerOrderId
            {
                get { return _merOrderId; }
                set { _merOrderId = value; }
            }
            private string _paySeqId;

            public string PaySeqId
            {
                get { return _paySeqId; }
                set { _paySeqId = value; }
            }
            private string _totalAmount;

            public string TotalAmount
            {
                get { return _totalAmount; }
                set { _totalAmount = value; }
            }
            private string _couponAmount;

            public string CouponAmount
            {
                get { return _couponAmount; }
                set { _couponAmount = value; }
            }
            private string _buyerId;

            public string BuyerId
            {
                get { return _buyerId; }
                set { _buyerId = value; }
            }
            private string _payDetail;

            public string PayDetail
            {
                get { return _payDetail; }
                set { _payDetail = value; }
            }
            private DateTime _payTime;

            public DateTime PayTime
            {
                get { return _payTime; }
                set { _payTime = value; }
            }
            private DateTime _settleDate;

            public DateTime SettleDate
            {
                get { return _settleDate; }
                set { _settleDate = value; }
            }
            private string _status;

            public string Status
            {
                get { return _status; }
                set { _status = value; }
            }
            private string _targetOrderId;

            public string TargetOrderId
            {
                get { return _targetOrderId; }
                set { _targetOrderId = value; }
            }
            private string _targetSys;

            public string TargetSys
            {
                get { return _targetSys; }
                set { _targetSys = value; }
            }

            private string _sign;

            public string Sign
            {
                get { return _sign; }
                set { _sign = value; }
            }
        }

        /// <summary>
        /// Runs the four gateway operations, all in the same order: fill a dictionary, add sign
        /// last, serialize, post, verify the reply's signature, then map ResponseInfo onto
        /// CallBackInfo.
        /// </summary>
        public class CScanBPay:PayBase
        {
            /// <summary>
            /// Set once by the constructor. Every call reads MsgSrc, AppKey and QRUrl from it, and
            /// refunds also read MsgSrcId.
            /// </summary>
            private CScanBBaseInfo _baseinfo;

            public   CScanBPay(CScanBBaseInfo info)
            {
                this._baseinfo = info;
            }

            /// <summary>
            /// Asks the gateway for a new bill QR code. It returns Success with the code in
            /// CupReserved, Error with the gateway's errMsg, or an untouched CallBackInfo when the
            /// reply's signature does not verify.
            /// </summary>
            public CallBackInfo RequsetQR(RequestQR reqinfo)
            {
                CallBackInfo callbackinfo = new CallBackInfo();
                // Keys go in through Add, so each appears once; adding the same key a second time
                // throws ArgumentException.
                Dictionary<string, string> pram = new Dictionary<string, string>();
                pram.Add("msgSrc", _baseinfo.MsgSrc);
                pram.Add("msgType", CScanBMsgType.getQRCode);
                pram.Add("mid", reqinfo.Mid);
                pram.Add("tid", reqinfo.Tid);
                pram.Add("billNo", reqinfo.BillNo);
                // Only the day goes out: a BillDate at 14:30 is sent as its yyyy-MM-dd day with
                // the time dropped.
                pram.Add("billDate", reqinfo.BillDate.ToString("yyyy-MM-dd"));
                pram.Add("totalAmount", reqinfo.TotalAmount);
                pram.Add("instMid", reqinfo.InstMid);
                // Taken from the local clock at call time. HH is a 24-hour field, so 2:05:09 pm is
                // written as 14:05:09.
                pram.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // Must stay after every other Add. MakeSign sees the dictionary as it is at this
                // point, so a field added later would be sent but not covered by the signature.
                pram.Add("sign", CScanBUtil.MakeSign(pram, _baseinfo.AppKey, "UTF-8"));
                // The whole dictionary, sign included, is serialized as one flat JSON object of
                // string values.
                string jsonparam = JsonConvert.SerializeObject(pram);

                string response = CScanBUtil.CreateHttpPostRequest(jsonparam, _baseinfo.QRUrl);
                // Parsed into a flat string dictionary only for the signature check, so CheckSign
                // receives every key of the reply, sign included.
                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
                // When the check fails nothing is set, so the caller gets a CallBackInfo in its
                // constructed default state rather than an Error.
                if (CScanBUtil.CheckSign(data, _baseinfo.AppKey, "UTF-8"))
                {
                    
                    // The same reply text is parsed a second time, into typed fields, now that its
                    // signature has been verified.
                    ResponseInfo respinfo = JsonConvert.DeserializeObject<ResponseInfo>(response);
                    // Case-sensitive string comparison; any other errCode, null included, takes
                    // the Error branch.
                    if (respinfo.errCode == "SUCCESS")
                    {
                        callbackinfo.Type=SuccessType.Success;
                        callbackinfo.CupReserved = respinfo.billQRCode;
                        callbackinfo.Msg = respinfo.errMsg;
                        callbackinfo.RespTime = respinfo.billDate;
                        callbackinfo.OrderNumber = respinfo.billNo;
                    }
                    else
                    {
                        // On failure only Type and Msg are set; OrderNumber, RespTime and
                        // CupReserved keep their defaults.
                        callbackinfo.Type = SuccessType.Error;
                        callbackinfo.Msg = respinfo.errMsg;
                    }

                }
                return callbackinfo;
            }

            /// <summary>
            /// 刷新
            /// </summary>
            /// <param name="flashinfo"></param>
            /// <returns></returns>
            public CallBackInfo ReflashQR(ReflashQR flashinfo)
            {
                // Same sequence as RequsetQR but with msgType updateQRCode. The request carries
                // the same bill and amount fields, and a verified success again puts the returned
                // billQRCode into CupReserved.
                CallBackInfo callbackinfo = new CallBackInfo();
                Dictionary<string, string> pram = new Dictionary<string, string>();
                pram.Add("msgSrc", _baseinfo.MsgSrc);
                pram.Add("msgType", CScanBMsgType.updateQRCode);
                pram.Add("mid", flashinfo.Mid);
                pram.Add("tid", flashinfo.Tid);
                pram.Add("billNo", flashinfo.BillNo);
                pram.Add("billDate", flashinfo.BillDate.ToString("yyyy-MM-dd"));
                pram.Add("totalAmount", flashinfo.TotalAmount);
                pram.Add("instMid", flashinfo.InstMid);
                // Each call stamps a fresh local time, so two calls for the same bill are signed
                // over different content.
                pram.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


                // Added last for the same reason as in RequsetQR: the signature covers only the
                // keys already present.
                pram.Add("sign", CScanBUtil.MakeSign(pram, _baseinfo.AppKey, "UTF-8"));
                string jsonparam = JsonConvert.SerializeObject(pram);

                string response = CScanBUtil.CreateHttpPostRequest(jsonparam, _baseinfo.QRUrl);
                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
                if (CScanBUtil.CheckSign(data, _baseinfo.AppKey, "UTF-8"))
                {

                    ResponseInfo respinfo = JsonConvert.DeserializeObject<ResponseInfo>(response);
                    if (respinfo.errCode == "SUCCESS")
                    {
                        callbackinfo.Type = SuccessType.Success;
                        callbackinfo.CupReserved = respinfo.billQRCode;
                        callbackinfo.Msg = respinfo.errMsg;
                        callbackinfo.RespTime = respinfo.billDate;
                        callbackinfo.OrderNumber = respinfo.billNo;
                    }
                    else
                    {
                        callbackinfo.Type = SuccessType.Error;
                        callbackinfo.Msg = respinfo.errMsg;
                    }

                }
                return callbackinfo;
            }

            /// <summary>
            /// 查询
            /// </summary>
            /// <param name="schinfo"></param>
            /// <returns></returns>
            public CallBackInfo SchQR(QRSch schinfo)
            {
                // The query sends no totalAmount. Only the ResponseInfo fields billQRCode, errMsg,
                // billDate and billNo can reach the returned CallBackInfo.
                CallBackInfo callbackinfo = new CallBackInfo();
                Dictionary<string, string> pram = new Dictionary<string, string>();
                pram.Add("msgSrc", _baseinfo.MsgSrc);
                pram.Add("msgType", CScanBMsgType.query);
                pram.Add("mid", schinfo.Mid);
                pram.Add("tid", schinfo.Tid);
                pram.Add("billNo", schinfo.BillNo);
                pram.Add("billDate", schinfo.BillDate.ToString("yyyy-MM-dd"));
                pram.Add("instMid", schinfo.InstMid);
                pram.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


                pram.Add("sign", CScanBUtil.MakeSign(pram, _baseinfo.AppKey, "UTF-8"));
                string jsonparam = JsonConvert.SerializeObject(pram);

                string response = CScanBUtil.CreateHttpPostRequest(jsonparam, _baseinfo.QRUrl);
                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
                // A reply that fails signature verification yields the default CallBackInfo, as in
                // the other operations.
                if (CScanBUtil.CheckSign(data, _baseinfo.AppKey, "UTF-8"))
                {

                    ResponseInfo respinfo = JsonConvert.DeserializeObject<ResponseInfo>(response);
                    if (respinfo.errCode == "SUCCESS")
                    {
                        callbackinfo.Type = SuccessType.Success;
                        callbackinfo.CupReserved = respinfo.billQRCode;
                        callbackinfo.Msg = respinfo.errMsg;
                        callbackinfo.RespTime = respinfo.billDate;
                        callbackinfo.OrderNumber = respinfo.billNo;
                    }
                    else
                    {
                        callbackinfo.Type = SuccessType.Error;
                        callbackinfo.Msg = respinfo.errMsg;
                    }

                }
                return callbackinfo;
            }
            /// <summary>
            /// 退款
            /// </summary>
            /// <param name="refundinfo"></param>
            /// <returns></returns>
            public CallBackInfo QRRefund(QRRefund refundinfo)
            {
                // Refund request: besides the bill's identity it sends refundAmount and a
                // refundOrderId created inside this method.
                CallBackInfo callbackinfo = new CallBackInfo();
                Dictionary<string, string> pram = new Dictionary<string, string>();
                pram.Add("msgSrc", _baseinfo.MsgSrc);
                pram.Add("msgType", CScanBMsgType.refund);
                pram.Add("mid", refundinfo.Mid);
                pram.Add("tid", refundinfo.Tid);
                pram.Add("billNo", refundinfo.BillNo);
                pram.Add("billDate", refundinfo.BillDate.ToString("yyyy-MM-dd"));
                // Generated on every call by CScanBUtil.CreateBillNo from MsgSrcId rather than
                // supplied by the caller, and it is not copied into the returned CallBackInfo.
                pram.Add("refundOrderId", CScanBUtil.CreateBillNo(_baseinfo.MsgSrcId));
                pram.Add("instMid", refundinfo.InstMid);
                pram.Add("refundAmount", refundinfo.RefundAmount);
                pram.Add("requestTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


                // The signature covers refundOrderId and refundAmount because both were added
                // before this line.
                pram.Add("sign", CScanBUtil.MakeSign(pram, _baseinfo.AppKey, "UTF-8"));
                string jsonparam = JsonConvert.SerializeObject(pram);

                string response = CScanBUtil.CreateHttpPostRequest(jsonparam, _baseinfo.QRUrl);
                Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
                if (CScanBUtil.CheckSign(data, _baseinfo.AppKey, "UTF-8"))
                {

                    ResponseInfo respinfo = JsonConvert.DeserializeObject<ResponseInfo>(response);
                    if (respinfo.errCode == "SUCCESS")
                    {
                        callbackinfo.Type = SuccessType.Success;
                        callbackinfo.CupReserved = respinfo.billQRCode;
                        callbackinfo.Msg = respinfo.errMsg;
                        callbackinfo.RespTime = respinfo.billDate;
                        // On success, OrderNumber is the billNo from the reply, which is the
                        // original bill and not the refund order id.
                        callbackinfo.OrderNumber = respinfo.billNo;
                    }
                    else
                    {
                        callbackinfo.Type = SuccessType.Error;
                        callbackinfo.Msg = respinfo.errMsg;
                    }

                }
                return callbackinfo;
            }
        }
    }


 

    
}
