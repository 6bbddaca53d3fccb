using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRempgBD.Tests
{
    public class KNmRempgTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture server;

        public KNmRempgTests(AppServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Gives a client pointed at the fixture's loopback port and, unless told otherwise,
        /// already logged in, asserting the login returned 0; callers own it and dispose it.
        /// </summary>
        KNmRempg Connect(bool login = true)
        {
            KNmRempg appServer = new KNmRempg();
            appServer.Set_Appserver("127.0.0.1", server.Port);
            if (login)
            {
                Assert.Equal(0, appServer.ProgramLogin(new object[] { "admin", "secret" }, out object dataOut, out string txtError));
            }
            return appServer;
        }

        [Fact]
        public void ProgramLogin_AcceptsUserAndRefusesEmptyUser()
        {
            using KNmRempg appServer = Connect(login: false);

            Assert.Equal(1, appServer.ProgramLogin(new object[] { "", "secret" }, out object refused, out string refusal));
            Assert.Contains("Usuario vacío", refusal);
            Assert.Equal(0, appServer.ProgramLogin(new object[] { "admin", "secret" }, out object reply, out string txtError));
            // An accepted login echoes pDataIN as pDataOUT, so the reply equals the two items
            // sent.
            Assert.Equal(new object[] { "admin", "secret" }, (object[])reply);
        }

        [Fact]
        public void Generic_SendsItemsAndDBNullAsOneEmptyString()
        {
            using KNmRempg appServer = Connect();

            Assert.Equal(3, appServer.Generic(new object[] { "a", 2, "c" }, out object dataOut));
            Assert.Equal(new object[] { "a", 2, "c" }, (object[])dataOut);
            Assert.Equal(1, appServer.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            using KNmRempg appServer = Connect();
            Assert.InRange(appServer.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresa_ReachServer()
        {
            using KNmRempg appServer = Connect();

            appServer.ActualizarSalidas("NM001");
            appServer.AsignaEmpresa(new object[] { "E07" });
            // These calls return nothing, so the server's console log is the only evidence; Show
            // prints arrays in brackets, hence "[E07]".
            Assert.True(server.Printed("ActualizarSalidas(NM001)"));
            Assert.True(server.Printed("AsignaEmpresa([E07])"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOneEntryPerProgram()
        {
            using KNmRempg appServer = Connect();
            appServer.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-F", "A", "admin", out object dataOut);

            object[] paths = (object[])dataOut;
            Assert.Equal(2, paths.Length);
            Assert.Contains("NM001", (string)paths[0]);
            Assert.Contains("NM002", (string)paths[1]);
        }

        [Fact]
        public void GenerarRMT_CountsItemsAndNamesTheTypeOfANonArray()
        {
            using KNmRempg appServer = Connect();

            Assert.Equal(3, appServer.GenerarRMT(new object[] { 1, 2, 3 }));
            // A string where an array is expected is expected to fail as a COMException whose
            // message names InvalidCastException, not to return a count.
            COMException error = Assert.Throws<COMException>(() => appServer.GenerarRMT("RMT"));
            Assert.Contains("System.InvalidCastException", error.Message);
        }

        [Fact]
        public void EjecutarSQL_ReturnsStatementsAndRefusesAnEmptyOne()
        {
            using KNmRempg appServer = Connect();

            Assert.Equal(0, appServer.EjecutarSQL(new object[] { "SELECT 1", "SELECT 2" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1", "SELECT 2" }, (object[])dataOut);
            Assert.Equal(1, appServer.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Contains("vacía", error);
        }

        [Fact]
        public void AppServer_AppliesUpdatesFetchesRecordsAndKeepsParams()
        {
            using KNmRempg appServer = Connect();
            object ownerData = null;

            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("clientes", new object[] { 1, "Ana" }, 0, out int errorCount, ref ownerData));
            appServer.AS_ApplyUpdates("clientes", new object[] { 2, "Luis" }, 0, out errorCount, ref ownerData);
            object parameters = DBNull.Value;
            // A negative Count takes every stored record, so both deltas come back in arrival
            // order and RecsOut is 2.
            object records = appServer.AS_GetRecords("clientes", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, (object[])records);
            Assert.Equal("", parameters);

            object executeParams = new object[] { "Ana" };
            // AS_Execute stores the command text and params on the provider, and AS_GetParams
            // returns them as a two-item array.
            appServer.AS_Execute("clientes", "DELETE FROM CLIENTES WHERE NOMBRE = :NOMBRE", ref executeParams, ref ownerData);
            Assert.Equal(new object[] { "DELETE FROM CLIENTES WHERE NOMBRE = :NOMBRE", new object[] { "Ana" } },
                (object[])appServer.AS_GetParams("clientes", ref ownerData));
        }

        [Fact]
        public void AppServer_AnswersRowDataAndProviderNameRequests()
        {
            using KNmRempg appServer = Connect();
            object ownerData = null;

            // Row and Data are echoed; the RowRequest call also creates the "pedidos" provider,
            // which is the only name this fresh session can list.
            Assert.Equal("fila", appServer.AS_RowRequest("pedidos", "fila", 0, ref ownerData));
            Assert.Equal(new object[] { "" }, (object[])appServer.AS_DataRequest("pedidos", DBNull.Value));
            Assert.Equal("pedidos", appServer.AS_GetProviderNames());
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            using KNmRempg appServer = Connect();

            // After an explicit Dispose a call must fail with COMException, and the second Dispose
            // at the end of the using block must also be tolerated.
            appServer.Dispose();
            Assert.Throws<COMException>(() => appServer.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaults_ReachCallerAsCOMException()
        {
            using KNmRempg appServer = Connect();
            using KNmRempg notLoggedIn = Connect(login: false);
            object ownerData = null;

            // An empty provider name and a session that never logged in each raise a fault on the
            // server, expected as a COMException carrying its text.
            Assert.Contains("proveedor", Assert.Throws<COMException>(() => appServer.AS_GetParams("", ref ownerData)).Message);
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => notLoggedIn.Generic(DBNull.Value, out object dataOut)).Message);
        }

        [Fact]
        public void DroppedSession_RetryingMethodsReconnectAndReplayLogin_OthersReportInactivity()
        {
            using KNmRempg sql = Connect();
            using KNmRempg updates = Connect();
            using KNmRempg records = Connect();
            KNmRempg generic = Connect(); // its channel stays on the ended process, so it is not closed
            object ownerData = null;
            object parameters = "";

            // Every channel opened above now points at ended sessions, and the new process starts
            // each session with no login.
            server.Restart();

            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal(DBNull.Value, updates.AS_ApplyUpdates("clientes", "delta", 0, out int errorCount, ref ownerData));
            // The reconnected session starts with no providers, so no records come back.
            Assert.Empty((object[])records.AS_GetRecords("clientes", -1, out int recsOut, 0, "", ref parameters, ref ownerData));
            // Generic is expected not to retry, reporting the inactivity message instead.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => generic.Generic(DBNull.Value, out dataOut)).Message);
        }

        [Fact]
        public void ProgramLogin_WithNoServerListening_ReturnsZeroWithTheConnectionError()
        {
            using KNmRempg appServer = new KNmRempg();
            // The port was just released by FreePort, so nothing should be listening on it.
            string port = AppServerFixture.FreePort();
            appServer.Set_Appserver("127.0.0.1", port);

            // The test expects a failed connection to still return 0, with the error text naming
            // the port.
            Assert.Equal(0, appServer.ProgramLogin(new object[] { "admin", "secret" }, out object dataOut, out string txtError));
            Assert.Contains(port, txtError);
        }
    }
}
