using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KSoMatrlBD;
using Xunit;

namespace KSoMatrlBD.Tests
{
    [Collection("Servidor")]
    public class KSoMatrlTests
    {
        private readonly Servidor servidor;

        /// <summary>
        /// xUnit passes the one fixture instance created for the collection and disposes it after
        /// the collection's last test, which kills the server.
        /// </summary>
        public KSoMatrlTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_acepta_y_rechaza()
        {
            using var cliente = new KSoMatrl();
            cliente.Set_Appserver(servidor.Direccion, "KSoMatrl");
            // An empty user makes the server return 1 with its own error text, which the client is
            // expected to pass through unchanged.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out _, out string error));
            Assert.Equal("Usuario o clave vacíos", error);

            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void Generic_devuelve_los_datos()
        {
            using var cliente = servidor.Conectar();
            Assert.Equal(2, cliente.Generic(new object[] { "a", "b" }, out object datos));
            Assert.Equal(new object[] { "a", "b" }, datos);
            // DBNull.Value stands for no data from the COM host. Because the server echoes what it
            // received and returns its length, the result 1 with { "" } shows the client is
            // expected to send a one-element array holding an empty string.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_fecha_del_servidor()
        {
            using var cliente = servidor.Conectar();
            var fecha = cliente.BuscarFechaServidor();
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_AsignaEmpresa_y_GenerarRMT()
        {
            using var cliente = servidor.Conectar();
            cliente.ActualizarSalidas("NOMINA");
            cliente.AsignaEmpresa(new object[] { "01" });
            // The server returns the number of elements it received, three here.
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "01", "2026", "12" }));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_una_ruta_por_programa()
        {
            using var cliente = servidor.Conectar();
            cliente.BuscarPathProgramaArreglo(new object[] { "nomina", "cargos" }, "-a", "U", "ana", out object rutas);
            // The server builds each path as the name + ".exe " + the parameter string, so
            // "nomina" with "-a" gives "nomina.exe -a".
            Assert.Equal(new object[] { "nomina.exe -a", "cargos.exe -a" }, rutas);
        }

        [Fact]
        public void EjecutarSQL_ejecuta_y_rechaza_la_sentencia_vacia()
        {
            using var cliente = servidor.Conectar();
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out object datos, out string error));
            Assert.Equal(new object[] { "select 1" }, datos);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            using var cliente = servidor.Conectar();
            // The expected order is the one in which Servidor passes the providers on the server's
            // command line.
            Assert.Equal("Empleados,Cargos", cliente.AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords()
        {
            using var cliente = servidor.Conectar();
            object ownerData = null;
            // The server stores each delta as one row and returns null, which the test expects to
            // reach the caller as DBNull.Value. No other test in this shared collection writes to
            // Empleados, which keeps the count below at exactly two.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Empleados", new object[] { 1, "Ana" }, 0, out int errores, ref ownerData));
            cliente.AS_ApplyUpdates("Empleados", new object[] { 2, "Luis" }, 0, out errores, ref ownerData);

            object parametros = DBNull.Value;
            var filas = cliente.AS_GetRecords("Empleados", -1, out int cuantas, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, filas);
            Assert.Equal(2, cuantas);
            // The server leaves the parameters alone, yet the test expects the DBNull.Value sent
            // in to come back as an empty string.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_DataRequest_AS_RowRequest_AS_Execute_y_AS_GetParams()
        {
            using var cliente = servidor.Conectar();
            // As with Generic, DBNull.Value is expected to travel as a one-element array holding
            // an empty string, which the server returns as it is.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("Cargos", DBNull.Value));
            object ownerData = null;
            Assert.Equal("fila", cliente.AS_RowRequest("Cargos", "fila", 0, ref ownerData));

            object parametros = new object[] { "p1" };
            // AS_Execute stores the parameters per provider on the server and sets OwnerData to
            // the command text. AS_GetParams later reads them back even with OwnerData reset to
            // null.
            cliente.AS_Execute("Cargos", "update cargos", ref parametros, ref ownerData);
            Assert.Equal("update cargos", ownerData);
            ownerData = null;
            Assert.Equal(new object[] { "p1" }, cliente.AS_GetParams("Cargos", ref ownerData));
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            var cliente = servidor.Conectar();
            cliente.Dispose();
            // After Dispose, any call on the client is expected to fail as COMException instead of
            // reaching the server.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void Un_fallo_del_servidor_llega_como_COMException()
        {
            using var cliente = new KSoMatrl();
            cliente.Set_Appserver(servidor.Direccion, "KSoMatrl");
            // This client never logged in, so the server's session check rejects Generic with a
            // fault whose text names ProgramLogin.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out _)).Message);

            using var conectado = servidor.Conectar();
            object ownerData = null;
            // Nomina is not among the providers the server was started with, so the fault message
            // contains the requested name.
            var error = Assert.Throws<COMException>(() => conectado.AS_GetParams("Nomina", ref ownerData));
            Assert.Contains("Nomina", error.Message);
        }

        [Fact]
        public void ProgramLogin_sin_servidor_devuelve_el_error_de_conexion()
        {
            using var cliente = new KSoMatrl();
            // PuertoLibre gives a port that nothing listens on once it is released. ProgramLogin
            // is expected to return 0 here and report the connection failure in the error text,
            // not as the server's rejection code 1.
            cliente.Set_Appserver("127.0.0.1:" + Servidor.PuertoLibre(), "KSoMatrl");
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out string error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Datos_que_no_son_arreglo_dan_COMException()
        {
            using var cliente = servidor.Conectar();
            // A plain string where an array is expected is to be rejected as COMException.
            Assert.Throws<COMException>(() => cliente.AS_DataRequest("Cargos", "x"));
            Assert.Throws<COMException>(() => cliente.Generic("x", out _));
        }
    }

    public class ReconexionTests
    {
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        [Fact]
        public void Una_conexion_perdida()
        {
            // This test kills and restarts its own server. All four clients connect and log in
            // before the restart.
            using var servidor = new Servidor();
            var reconecta = servidor.Conectar();
            var generico = servidor.Conectar();
            var ejecuta = servidor.Conectar();
            // An empty user fails ProgramLogin, so this client never has a session.
            var rechazado = servidor.Conectar("");
            servidor.Detener();
            // The restarted process listens on the same address but holds no sessions and has
            // empty provider lists.
            servidor.Iniciar();

            object parametros = DBNull.Value, ownerData = null;
            // The client is expected to reconnect and log in again, then read the new server's
            // Cargos, which is empty.
            Assert.Equal(new object[0], reconecta.AS_GetRecords("Cargos", -1, out int cuantas, 0, "", ref parametros, ref ownerData));
            // Generic is expected not to reconnect; it fails with the inactivity message at the
            // end.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => generico.Generic(new object[] { "a" }, out _)).Message);
            // AS_Execute does not reconnect: the connection error's own message, with no type name before it.
            var error = Assert.Throws<COMException>(() => ejecuta.AS_Execute("Cargos", "", ref parametros, ref ownerData));
            Assert.False(error.Message.StartsWith("System."), error.Message);
            // On reconnection the empty user is rejected again, and the server's login error
            // becomes the exception's whole message.
            Assert.Equal("Usuario o clave vacíos", Assert.Throws<COMException>(() => rechazado.AS_GetRecords("Cargos", -1, out cuantas, 0, "", ref parametros, ref ownerData)).Message);
        }

        [Fact]
        public void Un_tiempo_agotado_no_repite_la_operacion()
        {
            // This test stops its own server's process with a signal.
            using var servidor = new Servidor();
            using var aplica = servidor.Conectar();
            using var ejecuta = servidor.Conectar();
            // The paused server reads no request, so each call times out after it was sent.
            foreach (var cliente in new[] { aplica, ejecuta })
                ((IContextChannel)typeof(KSoMatrl).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(1);
            // SIGSTOP freezes the process. Each call below is sent, then times out after the one
            // second set on the channel held in the client's private field com.
            servidor.Senal("STOP");
            object ownerData = null;
            // Both a timed-out AS_ApplyUpdates and a timed-out EjecutarSQL are expected to end
            // with the inactivity message instead of being sent again.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => aplica.AS_ApplyUpdates("Empleados", new object[] { 1 }, 0, out _, ref ownerData)).Message);
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => ejecuta.EjecutarSQL(new object[] { "insert" }, out _, out _)).Message);
            servidor.Senal("CONT");

            // Once resumed, the server applies the delta it had received, and only once.
            Thread.Sleep(1000);
            using var lee = servidor.Conectar();
            object parametros = DBNull.Value;
            lee.AS_GetRecords("Empleados", -1, out int cuantas, 0, "", ref parametros, ref ownerData);
            // Had the client resent AS_ApplyUpdates after the timeout, the server would hold two
            // rows here.
            Assert.Equal(1, cuantas);
        }
    }
}
