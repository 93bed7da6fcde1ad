/*
 * WCF callback object for IClientOps whose Start and Stop do nothing. Its attribute allows
 * reentrant calls, dispatches them on the synchronization context, and puts exception details into
 * faults.
 */
using System.ServiceModel;
using BraviNo.FS.BraviNoHost.Common;
using BraviNo.Lib.Services;

namespace BraviNo.Rest.PerfService {
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Reentrant, UseSynchronizationContext=true, IncludeExceptionDetailInFaults=true)]
    internal class CentralPerfServiceClientCallback : IClientOps {
        public CentralPerfServiceClientCallback() {
        }

        public void Stop() {
        }

        public void Start() {
        }
    }
}
