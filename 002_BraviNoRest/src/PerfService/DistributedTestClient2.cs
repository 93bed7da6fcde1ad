using System.ServiceModel;
using BraviNo.Lib.Services;

namespace BraviNo.Rest.PerfService
{
    /// <summary>
    /// An agent's connection to the central server, made when the agent checked in: it sends the
    /// agent's test strategy and its perf data.
    /// </summary>
    public class DistributedTestClient2
    {
        public DistributedTestClient2(DuplexChannelFactory<ICentralPerfService> channelFactory, PerfClient client, ICentralPerfService proxy)
        {
            ChannelFactory = channelFactory;
            Client = client;
            Proxy = proxy;
        }

        public DuplexChannelFactory<ICentralPerfService> ChannelFactory { get; private set; }
        public PerfClient Client { get; private set; }
        public ICentralPerfService Proxy { get; private set; }

        public void SendPerfStrategy(TestStrategy strategy)
        {
            Proxy.SendPerfStrategy(Client, strategy);
        }

        public void SendPerfData(PerfData data)
        {
            data.Client = Client;
            Proxy.SendPerfData(data);
        }
    }
}
