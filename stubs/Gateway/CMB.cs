// Stand-in for China Merchants Bank's order query service (not the real service): answers
// corpID/orderID/transDate queries from the order book in key=value form (the merchant has no key).
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Web;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        [Route("/cmb/query")]
        string CMBQuery(GatewayRequest req)
        {
            NameValueCollection f = req.Form(Encoding.UTF8);
            Order o = Orders.Find(f["orderID"]);
            if (o == null) return "retCode=1001&retMsg=" + HttpUtility.UrlEncode("订单不存在") + "&orderID=" + HttpUtility.UrlEncode(f["orderID"]);
            return "retCode=0000&retMsg=OK&orderID=" + HttpUtility.UrlEncode(o.OrderNumber) + "&payStatus=" + (o.Paid ? "Y" : "N") +
                "&amount=" + (o.Amount / 100m).ToString("F2", CultureInfo.InvariantCulture) + "&bankSerial=" + HttpUtility.UrlEncode(o.Qid) +
                "&payTime=" + o.PaidTime.ToString("yyyyMMddHHmmss");
        }
    }
}
