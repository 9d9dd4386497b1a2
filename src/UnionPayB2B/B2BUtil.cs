/*
 * Signs and verifies UnionPay B2B messages, and Sign hands straight to the SDK signer. Validate
 * first checks a certificate chain read from files: the root must verify with its own key and the
 * middle certificate with the root's key. It then looks for the .cer file in the validation
 * directory whose serial number matches the message's certId, and checks that certificate against
 * the middle key and its validity period. Only after that does it run the SDK signature check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.X509;

namespace PaymentLib.UnionPayB2B
{
    /// <summary>
    /// B2B 签名与验签（验签时校验银联证书链：根证书 - 中级证书 - 验签证书）
    /// </summary>
    public class B2BUtil
    {
        /// <summary>
        /// 签名
        /// </summary>
        public static void Sign(Dictionary<string, string> data, string signCertPath, string signCertPwd, Encoding encoding)
        {
            UnionPayLib.SDKUtil.Sign(data, signCertPath, signCertPwd, encoding);
        }

        /// <summary>
        /// 验签：certId 所指的验签证书须由中级证书签发，中级证书须由根证书签发
        /// </summary>
        public static bool Validate(Dictionary<string, string> data, string validateCertDir, string rootCert, string middleCert, Encoding encoding)
        {
            string certId;
            // Without a certId there is nothing to match against, so validation fails at once.
            if (!data.TryGetValue("certId", out certId)) return false;
            try
            {
                X509Certificate root = ReadCert(rootCert), middle = ReadCert(middleCert);
                root.Verify(root.GetPublicKey());
                middle.Verify(root.GetPublicKey());
                foreach (string file in Directory.GetFiles(validateCertDir, "*.cer"))
                {
                    X509Certificate cert = ReadCert(file);
                    // The serial number is compared with certId in its decimal text form.
                    if (cert.SerialNumber.ToString() == certId)
                    {
                        cert.Verify(middle.GetPublicKey());
                        cert.CheckValidity();
                    }
                }
            }
            catch (Exception)
            {
                // A failed Verify or CheckValidity throws. Every exception here, including one
                // from an unreadable file, becomes false.
                return false;
            }
            return UnionPayLib.SDKUtil.Validate(data, validateCertDir, encoding);
        }

        static X509Certificate ReadCert(string path)
        {
            return new X509CertificateParser().ReadCertificate(File.ReadAllBytes(path));
        }
    }
}
