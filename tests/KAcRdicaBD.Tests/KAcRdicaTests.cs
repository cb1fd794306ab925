/*
 * Runs KAcRdica as a client against AppServerService, hosted inside the test process over net.tcp
 * on loopback, and checks both what each call returns and what reached the service.
 * RecordingService derives from the service to record the Params and Data it receives and to delay
 * some replies. ServerFixture opens one such host that all KAcRdicaTests share, and its Connect
 * gives a client set to the fixture's station and, unless the user is null, logged in.
 * DroppedConnectionTests opens a host per test, then restarts it to drop sessions or shortens one
 * channel's operation timeout, and checks which calls are expected to log in again and retry and
 * which report inactivity. Provider rows live in a static dictionary that every host in the
 * process shares, so tests name their providers with a fresh Guid.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using AppServer;
using KAcRdicaBD;
using Xunit;

// Mono's configuration and WCF are not safe for hosts opened at once: run the classes one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KAcRdicaBD.Tests
{
    /// <summary>
    /// Keeps the Params that AS_GetRecords and the Data that AS_DataRequest receive, so a test can see what crossed.
    /// The "SLOW" statement and the "Slow" providers' updates answer two seconds after they have run.
    /// </summary>
    public class RecordingService : AppServerService
    {
        /// <summary>
        /// Static, so they hold whatever the latest call on any session stored; tests read them
        /// right after their own call, which is sound only because tests run one at a time.
        /// </summary>
        public static object[] LastParams, LastData;

        public override object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result = base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            // The sleep comes after base has already stored the rows, so a caller that times out
            // still has its update applied; the timeout test relies on this to find one row rather
            // than none.
            if (ProviderName.StartsWith("Slow"))
                Thread.Sleep(2000);
            return result;
        }

        public override int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            int result = base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
            // pDataIN[0] is the statement text; the delay holds back only the reply, after base
            // has run.
            if ("SLOW".Equals(pDataIN[0]))
                Thread.Sleep(2000);
            return result;
        }

        public override object AS_DataRequest(string ProviderName, object[] Data)
        {
            // Data as the service received it, after the client's conversion; for example,
            // DBNull.Value from the caller is expected to arrive as { "" }.
            LastData = Data;
            return base.AS_DataRequest(ProviderName, Data);
        }

        public override object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LastParams = Params;
            return base.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params, ref OwnerData);
        }
    }

    /// <summary>
    /// Shared by every test in KAcRdicaTests through IClassFixture: xUnit builds it once before the
    /// class's first test and disposes it after the last one.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Station = "IWcfServicio";

        public readonly string BaseAddress = NewBaseAddress();
        readonly ServiceHost host;

        public ServerFixture()
        {
            // RecordingService rather than AppServerService, so tests can read LastParams and
            // LastData.
            host = AppServerService.Host(typeof(RecordingService), BaseAddress, Station);
        }

        public static string NewBaseAddress()
        {
            // Port 0 lets the OS choose a free loopback port, and the listener is stopped once the
            // port is known; the trailing slash makes new Uri(base, station) append the station as
            // a new segment rather than replace the last one, and the net.tcp scheme makes both
            // Host and ServiceWrapper choose NetTcpBinding.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port + "/";
        }

        public static KAcRdica Connect(string baseAddress, string user)
        {
            KAcRdica server = new KAcRdica();
            server.Set_Appserver(baseAddress, Station);
            // Null skips the login, so a test can start from a session that is not logged in; any
            // non-empty user name is expected to get code 0.
            if (user != null)
            {
                object dataOut;
                string error;
                Assert.Equal(0, server.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
            }
            return server;
        }

        /// <summary>The channel that the KAcRdica holds in its private field.</summary>
        public static IClientChannel Channel(KAcRdica server)
        {
            // Reads the non-public instance field named com; if that field is renamed, GetField
            // gives null and GetValue throws NullReferenceException. The cast holds because
            // channels from ChannelFactory.CreateChannel implement IClientChannel.
            return (IClientChannel)typeof(KAcRdica).GetField("com", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    public class KAcRdicaTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture fixture;

        public KAcRdicaTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The default user ana is what Generic and EjecutarSQL echo back.
        /// </summary>
        KAcRdica Connect(string user = "ana")
        {
            return ServerFixture.Connect(fixture.BaseAddress, user);
        }

        [Fact]
        public void ProgramLogin_ReturnsUserAndSession_OrErrorForEmptyUser()
        {
            using (KAcRdica server = Connect(null))
            {
                object dataOut;
                string error;
                // Connect(null) left the session without a login, so this is its first one;
                // data[1] is the service's session id, a Guid string.
                Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
                object[] data = (object[])dataOut;
                Assert.Equal("ana", data[0]);
                Assert.False(string.IsNullOrEmpty((string)data[1]));
                Assert.Equal("", error);

                // An empty user name is refused with code 1 and the error text.
                Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
                Assert.Equal("Usuario requerido", error);
            }
        }

        [Fact]
        public void Generic_AfterAsignaEmpresa_ReturnsCountAndItems_DBNullAsEmptyString()
        {
            using (KAcRdica server = Connect())
            {
                // Sets the company for this session; Generic then puts user and company ahead of
                // the input items and returns the input's count, 2.
                server.AsignaEmpresa(new object[] { "EMP01" });
                object dataOut;
                Assert.Equal(2, server.Generic(new object[] { "a", 7 }, out dataOut));
                Assert.Equal(new object[] { "ana", "EMP01", "a", 7 }, (object[])dataOut);

                // DBNull.Value is expected to arrive as { "" }, so the count is 1 and a single
                // empty item follows the prefix.
                Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "ana", "EMP01", "" }, (object[])dataOut);
            }
        }

        [Fact]
        public void BuscarFechaServidor_IsServerTime()
        {
            using (KAcRdica server = Connect())
            {
                // A one-second margin on each side covers the round trip; client and service read
                // the same machine clock.
                DateTime before = DateTime.Now.AddSeconds(-1);
                DateTime date = server.BuscarFechaServidor();
                Assert.InRange(date, before, DateTime.Now.AddSeconds(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_HandsCodeToServer()
        {
            using (KAcRdica server = Connect())
            {
                // A Guid keeps the code unique, because Salidas is static and keeps the entries of
                // every test; the lock is the one the service takes when it adds.
                string code = "PRG" + Guid.NewGuid().ToString("N");
                server.ActualizarSalidas(code);
                lock (AppServerService.Salidas)
                    Assert.Contains(code, AppServerService.Salidas);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPathPerProgram()
        {
            using (KAcRdica server = Connect())
            {
                object dataOut;
                // Each code becomes user type + "/" + code + ".exe " + params, for example
                // "ADM/NOM01.exe -x"; the user code ana does not appear.
                server.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "-x", "ADM", "ana", out dataOut);
                Assert.Equal(new object[] { "ADM/NOM01.exe -x", "ADM/CON02.exe -x" }, (object[])dataOut);
            }
        }

        [Fact]
        public void GenerarRMT_ReturnsServerCount()
        {
            using (KAcRdica server = Connect())
                Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsCodeAndData_OrErrorForEmptyText()
        {
            using (KAcRdica server = Connect())
            {
                object dataOut;
                string error;
                // The output echoes the logged-in user and the statement.
                Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana", "SELECT 1" }, (object[])dataOut);
                Assert.Equal("", error);

                Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Sentencia vacia", error);
            }
        }

        [Fact]
        public void ApplyUpdatesAndGetRecords_WrapParamsAndPassThemBack()
        {
            using (KAcRdica server = Connect())
            {
                string provider = "Records" + Guid.NewGuid().ToString("N");
                int errorCount;
                object ownerData = null;
                // Delta is split on newlines into two rows, r1 and r2; the service returns null,
                // and the client is expected to hand back DBNull.Value.
                Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(provider, "r1\nr2", 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);

                int recsOut;
                object parameters = DBNull.Value;
                Assert.Equal("r1\nr2", server.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(2, recsOut);
                // DBNull.Value parameters are expected to be wrapped as { "" }, both as the
                // service received them and as passed back by ref.
                Assert.Equal(new object[] { "" }, parameters);
                Assert.Equal(new object[] { "" }, RecordingService.LastParams);

                parameters = 5;
                // Count 1 with CommandText "2": the filter on rows containing "2" leaves r2,
                // Take(1) keeps it, so RecsOut is 1; the scalar 5 is expected to be wrapped as { 5
                // }.
                Assert.Equal("r2", server.AS_GetRecords(provider, 1, out recsOut, 0, "2", ref parameters, ref ownerData));
                Assert.Equal(1, recsOut);
                Assert.Equal(new object[] { 5 }, parameters);
                Assert.Equal(new object[] { 5 }, RecordingService.LastParams);
            }
        }

        [Fact]
        public void OtherProviderCalls_ReachTheProvider()
        {
            using (KAcRdica server = Connect())
            {
                string provider = "Other" + Guid.NewGuid().ToString("N");
                int errorCount;
                object ownerData = null;
                // Three rows: a1, b2 and a3.
                server.AS_ApplyUpdates(provider, "a1\nb2\na3", 0, out errorCount, ref ownerData);

                Assert.Contains(provider, ((string)server.AS_GetProviderNames()).Split(';'));
                // AS_GetParams gives the row count: 3.
                Assert.Equal(3, server.AS_GetParams(provider, ref ownerData));
                // Row indexes start at 0, so 1 gives b2.
                Assert.Equal("b2", server.AS_RowRequest(provider, 1, 0, ref ownerData));
                Assert.Equal("x;1", server.AS_DataRequest(provider, new object[] { "x", 1 }));
                // DBNull.Value becomes { "" }, which joins to "".
                Assert.Equal("", server.AS_DataRequest(provider, DBNull.Value));
                Assert.Equal(new object[] { "" }, RecordingService.LastData);

                object parameters = null;
                // Removes the rows containing "a" (a1 and a3) and returns the count, 2, through
                // Params; only b2 is left.
                server.AS_Execute(provider, "a", ref parameters, ref ownerData);
                Assert.Equal(2, parameters);
                Assert.Equal(1, server.AS_GetParams(provider, ref ownerData));
            }
        }

        [Fact]
        public void Dispose_ClosesOpenChannel_AbortsFaultedOne()
        {
            KAcRdica server = Connect();
            server.Dispose();
            // After Dispose, any call is expected to throw a COMException whose message contains
            // "Disposed".
            Assert.Contains("Disposed", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);

            // Mono's channels never fault by themselves, so the test faults the one under the proxy.
            server = Connect();
            IClientChannel channel = ServerFixture.Channel(server);
            // The channel is a transparent proxy; the loop faults each CommunicationObject among
            // the real proxy's private fields by invoking the non-public Fault method.
            object proxy = RemotingServices.GetRealProxy(channel);
            foreach (FieldInfo field in proxy.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.GetValue(proxy) is CommunicationObject)
                    typeof(CommunicationObject).GetMethod("Fault", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(field.GetValue(proxy), null);
            Assert.Equal(CommunicationState.Faulted, channel.State);
            // Close on a faulted CommunicationObject throws, while Abort moves it to Closed, so
            // Closed here shows that Dispose is expected to abort a faulted channel.
            server.Dispose();
            Assert.Equal(CommunicationState.Closed, channel.State);
        }

        [Fact]
        public void ServiceFault_ReachesCallerAsComExceptionWithItsText()
        {
            using (KAcRdica server = Connect())
            {
                int recsOut;
                object parameters = DBNull.Value;
                object ownerData = null;
                COMException ex = Assert.Throws<COMException>(() =>
                    server.AS_GetRecords("NoExiste", -1, out recsOut, 0, "", ref parameters, ref ownerData));
                // The fault's text is expected as the whole message, with no prefix.
                Assert.Equal("Proveedor desconocido: NoExiste", ex.Message);
            }
        }
    }

    /// <summary>
    /// Each test hosts its own server, and closes and opens it again to drop the sessions, or lets a call time
    /// out. Under Mono the next call on a dropped session throws TimeoutException, and the channel never faults.
    /// </summary>
    public class DroppedConnectionTests : IDisposable
    {
        /// <summary>
        /// Compared with EndsWith, so the client may put text in front of it.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own port and host.
        /// </summary>
        readonly string baseAddress = ServerFixture.NewBaseAddress();
        ServiceHost host;

        public DroppedConnectionTests()
        {
            host = AppServerService.Host(typeof(RecordingService), baseAddress, ServerFixture.Station);
        }

        void Restart()
        {
            host.Close();
            // Reopens on the same address with plain AppServerService, so there is no recording
            // and no delay; provider rows survive because Providers is static.
            host = AppServerService.Host(typeof(AppServerService), baseAddress, ServerFixture.Station);
        }

        public void Dispose()
        {
            host.Close();
        }

        [Fact]
        public void GetRecords_ReplaysLoginAndRetries_GenericAndFecha_ReportInactivity()
        {
            // Two sessions; other is not called again until after the second restart.
            using (KAcRdica server = ServerFixture.Connect(baseAddress, "ana"))
            using (KAcRdica other = ServerFixture.Connect(baseAddress, "luis"))
            {
                string provider = "Drop" + Guid.NewGuid().ToString("N");
                int errorCount, recsOut;
                object ownerData = null, parameters = DBNull.Value;
                server.AS_ApplyUpdates(provider, "r1", 0, out errorCount, ref ownerData);

                Restart();
                // Expected to succeed: the client logs in again on a new session and retries, and
                // finds r1, which survived the restart.
                Assert.Equal("r1", server.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData));

                Restart();
                object dataOut;
                // Generic and BuscarFechaServidor are expected to report inactivity instead of
                // retrying; other's session was dropped by both restarts.
                Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut)).Message);
                Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => other.BuscarFechaServidor()).Message);
            }
        }

        [Fact]
        public void EjecutarSQLAndApplyUpdates_TimedOutAfterTheServerRan_ReportInactivity_WithoutRunningAgain()
        {
            // The Slow prefix makes RecordingService delay the reply by 2000 ms, well past the 500
            // ms timeout.
            string provider = "Slow" + Guid.NewGuid().ToString("N");
            int errorCount, recsOut;
            object ownerData = null, dataOut, parameters = DBNull.Value;
            string error;
            using (KAcRdica server = ConnectWithShortTimeout())
                Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => server.AS_ApplyUpdates(provider, "r1", 0, out errorCount, ref ownerData)).Message);
            using (KAcRdica server = ConnectWithShortTimeout())
                Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SLOW" }, out dataOut, out error)).Message);
            // With the default timeout, exactly "r1" shows the timed-out update ran once; a retry
            // would have added a second row, giving "r1\nr1".
            using (KAcRdica server = ServerFixture.Connect(baseAddress, "ana"))
                Assert.Equal("r1", server.AS_GetRecords(provider, -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        KAcRdica ConnectWithShortTimeout()
        {
            KAcRdica server = ServerFixture.Connect(baseAddress, "ana");
            // 500 ms against the 2000 ms delay, so the call times out after the service has run.
            ServerFixture.Channel(server).OperationTimeout = TimeSpan.FromMilliseconds(500);
            return server;
        }

        [Fact]
        public void Reconnect_WithoutLogin_FailsWithLoginError()
        {
            using (KAcRdica server = ServerFixture.Connect(baseAddress, null))
            {
                // Opens the session without any login.
                server.AS_GetProviderNames();
                Restart();
                int recsOut;
                object parameters = DBNull.Value, ownerData = null;
                COMException ex = Assert.Throws<COMException>(() =>
                    server.AS_GetRecords("Clientes", -1, out recsOut, 0, "", ref parameters, ref ownerData));
                // Clientes never exists, so "Usuario requerido" rather than "Proveedor
                // desconocido" shows that the expected failure comes from the repeated login,
                // which has no user name to send.
                Assert.Equal("Usuario requerido", ex.Message);
            }
        }
    }
}
