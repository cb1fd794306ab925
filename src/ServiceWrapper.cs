using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of T to the service at the base address joined with the station name. The
    /// contract requires a session, so the binding follows the address's scheme: net.tcp, or
    /// http with a reliable session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String baseAddress, string station)
        {
            Uri address = new Uri(new Uri(baseAddress), station);
            Binding binding;
            if (address.Scheme == Uri.UriSchemeNetTcp)
                binding = new NetTcpBinding(SecurityMode.None);
            else
                binding = new WSHttpBinding(SecurityMode.None, true);
            Channel = new ChannelFactory<T>(binding, new EndpointAddress(address)).CreateChannel();
        }
    }
}
