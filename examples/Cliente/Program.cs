/*
 * Runs a console client against the app server: it points KNmPespe at the base address args[0] and
 * service name args[1], then logs in as user args[2]. It prints the session, server date and
 * provider names, then fetches the first provider's records. It returns 1 when the login or a COM
 * call fails, and 0 otherwise.
 */
using KNmPespeBD;
using System;

namespace Cliente
{
    // Plays the Delphi MIDAS client's part: creates KNmPespe as COM would, connects, logs in and asks for data.
    public class Program
    {
        public static int Main(string[] args)
        {
            using (KNmPespe kNmPespe = new KNmPespe())
            {
                try
                {
                    kNmPespe.Set_Appserver(args[0], args[1]);

                    object dataOut;
                    string txtError;
                    // ProgramLogin reports failure as 1, with the reason in txtError.
                    if (kNmPespe.ProgramLogin(new object[] { args[2] }, out dataOut, out txtError) == 1)
                    {
                        Console.WriteLine(txtError);
                        return 1;
                    }
                    Console.WriteLine("Sesión iniciada: " + ((object[])dataOut)[0]);
                    Console.WriteLine("Fecha del servidor: " + kNmPespe.BuscarFechaServidor());

                    string proveedores = (string)kNmPespe.AS_GetProviderNames();
                    Console.WriteLine("Proveedores: " + proveedores);

                    int recsOut;
                    object parametros = DBNull.Value;
                    object ownerData = "";
                    // In MIDAS, Count -1 asks for every record, and DBNull.Value here means no
                    // parameters.
                    object registros = kNmPespe.AS_GetRecords(proveedores.Split(',')[0], -1, out recsOut, 0, null, ref parametros, ref ownerData);
                    Console.WriteLine("Registros: " + registros);
                    return 0;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    Console.WriteLine(e.Message);
                    return 1;
                }
            }
        }
    }
}
