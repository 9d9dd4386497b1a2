/*
 * Holds assembly-wide payment settings (app id, merchant id, key and pay URL) in static fields
 * behind static properties. Each value starts as an empty string, and any assignment changes it
 * for every reader in the assembly.
 */
using System.Web;

namespace PaymentLib.Wx{
   internal class WxPayConfig{
       static string appId = "";
       static string mch_id = "";
       static string appKey = "";

       static string pay_url = "";
       public static string Mch_id
       {
           get { return WxPayConfig.mch_id; }
           set { WxPayConfig.mch_id = value; }
       }

       public static string Appid
       {
           get { return WxPayConfig.appId; }
           set { WxPayConfig.appId = value; }
       }

       public static string Appkey
       {
           get { return WxPayConfig.appKey; }
           set { WxPayConfig.appKey = value; }
       }

       public static string Pay_url
       {
           get { return WxPayConfig.pay_url; }
           set { WxPayConfig.pay_url = value; }
       }

    }
}
