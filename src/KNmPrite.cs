/*
 * Exposes a remote application server to COM clients by forwarding each IAppServer provider call
 * and each IKNmPrite operation to a WCF service channel held in com. Set_Appserver must run first
 * to build that channel, and ProgramLogin next, because the service contract requires a session
 * and InicializaServer replays the stored login input after reconnecting. Most catch blocks turn
 * failures into COMException: service faults keep the server's text, while communication failures
 * and timeouts either raise the inactivity message or reconnect and resend once, depending on the
 * method. Dispose closes the channel, or aborts it when it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;
using KNmPriteBD.ServiceReference;

namespace KNmPriteBD
{    
    [Guid("0FA924DB-DC9F-45AA-A4FC-D9293F230C41")]
    [ProgId("KNmPriteBD.KNmPrite")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmPrite : IKNmPrite, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced on each later call to it. The code casts it
        /// to IClientChannel to abort or close it.
        /// </summary>
        private IKNmPriteWCF com;

        /// <summary>
        /// Input of the last ProgramLogin call, kept so that InicializaServer can log in again with
        /// the same data after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Both receive the output of the replayed login, and g_Txterror becomes the COMException
        /// text when that replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Remembered from Set_Appserver so that a reconnect targets the same server and port.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        #region IAppServer Members

        /// <summary>
        /// Appended to the exception's full type name. The AS_ members and Generic join them with
        /// no separator, and the later members put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A communication failure rebuilds the channel, logs in again and retries once. A failure on
        /// the retry is not caught and reaches the COM caller untranslated. A timeout rebuilds the
        /// channel and logs in again but does not resend, since the server may already have applied
        /// the delta: it raises the inactivity message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result becomes DBNull.Value, so the COM caller receives a database null
                // instead of a null reference.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException Ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the CommunicationException one. A server-side fault passes its own text
                // on without any reconnect.
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object return_value;
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull becomes "", which the next step wraps as well. For example, DBNull becomes
            // {""}, a scalar 5 becomes {5}, and an object[] is passed unchanged.
            if (Params is DBNull) Params = "";
            
            object[] parametros;
            if (Params is object[])
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                return_value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Params is reset to "" for the COM caller, and whatever the service wrote back
                // into parametros through ref is dropped.
                Params = "";
                return return_value;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Reconnect, log in again and resend once. An exception from the resend is not
                // translated.
                return_value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return return_value;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also resends the read after reconnecting.
                InicializaServer();
                return_value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return return_value;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
               
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // This conversion runs before the try. A non-DBNull value that is not an object[]
            // throws InvalidCastException, which reaches the caller without being wrapped in a
            // COMException.
            if (!(Data is DBNull))
                parametros = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding "".
                parametros = new object[1];
                parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and retry once, the same way AS_GetProviderNames, AS_GetParams and
                // AS_RowRequest do. A second failure escapes untranslated.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException ex)
            {
                // A timeout neither reconnects nor retries, and the current channel is kept.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and log in again, then repeat the call once.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The same OwnerData reference is passed again on the retry.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry sends the same Row and RequestType.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException Ex)
            {
                // This is the only provider call that does not reconnect on a communication
                // failure. It reports only the exception text and leaves the channel as it is
                // until another call or Set_Appserver replaces it.
                throw new COMException(Ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the channel from the stored server and port, then replays the stored login
        /// input to open a new session. Only a login result of 1 counts as failure and raises
        /// g_Txterror. A fault raised during the replay surfaces as the COMException from
        /// ProgramLogin.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Builds a new channel on every call, and aborts the previous one, which may be faulted.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmPriteWCF>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
       }

        /// <summary>
        /// Stores p_data_in before casting, so a later reconnect reuses it. A non-array input
        /// throws inside the try and becomes a COMException. A communication failure or timeout
        /// returns 1, the failure result, with the exception's text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                var vin = (object[])p_data_in;
                object[] vout;
                // On success p_txtError holds whatever the service returned.
                int res = com.ProgramLogin(vin, out vout, out p_txtError);
                p_data_out = vout;
                return res;
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException Ex)
            {
                // On this failure path p_data_out is the integer 0 and not an array, so callers
                // must check the result before reading it.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch(TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch(Exception Ex)
            {
                throw new COMException(Ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vin;
            // DBNull is sent as {""}. Any other input is cast before the try, so a non-array input
            // throws an untranslated InvalidCastException.
            if (pDataIN is DBNull)
            {
                vin = new object[1];
                vin[0] = "";
            }
            else { 
                vin = (object[])pDataIN;
            }
            try
            {
                object[] vout;
                // The service's result code is returned unchanged.
                int res = com.Generic(vin, out vout);
                pDataOUT = vout;
                return res;
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException Ex)
            {
                // Neither communication failures nor timeouts reconnect here. Both produce the
                // inactivity message, and the channel stays as it is.
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch(TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The date and time come from the server, not from the local clock.
                return com.BuscarFechaServidor();
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // The text is the type name, two spaces, then the inactivity message. The same
                // format is used from here down to AsignaEmpresa.
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A failure of this call raises a COMException and never triggers a reconnect.
                com.ActualizarSalidas(pStCodProg);   
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException that
                // starts with the InvalidCastException type name.
                var vin = (object[])pArrPrograma;
                object[] vout;
                com.BuscarPathProgramaArreglo(vin, pStParams, pStTipUsua, pStCodUsua, out vout);
                // pDataOUT is assigned only on success; every catch clause throws.
                pDataOUT = vout;
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch(TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's int is returned as is. A non-array input fails inside the try and
                // is wrapped like any other exception.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch(TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A non-array input is reported as a COMException, not as an InvalidCastException.
                var vin = (object[])pDataIN;
                com.AsignaEmpresa(vin);
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch(TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Reconnects, logs in again and retries once on communication failure, like AS_ApplyUpdates.
        /// A failure on the retry escapes untranslated. A timeout reconnects and logs in again but
        /// does not run the statement a second time: it raises the inactivity message.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] vin;
            object[] vout;
            int res;
            try
            {
                vin = (object[])pDataIN;
                // If the first cast had failed, the general Exception clause would handle it, so
                // the retry below always sees an input that was already cast successfully.
                res = com.EjecutarSQL(vin, out vout, out pStError);
                pDataOUT = vout;
                return res;
            }
            catch(FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch(CommunicationException)
            {
                InicializaServer();
                // The retry sends the same input again, and the new pStError and pDataOUT replace
                // anything from the failed attempt.
                vin = (object[])pDataIN;
                res = com.EjecutarSQL(vin, out vout, out pStError);
                pDataOUT = vout;
                return res;
            }
            catch(TimeoutException ex)
            {
                // This rebuilds the session so that the next call can work, but the caller still
                // receives an error for this call.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted, because closing it would throw. Otherwise the
                // channel is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                { ((IClientChannel)com).Abort(); }
                else { ((IClientChannel)com).Close();}         
            }
        }       
    }
}
