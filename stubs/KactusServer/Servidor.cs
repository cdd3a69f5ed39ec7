// Stand-in for the Kactus application server, not the real one: it answers IKNmCtFTOWCF from an in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmCtFTOBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmCtFTOWCF
    {
        private static readonly SqliteConnection db = CrearBase();
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? args[1] : "8731");
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(string host, string port)
        {
            var servicio = new ServiceHost(typeof(Servidor));
            var endpoint = servicio.AddServiceEndpoint(typeof(IKNmCtFTOWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://" + host + ":" + port + "/" + typeof(IKNmCtFTOWCF).Name);
            TiposConocidos.Aplicar(endpoint);
            servicio.Open();
            return servicio;
        }

        private static SqliteConnection CrearBase()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (var cmd = new SqliteCommand("create table PROGRAMAS(COD_PROG, PATH); create table SALIDAS(COD_PROG, USUARIO, FECHA); create table RMT(EMPRESA, DATOS);", conexion))
                cmd.ExecuteNonQuery();
            return conexion;
        }

        // Runs sql with values bound in order to its ? placeholders; returns the rows, or the rows affected when it returns none.
        private static List<object[]> Ejecutar(string sql, object[] valores, out int afectadas)
        {
            lock (db)
            {
                using (var cmd = new SqliteCommand(sql, db))
                {
                    foreach (object valor in valores)
                        cmd.Parameters.Add(new SqliteParameter { Value = valor });
                    var filas = new List<object[]>();
                    using (var lector = cmd.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                                fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                            filas.Add(fila);
                        }
                        afectadas = lector.RecordsAffected;
                    }
                    return filas;
                }
            }
        }

        private static List<object[]> Consultar(string sql, params object[] valores)
        {
            int afectadas;
            return Ejecutar(sql, valores, out afectadas);
        }

        private static object[] Columnas(string proveedor)
        {
            return Consultar("select name from pragma_table_info(?)", proveedor).Select(f => f[0]).ToArray();
        }

        private void Sesion()
        {
            if (usuario == null) throw new FaultException("Sesión no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string clave = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(usuarioIN) || string.IsNullOrEmpty(clave))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            var filas = Consultar(CommandText != "" ? CommandText : "select * from " + ProviderName, Params);
            if (Count > -1) filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return filas.ToArray<object>();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("insert into " + ProviderName + " values (" + string.Join(",", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Consultar("select name from sqlite_master where type = 'table'").Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Consultar("select * from " + ProviderName + " where " + Columnas(ProviderName)[0] + " = ?", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            int afectadas;
            Ejecutar(CommandText, Params as object[] ?? new object[0], out afectadas);
            Params = afectadas;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Consultar("insert into SALIDAS values (?, ?, ?)", pStCodProg, usuario, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(cod => Consultar("select PATH from PROGRAMAS where COD_PROG = ?", cod).Select(f => f[0]).FirstOrDefault() ?? "").ToArray();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = (string)pDataIN[0];
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Consultar("insert into RMT values (?, ?)", empresa, string.Join(",", pDataIN));
            return Convert.ToInt32(Consultar("select count(*) from RMT where EMPRESA = ?", empresa)[0][0]);
        }
    }
}
