// Does the COM client's part: creates KBiActem, connects, logs in and calls it as a client would.
// Example.exe [host] [port] [user] [password]
using System;
using KBiActemBD;

public static class Example
{
    public static void Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "localhost";
        string port = args.Length > 1 ? args[1] : "8523";
        string user = args.Length > 2 ? args[2] : "usuario";
        string password = args.Length > 3 ? args[3] : "clave";
        // The using block disposes the client on every way out, including the early return after a
        // failed login.
        using (KBiActem server = new KBiActem())
        {
            // Set_Appserver connects to this host and port, so it has to come before any other
            // call.
            server.Set_Appserver(host, port);
            object dataOut;
            string error;
            // The login data goes as a two-element array, user first and password second; 0 means
            // success, and any other result ends the program after printing the error text.
            int result = server.ProgramLogin(new object[] { user, password }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result != 0)
            {
                return;
            }
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            // The same ownerData is passed by ref to every provider call that follows.
            object ownerData = "";
            int errorCount;
            server.AS_ApplyUpdates("Empleados", "1;Ana", 0, out errorCount, ref ownerData);
            server.AS_ApplyUpdates("Empleados", "2;Luis", 0, out errorCount, ref ownerData);
            int recsOut;
            // DBNull parameters and a null CommandText are accepted as input; a Count of -1 asks
            // for every row, here the two just sent.
            object parameters = DBNull.Value;
            object records = server.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords (" + recsOut + "):\n" + records);
            Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
        }
    }
}
