using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmMcliqBD;

/// <summary>Hosts the stand-in application server in-process and connects callers to it as a COM caller does.</summary>
static class Server
{
    /// <summary>The port of a host that the job tests share.</summary>
    public static readonly int Shared = Start();

    static int Start()
    {
        int port = FreePort();
        KNmMcliqServer.Program.Host(port);
        return port;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static KNmMcliq Connect(int port, string user = "tester")
    {
        var mcliq = new KNmMcliq();
        mcliq.Set_Appserver("localhost", port.ToString());
        object dataOut;
        string error;
        mcliq.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error);
        return mcliq;
    }

    public static DataTable Rows(object packet)
    {
        var rows = new DataTable();
        rows.ReadXml(new StringReader((string)packet));
        return rows;
    }

    public static string Packet(DataTable rows) => KNmMcliqServer.KNmMcliqService.Packet(rows);
}
