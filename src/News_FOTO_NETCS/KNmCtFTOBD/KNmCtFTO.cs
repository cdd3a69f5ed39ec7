/*
 * Exposes a COM-visible proxy that forwards calls from COM clients to a session-based WCF service
 * channel, and turns the results and errors into forms COM can use. Set_Appserver must run first
 * to build the channel from a host and port. ProgramLogin should follow, because it records the
 * login payload that InicializaServer later replays. When some calls fail with a
 * CommunicationException or TimeoutException, InicializaServer rebuilds the channel and logs in
 * again, and the call is repeated once; other calls report such failures as COMException text.
 * Service faults become a COMException carrying the fault message, and Dispose closes or aborts
 * the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using Midas;

namespace KNmCtFTOBD
{
    /// <summary>
    /// COM interface for the operations other than the AS_ ones; COM clients bind to it through its
    /// fixed Guid, so changing the Guid breaks existing clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("F2166D3F-95A0-489E-9AF3-BEEC1691D15F")]
    public interface IAppServerProxy
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual builds a class interface from all public members, and the ProgId lets late-bound
    /// clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmCtFTOBD.KNmCtFTO")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("608DDE59-8EFE-4349-A8B6-7E3F094DA3B8")]
    public class KNmCtFTO : IAppServerProxy,IAppServer, IDisposable
    {
        /// <summary>
        /// Text added after the exception type name when a call fails with a timeout, or in several
        /// methods with a communication error; it tells the user that the inactivity time was
        /// exceeded and that they must log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Channel to the service; it is null until Set_Appserver runs and is replaced whenever
        /// InicializaServer reconnects.
        /// </summary>
        private KNmCtFTOBD.ServiceReference.IKNmCtFTOWCF com;
        /// <summary>
        /// Login payload from the last ProgramLogin call, which InicializaServer replays;
        /// g_data_out and g_Txterror only receive the outputs of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver so that InicializaServer can rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        //--------------------------------------------------------------------------------------
        //The APPSERVER METHODS
        //--------------------------------------------------------------------------------------
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vartmp;
            try
            {
                // The order of the catches matters: FaultException derives from
                // CommunicationException, so it must be caught first to be reported instead of
                // retried.
                vartmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // instead of an empty reference.
                if (vartmp == null) return DBNull.Value;
                else return vartmp;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch(CommunicationException){
                // Reconnect, log in again, then repeat the call once; the repeat runs outside the
                // try, so a second failure reaches the caller as the exception itself.
                InicializaServer();
                vartmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vartmp == null) return DBNull.Value;
                else return vartmp;
            }
            catch(TimeoutException){
                InicializaServer();
                vartmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vartmp == null) return DBNull.Value;
                else return vartmp;
            }
            catch (Exception e)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] paramtmp;
            object vartmp;

            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull params become an empty string, which the else branch wraps in a one-element
            // array, so the service receives [""].
            if (Params is DBNull) Params = "";
            // An object[] is passed unchanged; any other single value, such as 5, is wrapped as
            // new object[] { 5 }.
            if ((Params is object[]) && !(Params is DBNull))
                paramtmp = (object[])Params;
            else
            {
                paramtmp = new object[1];
                paramtmp[0] = Params;
            }
            try
            {
                vartmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramtmp, ref OwnerData);
                // After the call the caller's Params is reset to an empty string; values the
                // service returned in paramtmp are not copied back.
                Params = "";
                return vartmp;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-repeat path as AS_ApplyUpdates; the repeat reuses the
                // paramtmp array built above.
                InicializaServer();
                vartmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramtmp, ref OwnerData);
                Params = "";
                return vartmp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vartmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramtmp, ref OwnerData);
                Params = "";
                return vartmp;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Datatmp;

            // Data must be DBNull or an object[]. DBNull is sent as [""], and any other type fails
            // the cast before the try is entered.
            if (!(Data is DBNull))
                Datatmp = (object[])Data;
            else
            {
                Datatmp = new object[1];
                Datatmp[0] = "";
            }
            try { return com.AS_DataRequest(ProviderName, Datatmp); }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Here only a communication error leads to a reconnect and one repeat; a timeout
                // is reported with the inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Datatmp);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetProviderNames()
        {
            try { 
                // The provider names are returned exactly as the service gives them, with no
                // null-to-DBNull conversion.
                return com.AS_GetProviderNames(); 
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            // OwnerData is passed by reference, so values the service writes back reach the COM
            // caller.
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Same reconnect rule as AS_GetParams: one repeat after a communication error and none
        /// after a timeout.
        /// </summary>
        public object AS_RowRequest(string ProviderName,
           object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                 // No reconnect is tried here: communication errors are reported with their own
                 // message and timeouts with the inactivity text.
                 com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        //-----------------------------------------------------------
        //--- Implementation Methods
        // --------------------------------------------------------

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The payload is stored before the call, even if the login then fails, so
                // InicializaServer replays the latest attempt.
                g_data_in = p_data_in;
                object[] o;
                // p_data_in must be an object[]; any other type throws InvalidCastException inside
                // the try, and the last handler wraps it.
                int i =com.ProgramLogin((object[])p_data_in, out o, out p_txtError);

                p_data_out = o;
                return i;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Transport failures do not throw here: the caller gets 0 as the result, a boxed 0
                // as the output and the exception message as the error text. InicializaServer only
                // throws on a result of 1, so such a failure during a reconnect lets the repeated
                // call go ahead.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }



        public int Generic(Object pDataIN, out Object pDataOUT)
        {

            Object[] l_mvarRequest;
            // DBNull input is sent as [""]; any other value that is not an array fails the cast
            // before the try.
            if (pDataIN is System.DBNull)
            {
                l_mvarRequest = new Object[1];
                l_mvarRequest[0] = "";
            }
            else
                l_mvarRequest = (Object[])pDataIN;
            try
            {

                int res;
                object[] o;
                res = com.Generic(l_mvarRequest, out o);
                pDataOUT = o;
                return res;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here: a communication error is reported as its type name followed
                // by the inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {

            try
            {
                // Returns the server's date and time as the service reports it; errors are wrapped
                // with two spaces between the type name and the message.
                return com.BuscarFechaServidor();
            } catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            } catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] o;
                // pArrPrograma is cast inside the try, so an argument that is not an array comes
                // back as a wrapped COMException; the output array is handed back as a plain
                // object.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out o);

                pDataOUT = o;
                return ;
            } catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]; the service's integer result is returned unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The service call returns nothing, so on success there is no output to pass on.
                com.AsignaEmpresa((object[])pDataIN);

                return ;
            } catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TE)
            {
                throw new COMException(TE.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] o;
                // Uses the same reconnect-and-repeat path as AS_ApplyUpdates for both
                // communication errors and timeouts; if pDataIN is not an array, the cast throws
                // inside the try and the last handler wraps it.
                int i = com.EjecutarSQL((object[])pDataIN, out o, out pStError);

                pDataOUT = o;
                return i;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] o;
                int i = com.EjecutarSQL((object[])pDataIN, out o, out pStError);

                pDataOUT = o;
                return i;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] o;
                int i = com.EjecutarSQL((object[])pDataIN, out o, out pStError);

                pDataOUT = o;
                return i;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the stored login. A
        /// replay result of 1 is treated as a failed login and raised with the service's error
        /// text.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(this.g_host, this.g_port);
            if (ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
                throw new COMException(this.g_Txterror);
        }

        public void Set_Appserver(string host, string port)
        {
            this.g_host = host;
            this.g_port = port;
            // The contract requires a session, so a new channel means a new server session with no
            // login state, which is why callers log in again after this.
            com = new ServiceWrapper<KNmCtFTOBD.ServiceReference.IKNmCtFTOWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        public void Dispose()
        {
            // Nothing is done if Set_Appserver never ran.
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if(((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else        
                    ((IClientChannel)com).Close();
            }
        }
    }
}
