// Stand-in for ChinaUMS's order placement and order query services (not the real service): checks the
// merchant's SHA256withRSA signature (stubs/keys/chinaums_merchant_public.pem), answers from the order
// book in key=value form signed with the ChinaUMS-side test key (stubs/keys/chinaums_bank_private.pem).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        /// <summary>SHA256withRSA over the non-empty fields but sign, sorted by name, joined as name=value with &amp;.</summary>
        ISigner ChinaUmsSigner(bool forSigning, string keyFile, IDictionary<string, string> fields)
        {
            object key = new PemReader(new StringReader(File.ReadAllText(Path.Combine(KeysDir, keyFile)))).ReadObject();
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(forSigning, (AsymmetricKeyParameter)key);
            byte[] text = Encoding.UTF8.GetBytes(string.Join("&", fields.Where(f => !string.IsNullOrEmpty(f.Value) && f.Key != "sign")
                .OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value)));
            signer.BlockUpdate(text, 0, text.Length);
            return signer;
        }

        /// <summary>The merchant's request, or null when its signature fails.</summary>
        Dictionary<string, string> ChinaUmsRequest(GatewayRequest req)
        {
            NameValueCollection form = req.Form(Encoding.UTF8);
            Dictionary<string, string> f = form.AllKeys.ToDictionary(k => k, k => form[k]);
            return ChinaUmsSigner(false, "chinaums_merchant_public.pem", f).VerifySignature(Convert.FromBase64String(f["sign"] ?? "")) ? f : null;
        }

        string ChinaUmsAnswer(Dictionary<string, string> fields)
        {
            fields["sign"] = Convert.ToBase64String(ChinaUmsSigner(true, "chinaums_bank_private.pem", fields).GenerateSignature());
            return string.Join("&", fields.Select(f => f.Key + "=" + HttpUtility.UrlEncode(f.Value ?? "")));
        }

        static Dictionary<string, string> ChinaUmsBadSign()
        {
            return new Dictionary<string, string> { { "respCode", "99" }, { "respMsg", "签名错误" } };
        }

        [Route("/chinaums/pay")]
        string ChinaUmsPay(GatewayRequest req)
        {
            Dictionary<string, string> f = ChinaUmsRequest(req);
            if (f == null) return ChinaUmsAnswer(ChinaUmsBadSign());
            // Nothing is recorded in the order book here: any correctly signed request gets 00 and
            // a new random tranId, and a later query finds only orders that test code added.
            return ChinaUmsAnswer(new Dictionary<string, string> { { "respCode", "00" }, { "respMsg", "成功" }, { "merOrderId", f["merOrderId"] }, { "tranId", Guid.NewGuid().ToString("N") } });
        }

        [Route("/chinaums/query")]
        string ChinaUmsQuery(GatewayRequest req)
        {
            Dictionary<string, string> f = ChinaUmsRequest(req);
            if (f == null) return ChinaUmsAnswer(ChinaUmsBadSign());
            Order o = Orders.Find(f["merOrderId"]);
            if (o == null) return ChinaUmsAnswer(new Dictionary<string, string> { { "respCode", "01" }, { "respMsg", "订单不存在" }, { "merOrderId", f["merOrderId"] } });
            // Refunds held in the order book are not reported here; status is only PAID or WAIT.
            return ChinaUmsAnswer(new Dictionary<string, string> { { "respCode", "00" }, { "respMsg", "成功" }, { "merOrderId", o.OrderNumber },
                { "status", o.Paid ? "PAID" : "WAIT" }, { "transAmt", o.Amount.ToString() }, { "tranId", o.Qid }, { "payTime", o.PaidTime.ToString("yyyyMMddHHmmss") } });
        }
    }
}
