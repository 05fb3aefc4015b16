// Stand-in for the application server: the IKNmMcliqWCF service on one in-memory SQLite database
// shared by all sessions. One instance per session keeps the session's user and company.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmMcliqBD.ServiceReference;

namespace KNmMcliqServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmMcliqService : IKNmMcliqWCF
    {
        static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
        string user, company;

        static KNmMcliqService()
        {
            Db.Open();
            Query("CREATE TABLE PROGRAMAS (CODIGO TEXT PRIMARY KEY, RUTA TEXT); " +
                  "CREATE TABLE SALIDAS (CODPROG TEXT, USUARIO TEXT, EMPRESA TEXT, FECHA DATETIME); " +
                  "CREATE TABLE RMT (VALOR TEXT, USUARIO TEXT, EMPRESA TEXT)");
        }

        /// <summary>Runs sql with values as its ? parameters: the rows it returns, and the records it changed.</summary>
        static DataTable Query(string sql, object[] values, out int affected)
        {
            using (var command = new SqliteCommand(sql, Db))
            {
                foreach (var value in values) command.Parameters.Add(new SqliteParameter { Value = value });
                using (var reader = command.ExecuteReader())
                {
                    var rows = new DataTable("ROWS");
                    rows.Load(reader);
                    affected = reader.RecordsAffected;
                    return rows;
                }
            }
        }

        static DataTable Query(string sql, params object[] values)
        {
            int affected;
            return Query(sql, values, out affected);
        }

        /// <summary>Calls from all sessions take turns on the database; an error goes back as a fault with its message.</summary>
        static T Run<T>(Func<T> operation)
        {
            lock (Db)
            {
                try { return operation(); }
                catch (Exception e) { throw new FaultException(e.Message); }
            }
        }

        /// <summary>The data packet of rows: their XML with its schema.</summary>
        public static string Packet(DataTable rows)
        {
            var text = new StringWriter();
            rows.WriteXml(text, XmlWriteMode.WriteSchema);
            return text.ToString();
        }

        static object[] FirstRow(DataTable rows) =>
            rows.Rows.Count == 0 ? new object[0] : rows.Rows[0].ItemArray.Select(Plain).ToArray();

        static object Plain(object value) => value is DBNull ? null : value;

        static string Value(object[] data, int index) => data != null && data.Length > index ? Convert.ToString(data[index]) : "";

        static object[] Rest(object[] data) => data.Skip(1).ToArray();

        static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        static IEnumerable<string> Columns(string provider) =>
            Query("SELECT * FROM " + Quote(provider) + " LIMIT 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName);

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Value(pDataIN, 0);
            pDataOUT = new object[0];
            pStError = "";
            if (name == "")
            {
                pStError = "Falta el usuario";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            string name = Value(pDataIN, 0);
            if (name == "") throw new FaultException("Falta la empresa");
            company = name;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] result = new object[0];
            string error = "";
            int code = Run(() =>
            {
                try
                {
                    int affected;
                    var rows = Query(Value(pDataIN, 0), Rest(pDataIN), out affected);
                    result = new object[] { affected, Packet(rows) };
                    return 0;
                }
                catch (SqliteException e)
                {
                    error = e.Message;
                    return 1;
                }
            });
            pDataOUT = result;
            pStError = error;
            return code;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Run(() => FirstRow(Query(Value(pDataIN, 0), Rest(pDataIN))));
            return pDataOUT.Length;
        }

        public void ActualizarSalidas(string pStCodProg) =>
            Run(() => Query("INSERT INTO SALIDAS (CODPROG, USUARIO, EMPRESA, FECHA) VALUES (?, ?, ?, ?)", pStCodProg, user, company, DateTime.Now));

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Run(() => pArrPrograma.Select(code =>
                FirstRow(Query("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", code)).FirstOrDefault() ?? "").ToArray());
        }

        public int GenerarRMT(object[] pDataIN) => Run(() =>
        {
            foreach (var value in pDataIN) Query("INSERT INTO RMT (VALOR, USUARIO, EMPRESA) VALUES (?, ?, ?)", value, user, company);
            return pDataIN.Length;
        });

        public object AS_GetProviderNames() =>
            Run(() => string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Rows.Cast<DataRow>().Select(r => r[0])));

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] values = Params ?? new object[0];
            var rows = Run(() => string.IsNullOrEmpty(CommandText) ? Query("SELECT * FROM " + Quote(ProviderName)) : Query(CommandText, values));
            while (Count >= 0 && rows.Rows.Count > Count) rows.Rows.RemoveAt(Count);
            RecsOut = rows.Rows.Count;
            return Packet(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errors = new List<string>();
            Run(() =>
            {
                var delta = new DataTable();
                delta.ReadXml(new StringReader((string)Delta));
                var columns = delta.Columns.Cast<DataColumn>();
                string sql = "INSERT INTO " + Quote(ProviderName) + " (" + string.Join(", ", columns.Select(c => Quote(c.ColumnName))) +
                             ") VALUES (" + string.Join(", ", columns.Select(c => "?")) + ")";
                foreach (DataRow row in delta.Rows)
                {
                    if (MaxErrors >= 0 && errors.Count > MaxErrors) break;
                    try { Query(sql, row.ItemArray.Select(Plain).ToArray()); }
                    catch (SqliteException e) { errors.Add(e.Message); }
                }
                return errors;
            });
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) => Run(() => string.Join(",", Columns(ProviderName)));

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) =>
            Run(() => Packet(Query("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote(Columns(ProviderName).First()) + " = ?", Row)));

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object value = Params;
            int affected = 0;
            Run(() => Query(CommandText, value == null ? new object[0] : new[] { value }, out affected));
            Params = affected;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string condition = Value(Data, 0);
            return Run(() => Query("SELECT COUNT(*) FROM " + Quote(ProviderName) + (condition == "" ? "" : " WHERE " + condition)).Rows[0][0]);
        }
    }
}
