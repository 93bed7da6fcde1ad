/*
 * WCF contract for the central side, where clients check in and out, list peers, push data or
 * strategies, and start or stop all runs; it requires a session and calls back through IClientOps.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace BraviNo.Lib.Services
{
    /// <summary>
    /// Centralized performance service interface
    /// </summary>
    [ServiceContract (CallbackContract=typeof(IClientOps), SessionMode=SessionMode.Required)]
    public interface ICentralPerfService
    {
        [OperationContract]
        void CheckIn (PerfClient client);

        [OperationContract]
        void Disconnect (PerfClient c);

        [OperationContract]
        List<PerfClient> GetClients();

        /// <summary>
        /// One-way, so the caller gets no reply or fault.
        /// </summary>
        [OperationContract (IsOneWay = true)]
        void SendPerfData (PerfData data);

        [OperationContract (IsOneWay = true)]
        void SendPerfStrategy(PerfClient client, TestStrategy data);

        [OperationContract]
        void StartAll();

        [OperationContract]
        void StopAll();
    }
}
