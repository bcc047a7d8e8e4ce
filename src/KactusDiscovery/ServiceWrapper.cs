using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            // valueB resolves against valueA, so valueA needs a trailing slash to keep its last
            // segment.
            EndpointAddress address = new EndpointAddress(new Uri(new Uri(valueA), valueB));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
