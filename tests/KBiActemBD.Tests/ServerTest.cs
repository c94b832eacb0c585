using System;
using System.Net;
using System.Net.Sockets;
using AppServer;
using Xunit;

// Each test opens a server on a port it found free: run one at a time so that no other test takes it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KBiActemBD.Tests
{
    /// <summary>
    /// Opens the stand-in server on a free loopback port and a KBiActem connected and logged in to
    /// it, as a COM client would.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        protected readonly int Port = FreePort();
        protected StandInHost Host;
        protected readonly KBiActem Server = new KBiActem();

        protected ServerTest()
        {
            Host = new StandInHost(Port);
            Server.Set_Appserver("localhost", Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", "clave", out dataOut, out error));
        }

        protected int Login(string user, string password, out object dataOut, out string error)
        {
            return Server.ProgramLogin(new object[] { user, password }, out dataOut, out error);
        }

        protected void Apply(string provider, object row)
        {
            int errorCount;
            object ownerData = "";
            Server.AS_ApplyUpdates(provider, row, 0, out errorCount, ref ownerData);
        }

        /// <summary>
        /// Closes the server and opens a new one on the same port, which drops the client's session.
        /// </summary>
        protected void Restart()
        {
            Host.Dispose();
            Host = new StandInHost(Port);
        }

        protected static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                Server.Dispose();
            }
            finally
            {
                Host.Dispose();
            }
        }
    }
}
