/*
 * Tests the three CCB-related paths against the gateway. CCBPay covers a query-string form with an
 * MD5 MAC, the query and an RSA-signed GET notification. MCCBPay covers a form signed with the
 * merchant's MD5 key, its query and a POST notification. The C-scan-B QR client covers request,
 * refresh, query and refund. Base builds one PayBaseInfo for all three bank types, and only SchUri
 * changes with the type; AppPram carries the CCB query address, the signing port, the QR app key
 * and the message source. CcbNotify and MccbNotify sign the way the bank side does, so tests can
 * tamper with a copy and expect failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using PaymentLib.Gateway;
using PaymentLib.PosCScanB;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class CCBTests
    {
        readonly GatewayFixture gateway;
        public CCBTests(GatewayFixture gateway) { this.gateway = gateway; }

        static string Gbk(string s) { return HttpUtility.UrlEncode(s, Encoding.GetEncoding("GBK")); }
        /// <summary>
        /// Lower-case hex, unlike the upper-case form BestPay uses; the MAC and sign assertions
        /// match only lower-case.
        /// </summary>
        static string Md5(string s) { return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower(); }
        /// <summary>A GET notification whose Url carries the query, as ASP.NET's does.</summary>
        static HttpContext CcbGet(string q) { return HttpContext.Current = new HttpContext(new HttpRequest("notify.aspx", "http://127.0.0.1/notify.aspx?" + q, q), new HttpResponse(new StringWriter())); }
        /// <summary>
        /// Trim keeps a trailing newline in a key file out of the MD5 key and the app key.
        /// </summary>
        static string KeyText(string name) { return File.ReadAllText(GatewayFixture.Key(name)).Trim(); }

        /// <summary>
        /// CScanbB queries go to /cscanb/bills and the other types go to /mccb/query. CCBSignPort
        /// comes from the running gateway server, so the library reaches the signing service on the
        /// same machine.
        /// </summary>
        PayBaseInfo Base(BankType bank)
        {
            return new PayBaseInfo
            {
                BankType = bank, MerId = "105000000001", Sign = KeyText("ccb_mccb.key"), FrontPayUri = gateway.Url + "/mccb/pay",
                SchUri = gateway.Url + (bank == BankType.CScanbB ? "/cscanb/bills" : "/mccb/query"), BackEndUrl = "http://127.0.0.1/notify.aspx", FrontEndUrl = "http://127.0.0.1/return.aspx",
                AppPram = new Dictionary<string, string>
                {
                    { "CCBUrl", gateway.Url + "/ccb/query" }, { "CCBSignIP", "127.0.0.1" }, { "CCBSignPort", gateway.Server.CcbSignPort.ToString() },
                    { "DefaultBankNumber", "105" }, { "AppKey", KeyText("ccb_cscanb.key") }, { "MsgSrc", "WWW.TEST.COM" }, { "MsgSrcId", "3194" }
                }
            };
        }

        /// <summary>
        /// Shared and never changed; passed as SchInfo.AppPram so a C-scan-B query carries Mid and
        /// Tid.
        /// </summary>
        static readonly Dictionary<string, string> QRPram = new Dictionary<string, string> { { "Mid", "898" }, { "Tid", "001" } };

        /// <summary>A CCB notification (query string) signed with the bank key; amount in yuan.</summary>
        static string CcbNotify(string no, string payment, string success)
        {
            // PAYMENT is in yuan, for example "1.50" for 150 fen; the other fields are fixed.
            string data = "POSID=512903566&BRANCHID=130000000&ORDERID=" + no + "&PAYMENT=" + payment + "&CURCODE=01&REMARK1=&REMARK2=&ACC_TYPE=12&SUCCESS=" + success + "&ACCDATE=20261218";
            // The bank's private key comes from the password-protected pfx, so the signature
            // verifies only against the bank's certificate.
            RSA key = new X509Certificate2(GatewayFixture.Key("ccb_bank.pfx"), "12345678").GetRSAPrivateKey();
            // MD5 with PKCS#1 padding over the GBK bytes of the data; a change to any byte after
            // signing breaks it.
            byte[] sign = key.SignData(Encoding.GetEncoding("GBK").GetBytes(data), HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            // SIGN is appended after signing and is not part of the signed text.
            return data + "&SIGN=" + BitConverter.ToString(sign).Replace("-", "").ToLower();
        }

        /// <summary>A mode 2 notification form, signed with the merchant's MD5 key.</summary>
        static string MccbNotify(string no, string amount)
        {
            // Ordinal sorting puts the fields in key order, which is the order the signing string
            // below walks through.
            var f = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "version", "1.0.4" }, { "charset", "UTF-8" }, { "signMethod", "MD5" }, { "payType", "B2C" }, { "transType", "01" }, { "merId", "105000000001" },
                { "orderNumber", no }, { "qid", "Q" + no }, { "orderAmount", "150" }, { "payAmount", "150" }, { "state", "1" }, { "orderCurrency", "156" },
                { "orderTime", "20261218102030" }, { "merReserved1", "r1" }, { "merReserved2", "" }, { "merReserved3", "" }
            };
            // Every field is written as "key=value&" and the merchant key is appended directly
            // after the last "&".
            string sign = Md5(string.Concat(f.Select(kv => kv.Key + "=" + kv.Value + "&")) + KeyText("ccb_mccb.key"));
            // The sign is taken while orderAmount is still "150", so any other amount gives a form
            // whose sign no longer matches.
            f["orderAmount"] = amount;
            return string.Join("&", f.Select(kv => kv.Key + "=" + kv.Value)) + "&sign=" + sign;
        }

        [Fact]
        public void CCBPayBuildsTheSelfSubmittingFormWithMac()
        {
            // Je 150 fen must appear as PAYMENT=1.5, with trailing digits allowed. The action must
            // use CCBUrl from AppPram, not FrontPayUri.
            string html = new PayLib(Base(BankType.CCBPay)).Pay(new PayInfo { OrderNumber = "C1001", Je = 150, OrderTime = DateTime.Now });
            Assert.Matches("action='" + gateway.Url + "/ccb/query\\?MERCHANTID=105000000001&POSID=512903566&BRANCHID=130000000&ORDERID=C1001&PAYMENT=1.5[0-9]*&CURCODE=01&TXCODE=520100.*&MAC=[0-9a-f]{32}'", html);
            // Built directly from CCBBaseInfo, so the exact field string and MAC can be checked.
            string plain = new CCB.CCBPay(new CCB.CCBBaseInfo { MERCHANTID = "105000000001", POSID = "512903566", BRANCHID = "130000000", CURCODE = "01", TXCODE = "520100", TYPE = "0", URL = gateway.Url + "/ccb/pay" })
                .Pay(new CCB.CCBPayInfo { Orderid = "C1006", Je = 150 });
            string fields = "MERCHANTID=105000000001&POSID=512903566&BRANCHID=130000000&ORDERID=C1006&PAYMENT=1.5&CURCODE=01&TXCODE=520100&REMARK1=&REMARK2=";
            // The MAC is the lower-case MD5 of the field string up to REMARK2, with no key added.
            Assert.Contains("action='" + gateway.Url + "/ccb/pay?" + fields + "&MAC=" + Md5(fields) + "'", plain);
        }

        [Fact]
        public void CCBPaySchReadsThePaidOrderSignedByTheBank()
        {
            gateway.Orders.AddPaid("C1002", 150);
            CallBackInfo r = new PayLib(Base(BankType.CCBPay)).Sch(new SchInfo { OrderNumber = "C1002", OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Success, r.Type);
            Assert.Equal("C1002", r.OrderNumber);
            Assert.Equal(150, r.OrderAmount);
        }

        [Fact]
        public void CCBGetPostReadsANotificationTheSigningServerAccepts()
        {
            // CcbGet puts the query into the request Url and sets HttpContext.Current, because CCB
            // notifies with a GET.
            CallBackInfo r = new PayLib(Base(BankType.CCBPay)).GetPost(CcbGet(CcbNotify("C1003", "1.50", "Y")), BankType.CCBPay);
            Assert.Equal(SuccessType.Success, r.Type);
            Assert.Equal("C1003", r.OrderNumber);
            Assert.Equal(150, r.OrderAmount);
        }

        [Theory]
        [InlineData(BankType.CCBPay)]
        [InlineData(BankType.MCCBPay)]
        public void ANotificationWhoseSignatureFailsIsAnError(BankType bank)
        {
            // The CCB case changes PAYMENT after signing. The MCCB case passes 950 over a sign
            // made for 150.
            HttpContext ctx = bank == BankType.CCBPay ? CcbGet(CcbNotify("C1004", "1.50", "Y").Replace("PAYMENT=1.50", "PAYMENT=9.50"))
                : Web.Post(MccbNotify("M1004", "950"), Encoding.UTF8);
            CallBackInfo r = new PayLib(Base(bank)).GetPost(ctx, bank);
            Assert.Equal(SuccessType.Error, r.Type);
            Assert.Equal(ErrorMsg.E1003(bank), r.Msg);
        }

        [Theory]
        [InlineData(BankType.CCBPay, "C1005")]
        [InlineData(BankType.MCCBPay, "M1005")]
        public void SchOfAnOrderWhoseStatusIsNotSuccessFails(BankType bank, string no)
        {
            // AddPaid returns the order entry; setting Paid to false makes the gateway report a
            // status other than success.
            gateway.Orders.AddPaid(no, 150).Paid = false;
            CallBackInfo r = new PayLib(Base(bank)).Sch(new SchInfo { OrderNumber = no, OrderTime = DateTime.Now });
            Assert.Equal(SuccessType.Fail, r.Type);
            // Only the CCBPay failure message is checked.
            if (bank == BankType.CCBPay) Assert.Contains("失败", r.Msg);
        }

        [Fact]
        public void MCCBPayBuildsTheSignedForm()
        {
            // Installs an empty POST request first, as the next test does too, so the form calls
            // run with a request present.
            Web.Post("", Encoding.UTF8);
            PayLib lib = new PayLib(Base(BankType.MCCBPay));
            PayInfo info = new PayInfo { OrderNumber = "M1001", Je = 150, OrderTime = DateTime.Now, AppPram = new Dictionary<string, string>() };
            // Pay and CCB2Pay must produce the same form fields.
            foreach (string html in new[] { lib.Pay(info), lib.CCB2Pay(info) })
            {
                Assert.Contains("action='" + gateway.Url + "/mccb/pay'", html);
                Assert.Contains("name='orderNumber' value='M1001'", html);
                // orderAmount stays in fen, 150, unlike CCBPay's yuan.
                Assert.Contains("name='orderAmount' value='150'", html);
                Assert.Matches("name='sign' value='[0-9a-f]{32}'", html);
            }
        }

        [Fact]
        public void MCCBPayRefusesAnEmptyRequiredField()
        {
            Web.Post("", Encoding.UTF8);
            PayBaseInfo bi = Base(BankType.MCCBPay);
            // With DefaultBankNumber gone, Pay must return a message naming the empty
            // defaultBankNumber field instead of a form.
            bi.AppPram.Remove("DefaultBankNumber");
            Assert.Contains("defaultBankNumber不能为空", new PayLib(bi).Pay(new PayInfo { OrderNumber = "M1002", Je = 150, AppPram = new Dictionary<string, string>() }));
        }

        [Fact]
        public void MCCBPaySrchReadsThePaidOrder()
        {
            gateway.Orders.AddPaid("M1003", 150);
            PayLib lib = new PayLib(Base(BankType.MCCBPay));
            SchInfo info = new SchInfo { OrderNumber = "M1003", OrderTime = DateTime.Now };
            // Sch and CCB2PaySrch must both read the same paid order.
            foreach (CallBackInfo r in new[] { lib.Sch(info), lib.CCB2PaySrch(info) })
            {
                Assert.Equal(SuccessType.Success, r.Type);
                Assert.Equal("QM1003", r.Qid);
                Assert.Equal(150, r.OrderAmount);
            }
        }

        [Fact]
        public void MCCBPayResultReadsASignedNotification()
        {
            HttpContext ctx = Web.Post(MccbNotify("M1005", "150"), Encoding.UTF8);
            // Clearing HttpContext.Current means GetPost has to read the context passed to it.
            HttpContext.Current = null;
            CallBackInfo r = new PayLib(Base(BankType.MCCBPay)).GetPost(ctx, BankType.MCCBPay);
            Assert.Equal(SuccessType.Success, r.Type);
            Assert.Equal("M1005", r.OrderNumber);
            Assert.Equal(150, r.OrderAmount);
            // merReserved1 "r1" must come back as CupReserved.
            Assert.Equal("r1", r.CupReserved);
        }

        [Fact]
        public void CScanBRequestsAndReflashesTheQRCode()
        {
            PayBaseInfo bi = Base(BankType.CScanbB);
            // Built from the same AppPram values. NotifyUrl comes from FrontPayUri and QRUrl from
            // SchUri, which is /cscanb/bills for this type.
            CScanBPay cp = new CScanBPay(new CScanBBaseInfo { AppKey = bi.AppPram["AppKey"], MsgSrc = bi.AppPram["MsgSrc"], MsgSrcId = bi.AppPram["MsgSrcId"], NotifyUrl = bi.FrontPayUri, ReturnUrl = bi.FrontEndUrl, QRUrl = bi.SchUri });
            CallBackInfo r = cp.RequsetQR(new RequestQR { Mid = "898", Tid = "001", InstMid = "QRPAYDEFAULT", BillNo = "3194Q1", BillDate = DateTime.Today, TotalAmount = "150" });
            Assert.Equal(SuccessType.Success, r.Type);
            Assert.StartsWith(gateway.Url + "/cscanb/qrcode", r.CupReserved);
            CallBackInfo f = cp.ReflashQR(new ReflashQR { Mid = "898", Tid = "001", InstMid = "QRPAYDEFAULT", BillNo = "3194Q1", BillDate = DateTime.Today, TotalAmount = "150" });
            Assert.Equal(SuccessType.Success, f.Type);
            // A refresh must give a QR address different from the first one.
            Assert.NotEqual(r.CupReserved, f.CupReserved);
        }

        [Fact]
        public void CScanBQueriesAndRefundsThePaidBill()
        {
            // The bill number starts with the MsgSrcId 3194.
            gateway.Orders.AddPaid("3194Q2", 150);
            PayBaseInfo bi = Base(BankType.CScanbB);
            CallBackInfo s = new PayLib(bi).Sch(new SchInfo { OrderNumber = "3194Q2", OrderTime = DateTime.Today, AppPram = QRPram });
            Assert.Equal(SuccessType.Success, s.Type);
            Assert.Equal("3194Q2", s.OrderNumber);
            CScanBPay cp = new CScanBPay(new CScanBBaseInfo { AppKey = bi.AppPram["AppKey"], MsgSrc = bi.AppPram["MsgSrc"], MsgSrcId = bi.AppPram["MsgSrcId"], NotifyUrl = bi.FrontPayUri, ReturnUrl = bi.FrontEndUrl, QRUrl = bi.SchUri });
            // Refunds 100 of the 150 fen paid; the gateway's order book must then record 100 as
            // refunded.
            CallBackInfo r = cp.QRRefund(new QRRefund { Mid = "898", Tid = "001", InstMid = "QRPAYDEFAULT", BillNo = "3194Q2", BillDate = DateTime.Today, RefundAmount = "100" });
            Assert.Equal(SuccessType.Success, r.Type);
            Assert.Equal(100, gateway.Orders.Find("3194Q2").Refunded);
        }

        [Fact]
        public void CScanBAnswerWhoseSignFailsIsAnError()
        {
            PayBaseInfo bi = Base(BankType.CScanbB);
            // With the wrong app key the answer fails verification; the result is an Error with a
            // null Msg, not the E1003 text.
            bi.AppPram["AppKey"] = "wrong";
            CallBackInfo r = new PayLib(bi).Sch(new SchInfo { OrderNumber = "3194Q3", OrderTime = DateTime.Today, AppPram = QRPram });
            Assert.Equal(SuccessType.Error, r.Type);
            Assert.Null(r.Msg);
        }
    }
}
