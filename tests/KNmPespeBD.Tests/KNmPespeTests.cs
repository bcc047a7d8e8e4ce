using KNmPespeWCF;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmPespeBD.Tests
{
    // Each test drives a real KNmPespe, as the COM client does, against the stand-in server opened on a loopback port.
    public class KNmPespeTests : IDisposable
    {
        private readonly string direccion;
        private ServiceHost host;
        private readonly KNmPespe kNmPespe = new KNmPespe();

        public KNmPespeTests()
        {
            // Port 0 makes the system pick a free port, read back from LocalEndpoint; stopping the
            // listener frees it for the server.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Set_Appserver takes the base and the service name separately, while the host opens
            // at their concatenation.
            direccion = "net.tcp://localhost:" + puerto + "/";
            host = ServidorKNmPespe.Abrir(direccion + "KNmPespeWCF", "dspEmpleados", "dspNominas");
            kNmPespe.Set_Appserver(direccion, "KNmPespeWCF");
        }

        public void Dispose()
        {
            // Dispose_CierraElCanal has already disposed kNmPespe, so this call must tolerate a
            // repeat.
            kNmPespe.Dispose();
            host.Close();
        }

        private int Login(string usuario, out object dataOut, out string txtError)
        {
            return kNmPespe.ProgramLogin(new object[] { usuario }, out dataOut, out txtError);
        }

        /// <summary>
        /// Asserts success, for tests that only need a session.
        /// </summary>
        private void Login(string usuario)
        {
            object dataOut;
            string txtError;
            Assert.Equal(0, Login(usuario, out dataOut, out txtError));
        }

        /// <summary>
        /// The server creates one instance per session, so sessions opened after the reopen start
        /// with no logged-in user.
        /// </summary>
        private void ReiniciarServidor()
        {
            host.Close();
            host = ServidorKNmPespe.Abrir(direccion + "KNmPespeWCF", "dspEmpleados", "dspNominas");
        }

        /// <summary>
        /// The stub echoes Count as RecsOut and returns ProviderName|CommandText|Params joined with
        /// commas.
        /// </summary>
        private string GetRecords(string commandText, object parametros)
        {
            int recsOut;
            object ownerData = "";
            object records = kNmPespe.AS_GetRecords("dspEmpleados", 5, out recsOut, 0, commandText, ref parametros, ref ownerData);
            Assert.Equal(5, recsOut);
            // Whatever Params was passed, KNmPespe is expected to hand back an empty string.
            Assert.Equal("", parametros);
            return (string)records;
        }

        [Fact]
        public void ProgramLogin_ConectaEIniciaSesion()
        {
            object dataOut;
            string txtError;
            Assert.Equal(0, Login("ana", out dataOut, out txtError));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);

            Assert.Equal(1, Login("", out dataOut, out txtError));
            Assert.Equal("Usuario no válido", txtError);
        }

        [Fact]
        public void IAppServer_AccesoADatosMidas()
        {
            Login("ana");
            Midas.IAppServer appServer = kNmPespe;
            Assert.Equal("dspEmpleados,dspNominas", appServer.AS_GetProviderNames());

            Assert.Equal("dspEmpleados|SELECT|a,b", GetRecords("SELECT", new object[] { "a", "b" }));
            // A null CommandText shows as nothing in the concatenation, and DBNull.Value as Params
            // yields no text.
            Assert.Equal("dspEmpleados||x", GetRecords(null, "x"));
            Assert.Equal("dspEmpleados||", GetRecords("", DBNull.Value));

            int errorCount;
            object ownerData = "o";
            // The stub returns null here, yet the test expects KNmPespe to give the COM caller
            // DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("dspEmpleados", new byte[] { 1, 2 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parametros = "";
            // AS_Execute's only output is OwnerData, which the stub sets to provider|command.
            appServer.AS_Execute("dspNominas", "UPDATE", ref parametros, ref ownerData);
            Assert.Equal("dspNominas|UPDATE", ownerData);

            Assert.Equal("dspEmpleados|d1,d2", appServer.AS_DataRequest("dspEmpleados", new object[] { "d1", "d2" }));
            Assert.Equal("dspEmpleados|", appServer.AS_DataRequest("dspEmpleados", DBNull.Value));
            ownerData = "dueño";
            Assert.Equal("dspEmpleados|dueño", appServer.AS_GetParams("dspEmpleados", ref ownerData));
            Assert.Equal("dspNominas|fila|3", appServer.AS_RowRequest("dspNominas", "fila", 3, ref ownerData));
        }

        [Fact]
        public void Generic_DevuelveLosDatos()
        {
            Login("ana");
            object dataOut;
            Assert.Equal(2, kNmPespe.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, (object[])dataOut);
            // Count 1 and {""} show DBNull.Value reaching the server as a one-element array
            // holding an empty string.
            Assert.Equal(1, kNmPespe.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Login("ana");
            // The stub returns its own DateTime.Now on this machine, so a one-minute window covers
            // the call's delay.
            Assert.InRange(kNmPespe.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramasYEmpresa()
        {
            Login("ana");
            kNmPespe.ActualizarSalidas("NM001");
            object dataOut;
            kNmPespe.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-p", "A", "ana", out dataOut);
            // The stub appends a space and pStParams to each program.
            Assert.Equal(new object[] { "NM001 -p", "NM002 -p" }, (object[])dataOut);
            Assert.Equal(3, kNmPespe.GenerarRMT(new object[] { "a", "b", "c" }));
            kNmPespe.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void EjecutarSQL_EjecutaORechazaLaSentencia()
        {
            Login("ana");
            object dataOut;
            string error;
            Assert.Equal(0, kNmPespe.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);

            Assert.Equal(1, kNmPespe.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void Reconexion_TrasCaerElEnlace()
        {
            Login("ana");
            // The new server instance has no session, so this success shows KNmPespe reconnecting
            // and logging in again as ana.
            ReiniciarServidor();
            Assert.Equal("dspEmpleados|SELECT|", GetRecords("SELECT", DBNull.Value));

            ReiniciarServidor();
            object dataOut;
            string error;
            Assert.Equal(0, kNmPespe.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

            // The failed login's user "" is then the one replayed on reconnect, so after the
            // restart the rejection reaches the caller as COMException.
            Assert.Equal(1, Login("", out dataOut, out error));
            ReiniciarServidor();
            COMException rechazo = Assert.Throws<COMException>(() => GetRecords("SELECT", DBNull.Value));
            Assert.Equal("Usuario no válido", rechazo.Message);

            Login("ana");
            ReiniciarServidor();
            // After this restart the test expects Generic to fail with a message containing the
            // idle-timeout text instead of reconnecting.
            COMException inactividad = Assert.Throws<COMException>(() => kNmPespe.Generic(new object[] { "a" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", inactividad.Message);
        }

        [Fact]
        public void FallosDelServidor_LleganComoCOMException()
        {
            // The stub's FaultException for a call made before login arrives as a COMException
            // with the same message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => kNmPespe.AS_GetProviderNames()).Message);

            Login("ana");
            object ownerData = "";
            Assert.Equal("Proveedor no existe: dspOtro", Assert.Throws<COMException>(() => kNmPespe.AS_GetParams("dspOtro", ref ownerData)).Message);
            // A string where the server takes object[] ends in InvalidCastException, whose name
            // the COMException message is expected to carry.
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => kNmPespe.GenerarRMT("x")).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login("ana");
            kNmPespe.Dispose();
            // After Dispose, calls are expected to fail with ObjectDisposedException named in the
            // message, not to reopen the channel.
            COMException cerrado = Assert.Throws<COMException>(() => kNmPespe.GenerarRMT(new object[] { "a" }));
            Assert.Contains("ObjectDisposedException", cerrado.Message);
        }
    }
}
