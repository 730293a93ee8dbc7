// Stand-in for the application server (the real one is a whole ERP server and is not rebuilt):
// it hosts IKNmMemgrWCF at net.tcp://localhost:PORT/ over an in-memory SQLite database that all
// sessions share. A provider name is a table name; a row travels as one string, its values
// separated by tabs, and several rows as one string, a row a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmMemgrBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmMemgrWCF
    {
        private static SqliteConnection db;
        private string user;
        private string company;

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8090";
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Query("CREATE TABLE SALIDAS (PROGRAMA TEXT, USUARIO TEXT, EMPRESA TEXT, FECHA TEXT)");
            Query("CREATE TABLE RMT (ID INTEGER PRIMARY KEY, USUARIO TEXT, DATOS TEXT)");
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmMemgrWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            Console.WriteLine("listening on net.tcp://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs sql with values bound as @p1, @p2, ... and returns the rows read, one string a row.
        /// An SQL error becomes a FaultException with its message.
        /// </summary>
        private static List<string> Query(string sql, params object[] values)
        {
            lock (db)
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                    List<string> rows = new List<string>();
                    try
                    {
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                            while (reader.Read())
                                rows.Add(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(c => Convert.ToString(reader.GetValue(c)))));
                    }
                    catch (SqliteException e) { throw new FaultException(e.Message); }
                    return rows;
                }
        }

        private static string Table(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        private static string Item(object[] data, int index)
        {
            return data != null && data.Length > index ? Convert.ToString(data[index]) : "";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Item(pDataIN, 0) == "" || Item(pDataIN, 1) == "")
            {
                Console.WriteLine("login refused: " + Item(pDataIN, 0));
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            user = Item(pDataIN, 0);
            Console.WriteLine("login accepted: " + user);
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Item(pDataIN, 0);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Query(Item(pDataIN, 0), pDataIN.Skip(1).ToArray()).ToArray<object>();
                return 0;
            }
            catch (FaultException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<string> rows = Query(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params);
            if (Count >= 0 && rows.Count > Count)
                rows.RemoveRange(Count, rows.Count - Count);
            RecsOut = rows.Count;
            return string.Join("\n", rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            List<string> errors = new List<string>();
            foreach (string row in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] values = row.Split('\t');
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + (i + 1))) + ")", values);
                }
                catch (FaultException e)
                {
                    errors.Add(e.Message.Replace("\n", " "));
                    if (++ErrorCount > MaxErrors && MaxErrors >= 0)
                        break;
                }
            }
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            return string.Join("\n", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join("\t", Query("SELECT name FROM pragma_table_info(@p1) ORDER BY cid", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Query("SELECT * FROM " + Table(ProviderName)).FirstOrDefault(r => r.Split('\t')[0] == Convert.ToString(Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return string.Join("\t", Data);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Query("INSERT INTO SALIDAS VALUES (@p1, @p2, @p3, @p4)", pStCodProg, user, company, DateTime.Now.ToString("s"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Query("INSERT INTO RMT (USUARIO, DATOS) VALUES (@p1, @p2) RETURNING ID", user, string.Join("\t", pDataIN))[0]);
        }
    }
}
