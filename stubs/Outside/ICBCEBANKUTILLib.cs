// Replaces ICBCEBANKUTILLib's B2CUtilClass, ICBC's B2C signing component (a Windows COM library
// that no registry serves): the members ICBCPay calls, with real RSA (SHA1withRSA) signing and
// verifying over the merchant key and certificate and the bank certificate.
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ICBCEBANKUTILLib
{
    /// <summary>
    /// 工行B2C签名组件
    /// </summary>
    public class B2CUtilClass
    {
        private X509Certificate _merCert;
        private X509Certificate _bankCert;
        private AsymmetricKeyParameter _merKey;
        private int _rc;

        /// <summary>
        /// 读入商户证书、工行证书和用密码打开的商户私钥；成功为0，否则为错误代码
        /// </summary>
        public int init(string certFN, string certFNM, string keyFN, string key)
        {
            try
            {
                _rc = 1;
                _merCert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(certFN));
                _rc = 2;
                _bankCert = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(certFNM));
                _rc = 3;
                _merKey = PrivateKeyFactory.DecryptKey((key ?? "").ToCharArray(), File.ReadAllBytes(keyFN));
                _rc = _merCert == null || _bankCert == null ? 4 : 0;
            }
            catch (Exception)
            {
            }
            return _rc;
        }

        /// <summary>
        /// 商户对数据的签名(base64)，失败时为空
        /// </summary>
        public string signC(string data, int length)
        {
            try
            {
                ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
                signer.Init(true, _merKey);
                byte[] bytes = Encoding.Default.GetBytes(data.Substring(0, length));
                signer.BlockUpdate(bytes, 0, bytes.Length);
                _rc = 0;
                return Convert.ToBase64String(signer.GenerateSignature());
            }
            catch (Exception)
            {
                _rc = 5;
                return "";
            }
        }

        /// <summary>
        /// 商户证书(base64)
        /// </summary>
        public string getCert(int type)
        {
            _rc = type == 1 && _merCert != null ? 0 : 6;
            return _rc == 0 ? Convert.ToBase64String(_merCert.GetEncoded()) : "";
        }

        /// <summary>
        /// 最后的错误代码
        /// </summary>
        public int getRC()
        {
            return _rc;
        }

        /// <summary>
        /// 用工行证书验证工行的签名，通过为0
        /// </summary>
        public int verifySignC(string data, int length, string sign, int signLength)
        {
            try
            {
                ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
                signer.Init(false, _bankCert.GetPublicKey());
                byte[] bytes = Encoding.Default.GetBytes(data.Substring(0, length));
                signer.BlockUpdate(bytes, 0, bytes.Length);
                _rc = signer.VerifySignature(Convert.FromBase64String(sign.Substring(0, signLength))) ? 0 : 7;
            }
            catch (Exception)
            {
                _rc = 8;
            }
            return _rc;
        }
    }
}
