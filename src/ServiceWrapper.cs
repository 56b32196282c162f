using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel to the application server: net.tcp://{servidor}/{servicio}, with no security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string servidor, string servicio)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
