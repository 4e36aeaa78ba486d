using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel for the contract T at net.tcp://HOST:PORT/ followed by the contract's
    /// name, over a net.tcp binding without security, since the contract requires a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// servidor is the application server's host name and puerto its port.
        /// </summary>
        public ServiceWrapper(string servidor, string puerto)
        {
            var direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }

        /// <summary>
        /// The new channel; it also implements IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
