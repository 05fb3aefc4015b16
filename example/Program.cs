// Does the COM caller's part: creates KNmMcliq, logs in and runs each job of the library once.
using System;
using System.Data;
using System.IO;
using KNmMcliqBD;

/// <summary>
/// Each step depends on the one before. The server keeps the user from ProgramLogin and the company
/// from AsignaEmpresa per session, and later rows carry both. The database lives as long as the
/// server and is shared by every session, so tables made here outlive this run.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        var mcliq = new KNmMcliq();
        // The host and port come from the first two arguments. Without them it uses localhost and
        // 8090, the port the server program also uses when started without one.
        mcliq.Set_Appserver(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? args[1] : "8090");
        object dataOut, ownerData = null;
        string error;
        // With a non-empty user, the server returns 0 and puts the user and its session id in
        // dataOut. An empty user returns 1 and a message in error.
        int result = mcliq.ProgramLogin(new object[] { "demo", "secret" }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + result + " " + string.Join(", ", (object[])dataOut) + error);
        mcliq.AsignaEmpresa(new object[] { "ACME" });
        Console.WriteLine("AsignaEmpresa: ACME");

        // The table is dropped and made again so that every run starts from the same three rows,
        // even though the database outlives this process.
        mcliq.EjecutarSQL(new object[] { "DROP TABLE IF EXISTS CLIENTES; CREATE TABLE CLIENTES (ID INTEGER PRIMARY KEY, NOMBRE TEXT)" }, out dataOut, out error);
        // The values after the statement fill its ? marks in order. dataOut[0] is the count of
        // changed rows (3 here) and dataOut[1] is the XML packet of any rows returned.
        result = mcliq.EjecutarSQL(new object[] { "INSERT INTO CLIENTES VALUES (?, ?), (?, ?), (?, ?)", 1, "Ana", 2, "Luis", 3, "Eva" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL: " + result + ", " + ((object[])dataOut)[0] + " rows inserted" + error);
        Console.WriteLine("AS_GetProviderNames: " + mcliq.AS_GetProviderNames());

        int count;
        // Count -1 means no limit. The CommandText is empty, so the server reads the whole table
        // and parameters go unused.
        object parameters = DBNull.Value;
        Print("AS_GetRecords CLIENTES", mcliq.AS_GetRecords("CLIENTES", -1, out count, 0, "", ref parameters, ref ownerData));
        var delta = new DataTable("CLIENTES");
        delta.Columns.Add("ID", typeof(int));
        delta.Columns.Add("NOMBRE");
        delta.Rows.Add(4, "Raul");
        var packet = new StringWriter();
        delta.WriteXml(packet, XmlWriteMode.WriteSchema);
        // The server inserts each row of the delta into the columns it names. MaxErrors -1 tries
        // every row, so count is 0 and failed is empty when none fail.
        object failed = mcliq.AS_ApplyUpdates("CLIENTES", packet.ToString(), -1, out count, ref ownerData);
        Console.WriteLine("AS_ApplyUpdates: " + count + " rows failed " + failed);
        Console.WriteLine("AS_GetParams: " + mcliq.AS_GetParams("CLIENTES", ref ownerData));
        // The 2 is matched against the table's first column, ID, so this prints the row 2 | Luis.
        Print("AS_RowRequest 2", mcliq.AS_RowRequest("CLIENTES", 2, 0, ref ownerData));
        parameters = "Eva";
        // parameters fills the ? and comes back as the count of changed rows: Eva becomes Eva! and
        // parameters becomes 1.
        mcliq.AS_Execute("CLIENTES", "UPDATE CLIENTES SET NOMBRE = NOMBRE || '!' WHERE NOMBRE = ?", ref parameters, ref ownerData);
        Console.WriteLine("AS_Execute: " + parameters + " rows updated");
        // The text is put after WHERE. IDs 2, 3 and 4 meet it, so this prints 3.
        Console.WriteLine("AS_DataRequest: " + mcliq.AS_DataRequest("CLIENTES", new object[] { "ID > 1" }) + " rows with ID > 1");

        // Only the first row is returned, and result is its count of values. Here that is 2, with
        // values 3 and Luis, which sorts after Eva! and Ana.
        result = mcliq.Generic(new object[] { "SELECT COUNT(*), MAX(NOMBRE) FROM CLIENTES WHERE ID < ?", 4 }, out dataOut);
        Console.WriteLine("Generic: " + result + " values: " + string.Join(", ", (object[])dataOut));
        Console.WriteLine("BuscarFechaServidor: " + mcliq.BuscarFechaServidor());
        mcliq.EjecutarSQL(new object[] { "INSERT OR REPLACE INTO PROGRAMAS VALUES (?, ?)", "NOM01", "/programas/nomina.exe" }, out dataOut, out error);
        // Each code gives its path in the same place. XX has no PROGRAMAS row, so it gives an
        // empty string.
        mcliq.BuscarPathProgramaArreglo(new object[] { "NOM01", "XX" }, "", "", "", out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo NOM01, XX: " + string.Join(", ", (object[])dataOut));
        mcliq.ActualizarSalidas("NOM01");
        Console.WriteLine("GenerarRMT: " + mcliq.GenerarRMT(new object[] { "A1", "B2" }) + " rows");
        mcliq.EjecutarSQL(new object[] { "SELECT CODPROG, USUARIO, EMPRESA FROM SALIDAS UNION ALL SELECT VALOR, USUARIO, EMPRESA FROM RMT" }, out dataOut, out error);
        // Index 1 of dataOut is the packet. These rows keep growing from one run to the next
        // because SALIDAS and RMT are never cleared.
        Print("ActualizarSalidas and GenerarRMT rows", ((object[])dataOut)[1]);
        mcliq.Dispose();
        Console.WriteLine("Dispose: done");
    }

    static void Print(string title, object packet)
    {
        var rows = new DataTable();
        rows.ReadXml(new StringReader((string)packet));
        Console.WriteLine(title + ":");
        foreach (DataRow row in rows.Rows) Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
    }
}
