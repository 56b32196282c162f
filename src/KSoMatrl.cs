/*
 * Exposes a remote service to COM clients: each public method forwards its arguments to the WCF
 * channel held in com and turns failures into COMException. Set_Appserver stores the server and
 * service names and opens the channel. ProgramLogin keeps its input in g_data_in, so reconnects
 * depend on a login already made on this instance. When some calls lose the connection,
 * InicializaServer reopens the channel from the stored names, replays that login, and the call is
 * made once more. COM passes arrays as plain object, so methods cast to object[] or swap DBNull
 * for a one-element array before calling the service.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;

namespace KSoMatrlBD
{
    /// <summary>
    /// COM-visible contract for scripting clients; array arguments are typed object here and cast
    /// to object[] by the class before they reach the service operations of the same name.
    /// </summary>
    [ComVisible(true)]
    [Guid("8C5EC0BE-EE78-4AB1-9CFE-A7E0A1549490")]
    public interface IKSoMatrl
    {
        void Set_Appserver(string servidor, string servicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual plus the ProgId let COM clients create the class by name and bind either early or
    /// late; it also serves as the IAppServer provider interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1259F448-E3B8-41B3-9EE2-124CD40ABC35")]
    [ProgId("KSoMatrlBD.KSoMatrl")]
    public class KSoMatrl : IKSoMatrl, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service, replaced by every Set_Appserver call; null until the first one,
        /// so any call made before it fails.
        /// </summary>
        private ServiceReference.IKSoMatrlWCF com;
        /// <summary>
        /// Text appended after the exception type name when a call times out or loses its
        /// connection.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last ProgramLogin input, replayed by InicializaServer after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of replayed logins; nothing in this class reads it.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and service names kept by Set_Appserver so InicializaServer can rebuild the same
        /// channel.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first;
            // swapping the order would send server faults into the reconnect path.
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // This is the only operation that maps a null result to DBNull.Value instead of
                // returning null.
                return result ?? DBNull.Value;
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a lost connection triggers one reconnect and a single retry,
                // while a server fault is surfaced as is. If the retry fails too, its exception
                // leaves this catch block and is not turned into a COMException.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result ?? DBNull.Value;
            }
            catch (TimeoutException error)
            {
                // A timeout is not retried, since the server may already have applied the delta.
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                // Any other failure, for example an InvalidCastException, becomes a COMException
                // whose text is the exception type name followed directly by its message, with no
                // separator.
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// Normalises COM arguments before the call: a null CommandText becomes "", and Params
        /// always reaches the service as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull is first turned into "", which the else branch below wraps, so the service
            // receives { "" }.
            if (Params is DBNull) Params = "";

            object[] values;
            if ((Params is object[]) && !(Params is DBNull))
            {
                values = (object[])Params;
            }
            else
            {
                // A scalar is wrapped: Params = 5 gives values = { 5 }, and a string "a" gives {
                // "a" }.
                values = new object[] { Params };
            }

            try
            {
                // values goes by ref, so the service may replace it, but that array is not handed
                // back to the caller.
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref values, ref OwnerData);
                // The caller always gets "" back in Params, whatever the service returned in
                // values.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref values, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike the writing calls, a timeout here also reconnects and reads the records
                // again.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref values, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so the retry in the CommunicationException catch reuses the
            // same array.
            object[] values = null;

            try
            {
                // A null Data is not DBNull and casts to a null array, which is sent as is; a
                // non-array value throws InvalidCastException, which ends in the last catch.
                if (!(Data is DBNull)) values = (object[])Data;
                else values = new object[] { "" };

                return com.AS_DataRequest(ProviderName, values);
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, values);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// Lists provider names; a lost connection reconnects and asks once more.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref on both attempts, so a retry sends whatever the first attempt
        /// left in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// Row requests follow the same reconnect-once rule as the other provider calls.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// No retry here: a lost connection becomes a COMException with only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                throw new COMException(error.Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// Names are stored before the channel is rebuilt, which lets InicializaServer call back
        /// into this method with them.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;

            // The previous channel is closed before it is replaced, or aborted when it is faulted
            // or its connection is lost.
            try { Dispose(); }
            catch (System.ServiceModel.CommunicationException) { ((System.ServiceModel.IClientChannel)com).Abort(); }
            // The new channel starts without a login; the contract requires sessions, so reconnect
            // paths replay ProgramLogin on it.
            com = new ServiceWrapper<ServiceReference.IKSoMatrlWCF>(servidor, servicio).Channel;
        }

        /// <summary>
        /// Logs in on the current channel and remembers the input for later reconnects.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so g_data_in changes even when the cast to object[] then
                // fails.
                g_data_in = p_data_in;
                object[] values = (object[])p_data_in;
                object[] resOut;
                // The service fills a typed object[], which is then exposed to COM through the
                // untyped out parameter.
                int result = com.ProgramLogin(values, out resOut, out p_txtError);
                p_data_out = resOut;
                return result;
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                // Connection loss and timeout are reported, not thrown: the result is 0,
                // p_data_out holds a boxed 0 and p_txtError carries the exception message.
                p_data_out = 0;
                p_txtError = error.Message;
                return 0;
            }
            catch (TimeoutException error)
            {
                p_data_out = 0;
                p_txtError = error.Message;
                return 0;
            }
            catch (Exception error)
            {
                throw new COMException(error.Message);
            }
        }

        /// <summary>
        /// Forwards a generic request; connection loss and timeout are not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] values;

            try
            {
                // DBNull becomes { "" }; a null pDataIN casts to a null array, and any other
                // non-array throws InvalidCastException.
                if (pDataIN is DBNull)
                    values = new object[] { "" };
                else
                    values = (object[])pDataIN;

                object[] resOut;
                int result = com.Generic(values, out resOut);
                pDataOUT = resOut;
                return result;
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        /// <summary>
        /// Called from inside catch blocks, so anything it throws, including its own COMException,
        /// goes straight to the COM caller and the retry is skipped.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // A result of 1 counts as a failed login; when ProgramLogin instead returns 0 after a
            // lost connection, no exception is raised here and the caller still retries.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel throws if closed, so it is aborted; any other state is closed
        /// normally, and a null channel is left alone.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast needs the channel object to implement IClientChannel as well as the
                // service contract.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else ((System.ServiceModel.IClientChannel)com).Close();
            }
        }

        /// <summary>
        /// From here down no call is retried; connection loss and timeout both give the exception
        /// type name, two spaces, then Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // A void operation; success returns nothing.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // A non-array pArrPrograma throws InvalidCastException, reported through the last
                // catch with the type name and message.
                object[] values = (object[])pArrPrograma;
                object[] resOut;

                // The path data comes back only through resOut, which is copied into pDataOUT.
                com.BuscarPathProgramaArreglo(values, pStParams, pStTipUsua, pStCodUsua, out resOut);
                pDataOUT = resOut;
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }

        }

        /// <summary>
        /// Returns the service's integer result unchanged; errors follow the no-retry pattern
        /// above.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] values = (object[])pDataIN;
                return com.GenerarRMT(values);
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        /// <summary>
        /// Passes the array straight through; nothing comes back to the caller.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] values = (object[])pDataIN;
                com.AsignaEmpresa(values);
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException error)
            {
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        /// <summary>
        /// Runs a statement remotely; on a lost connection it reconnects and runs it once more.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] values = (object[])pDataIN;
                object[] resOut;

                // pStError is filled by the service through its out parameter and handed to the
                // caller unchanged.
                int res = com.EjecutarSQL(values, out resOut, out pStError);

                pDataOUT = resOut;
                
                return res;
            }
            catch (System.ServiceModel.FaultException error)
            {
                throw new COMException(error.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The array is cast again because the first values variable is scoped to the try
                // block.
                object[] values = (object[])pDataIN;
                object[] resOut;

                int res = com.EjecutarSQL(values, out resOut, out pStError);

                pDataOUT = resOut;

                return res;
            }
            catch (TimeoutException error)
            {
                // A timeout is not retried, since the server may already have run the statement.
                throw new COMException(error.GetType().FullName + "  " + Message);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }
    }
}
