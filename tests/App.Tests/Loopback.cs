using System.Net;
using System.Net.Sockets;

// Addresses on this machine for the tests' local servers.
static class Loopback
{
    // The root URL of a port on 127.0.0.1 that nothing listens on yet.
    public static string FreeUrl()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }
}
