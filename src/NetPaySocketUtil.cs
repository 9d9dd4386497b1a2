/*
 * Sends one GBK-encoded line to a TCP server and returns its reply, read until a received chunk
 * ends in a newline. Each call opens and closes its own socket.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class NetPaySocketUtil
{
    //排队机签名函数
    public string exeSign(string IPAddr, int port, string signStr)
    {
       
        Socket g_Client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(IPAddr), port);

        //链接
        try
        {
            g_Client.Connect(ipe);
        }
        catch (SocketException)
        {
            // A failed connection yields null instead of an exception.
            return null;
        }

        signStr += "\r\n";

        //会送数据
        g_Client.Send(Encoding.GetEncoding("GBK").GetBytes(signStr));

        //接收数据
        byte[] buffer = new byte[2048];
        MemoryStream reply = new MemoryStream();
        int r;
        while ((r = g_Client.Receive(buffer)) > 0)
        {
            reply.Write(buffer, 0, r);
            // Only a newline as a chunk's last byte ends the loop.
            if (buffer[r - 1] == '\n') break;
        }

        g_Client.Shutdown(SocketShutdown.Both);
        g_Client.Close();

        // The returned text keeps the trailing line break.
        return Encoding.GetEncoding("GBK").GetString(reply.ToArray());
    }
}
