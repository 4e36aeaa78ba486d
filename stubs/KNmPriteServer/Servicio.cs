// Stand-in for the application server: answers each operation of IKNmPriteWCF from its input and
// from what earlier calls left, and prints one line for each call it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPriteBD.ServiceReference;

namespace KNmPriteServer
{
    /// <summary>
    /// One instance for each session. Every operation but ProgramLogin needs the session's login.
    /// Objects that go back in an object slot are byte[], strings or numbers, since Mono sends no
    /// arrays there.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmPriteWCF
    {
        /// <summary>
        /// One data packet for each provider name, shared by all sessions.
        /// </summary>
        private static readonly Dictionary<string, byte[]> paquetes = new Dictionary<string, byte[]>();

        private string usuario;
        private string empresa;

        /// <summary>
        /// Prints the operation and its input, then refuses it when the session has not logged in.
        /// </summary>
        private void Registrar(string operacion, params object[] entrada)
        {
            Console.WriteLine(operacion + " " + Texto(entrada));
            if (usuario == null && operacion != "ProgramLogin")
            {
                throw new FaultException("Debe iniciar sesión antes de llamar a " + operacion);
            }
        }

        private static string Texto(object valor)
        {
            if (valor is byte[]) return "byte[" + ((byte[])valor).Length + "]";
            if (valor is object[]) return "[" + string.Join(",", ((object[])valor).Select(Texto)) + "]";
            return valor == null ? "null" : valor.ToString();
        }

        /// <summary>
        /// pDataIN[0] is the user; an empty user is refused with 1 and an error text.
        /// </summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN);
            var pedido = pDataIN[0] as string;
            if (string.IsNullOrEmpty(pedido))
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacío: ingrese un usuario";
                return 1;
            }
            usuario = pedido;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        /// <summary>
        /// Each program's path lies under the session's company, as AsignaEmpresa left it.
        /// </summary>
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(empresa + "/" + programa)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        /// <summary>
        /// pDataIN[0] is the SQL text; an empty text is refused with 1 and an error text.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Texto SQL vacío";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        /// <summary>
        /// Stores Delta as the provider's packet.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (paquetes)
            {
                paquetes[ProviderName] = (byte[])Delta;
            }
            ErrorCount = 0;
            return null;
        }

        /// <summary>
        /// Returns the provider's packet, with its size as RecsOut, and hands back in OwnerData the
        /// command text and the parameters it received.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            byte[] paquete;
            lock (paquetes)
            {
                if (!paquetes.TryGetValue(ProviderName, out paquete))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
            }
            RecsOut = paquete.Length;
            OwnerData = CommandText.Trim() + "|" + string.Join(",", Params);
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return Data.Length + ":" + string.Join(",", Data.Select(Texto));
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (paquetes)
            {
                return string.Join(",", paquetes.Keys.OrderBy(nombre => nombre));
            }
        }

        /// <summary>
        /// Returns the OwnerData it received and hands back the provider's name in its place.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            var recibido = OwnerData;
            OwnerData = ProviderName;
            return recibido;
        }

        /// <summary>
        /// Returns the row it received and hands back the request type in OwnerData.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            OwnerData = RequestType;
            return Row;
        }

        /// <summary>
        /// Hands back in Params the provider and the command text it ran.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = ProviderName + ":" + CommandText;
        }
    }
}
