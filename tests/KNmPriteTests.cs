/*
 * Tests KNmPrite end to end against the WCF server from KNmPriteServer, hosted in this process.
 * They cover each operation's result as the server computes it, how server faults and dropped
 * sessions reach the caller as COMException, and how input is adapted before it is sent. The
 * constructor opens a host on a free loopback port and logs the shared client in, and Caer reopens
 * the host on that same port to drop the session. The server's packet store is static, so it
 * outlives Caer and is shared by every test in the process: tests store a packet before reading it
 * and check provider names with Contains.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmPriteBD;
using KNmPriteServer;
using Xunit;

namespace KNmPriteBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in server on its own loopback port and uses KNmPrite as a COM
    /// caller does: Set_Appserver, then ProgramLogin, then the call.
    /// </summary>
    public class KNmPriteTests : IDisposable
    {
        /// <summary>
        /// Text the tests expect in the COMException that a call raises when its channel timed out
        /// after Caer.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado";

        /// <summary>
        /// Chosen once in the constructor; Caer reopens the host on it, so the address given to
        /// Set_Appserver stays valid.
        /// </summary>
        private readonly int puerto;
        private ServiceHost host;
        private readonly KNmPrite kn = new KNmPrite();
        /// <summary>
        /// A field passed to every login, so that a test can change its item later and have a
        /// reconnect's login send the new value.
        /// </summary>
        private readonly object[] datosLogin = { "ana" };
        private object salida;
        private string error;
        /// <summary>
        /// Starts as an empty string and is reassigned by the calls that hand OwnerData back, so
        /// each test sees only what its own calls left there.
        /// </summary>
        private object ownerData = "";
        private int cuenta;

        public KNmPriteTests()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped so the service host
            // can bind that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Programa.Abrir(puerto);
            // kn starts every test logged in as ana, so the server accepts its calls.
            Conectar(kn);
        }

        public void Dispose()
        {
            // Abort ends the host without waiting for open sessions; the static packet store
            // survives it.
            host.Abort();
        }

        private void Conectar(KNmPrite cliente)
        {
            cliente.Set_Appserver("localhost", puerto.ToString());
            cliente.ProgramLogin(datosLogin, out salida, out error);
        }

        /// <summary>
        /// Drops the session, as a server restart does: the old channel's next call times out.
        /// </summary>
        private void Caer()
        {
            host.Abort();
            // The new host creates new session instances, so the old session's login and company
            // are gone while the stored packets remain.
            host = Programa.Abrir(puerto);
        }

        private static byte[] Paquete(string texto)
        {
            return Encoding.UTF8.GetBytes(texto);
        }

        private object GetRecords(string proveedor, string commandText, object parametros)
        {
            // Count -1 and Options 0 pass through unchanged; parametros is this method's own copy,
            // so whatever KNmPrite hands back in Params is dropped.
            return kn.AS_GetRecords(proveedor, -1, out cuenta, 0, commandText, ref parametros, ref ownerData);
        }

        /// <summary>
        /// One call to each member that needs the session's login, and does not reconnect on a
        /// timeout.
        /// </summary>
        private Action[] LlamadasSinReconexion(KNmPrite cliente)
        {
            // Local captured by the AS_Execute action for its ref Params.
            object datos = "";
            return new Action[]
            {
                () => cliente.Generic(new object[] { "a" }, out salida),
                () => cliente.BuscarFechaServidor(),
                () => cliente.ActualizarSalidas("NOM001"),
                () => cliente.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "A", "ana", out salida),
                () => cliente.GenerarRMT(new object[] { "a" }),
                () => cliente.AsignaEmpresa(new object[] { "EMP01" }),
                () => cliente.AS_GetProviderNames(),
                () => cliente.AS_GetParams("Empleados", ref ownerData),
                () => cliente.AS_RowRequest("Empleados", Paquete("fila"), 1, ref ownerData),
                () => cliente.AS_DataRequest("Empleados", new object[] { "a" }),
                () => cliente.AS_Execute("Empleados", "BORRAR", ref datos, ref ownerData),
            };
        }

        [Fact]
        public void ProgramLogin_EntraOLoRechazaConElTextoDelServidor()
        {
            Assert.Equal(0, kn.ProgramLogin(new object[] { "luis" }, out salida, out error));
            Assert.Equal(new object[] { "luis" }, (object[])salida);
            // The same client logs in again with an empty user; the server refuses with 1, and its
            // text arrives unchanged in error.
            Assert.Equal(1, kn.ProgramLogin(new object[] { "" }, out salida, out error));
            Assert.Equal("Usuario vacío: ingrese un usuario", error);
        }

        [Fact]
        public void Generic_DevuelveSuEntradaYCuantos()
        {
            Assert.Equal(2, kn.Generic(new object[] { "a", 7 }, out salida));
            Assert.Equal(new object[] { "a", 7 }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DaElRelojDelServidor()
        {
            // The server runs in this process, so its clock is this clock; a minute either side
            // allows for slow runs.
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            // The server prints each call it receives to Console.Out in this process, so capturing
            // that output is how the test sees that a void call arrived; finally restores the
            // writer even if the call throws.
            var anterior = Console.Out;
            var registro = new StringWriter();
            Console.SetOut(registro);
            try
            {
                kn.ActualizarSalidas("NOM001");
            }
            finally
            {
                Console.SetOut(anterior);
            }
            // Texto prints the one-item input as [NOM001] after the operation name.
            Assert.Contains("ActualizarSalidas [NOM001]", registro.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaUnPathPorPrograma()
        {
            kn.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", "ana", out salida);
            // This session never ran AsignaEmpresa, so the company is null and concatenates as
            // empty, giving /NOM001.
            Assert.Equal(new object[] { "/NOM001", "/NOM002" }, (object[])salida);
        }

        [Fact]
        public void AsignaEmpresa_QuedaEnLaSesion()
        {
            kn.AsignaEmpresa(new object[] { "EMP01" });
            kn.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "A", "ana", out salida);
            // The company set by the earlier call stays in this session's server instance: EMP01,
            // then /, then NOM001.
            Assert.Equal(new object[] { "EMP01/NOM001" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_DaCuantosRecibio()
        {
            Assert.Equal(3, kn.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveSuEntradaORechazaElTextoVacio()
        {
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
            Assert.Equal(1, kn.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Texto SQL vacío", error);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaElPaqueteQueAS_GetRecordsDevuelve()
        {
            // The server returns null, and the client gives it back as DBNull.Value.
            Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("Cargos", Paquete("delta"), 0, out cuenta, ref ownerData));
            Assert.Equal(0, cuenta);
            object parametros = new object[] { "a", "b" };
            // Params goes as the array {a, b}; the server puts CommandText.Trim(), a | and the
            // comma-joined params into OwnerData.
            var paquete = kn.AS_GetRecords("Cargos", -1, out cuenta, 0, "SELECT", ref parametros, ref ownerData);
            Assert.Equal(Paquete("delta"), paquete);
            // RecsOut is the packet's byte count: delta is 5 UTF-8 bytes.
            Assert.Equal(5, cuenta);
            Assert.Equal("SELECT|a,b", ownerData);
            // Params comes back as an empty string, not as the array that was sent.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_GetProviderNames_NombraLosProveedoresGuardados()
        {
            kn.AS_ApplyUpdates("Sedes", Paquete("s"), 0, out cuenta, ref ownerData);
            kn.AS_ApplyUpdates("Areas", Paquete("a"), 0, out cuenta, ref ownerData);
            // The server returns the names sorted and comma-joined; Contains is used because the
            // static store also holds other tests' providers.
            var nombres = ((string)kn.AS_GetProviderNames()).Split(',');
            Assert.Contains("Sedes", nombres);
            Assert.Contains("Areas", nombres);
        }

        [Fact]
        public void AS_GetParams_DevuelveOwnerDataYDaElProveedor()
        {
            ownerData = "dueño";
            // The server returns the OwnerData it received and puts the provider name in its
            // place.
            Assert.Equal("dueño", kn.AS_GetParams("Empleados", ref ownerData));
            Assert.Equal("Empleados", ownerData);
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFilaYDaElTipo()
        {
            Assert.Equal(Paquete("fila"), kn.AS_RowRequest("Empleados", Paquete("fila"), 4, ref ownerData));
            // OwnerData comes back as the request type, the int 4.
            Assert.Equal(4, ownerData);
        }

        [Fact]
        public void AS_DataRequest_DevuelveLoQueRecibio()
        {
            // Data.Length is 2, followed by the items joined: 2:a,b.
            Assert.Equal("2:a,b", kn.AS_DataRequest("Empleados", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_Execute_DevuelveElComandoEnParams()
        {
            object parametros = "";
            kn.AS_Execute("Empleados", "BORRAR", ref parametros, ref ownerData);
            Assert.Equal("Empleados:BORRAR", parametros);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            kn.Dispose();
            Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        }

        [Fact]
        public void TrasCaerLaSesion_ReconectaEntraDeNuevoYReintenta()
        {
            kn.AS_ApplyUpdates("Turnos", Paquete("turno"), 0, out cuenta, ref ownerData);
            Caer();
            // The first call after the drop times out; KNmPrite is expected to reconnect, log in
            // again with datosLogin and retry, so the packet stored before the drop comes back.
            Assert.Equal(Paquete("turno"), GetRecords("Turnos", "", DBNull.Value));
        }

        /// <summary>
        /// The server may have done the work before the reply timed out, so these two reconnect
        /// and log in again without sending the call a second time.
        /// </summary>
        [Fact]
        public void TrasUnTimeout_AS_ApplyUpdatesYEjecutarSQL_ReconectanSinReenviar()
        {
            kn.AS_ApplyUpdates("Turnos", Paquete("turno"), 0, out cuenta, ref ownerData);
            Caer();
            var ex = Assert.Throws<COMException>(() => kn.AS_ApplyUpdates("Turnos", Paquete("otro"), 0, out cuenta, ref ownerData));
            Assert.Contains(Inactividad, ex.Message);
            // The failed call has already reconnected, so this read needs no further drop, and
            // turno shows that otro was never sent.
            Assert.Equal(Paquete("turno"), GetRecords("Turnos", "", DBNull.Value));
            Caer();
            ex = Assert.Throws<COMException>(() => kn.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
            Assert.Contains(Inactividad, ex.Message);
            // SELECT 3 succeeds on the session that the failed call reopened.
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 3" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 3" }, (object[])salida);
        }

        [Fact]
        public void TrasCaerLaSesion_ElLoginRechazadoLlegaComoCOMException()
        {
            kn.AS_ApplyUpdates("Turnos", Paquete("turno"), 0, out cuenta, ref ownerData);
            // Changing the shared array makes the reconnect's login send an empty user, which the
            // server refuses.
            datosLogin[0] = "";
            Caer();
            var ex = Assert.Throws<COMException>(() => GetRecords("Turnos", "", DBNull.Value));
            // The refusal text arrives as the whole exception message, with no timeout text.
            Assert.Equal("Usuario vacío: ingrese un usuario", ex.Message);
        }

        [Fact]
        public void TrasCaerLaSesion_LosQueNoReconectanDanCOMExceptionYProgramLoginDaUno()
        {
            var llamadas = LlamadasSinReconexion(kn);
            for (int i = 0; i < llamadas.Length; i++)
            {
                // Each call gets a fresh login before its drop, because the previous call left the
                // client on a timed-out channel.
                Conectar(kn);
                Caer();
                var ex = Assert.Throws<COMException>(llamadas[i]);
                Assert.Contains(Inactividad, ex.Message);
            }
            Conectar(kn);
            Caer();
            // ProgramLogin does not throw on the timeout: it returns 1, sets salida to 0 and fills
            // error.
            Assert.Equal(1, kn.ProgramLogin(datosLogin, out salida, out error));
            Assert.Equal(0, salida);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void UnFaultDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            // This client sets the server but never logs in, so each of its calls reaches a
            // session with no user, and the server faults.
            var sinLogin = new KNmPrite();
            sinLogin.Set_Appserver("localhost", puerto.ToString());
            foreach (var llamada in LlamadasSinReconexion(sinLogin))
            {
                var ex = Assert.Throws<COMException>(llamada);
                Assert.StartsWith("Debe iniciar sesión antes de llamar a ", ex.Message);
            }
            // Uses the logged-in kn: an unknown provider faults in AS_GetRecords, and the server's
            // text arrives unchanged.
            var faltante = Assert.Throws<COMException>(() => GetRecords("NoExiste", "", ""));
            Assert.Equal("Proveedor desconocido: NoExiste", faltante.Message);
        }

        [Fact]
        public void LaEntrada_SeAdaptaAlContratoAntesDeEnviarse()
        {
            // DBNull.Value is sent as a one-item array holding an empty string, so Generic returns
            // a count of 1.
            Assert.Equal(1, kn.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
            // Length 1 and an empty item give 1:.
            Assert.Equal("1:", kn.AS_DataRequest("Empleados", DBNull.Value));
            // A plain string is not adapted: Generic and AS_DataRequest raise
            // InvalidCastException, while ProgramLogin's failure arrives as COMException.
            Assert.Throws<InvalidCastException>(() => kn.Generic("texto", out salida));
            Assert.Throws<InvalidCastException>(() => kn.AS_DataRequest("Empleados", "texto"));
            Assert.Throws<COMException>(() => kn.ProgramLogin("texto", out salida, out error));

            kn.AS_ApplyUpdates("Cargos2", Paquete("c"), 0, out cuenta, ref ownerData);
            Assert.Equal(Paquete("c"), GetRecords("Cargos2", null, DBNull.Value));
            // A null command text and DBNull params both arrive empty, so OwnerData holds only the
            // separator |.
            Assert.Equal("|", ownerData);
            object parametros = "p";
            kn.AS_GetRecords("Cargos2", -1, out cuenta, 0, "SQL", ref parametros, ref ownerData);
            // A single string param arrives as a one-item array, giving SQL|p, and Params again
            // comes back as an empty string.
            Assert.Equal("SQL|p", ownerData);
            Assert.Equal("", parametros);
        }
    }
}
