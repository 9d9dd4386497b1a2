using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace PaymentLib.Tests
{
    /// <summary>HttpContexts for notifications, as ASP.NET would hand them to the shop.</summary>
    public static class Web
    {
        /// <summary>Trace reads its settings once, through the current request when there is one: read them first.</summary>
        static Web() { System.Diagnostics.Trace.IndentSize.ToString(); }

        /// <summary>A form POST: the method, the form content type and the body.</summary>
        class PostRequest : SimpleWorkerRequest
        {
            readonly byte[] body;
            public PostRequest(string query, byte[] body, TextWriter output) : base("notify.aspx", query, output) { this.body = body; }
            public override string GetHttpVerbName() { return "POST"; }
            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        /// <summary>A notification in the query string; what the shop writes back goes to output.</summary>
        public static HttpContext Get(string query, TextWriter output = null)
        {
            return HttpContext.Current = new HttpContext(new HttpRequest("notify.aspx", "http://127.0.0.1/notify.aspx", query ?? ""), new HttpResponse(output ?? new StringWriter()));
        }

        /// <summary>A notification posted as a form body in the given encoding.</summary>
        public static HttpContext Post(string body, Encoding encoding, TextWriter output = null, string query = "")
        {
            return HttpContext.Current = new HttpContext(new PostRequest(query, encoding.GetBytes(body), output ?? new StringWriter()));
        }
    }
}
