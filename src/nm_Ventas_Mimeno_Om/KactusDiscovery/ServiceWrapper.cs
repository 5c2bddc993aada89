using System.ServiceModel;

namespace KactusDiscovery
{
	// Canal WCF hacia un servicio de Kactus: net.tcp://{servidor}/{servicio}
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string servidor, string servicio)
		{
			// The host must use this same Transport-secured NetTcp binding, or the channel fails.
			var fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
				new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
			Channel = fabrica.CreateChannel();
		}
	}
}
