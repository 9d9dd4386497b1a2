// Stand-in for CCB's servers: the signing socket server (one GBK line "...&SIGN=hex" in, "Y" or "N"
// out, MD5withRSA with the bank-side test key ccb_bank.pfx), the B2C query (/ccb/query, XML
// DOCUMENT/QUERYORDER), the B2C mode 2 query (/mccb/query, MD5 with ccb_mccb.key) and the QR code
// bills service (/cscanb/bills, JSON dispatched on msgType, MD5 with the app key ccb_cscanb.key).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace PaymentLib.Gateway
{
    public partial class GatewayServer
    {
        static readonly Encoding CcbGbk = Encoding.GetEncoding("GBK");

        /// <summary>Port of CCB's signing socket server on 127.0.0.1.</summary>
        public int CcbSignPort { get; private set; }

        RSA CcbKey(bool priv)
        {
            X509Certificate2 cert = new X509Certificate2(Path.Combine(KeysDir, "ccb_bank.pfx"), "12345678", X509KeyStorageFlags.Exportable);
            return priv ? cert.GetRSAPrivateKey() : cert.GetRSAPublicKey();
        }

        /// <summary>data&amp;SIGN=hex of MD5withRSA over the GBK bytes of data.</summary>
        string CcbSigned(string data)
        {
            byte[] sign = CcbKey(true).SignData(CcbGbk.GetBytes(data), HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            return data + "&SIGN=" + BitConverter.ToString(sign).Replace("-", "").ToLower();
        }

        bool CcbVerify(string line)
        {
            int i = line.LastIndexOf("&SIGN=");
            try
            {
                string hex = line.Substring(i + 6);
                byte[] sign = Enumerable.Range(0, hex.Length / 2).Select(k => Convert.ToByte(hex.Substring(k * 2, 2), 16)).ToArray();
                return i > 0 && CcbKey(false).VerifyData(CcbGbk.GetBytes(line.Substring(0, i)), sign, HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            }
            catch (Exception) { return false; }
        }

        void StartCcbSign()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            CcbSignPort = ((IPEndPoint)server.LocalEndpoint).Port;
            OnStop(server.Stop);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = server.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    using (client)
                    {
                        NetworkStream s = client.GetStream();
                        MemoryStream line = new MemoryStream();
                        byte[] buf = new byte[4096];
                        int n;
                        while (!CcbGbk.GetString(line.ToArray()).EndsWith("\r\n") && (n = s.Read(buf, 0, buf.Length)) > 0) line.Write(buf, 0, n);
                        byte[] answer = CcbGbk.GetBytes(CcbVerify(CcbGbk.GetString(line.ToArray()).TrimEnd('\r', '\n')) ? "Y\r\n" : "N\r\n");
                        s.Write(answer, 0, answer.Length);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>B2C query (TXCODE 410408): MAC is MD5 of the fields with QUPWD left empty.</summary>
        [Route("/ccb/query")]
        string CcbQuery(GatewayRequest req)
        {
            req.ResponseEncoding = CcbGbk;
            req.ContentType = "text/xml";
            var form = req.Form(CcbGbk);
            string mac = string.Join("&", form.AllKeys.Where(k => k != "MAC").Select(k => k + "=" + (k == "QUPWD" ? "" : form[k])));
            if (Md5Hex(Encoding.UTF8.GetBytes(mac)) != form["MAC"])
                return "<DOCUMENT><RETURN_CODE>0130Z1101002</RETURN_CODE><QUERYORDER><retmsg>MAC校验失败</retmsg></QUERYORDER></DOCUMENT>";
            Order o = Orders.Find(form["ORDERID"]);
            if (o == null || form["ORDERDATE"] != o.PaidTime.ToString("yyyyMMdd"))
                return "<DOCUMENT><RETURN_CODE>0130Z1101003</RETURN_CODE><QUERYORDER><retmsg>流水记录不存在</retmsg></QUERYORDER></DOCUMENT>";
            string[] names = { "MERCHANTID", "BRANCHID", "POSID", "ORDERID", "ORDERDATE", "ACCDATE", "AMOUNT", "STATUSCODE", "STATUS", "REFUND" };
            string[] values = { form["MERCHANTID"], form["BRANCHID"], form["POSID"], o.OrderNumber, o.PaidTime.ToString("yyyyMMddHHmmss"), o.PaidTime.ToString("yyyyMMdd"),
                (o.Amount / 100m).ToString("0.00"), o.Paid ? "1" : "0", o.Paid ? "成功" : "失败", (o.Refunded / 100m).ToString("0.00") };
            string signed = CcbSigned(string.Join("&", names.Select((k, i) => k + "=" + values[i])));
            string xml = "<DOCUMENT><RETURN_CODE>000000</RETURN_CODE><QUERYORDER>";
            for (int i = 0; i < names.Length; i++) xml += "<" + names[i] + ">" + values[i] + "</" + names[i] + ">";
            return xml + "<SIGN>" + signed.Substring(signed.LastIndexOf('=') + 1) + "</SIGN></QUERYORDER></DOCUMENT>";
        }

        static string Md5Hex(byte[] data)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "").ToLower();
        }

        /// <summary>MD5(key1=value1&amp;...&amp;key) of the fields but sign, names in ordinal order.</summary>
        string MccbSign(IDictionary<string, string> fields)
        {
            string key = File.ReadAllText(Path.Combine(KeysDir, "ccb_mccb.key")).Trim();
            return Md5Hex(Encoding.UTF8.GetBytes(string.Concat(fields.Where(kv => kv.Key != "sign").OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value + "&")) + key));
        }

        /// <summary>B2C mode 2 query: the document of the paid order, each queryorder signed.</summary>
        [Route("/mccb/query")]
        string MccbQuery(GatewayRequest req)
        {
            req.ContentType = "text/xml";
            var form = req.Form(Encoding.UTF8);
            Dictionary<string, string> fields = form.AllKeys.ToDictionary(k => k, k => form[k]);
            string head = "<?xml version=\"1.0\" encoding=\"utf-8\"?><document><version>1.0.0</version><charset>UTF-8</charset><signMethod>MD5</signMethod>";
            if (form["sign"] != MccbSign(fields))
                return head + "<respCode>94</respCode><respMsg>签名错误</respMsg><recordCount>0</recordCount></document>";
            Order o = Orders.Find(form["orderNumber"]);
            if (o == null)
                return head + "<respCode>14</respCode><respMsg>无此交易</respMsg><recordCount>0</recordCount></document>";
            Dictionary<string, string> q = new Dictionary<string, string>
            {
                { "payType", "B2C" }, { "transType", "01" }, { "merId", form["merId"] }, { "orderNumber", o.OrderNumber }, { "qid", o.Qid },
                { "orderAmount", o.Amount.ToString() }, { "payAmount", o.Amount.ToString() }, { "state", o.Paid ? "1" : "0" }, { "refundAmount", o.Refunded.ToString() },
                { "orderCurrency", "156" }, { "orderTime", o.PaidTime.ToString("yyyyMMddHHmmss") }, { "merReserved1", "" }, { "merReserved2", "" }, { "merReserved3", "" }
            };
            q["sign"] = MccbSign(q);
            return head + "<respCode>00</respCode><respMsg>查询成功</respMsg><recordCount>1</recordCount><queryorders><queryorder>"
                + string.Concat(q.Select(kv => "<" + kv.Key + ">" + kv.Value + "</" + kv.Key + ">")) + "</queryorder></queryorders></document>";
        }

        /// <summary>MD5 of the non-empty fields but sign, key=value&amp;... in ordinal order, then the app key; upper case.</summary>
        string CScanBSign(IDictionary<string, string> fields)
        {
            string key = File.ReadAllText(Path.Combine(KeysDir, "ccb_cscanb.key")).Trim();
            string text = string.Join("&", fields.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
            return Md5Hex(Encoding.UTF8.GetBytes(text + key)).ToUpper();
        }

        /// <summary>QR code bills: getQRCode, updateQRCode, query, refund; every answer is signed.</summary>
        [Route("/cscanb/bills")]
        string CScanBBills(GatewayRequest req)
        {
            req.ContentType = "application/json";
            Dictionary<string, string> r = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(req.Text(Encoding.UTF8));
            Dictionary<string, string> a = new Dictionary<string, string>
            {
                { "msgType", r["msgType"] }, { "msgSrc", r["msgSrc"] }, { "mid", r["mid"] }, { "tid", r["tid"] }, { "instMid", r["instMid"] },
                { "billNo", r["billNo"] }, { "billDate", r["billDate"] }, { "responseTimestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
            };
            string no = r["billNo"], amount;
            Order o = Orders.Find(no);
            if (r["sign"] != CScanBSign(r)) a["errCode"] = "INVALID_SIGN";
            else if (r["msgType"] == "bills.getQRCode" || r["msgType"] == "bills.updateQRCode")
            {
                a["errCode"] = "SUCCESS";
                a["totalAmount"] = r["totalAmount"];
                a["qrCodeId"] = GetHashCode().ToString("x") + DateTime.Now.Ticks.ToString("x");
                a["billQRCode"] = Url + "/cscanb/qrcode?qrId=" + a["qrCodeId"];
            }
            else if (r["msgType"] == "bills.query")
            {
                a["errCode"] = o != null && o.Paid ? "SUCCESS" : "BAD_BILL_NO";
                if (o != null) a["totalAmount"] = o.Amount.ToString();
                if (o != null && o.Paid) a["billStatus"] = "PAID";
            }
            else if (r["msgType"] == "bills.refund" && r.TryGetValue("refundAmount", out amount))
            {
                a["errCode"] = Orders.Refund(no, int.TryParse(amount, out int fen) ? fen : 0) ? "SUCCESS" : "REFUND_FAIL";
                a["refundOrderId"] = r.ContainsKey("refundOrderId") ? r["refundOrderId"] : "";
                a["refundAmount"] = amount;
            }
            else a["errCode"] = "INVALID_REQUEST";
            a["errMsg"] = a["errCode"] == "SUCCESS" ? "成功" : a["errCode"] == "INVALID_SIGN" ? "签名错误" : a["errCode"] == "BAD_BILL_NO" ? "订单不存在或未支付" : a["errCode"] == "REFUND_FAIL" ? "退款被拒绝" : "请求不合法";
            a["sign"] = CScanBSign(a);
            return Newtonsoft.Json.JsonConvert.SerializeObject(a);
        }
    }
}
