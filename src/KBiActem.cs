/*
 * Exposes a COM server object that forwards each call to a sessionful WCF service and turns WCF
 * failures into COMException. Set_Appserver builds the channel and ProgramLogin logs in; both keep
 * their inputs in fields, which InicializaServer later replays to rebuild the channel and log in
 * again. After a CommunicationException, EjecutarSQL and every IAppServer method except AS_Execute
 * reconnect this way and retry the call once, while the remaining methods only wrap the error.
 * Set_Appserver and ProgramLogin must therefore run before any other call, and Dispose closes or
 * aborts the current channel.
 */
using KactusDiscovery;
using Midas;
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Security.Principal;

namespace KBiActemBD
{
    /// <summary>
    /// The fixed GUID and ProgId let COM clients create the class by name, and AutoDual also
    /// exposes its public members through a class interface, so changing either identifier or the
    /// order of members changes what existing clients bind to.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("58B9FD9D-66C0-40F4-ACF0-55419E9CC0F3")]
    [ProgId("KBiActemBD.KBiActem")]
    public class KBiActem : IAppServer, IDisposable, IKBiActem
    {

        #region Variables
        /// <summary>
        /// Channel proxy that every call goes through; Set_Appserver replaces it each time it runs,
        /// and the casts to IClientChannel rely on WCF channel proxies implementing that interface.
        /// </summary>
        private ServiceReference.IKBiActemWCF com;
        
        /// <summary>
        /// Login input kept by ProgramLogin so InicializaServer can send the same data again after
        /// a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of a replayed login; only g_Txterror is read afterwards,
        /// as the text of the COMException raised when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint saved by Set_Appserver so InicializaServer can rebuild the channel to the same
        /// server.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended to the exception type name when a timeout or communication failure is reported
        /// to the COM caller, replacing the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion
        #region IAppServer methods

        /// <summary>
        /// Forwards to the server. On a communication failure it reconnects, logs in again and
        /// retries once. A second failure inside the catch is not wrapped and reaches the caller as
        /// the raw WCF exception. On a timeout the server may already have applied the delta, so it
        /// reconnects and logs in again but raises the timeout instead of sending the delta twice.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an Empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex3)
            {
                // A service fault keeps only its message as the COM error text, with no type name
                // in front of it.
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException ex2)
            {
                InicializaServer();
                throw new COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex4)
            {
                // Any other exception becomes its full type name followed directly by its message,
                // with no separator between them.
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call: a null CommandText is sent as an empty
        /// string, and Params is turned into the object[] the contract needs. DBNull becomes {""},
        /// an existing array is passed as is, and any other value is wrapped, so Params = 5 is sent
        /// as {5}. This is the only method that also retries after a timeout, reconnecting and
        /// sending the same array again.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] array;
            if (Params is object[])
            {
                array = (object[])Params;
            }
            else
            {
                array = new object[1];
                array[0] = Params;
            }
            object result;
            try
            {
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                // Params is reset after the call, so whatever the server returned through the ref
                // array never reaches the COM caller.
                Params = "";
                return result;
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect, log in again, then repeat the call once; an exception from the
                // repeated call escapes this catch unwrapped.
                InicializaServer();
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, which is sent as {""}, or an object[]; the cast sits outside the
        /// try, so any other type raises InvalidCastException to the caller instead of a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] array;
            if (!(Data is DBNull))
            {
                array = (object[])Data;
            }
            else
            {
                array = new object[1];
                array[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, array);
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException)
            {
                // Retries once after a reconnect; unlike AS_GetRecords, a timeout is not retried
                // but reported with the fixed message.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, array);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_GetParams and AS_RowRequest: one retry after reconnecting
        /// on a communication failure, none on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
        }

        /// <summary>
        /// The only IAppServer method that never reconnects: a communication failure is reported
        /// with its own message instead of the fixed text, and on success Params and OwnerData come
        /// back as the server set them.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
        }
        #endregion
        /// <summary>
        /// Rebuilds the channel from the saved host and port and replays the saved login. Only a
        /// login result of 1 raises, with the server's error text; a communication failure or
        /// timeout during the replay makes ProgramLogin return 0, so the caller's retry still runs
        /// on the new channel and any failure then comes from the retried call.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        #region IKBiActem methods
        /// <summary>
        /// Saves the endpoint before creating the wrapper so that a later InicializaServer
        /// reconnects to the same host and port.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            ServiceWrapper<ServiceReference.IKBiActemWCF> serviceWrapper = new ServiceWrapper<ServiceReference.IKBiActemWCF>(host, port);
            // The channel it replaces, faulted when a reconnect calls this, is aborted to release its
            // session and connection.
            if (this.com != null)
            {
                ((IClientChannel)com).Abort();
            }
            this.com = serviceWrapper.Channel;
        }

        /// <summary>
        /// g_data_in is stored before the call, even when the call then fails, so a later reconnect
        /// replays these inputs. The cast inside the try means a non-array input becomes a
        /// COMException. Communication failures and timeouts do not throw: they return 0 with
        /// p_data_out set to the boxed integer 0 and p_txtError holding the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            int result;
            try
            {
                g_data_in = p_data_in;
                object[] array2;
                result = this.com.ProgramLogin((object[])p_data_in, out array2, out p_txtError);
                p_data_out = array2;
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                result = 0;
            }
            catch (TimeoutException ex2)
            {
                p_data_out = 0;
                p_txtError = ex2.Message;
                result = 0;
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.Message);
            }
            return result;
        }

        /// <summary>
        /// DBNull input is sent as {""}; the cast to object[] is outside the try, so another
        /// non-array type raises InvalidCastException directly. No reconnect is tried:
        /// communication failures and timeouts both become COMException with the fixed text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] array;
            if (pDataIN is DBNull)
            {
                array = new object[1];
                array[0] = "";
            }
            else
            {
                array = (object[])pDataIN;
            }
            int result;
            try
            {
                object[] array2;
                result = this.com.Generic(array, out array2);
                pDataOUT = array2;
            }
            catch (FaultException ex3)
            {
                throw new COMException(ex3.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + this.Message);
            }
            catch (Exception ex4)
            {
                throw new COMException(ex4.GetType().FullName + ex4.Message);
            }
            return result;
        }

        /// <summary>
        /// Same wrapping as the next four methods, none of which reconnects: type name and message
        /// are joined with two spaces, and a communication failure or timeout carries the fixed
        /// text instead of its own message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pData;
                // The cast is inside the try, so a non-array pArrPrograma surfaces as a
                // COMException whose text starts with System.InvalidCastException and two spaces.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData);
                pDataOUT = pData;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        /// <summary>
        /// The communication-failure path recasts pDataIN and calls again after a fresh login. Like
        /// the other retries, a second failure escapes without being wrapped as a COMException. On
        /// a timeout the server may already have run the statement, so it logs in again but raises
        /// the timeout instead of running the statement twice.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pData;
            int retorn;

            try
            {
                // A non-array pDataIN fails this cast inside the try and reaches the caller as a
                // wrapped InvalidCastException.
                retorn = com.EjecutarSQL((object[])pDataIN, out pData, out pStError);
                pDataOUT = pData;
                return retorn;
            }
            catch (FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // A replayed login that returns 1 raises a COMException here, before the statement
                // is sent again.
                InicializaServer();
                retorn = com.EjecutarSQL((object[])pDataIN, out pData, out pStError);
                pDataOUT = pData;
                return retorn;
            }
            catch (TimeoutException exc)
            {
                InicializaServer();
                throw new COMException(exc.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        #endregion

        #region IDisposable Members

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
                // the field stays set afterwards, so a second Dispose still sees this same
                // channel.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
