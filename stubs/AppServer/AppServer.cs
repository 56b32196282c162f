// Stand-in for the application server (a whole server, not rebuilt): it serves the contract
// ServiceReference.IKSoMatrlWCF over net.tcp under Mono and answers from what each call sent,
// with its providers' rows in memory. Start: AppServer.exe host:port servicio proveedor...
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KSoMatrlBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servidor : IKSoMatrlWCF
    {
        // Filas y parámetros de cada proveedor, compartidos por todas las sesiones.
        public static Dictionary<string, List<object>> Filas = new Dictionary<string, List<object>>();
        private static Dictionary<string, object> Parametros = new Dictionary<string, object>();

        private string usuario;
        private object empresa;

        private void Sesion()
        {
            if (usuario == null) throw new FaultException("La sesión no ha iniciado: ejecute ProgramLogin");
        }

        private List<object> Proveedor(string nombre)
        {
            Sesion();
            if (nombre == null || !Filas.ContainsKey(nombre)) throw new FaultException("El proveedor '" + nombre + "' no existe");
            return Filas[nombre];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usua = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string clave = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(usua) || string.IsNullOrEmpty(clave))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = usua;
            pStError = "";
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Console.WriteLine("ActualizarSalidas " + usuario + ": " + pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
            Console.WriteLine("AsignaEmpresa " + usuario + ": " + string.Join(", ", pDataIN));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Console.WriteLine("GenerarRMT " + usuario + " (" + empresa + "): " + string.Join(", ", pDataIN));
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".exe " + pStParams)).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pStError = "";
            pDataOUT = pDataIN;
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Filas.Keys);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var filas = Proveedor(ProviderName);
            lock (filas) filas.Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var filas = Proveedor(ProviderName);
            object[] resultado;
            lock (filas) resultado = (Count == -1 ? filas : filas.Take(Count)).ToArray();
            RecsOut = resultado.Length;
            return resultado;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Proveedor(ProviderName);
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Proveedor(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor(ProviderName);
            lock (Parametros) Parametros[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Proveedor(ProviderName);
            object parametros;
            lock (Parametros) Parametros.TryGetValue(ProviderName, out parametros);
            return parametros;
        }
    }

    // Mono ignora [ServiceKnownType] en las operaciones síncronas: object[] se añade aquí.
    public class Serializador : DataContractSerializerOperationBehavior
    {
        public Serializador(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    // Mono no envía una FaultException como tal, ni con RelatesTo: el fallo se construye aquí.
    public class Errores : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers) despachador.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    public static class Programa
    {
        public static void Main(string[] args)
        {
            foreach (var nombre in args.Skip(2)) Servidor.Filas[nombre] = new List<object>();
            string direccion = "net.tcp://" + args[0] + "/" + args[1];
            var host = new ServiceHost(typeof(Servidor));
            var punto = host.AddServiceEndpoint(typeof(IKSoMatrlWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (var operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new Serializador(operacion));
            }
            host.Description.Behaviors.Add(new Errores());
            host.Open();
            Console.WriteLine("Servidor escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
