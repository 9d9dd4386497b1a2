/*
 * Checks PayBase's static helpers directly: dictionary lookup with a fallback, random string
 * generation, reading one field from a query-style string, and posting a form body through
 * GetResponse to the fixture's echo endpoint.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using PaymentLib.Gateway;
using Xunit;

namespace PaymentLib.Tests
{
    [Collection("Gateway")]
    public class PayBaseTests
    {
        readonly GatewayFixture gateway;
        public PayBaseTests(GatewayFixture gateway) { this.gateway = gateway; }

        [Theory]
        [InlineData(null, "k", "fb", "fb")]
        [InlineData("none", "k", "fb", "fb")]
        [InlineData("nullValue", "k", "fb", "fb")]
        [InlineData("set", "k", "fb", "v")]
        public void GetDicKeyFallsBackForMissingKeysAndNullDictionaries(string dic, string key, string fallback, string expected)
        {
            // null gives a null dictionary, "none" an empty one, "nullValue" a key mapped to null,
            // and "set" the key mapped to "v"; only the last avoids the fallback.
            Dictionary<string, string> d = dic == null ? null
                : dic == "none" ? new Dictionary<string, string>()
                : new Dictionary<string, string> { { "k", dic == "set" ? "v" : null } };
            Assert.Equal(expected, PayBase.GetDicKey(d, key, fallback));
            // The two-argument overload falls back to an empty string in the same three cases.
            Assert.Equal(expected == "fb" ? "" : expected, PayBase.GetDicKey(d, key));
        }

        [Theory]
        [InlineData(35, true)]
        [InlineData(16, false)]
        public void GetRandomHasTheLengthAndDigitsAsked(int length, bool digitsOnly)
        {
            string s = PayBase.GetRandom(length, digitsOnly);
            Assert.Equal(length, s.Length);
            if (digitsOnly) Assert.Matches("^[0-9]+$", s);
            else Assert.Matches("^[0-9A-Za-z]+$", s);
        }

        [Theory]
        [InlineData("https://pay/x?tranId=T123&amt=1", "T123")]
        [InlineData("tranId=T9", "T9")]
        [InlineData("mytranId=X&tranIdx=Y", "")]
        [InlineData(null, "")]
        public void GetTransIdValueReadsOnlyTheNamedField(string text, string expected)
        {
            // Only a whole field name counts; names that merely contain tranId, such as mytranId
            // or tranIdx, give "", and so does null text.
            Assert.Equal(expected, PayBase.GetTransIdValue(text, "tranId"));
        }

        [Fact]
        public void GetResponsePostsTheBodyAndReadsTheAnswer()
        {
            // The body is posted in GBK; the echo answer is read as UTF-8 and must give the
            // method, the form content type and the body with its non-ASCII character intact.
            using (HttpWebResponse resp = PayBase.GetResponse(gateway.Url + "/echo", "a=1&b=中", Encoding.GetEncoding("GBK")))
            {
                string text = new StreamReader(resp.GetResponseStream(), Encoding.UTF8).ReadToEnd();
                Assert.Equal("POST application/x-www-form-urlencoded a=1&b=中", text);
            }
        }
    }
}
