/*
 * Drives the KNmCtFTO client against Servidor hosted in-process on loopback: ServidorFixture opens
 * the host on port 18731 once and logs in one shared client as "ana". Servidor's SQLite database
 * is static, so tables made by any test on any port persist for the run, and each test creates
 * tables under its own names. Besides the server's answers, the asserts pin how the client maps
 * values: faults to COMException, a null AS_ApplyUpdates result to DBNull, DBNull input to a
 * one-element array of "", and a lone param to an array.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusServer;
using Xunit;

namespace KNmCtFTOBD.Tests
{
    public class ServidorFixture
    {
        /// <summary>
        /// Port of the shared host; the reconnect and dispose tests open their own hosts on 18732
        /// and 18733.
        /// </summary>
        public const string Puerto = "18731";
        // Every session stays open for the whole run: Mono's net.tcp listener can lose a connection that arrives while another session is torn down.
        public readonly List<KNmCtFTO> Abiertos = new List<KNmCtFTO>();
        public readonly KNmCtFTO Cliente;

        public ServidorFixture()
        {
            Servidor.Abrir("127.0.0.1", Puerto);
            Cliente = Conectar(Puerto);
        }

        /// <summary>
        /// Returns a client pointed at the port but not logged in; adding it to Abiertos keeps it
        /// referenced for the run.
        /// </summary>
        public KNmCtFTO Nuevo(string puerto)
        {
            var k = new KNmCtFTO();
            Abiertos.Add(k);
            k.Set_Appserver("127.0.0.1", puerto);
            return k;
        }

        /// <summary>
        /// Logs the new client in as ana/clave, which Servidor accepts because both are non-empty;
        /// a nonzero result fails the assert.
        /// </summary>
        public KNmCtFTO Conectar(string puerto)
        {
            var k = Nuevo(puerto);
            object datos;
            string error;
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return k;
        }
    }

    public class KNmCtFTOTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;
        private readonly KNmCtFTO k;
        /// <summary>
        /// Passed by ref as OwnerData to the AS_ calls; its value is never checked.
        /// </summary>
        private object owner;

        public KNmCtFTOTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
            k = servidor.Cliente;
        }

        /// <summary>
        /// The first element is the SQL, and the rest bind in order to its ? placeholders; the
        /// helper asserts success and returns one object[] per row.
        /// </summary>
        private static object[] Sql(KNmCtFTO k, params object[] sql)
        {
            object datos;
            string error;
            Assert.Equal(0, k.EjecutarSQL(sql, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosOElError()
        {
            var k = servidor.Nuevo(ServidorFixture.Puerto);
            object datos;
            string error;
            Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.NotEmpty(error);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void SinLogin_ElFaultLlegaComoCOMException()
        {
            var k = servidor.Nuevo(ServidorFixture.Puerto);
            // Servidor throws FaultException before login; the client surfaces it as a
            // COMException carrying the fault's text as Message.
            var e = Assert.Throws<COMException>(() => k.AS_GetProviderNames());
            Assert.Equal("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElErrorDeLaBase()
        {
            Sql(k, "create table SQL1(ID, NOMBRE)");
            Sql(k, "insert into SQL1 values (?, ?)", 1, "uno");
            // SQLite returns the integer column as long, hence 1L.
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql(k, "select * from SQL1 where ID = ?", 1));
            object datos;
            string error;
            Assert.Equal(1, k.EjecutarSQL(new object[] { "select * from NO_EXISTE" }, out datos, out error));
            Assert.Contains("NO_EXISTE", error);
        }

        [Fact]
        public void AS_GetRecords_ConUnSoloParametro()
        {
            Sql(k, "create table REC(ID, NOMBRE)");
            Sql(k, "insert into REC values (1, 'uno'), (2, 'dos')");
            int recs;
            object parametros = 2;
            // Params is a lone int, not an array; the server binds it to the single ?, and Count
            // -1 keeps every row, so the result is one row, "dos".
            var filas = (object[])k.AS_GetRecords("REC", -1, out recs, 0, "select NOMBRE from REC where ID = ?", ref parametros, ref owner);
            Assert.Equal(1, recs);
            Assert.Equal(new object[] { new object[] { "dos" } }, filas);
        }

        [Fact]
        public void AS_ApplyUpdates_DBNullSiTodoSeAplica_ErrorCountSiNo()
        {
            Sql(k, "create table UPD(ID, NOMBRE)");
            int errores;
            // Servidor returns null when every row inserts, and the client hands that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("UPD", new object[] { new object[] { 1, "uno" } }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql(k, "select * from UPD"));
            // A one-value row into a two-column table fails, so the server returns its messages
            // array and ErrorCount 1.
            Assert.IsType<object[]>(k.AS_ApplyUpdates("UPD", new object[] { new object[] { 1 } }, 0, out errores, ref owner));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void AS_DataRequest_DevuelveLaRespuesta()
        {
            Assert.Equal(new object[] { "a", 1 }, k.AS_DataRequest("X", new object[] { "a", 1 }));
        }

        [Fact]
        public void DBNull_EsAceptado()
        {
            int recs;
            object parametros = DBNull.Value;
            Assert.Equal(new object[0], k.AS_GetRecords("RMT", -1, out recs, 0, "select * from RMT where 1 = 0", ref parametros, ref owner));
            // Servidor echoes Data, so a DBNull sent comes back as {""}; Generic returns that
            // array's length, 1.
            Assert.Equal(new object[] { "" }, k.AS_DataRequest("X", DBNull.Value));
            object datos;
            Assert.Equal(1, k.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLasTablas()
        {
            Sql(k, "create table NOMBRES(ID)");
            // Table names come joined by commas; the test relies on the table just created being
            // listed last.
            Assert.EndsWith(",NOMBRES", (string)k.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            Assert.Equal(new object[] { "COD_PROG", "PATH" }, k.AS_GetParams("PROGRAMAS", ref owner));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            Sql(k, "create table FILA(ID, NOMBRE)");
            Sql(k, "insert into FILA values (1, 'uno'), (2, 'dos')");
            // The 2 is matched against the table's first column, ID.
            Assert.Equal(new object[] { 2L, "dos" }, k.AS_RowRequest("FILA", 2, 0, ref owner));
        }

        [Fact]
        public void AS_Execute_DevuelveLosParamsDelServidor()
        {
            Sql(k, "create table EXE(ID, NOMBRE)");
            Sql(k, "insert into EXE values (1, 'uno'), (2, 'dos'), (3, 'tres')");
            object parametros = new object[] { 1 };
            k.AS_Execute("EXE", "update EXE set NOMBRE = 'x' where ID > ?", ref parametros, ref owner);
            // Servidor writes the rows affected back into Params: IDs 2 and 3 exceed 1, giving 2.
            Assert.Equal(2, parametros);
            Assert.Equal(2, Sql(k, "select * from EXE where NOMBRE = 'x'").Length);
        }

        [Fact]
        public void Generic_DevuelveResultadoYDatos()
        {
            object datos;
            Assert.Equal(2, k.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "a", 7 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_GuardaLaSalida()
        {
            k.ActualizarSalidas("PRUEBA");
            var filas = Sql(k, "select USUARIO from SALIDAS where COD_PROG = 'PRUEBA'");
            Assert.Equal(new object[] { new object[] { "ana" } }, filas);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnPathPorPrograma()
        {
            Sql(k, "insert into PROGRAMAS values ('P1', '/ruta/p1')");
            object paths;
            k.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "", "", out paths);
            // P2 has no row in PROGRAMAS, so its slot holds "", keeping one path per code in input
            // order.
            Assert.Equal(new object[] { "/ruta/p1", "" }, paths);
        }

        [Fact]
        public void AsignaEmpresa_Y_GenerarRMT_CuentanPorEmpresa()
        {
            k.AsignaEmpresa(new object[] { "EMP1" });
            // GenerarRMT returns the count of RMT rows for the assigned company EMP1, first 1 and
            // then 2; each call stores its data joined by commas.
            Assert.Equal(1, k.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(2, k.GenerarRMT(new object[] { "c" }));
            Assert.Equal(new object[] { new object[] { "a,b" }, new object[] { "c" } }, Sql(k, "select DATOS from RMT where EMPRESA = 'EMP1'"));
        }

        [Fact]
        public void Reconexion_AbreOtroCanalYVuelveAEntrar()
        {
            var host = Servidor.Abrir("127.0.0.1", "18732");
            var k = servidor.Conectar("18732");
            Sql(k, "select 1");
            host.Close();
            Servidor.Abrir("127.0.0.1", "18732");
            int recs;
            object parametros = DBNull.Value;
            // The reopened host gives the next session a new Servidor with no user set, so this
            // passes only if the same client reconnects and logs in again before the call.
            Assert.Equal(new object[] { new object[] { 1L } }, k.AS_GetRecords("", -1, out recs, 0, "select 1", ref parametros, ref owner));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Servidor.Abrir("127.0.0.1", "18733");
            var k = servidor.Conectar("18733");
            k.Dispose();
            // Reads KNmCtFTO's private field com, its channel, to check that Dispose closed it.
            var canal = (IClientChannel)typeof(KNmCtFTO).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(k);
            Assert.Equal(CommunicationState.Closed, canal.State);
        }
    }
}
