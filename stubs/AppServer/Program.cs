// Stand-in for the application server: a console program that hosts one IKAcRdicaWCF session
// service. It keeps everything in memory and runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using KAcRdicaBD.ServiceReference;
namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKAcRdicaWCF
    {
        // Providers are shared by all sessions for the life of the process.
        static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        public static readonly List<string> Salidas = new List<string>();

        readonly string sessionId = Guid.NewGuid().ToString();
        string user = "";
        object company = "";

        public static ServiceHost Host(Type serviceType, string baseAddress, string station)
        {
            Uri address = new Uri(baseAddress);
            ServiceHost host = new ServiceHost(serviceType, address);
            // The same choice as ServiceWrapper makes on the client's side.
            Binding binding;
            if (address.Scheme == Uri.UriSchemeNetTcp)
                binding = new NetTcpBinding(SecurityMode.None);
            else
                binding = new WSHttpBinding(SecurityMode.None, true);
            host.AddServiceEndpoint(typeof(IKAcRdicaWCF), binding, station);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Host(typeof(AppServerService), args[0], args[1]);
            Console.WriteLine("Listening at " + new Uri(new Uri(args[0]), args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        static List<string> Provider(string name)
        {
            List<string> rows;
            if (!Providers.TryGetValue(name, out rows))
                throw new FaultException("Proveedor desconocido: " + name);
            return rows;
        }

        public virtual object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string text = Delta is byte[] ? Encoding.UTF8.GetString((byte[])Delta) : (string)Delta;
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<string>();
                Providers[ProviderName].AddRange(text.Split('\n'));
            }
            ErrorCount = 0;
            return null;
        }

        public virtual object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Providers)
            {
                IEnumerable<string> rows = Provider(ProviderName).Where(r => r.Contains(CommandText));
                string[] found = (Count == -1 ? rows : rows.Take(Count)).ToArray();
                RecsOut = found.Length;
                return string.Join("\n", found);
            }
        }

        public virtual object AS_DataRequest(string ProviderName, object[] Data)
        {
            lock (Providers)
                Provider(ProviderName);
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            lock (Providers)
                return string.Join(";", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
                return Provider(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Providers)
                return Provider(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Providers)
                Params = Provider(ProviderName).RemoveAll(r => r.Contains(CommandText));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario requerido";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, sessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            lock (Salidas)
                Salidas.Add(pStCodProg);
            Console.WriteLine("Salida " + pStCodProg + " de " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)(pStTipUsua + "/" + code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Console.WriteLine("RMT: " + string.Join(", ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public virtual int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string text = pDataIN == null ? null : pDataIN[0] as string;
            if (string.IsNullOrEmpty(text))
            {
                pDataOUT = null;
                pStError = "Sentencia vacia";
                return 1;
            }
            pDataOUT = new object[] { user, text };
            pStError = "";
            return 0;
        }
    }
}
