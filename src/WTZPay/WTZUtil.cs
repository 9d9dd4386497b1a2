/*
 * Loads an X.509 encryption certificate with BouncyCastle and caches its serial number and public
 * key in one static Cert. That key is used for RSA PKCS#1 encryption, and the result is returned
 * as Base64. The first call that finds the cache empty reads the file at the path it is given, and
 * later calls reuse that certificate whatever path they pass.
 */
using System;
using System.Text;
using System.IO;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

using Org.BouncyCastle.Crypto.Parameters;
using UnionPayLib;
namespace PaymentLib.WTZPay
{
    public class Cert
    {
        public AsymmetricKeyParameter key = null;
        public X509Certificate cert = null;
        public String certId = null;
    }
    public class WTZUtil
    {
        /// <summary>
        /// Shared by every caller. It is set by initEncryptCert and never cleared in this class.
        /// </summary>
        private static Cert encryptCert = null;

        public static string GetEncryptCertId(string encryptCertPath)
        {
            return EncryptCertId(encryptCertPath);

        }
        public static String EncryptCertId(String encryptCertPath)
        {
            if (encryptCert == null)

            {

                initEncryptCert(encryptCertPath);

            }

            return encryptCert.certId;
        }



        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string EncryptData(String data, string encryptCertPath, Encoding encoding)
        {
            return EncryptDatas(data, encryptCertPath, encoding);
        }

        public static string EncryptDatas(string dataString, string encryptCertPath, Encoding encoding)
        {
            byte[] bytear = encryptedData(encoding.GetBytes(dataString), encryptCertPath);

           
            return Convert.ToBase64String(bytear);
        }

         

        /// <summary>
        /// 加密。
        /// </summary>
        /// <param name="encData">
        /// 需要加密的数据。
        /// </param>
        /// <returns></returns>
        private static byte[] encryptedData(byte[] encData, string encryptCertPath)
        {
            // RSA with PKCS#1 v1.5 padding encrypts a single block in DoFinal. The input must
            // therefore fit the key size minus 11 bytes; for example, a 2048-bit key allows at
            // most 245 bytes.
            IBufferedCipher cipher = CipherUtilities.GetCipher("RSA/NONE/PKCS1Padding");

            cipher.Init(true, new ParametersWithRandom(GetEncryptKey(encryptCertPath), new SecureRandom()));
            return cipher.DoFinal(encData);
        }

        public static AsymmetricKeyParameter GetEncryptKey(string encryptCertPath)
        {
            if (encryptCert == null)
            {
                initEncryptCert(encryptCertPath);
            }
            return encryptCert.key;
        }
        private static void initEncryptCert(string encryptCertPath)
        {
            FileStream fs = null;
            try
            {
                  fs = new FileStream(encryptCertPath, FileMode.Open, FileAccess.Read);
                  X509Certificate x509Cert = new X509CertificateParser().ReadCertificate(fs);
                Cert cert = new Cert();
                cert.cert = x509Cert;
                // The serial number is rendered as decimal text by BigInteger.ToString.
                cert.certId = x509Cert.SerialNumber.ToString();
                cert.key = x509Cert.GetPublicKey();
                // Assigned only after parsing succeeds. A missing or invalid file throws and
                // leaves the cache empty, so the next call tries again.
                encryptCert = cert;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }


    }
}
