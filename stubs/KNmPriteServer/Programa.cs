// Stand-in for the application server: opens the IKNmPriteWCF contract on a port of this machine.
using System;
using System.ServiceModel;
using System.Threading;
using KNmPriteBD.ServiceReference;

namespace KNmPriteServer
{
    public static class Programa
    {
        /// <summary>
        /// Opens the service at net.tcp://localhost:PORT/IKNmPriteWCF, the address ServiceWrapper
        /// builds, and returns the open host.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKNmPriteWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKNmPriteWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// KNmPriteServer.exe PORT: serves until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KNmPriteServer escucha en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
