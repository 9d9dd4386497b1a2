/*
 * Builds a PayLib for UnionPay with MD5 signing and prints the HTML payment form for one order. It
 * then queries that same order number and prints the returned type and message. The gateway base
 * address and the keys folder come from the first two arguments, with local defaults. The signing
 * key is read from a file in the keys folder. The front-pay, back and query addresses are all
 * built on the one gateway base.
 */
using System;
using System.IO;
using PaymentLib;

namespace PaymentLib.Example
{
    /// <summary>
    /// Configures PayLib for UnionPay against the gateway stand-in, starts a payment and asks how it stands.
    /// Usage: Example.exe [gateway url] [keys folder]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // A missing argument falls back to the default. Giving only the gateway keeps the
            // default keys folder.
            string gateway = args.Length > 0 ? args[0] : "http://127.0.0.1:8600";
            string keys = args.Length > 1 ? args[1] : "stubs/keys";

            // Trim removes the trailing newline a key file usually carries, so it does not become
            // part of the MD5 key.
            PayLib pay = new PayLib(new PayBaseInfo
            {
                BankType = BankType.UnionPay,
                MerId = "898000000000001",
                MerName = "Example shop",
                Sign = File.ReadAllText(Path.Combine(keys, "union_md5.key")).Trim(),
                SignMethod = "MD5",
                Charset = "UTF-8",
                FrontPayUri = gateway + "/union/front",
                RefoundUri = gateway + "/union/back",
                SchUri = gateway + "/union/query",
                FrontEndUrl = "http://shop.example/return",
                BackEndUrl = "http://shop.example/notify",
            });

            // The order number is local time to the second, for example "yyyyMMddHHmmss" gives 14
            // digits. Two runs in the same second reuse one number.
            string orderNumber = DateTime.Now.ToString("yyyyMMddHHmmss");
            string form = pay.Pay(new PayInfo
            {
                OrderNumber = orderNumber,
                OrderTime = DateTime.Now,
                Je = 1000,
                SpName = "Example book",
                Ip = "127.0.0.1",
                TimeOut = TimeSpan.FromMinutes(30),
            });
            Console.WriteLine("Payment form for the shopper's browser:");
            Console.WriteLine(form);

            // The query sends the same order number but a fresh OrderTime, not the time passed to
            // Pay.
            CallBackInfo status = pay.Sch(new SchInfo { OrderNumber = orderNumber, OrderTime = DateTime.Now });
            Console.WriteLine("Query: " + status.Type + " " + status.Msg);
        }
    }
}
