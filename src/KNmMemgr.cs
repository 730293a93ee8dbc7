/*
 * Exposes a COM-creatable object that forwards each interface member to a session-based WCF
 * service through one channel proxy, turning COM variants into the object arrays the contract
 * uses. Set_Appserver must run first to build the channel, and ProgramLogin records the login
 * payload. InicializaServer replays that payload on a fresh channel, and several members call it
 * to reconnect and retry once after a CommunicationException. Service faults, timeouts and other
 * exceptions are rethrown as COMException, so the COM caller receives a failed HRESULT with text.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmMemgrBD.ServiceReference;

namespace KNmMemgrBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgIdAttribute("KNmMemgrBD.KNmMemgr")]
    [Guid("955438FE-6276-447F-8524-ED069530AB69")]

    public class KNmMemgr : IKNmMemgr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy to the service, null until Set_Appserver runs; every member calls through
        /// it inside its try block, so a call made before Set_Appserver ends as a COMException
        /// wrapping a NullReferenceException.
        /// </summary>
        private IKNmMemgrWCF com;
        /// <summary>
        /// Last payload passed to ProgramLogin, which InicializaServer sends again after rebuilding
        /// the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Only InicializaServer writes these two fields, and only g_Txterror is read, as the text
        /// of the COMException raised when the replayed login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused unchanged when InicializaServer
        /// rebuilds the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended to the exception type name when a call times out, or when it loses its channel
        /// in a member that does not reconnect. Generic and the AS_ members join the two with no
        /// separator, and the later members use two spaces, as in "System.TimeoutException  "
        /// followed by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// A COM client creates the object through this parameterless constructor, which leaves the
        /// channel unset until Set_Appserver is called.
        /// </summary>
        public KNmMemgr()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the last endpoint values and replays the last login payload,
        /// so a retry runs in a fresh session. This only works after Set_Appserver and ProgramLogin
        /// have each succeeded once. A login result of 1 is raised as a COM error carrying its
        /// error text.
        /// </summary>
        private void InicializaServer()
        {
            // The contract is declared with SessionMode.Required, so login state belongs to a
            // session; the new channel starts without it and must log in again before the failed
            // call is retried.
            Set_Appserver(this.g_host, this.g_port);
            // The output goes into the shared fields, not to the retrying member, so only the
            // result code matters; a communication failure during the replay also returns 1 and so
            // becomes a COMException here.
            if (ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
        }

        #region IAppServer Members

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, which COM interop marshals
        /// as a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it must be caught first: a
            // fault raised by the service passes through with its own message and does not start
            // the reconnect below. Every member uses this order.
            try
            {
                object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (valor == null) return DBNull.Value;
                return valor;
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {

                // Only one retry: an exception from InicializaServer or from the second call is
                // thrown inside this catch block, so the later catch clauses of the same try do
                // not handle it, and it escapes without the COMException wrapping they apply.
                InicializaServer();
                object valor = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (valor == null) return DBNull.Value;
                return valor;
            }
            catch (System.TimeoutException e)
            {
                // A timeout is reported without reconnecting here, unlike in AS_GetRecords.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }



        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Arguments are normalised before the call: a null CommandText becomes an empty
            // string, and Params is always sent as an object array. For example, DBNull becomes
            // [""], the integer 5 becomes [5], and an object[] is sent as it is.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] tmp;
            if (Params is object[])
                tmp = (object[])Params;
            else
            {
                tmp = new object[1];
                tmp[0] = Params;
            }
            try
            {
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData);
                // On success the caller gets Params back as an empty string, not the array the
                // service returned through the ref argument tmp.
                Params = "";
                return resp;
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData); Params = "";
                return resp;
            }
            catch (System.TimeoutException)
            {
                // Here a timeout is handled like a lost channel: the session is rebuilt and the
                // same request is sent once more.
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData); Params = "";
                return resp;
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tmp;
            // A COM null variant arrives as DBNull and is sent as [""]. Any other Data must be an
            // object array, and because this cast runs before the try block, a value of another
            // type throws InvalidCastException directly rather than a COMException.
            if (!(Data is DBNull))
                tmp = (object[])Data;
            else
            {
                tmp = new object[1];
                tmp[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, tmp);
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, tmp);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // There is no retry here: a lost channel is reported as a COMException with the WCF
            // message alone, without the type name or the re-login text used elsewhere.
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        #endregion
        #region IKNmMemgr Members
        /// <summary>
        /// This must be called before any other member. Each call replaces the channel and aborts
        /// the previous one.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // The endpoint is stored first so InicializaServer can rebuild the channel later from
            // the same values.
            g_host = host;
            g_port = port;
            // Abort is used rather than Close because Close throws on a faulted channel, and
            // InicializaServer calls this method right after a communication failure.
            if (com != null)
                ((System.ServiceModel.ICommunicationObject)com).Abort();
            // The Channel obtained here is later cast to ICommunicationObject and IClientChannel,
            // so it must be a WCF channel proxy.
            com = new ServiceWrapper<IKNmMemgrWCF>(host, port).Channel;
            ((System.ServiceModel.ICommunicationObject)com).Faulted += OnChannelFaulted;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)this.com;
                // Close on a faulted channel throws, so a faulted channel is aborted instead; in
                // any other state Close shuts the session down in order.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }


        /// <summary>
        /// This stores the payload before sending it, so the value is kept even when the login call
        /// fails. A communication failure or timeout returns the error code 1, with p_data_out set
        /// to 0 and the error text in p_txtError, instead of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // This cast is inside the try block, so a payload that is not an object array
                // reaches the general catch and becomes a COMException carrying only the message,
                // without the type name other members prepend.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int resp = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return resp;
            }
            catch (System.ServiceModel.FaultException e)
            { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Returning 1 instead of throwing lets InicializaServer treat a lost connection
                // like a failed login; p_data_out is then the boxed integer 0, not an array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // A COM null variant arrives as DBNull and is sent as [""]. This cast also sits before
            // the try block, so a non-array input throws InvalidCastException directly.
            if (pDataIN is DBNull)
            {
                data_in = new object[1];
                data_in[0] = "";
            }
            else
                data_in = (object[])pDataIN;
            try
            {
                object[] data_out;
                int resp = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return resp;
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                // This member does not reconnect: both a lost channel and a timeout are reported
                // with the type name followed by Message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                // The service's DateTime is returned as it is; this member and the three after it
                // report failures without retrying.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // A program list that is not an object array ends in the general catch, for
                // example as "System.InvalidCastException  " followed by the cast message.
                object[] arrProgram = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(arrProgram, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A null pDataIN casts to a null array and is sent to the service as null; the
                // service's integer result is returned unchanged.
                object[] data_in = (object[])pDataIN;
                return com.GenerarRMT(data_in);
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                com.AsignaEmpresa(data_in);
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message); }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // The cast is repeated inside the retry block because locals declared in the try
                // block are not in scope in the catch blocks.
                object[] data_in = (object[])pDataIN; object[] data_out;
                int resp = com.EjecutarSQL(data_in, out data_out, out pStError); pDataOUT = data_out; return resp;
            }
            catch (System.ServiceModel.FaultException e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
            catch (System.ServiceModel.CommunicationException)
            {
                // The session is rebuilt and the query sent once more, so pDataOUT and pStError
                // come from the second call; a timeout is only reported.
                InicializaServer();
                object[] data_in = (object[])pDataIN; object[] data_out;
                int resp = com.EjecutarSQL(data_in, out data_out, out pStError); pDataOUT = data_out; return resp;
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message); }
        }
        #endregion

    }
}
