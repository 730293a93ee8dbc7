/*
 * Drives KNmMemgr against one application server process that the xUnit fixture shares across the
 * whole class, so every test uses the same SQLite database and creates tables under its own names.
 * Login builds a client, queues it for disposal after the test and logs in; Sql runs a statement
 * and fails on its error. Slow makes a call time out on the client while the server still
 * completes it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmMemgrBD.Tests
{
    public class KNmMemgrTests : IClassFixture<AppServerProcess>, IDisposable
    {
        private readonly AppServerProcess server;
        /// <summary>
        /// xUnit builds a new instance of this class for each test and disposes it afterwards, so
        /// this list holds only the current test's clients.
        /// </summary>
        private readonly List<KNmMemgr> opened = new List<KNmMemgr>();
        private object owner;

        public KNmMemgrTests(AppServerProcess server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            foreach (KNmMemgr memgr in opened)
                memgr.Dispose();
        }

        private KNmMemgr Login(string user = "ana")
        {
            KNmMemgr memgr = new KNmMemgr();
            opened.Add(memgr);
            memgr.Set_Appserver("localhost", server.Port);
            object data_out;
            string error;
            Assert.Equal(0, memgr.ProgramLogin(new object[] { user, "secreto" }, out data_out, out error));
            return memgr;
        }

        private static void Sql(KNmMemgr memgr, params object[] data_in)
        {
            object data_out;
            string error;
            // On failure the assertion compares the server's error text with "", so that message
            // shows in the test output instead of a bare 1.
            Assert.Equal("", memgr.EjecutarSQL(data_in, out data_out, out error) == 0 ? "" : error);
        }

        /// <summary>
        /// Makes each insert into table take a few seconds on the server and gives memgr's channel a
        /// short timeout, so memgr's next insert times out on the client and still runs on the
        /// server. Closing a channel whose call timed out stalls Mono's ServiceHost, so memgr is
        /// left open.
        /// </summary>
        private void Slow(KNmMemgr memgr, string table)
        {
            // Each read of the view counts from 1 to 10,000,000 by recursion; IF NOT EXISTS lets
            // several tests call Slow.
            Sql(memgr, "CREATE VIEW IF NOT EXISTS SLOW AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 10000000) SELECT max(x) AS m FROM c");
            // The trigger reads the view after every insert into that table, holding the insert's
            // call on the server. The next statement reaches KNmMemgr's private field com by
            // reflection, so renaming that field makes GetField give null and the statement throw
            // NullReferenceException.
            Sql(memgr, "CREATE TRIGGER SLOW_" + table + " AFTER INSERT ON " + table + " BEGIN SELECT m FROM SLOW; END");
            ((IContextChannel)typeof(KNmMemgr).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(memgr)).OperationTimeout = TimeSpan.FromSeconds(0.5);
            opened.Remove(memgr);
        }

        [Fact]
        public void ProgramLogin_AcceptsOrRefuses_AndDisposeClosesTheChannel()
        {
            KNmMemgr memgr = new KNmMemgr();
            memgr.Set_Appserver("localhost", server.Port);
            object data_out;
            string error;
            // An empty password gives 1 with the server's message, and the same client can still
            // log in afterwards.
            Assert.Equal(1, memgr.ProgramLogin(new object[] { "ana", "" }, out data_out, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
            Assert.Equal(0, memgr.ProgramLogin(new object[] { "ana", "secreto" }, out data_out, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data_out);
            memgr.Dispose();
            Assert.Contains("ObjectDisposed", Assert.Throws<COMException>(() => memgr.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void AS_GetRecords_ReturnsTheProvidersRows_UpToCount()
        {
            KNmMemgr memgr = Login();
            Sql(memgr, "CREATE TABLE PAISES (CODIGO TEXT, NOMBRE TEXT)");
            Sql(memgr, "INSERT INTO PAISES VALUES ('CO', 'Colombia'), ('PE', 'Peru'), ('EC', 'Ecuador')");
            int recs;
            object prms = DBNull.Value;
            // Count 2 of three rows keeps the first two as the server reads them, CO and PE, and
            // recs is 2, not 3.
            Assert.Equal("CO\tColombia\nPE\tPeru", memgr.AS_GetRecords("PAISES", 2, out recs, 0, null, ref prms, ref owner));
            Assert.Equal(2, recs);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsTheRows_AndNoFailuresGivesDBNull()
        {
            KNmMemgr memgr = Login();
            Sql(memgr, "CREATE TABLE BANCOS (CODIGO TEXT, NOMBRE TEXT)");
            int errors;
            // MaxErrors -1 sets no error limit; the server returns null when no row failed, and
            // the client is expected to hand that back as DBNull.
            Assert.Equal(DBNull.Value, memgr.AS_ApplyUpdates("BANCOS", "01\tBogota\n02\tPopular", -1, out errors, ref owner));
            Assert.Equal(0, errors);
            int recs;
            object prms = DBNull.Value;
            Assert.Equal("01\tBogota\n02\tPopular", memgr.AS_GetRecords("BANCOS", -1, out recs, 0, null, ref prms, ref owner));
            Slow(memgr, "BANCOS");
            // The insert outlasts the half-second timeout on the client but still finishes on the
            // server.
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => memgr.AS_ApplyUpdates("BANCOS", "03\tAgrario", -1, out errors, ref owner)).Message);
            // A fresh client reads the table, since memgr's channel holds a timed-out call; row 03
            // being there shows the insert was kept.
            Assert.Equal("01\tBogota\n02\tPopular\n03\tAgrario", Login().AS_GetRecords("BANCOS", -1, out recs, 0, null, ref prms, ref owner));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsParameter()
        {
            KNmMemgr memgr = Login();
            Sql(memgr, "CREATE TABLE CARGOS (NOMBRE TEXT)");
            object prms = "Gerente";
            // A single value rather than an array as Params is bound as @p1.
            memgr.AS_Execute("CARGOS", "INSERT INTO CARGOS VALUES (@p1)", ref prms, ref owner);
            int recs;
            prms = DBNull.Value;
            Assert.Equal("Gerente", memgr.AS_GetRecords("CARGOS", -1, out recs, 0, null, ref prms, ref owner));
        }

        [Fact]
        public void AS_GetProviderNames_AndAS_GetParams()
        {
            KNmMemgr memgr = Login();
            Sql(memgr, "CREATE TABLE AREAS (CODIGO TEXT, NOMBRE TEXT)");
            // The list holds every table of the shared database, including SALIDAS, RMT and other
            // tests' tables, hence Contains rather than Equal.
            Assert.Contains("AREAS", ((string)memgr.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("CODIGO\tNOMBRE", memgr.AS_GetParams("AREAS", ref owner));
        }

        [Fact]
        public void AS_RowRequest_AndAS_DataRequest()
        {
            KNmMemgr memgr = Login();
            Sql(memgr, "CREATE TABLE SEDES (CODIGO TEXT, NOMBRE TEXT)");
            Sql(memgr, "INSERT INTO SEDES VALUES ('1', 'Norte'), ('2', 'Sur')");
            // Row is matched against each row's first column: "2" picks the Sur row.
            Assert.Equal("2\tSur", memgr.AS_RowRequest("SEDES", "2", 0, ref owner));
            Assert.Equal("a\tb", memgr.AS_DataRequest("SEDES", new object[] { "a", "b" }));
        }

        [Fact]
        public void Generic_ReturnsWhatTheServerAnswers()
        {
            object data_out;
            Assert.Equal(2, Login().Generic(new object[] { "x", 5 }, out data_out));
            Assert.Equal(new object[] { "x", 5 }, (object[])data_out);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersTime()
        {
            Assert.InRange(Login().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheExitWithUserAndCompany()
        {
            KNmMemgr memgr = Login("luis");
            // The server keeps user and company per session, so the exit row gets luis and EMP01
            // from this client's earlier calls.
            memgr.AsignaEmpresa(new object[] { "EMP01" });
            memgr.ActualizarSalidas("NOMINA");
            object data_out;
            string error;
            // Filtering on luis, a user no other test logs in with, keeps other rows of the shared
            // table out.
            memgr.EjecutarSQL(new object[] { "SELECT PROGRAMA, USUARIO, EMPRESA FROM SALIDAS WHERE USUARIO = @p1", "luis" }, out data_out, out error);
            Assert.Equal(new object[] { "NOMINA\tluis\tEMP01" }, (object[])data_out);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsAPathForEachProgram()
        {
            object data_out;
            Login().BuscarPathProgramaArreglo(new object[] { "NOMINA", "PERSONAL" }, "/s", "A", "ana", out data_out);
            Assert.Equal(new object[] { "NOMINA.exe /s", "PERSONAL.exe /s" }, (object[])data_out);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheNewRowsId()
        {
            KNmMemgr memgr = Login("rosa");
            // The values are stored tab-joined under the session user, so { "A1", "B2" } reads
            // back after rosa as "rosa\tA1\tB2".
            int id = memgr.GenerarRMT(new object[] { "A1", "B2" });
            object data_out;
            string error;
            memgr.EjecutarSQL(new object[] { "SELECT USUARIO, DATOS FROM RMT WHERE ID = @p1", id }, out data_out, out error);
            Assert.Equal(new object[] { "rosa\tA1\tB2" }, (object[])data_out);
        }

        [Fact]
        public void EjecutarSQL_BindsTheValues_AndReadsTheRowsBack()
        {
            KNmMemgr memgr = Login();
            Sql(memgr, "CREATE TABLE MONEDAS (CODIGO TEXT, NOMBRE TEXT)");
            Sql(memgr, "INSERT INTO MONEDAS VALUES (@p1, @p2)", "COP", "Peso");
            object data_out;
            string error;
            Assert.Equal(0, memgr.EjecutarSQL(new object[] { "SELECT * FROM MONEDAS WHERE CODIGO = @p1", "COP" }, out data_out, out error));
            Assert.Equal(new object[] { "COP\tPeso" }, (object[])data_out);
            Slow(memgr, "MONEDAS");
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => memgr.EjecutarSQL(new object[] { "INSERT INTO MONEDAS VALUES (@p1, @p2)", "USD", "Dolar" }, out data_out, out error)).Message);
            Login().EjecutarSQL(new object[] { "SELECT count(*) FROM MONEDAS WHERE CODIGO = @p1", "USD" }, out data_out, out error);
            // The count arrives as the text "1" because every value is turned into a string; a
            // single USD row shows the timed-out insert ran once.
            Assert.Equal(new object[] { "1" }, (object[])data_out);
        }

        [Fact]
        public void ADroppedSession_IsRebuilt_AndTheLoginReplayed()
        {
            using (AppServerProcess own = new AppServerProcess())
            {
                KNmMemgr memgr = new KNmMemgr();
                memgr.Set_Appserver("localhost", own.Port);
                object data_out;
                string error;
                memgr.ProgramLogin(new object[] { "eva", "secreto" }, out data_out, out error);
                // Restarting on the same port drops memgr's session and the whole in-memory
                // database; Output is cleared so only the new process's log is checked.
                own.Kill();
                own.Output.Clear();
                own.Start();
                int recs;
                object prms = "uno";
                // SELECT @p1 needs no table. Success plus a new "login accepted: eva" line means
                // the client rebuilt its channel and sent the saved login again.
                Assert.Equal("uno", memgr.AS_GetRecords("X", -1, out recs, 0, "SELECT @p1", ref prms, ref owner));
                Assert.Contains("login accepted: eva", own.Output);
            }
        }

        [Fact]
        public void AS_GetRecords_WrapsALoneParam_SendsDBNullAsEmpty_AndHandsBackParamsEmpty()
        {
            KNmMemgr memgr = Login();
            int recs;
            object prms = "uno";
            // A lone string is wrapped as the single value for @p1, and prms then comes back as ""
            // rather than unchanged.
            Assert.Equal("uno", memgr.AS_GetRecords("X", -1, out recs, 0, "SELECT @p1", ref prms, ref owner));
            Assert.Equal("", prms);
            prms = DBNull.Value;
            // SQLite reports typeof "text" for an empty string and "null" for NULL, so "text"
            // shows that DBNull is sent as "".
            Assert.Equal("text", memgr.AS_GetRecords("X", -1, out recs, 0, "SELECT typeof(@p1)", ref prms, ref owner));
        }

        [Fact]
        public void Generic_AndAS_DataRequest_SendDBNullAsEmpty_AndAS_DataRequestLetsABadCastThrough()
        {
            KNmMemgr memgr = Login();
            object data_out;
            // DBNull as pDataIN reaches the server as one empty string, so the echoed length is 1.
            Assert.Equal(1, memgr.Generic(DBNull.Value, out data_out));
            Assert.Equal(new object[] { "" }, (object[])data_out);
            Assert.Equal("", memgr.AS_DataRequest("X", DBNull.Value));
            // A string where AS_DataRequest expects an array throws InvalidCastException straight
            // through, not as a COMException.
            Assert.Throws<InvalidCastException>(() => memgr.AS_DataRequest("X", "a"));
        }

        [Fact]
        public void Failures_ReachTheCallerAsCOMException()
        {
            object data_out;
            string error;
            Assert.Throws<COMException>(() => new KNmMemgr().BuscarFechaServidor());
            KNmMemgr memgr = Login();
            Assert.Throws<COMException>(() => memgr.ProgramLogin("ana", out data_out, out error));
            int recs;
            object prms = DBNull.Value;
            // AS_GetRecords raises the SQL error as a COMException carrying SQLite's text, while
            // EjecutarSQL below returns 1 and puts the same text in error.
            Assert.Contains("no such table: NO_EXISTE", Assert.Throws<COMException>(() => memgr.AS_GetRecords("NO_EXISTE", -1, out recs, 0, null, ref prms, ref owner)).Message);
            Assert.Equal(1, memgr.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out data_out, out error));
            Assert.Contains("no such table: NO_EXISTE", error);
        }
    }
}
