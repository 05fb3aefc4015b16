/*
 * Runs each KNmMcliq job against one server that is hosted in-process and shared by every test,
 * with each test using its own caller logged in as tester. The database is shared and lasts for
 * the whole run. Each test therefore makes its own table, or filters by its own company or code,
 * so tests do not see each other's rows. Execute asserts success and returns dataOut, while
 * Generic returns the first row's values. Server faults and arguments that are not arrays are
 * expected to reach the test as COMException.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using KNmMcliqBD;
using Xunit;

/// <summary>Each job of KNmMcliq, called as a COM caller does after Set_Appserver and ProgramLogin.</summary>
public class JobTests
{
    /// <summary>
    /// xUnit builds a new JobTests for every test, so each test gets its own session and company,
    /// and the Dispose test closes only its own channel.
    /// </summary>
    readonly KNmMcliq mcliq = Server.Connect(Server.Shared);
    object owner;

    object[] Execute(string sql, params object[] values)
    {
        object dataOut;
        string error;
        // The statement goes first and its values after it, the order in which the server fills
        // the ? marks.
        Assert.Equal(0, mcliq.EjecutarSQL(new object[] { sql }.Concat(values).ToArray(), out dataOut, out error));
        return (object[])dataOut;
    }

    object[] Generic(string sql, params object[] values)
    {
        object dataOut;
        mcliq.Generic(new object[] { sql }.Concat(values).ToArray(), out dataOut);
        return (object[])dataOut;
    }

    [Fact]
    public void ProgramLoginKeepsTheUserAndRefusesAnEmptyOne()
    {
        object dataOut;
        string error;
        // An empty user must give 1 and a message while leaving the login possible; the next call
        // on the same caller still succeeds.
        Assert.Equal(1, mcliq.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
        Assert.NotEmpty(error);
        Assert.Equal(0, mcliq.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.Equal("ana", ((object[])dataOut)[0]);
    }

    [Fact]
    public void ActualizarSalidasRecordsTheCodeWithTheUserAndTheAssignedCompany()
    {
        mcliq.AsignaEmpresa(new object[] { "ACME" });
        mcliq.ActualizarSalidas("SAL01");
        // tester is the user Server.Connect logs in with, and the CODPROG filter keeps out rows
        // written by the example program or other runs.
        Assert.Equal(new object[] { "tester", "ACME" }, Generic("SELECT USUARIO, EMPRESA FROM SALIDAS WHERE CODPROG = ?", "SAL01"));
    }

    [Fact]
    public void GenerarRMTAddsARowPerValue()
    {
        mcliq.AsignaEmpresa(new object[] { "RMTCO" });
        Assert.Equal(2, mcliq.GenerarRMT(new object[] { "R1", "R2" }));
        // Filtering by the company RMTCO keeps out RMT rows from other sessions, so group_concat
        // sees exactly R1,R2.
        Assert.Equal(new object[] { "R1,R2" }, Generic("SELECT group_concat(VALOR) FROM RMT WHERE EMPRESA = ? AND USUARIO = 'tester'", "RMTCO"));
    }

    [Fact]
    public void BuscarFechaServidorReturnsTheServersTime()
    {
        Assert.InRange(mcliq.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void EjecutarSQLRunsTheStatementWithItsValuesAndReturnsSqlErrors()
    {
        Execute("CREATE TABLE T_SQL (ID INTEGER, NOMBRE TEXT)");
        // Both rows come from one statement, so the affected count in dataOut[0] is 2. The SELECT
        // below reads its packet from dataOut[1].
        Assert.Equal(2, Execute("INSERT INTO T_SQL VALUES (?, ?), (?, ?)", 1, "a", 2, "b")[0]);
        Assert.Equal("b", Server.Rows(Execute("SELECT NOMBRE FROM T_SQL WHERE ID = ?", 2)[1]).Rows[0][0]);
        object dataOut;
        string error;
        // An SQL error must give code 1, the message in error, and an empty dataOut.
        Assert.Equal(1, mcliq.EjecutarSQL(new object[] { "SELECT * FROM T_NONE" }, out dataOut, out error));
        Assert.Contains("T_NONE", error);
        Assert.Empty((object[])dataOut);
    }

    [Fact]
    public void GenericReturnsTheValuesOfTheFirstRow()
    {
        object dataOut;
        // The w fills the ?. The second row is dropped, and the first row's two values give the
        // return of 2.
        Assert.Equal(2, mcliq.Generic(new object[] { "SELECT ?, 'x' UNION ALL SELECT 'z', 'y'", "w" }, out dataOut));
        Assert.Equal(new object[] { "w", "x" }, dataOut);
        Assert.Equal(0, mcliq.Generic(new object[] { "SELECT 1 WHERE 0" }, out dataOut));
    }

    [Fact]
    public void BuscarPathProgramaArregloReturnsEachProgramsPath()
    {
        Execute("INSERT INTO PROGRAMAS VALUES (?, ?)", "P1", "/p/uno");
        object dataOut;
        // The unknown NONE keeps its place as an empty string, so the result lines up with the
        // codes given.
        mcliq.BuscarPathProgramaArreglo(new object[] { "NONE", "P1" }, "", "", "", out dataOut);
        Assert.Equal(new object[] { "", "/p/uno" }, dataOut);
    }

    [Fact]
    public void AS_GetProviderNamesListsTheTablesInOrder()
    {
        Execute("CREATE TABLE T_NAMES (ID INTEGER)");
        var names = ((string)mcliq.AS_GetProviderNames()).Split(',');
        Assert.Contains("T_NAMES", names);
        Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
    }

    [Fact]
    public void AS_GetRecordsReturnsTheProvidersRowsOrTheCommandsUpToCount()
    {
        Execute("CREATE TABLE T_REC (ID INTEGER, NOMBRE TEXT)");
        Execute("INSERT INTO T_REC VALUES (1, 'a'), (2, 'b'), (3, 'c')");
        object param = DBNull.Value;
        int recs;
        Assert.Equal(3, Server.Rows(mcliq.AS_GetRecords("T_REC", -1, out recs, 0, null, ref param, ref owner)).Rows.Count);
        Assert.Equal(3, recs);
        param = new object[] { 1 };
        // Rows b and c match ID > 1. Count 1 cuts them to b, and recs reports 1.
        var rows = Server.Rows(mcliq.AS_GetRecords("T_REC", 1, out recs, 0, "SELECT NOMBRE FROM T_REC WHERE ID > ? ORDER BY ID", ref param, ref owner));
        Assert.Equal(1, recs);
        Assert.Equal("b", rows.Rows.Cast<DataRow>().Single()[0]);
    }

    [Fact]
    public void AS_ApplyUpdatesInsertsTheDeltaAndReturnsTheFailedRows()
    {
        Execute("CREATE TABLE T_UPD (ID INTEGER PRIMARY KEY, NOMBRE TEXT)");
        var delta = new DataTable("T_UPD");
        delta.Columns.Add("ID", typeof(int));
        delta.Columns.Add("NOMBRE");
        delta.Rows.Add(1, "a");
        delta.Rows.Add(2, "b");
        int errors;
        // The server returns null when no row fails, and the caller is expected to see that as
        // DBNull.Value.
        Assert.Equal(DBNull.Value, mcliq.AS_ApplyUpdates("T_UPD", Server.Packet(delta), -1, out errors, ref owner));
        Assert.Equal(0, errors);
        delta.Rows.Add(3, "c");
        // Row 1 now breaks the primary key and is the first error. With MaxErrors 0, the loop
        // stops before row 2 because 1 > 0. So ErrorCount is 1, row 3 is never inserted, and T_UPD
        // still holds only a,b.
        Assert.Contains("constraint", (string)mcliq.AS_ApplyUpdates("T_UPD", Server.Packet(delta), 0, out errors, ref owner));
        Assert.Equal(1, errors);
        Assert.Equal(new object[] { "a,b" }, Generic("SELECT group_concat(NOMBRE) FROM T_UPD"));
    }

    [Fact]
    public void AS_GetParamsReturnsTheColumnNames()
    {
        Execute("CREATE TABLE T_PAR (B TEXT, A TEXT)");
        // The names come in declared order, not sorted.
        Assert.Equal("B,A", mcliq.AS_GetParams("T_PAR", ref owner));
    }

    [Fact]
    public void AS_RowRequestReturnsTheRowsWithThatKey()
    {
        Execute("CREATE TABLE T_ROW (ID INTEGER, NOMBRE TEXT)");
        Execute("INSERT INTO T_ROW VALUES (1, 'a'), (2, 'b')");
        // The key is matched against the first column, ID. Index 1 of the single row is NOMBRE.
        Assert.Equal("b", Server.Rows(mcliq.AS_RowRequest("T_ROW", 2, 0, ref owner)).Rows.Cast<DataRow>().Single()[1]);
    }

    [Fact]
    public void AS_ExecuteSetsParamsToTheRowsAffected()
    {
        Execute("CREATE TABLE T_EXE (NOMBRE TEXT)");
        Execute("INSERT INTO T_EXE VALUES ('a'), ('b'), ('a')");
        object param = "a";
        mcliq.AS_Execute("T_EXE", "DELETE FROM T_EXE WHERE NOMBRE = ?", ref param, ref owner);
        // Two rows match a, so the ref param comes back as 2.
        Assert.Equal(2, param);
    }

    [Fact]
    public void AS_DataRequestCountsTheRowsThatMeetTheCondition()
    {
        Execute("CREATE TABLE T_DAT (ID INTEGER)");
        Execute("INSERT INTO T_DAT VALUES (1), (2), (3)");
        // SQLite returns COUNT(*) as a long, so a plain int 2 would not equal it.
        Assert.Equal(2L, mcliq.AS_DataRequest("T_DAT", new object[] { "ID > 1" }));
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        mcliq.Dispose();
        Assert.Throws<COMException>(() => mcliq.BuscarFechaServidor());
    }

    [Fact]
    public void DBNullArgumentsReachTheServerAsEmptyValues()
    {
        object param = DBNull.Value;
        int recs;
        // A DBNull Params is expected to bind the ? as an empty string rather than null.
        Assert.Equal("", Server.Rows(mcliq.AS_GetRecords("RMT", -1, out recs, 0, "SELECT ? AS V", ref param, ref owner)).Rows[0][0]);
        Execute("CREATE TABLE T_NUL (ID INTEGER)");
        Execute("INSERT INTO T_NUL VALUES (1), (2)");
        // A DBNull Data adds no condition, so every row is counted.
        Assert.Equal(2L, mcliq.AS_DataRequest("T_NUL", DBNull.Value));
    }

    [Fact]
    public void FaultsAndNonArrayArgumentsReachTheCallerAsCOMException()
    {
        Assert.Equal("Falta la empresa", Assert.Throws<COMException>(() => mcliq.AsignaEmpresa(new object[] { "" })).Message);
        Assert.Contains("T_NONE", Assert.Throws<COMException>(() => Generic("SELECT * FROM T_NONE")).Message);
        // A single string where an array is expected must fail as COMException before any row is
        // written.
        Assert.Throws<COMException>(() => mcliq.GenerarRMT("R1"));
        Assert.Throws<COMException>(() => mcliq.AS_DataRequest("RMT", "ID > 1"));
        object dataOut;
        Assert.Throws<COMException>(() => mcliq.Generic("SELECT 1", out dataOut));
    }
}
