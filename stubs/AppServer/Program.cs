// Stand-in for the application server: answers IKNmRempgWCF on net.tcp://127.0.0.1:PORT/IKNmRempgWCF under Mono's
// WCF until it is ended. Run: mono AppServer.exe PORT
// Mono cannot serve the typed contract, so its endpoint takes every message untyped and hands the call to AppServer
// by reflection over IKNmRempgWCF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KactusComBridge.ServiceReference;

namespace AppServer
{
    [ServiceContract(Namespace = Program.Ns, SessionMode = SessionMode.Required)]
    public interface IUntypedService
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    /// <summary>
    /// One instance per session: reads the operation's parameters from the request, calls AppServer and writes its
    /// result and ref/out parameters in the reply.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Session : IUntypedService
    {
        readonly AppServer server = new AppServer();

        public Message Process(Message request)
        {
            string action = request.Headers.Action;
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            MethodInfo method = typeof(IKNmRempgWCF).GetMethod(operation);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];

            XmlDictionaryReader reader = request.GetReaderAtBodyContents();
            reader.ReadStartElement(operation, Program.Ns);
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!parameters[i].IsOut)
                {
                    args[i] = Program.Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(reader);
                }
            }
            Console.WriteLine(operation + "(" + string.Join(", ", parameters.Where(p => !p.IsOut).Select(p => Program.Show(args[p.Position]))) + ")");

            try
            {
                object result = method.Invoke(server, args);
                return Message.CreateMessage(request.Version, action + "Response", new Reply(operation, method, result, args));
            }
            catch (TargetInvocationException e)
            {
                return Message.CreateMessage(request.Version, MessageFault.CreateFault(new FaultCode("Receiver"), e.InnerException.Message),
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }
    }

    class Reply : BodyWriter
    {
        readonly string operation;
        readonly MethodInfo method;
        readonly object result;
        readonly object[] args;

        public Reply(string operation, MethodInfo method, object result, object[] args) : base(true)
        {
            this.operation = operation;
            this.method = method;
            this.result = result;
            this.args = args;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            writer.WriteStartElement(operation + "Response", Program.Ns);
            if (method.ReturnType != typeof(void))
            {
                Program.Serializer(method.ReturnType, operation + "Result").WriteObject(writer, result);
            }
            foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.ParameterType.IsByRef))
            {
                Program.Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// What the application server does for one session, computed from each call's input.
    /// </summary>
    public class AppServer : IKNmRempgWCF
    {
        class Provider
        {
            public readonly List<object> Records = new List<object>();
            public string CommandText;
            public object Params;
        }

        readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();
        bool loggedIn;
        string codProg;
        object[] empresa;

        void RequireLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("No hay una sesión iniciada: ingrese con ProgramLogin.");
            }
        }

        Provider Store(string providerName)
        {
            RequireLogin();
            if (string.IsNullOrEmpty(providerName))
            {
                throw new FaultException("El nombre del proveedor está vacío.");
            }
            Provider provider;
            if (!providers.TryGetValue(providerName, out provider))
            {
                provider = providers[providerName] = new Provider();
            }
            return provider;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Usuario vacío: ingrese un usuario.";
                return 1;
            }
            loggedIn = true;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            codProg = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pArrPrograma.Select(code => (object)(pStTipUsua + "/" + pStCodUsua + "/" + code + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            pDataOUT = null;
            if (pDataIN.Length == 0 || pDataIN.Any(statement => string.IsNullOrEmpty(Convert.ToString(statement))))
            {
                pStError = "La sentencia SQL está vacía.";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Store(ProviderName).Records.Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> records = Store(ProviderName).Records;
            object[] taken = (Count < 0 ? records : records.Take(Count)).ToArray();
            RecsOut = taken.Length;
            return taken;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Store(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider provider = Store(ProviderName);
            return new object[] { provider.CommandText, provider.Params };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Store(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider provider = Store(ProviderName);
            provider.CommandText = CommandText;
            provider.Params = Params;
        }
    }

    public static class Program
    {
        public const string Ns = "http://kactus";

        public static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        public static string Show(object value)
        {
            object[] items = value as object[];
            return value == null ? "null" : items != null ? "[" + string.Join(", ", items.Select(Show)) + "]" : value.ToString();
        }

        public static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(Session), new Uri("net.tcp://127.0.0.1:" + args[0]));
            host.AddServiceEndpoint(typeof(IUntypedService), new NetTcpBinding(SecurityMode.None), "IKNmRempgWCF");
            host.Open();
            Console.WriteLine("Listening on net.tcp://127.0.0.1:" + args[0] + "/IKNmRempgWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
