/*
 * Holds the settings for a distributed test run and connects this process to a central performance
 * service over a WCF duplex channel. The constructor sets defaults and wires
 * ConnectoServerCommand. The command's background function builds a channel factory from the
 * current TestServerIP, TestServerPort and IsHttp, opens a proxy, and checks in a PerfClient that
 * describes this process. The outcome is reported only through Status. The proxy, factory and
 * client stay on the object for later use, and StopStartCallback receives the server's calls back.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.ServiceModel;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Lib.Services;

namespace BraviNo.Rest.ViewModels
{
    public class DistributedTestViewModel : ReactiveObject
    {
        /// <summary>
        /// Static, so every instance of this view model in one process checks in with the same ID,
        /// which stays fixed while the process runs.
        /// </summary>
        private static string InstanceID = Guid.NewGuid().ToString();

        private string _TestCaseTitle;
        public string TestCaseTitle {
            get { return _TestCaseTitle; }
            set { this.RaiseAndSetIfChanged(x => x.TestCaseTitle, ref _TestCaseTitle, value); }
        }
        
        private string _Status;
        public string Status {
            get { return _Status; }
            set { this.RaiseAndSetIfChanged(x => x.Status, ref _Status, value); }
        }

        private string _TestServerIP;
        public string TestServerIP {
            get { return _TestServerIP; }
            set { this.RaiseAndSetIfChanged(x => x.TestServerIP, ref _TestServerIP, value); }
        }

        private int _TestServerPort;
        public int TestServerPort {
            get { return _TestServerPort; }
            set { this.RaiseAndSetIfChanged(x => x.TestServerPort, ref _TestServerPort, value); }
        }

        private bool _IsServer;
        public bool IsServer {
            get { return _IsServer; }
            set { this.RaiseAndSetIfChanged(x => x.IsServer, ref _IsServer, value); }
        }

        private bool _IsTestClient;
        public bool IsTestClient {
            get { return _IsTestClient; }
            set { this.RaiseAndSetIfChanged(x => x.IsTestClient, ref _IsTestClient, value); }
        }

        private bool _IsHttp;
        public bool IsHttp {
            get { return _IsHttp; }
            set { this.RaiseAndSetIfChanged(x => x.IsHttp, ref _IsHttp, value); }
        }

        private bool _IsTcp;
        public bool IsTcp {
            get { return _IsTcp; }
            set { this.RaiseAndSetIfChanged(x => x.IsTcp, ref _IsTcp, value); }
        }

        private int _TcpPortNumber;
        public int TcpPortNumber {
            get { return _TcpPortNumber; }
            set { this.RaiseAndSetIfChanged(x => x.TcpPortNumber, ref _TcpPortNumber, value); }
        }

        public ICentralPerfService Proxy { get; private set; }
        public DuplexChannelFactory<ICentralPerfService> ChannelFactory { get; private set; }
        public PerfClient PerfClient { get; private set; }
        public IClientOps StopStartCallback { get; private set; }

        public ReactiveAsyncCommand ConnectoServerCommand { get; private set; }

        public DistributedTestViewModel(string testcaseTitle, IClientOps stopStartcallback)
        {
            // TestServerPort is not set here and stays 0 until the view changes it. IsTcp is set,
            // but nothing in this class reads it; IsHttp alone chooses the transport.
            TestServerIP = BraviNo.FS.BraviNoHost.Common.Utils.getmachineIP();
            StopStartCallback = stopStartcallback;
            TestCaseTitle = testcaseTitle;
            IsTestClient = true;
            IsServer = false;
            IsHttp = false;
            IsTcp = true;

            ConnectoServerCommand = new ReactiveAsyncCommand();
            ConnectoServerCommand.RegisterAsyncFunction(_ => {
                try
                {
                    // ChannelFactory is replaced before the check-in. After a failed attempt it
                    // holds the new factory, while Proxy and PerfClient keep whatever the last
                    // successful attempt stored.
                    this.ChannelFactory = CreateChannelFactory();
                    var proxy = this.ChannelFactory.CreateChannel();
                    var perfClient = new PerfClient {
                        MachineName = Environment.MachineName, ProcessID = Process.GetCurrentProcess().Id, ID = InstanceID };
                    // CheckIn is the call that reaches the server. If it throws, the catch turns
                    // the exception into a failed result instead of faulting the command.
                    proxy.CheckIn(perfClient);
                    this.PerfClient = perfClient;
                    this.Proxy = proxy;

                    // Item1 is the success flag and Item2 the error message, empty on success. The
                    // subscriber below maps these to the text shown in Status.
                    return Tuple.Create(true, "");
                }
                catch (Exception e)
                {
                    return Tuple.Create(false, e.Message);
                }
            }).Subscribe(r => { Status = r.Item1 ? "Connection successful" : r.Item2; });
        }

        private DuplexChannelFactory<ICentralPerfService> CreateChannelFactory()
	    {
            System.ServiceModel.Channels.Binding binding = PerfHost.CreateTcpBinding();
            var uri = new Uri(string.Format("net.tcp://{0}:{1}/{2}/{3}/perf", TestServerIP, TestServerPort, "resttestserver", "bravino"));
            if (IsHttp)
            {
                uri = new Uri(string.Format("http://{0}:{1}/{2}/{3}/perf", TestServerIP, TestServerPort, "resttestserver", "bravino"));
                binding = PerfHost.CreateDualHttpBinding();
            }

            var endpoint = new EndpointAddress(uri);
            // The InstanceContext wraps StopStartCallback so the service can call back into it
            // over the duplex channel.
            return new DuplexChannelFactory<ICentralPerfService>(
                new InstanceContext(StopStartCallback), binding, endpoint);
        }
    }
}
