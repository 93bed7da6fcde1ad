using System.ServiceModel;
using System.IO;

namespace BraviNo.Lib.Services
{
    /// <summary>
    /// Service interface that is on each test runner (service), controls when to stop/start test
    /// </summary>
    [ServiceContract]
    interface IPerfClientService
    {
        /// <summary>
        /// Unlike IClientOps, Start and Stop here are request-reply calls.
        /// </summary>
        [OperationContract]
        void Stop();

        [OperationContract]
        void Start();

        [OperationContract]
        Stream GetLogs();
    }
}
