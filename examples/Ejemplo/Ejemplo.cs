/*
 * Runs KNmPrite once from the command line with host, port, user and SQL text: it points the
 * client at the server, logs in, prints the user, the server date and EjecutarSQL's result, then
 * stores the SQL text's UTF-8 bytes as provider Ejemplo's packet and reads that packet back with
 * AS_GetRecords.
 */
using System;
using System.Text;
using KNmPriteBD;

namespace Ejemplo
{
    /// <summary>
    /// Does a COM caller's part: Ejemplo.exe HOST PORT USER SQL.
    /// </summary>
    public static class Ejemplo
    {
        public static void Main(string[] args)
        {
            using (var servidor = new KNmPrite())
            {
                servidor.Set_Appserver(args[0], args[1]);
                object salida;
                string error;
                // A result of 1 is a refused login: error holds the server's text, and the program
                // stops before any call that needs a session.
                if (servidor.ProgramLogin(new object[] { args[2] }, out salida, out error) == 1)
                {
                    Console.WriteLine("Login rechazado: " + error);
                    return;
                }
                Console.WriteLine("Usuario: " + ((object[])salida)[0]);
                Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
                int resultado = servidor.EjecutarSQL(new object[] { args[3] }, out salida, out error);
                // salida is read only when the result is 0; on a refusal the error text is printed
                // instead.
                Console.WriteLine("EjecutarSQL: " + resultado + " " + (resultado == 0 ? ((object[])salida)[0] : error));

                object ownerData = "";
                object parametros = DBNull.Value;
                int errores;
                int registros;
                servidor.AS_ApplyUpdates("Ejemplo", Encoding.UTF8.GetBytes(args[3]), 0, out errores, ref ownerData);
                // Against KNmPriteServer the packet returned is the bytes just stored, so the SQL
                // text is printed back.
                var paquete = (byte[])servidor.AS_GetRecords("Ejemplo", -1, out registros, 0, "", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(paquete));
            }
        }
    }
}
