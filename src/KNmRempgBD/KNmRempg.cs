/*
 * Exposes a COM object that forwards each app-server call to a WCF channel built from a host and
 * port. It converts COM variants (DBNull, plain object) into the object arrays the service
 * contract expects. Set_Appserver must run before any other call, because every method uses the
 * channel field. ProgramLogin remembers its input so InicializaServer can rebuild the channel and
 * log in again. Some methods catch communication or timeout failures, reconnect and retry once;
 * the others turn those failures into COMException. Service faults become COMException with the
 * fault message, and Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmRempgBD
{
    /*
     Objeto usado para App Server 
     */
    [ComVisible(true), Guid("1739288F-6443-41D8-B700-FCB24FFA3E64"),
     ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmRempgBD.KNmRempg")]
    public class KNmRempg : IKNmRempg, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Channel proxy to the service. It stays null until Set_Appserver runs and is replaced on
        /// every reconnect. Set_Appserver and Dispose cast it to IClientChannel to abort or close
        /// it.
        /// </summary>
        KactusComBridge.ServiceReference.IKNmRempgWCF com;
        /// <summary>
        /// Fixed text reported after the exception type name for timeouts, and in some methods for
        /// communication errors, in place of the underlying exception message.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer. The two fields that
        /// follow only receive the out values of that replayed login.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Endpoint saved by Set_Appserver so InicializaServer can rebuild the channel to the same
        /// server.
        /// </summary>
        string g_host;
        string g_port;

        public KNmRempg()
        {
        }

        /// <summary>
        /// Reconnects by building a fresh channel from the saved host and port, then repeating the
        /// last login. Only a login result of 1 throws, carrying the server's error text. Any other
        /// result lets the caller go on to its retry. That includes the 0 that ProgramLogin returns
        /// when it swallows a communication or timeout failure.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin stores g_data_in again with the same value, so the replayed input does
            // not change across repeated reconnects.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Saves the host and port so InicializaServer can rebuild the same endpoint after a drop. Each
        /// call aborts the previous channel, which may be broken, before replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<KactusComBridge.ServiceReference.IKNmRempgWCF>(host, port).Channel;
        }

        /// <summary>
        /// Procedimiento del método Midas del App Server para aplicar actualizaciones
        /// </summary>
        /// <param name="ProviderName">Nombre Proveedor</param>
        /// <param name="Delta">Objeto con datos</param>
        /// <param name="MaxErrors">Maximo de errores</param>
        /// <param name="ErrorCount">Numero de errores</param>
        /// <param name="OwnerData">Datos del propietario</param>
        /// <returns>los datos del proveedor</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            // FaultException derives from CommunicationException, so it must be caught first. In
            // the other order, a fault sent back by the service would trigger a reconnect and a
            // second call instead of being reported.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is mapped to DBNull.Value so the COM caller gets a database null
                // instead of a null reference.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs on the rebuilt channel outside the try block. If it fails, the
                // WCF exception reaches the caller as is, not wrapped in COMException.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, for example
                // "System.InvalidCastException" directly followed by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Método Midas del App Server para generar consulta
        /// </summary>
        /// <param name="ProviderName">Nombre Proveedor</param>
        /// <param name="Count">No de registros</param>
        /// <param name="RecsOut">Registros salientes</param>
        /// <param name="Options">Opciones</param>
        /// <param name="CommandText">Comandos de texto</param>
        /// <param name="Params">Parametros</param>
        /// <param name="OwnerData">Datos del propietario</param>
        /// <returns>los registros consultados</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // The service needs an object array. DBNull becomes "" and is then wrapped, giving
            // {""}. An existing object[] is passed unchanged. Any other single value, such as "x",
            // becomes {"x"}.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] _data_in;
            if (Params is object[])
            {
                _data_in = (object[])Params;
            }
            else
            {
                _data_in = new object[] { Params };
            }
            try
            {
                // After a successful call, Params is set to "" for the COM caller. Whatever the
                // service wrote back into _data_in through the ref argument is not returned.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _data_in, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _data_in, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count,
                     out RecsOut, Options, CommandText, ref _data_in, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _data_in;
            // Anything other than DBNull must already be an object[]. The cast runs before the
            // try, so a wrong type throws InvalidCastException directly to the caller.
            if (!(Data is DBNull))
            {
                _data_in = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                _data_in = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, _data_in);
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException)
            {
                // This method reconnects and retries only on communication failures. Timeouts are
                // reported with the fixed inactivity text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _data_in);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnecting as AS_DataRequest. A failure of the retried
                // call is not wrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException)
            {
                // A retry after reconnecting passes the same OwnerData reference, which the failed
                // call may already have changed.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException)
            {
                // Row and RequestType are forwarded unchanged. The retry repeats the request on
                // the new channel.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
                // AS_Execute never reconnects. A communication failure is reported with its own
                // message, and a timeout with the fixed text.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Funcion que retorna la informacion a la forma desde el App Server
        /// </summary>
        /// <param name="p_data_in">Objeto con informacion de retorno</param>
        /// <param name="p_data_out">Objeto con informacion del servidor</param>
        /// <param name="p_txtError">Error que se genere</param>
        /// <returns>retorno correcto o incorrecto</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so InicializaServer replays this login even
                // if the call below fails.
                g_data_in = p_data_in;
                object[] data_out;
                // p_data_in must be an object[] or null. Any other type is caught by the general
                // handler and reported with the cast message alone.
                int data = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;

                return data;

            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures do not throw here. The method returns 0, sets
                // the out data to the integer 0 rather than an array, and puts the exception
                // message in the error text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException tout)
            {
                p_data_out = 0;
                p_txtError = tout.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _data_in;
            // DBNull input is sent as {""}. Other input must be an object[]. That cast runs before
            // the try, so a wrong type is not wrapped in COMException.
            if (pDataIN is DBNull)
            {

                _data_in = new object[1];
                _data_in[0] = "";
            }

            else
            {
                _data_in = (object[])pDataIN;
            }

            try
            {
                object[] data_out;
                int data = com.Generic(_data_in, out data_out);
                pDataOUT = data_out;
                return data;

            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException e)
            {
                // Generic does not reconnect. Communication failures and timeouts both report the
                // type name followed by the fixed text.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Busca la fecha en el servidor
        /// </summary>
        /// <returns>fecha del servidor</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the clock value read on the service side, not the local machine time.
                return com.BuscarFechaServidor();
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, messages put two spaces between the exception type name and the
                // text.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Procedimiento que actualiza las salidas de los metodos
        /// </summary>
        /// <param name="pStCodProg">Codigo programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // There is no reconnect here, so after a dropped connection the caller must log in
                // again before this call can succeed.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Busca los datos del programa del arreglo
        /// </summary>
        /// <param name="pArrPrograma">Arreglo con la informacion</param>
        /// <param name="pStParams">Parametros que llegan desde la forma. Se envia "-F" para buscar Menus</param>
        /// <param name="pStTipUsua">Tipo de usuario</param>
        /// <param name="pStCodUsua">Codigo de usuario</param>
        /// <param name="pDataOUT">Arreglo con la informacion a Retornar</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] data_out;
                // The array cast happens inside the try, so a wrong input type becomes a
                // COMException through the general handler.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out data_out);
                // The out value is the service's array as returned, which may be null.
                pDataOUT = data_out;
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                // Returns the service's integer result unchanged. A wrong input type is reported
                // through the general handler.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                // There is no reconnect or retry. Every failure reaches the COM caller as a
                // COMException.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                object[] data_out;
                // The service's error text is passed straight through in pStError. Only exceptions
                // are turned into COMException.
                int data = com.EjecutarSQL((object[])pDataIN, out data_out, out pStError);
                pDataOUT = data_out;
                return data;
            }
            catch (FaultException exHandler)
            {
                throw new COMException(exHandler.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, like AS_ApplyUpdates, casting pDataIN again.
                // Failures from InicializaServer or from the retried call propagate unwrapped.
                InicializaServer();
                object[] data_out;
                var data = com.EjecutarSQL((object[])pDataIN, out data_out, out  pStError);
                pDataOUT = data_out;
                return data;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data_out;
                var data = com.EjecutarSQL((object[])pDataIN, out data_out, out  pStError);
                pDataOUT = data_out;
                return data;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted channel throws. Any
                // other state gets a graceful Close. The field is not cleared afterwards.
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
