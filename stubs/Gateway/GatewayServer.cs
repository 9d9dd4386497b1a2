// Stand-in for the banks' payment servers (gateways, query and refund services), so that
// PaymentLib's jobs can run here. It is not a bank: each bank's routes live in a file of their
// own beside this one, as methods of this partial class marked [Route("/<bank>/<operation>")].
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

namespace PaymentLib.Gateway
{
    /// <summary>Marks a method of GatewayServer as the handler of one path.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) { Path = path; }
        public string Path { get; private set; }
    }

    /// <summary>An order the stand-in knows: amount in fen, whether it is paid, how much is refunded.</summary>
    public class Order
    {
        public string OrderNumber { get; set; }
        public int Amount { get; set; }
        public bool Paid { get; set; }
        public int Refunded { get; set; }
        public DateTime PaidTime { get; set; }
        /// <summary>The bank's transaction id for this order.</summary>
        public string Qid { get; set; }
    }

    /// <summary>The order book. It starts empty; only test code puts a paid order into it.</summary>
    public class OrderBook
    {
        readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();

        /// <summary>Records a paid order (test code only).</summary>
        public Order AddPaid(string orderNumber, int amount)
        {
            lock (orders)
            {
                Order o = new Order { OrderNumber = orderNumber, Amount = amount, Paid = true, PaidTime = DateTime.Now, Qid = "Q" + orderNumber };
                orders[orderNumber] = o;
                return o;
            }
        }

        /// <summary>The order, or null when the stand-in does not know it.</summary>
        public Order Find(string orderNumber)
        {
            lock (orders)
            {
                Order o;
                return orderNumber != null && orders.TryGetValue(orderNumber, out o) ? o : null;
            }
        }

        /// <summary>Refunds part of a paid order; false for an unknown or unpaid order or more than is left.</summary>
        public bool Refund(string orderNumber, int amount)
        {
            lock (orders)
            {
                Order o = Find(orderNumber);
                if (o == null || !o.Paid || amount <= 0 || o.Refunded + amount > o.Amount) return false;
                o.Refunded += amount;
                return true;
            }
        }
    }

    /// <summary>What a route gets: the request, its body, and where its answer's type and encoding are set.</summary>
    public class GatewayRequest
    {
        public HttpListenerRequest Raw { get; set; }
        public byte[] Body { get; set; }
        /// <summary>Content type of the answer.</summary>
        public string ContentType { get; set; } = "text/plain";
        /// <summary>Encoding of the answer.</summary>
        public Encoding ResponseEncoding { get; set; } = Encoding.UTF8;

        public string Text(Encoding encoding) { return encoding.GetString(Body); }

        /// <summary>The form fields of a url-encoded body, or of the query string when the body is empty.</summary>
        public NameValueCollection Form(Encoding encoding)
        {
            return Body.Length > 0 ? HttpUtility.ParseQueryString(Text(encoding), encoding) : HttpUtility.ParseQueryString(Raw.Url.Query, encoding);
        }
    }

    /// <summary>The stand-in host: HttpListener on http://127.0.0.1:port/ and the routes of every bank file.</summary>
    public partial class GatewayServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, MethodInfo> routes = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        readonly List<Action> stops = new List<Action>();

        public OrderBook Orders { get; private set; }
        public int Port { get; private set; }
        /// <summary>http://127.0.0.1:port</summary>
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>Folder of the bank-side and merchant test keys.</summary>
        public string KeysDir { get; set; }

        public GatewayServer(int port, string keysDir)
        {
            Port = port;
            KeysDir = keysDir;
            Orders = new OrderBook();
            foreach (MethodInfo m in Methods())
            {
                foreach (RouteAttribute r in m.GetCustomAttributes(typeof(RouteAttribute), false))
                {
                    routes[r.Path] = m;
                }
            }
        }

        /// <summary>Starts listening; the banks' extra servers start with it.</summary>
        public void Start()
        {
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
            foreach (MethodInfo m in Methods())
            {
                if (m.Name.StartsWith("Start") && m.Name != "Start" && m.GetParameters().Length == 0) m.Invoke(this, null);
            }
        }

        IEnumerable<MethodInfo> Methods()
        {
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return m;
            }
        }

        /// <summary>Registers what Dispose must stop (used by servers beside the HTTP one).</summary>
        protected void OnStop(Action stop) { stops.Add(stop); }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                MemoryStream body = new MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                GatewayRequest req = new GatewayRequest { Raw = ctx.Request, Body = body.ToArray() };
                MethodInfo m;
                string answer;
                if (routes.TryGetValue(ctx.Request.Url.AbsolutePath, out m))
                {
                    answer = (string)m.Invoke(this, new object[] { req });
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    answer = "no route " + ctx.Request.Url.AbsolutePath;
                }
                byte[] bytes = req.ResponseEncoding.GetBytes(answer ?? "");
                ctx.Response.ContentType = req.ContentType + "; charset=" + req.ResponseEncoding.WebName;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                ctx.Response.StatusCode = 500;
                byte[] bytes = Encoding.UTF8.GetBytes(e.ToString());
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            foreach (Action stop in stops) stop();
            listener.Close();
        }

        /// <summary>Runs the stand-in alone: PaymentLib.Gateway.exe [port] [keysDir]</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8600;
            string keys = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys");
            using (GatewayServer server = new GatewayServer(port, keys))
            {
                server.Start();
                Console.WriteLine("Gateway stand-in listening on " + server.Url + " (Ctrl+C to stop)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
