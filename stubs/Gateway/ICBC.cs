// Stand-in for ICBC's servers: the signing server (INFOSEC_SIGN/1.0), which signs a packet with the
// merchant's test key as PKCS#7, and the NC gateway's servlet for the query (B2CPAYINF) and the
// refund (EBUSCOM, signed by the signing server), answering "reqData=" and base64 GBK XML.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        static readonly Encoding IcbcGbk = Encoding.GetEncoding("GBK");

        X509Certificate IcbcMerchantCert()
        {
            return new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(KeysDir, "icbc_merchant.crt")));
        }

        /// <summary>The signing server: the posted packet, signed with the merchant key (password 12345678).</summary>
        [Route("/icbc/sign")]
        string IcbcSign(GatewayRequest req)
        {
            req.ResponseEncoding = IcbcGbk;
            CmsSignedDataGenerator gen = new CmsSignedDataGenerator();
            // The merchant key's password 12345678 is fixed in this stub, and the posted body is
            // signed whatever it contains.
            gen.AddSigner(PrivateKeyFactory.DecryptKey("12345678".ToCharArray(), File.ReadAllBytes(Path.Combine(KeysDir, "icbc_merchant.key"))), IcbcMerchantCert(), CmsSignedGenerator.DigestSha1);
            byte[] signed = gen.Generate(new CmsProcessableByteArray(req.Body), true).GetEncoded();
            return "<html><body><result>0</result><sign>" + Convert.ToBase64String(signed) + "</sign></body></html>";
        }

        /// <summary>The NC gateway: reqData is plain XML for B2CPAYINF and the signing server's packet for EBUSCOM.</summary>
        [Route("/icbc/servlet/ICBCCMPAPIReqServlet")]
        string IcbcNC(GatewayRequest req)
        {
            req.ResponseEncoding = IcbcGbk;
            string text = req.Text(IcbcGbk);
            string code = req.Form(IcbcGbk)["TransCode"];
            string data = text.Substring(text.IndexOf("reqData=") + 8);
            XmlDocument doc = new XmlDocument();
            try
            {
                if (code == "EBUSCOM")
                {
                    CmsSignedData signed = new CmsSignedData(Convert.FromBase64String(data));
                    IEnumerator signer = signed.GetSignerInfos().GetSigners().GetEnumerator();
                    // Only the first signer in the packet is checked, and only against the
                    // merchant certificate file.
                    if (!signer.MoveNext() || !((SignerInformation)signer.Current).Verify(IcbcMerchantCert())) throw new Exception();
                    MemoryStream content = new MemoryStream();
                    signed.SignedContent.Write(content);
                    data = IcbcGbk.GetString(content.ToArray());
                }
                else if (code != "B2CPAYINF") throw new Exception();
                doc.LoadXml(data);
            }
            catch (Exception)
            {
                return "errorCode=1&errorMsg=报文校验失败";
            }
            string num = IcbcNode(doc, code == "EBUSCOM" ? "OrderNum" : "QryOrderNum");
            string seq = IcbcNode(doc, "fSeqno");
            int amount;
            int.TryParse(IcbcNode(doc, "PayAmt"), out amount);
            Order o = Orders.Find(num);
            bool ok = code == "EBUSCOM" ? Orders.Refund(num, amount) : o != null && o.Paid;
            DateTime now = DateTime.Now;
            string xml = "<?xml version=\"1.0\" encoding=\"GBK\"?><CMS><eb><pub><TransCode>" + code + "</TransCode><CIS>" + IcbcNode(doc, "CIS") + "</CIS><BankCode>" + IcbcNode(doc, "BankCode")
                + "</BankCode><ID>" + IcbcNode(doc, "ID") + "</ID><TranDate>" + now.ToString("yyyyMMdd") + "</TranDate><TranTime>" + now.ToString("HHmmssfff") + "</TranTime><fSeqno>" + seq + "</fSeqno>";
            // RetCode is only 0 or 1 here: a refused refund and an unknown or unpaid order both
            // give 1.
            if (!ok)
                xml += "<RetCode>1</RetCode><RetMsg>" + (code == "EBUSCOM" ? "退款被拒绝" : "订单不存在或未支付") + "</RetMsg></pub>";
            else if (code == "EBUSCOM")
                xml += "<RetCode>0</RetCode></pub><out><OrderNum>" + num + "</OrderNum><PayAmt>" + amount + "</PayAmt><SerialNo>R" + seq + "</SerialNo><Result>1</Result></out>";
            else
                xml += "<RetCode>0</RetCode></pub><out><OrderNum>" + num + "</OrderNum><OrderAmt>" + o.Amount + "</OrderAmt><SerialNo>" + o.Qid + "</SerialNo><TranDate>" + o.PaidTime.ToString("yyyyMMdd")
                    + "</TranDate><TranTime>" + o.PaidTime.ToString("HHmmssfff") + "</TranTime><Result>1</Result></out>";
            return "reqData=" + Convert.ToBase64String(IcbcGbk.GetBytes(xml + "</eb></CMS>"));
        }

        static string IcbcNode(XmlDocument doc, string name)
        {
            XmlNodeList list = doc.GetElementsByTagName(name);
            return list.Count > 0 ? list[0].InnerText : "";
        }
    }
}
