using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PaymentLib.Gateway;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaymentLib.Tests
{
    /// <summary>Starts the gateway stand-in in process on a free port, once for all tests that use it.</summary>
    public class GatewayFixture : IDisposable
    {
        public GatewayServer Server { get; private set; }

        public GatewayFixture()
        {
            Server = new TestGateway(FreePort(), KeysDir);
            Server.Start();
        }

        public string Url { get { return Server.Url; } }
        public OrderBook Orders { get { return Server.Orders; } }

        public static string KeysDir { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys"); } }

        public static string Key(string name) { return Path.Combine(KeysDir, name); }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() { Server.Dispose(); }
    }

    /// <summary>The stand-in with one route of the tests' own, which answers what it was sent.</summary>
    class TestGateway : GatewayServer
    {
        public TestGateway(int port, string keys) : base(port, keys) { }

        [Route("/echo")]
        string Echo(GatewayRequest req)
        {
            return req.Raw.HttpMethod + " " + req.Raw.ContentType + " " + req.Text(System.Text.Encoding.GetEncoding("GBK"));
        }
    }

    [CollectionDefinition("Gateway")]
    public class GatewayCollection : ICollectionFixture<GatewayFixture> { }
}
