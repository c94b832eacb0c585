/*
 * Checks the rules KBiActem applies around its calls. A server fault reaches the caller as a
 * COMException that carries the fault text. A session dropped by Restart is rebuilt by replaying
 * the last ProgramLogin. After that reconnect AS_GetRecords is retried, while AS_ApplyUpdates and
 * EjecutarSQL only report the failure, and Generic and AS_Execute do not reconnect at all. Each
 * test after a Restart reads Host.Service.Received from the new host, so the log holds only what
 * arrived after the restart.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KBiActemBD.Tests
{
    /// <summary>
    /// The rules the calls rest on: faults, reconnects and how COM input is normalised.
    /// </summary>
    public class RuleTests : ServerTest
    {
        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMExceptionWithItsText()
        {
            object ownerData = "";
            // Nothing was ever applied to provider "Nadie", so the server faults, and the message
            // must match the fault text exactly.
            COMException error = Assert.Throws<COMException>(() => Server.AS_GetParams("Nadie", ref ownerData));
            Assert.Equal("Proveedor desconocido: Nadie", error.Message);
        }

        /// <summary>
        /// Runs one of the three reconnecting calls against provider P; any name other than the two
        /// AS_ ones runs EjecutarSQL.
        /// </summary>
        private void CallThatReconnects(string operation)
        {
            object ownerData = "";
            object data = new object[] { "d" };
            object dataOut;
            string error;
            int count;
            switch (operation)
            {
                case "AS_ApplyUpdates": Server.AS_ApplyUpdates("P", "r1", 0, out count, ref ownerData); break;
                case "AS_GetRecords": Server.AS_GetRecords("P", -1, out count, 0, "", ref data, ref ownerData); break;
                default: Server.EjecutarSQL(data, out dataOut, out error); break;
            }
        }

        private void RestartWithProviderP()
        {
            Restart();
            object ownerData = "";
            int errorCount;
            // The new host starts with no providers, so P is added directly on the service, and
            // the log is cleared so that it starts with what the client sends.
            Host.Service.AS_ApplyUpdates("P", "r0", 0, out errorCount, ref ownerData);
            Host.Service.Received.Clear();
        }

        // On Mono's WCF the first call over a dropped session fails with a TimeoutException, which
        // AS_GetRecords, AS_ApplyUpdates and EjecutarSQL answer by reconnecting.
        [Fact]
        public void DroppedSession_IsRebuiltWithTheStoredLoginAndTheCallRetried()
        {
            RestartWithProviderP();
            CallThatReconnects("AS_GetRecords");
            // Received[0] is the replayed login with the credentials from ServerTest's
            // constructor, and Received[1] is the retried call; the first attempt over the old
            // session never reaches the host.
            Assert.Equal("ProgramLogin {\"ana\", \"clave\"}", Host.Service.Received[0]);
            Assert.StartsWith("AS_GetRecords", Host.Service.Received[1]);
        }

        // The server may have applied an update before the timeout: it is reported, not sent again.
        [Theory]
        [InlineData("AS_ApplyUpdates")]
        [InlineData("EjecutarSQL")]
        public void TimedOutUpdate_IsNotSentAgainAfterTheReconnect(string operation)
        {
            RestartWithProviderP();
            Assert.Throws<COMException>(() => CallThatReconnects(operation));
            // The call throws and only the login reached the new host, so the reconnect happened
            // but the update was not sent again.
            Assert.Equal(new[] { "ProgramLogin {\"ana\", \"clave\"}" }, Host.Service.Received);
        }

        [Fact]
        public void ReplayedLoginThatFails_RaisesTheServersErrorText()
        {
            object dataOut;
            string error;
            // The last login, the one with an empty password, is the login that gets replayed.
            Assert.Equal(1, Login("ana", "", out dataOut, out error));
            Restart();
            COMException raised = Assert.Throws<COMException>(() => CallThatReconnects("EjecutarSQL"));
            // The failed replay (result 1) raises its server error text as the COMException
            // message.
            Assert.Equal("Usuario o clave vacíos", raised.Message);
        }

        [Fact]
        public void GenericAndAS_Execute_DoNotReconnect()
        {
            Restart();
            object dataOut;
            Assert.Throws<COMException>(() => Server.Generic(new object[] { "a" }, out dataOut));
            object parameters = "";
            object ownerData = "";
            Assert.Throws<COMException>(() => Server.AS_Execute("P", "", ref parameters, ref ownerData));
            // Nothing at all reached the new host, so neither call replayed the login.
            Assert.Empty(Host.Service.Received);
        }

        [Fact]
        public void ProgramLogin_ReportsTransportFailureAndRejectsNonArrayInput()
        {
            object dataOut;
            string error;
            Restart();
            Assert.Equal(0, Login("ana", "clave", out dataOut, out error));
            // After the restart ProgramLogin still returns 0, but it reports the transport failure
            // through dataOut (0) and a non-empty error instead of throwing.
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
            // A plain string in place of the data array is rejected with a COMException.
            Assert.Throws<COMException>(() => Server.ProgramLogin("ana", out dataOut, out error));
        }

        [Fact]
        public void DBNullInput_IsSentAsOneEmptyString()
        {
            object dataOut;
            // DBNull becomes a one-element array holding "", so Generic returns 1 and echoes it
            // back.
            Assert.Equal(1, Server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Server.AS_DataRequest("P", DBNull.Value);
            Assert.Contains("AS_DataRequest \"P\" {\"\"}", Host.Service.Received);
        }

        [Fact]
        public void AS_GetRecords_NormalisesCommandTextAndParamsAndClearsParams()
        {
            int recsOut;
            object ownerData = "";
            Apply("P", "r1");
            object parameters = DBNull.Value;
            Server.AS_GetRecords("P", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            // Params is set to "" after the call, whether it went in as DBNull or as a number.
            Assert.Equal("", parameters);
            parameters = 5;
            Server.AS_GetRecords("P", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal("", parameters);
            // A null CommandText is sent as "", DBNull params as {""}, and a lone value such as 5
            // is wrapped as {5}.
            Assert.Contains("AS_GetRecords \"P\" -1 0 \"\" {\"\"} \"\"", Host.Service.Received);
            Assert.Contains("AS_GetRecords \"P\" -1 0 \"\" {5} \"\"", Host.Service.Received);
        }
    }
}
