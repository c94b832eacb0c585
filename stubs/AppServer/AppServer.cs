// Stand-in for the application server, which can't be had here: it serves the project's contract
// IKBiActemWCF on loopback over net.tcp, answers from what it is given, keeps in memory the rows
// that AS_ApplyUpdates sent to each provider, and prints one line per call it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiActemBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            using (new StandInHost(port))
            {
                Console.WriteLine("Listening on net.tcp://localhost:" + port + "/IKBiActemWCF");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// Opens the stand-in service at net.tcp://localhost:{port}/IKBiActemWCF until disposed.
    /// </summary>
    public class StandInHost : IDisposable
    {
        public readonly StandInService Service = new StandInService();
        private readonly ServiceHost host;

        public StandInHost(int port)
        {
            host = new ServiceHost(Service);
            host.AddServiceEndpoint(typeof(IKBiActemWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKBiActemWCF");
            host.Open();
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class StandInService : IKBiActemWCF
    {
        /// <summary>
        /// The lines printed so far, one per call received.
        /// </summary>
        public readonly List<string> Received = new List<string>();
        private readonly Dictionary<string, List<object>> providers = new Dictionary<string, List<object>>();

        private void Print(string operation, params object[] values)
        {
            string line = string.Join(" ", new[] { operation }.Concat(values.Select(Format)));
            Received.Add(line);
            Console.WriteLine(line);
        }

        private static string Format(object value)
        {
            Array array = value as Array;
            if (array != null)
            {
                return "{" + string.Join(", ", array.Cast<object>().Select(Format)) + "}";
            }
            return value is string ? "\"" + value + "\"" : Convert.ToString(value ?? "null");
        }

        private List<object> Rows(string providerName)
        {
            List<object> rows;
            if (!providers.TryGetValue(providerName, out rows))
            {
                throw new FaultException("Proveedor desconocido: " + providerName);
            }
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Print("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            if (!providers.ContainsKey(ProviderName))
            {
                providers[ProviderName] = new List<object>();
            }
            providers[ProviderName].Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Print("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            List<object> rows = Rows(ProviderName);
            List<object> sent = rows.Take(Count == -1 ? rows.Count : Count).ToList();
            RecsOut = sent.Count;
            return string.Join("\n", sent);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Print("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Print("AS_GetProviderNames");
            return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Print("AS_GetParams", ProviderName, OwnerData);
            return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Print("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Rows(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Print("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Rows(ProviderName).Clear();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("ProgramLogin", (object)pDataIN);
            string user = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (user == "" || password == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Print("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Print("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Print("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Print("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Print("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Print("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
