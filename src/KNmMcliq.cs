/*
 * Exposes a WCF service to COM clients. Each public method turns COM variants such as DBNull or a
 * plain object into the object[] arrays that the IKNmMcliqWCF contract expects, calls the channel
 * held in com, and reports failures as COMException. Set_Appserver must run first to create the
 * channel, and then ProgramLogin to log in. Both save their inputs in fields, so InicializaServer
 * can later rebuild the channel and log in again. Several methods use that to retry a call once
 * after a channel failure, while others only report the error, and Dispose closes or aborts the
 * channel at the end.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmMcliqBD.ServiceReference;

namespace KNmMcliqBD
{
	/// <summary>
	/// AutoDual gives COM clients a dual class interface over all public members, and the ProgId
	/// lets late-bound clients create the object by name.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("813880C2-827A-480E-8B88-F7BC2D857876")]
    [ProgId("KNmMcliqBD.KNmMcliq")]
    public class KNmMcliq : IMcliqBridge, Midas.IAppServer , IDisposable
    {
        /// <summary>
        /// Channel that every service call goes through. It stays null until Set_Appserver runs, so
        /// an earlier public call ends in a NullReferenceException that the general handler
        /// rethrows as a COMException.
        /// </summary>
        IKNmMcliqWCF com;

        /// <summary>
        /// Constructor de la clase KNmMcliq
        /// </summary>
        public KNmMcliq() {}
        #region InicializaServidor


        /// <summary>
        /// Login input, output and error text; g_data_in is written by ProgramLogin and replayed
        /// whenever InicializaServer rebuilds the channel, which also overwrites the other two.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Address last given to Set_Appserver, reused by InicializaServer to open the replacement
        /// channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Needs Set_Appserver and ProgramLogin to have run once. A login result of 1 becomes a
        /// COMException with the server's error text. Any other result, including the 0 that
        /// ProgramLogin returns on a channel failure, lets the caller go on to its retry.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in,out g_data_out,out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion InicializaServidor
        #region Appserver
        /// <summary>
        /// Stores the address and creates a channel without logging in, so ProgramLogin has to
        /// follow.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;


            // Aborts the previous channel, which may be faulted, and replaces it. The saved values
            // let InicializaServer rebuild the same connection later.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmMcliqWCF>(host, port).Channel;
        }
        /// <summary>
        /// Text appended to the exception type name when a call times out or, in the later methods,
        /// when the channel fails.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #endregion Appserver

        #region Midas
        /// <summary>
        /// A null result is replaced by DBNull.Value, which COM interop hands to the caller as a
        /// null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object returnValue;
            // FaultException derives from CommunicationException, so its handler has to come first
            // in every method; otherwise server faults would trigger the reconnect and retry.
            try
            {
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null) { return DBNull.Value; } else { return returnValue; };
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // A server fault passes on only its message, with no type name, and the channel is
                // not renewed.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a communication failure, the call is made once more on a fresh, logged-in
                // channel. If the second call throws, the exception is not caught here and reaches
                // the COM caller as it is.
                InicializaServer();
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null) { return DBNull.Value; } else { return returnValue; };
            }
            catch (System.TimeoutException ex)
            {
                // The server may have applied the delta already, so it is not sent again: the
                // channel is renewed and the caller gets the timeout.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                // Other errors are reported as the full type name directly followed by the
                // message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A null CommandText becomes an empty string, and Params is always sent as an array. For
        /// example, Params = DBNull becomes "" and then new object[] { "" }, while an object[] of
        /// two values is sent unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null){CommandText = "";}
            if (Params is DBNull){Params = "";}
            object[] tmpParam;
            if (Params is object[] && !(Params is DBNull)) { tmpParam = (object[])Params; } else { tmpParam = new object[1]; tmpParam[0] = Params; };
            object result;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParam, ref  OwnerData);
                // On every successful path the caller's Params is set to an empty string; the
                // values the service sends back in tmpParam are not copied out.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref tmpParam, ref  OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here renews the channel and repeats the call
                // once, the same as a communication failure.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref tmpParam, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
             // Declared outside the try so the retry after a communication failure sends the same
             // array. DBNull becomes new object[] { "" }, and a value that is not an array fails
             // the cast and reaches the general handler.
             object[] tmpData = null;
             try
             {if (!(Data is DBNull)){tmpData = (object[])Data;}else{tmpData = new object[1]; tmpData[0] = "";}
              return com.AS_DataRequest(ProviderName, tmpData);}
            catch (System.ServiceModel.FaultException ex)
             {throw new COMException(ex.Message);}
            catch (System.ServiceModel.CommunicationException)
             {InicializaServer();return com.AS_DataRequest(ProviderName, tmpData);}
            catch (System.TimeoutException ex)
             {throw new COMException(ex.GetType().FullName + Message);}
            catch (System.Exception ex)
             {throw new COMException(ex.GetType().FullName + ex.Message);}
        }
        
        /// <summary>
        /// With no arguments, the retry after a communication failure simply repeats the call on
        /// the new channel; a timeout is reported without renewing the channel.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {             
                return com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {                
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Follows the AS_GetProviderNames pattern: one retry on a fresh, logged-in channel after a
        /// communication failure, and a timeout reported without reconnecting.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Row is sent as received, without the DBNull-to-array conversion used in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// The only AS_ method that does not reconnect on a communication failure: the error
        /// message goes to the caller and the channel is left as it is. Params is passed as a plain
        /// object, without the array wrapping of AS_GetRecords.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion Midas



        /// <summary>
        /// Saves the login input before casting it, so InicializaServer can replay it. The input
        /// must be an object[], or the cast fails and a COMException with only the message is
        /// thrown; InicializaServer treats a return of 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] tmpData = (object[])p_data_in;
                object[] tmpData2;
                int returnValue;
                returnValue = com.ProgramLogin(tmpData, out tmpData2, out p_txtError);
                p_data_out = tmpData2;
                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts do not throw here. The method returns 0,
                // sets p_data_out to the number 0 and puts the error message in p_txtError, so
                // InicializaServer continues to its caller's retry when a re-login fails this way.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }



        /// <summary>
        /// A DBNull input is sent as new object[] { "" }; any other input must be an object[].
        /// Nothing is retried: communication errors and timeouts both become a COMException with
        /// the type name and the inactivity text, and the channel is not renewed.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            try
            {
                object[] tmpData; if (pDataIN is DBNull) { tmpData = new object[1]; tmpData[0] = ""; } else { tmpData = (object[])pDataIN; };
                object[] tmpData2; int returnValue = com.Generic(tmpData, out tmpData2); pDataOUT = tmpData2;
                return returnValue;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (System.TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (System.Exception ex) {  throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the service's DateTime unchanged. In this method and the following ones, error
        /// texts put two spaces between the type name and the message, and only EjecutarSQL retries
        /// after a channel failure.
        /// </summary>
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The code string is forwarded unchanged, so a null is passed on as null.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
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
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A null input casts to null and is sent on, while a value that is not an array fails the
        /// cast and is reported with its type name. pDataOUT gets the service's array only on
        /// success, because every failure path throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] programData = (object[])pArrPrograma;
                object[] outData;
                com.BuscarPathProgramaArreglo(programData, pStParams, pStTipUsua, pStCodUsua, out outData);
                pDataOUT = outData;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer unchanged, with the same input rule as
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// Nothing is returned, so success shows only as the absence of a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's result together with its output array and error text, both set
        /// only when a call succeeds.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] tmpData = (object[])pDataIN;
                object[] tmpData2;
                int returnValue;
                returnValue = com.EjecutarSQL(tmpData, out tmpData2, out pStError);
                pDataOUT = tmpData2;
                return returnValue;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The try block's variables are out of scope here, so the input is cast again
                // before the single retry on a fresh, logged-in channel. If this second call
                // throws, the exception leaves the method uncaught.
                InicializaServer();
                object[] tmpData = (object[])pDataIN;
                object[] tmpData2;
                int returnValue = com.EjecutarSQL(tmpData, out tmpData2, out pStError);
                pDataOUT = tmpData2;
                return returnValue;
            }
            catch (System.TimeoutException ex)
            {
                // The server may have run the statement already, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }



        }

        /// <summary>
        /// Close throws on a faulted channel, so a faulted channel is aborted instead. A null
        /// channel, when Set_Appserver never ran, needs no cleanup.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
    }
}
