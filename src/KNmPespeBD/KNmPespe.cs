/*
 * Exposes a COM-visible object that forwards each call to a remote service channel and turns
 * service errors into COMException for the COM caller. Set_Appserver must run first, because it
 * builds the channel every other method uses. ProgramLogin should follow, because its input is
 * kept for reconnection. Several methods catch communication or timeout errors, rebuild the
 * channel and replay the login through InicializaServer, then repeat the call once, while the
 * others only convert the error. COM variants that arrive as DBNull or single values are reshaped
 * into the object arrays the service contract expects, and Dispose closes or aborts the channel.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace KNmPespeBD
{
    /// <summary>
    /// AutoDual gives COM clients a dual interface for the class's public members, and the ProgId
    /// lets them create the object by name.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("4B527C61-3A6A-44ED-AFD8-9D81D9D0089D")]
    [ProgId("KNmPespeBD.KNmPespe")]
    public class KNmPespe : IKNmPespe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service. It stays null until Set_Appserver runs and is replaced by
        /// each later call to it, including the calls made by InicializaServer.
        /// </summary>
        private ServiceReference.IKNmPespeWCF com;
        /// <summary>
        /// Fixed text added after the exception type name when a timeout or communication failure
        /// is reported instead of retried. In those cases the underlying exception message is
        /// dropped.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmPespe() { }


        /// <summary>
        /// Login input from the latest ProgramLogin call, replayed by InicializaServer after a
        /// reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the replayed login's outputs. Only g_Txterror is read, as the COMException
        /// text when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection arguments from the latest Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Reconnect step shared by the retrying methods: it builds a fresh channel from the stored
        /// arguments, then logs in again with the stored input. It relies on Set_Appserver and
        /// ProgramLogin having run earlier on this object.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);


            // Only a result of 1 counts as a failed login. If ProgramLogin itself hits a
            // communication or timeout error it returns 0, so no exception is raised here and the
            // caller's retry goes ahead on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }


        /// <summary>
        /// Both arguments are saved before the channel is created, so a later reconnect can repeat
        /// the same setup.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // Takes the Channel from a new service wrapper; any previous channel in the field is
            // simply replaced.
            com = (new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPespeWCF>(valueA, valueB)).Channel;
        }

        /// <summary>
        /// Sends a delta to the service and reconnects once on communication or timeout failures.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an empty one.
                if (objData == null)
                    return DBNull.Value;
                else
                    return objData;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // FaultException derives from CommunicationException, so it must be caught first.
                // A fault reported by the service is passed on with its own message and is not
                // treated as a lost connection.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again, then repeats the same call once. An
                // exception from this repeat is not caught here and reaches the caller
                // unconverted.
                InicializaServer();
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objData == null)
                    return DBNull.Value;
                else
                    return objData;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object objData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objData == null)
                    return DBNull.Value;
                else
                    return objData;
            }
            catch (System.Exception e)
            {
                // Any other error keeps its type name in the text, placed directly before the
                // message with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records after normalising the COM variant arguments: a null CommandText and a
        /// DBNull Params both become empty strings before the service call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            if (Params is object[] && !(Params is DBNull))  // Hay que eliminar DBNull, cuando ADO envía el parámetro ByRef porque este convierte los parámetros de tipo Variant a DBNull.Value, mientras que ADO.NET solo recibe cadena Empty cuando el parámetro es opcional.
            {
                // An array passed by the caller is sent unchanged, and communication or timeout
                // failures get one reconnect and repeat.
                object[] objParams = (object[])Params;
                try
                {
                    object objRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                    // The by-ref Params is reset to an empty string after the call, so the caller
                    // never sees the array the service may have changed in objParams.
                    Params = "";
                    return objRecords;
                }
                catch (System.ServiceModel.FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    object objRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                    Params = "";
                    return objRecords;
                }
                catch (System.TimeoutException)
                {
                    InicializaServer();
                    object objRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                    Params = "";
                    return objRecords;
                }
                catch (System.Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }
            else
            {
                // Any non-array value is wrapped in a one-element array. For example, Params = 5
                // is sent as {5}, and a DBNull that became "" is sent as {""}.
                object[] objParams = new object[1];
                objParams[0] = Params;
                try
                {
                    object objRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                    Params = "";
                    return objRecords;
                }
                catch (System.ServiceModel.FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    InicializaServer();
                    object objRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                    Params = "";
                    return objRecords;
                }
                catch (System.TimeoutException)
                {
                    InicializaServer();
                    object objRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                    Params = "";
                    return objRecords;
                }
                catch (System.Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }
        }

        /// <summary>
        /// Sends a request to the named provider. A DBNull Data is replaced by a one-element array
        /// holding an empty string.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objParams;
            if (!(Data is DBNull))
            {
                // Any other value must already be an object array. The cast runs outside the try,
                // so a wrong type escapes as InvalidCastException rather than COMException.
                objParams = (object[])Data;
            }
            else
            {
                objParams = new object[1];
                objParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures are retried here. A timeout is reported straight
                // away with its type name and the fixed Message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objParams);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Retrieves the provider names. It retries once after a communication failure, but not
        /// after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetProviderNames, with OwnerData passed through by reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetProviderNames, with Row and RequestType passed as given.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication failure here is never retried, and its own
        /// message becomes the COMException text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Logs in on the current channel. The input is stored first, so InicializaServer can
        /// replay the same login later even when this call fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // The input must be an object array. Any other type throws InvalidCastException,
                // which the general handler below rethrows as COMException.
                object[] ostrDataIN = (object[])p_data_in;
                object[] ostrDataOUT;
                int iValue = com.ProgramLogin(ostrDataIN, out ostrDataOUT, out p_txtError);
                p_data_out = ostrDataOUT;
                return iValue;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Network and timeout failures are not thrown. The method returns 0, sets the
                // output to the boxed integer 0 and passes the exception message back as the error
                // text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
        /// <summary>
        /// Forwards a generic request. A DBNull input becomes {""}, and any other input must be an
        /// object array. No failure is retried: communication and timeout errors report the type
        /// name with the fixed Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] ostrDataIN;
            if (pDataIN is DBNull)
            {
                ostrDataIN = new object[1];
                ostrDataIN[0] = "";
            }
            else
                ostrDataIN = (object[])pDataIN;
            try
            {
                object[] ostrDataOUT;
                int iValue = com.Generic(ostrDataIN, out ostrDataOUT);
                pDataOUT = ostrDataOUT;
                return iValue;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the date and time from the service without retrying. The error texts here
        /// separate the type name and message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        /// <summary>
        /// Passes the program code to the service, and errors are converted exactly as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// The program array is cast inside the try, so a wrong type arrives as a COMException
        /// naming InvalidCastException. The service's result array comes back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] ostrArrPrograma = (object[])pArrPrograma;
                object[] ostrDataOUT;

                com.BuscarPathProgramaArreglo(ostrArrPrograma, pStParams, pStTipUsua, pStCodUsua, out ostrDataOUT);

                pDataOUT = ostrDataOUT;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the input array and returns the service's integer result. No failure is retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] ostrDataIN = (object[])pDataIN;

                return com.GenerarRMT(ostrDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the input array to the service, with the same conversion rules as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] ostrDataIN = (object[])pDataIN;

                com.AsignaEmpresa(ostrDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Runs the request on the service and returns its result code, output array and error
        /// text. Communication and timeout failures trigger one reconnect and repeat.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] ostrDataIN = (object[])pDataIN;
                object[] ostrDataOUT;

                int iValue = com.EjecutarSQL(ostrDataIN, out ostrDataOUT, out pStError);

                pDataOUT = ostrDataOUT;
                return iValue;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variable from the try block is out of scope
                // here.
                object[] ostrDataIN = (object[])pDataIN;
                object[] ostrDataOUT;

                int iValue = com.EjecutarSQL(ostrDataIN, out ostrDataOUT, out pStError);

                pDataOUT = ostrDataOUT;
                return iValue;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] ostrDataIN = (object[])pDataIN;
                object[] ostrDataOUT;

                int iValue = com.EjecutarSQL(ostrDataIN, out ostrDataOUT, out pStError);

                pDataOUT = ostrDataOUT;
                return iValue;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shuts the channel down if one was created. A faulted channel is aborted because Close on
        /// a faulted WCF channel throws; a channel in any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }

        }
    }
}
