/*
 * Checks the public calls of KBiActem end to end against the local test server. ServerTest gives
 * every test a new server on its own port and a KBiActem already connected and logged in. Each
 * test makes one call and compares its result and out values with what the server's methods
 * compute from the input. Other tests instead look for the line the server printed in
 * Host.Service.Received. That log and the provider rows belong to the host made for that test
 * alone, so Contains and the provider list see only that test's calls.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KBiActemBD.Tests
{
    /// <summary>
    /// One test for each public call: it goes through KBiActem to the stand-in server.
    /// </summary>
    public class CallTests : ServerTest
    {
        [Fact]
        public void Set_Appserver_ConnectsToTheHostAndPort()
        {
            // A second client, not logged in, so that failed connection attempts leave the shared
            // Server untouched.
            using (KBiActem other = new KBiActem())
            {
                // FreePort returns a port nothing listens on, so the first connection must throw
                // before the real port is tried.
                Assert.ThrowsAny<Exception>(() => other.Set_Appserver("localhost", FreePort().ToString()));
                other.Set_Appserver("localhost", Port.ToString());
                // This call succeeds with no ProgramLogin on this instance.
                other.ActualizarSalidas("P02");
            }
            // Each logged line is the operation name followed by its arguments, with strings in
            // quotes.
            Assert.Contains("ActualizarSalidas \"P02\"", Host.Service.Received);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersAnswer()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", "clave", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
            // With an empty password the server answers 1 and puts its message in the error text.
            Assert.Equal(1, Login("ana", "", out dataOut, out error));
            Assert.Equal("Usuario o clave vacíos", error);
        }

        [Fact]
        public void Generic_ReturnsResultAndData()
        {
            object dataOut;
            // Generic echoes the array back and returns its length, 2 here.
            Assert.Equal(2, Server.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            // Server and test run on the same machine, so a one-minute window on each side of the
            // local clock is enough.
            Assert.InRange(Server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_SendsTheProgramCode()
        {
            Server.ActualizarSalidas("P01");
            Assert.Contains("ActualizarSalidas \"P01\"", Host.Service.Received);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsThePaths()
        {
            object dataOut;
            Server.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "p", "t", "u", out dataOut);
            // The server appends ".exe" to each program code, in order.
            Assert.Equal(new object[] { "A.exe", "B.exe" }, dataOut);
            Assert.Contains("BuscarPathProgramaArreglo {\"A\", \"B\"} \"p\" \"t\" \"u\"", Host.Service.Received);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersResult()
        {
            // The result is the element count, 3.
            Assert.Equal(3, Server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SendsTheData()
        {
            Server.AsignaEmpresa(new object[] { "E1" });
            Assert.Contains("AsignaEmpresa {\"E1\"}", Host.Service.Received);
        }

        [Fact]
        public void EjecutarSQL_ReturnsResultDataAndError()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetRecords_ReturnsAtMostCountRows()
        {
            Apply("P", "r1");
            Apply("P", "r2");
            int recsOut;
            object parameters = new object[] { "x" };
            object ownerData = "";
            // Rows are kept in the order they were applied, so a Count of 1 gives only "r1", and
            // recsOut becomes 1.
            Assert.Equal("r1", Server.AS_GetRecords("P", 1, out recsOut, 0, "cmd", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            // The params array is logged as {"x"}, and the empty ownerData as "".
            Assert.Contains("AS_GetRecords \"P\" 1 0 \"cmd\" {\"x\"} \"\"", Host.Service.Received);
        }

        [Fact]
        public void AS_ApplyUpdates_StoresTheDeltaAndHandsNullBackAsDBNull()
        {
            int errorCount;
            object ownerData = "";
            // The server returns null, and the test expects the very DBNull.Value instance in its
            // place.
            Assert.Same(DBNull.Value, Server.AS_ApplyUpdates("P", "r1", 5, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // AS_GetParams gives the provider's row count, so a single delta gives 1.
            Assert.Equal(1, Server.AS_GetParams("P", ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_ReturnsTheServersAnswer()
        {
            // The data elements come back joined with commas.
            Assert.Equal("a,b", Server.AS_DataRequest("P", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheProviders()
        {
            Apply("P", "r1");
            Apply("Q", "r1");
            // The test expects P before Q, which is the order the two providers were first
            // applied.
            Assert.Equal("P,Q", Server.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_ReturnsTheProvidersRowCount()
        {
            Apply("P", "r1");
            Apply("P", "r2");
            object ownerData = "";
            Assert.Equal(2, Server.AS_GetParams("P", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheRow()
        {
            Apply("P", "r1");
            Apply("P", "r2");
            object ownerData = "";
            // Row is a zero-based index, so 1 selects the second row, "r2".
            Assert.Equal("r2", Server.AS_RowRequest("P", 1, 0, ref ownerData));
        }

        [Fact]
        public void AS_Execute_RunsTheCommand()
        {
            Apply("P", "r1");
            object parameters = "";
            object ownerData = "";
            Server.AS_Execute("P", "DELETE", ref parameters, ref ownerData);
            // AS_Execute empties the provider's rows, so the count falls from 1 to 0.
            Assert.Equal(0, Server.AS_GetParams("P", ref ownerData));
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Server.Dispose();
            // Once disposed, a call fails with COMException rather than reaching the server.
            Assert.Throws<COMException>(() => Server.BuscarFechaServidor());
        }
    }
}
