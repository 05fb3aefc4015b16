/*
 * Checks how a caller behaves after the server host it logged in on is closed and a new host opens
 * on the same port. The constructor logs in, closes the first host and opens the second, so every
 * test starts with a channel whose session is gone. The tests expect some jobs to log in again on
 * a new channel at once. Others should first raise an inactivity message and succeed on the next
 * call. ProgramLogin should return 0 with an error text, and Dispose closes the second host.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmMcliqBD;
using Xunit;

/// <summary>Callers logged in before the application server restarted.</summary>
public class RestartTests : IDisposable
{
    readonly int port = Server.FreePort();
    readonly ServiceHost host;
    readonly KNmMcliq caller;
    object owner, dataOut;
    string error;

    public RestartTests()
    {
        var first = KNmMcliqServer.Program.Host(port);
        // The login uses restarted so that the SALIDAS check below can tell that the new session
        // logged in again as the same user.
        caller = Server.Connect(port, "restarted");
        first.Close();
        host = KNmMcliqServer.Program.Host(port);
    }

    public void Dispose() => host.Close();

    [Fact]
    public void AS_GetRecordsLogsInAgainOnANewChannel()
    {
        object param = "ok";
        int recs;
        Assert.Equal("ok", Server.Rows(caller.AS_GetRecords("RMT", -1, out recs, 0, "SELECT ? AS V", ref param, ref owner)).Rows[0][0]);
        // This row is written on the new channel, so USUARIO shows whether the repeated login kept
        // the user.
        caller.ActualizarSalidas("RESTART");
        caller.Generic(new object[] { "SELECT USUARIO FROM SALIDAS WHERE CODPROG = 'RESTART'" }, out dataOut);
        Assert.Equal(new object[] { "restarted" }, dataOut);
    }

    [Fact]
    public void AS_ApplyUpdatesRaisesTheTimeoutAndLogsInAgainOnANewChannel()
    {
        var delta = new DataTable("RMT");
        delta.Columns.Add("VALOR");
        delta.Rows.Add("after restart");
        int errors;
        Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => caller.AS_ApplyUpdates("RMT", Server.Packet(delta), -1, out errors, ref owner)).Message);
        // The same delta succeeds on the second call, which runs on the new channel.
        Assert.Equal(DBNull.Value, caller.AS_ApplyUpdates("RMT", Server.Packet(delta), -1, out errors, ref owner));
    }

    [Fact]
    public void EjecutarSQLRaisesTheTimeoutAndLogsInAgainOnANewChannel()
    {
        Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => caller.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
        Assert.Equal(0, caller.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
    }

    [Fact]
    public void ProgramLoginReportsTheDroppedConnectionInsteadOfThrowing()
    {
        Assert.Equal(0, caller.ProgramLogin(new object[] { "restarted", "secret" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void ACallThatDoesNotRetryRaisesTheInactivityText()
    {
        Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => caller.BuscarFechaServidor()).Message);
    }
}
