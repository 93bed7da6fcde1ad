/*
 * Defines the WCF data contracts for performance test settings and results, an empty service
 * class, and a helper that publishes a service. PerfHost takes its port and its transport choice
 * in the constructor. HostService then builds either an unsecured net.tcp binding or an unsecured
 * dual HTTP binding. It derives a base address from the machine name, the port and an id, and adds
 * a single endpoint at "/perf" under that address before opening the host. Host stays null until
 * HostService has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Timers;

namespace BraviNo.Lib.Services
{
    /// <summary>
    /// DataMember properties are serialized by member name, so renaming one changes the wire
    /// contract that clients rely on.
    /// </summary>
    [DataContract]
    public class PerfClient
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public int ProcessID { get; set; }
    }

    /// <summary>
    /// ResponseCodes is a list of per-code counts, and Client refers to a nested PerfClient
    /// contract, so both types must stay data contracts for a PerfData to serialize.
    /// </summary>
    [DataContract]
    public class PerfData
    {
        [DataMember]
        public int AgentCount { get; set; }

        [DataMember]
        public double Average { get; set; }

        [DataMember]
        public int BytesPerUnitTime { get; set; }

        [DataMember]
        public PerfClient Client { get; set; }

        [DataMember]
        public string ExecutionTime { get; set; }

        [DataMember]
        public int MaxRespTime { get; set; }

        [DataMember]
        public double Median { get; set; }

        [DataMember]
        public int MinRespTime { get; set; }

        [DataMember]
        public List<ResponseCodes> ResponseCodes { get; set; }

        [DataMember]
        public int ResponseCount { get; set; }
        [DataMember]
        public int RespPerUnitTime { get; set; }

        [DataMember]
        public double StdDeviation { get; set; }

        [DataMember]
        public int TotalSeconds { get; set; }

        [DataMember]
        public int ValidationFailures { get; set; }
    }

    [DataContract]
    public class ResponseCodes
    {
        [DataMember]
        public int Count
        {
            get;
            set;
        }

        [DataMember]
        public string HttpCode { get; set; }
    }

    /// <summary>
    /// Every setting is a plain number or string with no validation here, so any range checks on
    /// Duration, Rampup or NumVirtualUsers must happen wherever these values are used.
    /// </summary>
    [DataContract]
    public class TestStrategy
    {
        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public int InvokeInterval { get; set; }

        [DataMember]
        public int NumVirtualUsers { get; set; }

        [DataMember]
        public int Rampup { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Verb { get; set; }
    }

    /// <summary>
    /// InstanceContextMode.Single makes one instance of this class serve every call on its host, so
    /// any state added to it would be shared by all clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PerfClientService : IPerfClientService
    {
        #region Member Variables

        private const int FrequencyInSeconds = 5;

        #endregion

        #region Member Functions

        public void Stop()
        {}

        public void Start()
        {}

        public Stream GetLogs()
        {
            return null;
        }
        #endregion
    }

    public class PerfHost
    {
        #region Member Variables

        /// <summary>
        /// Assigned only by HostService; the Host property returns null before that call.
        /// </summary>
        private ServiceHost _centralServerHost;
        /// <summary>
        /// The constructor overwrites this initial value with its port argument.
        /// </summary>
        private int _centralServerPort = 5131;
        private bool _isUsingNetTcp = false;

        #endregion

        #region Properties

        public int Port
        {
            get { return _centralServerPort; }
        }

        public ServiceHost Host
        {
            get { return _centralServerHost; }
        }
        #endregion

        #region Constructor

        public PerfHost(int port, bool useNetTcp)
        {
            _isUsingNetTcp = useNetTcp;
            _centralServerPort = port;
        }

        #endregion

        #region Static Member Functions

        public static NetTcpBinding CreateTcpBinding()
        {
            // No transport or message security is applied. Size quotas are raised to int.MaxValue
            // so large messages are not rejected by the default limits. Convert.ToInt64 widens
            // int.MaxValue for the long-typed properties.
            NetTcpBinding tcp = new NetTcpBinding(SecurityMode.None)
            {
                OpenTimeout = TimeSpan.FromMinutes(2),
                CloseTimeout = TimeSpan.FromMinutes(2),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                MaxReceivedMessageSize = Convert.ToInt64(int.MaxValue),
                MaxBufferPoolSize = Convert.ToInt64(int.MaxValue),
                MaxBufferSize = Int32.MaxValue,
                ReaderQuotas =
                {
                    MaxStringContentLength = Int32.MaxValue
                }
            };

            return tcp;
        }

        public static WSDualHttpBinding CreateDualHttpBinding()
        {
            // This matches the TCP settings apart from MaxBufferSize, which is not set here. The
            // dual binding gives the service a second HTTP channel for calling back to the client.
            WSDualHttpBinding http = new WSDualHttpBinding(WSDualHttpSecurityMode.None)
            {
                OpenTimeout = TimeSpan.FromMinutes(2),
                CloseTimeout = TimeSpan.FromMinutes(2),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                MaxReceivedMessageSize = Convert.ToInt64(int.MaxValue),
                MaxBufferPoolSize = Convert.ToInt64(int.MaxValue),
                ReaderQuotas =
                {
                    MaxStringContentLength = Int32.MaxValue
                }
            };

            return http;
        }
        #endregion

        #region Member Functions

        /// <summary>
        /// The address is built from this machine's name, so clients must be able to resolve that
        /// name. bravinoId becomes a path segment.
        /// </summary>
        public void HostService(Type svcClassType, Type contractType, string bravinoId)
        {
            Binding binding = CreateTcpBinding();

            var uri = new Uri(string.Format("net.tcp://{0}:{1}/{2}/bravino", Environment.MachineName,
                _centralServerPort, bravinoId));

            if (!_isUsingNetTcp)
            {
                binding = CreateDualHttpBinding();
                uri = new Uri(string.Format("http://{0}:{1}/{2}/bravino", Environment.MachineName, _centralServerPort, bravinoId));
            }

            _centralServerHost = new ServiceHost(svcClassType, uri);
            var endpointUri = new Uri(string.Format("{0}/perf", uri.AbsoluteUri));
            _centralServerHost.AddServiceEndpoint(contractType, binding, endpointUri);
            // Open starts listening on the port, and any failure to bind the address is thrown to
            // the caller.
            _centralServerHost.Open();
        }
        #endregion
    }
}
