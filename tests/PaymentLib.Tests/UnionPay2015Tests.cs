/*
 * Covers the certificate-signed bank types UnionPay2015, UnionPayB2B and WTZPay. Pay must give a
 * form signed with the merchant's RSA key. Sch and Refund must accept only answers whose signature
 * and certificate chain check out against the configured directory, root and middle certificates.
 * GetPost must reject a notification changed after signing. Base builds a PayBaseInfo whose
 * certificate settings can be swapped for forged or misplaced ones, and Fields with
 * SignedByMerchant checks a form's signature apart from the client. PayBesideASecondMerchant
 * drives the bank classes directly instead of through PayLib.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PaymentLib.Gateway;
using PaymentLib.UnionPayB2B;
using PaymentLib.WTZPay;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class UnionPay2015Tests
    {
        readonly GatewayFixture fx;
        public UnionPay2015Tests(GatewayFixture fx) { this.fx = fx; }

        /// <summary>
        /// A fixed order time makes payTimeout predictable.
        /// </summary>
        static readonly DateTime OrderTime = new DateTime(2026, 12, 18, 10, 0, 0);

        /// <summary>
        /// The defaults give a valid setup; tests pass a forged verify directory, or root and
        /// middle certificates in the wrong places, to provoke signature or chain failures.
        /// </summary>
        PayBaseInfo Base(BankType bank, string verifyDir = "union_verify", string rootCert = "union_root.cer", string middleCert = "union_middle.cer")
        {
            // Each bank type gets its own path on the fixture; any type other than the first two
            // takes the WTZ path.
            string path = bank == BankType.UnionPay2015 ? "/union2015" : bank == BankType.UnionPayB2B ? "/unionb2b" : "/wtz";
            return new PayBaseInfo
            {
                BankType = bank,
                MerId = "777290058110048",
                Charset = "UTF-8",
                FrontPayUri = fx.Url + path + "/front",
                FrontEndUrl = "http://127.0.0.1/shop/front",
                BackEndUrl = "http://127.0.0.1/shop/back",
                SchUri = fx.Url + path + "/query",
                RefundBackEndUrl = fx.Url + path + "/refund",
                AppPram = new Dictionary<string, string>
                {
                    { "Version", "5.1.0" }, { "SignCertPath", GatewayFixture.Key("union_merchant.pfx") }, { "SignCertPwd", "000000" },
                    { "ValidateCertDir", GatewayFixture.Key(verifyDir) }, { "MiddleCert", GatewayFixture.Key(middleCert) },
                    { "RootCert", GatewayFixture.Key(rootCert) }, { "EncryptCert", GatewayFixture.Key("union_encrypt.cer") }
                }
            };
        }

        static Dictionary<string, string> Fields(string form)
        {
            // ToDictionary throws if a field name appears twice in the form.
            return Regex.Matches(form, "name=\"([^\"]*)\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
        }

        static bool SignedByMerchant(Dictionary<string, string> f)
        {
            // The signed text is every field except signature, sorted in ordinal key order and
            // joined as key=value with '&', using the HTML-decoded values without URL-encoding.
            string text = string.Join("&", f.Where(p => p.Key != "signature").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            // Verified as SHA-256 with PKCS#1 v1.5 padding over the UTF-8 bytes, against the
            // merchant's public certificate.
            return new X509Certificate2(GatewayFixture.Key("union_merchant.cer")).GetRSAPublicKey()
                .VerifyData(Encoding.UTF8.GetBytes(text), Convert.FromBase64String(f["signature"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        /// <summary>The same payment on the bank class set up from bi, after a second merchant with a certificate of its own is set up beside it.</summary>
        static string PayBesideASecondMerchant(BankType bank, PayBaseInfo bi)
        {
            if (bank == BankType.WTZPay)
            {
                WTZBaseInfo wtz = new WTZBaseInfo { SignCertPath = bi.AppPram["SignCertPath"], SignCertPwd = bi.AppPram["SignCertPwd"], EncryptCert = bi.AppPram["EncryptCert"], FrontTransUrl = bi.FrontPayUri };
                new WTZBaseInfo { SignCertPath = GatewayFixture.Key("wx_merchant.pfx"), SignCertPwd = "wxtest", FrontTransUrl = "http://127.0.0.1/other" };
                // The type codes passed here are the ones asserted back from the form for WTZPay.
                return new WTZPays(wtz).WTZPay(new WTZPayInfo { OrderId = "P" + (int)bank, TxnAmt = "1234", TxnTime = OrderTime, AccessType = "0", BizType = "000301", TxnType = "01", TxnSubType = "01" });
            }
            UnionBaseInfoB2B mine = new UnionBaseInfoB2B { SignCertPath = bi.AppPram["SignCertPath"], SignCertPwd = bi.AppPram["SignCertPwd"], FrontTransUrl = bi.FrontPayUri };
            // A second UnionBaseInfoB2B with another certificate exists before the pay call, yet
            // the asserts in PayGivesASignedFormForTheGateway require certId and signature from
            // the first merchant's certificate.
            new UnionBaseInfoB2B { SignCertPath = GatewayFixture.Key("wx_merchant.pfx"), SignCertPwd = "wxtest", FrontTransUrl = "http://127.0.0.1/other" };
            // Putting (int)bank in the order id keeps each bank type's orders distinct.
            return new UnionB2BPay(mine).pay(new UnionPayInfoB2B { OrderId = "P" + (int)bank, TxnAmt = "1234", TxnTime = OrderTime, TimeOut = TimeSpan.FromMinutes(30) });
        }

        [Theory]
        [InlineData(BankType.UnionPay2015)]
        [InlineData(BankType.UnionPayB2B)]
        [InlineData(BankType.WTZPay)]
        [InlineData(BankType.UnionPayB2B, true)]
        [InlineData(BankType.WTZPay, true)]
        public void PayGivesASignedFormForTheGateway(BankType bank, bool besideASecondMerchant = false)
        {
            PayBaseInfo bi = Base(bank);
            // Both paths must give the same form, so one set of asserts covers them.
            string form = besideASecondMerchant ? PayBesideASecondMerchant(bank, bi)
                : new PayLib(bi).Pay(new PayInfo { OrderNumber = "P" + (int)bank, OrderTime = OrderTime, Je = 1234, TimeOut = TimeSpan.FromMinutes(30) });
            Dictionary<string, string> f = Fields(form);
            Assert.Contains("action=\"" + bi.FrontPayUri + "\"", form);
            Assert.Equal("1234", f["txnAmt"]);
            Assert.Equal("P" + (int)bank, f["orderId"]);
            Assert.Equal("7002", f["certId"]);
            Assert.True(SignedByMerchant(f));
            // Only WTZPay forms are checked for encryptCertId and the type codes. The others are
            // checked for payTimeout, which is the 10:00:00 order time plus the 30-minute TimeOut,
            // giving 10:30:00 in yyyyMMddHHmmss form.
            if (bank == BankType.WTZPay)
            {
                Assert.Equal("7003", f["encryptCertId"]);
                Assert.Equal("000301", f["bizType"]);
                Assert.Equal("01", f["txnType"]);
                Assert.Equal("01", f["txnSubType"]);
                // EncryptData is expected to throw for a 300-character input rather than return a
                // result.
                Assert.ThrowsAny<Exception>(() => WTZUtil.EncryptData(new string('9', 300), bi.AppPram["EncryptCert"], Encoding.UTF8));
            }
            else Assert.Equal("20261218103000", f["payTimeout"]);
        }

        [Theory]
        [InlineData(BankType.UnionPay2015)]
        [InlineData(BankType.UnionPayB2B)]
        [InlineData(BankType.WTZPay)]
        public void SchReadsAPaidOrder(BankType bank)
        {
            // The Order from AddPaid supplies the order number and Qid that Sch must report back.
            Order o = fx.Orders.AddPaid("S" + (int)bank, 2500);
            CallBackInfo cb = new PayLib(Base(bank)).Sch(new SchInfo { OrderNumber = o.OrderNumber, OrderTime = OrderTime });
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal(bank, cb.BankType);
            Assert.Equal(o.OrderNumber, cb.OrderNumber);
            Assert.Equal(o.Qid, cb.Qid);
            Assert.Equal(2500, cb.OrderAmount);
        }

        [Theory]
        [InlineData(BankType.UnionPay2015)]
        [InlineData(BankType.UnionPayB2B)]
        public void RefundReturnsPartOfAPaidOrder(BankType bank)
        {
            Order o = fx.Orders.AddPaid("R" + (int)bank, 3000);
            // The refund has its own order number and names the paid order by OrigQryId;
            // o.Refunded is read after the call, so the Order from AddPaid reflects later changes.
            CallBackInfo cb = new PayLib(Base(bank)).Refund(new RefundInfo { OrderNumber = "T" + (int)bank, OrigQryId = o.Qid, Je = 1000, OrderTime = OrderTime });
            Assert.Equal(SuccessType.Success, cb.Type);
            Assert.Equal(bank, cb.BankType);
            Assert.Equal(1000, cb.OrderAmount);
            Assert.Equal(1000, o.Refunded);
        }

        [Theory]
        [InlineData(BankType.UnionPay2015, false, SuccessType.Success)]
        [InlineData(BankType.UnionPayB2B, false, SuccessType.Success)]
        [InlineData(BankType.WTZPay, false, SuccessType.Success)]
        [InlineData(BankType.UnionPay2015, true, SuccessType.Fail)]
        [InlineData(BankType.WTZPay, true, SuccessType.Fail)]
        public void GetPostReadsASignedNotificationAndRefusesATamperedOne(BankType bank, bool tamper, SuccessType expected)
        {
            Dictionary<string, string> n = new Dictionary<string, string>
            {
                { "respCode", "00" }, { "respMsg", "ok" }, { "orderId", "N1" }, { "queryId", "QN1" }, { "txnTime", "20261218100000" },
                { "settleAmt", "990" }, { "settleCurrencyCode", "156" }
            };
            // UnionSign receives the finished field set before any tampering, so changing
            // settleAmt afterwards leaves the fields out of step with what was signed.
            GatewayServer.UnionSign(n, GatewayFixture.KeysDir);
            // A tampered notification is expected as Fail, not Error; no tamper row is given for
            // UnionPayB2B.
            if (tamper) n["settleAmt"] = "99000";
            CallBackInfo cb = new PayLib(Base(bank)).GetPost(Web.Post(string.Join("&", n.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value))), Encoding.UTF8), bank);
            Assert.Equal(expected, cb.Type);
            Assert.Equal(bank, cb.BankType);
            if (!tamper)
            {
                // The amount comes from settleAmt and RespTime from txnTime.
                Assert.Equal(990, cb.OrderAmount);
                Assert.Equal("N1", cb.OrderNumber);
                Assert.Equal(new DateTime(2026, 12, 18, 10, 0, 0), cb.RespTime);
            }
        }

        /// <summary>
        /// A forged verify directory, or the same certificate given as both root and middle, or
        /// root and middle swapped, is expected as Error even for a paid order; with a good setup
        /// an unpaid order is Fail.
        /// </summary>
        [Theory]
        [InlineData(BankType.UnionPay2015, "union_forged", "union_root.cer", "union_middle.cer", true, SuccessType.Error)]
        [InlineData(BankType.WTZPay, "union_forged", "union_root.cer", "union_middle.cer", true, SuccessType.Error)]
        [InlineData(BankType.UnionPayB2B, "union_verify", "union_middle.cer", "union_middle.cer", true, SuccessType.Error)]
        [InlineData(BankType.WTZPay, "union_verify", "union_root.cer", "union_root.cer", true, SuccessType.Error)]
        [InlineData(BankType.UnionPay2015, "union_verify", "union_root.cer", "union_middle.cer", false, SuccessType.Fail)]
        [InlineData(BankType.UnionPayB2B, "union_verify", "union_root.cer", "union_middle.cer", false, SuccessType.Fail)]
        public void SchErrsOnABadSignatureOrChainAndFailsWhenNotPaid(BankType bank, string verifyDir, string root, string middle, bool paid, SuccessType expected)
        {
            // Ten hex digits of a fresh Guid give each run an order number not yet in the shared
            // fixture.
            string no = "E" + Guid.NewGuid().ToString("N").Substring(0, 10);
            if (paid) fx.Orders.AddPaid(no, 100);
            CallBackInfo cb = new PayLib(Base(bank, verifyDir, root, middle)).Sch(new SchInfo { OrderNumber = no, OrderTime = OrderTime });
            Assert.Equal(expected, cb.Type);
        }

        [Theory]
        [InlineData(BankType.UnionPay2015, "union_forged", 100)]
        [InlineData(BankType.UnionPayB2B, "union_forged", 100)]
        [InlineData(BankType.UnionPayB2B, "union_verify", 500)]
        [InlineData(BankType.UnionPay2015, "union_verify", 500)]
        public void RefundFailsOnABadSignatureOrTooMuch(BankType bank, string verifyDir, int je)
        {
            // The order is paid 300, so a refund of 500 is too much.
            Order o = fx.Orders.AddPaid("F" + Guid.NewGuid().ToString("N").Substring(0, 10), 300);
            CallBackInfo cb = new PayLib(Base(bank, verifyDir)).Refund(new RefundInfo { OrderNumber = "T" + o.OrderNumber, OrigQryId = o.Qid, Je = je, OrderTime = OrderTime });
            Assert.Equal(SuccessType.Fail, cb.Type);
            // With a forged verify directory the fixture still records the refund and only the
            // answer's check fails, so Refunded equals je; a refund of 500 against 300 leaves
            // Refunded at 0.
            Assert.Equal(verifyDir == "union_forged" ? je : 0, o.Refunded);
        }
    }
}
