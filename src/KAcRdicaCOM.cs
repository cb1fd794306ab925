/*
 * Exposes a COM object whose calls are forwarded to a WCF service channel held in com, with every
 * failure surfaced to the COM caller as a COMException. Set_Appserver must run first: it builds
 * the channel and stores the address and station values. ProgramLogin records its input in
 * g_data_in. InicializaServer then uses both stored values to rebuild the channel and log in
 * again. Seven methods call InicializaServer after a CommunicationException and retry once:
 * AS_ApplyUpdates, AS_GetRecords (which also does so on timeout), AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL. Dispose closes or aborts the
 * channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KAcRdicaBD.ServiceReference;
using KactusDiscovery;
namespace KAcRdicaBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID. Its parameters are Object so that COM clients can
    /// pass variant arrays, which the class casts to object[] before forwarding them to the
    /// service.
    /// </summary>
    [ComVisible(true)]
    [Guid("40CBEA6B-ACFE-41E3-BD2D-E66E22972CD5")]

    public interface IKAcRdica
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// member uses.
        /// </summary>
        void Set_Appserver(String valueA, string valueB);

        /// <summary>
        /// Besides calling the service, this stores p_data_in so that a later reconnection can
        /// repeat the same login.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
       }

    /// <summary>
    /// AutoDual exposes the class members to COM clients through a generated dual interface, and
    /// the ProgId lets late-bound clients create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KAcRdicaBD.KAcRdica")]
    [Guid("9F048523-6123-4188-99F3-0C46BD3DD4E9")]

    public class KAcRdica : IKAcRdica, Midas.IAppServer, IDisposable
    {


        #region ** KAcRdicaCOM

        /// <summary>
        /// This text is appended to the exception type name in communication and timeout messages.
        /// In some methods no separator is added, and in others two spaces are added.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before then throws
        /// NullReferenceException inside a try block and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IKAcRdicaWCF com = null;

        /// <summary>
        /// COM creation needs a public parameterless constructor. No channel exists yet at this
        /// point.
        /// </summary>
        public KAcRdica()
        {

        }
        /// <summary>
        /// Input of the most recent ProgramLogin call. InicializaServer replays it, so reconnection
        /// assumes that a login has already been made.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and g_Txterror receive the output of logins run by InicializaServer. Nothing
        /// shown reads them except the exception text thrown on a failed re-login.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// This field and g_station are saved by Set_Appserver so that the channel can be rebuilt
        /// later with the same address and station.
        /// </summary>
        private string g_base_address;
        private string g_station;

        /// <summary>
        /// Runs only from catch blocks. Any exception it throws, including the COMException for a
        /// failed login, leaves the calling method directly, because sibling catch clauses do not
        /// handle exceptions raised inside a catch.
        /// </summary>
        void InicializaServer()
        {
            this.Set_Appserver(g_base_address, g_station);
            // This login goes through the public ProgramLogin, so it overwrites g_data_out and
            // g_Txterror. A return of 1, or a 0 with error text from a communication failure or
            // timeout, counts as failure; any other code continues to the retry.
            int ret = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (ret==1 || (ret==0 && !String.IsNullOrEmpty(g_Txterror)))
            {
                throw new COMException(g_Txterror);
            }
        }




        /// <summary>
        /// Esta instancia inicializa la dirección del services en IIS
        /// </summary>
        /// <param name="valueA">Ruta : http://servidor/</param>
        /// <param name="valueB">Estación del servicio : IWcfKactus </param>
        /// 

        public void Set_Appserver(String valueA, string valueB)
        {
         
            this.g_base_address = valueA;
            this.g_station = valueB;
            // This aborts the previous channel and replaces it. The address values are kept so
            // that InicializaServer can rebuild the channel later.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKAcRdicaWCF>(valueA, valueB).Channel;
            
        }
        void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #endregion ** KAcRdicaCOM

        #region ** IAppServer Members

        /// <summary>
        /// Forwards a batch of changes and reports the server's ErrorCount through the out
        /// parameter.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            // FaultException derives from CommunicationException, so its catch must come first. If
            // it did not, server-side faults would trigger a reconnect and replay the call instead
            // of reporting the fault.
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                if (result == null)
                    return DBNull.Value;
                else return result;
                  

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {

                // The call is retried only once. If the retry fails, its exception propagates raw,
                // without being wrapped in a COMException.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else return result;

            }
            catch (TimeoutException ex)
            {
                // The server may have applied the Delta already, so a timeout is not retried.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Example: a failed cast produces the message "System.InvalidCastException"
                // immediately followed by the original message, with no separator.
                throw new COMException(ex.GetType().FullName+ex.Message);
            }
        }

        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is replaced with an empty string before the call is forwarded.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] lParams;

            // The service expects an array. A DBNull Params becomes { "" }, a null Params becomes
            // { null }, and an existing object[] is passed through unchanged.
            if (Params is object[])
                lParams = (object[])Params;
            else
            {
                lParams = new object[1];
                lParams[0] = Params;
            }
            object result;

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                // Values the provider returns in lParams are passed back to the client.
                Params = lParams;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = lParams;

                return result;


            }
            catch (TimeoutException)
            {
                // This is the only method that reconnects and retries after a timeout. Other
                // methods with side effects report a timeout instead of retrying.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = lParams;

                return result;


              
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName+ ex.Message);
            }

        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lParams;

            // A DBNull Data becomes { "" }. Any other value is cast to object[] outside the try
            // block, so a value that is not an array throws InvalidCastException unwrapped.
            if (!(Data is DBNull))
                lParams = (object[])Data;
            else
            {
                lParams = new object[1];
                lParams[0] = "";
            }





            try
            {
                return com.AS_DataRequest(ProviderName , lParams);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The server receives the same lParams after reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lParams);

               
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

        public object AS_GetProviderNames()
        {
            try
            {
                // If com is still null, the NullReferenceException lands in the final catch and is
                // reported as "System.NullReferenceException" plus its message.
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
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
                // OwnerData round-trips by reference, so values the service sets are returned to
                // the caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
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
                // Row and OwnerData are forwarded without any normalization.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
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

        /// <summary>
        /// Unlike the other AS_ methods, this one does not reconnect on CommunicationException. It
        /// only reports the message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                throw new COMException(ex.Message);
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

        #region ** KAW_clsKactusBL Members



        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                // The input is stored before the cast. A value that is not an array is therefore
                // still saved for InicializaServer, even though the cast throws and is reported as
                // a COMException.
                g_data_in = p_data_in;
                object[] lData_In = (object[])p_data_in;
                object[] lResulObjSearch;
                int lResulConn = com.ProgramLogin(lData_In, out lResulObjSearch, out p_txtError);
                p_data_out = lResulObjSearch;

                return lResulConn;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The output becomes a boxed 0 rather than an array, and the exception text is
                // returned as the error so the caller can test it.
                p_data_out = 0;
                p_txtError = ex.Message;
           

            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
               
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
            // Reached only after a communication or timeout failure. A result of 0 with non-empty
            // error text marks a failure, and InicializaServer relies on that.
            return 0;
        }

        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] lData_IN;

            // A DBNull input is sent as the one-element array { "" }, the same as in
            // AS_DataRequest.
            if (pDataIN is DBNull)
            {
                lData_IN = new object[1];
                lData_IN[0] = "";
            }
            else
                lData_IN = (object[])pDataIN;
            try
            {
                object[] lResulObjSearch;
                int lResulConn = com.Generic(lData_IN, out lResulObjSearch);
                pDataOUT = lResulObjSearch;

                return lResulConn;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect. A communication failure is reported with the type
                // name followed directly by Message.
                throw new COMException(ex.GetType().FullName + Message);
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the messages put two spaces between the exception type name and
                // the text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so an argument that is not an array is
                // reported as "System.InvalidCastException  " followed by the message.
                object[] lArrPrograma = (object[])pArrPrograma;
                object[] lResulObjSearch;
                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lResulObjSearch);
                pDataOUT = lResulObjSearch;


            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] lData_IN;


                // A DBNull or scalar pDataIN is not wrapped here, so it fails this cast and is
                // reported through the final catch.
                lData_IN = (object[])pDataIN;

                return com.GenerarRMT(lData_IN);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] lData_IN;


                // As in GenerarRMT, only an object[] passes this cast.
                lData_IN = (object[])pDataIN;
          
                com.AsignaEmpresa(lData_IN);

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lData_IN;

                lData_IN = (object[])pDataIN;
                object[] lResulObjSearch;
                // The server's error text goes directly to pStError. The integer result is
                // returned without interpretation.
                int lResult = com.EjecutarSQL(lData_IN, out lResulObjSearch, out pStError);
                pDataOUT = lResulObjSearch;
                return lResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The locals from the try block are not in scope inside the catch, so the input is
                // cast again before the single retry.
                object[] lData_IN;

                lData_IN = (object[])pDataIN;
                object[] lResulObjSearch;
                int lResult = com.EjecutarSQL(lData_IN, out lResulObjSearch, out pStError);
                pDataOUT = lResulObjSearch;
                return lResult;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the SQL already, so a timeout is not retried.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        } //EjecutarSQL

        #endregion

        #region ** Disposable Members

        /// <summary>
        /// Calling Dispose more than once, or calling it on an object that was never set up, does
        /// nothing harmful when com is null.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted instead, and
                // the method returns without calling Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {

                    ((IClientChannel)com).Abort();
                    return;
                }
                ((IClientChannel)com).Close();
            }
        }



        #endregion
    }

}
