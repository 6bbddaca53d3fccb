using System;
using KNmRempgBD;

namespace Client
{
    /// <summary>
    /// Does what the Delphi caller does: creates KNmRempg, points it at the application server, logs in and, once
    /// accepted, asks for the server's date and runs one statement.
    /// Usage: Client HOST PORT USER PASSWORD STATEMENT
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmRempg appServer = new KNmRempg();
            appServer.Set_Appserver(args[0], args[1]);

            object dataOut;
            string txtError;
            int login = appServer.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError);
            Console.WriteLine("ProgramLogin: " + login + " " + txtError);
            if (login == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + appServer.BuscarFechaServidor());
                object sqlOut;
                string sqlError;
                int sql = appServer.EjecutarSQL(new object[] { args[4] }, out sqlOut, out sqlError);
                Console.WriteLine("EjecutarSQL: " + sql + " " + (sqlOut == null ? sqlError : string.Join(", ", (object[])sqlOut)));
            }
            appServer.Dispose();
        }
    }
}
