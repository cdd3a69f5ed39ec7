// Does the Delphi client's part: Cliente HOST PORT USER PASSWORD [SQL...]
using System;
using System.Linq;
using KNmCtFTOBD;

namespace Cliente
{
    public static class Cliente
    {
        /// <summary>
        /// Takes args as host, port, user and password, then any number of SQL statements; returns
        /// 1 when login fails, else 0.
        /// </summary>
        public static int Main(string[] args)
        {
            using (var servidor = new KNmCtFTO())
            {
                object datos;
                string error;
                // The address is set before login, the same order ServidorFixture uses.
                servidor.Set_Appserver(args[0], args[1]);
                // A result of 1 means failure, with the message in error.
                if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine(servidor.BuscarFechaServidor());
                // Each argument after the fourth runs as its own statement; a failing one only
                // prints its error, and the rest still run.
                foreach (string sql in args.Skip(4))
                {
                    if (servidor.EjecutarSQL(new object[] { sql }, out datos, out error) == 1)
                        Console.WriteLine(error);
                    else
                        foreach (object[] fila in (object[])datos)
                            Console.WriteLine(string.Join(" | ", fila));
                }
                // Records this program's exit under the code "Cliente" before the client is
                // disposed.
                servidor.ActualizarSalidas("Cliente");
            }
            return 0;
        }
    }
}
